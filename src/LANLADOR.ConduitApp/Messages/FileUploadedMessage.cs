using GalaSoft.MvvmLight.Messaging;

namespace LANLADOR.ConduitApp.Messages
{
    /// <summary>
    /// A file reached the cloud (TimeTaken in ms); an empty one tells that the synced count changed.
    /// </summary>
    public class FileUploadedMessage : MessageBase
    {
        public string FileName;
        public string FilePath;
        public long TimeTaken;
    }
}
