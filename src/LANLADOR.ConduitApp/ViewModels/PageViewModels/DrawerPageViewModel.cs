/*
 * Backs the navigation drawer: it keeps the user and organization names and rebuilds the drawer's
 * menu entries in DrawerComponentVM from them. The constructor builds the menu once from
 * AppSettings, then rebuilds it on the main thread whenever a UserAccountInfoReceivedMessage
 * arrives. Each rebuild clears the menu and adds a user header if a name is known. It then adds
 * the fixed entries, followed by either a sign-in entry or change-organization and sign-out
 * entries, depending on the account state. Entry commands close the drawer, then navigate, open a
 * popup, reset the sync counter or sign out.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

using LANLADOR.AppKit.Core.Messages;
using LANLADOR.AppKit.Core.Resources;
using LANLADOR.ConduitApp.Messages;
using LANLADOR.ConduitApp.ViewModels.Base;
using LANLADOR.ConduitApp.ViewModels.ControlsViewModels;
using LANLADOR.ConduitApp.ViewModels.PageViewModels.Enums;
using Xamarin.Forms.Internals;
using LANLADOR.ConduitApp.Popups;

namespace LANLADOR.ConduitApp.ViewModels.PageViewModels
{

    public class DrawerPageViewModel : BasePageViewModel
    {
        #region Constructors

        public DrawerPageViewModel()
        {
            // Names are shown only when both the token and the selected organization are stored.
            // If either is null or empty, both stay blank and no header entry is added.
            if (string.IsNullOrEmpty(AppSettings.AuthenticationToken) || string.IsNullOrEmpty(AppSettings.SelectedOrganizationName))
            {
                this.currentUserName = string.Empty;
                this.currentOrgName = string.Empty;
            }
            else
            {
                this.currentUserName = AppSettings.UserName;
                this.currentOrgName = AppSettings.SelectedOrganizationName;
            }

            DrawerComponentVM = new DrawerComponentViewModel();
            // Builds the first menu now instead of waiting for a message.
            HandleUserAccountInfoReceived(CurrentOrgName, CurrentUserName);
            // Each message is posted to the main thread, because the rebuild raises property
            // changes and edits the menu.
            Messenger.Register<UserAccountInfoReceivedMessage>(this, obj => Device.BeginInvokeOnMainThread(() => HandleUserAccountInfoReceived(obj.OrgName, obj.UserName)));
        }

        #endregion Constructors

        #region Properties

        public string CurrentOrgName
        {
            get => currentOrgName;
            set
            {
                currentOrgName = value;
                OnPropertyChanged(nameof(CurrentOrgName));
            }
        }
        public string CurrentUserName
        {
            get => currentUserName;
            set
            {
                currentUserName = value;
                OnPropertyChanged(nameof(CurrentUserName));
            }
        }
        public DrawerComponentViewModel DrawerComponentVM { get; set; }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Starts closing the drawer and returns a fixed 250 ms delay. Awaiting it gives the close
        /// time to finish before navigation begins.
        /// </summary>
        public Task CloseDrawer()
        {
            NavigationService.ChangeDrawerState(false);
            return Task.Delay(250);
        }
        public void DisplayUserAndOrg()
        {
            // Clearing first keeps repeated rebuilds from stacking duplicate entries, since
            // SetupDrawerMenu only appends.
            DrawerComponentVM.RemoveAll();

            if (!string.IsNullOrEmpty(CurrentUserName))
            {
                // The header entry has a no-op command, so tapping it does nothing. The
                // organization name goes on a second line, in parentheses.
                DrawerComponentVM.AddMenu("999", $"{CurrentUserName} \n({CurrentOrgName})", "", new Command(() => { }), null, null, section: "Section1");
            }
        }

        public void HandleUserAccountInfoReceived(string orgName, string userName)
        {
            CurrentOrgName = orgName;
            CurrentUserName = userName;
            InvokeMenuCreate();
        }
        /// <summary>
        /// Order matters: DisplayUserAndOrg clears the menu and adds the header, then
        /// SetupDrawerMenu appends the remaining entries below it.
        /// </summary>
        public void InvokeMenuCreate()
        {
            DisplayUserAndOrg();
            SetupDrawerMenu();
        }
        private async void OnMenuSelectionChanged(DrawMenuEnum tag)
        {
            try
            {
                await CloseDrawer();

                CrashAnalyticsReportingService?.TrackEvent($"DrawerMenu Clicked: {tag}");


                // A non-empty navigation string is used as a page route. An empty string falls
                // through to the Bluetooth handling below.
                string nav = tag.ToNavString();

                if (nav != "")
                {
                    await NavigationService.NavigateTo(nav, true);
                    return;
                }

                // Without pairing support, the user gets a carousel of eight embedded pairing-help
                // images instead of the device page.
                if (tag == DrawMenuEnum.BluetoothDevices && !BluetoothDeviceService.SupportsPairing)
                {
                    List<string> images = new List<string>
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

                    ShowImagesInCarousel(images, AppKit.Core.Resources.Translations.BluetoothPairingHelp);

                    return;
                }

                // Reached by BluetoothDevices when pairing is supported, and by any other tag
                // whose ToNavString is empty.
                await NavigationService.NavigateTo<Pages.BluetoothDevicesPage>(false);
            }
            catch (Exception Exp)
            {
                // Failures while closing, navigating or showing the carousel are logged with the
                // tag and shown to the user as a generic error box.
                this.Logger.Exception($"AppShell2DrawerPageViewModel.{nameof(OnMenuSelectionChanged)}({tag}) Error: ", Exp);
                await DialogService.ShowMessageBox(Translations.PageErrorMessage, global::ConduitApp.App.AppName);
            }
        }
        /// <summary>
        /// Appends seven fixed entries in display order. It then adds a sign-in entry, or
        /// change-organization and sign-out entries when the user is signed in. All entries go in
        /// "Section1".
        /// </summary>
        private void SetupDrawerMenu()
        {
            DrawerComponentVM.AddMenu(DrawMenuEnum.LocalFilesUrl.ToString(), AppKit.Core.Resources.Translations.LocalFiles, Resources.Base64Images.LocalFiles, new Command(() => OnMenuSelectionChanged(DrawMenuEnum.LocalFilesUrl)), section: "Section1");
            DrawerComponentVM.AddMenu(DrawMenuEnum.BluetoothDevices.ToString(), AppKit.Core.Resources.Translations.ConnectDevice, Resources.Base64Images.HamburgerBluetoothIcon, new Command(() => OnMenuSelectionChanged(DrawMenuEnum.BluetoothDevices)), section: "Section1");
            // CloseDrawer is started without being awaited, so the popup push does not wait for
            // the 250 ms delay.
            DrawerComponentVM.AddMenu(DrawMenuEnum.ConfigureInspectionNaming.ToString(), AppKit.Core.Resources.Translations.ConfigureInspectionNaming, Resources.Base64Images.ConfigureInspectionNamingIcon, new Command(async () => { CloseDrawer(); ConfigureInspectionNamingPopup popup = new ConfigureInspectionNamingPopup(); await NavigationService.PushPopup(popup); }), section: "Section1");
            DrawerComponentVM.AddMenu(DrawMenuEnum.Settings.ToString(), AppKit.Core.Resources.Translations.DrawerMenu_Settings, Resources.Base64Images.Settings, new Command(() => OnMenuSelectionChanged(DrawMenuEnum.Settings)), section: "Section1");
            // Zeroes the sync counter and sends FileUploadedMessage so that its listeners can
            // refresh the count.
            DrawerComponentVM.AddMenu(DrawMenuEnum.ResetEZDriveCounter.ToString(), AppKit.Core.Resources.Translations.DrawerMenu_EZDrive, Resources.Base64Images.RefreshIconBlue, new Command(() => { AppSettings.AerosSyncedCounter = 0; Messenger.Send<FileUploadedMessage>(new FileUploadedMessage()); CloseDrawer(); }), section: "Section1");
            DrawerComponentVM.AddMenu(DrawMenuEnum.Help.ToString(), AppKit.Core.Resources.Translations.HelpPage_Help, Resources.Base64Images.BlueHelpIcon, new Command(() => OnMenuSelectionChanged(DrawMenuEnum.Help)), section: "Section1");
            DrawerComponentVM.AddMenu(DrawMenuEnum.About.ToString(), AppKit.Core.Resources.Translations.DrawerMenu_About, Resources.Base64Images.AboutIcon, new Command(() => OnMenuSelectionChanged(DrawMenuEnum.About)), section: "Section1");

            if (!AerosLinkAccountService.IsSignedIn)
            {
                DrawerComponentVM.AddMenu(DrawMenuEnum.Signin.ToString(), AppKit.Core.Resources.Translations.DrawerMenu_SigninaeROS, Resources.Base64Images.LoginIcon, new Command(() => OnMenuSelectionChanged(DrawMenuEnum.Signin)), section: "Section1");
            }
            else
            {
                DrawerComponentVM.AddMenu(DrawMenuEnum.ChangeOrganization.ToString(), AppKit.Core.Resources.Translations.OrganizationPage_Done, Resources.Base64Images.ChangeOrganizationIcon, new Command(() => OnMenuSelectionChanged(DrawMenuEnum.ChangeOrganization)), section: "Section1");
                DrawerComponentVM.AddMenu(DrawMenuEnum.SignOut.ToString(), AppKit.Core.Resources.Translations.DrawerMenu_SignOutaeROS, Resources.Base64Images.LoginIcon, new Command(() => SignOut()), section: "Section1");
            }
        }
        private void SignOut()
        {
            if (AerosLinkAccountService.IsSignedIn)
            {
                // Asks for confirmation, and sign-out starts only on Yes, without being awaited.
                // The drawer closes as soon as the dialog is shown, whatever the answer.
                DialogService.ShowMessage(Translations.ConfirmSignOut,
                    "", Translations.Text_Yes, Translations.Text_No, (yesClicked) =>
                    {
                        if (yesClicked)
                        {
                            var task = AerosLinkAccountService.SignOut();
                        }
                    });

                this.CloseDrawer();
            }
        }
        #endregion Methods

        #region Fields

        private string currentOrgName = string.Empty;
        private string currentUserName = string.Empty;

        #endregion Fields
    }
}
