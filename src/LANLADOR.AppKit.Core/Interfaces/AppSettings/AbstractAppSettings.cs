/*
 * Maps each typed setting onto a string key and value in a store that subclasses supply through
 * the abstract members. Each stored property passes its own name, through CallerMemberName, to one
 * private get and set pair per type, which parses or formats the string. Renaming a property
 * therefore changes its key, and the value saved under the old name is no longer read. A few
 * values are computed rather than stored: the two service URLs built from AerosBaseUrl, the app
 * name key and the running version.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using LANLADOR.AppKit.Core.Resources;
using Xamarin.Essentials;

namespace LANLADOR.AppKit.Core.Interfaces.AppSettings
{
    /// <summary>
    /// Typed settings over a string store: each property is kept under its own name.
    /// </summary>
    public abstract class AbstractAppSettings : IAppSettings
    {
        /// <summary>
        /// These are the store itself. The overloads taking a shared name are not used by the
        /// properties here, which go through the plain Get and Set.
        /// </summary>
        public abstract void Clear();
        public abstract void Clear(string sharedName);
        public abstract bool ContainsKey(string key);
        public abstract bool ContainsKey(string key, string sharedName);
        public abstract string Get(string key, string defaultValue);
        public abstract string Get(string key, string defaultValue, string SharedName);
        public abstract void Remove(string key);
        public abstract void Remove(string key, string sharedName);
        public abstract void Set(string key, string value);
        public abstract void Set(string key, string value, string SharedName);

        /// <summary>
        /// With nothing stored, this falls back to the "Prod" entry of
        /// DefaultValues.AerosLinkBaseUrls.
        /// </summary>
        public string AerosBaseUrl { get => GetString(DefaultValues.AerosLinkBaseUrls["Prod"]); set => SetString(value); }
        /// <summary>
        /// This is plain concatenation, so the base must end in a slash: a base of "B/" gives
        /// "B/auth/".
        /// </summary>
        public string AerosLinkAuthenticationBaseUrl => AerosBaseUrl + "auth/";
        public string AerosLinkDriveBaseUrl => AerosBaseUrl + "drive/";
        public string ApplicationNameKey => DefaultValues.AEROSLINK_VERSION_CHECK_APP_NAME;
        /// <summary>
        /// Read from the installed app and never stored.
        /// </summary>
        public string VersionNumber => VersionTracking.CurrentVersion;

        public string AuthenticationToken { get => GetString(); set => SetString(value); }
        public string SelectedOrganizationId { get => GetString(); set => SetString(value); }
        public string SelectedOrganizationName { get => GetString(); set => SetString(value); }
        /// <summary>
        /// Stored as invariant digits so the value parses back under any culture; with nothing
        /// stored, the expiry reads as 0.
        /// </summary>
        public long TokenExpirationTime { get => long.Parse(GetString("0"), CultureInfo.InvariantCulture); set => SetString(value.ToString(CultureInfo.InvariantCulture)); }
        public string UserName { get => GetString(); set => SetString(value); }

        public int AerosSyncedCounter { get => GetInt(0); set => SetInt(value); }
        public bool AppCenterAnalytics { get => GetBool(true); set => SetBool(value); }
        public bool AutoDeleteInspections { get => GetBool(false); set => SetBool(value); }
        public bool AutoDeleteOther { get => GetBool(false); set => SetBool(value); }
        public bool AutoDeleteReadings { get => GetBool(false); set => SetBool(value); }
        public bool AutoDeleteReports { get => GetBool(false); set => SetBool(value); }
        public bool AutoDeleteTraces { get => GetBool(false); set => SetBool(value); }
        public bool AutoUploadInspections { get => GetBool(false); set => SetBool(value); }
        public bool AutoUploadOther { get => GetBool(false); set => SetBool(value); }
        public bool AutoUploadReadings { get => GetBool(false); set => SetBool(value); }
        public bool AutoUploadReports { get => GetBool(false); set => SetBool(value); }
        public bool AutoUploadTraces { get => GetBool(false); set => SetBool(value); }
        public bool DarkMode { get => GetBool(false); set => SetBool(value); }
        /// <summary>
        /// FirstRun, AppCenterAnalytics and ShowPopupOnEachOffload start true; every other flag
        /// starts false.
        /// </summary>
        public bool FirstRun { get => GetBool(true); set => SetBool(value); }
        public bool IncludeEmailWithCrashReports { get => GetBool(false); set => SetBool(value); }
        public string LastKnownPlatform { get => GetString(); set => SetString(value); }
        public string LastUsedDevice { get => GetString(); set => SetString(value); }
        /// <summary>NLog level ordinal; 1 is Debug.</summary>
        public int LogLevelCurrent { get => GetInt(1); set => SetInt(value); }
        public bool ShowPopupOnEachOffload { get => GetBool(true); set => SetBool(value); }
        public bool StartBackgroundServiceOnBoot { get => GetBool(false); set => SetBool(value); }
        public bool TermsOfUseAccepted { get => GetBool(false); set => SetBool(value); }
        public int UnamedCacheIndex { get => GetInt(0); set => SetInt(value); }
        /// <summary>
        /// With nothing stored, these two read as the localized Translations.None text, not as an
        /// empty string.
        /// </summary>
        public string UnamedPairing { get => GetString(Translations.None); set => SetString(value); }
        public string UnamedPairingMode { get => GetString(Translations.None); set => SetString(value); }
        public string UnamedSaveCable { get => GetString(); set => SetString(value); }
        public string UnamedSaveEnd1 { get => GetString(); set => SetString(value); }
        public string UnamedSaveEnd2 { get => GetString(); set => SetString(value); }
        public int UnamedSaveFiberNumber { get => GetInt(1); set => SetInt(value); }
        public string UnamedSaveProject { get => GetString(); set => SetString(value); }

        /// <summary>
        /// An unset string reads as empty, and setting null also stores empty, so null and empty
        /// are kept alike.
        /// </summary>
        private string GetString(string defaultValue = "", [CallerMemberName] string key = null) => Get(key, defaultValue);

        private void SetString(string value, [CallerMemberName] string key = null) => Set(key, value ?? string.Empty);

        /// <summary>
        /// Booleans are kept as "True" or "False". bool.Parse accepts any casing but throws
        /// FormatException on any other text, and int.Parse below does the same for non-numbers.
        /// </summary>
        private bool GetBool(bool defaultValue, [CallerMemberName] string key = null) => bool.Parse(Get(key, defaultValue.ToString()));

        private void SetBool(bool value, [CallerMemberName] string key = null) => Set(key, value.ToString());

        /// <summary>
        /// Invariant culture is used both ways, so a negative number is written and read with the
        /// same minus sign whatever the device culture.
        /// </summary>
        private int GetInt(int defaultValue, [CallerMemberName] string key = null) => int.Parse(Get(key, defaultValue.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);

        private void SetInt(int value, [CallerMemberName] string key = null) => Set(key, value.ToString(CultureInfo.InvariantCulture));
    }
}
