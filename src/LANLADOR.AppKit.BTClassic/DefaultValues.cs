namespace LANLADOR.AppKit.BTClassic
{
    public static class DefaultValues
    {
        /// <summary>
        /// Well-known Bluetooth Serial Port Profile service UUID, used for RFCOMM serial links.
        /// </summary>
        public const string SPP_UUID = "00001101-0000-1000-8000-00805F9B34FB";

        /// <summary>
        /// key for last connected device
        /// </summary>
        public static string LastConnectedDevice = "LastConnectedDevice";

        /// <summary>
        /// key for last paired devices
        /// </summary>
        public static string LastPairedDevicesKey = "LastPairedDevices";
    }
}
