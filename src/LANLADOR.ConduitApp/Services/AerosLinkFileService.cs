/*
 * Keeps a persisted, ordered list of local file paths to upload and drains it in a background
 * loop. The constructor loads the list from the settings as JSON, and every add or remove saves it
 * back; all list access goes through the Gate lock. Marking a file, an account status message, a
 * connectivity change or the app returning to the foreground each call UploadMarkedFiles. That
 * loop takes the first path, uploads it through AerosUploadService, then unmarks it, bumps the
 * synced counter, sends FileUploadedMessage and may delete the file. CurrentlyUploading stops a
 * second call from starting another loop while one runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ConduitApp;
using LANLADOR.AppKit.aeRosLink.Messages;
using LANLADOR.AppKit.aeRosLink.Services;
using LANLADOR.ConduitApp.Classes;
using LANLADOR.ConduitApp.Messages;
using CommonServiceLocator;
using Newtonsoft.Json;

namespace LANLADOR.ConduitApp.Services
{
    /// <summary>
    /// The upload queue: files marked for the cloud, kept in the settings across restarts, and sent
    /// one by one to the selected organization's drive while the user is signed in and online.
    /// </summary>
    public class AerosLinkFileService
    {
        private const string MarkedFilesKey = "FilesMarkedForUpload";
        private readonly object Gate = new object();
        private readonly List<string> MarkedFiles;

        public AerosLinkFileService()
        {
            // With no stored value the default "[]" gives an empty list; otherwise the order saved
            // last time becomes the upload order.
            MarkedFiles = JsonConvert.DeserializeObject<List<string>>(App.AppSettings.Get(MarkedFilesKey, "[]"));
            // A selected organization, a network that comes back and a return to the app each
            // restart the queue.
            App.Messenger.Register<AerosLinkAccountStatus>(this, message => UploadMarkedFiles());
            App.Messenger.Register<ConnectivityChangedMessage>(this, message => UploadMarkedFiles());
            App.Messenger.Register<AppForegroundedMessage>(this, message => UploadMarkedFiles());
        }

        public bool CurrentlyUploading { get; private set; }

        public int NumberOfFilesToTransfer
        {
            get
            {
                lock (Gate)
                {
                    return MarkedFiles.Count;
                }
            }
        }

        public bool IsFileMarkedForUpload(string filePath)
        {
            lock (Gate)
            {
                return MarkedFiles.Contains(filePath);
            }
        }

        public bool IsItemMarkedForUpload(Item item)
        {
            // True only when every path of the item is marked; an item with no paths counts as
            // marked, because All is true on an empty sequence.
            return App.FileService.GetFilePath(item).All(IsFileMarkedForUpload);
        }

        public void MarkFileForUpload(string filePath)
        {
            lock (Gate)
            {
                // The check keeps duplicates out, so marking the same path twice leaves one entry
                // and skips the second save.
                if (!MarkedFiles.Contains(filePath))
                {
                    MarkedFiles.Add(filePath);
                    Save();
                }
            }
            // Called outside the lock; if a loop is already running this returns at once, and that
            // loop reaches the new path when it takes the next first entry.
            UploadMarkedFiles();
        }

        public void MarkItemForUpload(Item item)
        {
            foreach (var filePath in App.FileService.GetFilePath(item))
            {
                MarkFileForUpload(filePath);
            }
        }

        public void UnMarkItemForUpload(Item item)
        {
            foreach (var filePath in App.FileService.GetFilePath(item))
            {
                UnMarkFileForUpload(filePath);
            }
        }

        private void UnMarkFileForUpload(string filePath)
        {
            lock (Gate)
            {
                if (MarkedFiles.Remove(filePath))
                {
                    Save();
                }
            }
        }

        private void Save()
        {
            App.AppSettings.Set(MarkedFilesKey, JsonConvert.SerializeObject(MarkedFiles));
        }

        /// <summary>
        /// Sends the marked files until none is left or one fails; a failed file stays marked.
        /// </summary>
        private async void UploadMarkedFiles()
        {
            // The check and the set happen under one lock, so of two concurrent calls only one
            // passes; the other returns immediately.
            lock (Gate)
            {
                if (CurrentlyUploading)
                {
                    return;
                }
                CurrentlyUploading = true;
            }
            try
            {
                var uploadService = ServiceLocator.Current.GetInstance<AerosUploadService>();
                var offloaded = Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloaded");
                // Re-checked before each file, so signing out, losing the organization or losing
                // internet ends the loop after the current file, with the remaining paths still
                // marked.
                while (App.AerosLinkAccountService.IsSignedIn && App.AerosLinkAccountService.Organization != null && App.Connectivity.HasInternetAccess)
                {
                    string filePath;
                    lock (Gate)
                    {
                        filePath = MarkedFiles.FirstOrDefault();
                        if (filePath == null)
                        {
                            // Stops and clears the flag together, so a file marked now starts a new round.
                            CurrentlyUploading = false;
                            return;
                        }
                    }
                    // A path whose file no longer exists is dropped from the queue without any
                    // upload.
                    if (!File.Exists(filePath))
                    {
                        UnMarkFileForUpload(filePath);
                        continue;
                    }

                    var watch = Stopwatch.StartNew();
                    // Example: with offloaded as /data/Offloaded, /data/Offloaded/A/b.sor is sent
                    // as A/b.sor, and a file outside that folder is sent as just its name;
                    // separators become '/' in the remote path.
                    var remotePath = GetRelativePath(offloaded, filePath).Replace(Path.DirectorySeparatorChar, '/');
                    if (!await uploadService.SendFileToAeros(filePath, remotePath))
                    {
                        // A failed send ends the whole loop and leaves that file first in the
                        // queue, so the next trigger retries it before any other.
                        break;
                    }
                    UnMarkFileForUpload(filePath);
                    App.AppSettings.AerosSyncedCounter++;
                    App.Messenger.Send(new FileUploadedMessage { FileName = Path.GetFileName(filePath), FilePath = filePath, TimeTaken = watch.ElapsedMilliseconds });
                    if (DeleteAfterUpload(Path.GetExtension(filePath).ToLower()))
                    {
                        App.FileService.DeleteFile(filePath);
                    }
                }
                CurrentlyUploading = false;
            }
            catch (Exception e)
            {
                // Any exception ends the loop but clears the flag, so the next trigger can start a
                // new loop.
                CurrentlyUploading = false;
                App.Logger.Exception("Uploading the marked files stopped", e, GetType(), nameof(UploadMarkedFiles));
            }
        }

        private static string GetRelativePath(string folder, string filePath)
        {
            // The separator is appended before comparing, so a sibling folder such as OffloadedOld
            // is not taken as inside; the +1 skips that separator in the result.
            return filePath.StartsWith(folder + Path.DirectorySeparatorChar) ? filePath.Substring(folder.Length + 1) : Path.GetFileName(filePath);
        }

        private static bool DeleteAfterUpload(string extension)
        {
            switch (extension)
            {
                case ".atd":
                    return App.AppSettings.AutoDeleteReadings;
                case ".sor":
                    return App.AppSettings.AutoDeleteTraces;
                case ".jpg":
                case ".gif":
                    return App.AppSettings.AutoDeleteInspections;
                case ".pdf":
                case ".json":
                    return App.AppSettings.AutoDeleteReports;
                default:
                    return App.AppSettings.AutoDeleteOther;
            }
        }
    }
}
