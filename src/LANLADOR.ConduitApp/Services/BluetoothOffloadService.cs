/*
 * Moves files that arrive from Bluetooth test devices into the app's Offloaded folder tree and
 * announces each one. Devices that name their own files send a FileOffloadedMessage, and their
 * file is moved under its job and route. Other devices send a FilesOffloadedMessage; when that
 * batch starts with a PREVIEW image, its files are renamed from the inspection naming settings.
 * When naming is not configured and the app is in the background, batches are parked in a
 * CachedOffloaded folder under a numeric prefix, and the foreground handler later names them in
 * prefix order. Every path ends in HandleOffloadedFiles, which may mark the file for upload and
 * then sends FileAddedMessage.
 */
#nullable enable annotations
using Lanlador.BraviLin.Interfaces;
using LANLADOR.AppKit.BraviLin.Devices;
using LANLADOR.AppKit.BTClassic;
using LANLADOR.AppKit.BTClassic.Abstracts;
using LANLADOR.AppKit.BTClassic.Messages;
using LANLADOR.AppKit.Core.Helpers;
using LANLADOR.AppKit.Core.Interfaces;
using LANLADOR.AppKit.Core.Interfaces.AppSettings;
using LANLADOR.AppKit.Core.Interfaces.DataAbstractions;
using LANLADOR.ConduitApp.Classes;
using LANLADOR.ConduitApp.Messages;
using LANLADOR.ConduitApp.Popups;
using LANLADOR.ConduitApp.ViewModels.PopupViewModels;
using ConduitApp;
using GalaSoft.MvvmLight.Messaging;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.Services
{
    // we have two different ways coordinating files, the FilesOffloadedFromDeviceThatHandlesNamingMessage
    // and the FilesOffloadedFromDeviceThatDoesntHandleNamingMessage
    public class BluetoothOffloadService
    {
        /// <summary>
        /// These services are read from the static App once, when this object is built, so App must
        /// have set them before the service is constructed.
        /// </summary>
        private readonly AerosLinkFileService AerosLinkFileService = App.AerosLinkFileService;
        private readonly AbstractAppSettings AppSettings = App.AppSettings;
        private readonly BluetoothDeviceManager? BluetoothDeviceManager = App.BluetoothDeviceManager as BluetoothDeviceManager;
        private readonly IBluetoothDeviceService BluetoothDeviceService = App.BluetoothDeviceService!;
        private readonly IFileSaveInterface FileSaveInterface = App.FileSaveInterface;
        private readonly IMessenger Messenger = App.Messenger!;

        /// <summary>
        /// Holds one wrapper per known offload-capable device. It is filled from the Init
        /// background task and from the connect handler, so every access takes a lock on the list.
        /// </summary>
        private readonly List<IBluetoothOffloadable> OffloadableDevices = new List<IBluetoothOffloadable>();
        /// <summary>
        /// Ensures the "inspections are being cached" notification goes out once per service
        /// instance. Nothing shown here resets it.
        /// </summary>
        private bool NotificationSent;

        public BluetoothOffloadService()
        {
        }

        /// <summary>
        /// Registers the message handlers first, so offloads and connections arriving while paired
        /// devices load are not missed. The device query then runs off the calling thread.
        /// </summary>
        public void Init()
        {
            Messenger.Register<FileOffloadedMessage>(this, FilesOffloadedFromDeviceThatHandlesNaming);
            Messenger.Register<Lanlador.BraviLin.Messages.FilesOffloadedMessage>(this, FilesOffloadedFromDeviceThatDoesntHandleNaming);
            Messenger.Register<AppForegroundedMessage>(this, AppBroughtToForeground);

            Messenger.Register<BluetoothDeviceConnected>(this, BluetoothDeviceConnected);

            Task.Run(() =>
            {
                BluetoothDeviceManager.UpdateBluetoothAdapterState(true);
                if (BluetoothDeviceService.SupportsPairing)
                {
                    var deviceTask = BluetoothDeviceManager.GetPairedBraviLin();
                    // The wait is safe to block on because it runs on a pool thread inside
                    // Task.Run, not on the caller of Init.
                    deviceTask.Wait();
                    foreach (var device in deviceTask.Result)
                    {
                        AddOffloadableDevice(device);
                    }
                }
            });
        }

        private void AddOffloadableDevice(BluetoothDevice device)
        {
            this.AddOffloadableDevice(CreateOffloadableDevice(device));
        }

        /// <summary>
        /// A null device is dropped; CreateOffloadableDevice returns null for devices that are
        /// neither FlexScan nor FocisFlex.
        /// </summary>
        private void AddOffloadableDevice(IBluetoothOffloadable device)
        {
            if (device != null)
                lock (OffloadableDevices)
                    OffloadableDevices.Add(device);
        }

        /// <summary>
        /// Drains the CachedOffloaded folder filled while the app was in the background. It groups
        /// files by their numeric prefix, names each group with the current fiber number, and moves
        /// it into the Offloaded tree.
        /// </summary>
        private void AppBroughtToForeground(AppForegroundedMessage obj)
        {
            Task.Run(() =>
            {
                string path = System.IO.Path.Combine(FileSaveInterface.DefaultSaveLocation, "CachedOffloaded");
                if (Directory.Exists(path))
                {
                    // do file move
                    List<FileOffloadedMessage> offloadedMessages = new List<FileOffloadedMessage>();
                    List<string> cachedFiles = new List<string>(Directory.EnumerateFiles(path));

                    // An empty cache folder is removed so the next foreground event skips this
                    // work.
                    if (cachedFiles.Count == 0)
                    {
                        Directory.Delete(path);
                        return;
                    }

                    // With no project set and no per-offload popup, the user gets one chance to
                    // configure naming. If the project is still empty afterwards, the next check
                    // discards every cached file.
                    if (AppSettings.UnamedSaveProject == String.Empty && !AppSettings.ShowPopupOnEachOffload)
                    {
                        PromptGetInspectionSaveLocation();
                    }

                    if (AppSettings.UnamedSaveProject == String.Empty && !AppSettings.ShowPopupOnEachOffload)
                    {
                        foreach (var item in cachedFiles)
                        {
                            FileSaveInterface.Delete(item);
                        }
                        return;
                    }

                    List<Tuple<List<string>, int>> inspectionGroupings = new List<Tuple<List<string>, int>>();

                    List<Tuple<string, int>> cachedFilesWithFiberNumber = new List<Tuple<string, int>> { };
                    // Cache names look like "3_<guid>.jpg", and the text before the first
                    // underscore is parsed: "3_ab12….jpg" gives 3. A name with no underscore or a
                    // non-numeric prefix throws, and that file is skipped and left in the folder.
                    foreach (var file in cachedFiles)
                    {
                        try
                        {
                            string fileName = Path.GetFileNameWithoutExtension(file);
                            fileName = fileName.Substring(0, fileName.IndexOf("_"));
                            cachedFilesWithFiberNumber.Add(new Tuple<string, int>(file, Int32.Parse(fileName)));
                        }
                        catch { }
                    }

                    // Files with the same prefix came from the same background batch, so they form
                    // one group that later shares a single fiber number.
                    foreach (var cachedFile in cachedFilesWithFiberNumber)
                    {
                        bool grouped = false;

                        foreach (var group in inspectionGroupings)
                        {
                            if (group.Item2 == cachedFile.Item2)
                            {
                                grouped = true;
                                group.Item1.Add(cachedFile.Item1);
                                break;
                            }
                        }

                        if (!grouped)
                        {
                            inspectionGroupings.Add(new Tuple<List<string>, int>(new List<string>(new string[] { cachedFile.Item1 }), cachedFile.Item2));
                        }
                    }

                    // Ascending prefix order replays batches in the order they were cached, so
                    // fiber numbers are assigned in arrival order.
                    inspectionGroupings.Sort(CompareByCacheIndex);

                    // This flag is only reassigned when ShowPopupOnEachOffload is on; otherwise it
                    // stays false for every group.
                    bool skipMessageSent = false;

                    for (int index = 0, length = inspectionGroupings.Count; index < length; index++)
                    {

                        if (AppSettings.ShowPopupOnEachOffload)
                        {
                            // Cancelling the popup deletes only this group's files and does not
                            // advance the fiber number.
                            skipMessageSent = !PromptGetInspectionSaveLocation();
                        }


                        if (skipMessageSent)
                        {
                            foreach (var item in inspectionGroupings[index].Item1)
                            {
                                FileSaveInterface.Delete(item);
                            }
                            continue;
                        }

                        foreach (var item in inspectionGroupings[index].Item1)
                        {
                            try
                            {
                                FileOffloadedMessage message = new FileOffloadedMessage();

                                // The number is left-padded to three digits: 7 becomes "007" and
                                // 1234 stays "1234".
                                string fiberNumberString = AppSettings.UnamedSaveFiberNumber.ToString();
                                while (fiberNumberString.Length < 3)
                                    fiberNumberString = "0" + fiberNumberString;

                                string passFailCharacter;
                                if (Path.GetExtension(item).ToLower() == ".gif")
                                {
                                    passFailCharacter = GetPassFailCharacterGif(File.ReadAllBytes(item));
                                }
                                else
                                {
                                    passFailCharacter = GetPassFailCharacterJpg(File.ReadAllBytes(item));
                                }


                                string containingFolder = AppSettings.UnamedSaveEnd1 + "_" + AppSettings.UnamedSaveEnd2 + "_" + AppSettings.UnamedSaveCable;
                                string fileNameWithoutExtension;
                                // Example: End1 "A", End2 "B", Cable "C", fiber 7 and pass
                                // character "P" give folder "A_B_C" and file "A-B-C_007_2_P". With
                                // pairing Before the file is "A-B-C_007_CleaningBefore_2_P".
                                if (AppSettings.UnamedPairing == LANLADOR.AppKit.Core.Resources.Translations.None)
                                {
                                    fileNameWithoutExtension = AppSettings.UnamedSaveEnd1 + "-" + AppSettings.UnamedSaveEnd2 + "-" + AppSettings.UnamedSaveCable + "_" + fiberNumberString + "_" + 2.ToString() + "_" + passFailCharacter;
                                }
                                else
                                {
                                    fileNameWithoutExtension = AppSettings.UnamedSaveEnd1 + "-" + AppSettings.UnamedSaveEnd2 + "-" + AppSettings.UnamedSaveCable + "_" + fiberNumberString + "_" + GetPairingFileText(AppSettings.UnamedPairing) + "_" + 2.ToString() + "_" + passFailCharacter;
                                }

                                // The path Move returns replaces the planned one, so the message
                                // carries the file's actual final location.
                                fileNameWithoutExtension = this.FileSaveInterface.Move(item, System.IO.Path.Combine(FileSaveInterface.DefaultSaveLocation, "Offloaded", AppSettings.UnamedSaveProject, containingFolder, fileNameWithoutExtension + System.IO.Path.GetExtension(item)));

                                message.FullFilePath = fileNameWithoutExtension;
                                message.FileName = System.IO.Path.GetFileName(message.FullFilePath);

                                offloadedMessages.Add(message);
                            }
                            catch { }
                        }

                        // The fiber number advances once per group, even if some of its files
                        // failed.
                        IncrementFiber();
                    }


                    // Messages are sent only after all groups are moved, so listeners see files
                    // that are already in place.
                    foreach (var item in offloadedMessages)
                    {
                        HandleOffloadedFiles(item);
                    }
                }
            });
        }

        /// <summary>
        /// Devices are matched by Name. Only a newly created wrapper gets the connect event
        /// forwarded here; a device already in the list is not notified by this handler.
        /// </summary>
        private void BluetoothDeviceConnected(BluetoothDeviceConnected args)
        {
            IBluetoothOffloadable? device;
            lock (OffloadableDevices)
                device = OffloadableDevices.Where(x => x.Name == args.Device.Name).FirstOrDefault();
            if (device == null)
            {
                device = CreateOffloadableDevice(args.Device);
                AddOffloadableDevice(device);
                device?.DeviceConnected(args);
            }
        }

        /// <summary>
        /// Orders groups by their cache prefix, ascending.
        /// </summary>
        private int CompareByCacheIndex(Tuple<List<string>, int> x, Tuple<List<string>, int> y)
        {
            return x.Item2.CompareTo(y.Item2);
        }

        private IBluetoothOffloadable? CreateOffloadableDevice(BluetoothDevice PairedDevice)
        {
            // The FlexScan check comes first, so a device that passes both checks becomes a
            // FlexScan.
            if (PairedDevice.IsFlexScanDevice())
            {
                return new FlexScan(PairedDevice);
            }

            if (PairedDevice.IsFocisFlexDevice())
            {
                return new FocisFlex(PairedDevice);
            }

            return null;
        }


        /// <summary>
        /// Only a batch whose first file is PREVIEW.jpg or PREVIEW.gif is renamed here. Any other
        /// batch skips straight to HandleOffloadedFiles with the names it arrived with.
        /// </summary>
        private void FilesOffloadedFromDeviceThatDoesntHandleNaming(Lanlador.BraviLin.Messages.FilesOffloadedMessage args)
        {
            if (args.Files.Count == 0)
                return;

            // FirstFiber message send because work flow for the inspeciton is too config project before inspcetion
            if (args.Files[0].FileName == "PREVIEW.jpg" || args.Files[0].FileName == "PREVIEW.gif")
            {
                if (AppSettings.UnamedSaveProject == string.Empty || AppSettings.ShowPopupOnEachOffload)
                {
                    if (App.AppIsInForeground)
                    {
                        // In the foreground the user is prompted. A cancel discards the batch only
                        // when the popup is shown on each offload; otherwise the empty-project
                        // check below decides.
                        if (!PromptGetInspectionSaveLocation() && AppSettings.ShowPopupOnEachOffload)
                        {
                            foreach (var item in args.Files)
                            {
                                FileSaveInterface.Delete(item.FullFilePath);
                            }
                            return;
                        }
                    }
                    else
                    {
                        int folderIndex;
                        // Post-increment: the batch uses the current index and the stored setting
                        // moves on. Every file in this batch shares the prefix, so
                        // AppBroughtToForeground later treats them as one group.
                        folderIndex = AppSettings.UnamedCacheIndex++;

                        foreach (var item in args.Files)
                        {
                            // name and place file in pending directory
                            // the app when it comes to the foreground will route the files or prompt for save location

                            string newFileName = folderIndex + "_" + Guid.NewGuid().ToString() + Path.GetExtension(item.FullFilePath);
                            if (!Directory.Exists(Path.Combine(FileSaveInterface.DefaultSaveLocation, "CachedOffloaded")))
                            {
                                Directory.CreateDirectory(Path.Combine(FileSaveInterface.DefaultSaveLocation, "CachedOffloaded"));
                            }
                            item.FullFilePath = FileSaveInterface.Move(item.FullFilePath, Path.Combine(FileSaveInterface.DefaultSaveLocation, "CachedOffloaded", newFileName));
                            item.FileName = Path.GetFileName(item.FullFilePath);
                        }


                        if (NotificationSent == false)
                        {
                            NotificationSent = true;
                            App.NotificationService.SendNotification("FlexApp", "Inspection naming must be configured, Inspections are currently being cached");
                        }
                        return;
                    }
                }

                // Reached after a prompt, or directly when naming is already set. A still-empty
                // project means there is nowhere to file the batch, so it is deleted.
                if (AppSettings.UnamedSaveProject == String.Empty)
                {
                    foreach (var item in args.Files)
                    {
                        FileSaveInterface.Delete(item.FullFilePath);
                    }
                    return;
                }


                foreach (var item in args.Files)
                {
                    // Every file in the batch takes the same fiber number; it advances once after
                    // the loop.
                    int fiberNumber = AppSettings.UnamedSaveFiberNumber;
                    String fiberNumberString = fiberNumber.ToString();
                    while (fiberNumberString.Length < 3)
                        fiberNumberString = "0" + fiberNumberString;
                    string passFailCharacter;
                    if (Path.GetExtension(item.FullFilePath).ToLower() == ".gif")
                    {
                        passFailCharacter = GetPassFailCharacterGif(File.ReadAllBytes(item.FullFilePath));
                    }
                    else
                    {
                        passFailCharacter = GetPassFailCharacterJpg(File.ReadAllBytes(item.FullFilePath));
                    }

                    string containingFolder = AppSettings.UnamedSaveEnd1 + "_" + AppSettings.UnamedSaveEnd2 + "_" + AppSettings.UnamedSaveCable;
                    string fileNameWithoutExtension;
                    if (AppSettings.UnamedPairing == LANLADOR.AppKit.Core.Resources.Translations.None)
                    {
                        fileNameWithoutExtension = AppSettings.UnamedSaveEnd1 + "-" + AppSettings.UnamedSaveEnd2 + "-" + AppSettings.UnamedSaveCable + "_" + fiberNumberString + "_" + 2.ToString() + "_" + passFailCharacter;
                    }
                    else
                    {
                        fileNameWithoutExtension = AppSettings.UnamedSaveEnd1 + "-" + AppSettings.UnamedSaveEnd2 + "-" + AppSettings.UnamedSaveCable + "_" + fiberNumberString + "_" + GetPairingFileText(AppSettings.UnamedPairing) + "_" + 2.ToString() + "_" + passFailCharacter;
                    }

                    // Unlike the cache path, an exception here is not caught, so a failing file
                    // stops the remaining renames and also skips the fiber increment.
                    item.FullFilePath = FileSaveInterface.Move(item.FullFilePath, System.IO.Path.Combine(FileSaveInterface.DefaultSaveLocation, "Offloaded", AppSettings.UnamedSaveProject, containingFolder, fileNameWithoutExtension + System.IO.Path.GetExtension(item.FullFilePath)));
                    item.FileName = Path.GetFileName(item.FullFilePath);
                }

                IncrementFiber();
            }

            foreach (var item in args.Files)
            {
                HandleOffloadedFiles(item);
            }
        }

        /// <summary>
        /// Builds a relative destination "Offloaded/Job/Route/name", keeping only the part of the
        /// file name before the first '|'.
        /// </summary>
        private void FilesOffloadedFromDeviceThatHandlesNaming(FileOffloadedMessage args)
        {
            string destination = System.IO.Path.Combine("Offloaded", args.Job, args.Route, args.FileName.Split(new char[] { '|' })[0]);
            // A destination that resolves outside Offloaded (for example a Job of "..") is
            // dropped: the file is not moved and no FileAddedMessage is sent.
            if (!IsInsideFolder("Offloaded", destination))
                return;

            args.FullFilePath = this.FileSaveInterface.Move(args.FullFilePath, destination);
            args.FileName = System.IO.Path.GetFileName(args.FullFilePath);
            this.HandleOffloadedFiles(args);
        }

        /// <summary>
        /// Both paths are resolved against the process's current directory. The trailing separator
        /// stops a sibling such as "OffloadedX" from passing as inside "Offloaded".
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            string folderFull = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string pathFull = Path.GetFullPath(path);
            return pathFull.StartsWith(folderFull, StringComparison.Ordinal);
        }

        /// <summary>
        /// Turns the localized pairing labels into fixed tokens for file names, so a name does not
        /// depend on the UI language. Any unmatched label gives "unknown".
        /// </summary>
        private String GetPairingFileText(string PairingText)
        {
            if (PairingText == LANLADOR.AppKit.Core.Resources.Translations.Before)
                return "CleaningBefore";
            else if (PairingText == LANLADOR.AppKit.Core.Resources.Translations.After)
                return "CleaningAfter";
            else if (PairingText == LANLADOR.AppKit.Core.Resources.Translations.AsFound)
                return "AsFound";
            else if (PairingText == LANLADOR.AppKit.Core.Resources.Translations.AsBuilt)
                return "AsBuilt";
            else if (PairingText == LANLADOR.AppKit.Core.Resources.Translations.Jumper)
                return "MaitingJumper";
            else if (PairingText == LANLADOR.AppKit.Core.Resources.Translations.Bulkhead)
                return "MaitingBulkhead";
            else if (PairingText == LANLADOR.AppKit.Core.Resources.Translations.Input)
                return "Input";
            else if (PairingText == LANLADOR.AppKit.Core.Resources.Translations.Output)
                return "Output";
            else return "unknown";
        }

        /// <summary>
        /// Reads the GIF comment extension that follows the logical screen descriptor and returns
        /// its tenth character.
        /// </summary>
        private String GetPassFailCharacterGif(byte[] image)
        {
            try
            {
                byte[] commentBytes = new byte[] { };
                string header = "";

                IReader file = new ByteArrayIReader(image);
                {
                    // The six header bytes are read only to move past them; the header text is not
                    // checked.
                    for (int i = 0; i < 6; i++)
                    {
                        header += (char)file.ReadByte();
                    }

                    file.ReadUInt16(); //width
                    file.ReadUInt16(); //height

                    Byte ExistingColorTableFlag = file.ReadByte();
                    file.ReadByte();  //Background Color Index
                    file.ReadByte();   //Pixel Aspect Ratio
                    // The low three bits encode the table size, so bits 010 give 2^(2+1) = 8
                    // entries, which is 24 bytes. The table is skipped only when the flag bit
                    // marking it as present is set.
                    int globalColorTableSize = (int)Math.Pow(2, (ExistingColorTableFlag & 0x07) + 1);
                    if ((ExistingColorTableFlag & 0x80) != 0)
                        file.ReadX(globalColorTableSize * 3);

                    // Reading the two bytes 0x21 (extension introducer) and 0xFE (comment label)
                    // as a little-endian UInt16 gives this value. The comment is found only when
                    // it directly follows the header and color table.
                    ushort Extension_Introducer_plus_Comment_Label = (ushort)(0x21 + (0xFE << 8));
                    if (file.ReadUInt16() == Extension_Introducer_plus_Comment_Label)
                    {
                        // Only the first comment sub-block is read, so at most 255 bytes.
                        int commentLength = file.ReadByte();
                        commentBytes = file.ReadX(commentLength);
                    }
                }

                // A missing comment leaves the array empty, and a comment shorter than ten
                // characters makes the index throw. Either way the catch returns "N".
                return Encoding.ASCII.GetString(commentBytes)[9].ToString() ?? ""; // its the 10 character
            }
            catch { }

            return "N";
        }


        /// <summary>
        /// Finds the first 0xFF 0xFE (JPEG comment marker) and returns the tenth character of that
        /// segment's text, or "N" if anything fails.
        /// </summary>
        private String GetPassFailCharacterJpg(byte[] image)
        {
            try
            {
                byte[] pattern = new byte[] { 0xFF, 0xFE };
                var i = 0;
                // If the marker is never found, i ends at image.Length and the next index throws,
                // which yields "N".
                for (i = 0; i < image.Length; i++)
                {
                    if (image.Skip(i).Take(pattern.Length).SequenceEqual(pattern))
                        break;
                }

                // The segment length is big-endian and counts its own two bytes. The bytes are
                // swapped for BitConverter, and 2 is subtracted: 0x00 0x10 gives 16, then 14 data
                // bytes.
                int len = BitConverter.ToUInt16(new byte[] { image[i + 3], image[i + 2] }, 0) - 2;

                // When the byte right after the declared segment is not a marker but the byte two
                // further on is, the comment is taken to run two bytes longer. For example, 14
                // becomes 18, which is written back into this in-memory array, and then 16 bytes
                // are copied.
                if (image[i + 4 + len] != 0xFF && image[i + 6 + len] == 0xFF)
                {
                    len += 4;
                    var bLen = BitConverter.GetBytes((UInt16)len);
                    image[i + 3] = bLen[0];
                    image[i + 2] = bLen[1];
                    len -= 2;
                }

                var bytes = new byte[len];
                Buffer.BlockCopy(image, i + 4, bytes, 0, len);

                var passFailCharacter = Encoding.UTF8.GetString(bytes)[9];

                return passFailCharacter.ToString() ?? "";
            }
            catch { }

            return "N";
        }

        /// <summary>
        /// The extension is compared in lowercase, so ".JPG" counts as an inspection. Unlisted
        /// types follow AutoUploadOther.
        /// </summary>
        private void HandleOffloadedFiles(FileOffloadedMessage args)
        {
            string fileType = Path.GetExtension(args.FileName).ToLower();

            bool autoProcess = fileType switch
            {
                ".atd" => App.AppSettings.AutoUploadReadings,
                ".sor" => App.AppSettings.AutoUploadTraces,
                ".gif" => App.AppSettings.AutoUploadInspections,
                ".jpg" => App.AppSettings.AutoUploadInspections,
                ".pdf" => App.AppSettings.AutoUploadReports,
                ".json" => App.AppSettings.AutoUploadReports,
                _ => App.AppSettings.AutoUploadOther,
            };

            // at this point we have saved the file
            if (autoProcess)
            {
                AerosLinkFileService.MarkFileForUpload(args.FullFilePath);
            }

            // send the message to get the file added
            Folder containingFolder = FileService.GetFolderFromFilePath(args.FullFilePath);
            string fileNameWithoutExtenstion = System.IO.Path.GetFileNameWithoutExtension(args.FullFilePath);

            // FileAddedMessage carries the final path and a folder derived from it, so listeners
            // can show the file without scanning the disk.
            Messenger.Send(new FileAddedMessage() { ContainingFolder = containingFolder, FileName = System.IO.Path.GetFileName(args.FullFilePath), FilePath = args.FullFilePath, ItemName = fileNameWithoutExtenstion, SenderDeviceRecievedFrom = args.DeviceOffloading });
        }

        private void IncrementFiber()
        {
            AppSettings.UnamedSaveFiberNumber += 1;
        }

        /// <summary>
        /// Returns WasOkPressed from the popup's view model, read right after Show returns.
        /// </summary>
        private bool PromptGetInspectionSaveLocation()
        {

            ConfigureInspectionNamingPopup popup = new ConfigureInspectionNamingPopup();
            popup.Show();
            ConfigureInspectionNamingPopupViewModel viewModel = popup.BindingContext as ConfigureInspectionNamingPopupViewModel;
            return viewModel.WasOkPressed;
        }
    }
}
