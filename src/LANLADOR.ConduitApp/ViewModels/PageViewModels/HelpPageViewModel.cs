/*
 * Builds the help screen's expandable product sections and handles the actions behind each entry:
 * web links, remote PDF guides, Bluetooth pairing image carousels, and a log-export email. The
 * constructor records the app version, wires the email command, then calls RefreshItems to fill
 * HelpListViewItems with HelpPageItem groups. The commands on their HelpPageSubItem entries call
 * LinkTapped, NavigationService.DisplayRemotePDF or one of the two pairing methods. Every group
 * shares ListViewItemExpanded as its expand command. EmailLogsTapped zips the log folder into the
 * cache, assembles a device and user summary, and opens the mail composer with the zip attached.
 */
using LANLADOR.ConduitApp.Classes;
using LANLADOR.ConduitApp.Pages;
using LANLADOR.ConduitApp.Resources;
using ConduitApp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using Xamarin.Essentials;
using Xamarin.Forms;
using ColorResources = LANLADOR.ConduitApp.Resources.ColorResources;
using InAppTranslations = LANLADOR.ConduitApp.Resources.InAppTranslations;
using Translations = LANLADOR.AppKit.Core.Resources.Translations;
using DefaultValues = LANLADOR.AppKit.Core.DefaultValues;

namespace LANLADOR.ConduitApp.ViewModels.PageViewModels
{
    public class HelpPageViewModel : Base.BasePageViewModel
    {
        /// <summary>
        /// Captured once in the constructor from VersionTracking.CurrentVersion and only read when
        /// EmailLogsTapped builds the email body.
        /// </summary>
        private readonly string versionNumber;

        /// <summary>
        /// Backing field for HelpListViewItems; RefreshItems replaces the whole collection rather
        /// than clearing it.
        /// </summary>
        private ObservableCollection<HelpPageItem> helpListViewItems;

        public HelpPageViewModel()
        {
            Logger.PageOpened("The Help Page was opened.");
            // Read before RefreshItems runs, and being readonly it cannot change for the life of
            // this view model.
            versionNumber = VersionTracking.CurrentVersion;

            // Command<object> matches the object parameter of EmailLogsTapped; that method ignores
            // the parameter.
            EmailLogs = new Command<object>(EmailLogsTapped);

            // Runs in the constructor, so HelpListViewItems is already populated when the page
            // first binds to it.
            RefreshItems();
        }

        /// <summary>
        /// Bound from the page; executing it starts the zip-and-email flow in EmailLogsTapped.
        /// </summary>
        public Command EmailLogs { get; set; }

        public ObservableCollection<HelpPageItem> HelpListViewItems
        {
            get { return helpListViewItems; }
            set
            {
                helpListViewItems = value;
                // Raising the change lets a binding pick up the new collection object when
                // RefreshItems swaps it in. Later Add calls are reported through the collection's
                // own CollectionChanged events.
                OnPropertyChanged(nameof(HelpListViewItems));
            }
        }

        /// <summary>
        /// "dynamically update height of ViewCells in ListView
        /// when user expands or collapses the ViewCell" - see https://github.com/xamarin/Xamarin.Forms/issues/10024
        /// </summary>
        public void ListViewItemExpanded(object sender)
        {
            // The sender must be the ViewCell that was expanded or collapsed. Any other object
            // makes the as-cast yield null, and the ForceUpdateSize call then throws a
            // NullReferenceException. ForceUpdateSize makes the ListView measure that cell again.
            Logger.PageOpened("A list view item has been expanded calling force update size");
            (sender as ViewCell).ForceUpdateSize();
        }

        public override void OnAppearing()
        {
            // Adds nothing to the base behaviour; the list is built in the constructor, not on
            // each appearance.
            base.OnAppearing();
        }

        public void RefreshItems()
        {
            Logger.Information("Refreshing the help page items");
            // A fresh collection is assigned through the setter before any Add, so a second call
            // replaces the old groups instead of appending duplicates.
            HelpListViewItems = new ObservableCollection<HelpPageItem>();

            //bluetooth pairing help item
            ObservableCollection<HelpPageSubItem> bluetoothPairingHelpSubItems = new ObservableCollection<HelpPageSubItem>
            {
                new HelpPageSubItem(Base64Images.PdfFileIcon ,InAppTranslations.Inspection_Devices, new Command(()=>{
                // Opens the inspection-device pairing walkthrough; InspectionPairingTapped chooses
                // the image set.
                InspectionPairingTapped();
                })),
            new HelpPageSubItem(Base64Images.PdfFileIcon, InAppTranslations.FlexScan_Devices, new Command(()=>{
                // Opens the same kind of walkthrough for the second device family, using the
                // eight-image sets in OTDRPairingTapped.
                OTDRPairingTapped();
                }))
            };
            // Groups appear in the order they are added: Bluetooth pairing, FS200, FS300,
            // FocisFlex, Lightning, then Duel. Each gets ListViewItemExpanded as its expand
            // command and false as its last argument.
            HelpListViewItems.Add(new HelpPageItem(Translations.BluetoothPairingHelp, bluetoothPairingHelpSubItems, new Command<object>(ListViewItemExpanded), false));

            //FS200 device item
            ObservableCollection<HelpPageSubItem> FS200DevicesSubItems = new ObservableCollection<HelpPageSubItem>
            {
                new HelpPageSubItem(Base64Images.BlueLinkIcon ,Translations.FS200ProductInfo, new Command(()=>{
                // The product-info link comes first in the group; LinkTapped checks connectivity
                // before opening it in a web view page.
                LinkTapped(DefaultValues.FS200FlexScanSiteUrl);
                }))
            };

            // Device.RuntimePlatform holds a single platform name, so at most one of these three
            // branches adds a quick-start guide. On any other platform the FS200 group holds only
            // the product link.
            if (Device.RuntimePlatform == Device.iOS)
            {
                FS200DevicesSubItems.Add(new HelpPageSubItem(Base64Images.PdfFileIcon, Translations.FS200QuickStartGuide, new Command(() =>
                {
                    // The second argument is the file name passed to DisplayRemotePDF along with
                    // the platform-specific URL; all three branches use the same name.
                    NavigationService.DisplayRemotePDF(DefaultValues.FS200QuickStartGuideUrliOS, "FS200QuickStartGuide.pdf");
                })));
            }
            if (Device.RuntimePlatform == Device.UWP)
            {
                FS200DevicesSubItems.Add(new HelpPageSubItem(Base64Images.PdfFileIcon, Translations.FS200QuickStartGuide, new Command(() =>
                {
                    NavigationService.DisplayRemotePDF(DefaultValues.FS200QuickStartGuideUrlUWP, "FS200QuickStartGuide.pdf");
                })));
            }
            if (Device.RuntimePlatform == Device.Android)
            {
                FS200DevicesSubItems.Add(new HelpPageSubItem(Base64Images.PdfFileIcon, Translations.FS200QuickStartGuide, new Command(() =>
                {
                    NavigationService.DisplayRemotePDF(DefaultValues.FS200QuickStartGuideUrlAndroid, "FS200QuickStartGuide.pdf");
                })));
            }

            // Added after the platform checks, so the group already contains its guide entry when
            // it reaches the list.
            HelpListViewItems.Add(new HelpPageItem(Translations.FS200, FS200DevicesSubItems, new Command<object>(ListViewItemExpanded), false));

            //FS300 item
            ObservableCollection<HelpPageSubItem> FS300DevicesSubItems = new ObservableCollection<HelpPageSubItem>
            {
                new HelpPageSubItem(Base64Images.BlueLinkIcon ,Translations.FS300ProductInfo, new Command(()=>{
                    LinkTapped(DefaultValues.FS300FlexScanSiteUrl);
                }))
            };
            // Same per-platform selection as the FS200 group, using the FS300 URLs and file name.
            if (Device.RuntimePlatform == Device.iOS)
            {
                FS300DevicesSubItems.Add(new HelpPageSubItem(Base64Images.PdfFileIcon, Translations.FS300QuickStartGuide, new Command(() =>
                {
                    NavigationService.DisplayRemotePDF(DefaultValues.FS300QuickStartGuideUrliOS, "FS300QuickStartGuide.pdf");
                })));
            }
            if (Device.RuntimePlatform == Device.UWP)
            {
                FS300DevicesSubItems.Add(new HelpPageSubItem(Base64Images.PdfFileIcon, Translations.FS300QuickStartGuide, new Command(() =>
                {
                    NavigationService.DisplayRemotePDF(DefaultValues.FS300QuickStartGuideUrlUWP, "FS300QuickStartGuide.pdf");
                })));
            }
            if (Device.RuntimePlatform == Device.Android)
            {
                FS300DevicesSubItems.Add(new HelpPageSubItem(Base64Images.PdfFileIcon, Translations.FS300QuickStartGuide, new Command(() =>
                {
                    NavigationService.DisplayRemotePDF(DefaultValues.FS300QuickStartGuideUrlAndroid, "FS300QuickStartGuide.pdf");
                })));
            }
            HelpListViewItems.Add(new HelpPageItem(Translations.FS300, FS300DevicesSubItems, new Command<object>(ListViewItemExpanded), false));

            //FocusFlex item
            ObservableCollection<HelpPageSubItem> focusFlexSubItems = new ObservableCollection<HelpPageSubItem>
            {
                new HelpPageSubItem(Base64Images.BlueLinkIcon ,Translations.FocisFlexProductInfo, new Command(()=>{
                    // This group is the same on every platform: a product link, a user guide PDF
                    // and two video links. All of them go through LinkTapped except the guide.
                    LinkTapped(DefaultValues.FocisFlexInfoURL);
                })),
                new HelpPageSubItem(Base64Images.PdfFileIcon ,Translations.FocisFlexUserGuide, new Command(()=>{
                    NavigationService.DisplayRemotePDF(DefaultValues.FocisFlexUserGuide, "FocisFlexUserGuide.pdf");
                })),
                new HelpPageSubItem(Base64Images.VideoIcon, Translations.CustomConfigurationVideo, new Command(()=>{
                    LinkTapped(DefaultValues.FocisFlexCustomerConfigurationVideoURL);
                })),
                new HelpPageSubItem(Base64Images.VideoIcon, Translations.FocisFlexFileManagerVideo, new Command(()=>{
                    LinkTapped(DefaultValues.FocisFlexFileManagerVideoURL);
                }))
            };
            HelpListViewItems.Add(new HelpPageItem(Translations.FocisFlex, focusFlexSubItems, new Command<object>(ListViewItemExpanded), false));

            //Lightning
            ObservableCollection<HelpPageSubItem> lightningSubItems = new ObservableCollection<HelpPageSubItem>
            {
                new HelpPageSubItem(Base64Images.BlueLinkIcon ,Translations.FocisLightningProductInfo, new Command(()=>{
                    // The Lightning and Duel groups follow the same two-entry pattern: product
                    // link, then user guide PDF.
                    LinkTapped(DefaultValues.FocisLightningInfoURL);
                })),
                new HelpPageSubItem(Base64Images.PdfFileIcon ,Translations.FocisLightningUserGuide, new Command(()=>{
                    NavigationService.DisplayRemotePDF(DefaultValues.FocisLightningUserGuideURL, "FocisLightningUserGuide.pdf");
                }))
            };
            HelpListViewItems.Add(new HelpPageItem(Translations.FocisLightning, lightningSubItems, new Command<object>(ListViewItemExpanded), false));

            //Duel
            ObservableCollection<HelpPageSubItem> duelSubItems = new ObservableCollection<HelpPageSubItem>
            {
                new HelpPageSubItem(Base64Images.BlueLinkIcon ,Translations.FocisDuelProductInfo, new Command(()=>{
                    LinkTapped(DefaultValues.FocisDuelInfoURL);
                })),
                new HelpPageSubItem(Base64Images.PdfFileIcon, Translations.FocisDuelUserGuide, new Command(()=>{
                    NavigationService.DisplayRemotePDF(DefaultValues.FocisDuelUserGuideURL, "FocisDuelUserGuide.pdf");
                }))
            };
            // Last group added, so it appears at the bottom of the list.
            HelpListViewItems.Add(new HelpPageItem(Translations.FocisDuel, duelSubItems, new Command<object>(ListViewItemExpanded), false));
        }

        #region Private Methods

        /// <summary>
        /// Only records the tap in the log; it performs no navigation.
        /// </summary>
        private void BluetoothHelpTapped(object obj)
        {
            Logger.UserInteraction("the user tapped the \"Bluetooth Help\" button");
        }

        /// <summary>
        /// Runs as async void from the EmailLogs command, so an exception escaping here would not
        /// reach the caller. Each risky step therefore has its own try/catch that logs the error
        /// and then either continues or returns.
        /// </summary>
        private async void EmailLogsTapped(object obj)
        {
            // Source Path
            string sourcePath = Path.Combine(FileSaveInterface.DefaultSaveLocation, "Logs");
            // A dedicated Export folder under the app cache holds the archive, so it can be wiped
            // on each run without touching other cached files.
            string cachePath = Path.Combine(FileSystem.CacheDirectory, "Export");

            try
            {
                // Clearing the folder first removes archives from earlier runs. If deletion fails,
                // the error is logged and the method still goes on to build the new archive.
                if (Directory.Exists(cachePath))
                {
                    Directory.Delete(cachePath, true);
                }
            }
            catch (Exception exp)
            {
                App.Logger.Exception("failed to email logs", exp);
            }
            // Destination Path
            string archiveFileName = $"FlexAppLogs_{DateTime.Now:yyyy-MM-dd-HH-mm-ss}.zip";
            // CreateDirectory does nothing when the folder already exists, for example after the
            // delete above failed.
            Directory.CreateDirectory(cachePath);
            string destinationArchiveFileName = Path.Combine(cachePath, archiveFileName);

            // ZipFile.CreateFromDirectory throws if the destination file already exists, so any
            // archive with the same name is removed first.
            if (File.Exists(destinationArchiveFileName))
                File.Delete(destinationArchiveFileName);

            // Create the Zip File
            try
            {
                // includeBaseDirectory is true, so entries sit under a top-level Logs folder
                // inside the zip, and Fastest trades archive size for speed. A missing or
                // unreadable Logs folder throws here.
                ZipFile.CreateFromDirectory(sourcePath, destinationArchiveFileName, System.IO.Compression.CompressionLevel.Fastest, true);
            }
            catch (Exception exp)
            {
                App.Logger.Exception("failed to email logs", exp);
                // Without an archive there is nothing to attach, so no email is composed.
                return;
            }

            // Every field starts as an empty string, so a failed lookup below leaves that value
            // blank in the body instead of stopping the email.
            string languageValue = "";
            string nameForUser = "";
            string emailAddressForUser = "";
            string deviceNameForUser = "";
            string phoneManuFacturer = "";
            string phoneModel = "";
            string phoneDeviceName = "";
            string phonePlatform = "";
            string phoneVersion = "";

            try
            {
                // DisplayName is the culture's full name, such as English (United States), not its
                // short code.
                languageValue = System.Globalization.CultureInfo.CurrentCulture.DisplayName;
            }
            catch (Exception exp)
            {
                App.Logger.Exception("Failed to set language string in email logs?", exp);
            }

            try
            {

                // The account email is read only when this setting is true; otherwise the Email
                // line stays blank. A failure while reading the account is logged and also leaves
                // it blank.
                if (AppSettings.IncludeEmailWithCrashReports == true)
                {
                    emailAddressForUser = AerosLinkAccountService.Account.AerosLinkUser.Email;
                }
            }
            catch (Exception exp)
            {
                App.Logger.Exception("Failed to set UserEmail string in email logs?", exp);
            }

            try
            {
                // Kept in its own try so that a settings failure here does not blank the phone
                // details gathered below.
                deviceNameForUser = AppSettings.LastUsedDevice;
            }
            catch (Exception exp)
            {
                App.Logger.Exception("Failed to set LastDevice string in email logs?", exp);
            }

            try
            {
                phoneManuFacturer = DeviceInfo.Manufacturer;
                phoneModel = DeviceInfo.Model;
                phoneDeviceName = DeviceInfo.Name;
                // One try covers every phone field, so an exception partway through leaves the
                // later fields blank. Only these four platforms map to a label; on any other
                // platform phonePlatform stays empty.
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    phonePlatform = "Android";
                }
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    phonePlatform = "IOS";
                }
                if (DeviceInfo.Platform == DevicePlatform.macOS)
                {
                    phonePlatform = "Mac";
                }
                if (DeviceInfo.Platform == DevicePlatform.UWP)
                {
                    phonePlatform = "Windows";
                }
                phoneVersion = DeviceInfo.VersionString;
            }
            catch (Exception exp)
            {
                App.Logger.Exception("Failed to set OS and Verson string in email logs?", exp);
            }

            // The doubled braces are escapes in the interpolated string and appear as single
            // literal braces around the phone details. The body ends with an Issue: label for the
            // user to fill in.
            string messageBody = $" LANLADOR FlexApp Logs \r\n Language: {languageValue} \r\n Name:{nameForUser} \r\n Email:{emailAddressForUser} \r\nLANLADOR Device Last used:{deviceNameForUser} \r\n Phone Info {{ \r\nManuFacturer:{phoneManuFacturer} \r\nModel:{phoneModel} \r\nName:{phoneDeviceName} \r\nPlatform:{phonePlatform} \r\nVersion:{phoneVersion} \r\nAppVersion:{versionNumber} \r\n}} \r\nIssue:";
            try
            {
                var message = new EmailMessage
                {
                    Subject = "FlexApp Error Log",

                    Body = messageBody,
                    To = new List<string> { "support@vendor.example" },
                    Attachments = new List<EmailAttachment> { new EmailAttachment(destinationArchiveFileName) }
                };
                // ComposeAsync opens the platform mail composer with recipient, subject, body and
                // the zip already filled in; sending is left to the user.
                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException fbsEx)
            {
                // Email is not supported on this device
                App.Logger.Exception("failed to email logs as email is not supported on this device?", fbsEx);
            }
            catch (Exception exp)
            {
                App.Logger.Exception("failed to email logs", exp);
            }
        }

        /// <summary>
        /// SupportsPairing picks the image set: true selects the Android screenshots, false selects
        /// the iOS ones. The strings are embedded resource names and must match the resource paths
        /// in the assembly exactly.
        /// </summary>
        private void InspectionPairingTapped()
        {
            if (BluetoothDeviceService.SupportsPairing)
            {
                List<string> androidImages = new List<string>()
                {
                    "LANLADOR.ConduitApp.Resources.EmbeddedImages.InspectionCarousel.Android.InspectionBTImage1.jpg",
                    "LANLADOR.ConduitApp.Resources.EmbeddedImages.InspectionCarousel.Android.InspectionBTImage2.jpg",
                    "LANLADOR.ConduitApp.Resources.EmbeddedImages.InspectionCarousel.Android.InspectionBTImage3.jpg",
                    "LANLADOR.ConduitApp.Resources.EmbeddedImages.InspectionCarousel.Android.InspectionBTImage4.jpg",
                    "LANLADOR.ConduitApp.Resources.EmbeddedImages.InspectionCarousel.Android.InspectionBTImage5.jpg",
                    "LANLADOR.ConduitApp.Resources.EmbeddedImages.InspectionCarousel.Android.InspectionBTImage6.jpg",
                    "LANLADOR.ConduitApp.Resources.EmbeddedImages.InspectionCarousel.Android.InspectionBTImage7.jpg",
                    "LANLADOR.ConduitApp.Resources.EmbeddedImages.InspectionCarousel.Android.InspectionBTImage8.jpg",
                    "LANLADOR.ConduitApp.Resources.EmbeddedImages.InspectionCarousel.Android.InspectionBTImage9.jpg"
                };

                // Both branches pass the same Bluetooth pairing title; only the image list
                // differs.
                ShowImagesInCarousel(androidImages, LANLADOR.AppKit.Core.Resources.Translations.BluetoothPairingHelp);
            }
            else
            {
                List<string> iOSImages = new List<string>()
                {
                    "LANLADOR.ConduitApp.Resources.EmbeddedImages.InspectionCarousel.iOS.InspectionBTImage1.jpg",
                    "LANLADOR.ConduitApp.Resources.EmbeddedImages.InspectionCarousel.iOS.InspectionBTImage2.jpg",
                    "LANLADOR.ConduitApp.Resources.EmbeddedImages.InspectionCarousel.iOS.InspectionBTImage3.jpg",
                    "LANLADOR.ConduitApp.Resources.EmbeddedImages.InspectionCarousel.iOS.InspectionBTImage4.jpg",
                    "LANLADOR.ConduitApp.Resources.EmbeddedImages.InspectionCarousel.iOS.InspectionBTImage5.jpg",
                    "LANLADOR.ConduitApp.Resources.EmbeddedImages.InspectionCarousel.iOS.InspectionBTImage6.jpg",
                    "LANLADOR.ConduitApp.Resources.EmbeddedImages.InspectionCarousel.iOS.InspectionBTImage7.jpg",
                    "LANLADOR.ConduitApp.Resources.EmbeddedImages.InspectionCarousel.iOS.InspectionBTImage8.jpg",
                    "LANLADOR.ConduitApp.Resources.EmbeddedImages.InspectionCarousel.iOS.InspectionBTImage9.jpg"
                };

                ShowImagesInCarousel(iOSImages, LANLADOR.AppKit.Core.Resources.Translations.BluetoothPairingHelp);
            }
        }

        /// <summary>
        /// async void because the fire-and-forget command lambdas in RefreshItems call it, so a
        /// navigation exception would not propagate back to them.
        /// </summary>
        private async void LinkTapped(string URL)
        {
            Logger.UserInteraction($"the user tapped the link :\"{URL}\"");

            // if there is network then open the link
            // else display a message about not being able to view it
            if (Connectivity.NetworkAccess == NetworkAccess.Internet || Connectivity.NetworkAccess == NetworkAccess.ConstrainedInternet || Connectivity.NetworkAccess == NetworkAccess.Unknown)
            {
                // Unknown is treated as online, so the web view is tried when the connectivity
                // state cannot be determined. Only states such as None or Local fall through to
                // the toast.
                await NavigationService.NavigateTo(new WebViewPage(URL));
            } 
            else
            {
                NoNetworkOrCachedVersionAvailable();
            }
        }
        /// <summary>
        /// Static, so it can be called without a view model instance; it raises a failure toast
        /// through App.ToastNotificationService.
        /// </summary>
        public static void NoNetworkOrCachedVersionAvailable()
        {
            App.ToastNotificationService.NotifyFail(LANLADOR.AppKit.Core.Resources.Translations.NoInternetDetectedAndNoCachedVersionCurrentlyAvailablePleaseTryAgainLater);
        }

        private void OTDRPairingTapped()
        {
            // Same platform split as InspectionPairingTapped, but each set has eight images
            // instead of nine.
            if (BluetoothDeviceService.SupportsPairing)
            {
                List<string> androidImages = new List<string>()
                {
                    "LANLADOR.ConduitApp.Resources.EmbeddedImages.FlexScanCarousel.Android.FlexScanBTImage1.jpg",
                    "LANLADOR.ConduitApp.Resources.EmbeddedImages.FlexScanCarousel.Android.FlexScanBTImage2.jpg",
                    "LANLADOR.ConduitApp.Resources.EmbeddedImages.FlexScanCarousel.Android.FlexScanBTImage3.jpg",
                    "LANLADOR.ConduitApp.Resources.EmbeddedImages.FlexScanCarousel.Android.FlexScanBTImage4.jpg",
                    "LANLADOR.ConduitApp.Resources.EmbeddedImages.FlexScanCarousel.Android.FlexScanBTImage5.jpg",
                    "LANLADOR.ConduitApp.Resources.EmbeddedImages.FlexScanCarousel.Android.FlexScanBTImage6.jpg",
                    "LANLADOR.ConduitApp.Resources.EmbeddedImages.FlexScanCarousel.Android.FlexScanBTImage7.jpg",
                    "LANLADOR.ConduitApp.Resources.EmbeddedImages.FlexScanCarousel.Android.FlexScanBTImage8.jpg"
                };

                ShowImagesInCarousel(androidImages, LANLADOR.AppKit.Core.Resources.Translations.BluetoothPairingHelp);
            }
            else
            {
                List<string> iOSImages = new List<string>()
                {
                    "LANLADOR.ConduitApp.Resources.EmbeddedImages.FlexScanCarousel.iOS.FlexScanBTImage1.jpg",
                    "LANLADOR.ConduitApp.Resources.EmbeddedImages.FlexScanCarousel.iOS.FlexScanBTImage2.jpg",
                    "LANLADOR.ConduitApp.Resources.EmbeddedImages.FlexScanCarousel.iOS.FlexScanBTImage3.jpg",
                    "LANLADOR.ConduitApp.Resources.EmbeddedImages.FlexScanCarousel.iOS.FlexScanBTImage4.jpg",
                    "LANLADOR.ConduitApp.Resources.EmbeddedImages.FlexScanCarousel.iOS.FlexScanBTImage5.jpg",
                    "LANLADOR.ConduitApp.Resources.EmbeddedImages.FlexScanCarousel.iOS.FlexScanBTImage6.jpg",
                    "LANLADOR.ConduitApp.Resources.EmbeddedImages.FlexScanCarousel.iOS.FlexScanBTImage7.jpg",
                    "LANLADOR.ConduitApp.Resources.EmbeddedImages.FlexScanCarousel.iOS.FlexScanBTImage8.jpg"
                };

                ShowImagesInCarousel(iOSImages, LANLADOR.AppKit.Core.Resources.Translations.BluetoothPairingHelp);
            }
        }

        #endregion Private Methods
    }
}
