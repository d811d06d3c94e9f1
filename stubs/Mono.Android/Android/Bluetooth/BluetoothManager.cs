// Stand-in for Android.Bluetooth.BluetoothManager: the "bluetooth" system service, holding the phone's one adapter.
namespace Android.Bluetooth
{
    public sealed class BluetoothManager : Java.Lang.Object
    {
        internal static BluetoothManager Instance { get; } = new BluetoothManager();

        private BluetoothManager()
        {
        }

        /// <summary>The one adapter of the process (never null: this phone has Bluetooth).</summary>
        public BluetoothAdapter Adapter => BluetoothAdapter.Instance;
    }
}
