/*
 * Sends a group of offloaded files together, such as a matched pair.
 */
using System.Collections.Generic;
using LANLADOR.AppKit.BraviLin;
using LANLADOR.AppKit.BTClassic.Messages;
using GalaSoft.MvvmLight.Messaging;

namespace Lanlador.BraviLin.Messages
{
    public class FilesOffloadedMessage
    {
        public List<FileOffloadedMessage> Files;
    }
}
