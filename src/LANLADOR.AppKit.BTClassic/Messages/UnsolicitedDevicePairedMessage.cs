using LANLADOR.AppKit.BTClassic.Abstracts;

namespace LANLADOR.AppKit.BTClassic.Messages
{
    public class UnsolicitedDevicePairedMessage : GalaSoft.MvvmLight.Messaging.MessageBase
    {
        public BluetoothDevice Device { get; set; }

        public override string ToString()
        {
            return $"{{UnsolicitedDevicePairedMessage: Device={Device?.ToString() ?? "<none>"} }}";
        }
    }
}
