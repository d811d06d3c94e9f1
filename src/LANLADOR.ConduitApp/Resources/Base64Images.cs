/*
 * Holds the app's icons as base64-encoded PNG text, the form the view models pass around as
 * strings (DrawerItemViewModel.MenuImage, HomePageButtonViewModel.Base64Image,
 * FileListViewItemViewModel.SyncFileImageSource). Every icon field starts from the same private
 * constant, so until something assigns one, all of them hold identical text. The fields are
 * public, static and not readonly, so any code may assign a new image to one at run time; a reader
 * that copied the string earlier keeps the old one.
 */
namespace LANLADOR.ConduitApp.Resources
{
    /// <summary>
    /// The app's icons as base64 PNG. Each is a blank placeholder: the artwork is not part of the
    /// sources.
    /// </summary>
    public static class Base64Images
    {
        /// <summary>
        /// Being a const string, its text is inlined by the compiler at each use inside this class;
        /// outside code sees it only through the icon fields.
        /// </summary>
        private const string BlankPng = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII=";

        /// <summary>
        /// Static fields are initialised when the class is first used, and unlike constants a later
        /// assignment replaces the icon for every subsequent reader.
        /// </summary>
        public static string AboutIcon = BlankPng;
        public static string Back = BlankPng;
        public static string BlueHelpIcon = BlankPng;
        public static string BlueLinkIcon = BlankPng;
        public static string BluetoothConnected = BlankPng;
        public static string BluetoothNotConnected = BlankPng;
        public static string CancelIcon = BlankPng;
        public static string CancelUploadEzDriveIcon = BlankPng;
        public static string ChangeOrganizationIcon = BlankPng;
        public static string CircularAccountHeadIcon = BlankPng;
        public static string CircularLockIcon = BlankPng;
        public static string CloudConnected = BlankPng;
        public static string CloudNotConnected = BlankPng;
        public static string ConfigureInspectionNamingIcon = BlankPng;
        public static string DeleteBlue = BlankPng;
        public static string DottedLineBlack = BlankPng;
        public static string DownTriangle = BlankPng;
        public static string EmptyFolderIcon = BlankPng;
        public static string Fail = BlankPng;
        public static string FlexScan = BlankPng;
        public static string FocisFlex = BlankPng;
        public static string HamburgerBluetoothIcon = BlankPng;
        public static string LocalFiles = BlankPng;
        public static string LoginIcon = BlankPng;
        public static string Menu = BlankPng;
        public static string MobileDevice = BlankPng;
        public static string Pass = BlankPng;
        public static string PdfFileIcon = BlankPng;
        public static string RefreshIcon = BlankPng;
        public static string RefreshIconBlue = BlankPng;
        public static string Settings = BlankPng;
        public static string ShareIcon = BlankPng;
        public static string SideTriangle = BlankPng;
        public static string SplashScreen = BlankPng;
        public static string UploadEzDriveIcon = BlankPng;
        public static string VideoIcon = BlankPng;
        public static string WhiteHelpIcon = BlankPng;
        public static string WifiConnected = BlankPng;
        public static string WifiNotConnected = BlankPng;
        public static string XIcon = BlankPng;
        public static string ZoneA = BlankPng;
        public static string ZoneB = BlankPng;
        public static string ZoneC = BlankPng;
        public static string ZoneD = BlankPng;
    }
}
