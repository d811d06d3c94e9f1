/*
 * Extension methods on Context and Activity that check and request runtime permissions, choosing
 * the permission set by Android version. On API level 31 (S) and later they use the Bluetooth
 * connect, scan and advertise permissions; on earlier versions they use coarse and fine location
 * permissions. Each check returns true only when every permission in the chosen set is granted,
 * and every request uses the same request code.
 */
using System.Linq;
using Android;
using Android.App;
using AndroidX.Core.Content;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace LANLADOR.AppKit.BTClassic.Android
{
    public static class PermissionUtils
    {
        /// <summary>
        /// The union of BLUETOOTH_PERMISSIONS and BLUETOOTH_SCAN_PERMISSIONS.
        /// </summary>
        public static readonly string[] ALL_BLUETOOTH_PERMISSIONS =
        {
            Manifest.Permission.BluetoothConnect,
            Manifest.Permission.BluetoothAdvertise,
            Manifest.Permission.BluetoothScan
        };

        public static readonly string[] BLUETOOTH_PERMISSIONS =
        {
            Manifest.Permission.BluetoothConnect
        };

        public static readonly string[] BLUETOOTH_SCAN_PERMISSIONS =
        {
            Manifest.Permission.BluetoothAdvertise,
            Manifest.Permission.BluetoothScan
        };

        public static readonly string[] LOCATION_PERMISSIONS =
        {
            Manifest.Permission.AccessCoarseLocation,
            Manifest.Permission.AccessFineLocation
        };

        /// <summary>
        /// Re-evaluated on each read; true on Android 12 (API 31) and later.
        /// </summary>
        private static bool NewBluetooth => Build.VERSION.SdkInt >= BuildVersionCodes.S;
        /// <summary>
        /// Shared by every request method, including the Bluetooth-only ones, so a result handler
        /// cannot tell which request produced a result from this code alone.
        /// </summary>
        public const int RC_LOCATION_PERMISSIONS = 1000;

        public static bool HasBluetoothPermissions(this Context context)
        {
            if (NewBluetooth)
            {
                // The query yields the permissions not granted, and the check passes only when it
                // yields none. Example: BluetoothConnect granted, so nothing is yielded,
                // FirstOrDefault gives null, and the result is true.
                return (from item in BLUETOOTH_PERMISSIONS
                        where ContextCompat.CheckSelfPermission(context, item) != Permission.Granted
                        select item).FirstOrDefault() == null;
            }
            else
            {
                // Before S, Bluetooth access is checked through location permissions, and both
                // coarse and fine must be granted.
                return (from item in LOCATION_PERMISSIONS
                        where ContextCompat.CheckSelfPermission(context, item) != Permission.Granted
                        select item).FirstOrDefault() == null;
            }
        }

        public static bool HasBluetoothScanPermissions(this Context context)
        {
            if (NewBluetooth)
            {
                // On S and later this checks advertise and scan but not connect.
                return (from item in BLUETOOTH_SCAN_PERMISSIONS
                        where ContextCompat.CheckSelfPermission(context, item) != Permission.Granted
                        select item).FirstOrDefault() == null;
            }
            else
            {
                return (from item in LOCATION_PERMISSIONS
                        where ContextCompat.CheckSelfPermission(context, item) != Permission.Granted
                        select item).FirstOrDefault() == null;
            }
        }

        public static bool HasLocationPermissions(this Context context)
        {
            // Checks location permissions on every Android version.
            return (from item in LOCATION_PERMISSIONS
                    where ContextCompat.CheckSelfPermission(context, item) != Permission.Granted
                    select item).FirstOrDefault() == null;
        }

        /// <summary>
        /// On S and later all three Bluetooth permissions are requested together.
        /// </summary>
        public static void RequestAllBluetoothPermissions(this Activity activity)
        {
            if (NewBluetooth)
            {
                activity.RequestPermissions(ALL_BLUETOOTH_PERMISSIONS, RC_LOCATION_PERMISSIONS);
            }
            else
            {
                activity.RequestPermissions(LOCATION_PERMISSIONS, RC_LOCATION_PERMISSIONS);
            }
        }

        public static void RequestBluetoothPermissions(this Activity activity)
        {
            if (NewBluetooth)
            {
                activity.RequestPermissions(BLUETOOTH_PERMISSIONS, RC_LOCATION_PERMISSIONS);
            }
            else
            {
                activity.RequestPermissions(LOCATION_PERMISSIONS, RC_LOCATION_PERMISSIONS);
            }
        }

        public static void RequestLocationPermissions(this Activity activity)
        {
            if (NewBluetooth)
            {
                // Both branches request the same location permissions.
                activity.RequestPermissions(LOCATION_PERMISSIONS, RC_LOCATION_PERMISSIONS);
            }
            else
            {
                activity.RequestPermissions(LOCATION_PERMISSIONS, RC_LOCATION_PERMISSIONS);
            }
        }

        public static void RequestScanPermissions(this Activity activity)
        {
            if (NewBluetooth)
            {
                // BluetoothConnect is not requested here, so a caller that also needs to connect
                // must request it separately.
                activity.RequestPermissions(BLUETOOTH_SCAN_PERMISSIONS, RC_LOCATION_PERMISSIONS);
            }
            else
            {
                activity.RequestPermissions(LOCATION_PERMISSIONS, RC_LOCATION_PERMISSIONS);
            }
        }
    }
}
