/*
 * Message reporting a successful connection with the device, its name and an upper bound on
 * connection time in milliseconds.
 */
using LANLADOR.AppKit.BTClassic.Abstracts;

namespace LANLADOR.AppKit.BTClassic.Messages
{
    public class BluetoothConnectionSucceededMessage : GalaSoft.MvvmLight.Messaging.MessageBase
    {
        public BluetoothDevice Device { get; set; }
        public string BluetoothDeviceName { get; set; }
        public int ConnectionTimeLessThanMs { get; set; }
    }
}
