/*
 * String keys for page navigation, which NavigationService looks up in its key-to-page dictionary;
 * a key missing there makes NavigateTo(string) throw ArgumentException. Each value comes from
 * nameof applied to its own constant, so it is a compile-time constant equal to the identifier,
 * and renaming a constant changes its value too.
 */
namespace LANLADOR.ConduitApp.Pages.Bases
{
    /// <summary>
    /// Keys of the pages NavigationService.NavigateTo(string) opens.
    /// </summary>
    public static class PageKey
    {
        public const string AboutPage = nameof(AboutPage);
        public const string DeleteAccountPage = nameof(DeleteAccountPage);
        public const string ForgotPasswordPage = nameof(ForgotPasswordPage);
        public const string HelpPageUrl = nameof(HelpPageUrl);
        public const string HomePageUrl = nameof(HomePageUrl);
        public const string InQueueURL = nameof(InQueueURL);
        public const string LocalFilesUrl = nameof(LocalFilesUrl);
        public const string LoginPageUrl = nameof(LoginPageUrl);
        public const string OrganizationPageUrl = nameof(OrganizationPageUrl);
        public const string SettingsPageUrl = nameof(SettingsPageUrl);
        public const string SignUpPage = nameof(SignUpPage);
        public const string UploadPageUrl = nameof(UploadPageUrl);
    }
}
