/*
 * MvvmLight message carrying Xamarin.Essentials connectivity event arguments in its public args
 * field.
 */
using GalaSoft.MvvmLight.Messaging;
using Xamarin.Essentials;

namespace LANLADOR.ConduitApp.Messages
{
    public class ConnectivityChangedMessage : MessageBase
    {
        public ConnectivityChangedEventArgs args;
    }
}
