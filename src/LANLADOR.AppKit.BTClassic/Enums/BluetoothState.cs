namespace LANLADOR.AppKit.BTClassic.Enums
{
    /// <summary>
    /// App-level states that sit apart from the OS bond states below.
    /// </summary>
    public enum BluetoothPairedState
    {
        DeviceNotPaired,
        DevicePaired,
        DeviceUnreachable,
        DevicePlaceholder,
        NotPaired = DeviceNotPaired,
        Paired = DevicePaired,
        PairFailed = DeviceUnreachable,
        Label = DevicePlaceholder
    }

    /// <summary>
    /// Bluetooth bond states of a device
    /// </summary>
    public enum BluetoothBondState
    {
        /// <summary>
        /// Device is not paired
        /// </summary>
        None = 10,

        /// <summary>
        /// Device is in pairing process
        /// </summary>
        Bonding = 11,

        /// <summary>
        /// Device is paired
        /// </summary>
        Bonded = 12,
        NotBonded = None,
        BondNone = None,
        BondBonding = Bonding,
        BondBonded = Bonded
    }

    public enum BluetoothState
    {
        /// <summary>
        /// ON is 0, so default(BluetoothState) reads as ON.
        /// </summary>
        ON = 0,
        OFF = 1
    }
}
