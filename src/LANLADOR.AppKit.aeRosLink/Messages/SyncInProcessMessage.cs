/*
 * Messenger message carrying a sync's ID, running flag, remaining transfer count and success flag.
 */
using GalaSoft.MvvmLight.Messaging;

namespace LANLADOR.AppKit.aeRosLink.Messages
{
    public class SyncInProcessMessage : MessageBase
    {
        public string ID { get; set; }
        public bool InProcess { get; set; }

        public int LeftToTransfer { get; set; }

        public bool Succeeded { get; set; }
    }
}
