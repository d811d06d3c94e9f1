/*
 * Data-less message; its type alone signals an enabled adapter.
 */
namespace LANLADOR.AppKit.BTClassic.Messages
{
    public class BluetoothEnabledMessage : GalaSoft.MvvmLight.Messaging.MessageBase
    {
    }
}
