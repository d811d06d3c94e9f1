/*
 * MvvmLight messenger message whose only payload is the integer NumberOfFilesShared.
 */
using GalaSoft.MvvmLight.Messaging;

namespace LANLADOR.ConduitApp.Messages
{
    public class FilesSharedMessage : MessageBase
    {
        public int NumberOfFilesShared;
    }
}
