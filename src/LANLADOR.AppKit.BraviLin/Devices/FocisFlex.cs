/*
 * Handles a paired camera device the same way FlexScan does, creating an ObexParser when its
 * address connects. It does not rename or move files. Instead it buffers offloaded files and
 * groups them in pairs. Two consecutive files with the same base name but different extensions go
 * out together in one FilesOffloadedMessage. A file with no matching partner is dropped. Messenger
 * registrations are made in the constructor and removed in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using LANLADOR.AppKit.BTClassic.Abstracts;
using LANLADOR.AppKit.BTClassic.Messages;
using LANLADOR.AppKit.Core;
using LANLADOR.AppKit.Core.Messages;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Messaging;
using Lanlador.BraviLin.Messages;
using Lanlador.BraviLin.Interfaces;
using ILogger = LANLADOR.AppKit.Core.ILogger;

namespace LANLADOR.AppKit.BraviLin.Devices
{
    public class FocisFlex : IBluetoothOffloadable
    {
        private readonly ILogger Logger;
        private readonly IMessenger Messenger;
        private readonly BluetoothDevice UnderlyingDevice;

        /// <summary>
        /// Holds files waiting for a partner. After each FileOffloaded call it holds at most one
        /// entry.
        /// </summary>
        private List<FileOffloadedMessage> RecievedFiles = new List<FileOffloadedMessage>();
        private ObexParser Parser;

        /// <summary>
        /// Needs ILogger and IMessenger registered in the service locator before construction.
        /// </summary>
        public FocisFlex(BluetoothDevice PairedBluetoothDevice)
        {
            UnderlyingDevice = PairedBluetoothDevice;
            Logger = ServiceLocator.Current.GetInstance<ILogger>();
            Messenger = ServiceLocator.Current.GetInstance<IMessenger>();
            SubscribeToMessages();
        }

        #region IBluetoothOffloadable Implementation

        // interface method
        public string Addresss => UnderlyingDevice.Address;

        // interface method
        public string Name => UnderlyingDevice.Name;

        #endregion

        // interface method
        public void DeviceConnected(BluetoothDeviceConnected args)
        {
            // ObexParser's constructor blocks while it reads the stream. Parser and the analytics
            // message are set only after reading ends.
            try
            {
                // Make sure we have the right endpoint
                if (args.Device.Address == UnderlyingDevice.Address)
                {
                    try
                    {
                        Parser?.Dispose(); // Dispose of old parser

                        Parser = new ObexParser(
                            args.Stream,
                            FileOffloaded,
                            TransferStatusChanged
                        );
                        Messenger.Send<AnalyticsMessage>(new AnalyticsMessage("FocisFlex Connected"));
                    }
                    catch (Exception e)
                    {
                        Logger.Exception("Error encountered in Device COnnected", e);
                    }

                    Logger.Debug("Disposing Focis Flex");
                    // Reached whether or not the parser threw, so the stream is closed once
                    // reading stops.
                    args.Stream.Dispose();
                }
            }
            catch (Exception e)
            {
                Logger.Exception("Caught Exception in DeviceConnected", e);
            }
        }

        // interface method
        public void Dispose()
        {
            // Unregisters both handlers. Any running parser is left as it is.
            UnsubscribeToMessages();
        }

        public void FileOffloaded(object sender, FileOffloadedMessage e)
        {
            // Called on the parser's reading thread for each file. The list has no locking.
            e.DeviceOffloading = this;
            // Setting up to only process after two images are sent. Otherwise, just store them until we
            // receive the second image.

            RecievedFiles.Add(e);

            // There are times when we only recieve one
            if (RecievedFiles.Count >= 2) {
                // The extension comes from FullFilePath but the base name from FileName, so both
                // fields must be set by the parser.
                string extenstionOfImageFile1 = Path.GetExtension(RecievedFiles[0].FullFilePath);
                string extenstionOfImageFile2 = Path.GetExtension(RecievedFiles[1].FullFilePath);

                string fileNameOfImageFile1 = Path.GetFileNameWithoutExtension(RecievedFiles[0].FileName);
                string fileNameOfImageFile2 = Path.GetFileNameWithoutExtension(RecievedFiles[1].FileName);

                // Example: "IMG1.jpg" then "IMG1.txt" form a pair. "IMG1.jpg" then "IMG2.jpg" do
                // not, so IMG1 is dropped and IMG2 waits.
                if (fileNameOfImageFile1 == fileNameOfImageFile2 && extenstionOfImageFile1 != extenstionOfImageFile2)
                {

                    List<FileOffloadedMessage> files = new List<FileOffloadedMessage>(
                        new[]
                        {
                            RecievedFiles[0], RecievedFiles[1]
                        }
                    );
                    // Removing index 0 twice removes the first two entries, leaving the list
                    // empty.
                    RecievedFiles.RemoveAt(0);
                    RecievedFiles.RemoveAt(0);

#pragma warning disable 4014
                    // Not awaited, so the read loop continues at once. e is the second file of the
                    // pair, so only it gets the fixed Job and Route strings.
                    Task.Run(() =>
                    {
                        e.Job = "JobName";
                        e.Route = "RouteName";
                        e.DeviceOffloading = this;
                        Messenger.Send(new FilesOffloadedMessage() { Files = files });
                    });
#pragma warning restore 4014
                }
                else
                {
                    // The older file is discarded, and the newer one stays to be matched with the
                    // next arrival.
                    RecievedFiles.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Stops the matching parser's read loop by disposing it, then forgets it.
        /// </summary>
        private void DeviceDisconnected(BluetoothDeviceDisconnected args)
        {
            // Make sure we have the right endpoint
            if (args.Device.Address == UnderlyingDevice.Address && Parser != null)
            {
                Parser.Dispose();
                Parser = null;
            }
        }

        private void SubscribeToMessages()
        {
            // Registered with this instance as recipient, so Unregister(this) removes both.
            Messenger.Register<BluetoothDeviceConnected>(this, DeviceConnected);
            Messenger.Register<BluetoothDeviceDisconnected>(this, DeviceDisconnected);
        }

        private void TransferStatusChanged(object sender, FileTransferStatusMessage e)
        {
            // Forwards status messages to messenger subscribers unchanged.
            Messenger.Send(e);
        }

        private void UnsubscribeToMessages()
        {
            Messenger.Unregister(this);
        }
    }
}
