namespace LANLADOR.AppKit.Core
{
    /// <summary>
    /// The settings store as the libraries see it; the app registers its AppSettings for it.
    /// </summary>
    public interface IAppSettings
    {
        string AerosLinkAuthenticationBaseUrl { get; }
        string AerosLinkDriveBaseUrl { get; }
        string ApplicationNameKey { get; }
        string VersionNumber { get; }
        string AuthenticationToken { get; set; }
        string SelectedOrganizationId { get; set; }
        string SelectedOrganizationName { get; set; }
        long TokenExpirationTime { get; set; }
        string UserName { get; set; }
        string Get(string key, string defaultValue);
        void Set(string key, string value);
    }
}
