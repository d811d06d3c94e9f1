/*
 * Data for one finished file transfer, filled in by the parser and then by the device, and sent on
 * the messenger.
 */
using LANLADOR.AppKit.BraviLin.Devices;
using GalaSoft.MvvmLight.Messaging;

namespace LANLADOR.AppKit.BTClassic.Messages
{
    public class FileOffloadedMessage : MessageBase
    {
        public IOffloadable DeviceOffloading;
        public string FileName;
        public string FullFilePath;
        public string Job;
        public string Route;
        public double TimeTaken;
    }
}
