using System.Collections.Generic;
using System.Linq;
using LANLADOR.AppKit.BTClassic.Abstracts;

namespace LANLADOR.AppKit.BTClassic
{
    /// <summary>
    /// Holds the added and removed Bluetooth devices compared to
    /// previously and currently paired ones
    /// </summary>
    public class DevicePairingChanges
    {
        /// <summary>
        /// Devices found in the current pairing but not in the previous one
        /// </summary>
        public List<BluetoothDevice> Added { get; set; }

        /// <summary>
        /// Devices found not in the current pairing but in the previous one
        /// </summary>
        public List<BluetoothDevice> Removed { get; set; }

        public override string ToString()
        {
            // Throws if Added or Removed is null. Lists built by
            // BluetoothDeviceUtils.DetectPairingChanges are never null.
            return $"{{ Added=[{string.Join(",", Added.Select((d) => d.ToString()))}], Removed=[{string.Join(",", Removed.Select((d) => d.ToString()))}] }}";
        }
    }
}
