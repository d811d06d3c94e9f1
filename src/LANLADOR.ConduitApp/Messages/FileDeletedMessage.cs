/*
 * MvvmLight message with the same file fields as FileAddedMessage but no sending device.
 */
using GalaSoft.MvvmLight.Messaging;
using LANLADOR.ConduitApp.Classes;

namespace LANLADOR.ConduitApp.Messages
{
    public class FileDeletedMessage : MessageBase
    {
        public Folder ContainingFolder;
        public string FileName;
        public string FilePath;
        public string ItemName;
    }
}
