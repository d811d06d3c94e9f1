/*
 * Holds the fixed values the rest of the app reads in place of literals. These are relative
 * service path suffixes, service base addresses keyed by environment, regular expressions for file
 * names and response text, and default fiber settings. They also include documentation, policy and
 * video page addresses, and a list of library names paired with project addresses. Everything is
 * static, so no instance is made and each value is read through the class name. Const members are
 * copied into callers at compile time, while the other static fields and the three dictionaries
 * are built once on first use and can be reassigned or edited by any code afterwards.
 */
using System.Collections.Generic;

namespace LANLADOR.AppKit.Core
{
    /// <summary>
    /// Contains application wide hardcoded system default values
    /// </summary>
    public static class DefaultValues
    {
        /// <summary>
        /// Relative suffixes with no leading slash. Every base address in AerosLinkBaseUrls ends
        /// with a slash, so plain concatenation puts exactly one slash between the two. The verify
        /// suffix ends with "=", so a token must be appended directly after it.
        /// AEROSLINK_VERSION_CHECK_APP_NAME is an identifier value, not a path.
        /// </summary>
        public const string AEROSLINK_LOGIN_SUFFIX = "login";
        public const string AEROSLINK_VERIFY_SUFFIX = "verify?JwtToken=";
        public const string AEROSLINK_SIGNUP_SUFFIX = "signup";
        public const string AEROSLINK_GET_PERSONAL_FOLDERS = "api/userFolders";
        public const string AEROSLINK_FORGOT_PASSWORD = "resetPassword";
        public const string AEROSLINK_DELETE_ACCOUNT = "deleteAeRosLinkUser";
        public const string AEROSLINK_VERSION = "version";
        public const string AEROSLINK_VERSION_CHECK_APP_NAME = "flexscan_app";
        /// <summary>
        /// The doubled backslash leaves the regex engine with \., a literal dot. The pattern needs
        /// an underscore, digits, another underscore, more digits, then a dot, anywhere in the
        /// input because it is unanchored. For example, "trace_3_12.dat" matches on "_3_12.", but
        /// "trace_3.dat" does not, because it has only one underscore-digit group.
        /// </summary>
        public const string FS_200_FILENAME_APPEND_REGEX = "_[0-9]+_[0-9]+\\.";
        /// <summary>
        /// This matches any single digit directly before a dot, anywhere in the text. "scan7.dat"
        /// matches on "7.", and so does "trace_3_12.dat" on "2.". Every name matched by the FS_200
        /// pattern above therefore also matches this one.
        /// </summary>
        public const string FS_300_FILENAME_APPEND_REGEX = "[0-9]\\.";

        /// <summary>
        /// Because the property is get-only, the reference cannot be replaced. It still returns the
        /// same array object each time, though, so any caller can overwrite one of its eight
        /// elements and every later reader sees the change.
        /// </summary>
        public static char[] FlexScanAllowableSpecialChars { get; } = new char[] { '#', '+', '@', '=', '^', '%', '[', ']' };
        /// <summary>
        /// Unlike the const members, this and the later static string fields are ordinary writable
        /// fields. A runtime assignment replaces the value for the whole process, and changing the
        /// initializer takes effect without rebuilding callers that only read the field.
        /// </summary>
        public static string AppStoreUrlDefaultValue = "https://itunes.apple.com/us/app/app-kit-1.2-by-lanlador/id1279254977?ls=1&mt=8";

        /// <summary>
        /// Default fiber settings are kept as text, not numbers: "0", "2", "12" and "1". A caller
        /// needing arithmetic must parse them first, and since the fields are writable, a
        /// reassigned value may not be numeric.
        /// </summary>
        public static string SpliceCount = "0";
        public static string Connections = "2";
        public static string NumberOfFiber = "12";
        public static string StartFiberNumber = "1";

        /// <summary>
        /// The text has no underscore, unlike the member names. Comparisons must use these values,
        /// not the identifiers, and ordinary string equality makes "fs200" differ from "FS200".
        /// </summary>
        public static string FS_200 = "FS200";
        public static string FS_300 = "FS300";

        /// <summary>
        /// Includes the leading dot, so it is appended directly: "data" plus this gives "data.tmp".
        /// </summary>
        public const string TMP_FILE_EXTENSION = ".tmp";

        public static string BluetoothHelpGuideUrlUWP = "";
        public static string BluetoothHelpGuideUrlAndroid = ""; 
        public static string BluetoothHelpGuideUrliOS = "";

        /// <summary>
        /// Quick start addresses for each platform and model. For each model, the UWP and Android
        /// fields hold identical text, while the iOS fields hold different pages. Editing one
        /// platform's entry therefore does not update the others.
        /// </summary>
        public static string FS200QuickStartGuideUrlUWP = "https://www.vendor.example/productlist/Product-Lines/Test-and-Inspection/FlexScan-FS200-Single-mode-OTDR/doc/FlexScan-App-FS200-Quick-Start-Guide.aspx";
        public static string FS300QuickStartGuideUrlUWP = "https://www.vendor.example/productlist/Product-Lines/Test-and-Inspection/FlexScan-FS300-Quad-Penta-OTDRs-with-SmartAuto-Lin/doc/FlexScan-App-FS300-Quick-Start-Guide.aspx";
        public static string FS200QuickStartGuideUrlAndroid = "https://www.vendor.example/productlist/Product-Lines/Test-and-Inspection/FlexScan-FS200-Single-mode-OTDR/doc/FlexScan-App-FS200-Quick-Start-Guide.aspx";
        public static string FS300QuickStartGuideUrlAndroid = "https://www.vendor.example/productlist/Product-Lines/Test-and-Inspection/FlexScan-FS300-Quad-Penta-OTDRs-with-SmartAuto-Lin/doc/FlexScan-App-FS300-Quick-Start-Guide.aspx";
        public static string FS200QuickStartGuideUrliOS = "https://www.vendor.example/productlist/Product-Lines/Test-and-Inspection/FlexScan-FS200-Single-mode-OTDR/doc/FlexScan-App-FS200-Quick-Start-Guide-iOS.aspx";
        public static string FS300QuickStartGuideUrliOS = "https://www.vendor.example/productlist/Product-Lines/Test-and-Inspection/FlexScan-FS300-Quad-Penta-OTDRs-with-SmartAuto-Lin/doc/FlexScan-App-FS300-Quick-Start-Guide-iOS.aspx";

        /// <summary>
        /// Product site, quick reference and user guide pages, one set per model, all held as plain
        /// static strings.
        /// </summary>
        public static string FS200FlexScanSiteUrl = "https://www.vendor.example/Products/Test-and-Inspection/OTDRs-and-Fiber-Characterization/FlexScan-OTDR.aspx";
        public static string FS300FlexScanSiteUrl = "https://www.vendor.example/Products/Test-and-Inspection/OTDRs-and-Fiber-Characterization/FlexScan-FS300-Quad-Penta-OTDRs-with-SmartAuto-Lin.aspx";

        public static string FS200QuickReferenceGuideUrl = "https://www.vendor.example/productlist/Product-Lines/Test-and-Inspection/FlexScan-OTDR/doc/FS200-00-1ENG_AC.aspx";
        public static string FS200UserGuideUrl = "https://www.vendor.example/productlist/Product-Lines/Test-and-Inspection/FlexScan-OTDR/doc/FS200-00-1000_AC.aspx";

        public static string FS300QuickReferenceGuideUrl = "https://www.vendor.example/productlist/Product-Lines/Test-and-Inspection/FlexScan-FS300-Quad-Penta-OTDRs-with-SmartAuto-Lin/doc/FS300-00-1ENG_AB.aspx";
        public static string FS300UserGuideUrl = "https://www.vendor.example/productshare/Test-and-Inspection/doc/FS300-00-1000_AA";

        /// <summary>
        /// Four environments are keyed by short names. The default comparer is case-sensitive, so
        /// "prod" does not find the "Prod" entry. The dictionary itself is public and mutable, so
        /// entries can be added or removed at runtime.
        /// </summary>
        public static Dictionary<string, string> AerosLinkBaseUrls = new Dictionary<string, string>
        {
            {"Prod", "https://prod.cloudlink.vendor.example/" },
            {"UAT", "https://uat.cloudlink-dev.example/" },
            {"INT", "https://int.cloudlink-dev.example/" },
            {"Dev", "https://dev.cloudlink-dev.example/" }
        };

        /// <summary>
        /// This table has only three keys. "INT" exists in the base table but not here, so reading
        /// "INT" through the indexer throws KeyNotFoundException, while TryGetValue returns false.
        /// </summary>
        public static Dictionary<string, string> AerosLinkAddresses = new Dictionary<string, string>
        {
            { "Prod", "https://prod.cloudlink.vendor.example/drive/" },
            { "UAT", "https://uat.cloudlink-dev.example/drive/" },
            { "Dev", "https://dev.cloudlink-dev.example/drive/" }
        };

        /// <summary>
        /// Uses the same three keys as the table above, again without "INT". Each value is a base
        /// address with one extra path segment and a trailing slash.
        /// </summary>
        public static Dictionary<string, string> AerosLinkAuthAddresses = new Dictionary<string, string>
        {
            {"Prod", "https://prod.cloudlink.vendor.example/auth/" },
            {"UAT", "https://uat.cloudlink-dev.example/auth/" },
            {"Dev", "https://dev.cloudlink-dev.example/auth/" }
        };

        public static string TargetDirectoryKey = "target.directory";

        /// <summary>
        /// Verbatim string, so the regex sees single backslashes. Group 1 takes a number, a dot and
        /// a space, such as "1. ". Group 2 lazily takes the text up to a lookahead of digits
        /// followed by a dot, or the end of input. With "1. Too short 2. Needs digit", the first
        /// match gives "Too short " and the second gives "Needs digit". Because the dot does not
        /// cross a newline, an item must be followed on the same line by the next number or by the
        /// end of input.
        /// </summary>
        public static string AEROS_LINK_SIGNUP_VALIDATION_RESPONSE_REGEX = @"([\d]+\. )(.*?)(?=([\d]+\.)|($))";
        public static string AerosLinkSettingsEmail = "AerosLinkEmail";
        public static string AerosLinkSettingsPassword = "AerosLinkPassword";

        public static string TermsOfUseUrl = "https://www.vendor.example/productlist/Product-Lines/Test-and-Inspection/aeRos/doc/aeRos-Terms-of-Use.aspx";
        public static string PrivacyPolicyUrl = "https://www.vendor.example/Resources/Other-Resources/Privacy-Policy.aspx";
        public static string CookiesPolicyUrl = "https://www.vendor.example/productlist/Product-Lines/Test-and-Inspection/aeRos/doc/aeRos-Cookies-Policy.aspx";

        /// <summary>
        /// Device information pages, guides and video links, grouped by device. The video entries
        /// are public video-site watch addresses, and one of them carries an extra query parameter
        /// after the video id.
        /// </summary>
        public static string FocisFlexInfoURL = "https://www.vendor.example/Products/Test-and-Inspection/Fiber-Optic-Inspection/FOCIS-Flex-Fiber-Optic-Connector-Inspection-System.aspx";
        public static string FocisFlexUserGuide = "https://www.vendor.example/productlist/Product-Lines/Test-and-Inspection/FOCIS-Flex-Fiber-Optic-Connector-Inspection-System/doc/FOCIS-FLX-1000_CB.aspx";
        public static string FocisFlexQuickReferenceGuide = "https://www.vendor.example/productlist/Product-Lines/Test-and-Inspection/FOCIS-Flex-Fiber-Optic-Connector-Inspection-System/doc/FOCIS-FLX-1ENG_AD.aspx";
        public static string FocisFlexCustomerConfigurationVideoURL = "https://www.youtube.com/watch?v=M9YlffSyY9M";
        public static string FocisFlexFileManagerVideoURL = "https://www.youtube.com/watch?v=FFxyEFtxCuk";

        public static string FocisLightningInfoURL = "https://www.vendor.example/Products/Test-and-Inspection/Fiber-Optic-Inspection/FOCIS-Lightning-Multi-Fiber-Connector-Inspection-S.aspx";
        public static string FocisLightningUserGuideURL = "https://www.vendor.example/productlist/Product-Lines/Test-and-Inspection/FOCIS-Lightning-Multi-Fiber-Connector-Inspection-S/doc/FOCIS-Lightning-User-s-Guide-April-5-2019.aspx";
        public static string FocisLightningQuickReferenceGuide = "https://www.vendor.example/productlist/Product-Lines/Test-and-Inspection/FOCIS-Lightning-Multi-Fiber-Connector-Inspection-S/doc/FOCIS-Lightning-Quick-Reference-Guide-March-14-201.aspx";
        public static string FocisLightningIntroducingVideoURL = "https://www.youtube.com/watch?v=i6h2do8a3xc&feature=youtu.be";

        public static string FocisDuelInfoURL = "https://www.vendor.example/Products/Test-and-Inspection/Fiber-Optic-Inspection/FOCIS-Duel-Fiber-Optic-Connector-Inspection-System.aspx";
        public static string FocisDuelUserGuideURL = "https://www.vendor.example/productlist/Product-Lines/Test-and-Inspection/FOCIS-Duel-Fiber-Optic-Connector-Inspection-System/doc/FOCIS-DUEL-1000_AA.aspx";
        public static string FocisDuelFocisFlexAppURL = "https://www.vendor.example/productlist/Product-Lines/Test-and-Inspection/FOCIS-Duel-Fiber-Optic-Connector-Inspection-System/doc/FFLX-APP-1000_AB.aspx";
        public static string FocisDuelQuickReferenceGuide = "https://www.vendor.example/productlist/Product-Lines/Test-and-Inspection/FOCIS-Duel-Fiber-Optic-Connector-Inspection-System/doc/FOCIS-DUEL-1ENG_AA.aspx";

        public static string AutoUpload = "AutoUpload";
        public static string IncludeEmailWithCrashReports = "IncludeEmailWithCrashReports";
        public static string AppCenterAnalytics = "AppCenterAnalytics";

        /// <summary>
        /// Display names for libraries. Each one has a matching field below whose name adds "Url",
        /// and there are 28 of each. Nothing but this naming pattern ties a name to its address, so
        /// adding or removing one means doing the same to its partner.
        /// </summary>
        public static string DotNet = ".NET";
        public static string AppCenter = "AppCenter";
        public static string BTProgressHUD = "BTProgressHUD";
        public static string CommonServiceLocator = "CommonServiceLocator";
        public static string FastAndroidCamera = "FastAndroidCamera";
        public static string Fody = "Fody";
        public static string MindscapeRaygun4Net = "Mindscape.Raygun4Net";
        public static string MvvmLightLibs = "MvvmLightLibs";
        public static string NewtonsoftJson = "Newtonsoft.Json";
        public static string NLog = "NLog";
        public static string PCLStorage = "PCLStorage";
        public static string PropertyChangedFody = "PropertyChanged.Fody";
        public static string ProtobufNet = "protobuf-net";
        public static string PushySDKXamarinAndroid = "Pushy.SDK.Xamarin.Android";
        public static string RgPluginsPopup = "Rg.Plugins.Popup";
        public static string SharpZipLib = "SharpZipLib";
        public static string SkiaSharp = "SkiaSharp";
        public static string SkiaSharpExtended = "SkiaSharp.Extended";
        public static string SQLiteNetExtensions = "SQLiteNetExtensions";
        public static string SqliteNetPcl = "sqlite-net-pcl";
        public static string SQLitePCLRaw = "SQLitePCL.raw";
        public static string XamPluginsMessaging = "Xam.Plugins.Messaging";
        public static string XamarinAndroidSupportComponents = "Xamarin Android Support Components";
        public static string XamarinComponentforGooglePlayServicesClientLibrary = "Xamarin Component for Google Play Services Client Library";
        public static string XamarinComponentsforGoogleAPIsforiOS = "Xamarin Components for Google APIs for iOS";
        public static string XamarinEssentials = "Xamarin.Essentials";
        public static string XamarinForms = "Xamarin.Forms";
        public static string ZXingNetMobile = "ZXing.Net.Mobile";

        /// <summary>
        /// Project addresses in the same order as the names above. All but one point at GitHub; the
        /// SQLiteNetExtensionsUrl entry points at Bitbucket.
        /// </summary>
        public static string DotNetUrl = "https://github.com/dotnet";
        public static string AppCenterUrl = "https://github.com/Microsoft/AppCenter-SDK-DotNet/tree/master";
        public static string BTProgressHUDUrl = "https://github.com/nicwise/BTProgressHUD";
        public static string CommonServiceLocatorUrl = "https://github.com/unitycontainer/commonservicelocator";
        public static string FastAndroidCameraUrl = "https://github.com/jamesathey/FastAndroidCamera";
        public static string FodyUrl = "https://github.com/Fody/Fody";
        public static string MindscapeRaygun4NetUrl = "https://github.com/MindscapeHQ/raygun4net";
        public static string MvvmLightLibsUrl = "https://github.com/lbugnion/mvvmlight";
        public static string NewtonsoftJsonUrl = "https://github.com/JamesNK/Newtonsoft.Json";
        public static string NLogUrl = "https://github.com/NLog/NLog/";
        public static string PCLStorageUrl = "https://github.com/dsplaisted/PCLStorage";
        public static string PropertyChangedFodyUrl = "https://github.com/Fody/PropertyChanged";
        public static string ProtobufNetUrl = "https://github.com/mgravell/protobuf-net";
        public static string PushySDKXamarinAndroidUrl = "https://github.com/pushy-me";
        public static string RgPluginsPopupUrl = "https://github.com/rotorgames/Rg.Plugins.Popup";
        public static string SharpZipLibUrl = "https://github.com/icsharpcode/SharpZipLib";
        public static string SkiaSharpUrl = "https://github.com/mono/SkiaSharp";
        public static string SkiaSharpExtendedUrl = "https://github.com/mono/SkiaSharp.Extended";
        public static string SQLiteNetExtensionsUrl = "https://bitbucket.org/twincoders/sqlite-net-extensions";
        public static string SqliteNetPclUrl = "https://github.com/praeclarum/sqlite-net";
        public static string SQLitePCLRawUrl = "https://github.com/ericsink/SQLitePCL.raw";
        public static string XamPluginsMessagingUrl = "https://github.com/cjlotz/Xamarin.Plugins";
        public static string XamarinAndroidSupportComponentsUrl = "https://github.com/xamarin/AndroidSupportComponents";
        public static string XamarinComponentforGooglePlayServicesClientLibraryUrl = "https://github.com/xamarin/GooglePlayServicesComponents";
        public static string XamarinComponentsforGoogleAPIsforiOSUrl = "https://github.com/xamarin/GoogleApisForiOSComponents";
        public static string XamarinEssentialsUrl = "https://github.com/xamarin/Essentials";
        public static string XamarinFormsUrl = "https://github.com/xamarin/Xamarin.Forms";
        public static string ZXingNetMobileUrl = "https://github.com/Redth/ZXing.Net.Mobile";

        /// <summary>
        /// General support and policy pages not tied to one device. The privacy address here is a
        /// different page from PrivacyPolicyUrl above, so the two fields are not interchangeable.
        /// </summary>
        public static string LANLADORTestAndInspectionUrl = "http://www.vendor.example/Products/Test-and-Inspection.aspx";
        public static string LANLADORPrivacyPolicyUrl = "https://www.vendor.example/Resources/Privacy-Policy.aspx";
        public static string HelpUrl = "https://www.vendor.example/Contact/Technical-Support.aspx";
    }
}
