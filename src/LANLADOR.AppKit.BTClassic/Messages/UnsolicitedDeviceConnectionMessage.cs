using LANLADOR.AppKit.BTClassic.Abstracts;

namespace LANLADOR.AppKit.BTClassic.Messages
{
    public class UnsolicitedDeviceConnectionMessage : GalaSoft.MvvmLight.Messaging.MessageBase
    {
        public BluetoothDevice Device { get; set; }

        public override string ToString()
        {
            return $"{{UnsolicitedFlexScanConnectionMessage: Device={Device?.ToString() ?? "<none>"} }}";
        }
    }
}
