/*
 * Fetches the user's organization folders from the drive service with one authenticated GET, and
 * returns the deserialized list or, after logging any failure, null.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using LANLADOR.AppKit.aeRosLink.Models;
using LANLADOR.AppKit.Core;
using LANLADOR.AppKit.Core.Interfaces;

namespace LANLADOR.AppKit.aeRosLink.Clients
{
    /// <summary>
    /// Reads the user's organization folders from the drive service.
    /// </summary>
    public class AerosLinkSorsClient : IAerosLinkSorsClient
    {
        private readonly Type _myType;
        private readonly ILogger _logger;
        private readonly IAppSettings _appSettings;
        private readonly IConnectivity _connectivity;
        private readonly IRestClient _restClient;

        public AerosLinkSorsClient(ILogger logger, IAppSettings appSettings, IConnectivity connectivity, IRestClient restClient)
        {
            _myType = GetType();
            _logger = logger;
            _appSettings = appSettings;
            _connectivity = connectivity;
            _restClient = restClient;
        }

        /// <summary>
        /// Errors are logged and turned into null, so null means a failure and not an empty list.
        /// forceRefresh is not read here.
        /// </summary>
        public async Task<List<AerosLinkOrganization>> GetOrganizations(string token, bool forceRefresh, CancellationToken cancellationToken = default)
        {
            // The URL is built inside the try, so a malformed or missing base URL also lands in
            // the catch and yields null.
            try
            {
                var driveUrl = new Uri(new Uri(_appSettings.AerosLinkDriveBaseUrl), "api/userFolders").ToString();

                _logger.Debug($"Retrieving updated list of user folders from url={driveUrl}", _myType, nameof(GetOrganizations));

                // The token is sent with requireAuth set and a 100,000 ms timeout, the same figure
                // the auth client uses.
                return await _restClient.GetAsync<List<AerosLinkOrganization>>(driveUrl, token, cancellationToken, timeout: 100_000, requireAuth: true);
            }
            catch (Exception e)
            {
                _logger.Exception("GetOrganizations Exception: ", e);
                return null;
            }
        }
    }
}
