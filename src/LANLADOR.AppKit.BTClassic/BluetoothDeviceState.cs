/*
 * Holds the last paired devices and the last selected device as a JSON record under the names
 * lastPairedDevices and lastSelectedDevice. A dirty flag, itself left out of the JSON, is raised
 * by any assignment to either property, so callers can tell the state changed since they last
 * cleared it.
 */
using LANLADOR.AppKit.BTClassic.Abstracts;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace LANLADOR.AppKit.BTClassic
{
    /// <summary>
    /// Stores the info about which Bluetooth devices have been paired
    /// with the device and which one is currently selected
    /// </summary>
    public class BluetoothDeviceState
    {
        [JsonIgnore]
        private List<BluetoothDevice> _lastPairedDevices;

        [JsonIgnore]
        private BluetoothDevice _lastSelectedDevice;

        /// <summary>
        /// Nothing in this class clears the flag; assigning an equal value or deserializing through
        /// the setters also sets it to true.
        /// </summary>
        [JsonIgnore]
        public bool IsDirty { get; set; }

        [JsonProperty(PropertyName = "lastPairedDevices")]
        public List<BluetoothDevice> LastPairedDevices
        {
            get
            {
                return _lastPairedDevices;
            }
            set
            {
                _lastPairedDevices = value;
                IsDirty = true;
            }
        }

        [JsonProperty(PropertyName = "lastSelectedDevice")]
        public BluetoothDevice LastSelectedDevice
        {
            get
            {
                return _lastSelectedDevice;
            }
            set
            {
                _lastSelectedDevice = value;
                IsDirty = true;
            }
        }

        public override string ToString()
        {
            string paired;
            if(LastPairedDevices?.Count > 0)
            {
                paired = $"[{string.Join(",", LastPairedDevices.Select((d) => d.ToString()))}]";
            }
            else
            {
                paired = "<none>";
            }

            return $"{{ LastSelectedDevice={LastSelectedDevice?.ToString() ?? "<none>"}, LastPairedDevices={paired} }}";
        }
    }
}
