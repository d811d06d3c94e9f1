/*
 * Handles one paired Bluetooth scanner. A connect message for its address starts an ObexParser
 * over the connection stream. The parser reports each finished file to FileOffloaded, which
 * renames and moves the file and tags it with the job and route from its sent path. FileOffloaded
 * then sends it on the messenger. Status changes are passed on unchanged. Messenger registrations
 * are made in the constructor and removed only in Dispose.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using LANLADOR.AppKit.BTClassic.Abstracts;
using LANLADOR.AppKit.BTClassic.Messages;
using LANLADOR.AppKit.Core;
using LANLADOR.AppKit.Core.Helpers;
using LANLADOR.AppKit.Core.Messages;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Messaging;
using ILogger = LANLADOR.AppKit.Core.ILogger;
using Lanlador.BraviLin.Interfaces;
using LANLADOR.AppKit.Core.Interfaces;

namespace LANLADOR.AppKit.BraviLin.Devices
{
    public class FlexScan : IBluetoothOffloadable
    {
        private readonly IFileSaveInterface FileSaveInterface;
        private readonly ILogger Logger;
        private readonly IMessenger Messenger;
        private readonly BluetoothDevice UnderlyingDevice;
        private ObexParser Parser;

        /// <summary>
        /// The service locator must have ILogger, IFileSaveInterface and IMessenger registered
        /// before a device is built.
        /// </summary>
        public FlexScan(BluetoothDevice PairedBluetoothDevice)
        {
            UnderlyingDevice = PairedBluetoothDevice;
            Logger = ServiceLocator.Current.GetInstance<ILogger>();
            FileSaveInterface = ServiceLocator.Current.GetInstance<IFileSaveInterface>();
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
            // The ObexParser constructor runs its read loop on this thread and returns only when
            // that loop ends. Parser is assigned and the analytics message sent only after reading
            // stops.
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
                        Messenger.Send<AnalyticsMessage>(new AnalyticsMessage("FlexScan Connected"));
                    }
                    catch (Exception e)
                    {
                        Logger.Exception("Error encountered in Device COnnected", e);
                    }

                    Logger.Debug("Disposing FLexScan");
                    // Runs after the inner try whether or not the parser threw, so the stream is
                    // disposed once reading has stopped.
                    args.Stream.Dispose();
                }
            }
            catch (Exception e)
            {
                Logger.Exception("Caught Exception in DeviceConnected", e);
            }
        }

        /// <summary>
        /// Only acts for this device's address. The parser's Dispose clears its loop flag, so its
        /// read loop exits at its next check.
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

        #region IOffloadable Implementation

        // interface method
        public void Dispose()
        {
            // Removes every messenger registration for this instance, which ends connect and
            // disconnect handling.
            UnsubscribeToMessages();
        }

        #endregion

        private string ExtractJobName(string flexScanFilePath)
        {
            try
            {
                // Keeps the text before the first slash, so "JobA/Route1/scan.csv" gives "JobA".
                // With no slash, IndexOf gives -1, Substring throws, and the catch returns an
                // empty string.
                return flexScanFilePath.Substring(0, flexScanFilePath.IndexOf("/", StringComparison.CurrentCulture));
            }
            catch (Exception e)
            {
                Logger.Exception("OBEXParser: Failure in ExtractJobName.", e);
                return string.Empty;
            }
        }

        private string ExtractRoute(string flexScanFilePath)
        {
            try
            {
                var splits = flexScanFilePath.Split('/');
                // Only a path of exactly three segments yields a route. "JobA/Route1/scan.csv"
                // gives "Route1"; "scan.csv" or "A/B/C/scan.csv" give an empty string.
                if ((splits != null) && (splits.Length == 3))
                {
                    return splits[1];
                }
            }
            catch (Exception e)
            {
                Logger.Exception("OBEXParser: Failure in ExtractJobName.", e);
            }
            return string.Empty;
        }

        private void FileOffloaded(object sender, FileOffloadedMessage e)
        {
#pragma warning disable 4014
            // Not awaited, so the parser's read loop is not held up by the move, and an exception
            // stays inside the task.
            Task.Run(() =>
            {
                var fileNameWithExtension = e.FileName;
                var job = ExtractJobName(fileNameWithExtension);
                var route = ExtractRoute(fileNameWithExtension);
                var renamedFile = FileNamingUtils.ConvertToTRMFriendlyFileName(Path.GetFileName(fileNameWithExtension),
                    UnderlyingDevice.Name);
                // Job and route were read from the name as transferred, before renaming. The
                // parser's message object is filled in and sent again.
                e.FullFilePath = FileSaveInterface.Move(e.FullFilePath, renamedFile);
                e.Job = job;
                e.Route = route;
                e.FileName = renamedFile;
                e.DeviceOffloading = this;
                Messenger.Send(e);
            });
#pragma warning restore 4014
        }


        private void SubscribeToMessages()
        {
            // Both handlers use this instance as recipient, so one Unregister call removes them.
            Messenger.Register<BluetoothDeviceConnected>(this, DeviceConnected);
            Messenger.Register<BluetoothDeviceDisconnected>(this, DeviceDisconnected);
        }

        private void TransferStatusChanged(object sender, FileTransferStatusMessage e)
        {
            Messenger.Send(e);
        }

        private void UnsubscribeToMessages()
        {
            Messenger.Unregister(this);
        }
    }
}
