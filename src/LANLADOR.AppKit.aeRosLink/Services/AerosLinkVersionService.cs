using System.Threading;
using System.Threading.Tasks;
using LANLADOR.AppKit.aeRosLink.Clients;
using LANLADOR.AppKit.Core;
using Type = System.Type;

namespace LANLADOR.AppKit.aeRosLink.Services
{
    /// <summary>
    /// aeRosLink Version check, used to see if an update is required.  Can be used to display informational dialogs that inform
    /// a user that the mobile app is out of date.
    /// </summary>
    public class AerosLinkVersionService : IAerosLinkVersionService
    {
        #region Constructor and Fields
        private readonly Type _myType;

        private readonly ILogger _logger;
        private readonly IAppSettings _appSettings;
        private readonly IAerosLinkAuthClient _aerosLinkAuthClient;

        public AerosLinkVersionService(ILogger logger, IAppSettings appSettings, IAerosLinkAuthClient aerosLinkAuthClient)
        {
            _myType = GetType();
            _logger = logger;
            _appSettings = appSettings;
            _aerosLinkAuthClient = aerosLinkAuthClient;
        }
        #endregion

        public async Task<bool> IsAppVersionValid(CancellationToken cancellationToken = default)
        {
            return await _aerosLinkAuthClient.CheckVersionValidity(_appSettings.ApplicationNameKey, _appSettings.VersionNumber, cancellationToken);
        }
    }
}
