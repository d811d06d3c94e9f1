// Stand-in for Android.Manifest.Permission: the permission names 004 asks for.
namespace Android
{
    public static class Manifest
    {
        /// <summary>
        /// Defines only five permission names, unlike Android's Manifest.Permission, which lists
        /// every platform permission.
        /// </summary>
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string BluetoothAdvertise = "android.permission.BLUETOOTH_ADVERTISE";
            public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
            public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
        }
    }
}
