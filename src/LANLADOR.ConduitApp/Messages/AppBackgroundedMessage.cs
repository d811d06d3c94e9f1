/*
 * Empty MvvmLight message; its type alone is the signal it sends.
 */
using GalaSoft.MvvmLight.Messaging;

namespace LANLADOR.ConduitApp.Messages
{
    public class AppBackgroundedMessage : MessageBase
    {
    }
}
