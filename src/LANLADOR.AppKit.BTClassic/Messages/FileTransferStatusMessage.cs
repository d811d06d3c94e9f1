/*
 * Messenger notice of whether a Bluetooth file transfer is in progress.
 */
using GalaSoft.MvvmLight.Messaging;

namespace LANLADOR.AppKit.BTClassic.Messages
{
    public class FileTransferStatusMessage : MessageBase
    {
        public bool FileTransfersInProcess { get; set; }
    }
}
