// Stand-in for Android.Bluetooth.Bond and Android.Bluetooth.State: bond and adapter states with Android's numbers.
namespace Android.Bluetooth
{
    public enum Bond
    {
        None = 10,
        Bonding = 11,
        Bonded = 12
    }

    public enum State
    {
        Off = 10,
        On = 12
    }
}
