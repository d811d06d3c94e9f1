/*
 * Wraps a BluetoothDevice for list display by copying its name and address and adding a pairing
 * state and two commands. Its public commands ignore their parameter and pass this adapter to the
 * handlers the caller supplied, so each handler learns which device was tapped.
 */
using LANLADOR.AppKit.BTClassic.Abstracts;
using LANLADOR.AppKit.BTClassic.Enums;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.Controls.ViewAdapters
{
    public class BluetoothDeviceViewAdapter : BluetoothDevice
    {
        public BluetoothDeviceViewAdapter(BluetoothDevice source, BluetoothPairedState state, Command pairCommand, Command deletePairingCommand)
        {
            // Only Name and Address are copied from source, and a null source throws here.
            this.Name = source.Name;
            this.Address = source.Address;
            this.BtState = state;
            this.pairCommand = pairCommand;
            this.deletePairingCommand = deletePairingCommand;
            this.PairCommand = new Command(OnPairTapped);
            this.DeletePairingCommand = new Command(OnDeletePairTapped);
        }


        public BluetoothPairedState BtState { get; set; }
        public Command DeletePairingCommand { get; set; }
        public Command PairCommand { get; set; }
        public bool AllowDeletePairing { get; set; } = true;

        private Command deletePairingCommand { get; set; }
        private Command pairCommand { get; set; }
        private void OnDeletePairTapped(object obj)
        {
            // When no delete handler was supplied, the tap does nothing.
            deletePairingCommand?.Execute(this);
        }
        private void OnPairTapped(object obj)
        {
            pairCommand?.Execute(this);
        }
    }
}
