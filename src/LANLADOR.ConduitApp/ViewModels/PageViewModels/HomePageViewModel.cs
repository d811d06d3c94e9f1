/*
 * Sets up the home screen's four navigation tiles and the command that menu entries use to open
 * pages by URL key. The constructor wires MenuClickedCommand to NavigatePageWithUrl, then calls
 * SetupHomePage. SetupHomePage assigns each button through its property setter, so bindings are
 * notified. Projects, Settings and Upload route through NavigatePageWithUrl, while the EZDrive
 * tile goes straight to a web view page.
 */
using LANLADOR.ConduitApp.Classes;
using LANLADOR.ConduitApp.Pages;
using LANLADOR.ConduitApp.Pages.Bases;
using LANLADOR.ConduitApp.Resources;
using LANLADOR.ConduitApp.ViewModels.Base;
using LANLADOR.ConduitApp.ViewModels.ControlsViewModels;
using ConduitApp;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using ColorResources = LANLADOR.ConduitApp.Resources.ColorResources;
using Translations = LANLADOR.AppKit.Core.Resources.Translations;

namespace LANLADOR.ConduitApp.ViewModels.PageViewModels
{
    public class HomePageViewModel : Base.BasePageViewModel
    {
        private HomePageButtonViewModel eZDriveButton;

        private HomePageButtonViewModel projectsButton;

        private HomePageButtonViewModel settingsButton;

        private HomePageButtonViewModel uploadButton;

        #region Public Properties

        //these are purely for QA test automation
        public string HomePageTitle { get; set; } = Translations.HomePage_Home;

        public string Section1Title { get; set; } = Translations.Text_WorkflowManagement;

        public string Section2Title { get; set; } = Translations.Text_QuickApps;

        public string Section3Title { get; set; } = Translations.Text_Support;

        public HomePageButtonViewModel EZDriveButton
        {
            get { return eZDriveButton; }
            set
            {
                eZDriveButton = value;
                OnPropertyChanged(nameof(EZDriveButton));
            }
        }
        public Color SectionTextColor { get; set; } = ColorResources.PrimaryTextColor;
        public Command MenuClickedCommand { get; set; }

        public HomePageButtonViewModel ProjectsButton
        {
            get { return projectsButton; }
            set
            {
                projectsButton = value;
                OnPropertyChanged(nameof(ProjectsButton));
            }
        }

        public HomePageButtonViewModel SettingsButton
        {
            get { return settingsButton; }
            set
            {
                settingsButton = value;
                OnPropertyChanged(nameof(SettingsButton));
            }
        }

        public HomePageButtonViewModel UploadButton
        {
            get { return uploadButton; }
            set
            {
                uploadButton = value;
                OnPropertyChanged(nameof(UploadButton));
            }
        }

        #endregion Public Properties

        public HomePageViewModel()
        {
            // The bound view supplies the page key as the command's string parameter, and the
            // lambda awaits the navigation.
            MenuClickedCommand = new Command<string>(async (pageUrl) =>
            {
                await NavigatePageWithUrl(pageUrl);
            });

            // Called only from the constructor, so the buttons are not rebuilt when the page
            // reappears.
            SetupHomePage();
        }

        #region private methods

        private async System.Threading.Tasks.Task NavigatePageWithUrl(string PageUrl)
        {
            try
            {
                // A null key does nothing: there is no tracking event, no navigation and no error
                // dialog.
                if (PageUrl != null)
                {
                    // The null-conditional call skips event tracking when no analytics service is
                    // set, and navigation still goes ahead.
                    CrashAnalyticsReportingService?.TrackEvent($"Home Page NavigatePageWithUrl: {PageUrl}");

                    await NavigationService.NavigateTo(PageUrl);
                }
            }
            catch (Exception excp)
            {
                // Any navigation exception is logged with this type and method name, then the user
                // sees a generic error box titled with the app name. Nothing is rethrown.
                Logger.Exception($"Navigation Failure", excp, GetType(), nameof(NavigatePageWithUrl));
                await DialogService.ShowMessageBox(Translations.PageErrorMessage, App.AppName);
            }
        }

        private void SetupHomePage()
        {
            
            // These lambdas discard the Task returned by NavigatePageWithUrl. That method catches
            // its own exceptions, so a failure ends in its error dialog rather than escaping.
            ProjectsButton = new HomePageButtonViewModel
            {
                Base64Image = Base64Images.LocalFiles,
                Name = Translations.HomePage_Projects,          
                Command = new Command(() => NavigatePageWithUrl(PageKey.LocalFilesUrl)),
                BackgroundColor = Color.FromRgb(237, 31, 36),
                TextColor = Color.White,
                BorderRadius = 15
            };

            
             // This tile calls NavigationService directly with a WebViewPage, so it bypasses the
             // null check, event tracking and error dialog in NavigatePageWithUrl.
             EZDriveButton= new HomePageButtonViewModel
            {
                Base64Image = Base64Images.UploadEzDriveIcon,
                Name = Translations.EZDrive,
                Command = new Command(()=> NavigationService.NavigateTo(new WebViewPage("https://portal.example/ui/#/"))),
                BackgroundColor = Color.FromRgb(237, 31, 36),
                TextColor = Color.White,
                BorderRadius = 15
            };

          
            SettingsButton = new HomePageButtonViewModel
            {
                Base64Image = Base64Images.Settings,
                Name = Translations.HomePage_Settings,              
                Command = new Command(()=> NavigatePageWithUrl(PageKey.SettingsPageUrl)),
                BorderRadius = 15,
                BackgroundColor = Color.FromRgb(0, 64, 132),
                TextColor = Color.White,
            };


            
             // Reuses the EZDrive icon and routes through NavigatePageWithUrl with the upload page
             // key.
             UploadButton = new HomePageButtonViewModel
            {
                Base64Image = Base64Images.UploadEzDriveIcon,
                Name = "Upload",
                Command = new Command(()=>NavigatePageWithUrl(PageKey.UploadPageUrl)),
                BorderRadius = 15,
                BackgroundColor = Color.FromRgb(193, 216, 47),
                TextColor = Color.White,
            };
        }

        #endregion private methods
    }
}
