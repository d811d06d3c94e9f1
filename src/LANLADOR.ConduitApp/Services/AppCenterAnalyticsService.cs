/*
 * Collects usage analytics for the app and sends them as App Center events. Crash reporting is
 * switched on or off by the same user setting. The constructor starts App Center and then calls
 * Init, which applies that setting and subscribes to messenger messages for offloaded, uploaded
 * and shared files and for generic analytics events. Page calls and message handlers send events
 * at once through TrackEvent and also build up per-session counters, timing lists and device sets
 * in instance fields. LogEndSession later turns that state, together with live counts from the
 * file services, into one summary event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LANLADOR.AppKit.Core.Messages;
using LANLADOR.AppKit.BTClassic.Messages;
using LANLADOR.AppKit.BTClassic.Abstracts;
using LANLADOR.AppKit.BraviLin.Devices;
using System.IO;
using LANLADOR.ConduitApp.Messages;
using Lanlador.BraviLin.Messages;
using ConduitApp;
using System.Globalization;
using System.Runtime.CompilerServices;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace LANLADOR.ConduitApp.Services
{
    public class AppCenterAnalyticsService
    {
        /// <summary>
        /// These counters live as long as this instance and nothing in the class resets them, so
        /// LogEndSession reports totals since construction.
        /// </summary>
        int NumberOfFilesOffloadedThisSession;
        int NumberofFilesSharedThisSession;
        int NumberOfFilesUploadedThisSessions;
        /// <summary>
        /// These dictionaries act as sets: key and value are always the same string, and every add
        /// is guarded by a ContainsKey check, so duplicates are skipped.
        /// </summary>
        readonly Dictionary<string, string> DevicesPairedThisSession = new Dictionary<string, string>();
        readonly Dictionary<string, string> ExistingDevicesUsedThisSession = new Dictionary<string, string>();
        /// <summary>
        /// Offload and upload durations are kept only when nonzero and feed the averages in
        /// LogEndSession.
        /// </summary>
        readonly List<long> OffloadTimes = new List<long>();
        readonly Dictionary<string, string> TypesOfDevicesUsedThisSession = new Dictionary<string, string>();
        readonly List<long> UploadTimes = new List<long>();


        public AppCenterAnalyticsService()
        {
            // App Center is started with both the Analytics and Crashes services before Init runs,
            // so the enable calls and events that follow act on started services.
            Microsoft.AppCenter.AppCenter.Start("ios=<ios-app-secret>;" +
                  "uwp=<uwp-app-secret>;" +
                  "android=<android-app-secret>;",
                  typeof(Analytics), typeof(Crashes));
            // Init is async void, so the constructor returns before the enable calls and the
            // messenger registrations have finished.
            Init();
        }

        public void BluetoothpairingPageOpened()
        {
            Dictionary<string, string> Props = new Dictionary<string, string>();
            TrackEvent("Bluetooth Page Opened", Props);
        }

        public void DevicePaired(BluetoothDevice item)
        {
            var props = new Dictionary<string, string>
            {
                { "Name", item.Name }
            };

            // Only the first matching device check sends an event. A device that matches none of
            // them sends no pairing event but is still recorded below.
            if (item.IsFocisFlexDevice())
                TrackEvent("Focis FlexDevice Paired", props);
            else if (item.IsFlexScanDevice())
                TrackEvent("FlexScan Device Paired", props);
            else if (item.IsLANLADORDevice())
                TrackEvent("LANLADORDevice Paired", props);

            // The set is keyed by name, so two devices with the same name count once in the
            // end-of-session summary.
            if (!DevicesPairedThisSession.ContainsKey(item.Name))
                DevicesPairedThisSession.Add(item.Name, item.Name);

        }

        public void DeviceUnpaired(BluetoothDevice item)
        {
            var props = new Dictionary<string, string>
            {
                { "Name", item.Name }
            };
            TrackEvent("Bluetooth Device UnPaired", props);
        }

        public void FileShared(string fileName)
        {
            // The file name is not used; only the shared count grows.
            NumberofFilesSharedThisSession++;
        }

        /// <summary>
        /// All three sharing paths add to the same counter: this method, FileShared and the
        /// FilesSharedMessage handler.
        /// </summary>
        public void FilesShared(List<string> files)
        {
            NumberofFilesSharedThisSession += files.Count;
        }

        public async void Init()
        {
            // One setting governs both analytics and crash reporting.
            await Analytics.SetEnabledAsync(App.AppSettings.AppCenterAnalytics);
            await Crashes.SetEnabledAsync(App.AppSettings.AppCenterAnalytics);
            // Handlers are registered only after both awaits finish, so messages sent before then
            // are not counted. FileOffloadedMessage and FilesOffloadedMessage go to the two
            // FileOffloaded overloads, chosen by parameter type.
            App.Messenger.Register<AnalyticsMessage>(this, MessageReceived);
            App.Messenger.Register<FileOffloadedMessage>(this, FileOffloaded);
            App.Messenger.Register<FilesOffloadedMessage>(this, FileOffloaded);
            App.Messenger.Register<FileUploadedMessage>(this, FileUploaded);
            App.Messenger.Register<FilesSharedMessage>(this, FileShared);
        }

        public void InQueuePageViewed()
        {
            Dictionary<string, string> Props = new Dictionary<string, string>();
            TrackEvent("In Queue Page Opened", Props);
        }

        public void LocalFilesViewed()
        {
            Dictionary<string, string> Props = new Dictionary<string, string>();
            TrackEvent("Local Files Page Opened", Props);
        }

        public void LogCurrentSettings()
        {
            // Each boolean setting is sent as its ToString text, so values arrive as "True" or
            // "False".
            Dictionary<string, string> Props = new Dictionary<string, string>
            {
                { "AppCenter Analytics", App.AppSettings.AppCenterAnalytics.ToString() },
                { "Include Email with Crash Reports", App.AppSettings.IncludeEmailWithCrashReports.ToString() },
                { "Start Service On Boot", App.AppSettings.StartBackgroundServiceOnBoot.ToString() },
                { "Auto-Upload Traces", App.AppSettings.AutoUploadTraces.ToString() },
                { "Auto-Delete Traces", App.AppSettings.AutoDeleteTraces.ToString() },
                { "Auto-Upload Inspections", App.AppSettings.AutoUploadInspections.ToString() },
                { "Auto-Delete Inspections", App.AppSettings.AutoDeleteInspections.ToString() },
                { "Auto-Upload Readings", App.AppSettings.AutoUploadReadings.ToString() },
                { "Auto-Delete Readings", App.AppSettings.AutoDeleteReadings.ToString() },
                { "Auto-Upload Reports", App.AppSettings.AutoUploadReports.ToString() },
                { "Auto-Delete Reports", App.AppSettings.AutoDeleteReports.ToString() },
                { "Auto-Upload Other", App.AppSettings.AutoUploadOther.ToString() },
                { "Auto-Delete Other", App.AppSettings.AutoDeleteOther.ToString() }
            };

            TrackEvent("Settings Modified", Props);
        }

        public void LogEndSession()
        {
            Dictionary<string, string> Props = new Dictionary<string, string>();
            string deviceType = "";
            string devices = "";
            string existingdevices = "";
            string pairedDevices = "";
            // count numbers the entries in each list. It is reset after the device types but not
            // between existing and paired devices, so those two share one running sequence.
            int count = 1;
            int existing = 1;
            int paired = 1;

            foreach (string Device in TypesOfDevicesUsedThisSession.Values)
            {
                deviceType += $"{count}:{Device} ";
                count++;
            }
            count = 1;

            // Example: existing devices A and B and paired device C give Devices Used "1:A 2:B 3:C
            // ", Existing Devices "1:A 2:B " and Devices Paired This Session "3:C ".
            foreach (string Device in ExistingDevicesUsedThisSession.Values)
            {
                devices += $"{count}:{Device} ";
                existingdevices += $"{count}:{Device} ";
                existing++;
                count++;
            }

            foreach (string Device in DevicesPairedThisSession.Values)
            {
                devices += $"{count}:{Device} ";
                pairedDevices += $"{count}:{Device} ";
                paired++;
                count++;
            }

            Props.Add("Device Types Used", deviceType);
            Props.Add("Devices Used", devices);
            Props.Add("Devices Paired This Session", pairedDevices);
            Props.Add("Existing Devices", existingdevices);
            Props.Add("Number of Files Offloaded", NumberOfFilesOffloadedThisSession.ToString());
            Props.Add("Nuber of Files Shared", NumberofFilesSharedThisSession.ToString());
            Props.Add("Number Of Files Uploaded", NumberOfFilesUploadedThisSessions.ToString());
            // These two counts are read live from the file services when the event is built, not
            // from session state.
            Props.Add("Number Of Files Left In app", App.FileService.GetItemsCount().ToString());
            Props.Add("Number Of Files Awaiting Upload", App.AerosLinkFileService.NumberOfFilesToTransfer.ToString());
            // Averages are divided by 1000 and rounded to one decimal, and 0 is reported for an
            // empty list. For times 1200 and 2600, the average 1900 is sent as 1.9.
            Props.Add("Average Offload Time", (OffloadTimes.Count > 0 ? Math.Round(OffloadTimes.Average() / 1000, 1) : 0).ToString());
            Props.Add("Average Upload Time", (UploadTimes.Count > 0 ? Math.Round(UploadTimes.Average() / 1000, 1) : 0).ToString());

            TrackEvent("Session End", Props);
        }

        public void LogFirstLaunch()
        {
            string Language = "";
            string ManuFacturer = "";
            string Name = "";
            string Model = "";
            string Platform = "";
            string vers = "";

            // Each lookup is wrapped so that a failure leaves its field as an empty string rather
            // than stopping the event.
            try { Language = CultureInfo.CurrentCulture.DisplayName; } catch { }
            try
            {
                ManuFacturer = Xamarin.Essentials.DeviceInfo.Manufacturer;
                Model = Xamarin.Essentials.DeviceInfo.Model;
                Name = Xamarin.Essentials.DeviceInfo.Name;
                // Platform stays empty for any platform other than these four. If a property in
                // this block throws, the rest of the block is skipped and those fields stay empty.
                if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.Android)
                    Platform = "Android";
                if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.iOS)
                    Platform = "IOS";
                if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.macOS)
                    Platform = "Mac";
                if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.UWP)
                    Platform = "Windows";
                vers = Xamarin.Essentials.DeviceInfo.VersionString;

            }
            catch { }

            Dictionary<string, string> Props = new Dictionary<string, string>
            {
                { "Language", Language },
                { "ManuFacturer", ManuFacturer },
                { "Name", Name },
                { "Model", Model },
                { "Platform", Platform },
                { "Version", vers },
            };

            TrackEvent("New Install", Props);
        }

        /// <summary>
        /// Gathers the same device facts as LogFirstLaunch with the same empty-string fallbacks,
        /// then adds the account sign-in state.
        /// </summary>
        public void LogNewSession()
        {
            string Language = "";
            string ManuFacturer = "";
            string Name = "";
            string Model = "";
            string Platform = "";
            string vers = "";

            try { Language = CultureInfo.CurrentCulture.DisplayName; } catch { }

            try
            {
                ManuFacturer = Xamarin.Essentials.DeviceInfo.Manufacturer;
                Model = Xamarin.Essentials.DeviceInfo.Model;
                Name = Xamarin.Essentials.DeviceInfo.Name;
                if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.Android)
                    Platform = "Android";
                if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.iOS)
                    Platform = "IOS";
                if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.macOS)
                    Platform = "Mac";
                if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.UWP)
                    Platform = "Windows";
                vers = Xamarin.Essentials.DeviceInfo.VersionString;

            }
            catch { }

            Dictionary<string, string> Props = new Dictionary<string, string>
            {
                { "Language", Language },
                { "ManuFacturer", ManuFacturer },
                { "Name", Name },
                { "Model", Model },
                { "Platform", Platform },
                { "Version", vers },
                { "User Is Logged In", App.AerosLinkAccountService.IsSignedIn.ToString() }
            };

            TrackEvent("New Session", Props);
        }

        public async void RefreshEnabled()
        {
            // Re-applies the analytics setting after it changes, using the same flag for both
            // services as Init.
            await Analytics.SetEnabledAsync(App.AppSettings.AppCenterAnalytics);
            await Crashes.SetEnabledAsync(App.AppSettings.AppCenterAnalytics);
        }

        public void StopClicked()
        {
            Dictionary<string, string> Props = new Dictionary<string, string>();
            TrackEvent("Stop Service Clicked", Props);
        }


        /// <summary>
        /// Track a event.
        /// </summary>
        /// <param name="Name">Name of event</param>
        /// <param name="Props">Optional list of props to track</param>
        public void TrackEvent(string Name, Dictionary<string, string> Props)
        {
            // Every event sent by the class passes through here.
            Analytics.TrackEvent(Name, Props);
        }

        /// <summary>
        /// Track a single property of a event
        /// </summary>
        /// <param name="Name">Name of Event</param>
        /// <param name="PropName">Name of Prop</param>
        /// <param name="Prop">Prop</param>
        public void TrackEvent(string Name, string PropName, string Prop)
        {
            // Wraps a single property in a one-entry dictionary.
            var props = new Dictionary<string, string>
            {
                { PropName, Prop }
            };

            TrackEvent(Name, props);
        }


        /// <summary>
        /// A file offloaded message has been sent. Devices send these from tasks of their own, so
        /// the bookkeeping takes one at a time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void FileOffloaded(FileOffloadedMessage obj)
        {
            // A zero time is left out of the average, but the file is still counted.
            if (obj.TimeTaken != 0)
                OffloadTimes.Add((long)obj.TimeTaken);

            NumberOfFilesOffloadedThisSession++;

            // Device is null when the message names no device. Time Taken is divided by 1000 and
            // rounded to one decimal.
            var props = new Dictionary<string, string>
            {
                { "Device", obj.DeviceOffloading?.Name },
                { "File Type", Path.GetExtension(obj.FileName) },
                { "Time Taken", Math.Round(obj.TimeTaken / 1000, 1).ToString() }
            };
            // Device bookkeeping happens only when the message names a device.
            if(obj.DeviceOffloading != null)
            {
                bool DeviceIsPaired = DevicesPairedThisSession.ContainsKey(obj.DeviceOffloading.Name);
                bool DeviceWasPaired = ExistingDevicesUsedThisSession.ContainsKey(obj.DeviceOffloading.Name);

                // A device joins the existing set only if it was not paired this session and is
                // not already listed.
                if (!DeviceIsPaired && !DeviceWasPaired)
                    ExistingDevicesUsedThisSession.Add(obj.DeviceOffloading.Name, obj.DeviceOffloading.Name);

                if (obj.DeviceOffloading is FlexScan)
                {
                    if (!TypesOfDevicesUsedThisSession.ContainsKey("FlexScan"))
                        TypesOfDevicesUsedThisSession.Add("FlexScan", "FlexScan");

                    props.Add("Device Type", "FlexScan");
                }
                else if (obj.DeviceOffloading is FocisFlex)
                {
                    if (!TypesOfDevicesUsedThisSession.ContainsKey("FocisFlex"))
                        TypesOfDevicesUsedThisSession.Add("FocisFlex", "FocisFlex");

                    props.Add("Device Type", "FocisFlex");
                }
                else if (!TypesOfDevicesUsedThisSession.ContainsKey("OtherDevice"))
                    TypesOfDevicesUsedThisSession.Add("OtherDevice", "OtherDevice");
            }

            TrackEvent("File Offloaded", props);
        }

        /// <summary>
        /// Each file in the batch goes through the single-file handler, which takes the instance
        /// lock once per file, so a batch is not handled as one locked step.
        /// </summary>
        private void FileOffloaded(FilesOffloadedMessage obj)
        {
            foreach (var file in obj.Files)
            {
                FileOffloaded(file);
            }
        }

        private void FileShared(FilesSharedMessage obj)
        {
            // Adds the count carried by the message rather than one per message.
            NumberofFilesSharedThisSession += obj.NumberOfFilesShared;
        }

        private void FileUploaded(FileUploadedMessage obj)
        {
            // Unlike offloads, the upload Time Taken property is the raw value, not divided by
            // 1000.
            if (obj.TimeTaken != 0)
                UploadTimes.Add(obj.TimeTaken);

            NumberOfFilesUploadedThisSessions++;

            var props = new Dictionary<string, string>
            {
                { "File Type", Path.GetExtension(obj.FileName) },
                { "Time Taken", obj.TimeTaken.ToString() }
            };

            TrackEvent("File Uploaded", props);
        }

        private void MessageReceived(AnalyticsMessage obj)
        {
            // Forwards the name and properties of a generic analytics message unchanged.
            TrackEvent(obj.Name, obj.Props);
        }
    }
}
