using System.Collections.Generic;
using System.Linq;
using LANLADOR.AppKit.BTClassic.Abstracts;

namespace LANLADOR.AppKit.BTClassic
{
    /// <summary>
    /// Utility class for the BluetoothDevice list
    /// </summary>
    public class BluetoothDeviceUtils
    {
        /// <summary>
        /// Detects devices that have been added compared
        /// to the previously paired device list
        /// </summary>
        /// <param name="previousPaired">Previously paired device list</param>
        /// <param name="currentPaired">Currently paired device list</param>
        /// <returns>Newly added devices</returns>
        public static List<BluetoothDevice> DetectAddedDevices(List<BluetoothDevice> previousPaired, List<BluetoothDevice> currentPaired)
        {
            // With no current list nothing counts as added, so an empty list is returned rather
            // than null.
            if (currentPaired == null) return new List<BluetoothDevice>();
            // With no previous list every current device counts as added. The caller's own list
            // instance is returned, not a copy.
            if (previousPaired == null) return currentPaired;

            // Except uses the device's Equals and GetHashCode and drops duplicates. For example,
            // current [A, A, B] against previous [B] gives [A].
            return currentPaired.Except(previousPaired).ToList();
        }

        /// <summary>
        /// Detects the pairing changes between two device lists
        /// </summary>
        /// <param name="previousPaired">Previously Paired devices list</param>
        /// <param name="currentPaired">Currently Paired devices list</param>
        /// <returns>DevicePairingChanges object containing everything that was added/removed in the
        /// device lists</returns>
        public static DevicePairingChanges DetectPairingChanges(List<BluetoothDevice> previousPaired, List<BluetoothDevice> currentPaired)
        {
            // Both lists are always non-null here, because each detector returns an empty list for
            // a null input.
            return new DevicePairingChanges()
            {
                Added = DetectAddedDevices(previousPaired, currentPaired),
                Removed = DetectRemovedDevices(previousPaired, currentPaired)
            };
        }

        /// <summary>
        /// Detects devices that have been removed compared
        /// to the previously paired device list
        /// </summary>
        /// <param name="previousPaired">Previously paired device list</param>
        /// <param name="currentPaired">Currently paired device list</param>
        /// <returns>Devices that have been removed</returns>
        public static List<BluetoothDevice> DetectRemovedDevices(List<BluetoothDevice> previousPaired, List<BluetoothDevice> currentPaired)
        {
            // Mirrors DetectAddedDevices: with no previous list nothing can have been removed.
            if (previousPaired == null) return new List<BluetoothDevice>();
            // If the current list is null, every previous device counts as removed, and the
            // previous list itself is returned.
            if (currentPaired == null) return previousPaired;

            return previousPaired.Except(currentPaired).ToList();
        }
    }
}
