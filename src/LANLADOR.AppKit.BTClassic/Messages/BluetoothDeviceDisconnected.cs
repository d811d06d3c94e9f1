/*
 * Plain class, not a MessageBase, holding the disconnected device.
 */
using LANLADOR.AppKit.BTClassic.Abstracts;
namespace LANLADOR.AppKit.BTClassic.Messages
{
    public class BluetoothDeviceDisconnected
    {
        public BluetoothDevice Device;
    }
}
