/*
 * Plain snapshot, not a MessageBase, of selection, connection, adapter and pairing-deletion flags
 * for one device.
 */
using LANLADOR.AppKit.BTClassic.Abstracts;
using LANLADOR.AppKit.BTClassic.Interfaces;

namespace LANLADOR.AppKit.BTClassic.Messages
{
    public class BluetoothDeviceStatusMessage
    {
        public bool DeviceSelected { get; set; }

        public bool DeviceConnected { get; set; }

        public BluetoothDevice Device { get; set; }

        public bool BluetoothEnabled { get; set; }

        public bool PairingDeleted { get; set; }

        public override string ToString()
        {
            return $"{{BluetoothDeviceStatusMessage: DeviceSelected={DeviceSelected}, DeviceConnected={DeviceConnected}, Device={Device?.ToString() ?? "<none>"}, BluetoothEnabled={BluetoothEnabled} }}";
        }
    }
}
