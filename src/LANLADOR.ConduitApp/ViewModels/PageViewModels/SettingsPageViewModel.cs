/*
 * Binds the app's stored preferences to a settings page as plain booleans. Each property reads its
 * value straight from AppSettings, and each setter writes the new value back, logs the user's
 * change and raises a property change so the bound control stays in step. The view model keeps no
 * fields of its own, so what the page shows is whatever AppSettings holds when a binding reads it.
 * When the page closes, the base class's closing work runs first, then AnalyticsService is asked
 * to log the current settings and then to refresh its enabled state.
 */
using System.Runtime.CompilerServices;
using LANLADOR.AppKit.Core.Resources;
using LANLADOR.ConduitApp.ViewModels.Base;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.ViewModels.PageViewModels
{
    /// <summary>
    /// Each toggle writes straight through to AppSettings, so changes persist at once and a save is
    /// not needed.
    /// </summary>
    public class SettingsPageViewModel : BasePageViewModel
    {
        /// <summary>
        /// The constructor only logs that the page opened; no values are loaded here, because every
        /// getter goes to AppSettings on each read.
        /// </summary>
        public SettingsPageViewModel()
        {
            Logger.PageOpened("The Settings Page was opened");
        }

        /// <summary>
        /// Turning this off is expected to stop analytics reporting; AnalyticsService reads the
        /// value when the page closes.
        /// </summary>
        public bool AppCenterAnalytics
        {
            get => AppSettings.AppCenterAnalytics;
            // The setters have no equality check, so setting the same value again still writes it,
            // logs it and raises a change.
            set
            {
                // The value is stored before OnPropertyChanged, so a binding that re-reads on the
                // change event gets the newly stored value back.
                AppSettings.AppCenterAnalytics = value;
                // The bool prints as True or False, so switching this off logs a line ending in
                // "to :False".
                Logger.UserInteraction("The user toggled \"AppCenterAnalytics \" to :" + value.ToString());
                OnPropertyChanged();
            }
        }

        public bool IncludeEmailWithCrashReports
        {
            get => AppSettings.IncludeEmailWithCrashReports;
            set
            {
                AppSettings.IncludeEmailWithCrashReports = value;
                Logger.UserInteraction("The user toggled \" IncludeEmailWithCrashReports\" to :" + value.ToString());
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Each category (inspections, other, readings, reports and traces) has its own delete and
        /// upload switch, and each setter writes only its own AppSettings key, so toggling one does
        /// not change its partner.
        /// </summary>
        public bool InspectionsDeleteIsChecked
        {
            get => AppSettings.AutoDeleteInspections;
            set
            {
                AppSettings.AutoDeleteInspections = value;
                Logger.UserInteraction("The user toggled \" InspectionsDeleteIsChecked\" to :" + value.ToString());
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Upload is stored apart from InspectionsDeleteIsChecked above, so the two can be on or
        /// off in any combination.
        /// </summary>
        public bool InspectionsUploadIsChecked
        {
            get => AppSettings.AutoUploadInspections;
            set
            {
                AppSettings.AutoUploadInspections = value;
                // The log text names IncludeEmailWithCrashReports even though this setter changes
                // the inspection auto-upload setting.
                Logger.UserInteraction("The user toggled \" IncludeEmailWithCrashReports\" to :" + value.ToString());
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Lets the view show Android-only options such as starting the background service on boot.
        /// </summary>
        public bool OnAndroid => Device.RuntimePlatform == Device.Android;

        public bool OtherDeleteIsChecked
        {
            get => AppSettings.AutoDeleteOther;
            set
            {
                AppSettings.AutoDeleteOther = value;
                Logger.UserInteraction("The user toggled \" AutoDeleteOther\" to :" + value.ToString());
                OnPropertyChanged();
            }
        }

        public bool OtherUploadIsChecked
        {
            get => AppSettings.AutoUploadOther;
            set
            {
                AppSettings.AutoUploadOther = value;
                Logger.UserInteraction("The user toggled \" AutoUploadOther\" to :" + value.ToString());
                OnPropertyChanged();
            }
        }

        public bool ReadingsDeleteIsChecked
        {
            get => AppSettings.AutoDeleteReadings;
            set
            {
                AppSettings.AutoDeleteReadings = value;
                Logger.UserInteraction("The user toggled \" AutoDeleteReadings\" to :" + value.ToString());
                OnPropertyChanged();
            }
        }

        public bool ReadingsUploadIsChecked
        {
            get => AppSettings.AutoUploadReadings;
            set
            {
                AppSettings.AutoUploadReadings = value;
                Logger.UserInteraction("The user toggled \" AutoUploadReadings\" to :" + value.ToString());
                OnPropertyChanged();
            }
        }

        public bool ReportsDeleteIsChecked
        {
            get => AppSettings.AutoDeleteReports;
            set
            {
                AppSettings.AutoDeleteReports = value;
                Logger.UserInteraction("The user toggled \" AutoDeleteReports\" to :" + value.ToString());
                OnPropertyChanged();
            }
        }

        public bool ReportsUploadIsChecked
        {
            get => AppSettings.AutoUploadReports;
            set
            {
                AppSettings.AutoUploadReports = value;
                Logger.UserInteraction("The user toggled \" AutoUploadReports\" to :" + value.ToString());
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only stores the preference; the background service reads it at device start.
        /// </summary>
        public bool StartBackgroundServiceOnBoot
        {
            // Like the other getters, this reads AppSettings every time, so it reflects the stored
            // value rather than a copy held by the page.
            get => AppSettings.StartBackgroundServiceOnBoot;
            set
            {
                AppSettings.StartBackgroundServiceOnBoot = value;
                Logger.UserInteraction("The user toggled \"StartBackgroundServiceOnBoot \" to :" + value.ToString());
                OnPropertyChanged();
            }
        }

        public bool TracesDeleteIsChecked
        {
            get => AppSettings.AutoDeleteTraces;
            set
            {
                AppSettings.AutoDeleteTraces = value;
                Logger.UserInteraction("The user toggled \" AutoDeleteTraces\" to :" + value.ToString());
                OnPropertyChanged();
            }
        }

        public bool TracesUploadIsChecked
        {
            get => AppSettings.AutoUploadTraces;
            set
            {
                AppSettings.AutoUploadTraces = value;
                Logger.UserInteraction("The user toggled \" AutoUploadTraces\" to :" + value.ToString());
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Logs the full set of settings once, when the page closes, rather than on every toggle.
        /// </summary>
        public override void OnDisappearing()

        {
            // The base class's closing work runs before the analytics calls. Because each setter
            // has already written its value to AppSettings, these calls see every toggle made
            // while the page was open.
            base.OnDisappearing();
            AnalyticsService.LogCurrentSettings();
            AnalyticsService.RefreshEnabled();
        }
    }
}
