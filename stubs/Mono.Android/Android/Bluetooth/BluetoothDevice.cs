// Stand-in for Android.Bluetooth.BluetoothDevice: a remote device of the radio (one object per address), its broadcast names and its bonding.
using Android.OS;

namespace Android.Bluetooth
{
    public sealed class BluetoothDevice : Java.Lang.Object, IParcelable
    {
        public const string ActionFound = "android.bluetooth.device.action.FOUND";
        public const string ActionNameChanged = "android.bluetooth.device.action.NAME_CHANGED";
        public const string ActionAclConnected = "android.bluetooth.device.action.ACL_CONNECTED";
        public const string ActionAclDisconnected = "android.bluetooth.device.action.ACL_DISCONNECTED";
        public const string ActionAclDisconnectRequested = "android.bluetooth.device.action.ACL_DISCONNECT_REQUESTED";
        public const string ActionBondStateChanged = "android.bluetooth.device.action.BOND_STATE_CHANGED";
        public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";
        public const string ExtraBondState = "android.bluetooth.device.extra.BOND_STATE";
        public const string ExtraPreviousBondState = "android.bluetooth.device.extra.PREVIOUS_BOND_STATE";

        private volatile string name;
        private volatile int bondState = (int)Bond.None;

        internal BluetoothDevice(string address, string name)
        {
            Address = address;
            this.name = name;
        }

        /// <summary>"AA:BB:CC:DD:EE:FF", upper case.</summary>
        public string Address { get; }

        /// <summary>The device's name, or null when the radio has not heard it.</summary>
        public string Name
        {
            get => name;
            internal set => name = value;
        }

        public Bond BondState
        {
            get => (Bond)bondState;
            internal set => bondState = (int)value;
        }

        /// <summary>
        /// Starts pairing: true when it started (radio on, device not bonded). Then, on the main thread,
        /// BOND_STATE_CHANGED (Bonding, None), and a moment later the device joins BondedDevices and
        /// BOND_STATE_CHANGED (Bonded, Bonding) follows.
        /// </summary>
        public bool CreateBond() => BluetoothAdapter.Instance.CreateBond(this);

        /// <summary>
        /// Hidden Android method reached by reflection (Class.GetMethod("removeBond")): drops the bond
        /// and broadcasts BOND_STATE_CHANGED (None, Bonded). False when the device was not bonded.
        /// </summary>
        [Java.Lang.JavaMethod("removeBond")]
        private bool RemoveBond() => BluetoothAdapter.Instance.RemoveBond(this);
    }
}
