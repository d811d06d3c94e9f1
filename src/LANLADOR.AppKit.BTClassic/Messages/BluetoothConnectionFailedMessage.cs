/*
 * Message reporting a failed connection with the device name, the exception and a maximum
 * connection time in milliseconds.
 */
using System;

namespace LANLADOR.AppKit.BTClassic.Messages
{
    public class BluetoothConnectionFailedMessage : GalaSoft.MvvmLight.Messaging.MessageBase
    {
        public string BluetoothDeviceName { get; set; }
        public Exception BluetoothError { get; set; }
        public int ConnectionTimeMaxMs { get; set; }
    }
}
