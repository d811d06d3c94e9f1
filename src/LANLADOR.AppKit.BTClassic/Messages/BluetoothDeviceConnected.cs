/*
 * Plain class, not a MessageBase, pairing a connected device with its IBluetoothStream.
 */
using LANLADOR.AppKit.BTClassic.Abstracts;
using LANLADOR.AppKit.BTClassic.Interfaces;
namespace LANLADOR.AppKit.BTClassic.Messages
{
    public class BluetoothDeviceConnected
    {
        public BluetoothDevice Device;
        public IBluetoothStream Stream;
    }
}
