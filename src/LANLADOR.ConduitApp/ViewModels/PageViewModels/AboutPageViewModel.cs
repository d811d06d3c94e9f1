/*
 * Backs the about screen: it shows the app version, opens policy documents and the licenses popup,
 * e-mails a zip of the log folder, and holds a base-address picker that stays hidden until
 * repeated taps reveal it. The constructor builds the address list once, with "Other" as its last
 * entry. Choosing an entry goes through SelectedAddress, which may first ask for a typed address
 * in a popup, then on the main thread signs the user out and stores the new address in
 * AppSettings. EmailLogsTapped zips the logs into the cache folder, collects device and account
 * details into the message body, and opens the platform mail composer.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Essentials;

using LANLADOR.ConduitApp.ViewModels.Base;
using  LANLADOR.ConduitApp.ViewModels.PopupViewModels;
using LANLADOR.ConduitApp.Popups;
using System.Collections.ObjectModel;

namespace LANLADOR.ConduitApp.ViewModels.PageViewModels
{
    public class AboutPageViewModel : BasePageViewModel
    {
        #region Constructors

        public AboutPageViewModel()
        {
            Logger.PageOpened("The about page was opened");
            // Seeds the picker list from the default base addresses. The collection is created
            // once and only appended to afterwards, so the bound picker sees each addition.
            aerosAddresses = new ObservableCollection<string>(AppKit.Core.DefaultValues.AerosLinkBaseUrls.Values);
            aerosAddresses.Add("https://staging.example/");

            // Keeps a stored custom address selectable after a restart. It is skipped when the
            // address already matches an entry, so no duplicate appears.
            if (!aerosAddresses.Contains(AppSettings.AerosBaseUrl))
            {
                aerosAddresses.Add(AppSettings.AerosBaseUrl);
            }
            // "Other" must stay a plain entry, because the SelectedAddress setter treats that
            // exact string as a request to type an address.
            AerosAddresses.Add("Other");

            versionNumber = VersionTracking.CurrentVersion;
            // The picker starts hidden. This assignment goes through the setter, so it also writes
            // the log line and raises a change.
            AerosLinkSelectorVisible = false;

            EnableAerosAddressEdits = new Command(EnableAerosAddressSection);
            PrivacyPolicyTapped = new Command(OnPrivacyPolicyTapped);
            SoftwareLicensesTapped = new Command(OnSoftwareLicensesTapped);
            TermsOfUseTapped = new Command(OnTermsOfUseTapped);
            CookiesPolicyTapped = new Command(OnCookiesPolicyTapped);
            EmailLogs = new Command(EmailLogsTapped);
        }

        #endregion Constructors
        #region Properties

        public ObservableCollection<string> AerosAddresses => aerosAddresses;

        /// <summary>
        /// Every set writes the log line and raises PropertyChanged, including a set to false.
        /// </summary>
        public bool AerosLinkSelectorVisible
        {
            get => aerosLinkSelectorVisible;
            set
            {
                Logger.Information("The secret sauce has been poured (Aeros address Selector is now visible)");
                aerosLinkSelectorVisible = value;
                OnPropertyChanged(nameof(AerosLinkSelectorVisible));
            }
        }
        public Command CookiesPolicyTapped { get; set; }
        public Command EmailLogs { get; set; }
        public Command EnableAerosAddressEdits { get; set; }
        public Command PrivacyPolicyTapped { get; set; }

        /// <summary>
        /// The getter always reads AppSettings, so the picker shows the stored address rather than
        /// the last value passed to the setter. The picker changes only after the main-thread block
        /// below raises PropertyChanged.
        /// </summary>
        public string SelectedAddress
        {
            get => AppSettings.AerosBaseUrl;
            set
            {
                // Runs on a worker task and returns at once, so the work below finishes after the
                // setter has returned.
                System.Threading.Tasks.Task.Run(() =>
                {
                    if (value == "Other")
                    {
                        GatherThroughPopupOkCancelPopup popup = new GatherThroughPopupOkCancelPopup("Please enter the URL", "Change URL", "",
                         AppSettings.AerosBaseUrl);

                        popup.Show();
                        // The text typed into the popup, read from its view model, replaces
                        // "Other". An empty or whitespace result makes the main-thread block do
                        // nothing.
                        value = (popup.BindingContext as GatherThroughPopupOkCancelPopupViewModel).Result;
                    }
                    // Changes to the collection, the setting and the property notification are
                    // posted back to the main thread.
                    MainThread.BeginInvokeOnMainThread(() =>
                     {
                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            Logger.Information($"The selected Aeros Base URL has been switched to :\"{value}\"");
                            // Picking the address that is already stored only logs the change; no
                            // sign-out happens.
                            if (AppSettings.AerosBaseUrl != value)
                            {
                                if (!aerosAddresses.Contains(value))
                                {
                                    aerosAddresses.Add(value);
                                }
                                // Sign-out runs before the new address is stored, so it happens
                                // while AppSettings still holds the previous address.
                                SignOutUser();
                                AppSettings.AerosBaseUrl = value;
                                OnPropertyChanged(nameof(SelectedAddress));
                            }

                        }
                    });
                });

            }
        }
        public Command SoftwareLicensesTapped { get; set; }
        public Command TermsOfUseTapped { get; set; }
        public string VersionNumber
        {
            get => versionNumber;
            set
            {
                // nothing goes here
            }
        }
        #endregion Properties
        #region Methods
        /// <summary>
        /// Builds a zip of the "Logs" folder, writes device and account details into an e-mail
        /// body, and opens the mail composer with the zip attached. The archive step returns early
        /// on failure. Each later step catches its own exceptions and logs them.
        /// </summary>
        private async void EmailLogsTapped(object obj)
        {
            string source = System.IO.Path.Combine(FileSaveInterface.DefaultSaveLocation, "Logs");
            string destinationFolder = System.IO.Path.Combine(FileSystem.CacheDirectory, "Export");

            try
            {
                // Clears any earlier export so the folder holds only the new archive. A failure
                // here is logged and the method carries on.
                if (Directory.Exists(destinationFolder))
                {
                    Directory.Delete(destinationFolder, true);
                }
            }
            catch (Exception e)
            {
                global::ConduitApp.App.Logger.Exception("failed to email logs", e);
            }

            // The name carries local time to the second, so two taps within one second produce the
            // same name; the delete below removes the older file.
            string logFileName = $"FlexAppLogs_{DateTime.Now:yyyy-MM-dd-HH-mm-ss}.zip";
            Directory.CreateDirectory(destinationFolder);
            string destination = Path.Combine(destinationFolder, logFileName);
            if (File.Exists(destination))
            {
                File.Delete(destination);
            }
            // The last argument puts the "Logs" folder itself at the archive root. A missing log
            // folder or an unreadable log file is logged and nothing is e-mailed.
            try
            {
                ZipFile.CreateFromDirectory(source, destination, CompressionLevel.Fastest, true);
            }
            catch (Exception e)
            {
                global::ConduitApp.App.Logger.Exception("failed to email logs", e);
                return;
            }

            // Each detail starts blank and is filled in its own try block, so one failing lookup
            // leaves only that line of the body empty.
            string Language = "";
            string Name = "";
            string UserEmail = "";
            string LastDevice = "";
            string ManuFacturer = "";
            string Model = "";
            string ModelName = "";
            string Platform = "";
            string Version = "";

            try
            {
                Language = System.Globalization.CultureInfo.CurrentCulture.DisplayName;
            }
            catch (Exception e)
            {
                global::ConduitApp.App.Logger.Exception("Failed to set language string in email logs?", e);

            }
            try
            {
                // The account e-mail goes into the body only when IncludeEmailWithCrashReports is
                // set.
                if (AppSettings.IncludeEmailWithCrashReports)
                {
                    UserEmail = AerosLinkAccountService.Account.AerosLinkUser.Email;
                }
                else
                {
                    UserEmail = "";
                }
            }
            catch (Exception e)
            {
                global::ConduitApp.App.Logger.Exception("Failed to set UserEmail string in email logs?", e);

            }
            try
            {
                LastDevice = AppSettings.LastUsedDevice;
            }
            catch (Exception e)
            {
                global::ConduitApp.App.Logger.Exception("Failed to set LastDevice string in email logs?", e);

            }
            try
            {
                ManuFacturer = DeviceInfo.Manufacturer;
                Model = DeviceInfo.Model;
                ModelName = DeviceInfo.Name;

                // Only these four platforms are mapped. On any other platform the Platform line
                // stays blank.
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    Platform = "Android";
                }
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    Platform = "IOS";
                }
                if (DeviceInfo.Platform == DevicePlatform.macOS)
                {
                    Platform = "Mac";
                }
                if (DeviceInfo.Platform == DevicePlatform.UWP)
                {
                    Platform = "Windows";
                }

                Version = DeviceInfo.VersionString;
            }
            catch (Exception e)
            {
                global::ConduitApp.App.Logger.Exception("Failed to set OS and Verson string in email logs?", e);

            }
            // The doubled braces emit literal braces around the phone section. The body ends with
            // "Issue:" so the user can describe the problem.
            string emailText = " LANLADOR FlexApp Logs" +
                $" \r\n Language: {Language}" +
               $" \r\n Name:{Name}" +
               $" \r\n Email:{UserEmail}" +
               $" \r\nLANLADOR Device Last used:{LastDevice}" +
               $" \r\n Phone Info" +
               $" {{ \r\nManuFacturer:{ManuFacturer}" +
                $" \r\nModel:{Model}" +
                $" \r\nName:{ModelName}" +
                $" \r\nPlatform:{Platform}" +
                $" \r\nVersion:{Version}" +
                $" \r\nAppVersion:{versionNumber }" +
                $" \r\n}}" +
                $" \r\nIssue:";
            try
            {
                var message = new EmailMessage
                {
                    Subject = "FlexApp Error Log",
                    Body = emailText,
                    To = new List<string> { "support@logs.example" },
                    Attachments =
                {
                    new EmailAttachment(destination)
                },
                };
                // Opens the device's mail composer with the archive attached. Devices without mail
                // support raise FeatureNotSupportedException, which is caught and logged
                // separately.
                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException ex)
            {
                global::ConduitApp.App.Logger.Exception("failed to email logs as email is not supported on this device?", ex);
            }
            catch (Exception e)
            {
                global::ConduitApp.App.Logger.Exception("failed to email logs", e);

            }
        }
        /// <summary>
        /// The comparison uses the count before it is incremented. Taps one to five compare 0 to 4
        /// and do nothing; the sixth compares 5 and shows the picker. Every later tap sets it
        /// visible again.
        /// </summary>
        private void EnableAerosAddressSection(object obj)
        {
            if (this.EnableCount++ >= 5)
            {
                this.AerosLinkSelectorVisible = true;
            }
        }
        private void OnCookiesPolicyTapped(object obj)
        {
            this.Logger.UserInteraction("User tapped the \"Cookies Policy\" text on the Terms of use popup");
            NavigationService.DisplayRemotePDF(AppKit.Core.DefaultValues.CookiesPolicyUrl, "CookiesPolicy.pdf");
        }
        private void OnPrivacyPolicyTapped(object obj)
        {
            this.Logger.UserInteraction("The user tapped the Privacy Policy text");
            NavigationService.DisplayLinkExternally(AppKit.Core.DefaultValues.PrivacyPolicyUrl);
        }
        private async void OnSoftwareLicensesTapped(object obj)
        {
            this.Logger.UserInteraction("The user tapped the Third party licenses text");
            await this.NavigationService.PushPopup(new ThirdPartyLibrariesPopup());
        }
        private void OnTermsOfUseTapped(object obj)
        {
            this.Logger.UserInteraction("User tapped the \"Terms Of Use\" text on the Terms of use popup");
            NavigationService.DisplayRemotePDF(AppKit.Core.DefaultValues.TermsOfUseUrl, "TermsOfUse.pdf");
        }
        /// <summary>
        /// Acts only when the user is signed in. It blocks until the sign-out task completes, then
        /// shows a message built from the current AerosBaseUrl.
        /// </summary>
        private void SignOutUser()
        {
            this.Logger.Information("a change the user made has prompted the about page to sign the user out.");
            if (AerosLinkAccountService.IsSignedIn)
            {
                System.Threading.Tasks.Task.Run(async () => await AerosLinkAccountService.SignOut()).Wait();
                DialogService.ShowMessage($"{AppKit.Core.Resources.Translations.SettingsPage_SwitchUrlMessage}{AppSettings.AerosBaseUrl}", AppKit.Core.Resources.Translations.SettingsPage_Title);
            }
        }
        #endregion Methods
        #region Fields

        private bool aerosLinkSelectorVisible;
        /// <summary>
        /// The reference is readonly, but its contents grow as addresses are added.
        /// </summary>
        private readonly ObservableCollection<string> aerosAddresses;
        private int EnableCount = 0;
        private readonly string versionNumber;

        #endregion Fields
    }
}
