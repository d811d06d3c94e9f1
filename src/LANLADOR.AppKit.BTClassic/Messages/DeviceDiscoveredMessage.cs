/*
 * Message carrying one discovered device, set in the constructor and read-only afterwards.
 */
using LANLADOR.AppKit.BTClassic.Abstracts;

namespace LANLADOR.AppKit.BTClassic.Messages
{
    public class DeviceDiscoveredMessage : GalaSoft.MvvmLight.Messaging.MessageBase
    {
        public DeviceDiscoveredMessage(BluetoothDevice device)
        {
            Device = device;
        }

        public BluetoothDevice Device { get; }
    }
}
