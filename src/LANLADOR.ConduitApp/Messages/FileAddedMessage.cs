/*
 * MvvmLight message with a file's containing folder, name, path and item name, plus the device it
 * came from.
 */
using GalaSoft.MvvmLight.Messaging;
using LANLADOR.AppKit.BraviLin.Devices;
using LANLADOR.ConduitApp.Classes;

namespace LANLADOR.ConduitApp.Messages
{
    public class FileAddedMessage : MessageBase
    {
        public Folder ContainingFolder;
        public string FileName;
        public string FilePath;
        public string ItemName;
        public IOffloadable SenderDeviceRecievedFrom;
    }
}
