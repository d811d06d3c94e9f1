using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using LANLADOR.AppKit.aeRosLink.Clients;
using LANLADOR.AppKit.aeRosLink.Messages;
using LANLADOR.AppKit.aeRosLink.Models;
using LANLADOR.AppKit.Core;
using LANLADOR.AppKit.Core.Messages;
using LANLADOR.AppKit.Core.Resources;
using Type = System.Type;

namespace LANLADOR.AppKit.aeRosLink.Services
{
    public class AerosLinkAccountService : IAerosLinkAccountService
    {
        #region Constructor and Fields
        private readonly Type _myType;

        private const string EMAIL_ERROR_KEY = "email is invalid";
        private const string FIRST_NAME_ERROR_KEY = "first name";
        private const string LAST_NAME_ERROR_KEY = "last name";
        private const string ACCOUNT_EXISTS_KEY = "email already exists";

        private readonly ILogger _logger;
        private readonly GalaSoft.MvvmLight.Messaging.IMessenger _messenger;
        private readonly IAppSettings _appSettings;
        private readonly IAerosLinkAuthClient _aerosLinkAuthClient;
        private readonly IAerosLinkSorsClient _aerosLinkSorsClient;
        private readonly ICrashAnalyticsReportingService _crashAnalyticsReportingService;

        public AerosLinkAccountService(ILogger logger, GalaSoft.MvvmLight.Messaging.IMessenger messenger, IAppSettings appSettings,
            IAerosLinkAuthClient aerosLinkAuthClient, IAerosLinkSorsClient aerosLinkSorsClient, ICrashAnalyticsReportingService crashAnalyticsReportingService)
        {
            _myType = GetType();
            _logger = logger;
            _messenger = messenger;
            _appSettings = appSettings;
            _aerosLinkAuthClient = aerosLinkAuthClient;
            _aerosLinkSorsClient = aerosLinkSorsClient;
            _crashAnalyticsReportingService = crashAnalyticsReportingService;
        }
        #endregion

        #region Account Properties
        private const int ORG_CACHE_REFRESH_TIME_MS = 60000; // The number of milliseconds before refreshing the aerosLink organizations list.
        private List<AerosLinkOrganization> _orgCache;
        private DateTime _orgCacheRefreshTime = DateTime.MinValue;

        /// <summary>
        /// Gets the user's AerosLink account (if signed in).
        /// </summary>
        /// <value>The user's AerosLink account.</value>
        public AerosLinkAccount Account { get; protected set; }

        /// <summary>
        /// Gets the user's currently selected AerosLink organization (if signed in and organization has been selected).
        /// </summary>
        /// <value>The user's currently selected AerosLink organization.</value>
        public AerosLinkOrganization Organization { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether this service is signed in to SOR.
        /// </summary>
        /// <value><c>true</c> if this instance is signed in; otherwise, <c>false</c>.</value>
        public bool IsSignedIn => (Account != null && Organization != null);

        /// <summary>
        /// Loads the state of the account from application settings.
        /// aeRosLink is a BOM that own its backend and authenticates users with a JWT.
        /// As such, we store the JWT token in application settings.   If we ever switch over to aerosLink, this function
        /// can change in order to support logging in with username/password.  We would still not want to store the password in
        /// settings, but may want to store a refresh token.
        /// </summary>
        public void LoadFromSettings(bool resetAppSettings = false)
        {
            if (string.IsNullOrEmpty(_appSettings.AuthenticationToken) || string.IsNullOrEmpty(_appSettings.SelectedOrganizationName))
            {
                _logger.Information("User logged in, but no organization selected... resetting to signed out state.", _myType, nameof(LoadFromSettings));
                ResetToSignedOutState(resetAppSettings);
                return;
            }

            // Create AerosLink AccountInfo and Organization info from what's stored in settings.
            Account = new AerosLinkAccount(_appSettings.AuthenticationToken);
            Organization = new AerosLinkOrganization() { Name = _appSettings.SelectedOrganizationName, Id = _appSettings.SelectedOrganizationId };
        }

        /// <summary>
        /// Updates the current authentication token we have for the aerosLink account.
        /// </summary>
        /// <param name="msg">Message containing new token.</param>
        public void UpdateAccountInfo(AerosLinkAccountStatus msg)
        {
            if (msg.IsLoggedIn && msg.IsOrganizationSelected)
            {
                // There's plenty of aerosLink account info left in this message that we don't
                // currently need... if we find a use for it then we can plumb it through.
                Account = new AerosLinkAccount(msg.Token);
                Organization = new AerosLinkOrganization() { Name = msg.OrganizationName, Id = msg.OrganizationId };
            }
            else if (!msg.IsLoggedIn && !msg.IsOrganizationSelected)
            {
                ResetToSignedOutState(false);
            }
        }
        #endregion

        /// <summary>
        /// Signs into aerosLink.
        /// </summary>
        /// <param name="username">User email.</param>
        /// <param name="password">User password.</param>
        /// <returns>Task result indicating if sign in succeeded or failed.</returns>

        public async Task<bool> SignIn(string username, string password, CancellationToken cancellationToken = default)
        {
            // Make call to authenticate to aerosLink.  
            bool loginSuccess = await Authenticate(username, password, cancellationToken);
            if (!loginSuccess)
            {
                _logger.Information($"SignIn for user [{username}] failed.", _myType, nameof(SignIn));
                return false;
            }

            try
            {   // try to store the user's email and password in SecureStorage so we can use these credentials if the user's token expires.
                await SecureStorage.SetAsync(DefaultValues.AerosLinkSettingsEmail, username);
                await SecureStorage.SetAsync(DefaultValues.AerosLinkSettingsPassword, password);
            }
            catch (Exception ex)    // potential issue retrieving/updating SecureStorage (might be missing Keychain entitlement)
            {
                _logger.Exception("SecureStorage Set Exception: ", ex, null, nameof(SignIn));
                _appSettings.Set(DefaultValues.AerosLinkSettingsEmail, username);
                _appSettings.Set(DefaultValues.AerosLinkSettingsPassword, string.Empty);   // never kept in plain settings: the user signs in again when the token expires.
            }

            return loginSuccess;
        }

        /// <summary>
        /// Signs out of aerosLink by clearing out credentials and other information.
        /// </summary>
        /// <param name="sendAccountStatusMessage">If set to <c>true</c>, broadcasts an empty account status.</param>
        public Task<bool> SignOut(bool sendAccountStatusMessage=true, CancellationToken cancellationToken=default)
        {
            ResetToSignedOutState(true);
            _messenger.Send(new UserAccountInfoReceivedMessage(string.Empty, string.Empty, false));

            if (sendAccountStatusMessage)
            {
                _messenger.Send(new AerosLinkAccountStatus());
            }

            // If other services (i.e. WebDAV clients) need to know that we're signed out they can register for this message.
            _messenger.Send(new AerosLinkAuthTokenUpdate { Token = string.Empty, UserName = "UserSignedOut" });

            return Task.FromResult(true);   // Nothing async in this function, but keeping it as async just to make it more consistent with the interface.
        }

        private void ResetToSignedOutState(bool resetAppSettings)
        {
            Account = null;
            Organization = null;

            if (resetAppSettings)
            {
                _appSettings.AuthenticationToken = string.Empty;
                _appSettings.UserName = string.Empty;
                _appSettings.SelectedOrganizationName = string.Empty;
                _appSettings.SelectedOrganizationId = Guid.Empty.ToString();
                _appSettings.TokenExpirationTime = 0;
            }

            _orgCache = null;
            _orgCacheRefreshTime = DateTime.MinValue;
        }

        /// <summary>
        /// Signs up for aerosLink.
        /// </summary>
        /// <param name="newUserAccountInfo">New user account information.</param>
        /// <returns>Task resulting in value indicating sign-up request has been accepted.</returns>
        public async Task<ResultTuple<bool>> SignUpAerosDrive(NewUserAccountInfo newUserAccountInfo, CancellationToken cancellationToken = default)
        {
            AerosLinkSignUpResponse result = await _aerosLinkAuthClient.SignUpAerosDrive(newUserAccountInfo, cancellationToken);

            if (!result.HasError && result.Status.Contains("InvitationPending"))
            {
                _logger.Information($"New account signup request for [{newUserAccountInfo.Email}] was successful.", _myType, nameof(SignUpAerosDrive));
                return new ResultTuple<bool>()
                {
                    Result = true,
                    Success = true
                };
            }

            var errorResult = new ResultTuple<bool>()
            {
                Result = false,
                Success = false
            };

            if (result.HasError)
            {
                errorResult.ErrorMessage = PrettifyErrorMessage(result.Error.Message);
                errorResult.Exception = result.Error.Exception;
            }
            else
                errorResult.ErrorMessage = "Unspecified error occurred.  Please try again.";

            _logger.Information($"New account signup request for [{newUserAccountInfo.Email}] failed.", _myType, nameof(SignUpAerosDrive));
            return errorResult;
        }

        /// <summary>
        /// Requests aerosLink send a password reset email to the specified email.
        /// </summary>
        /// <param name="email">Email.</param>
        /// <returns>Async Task, succeeded (true) or failed (false).</returns>
        public Task<bool> RequestPasswordReset(string email, CancellationToken cancellationToken = default)
        {
            return _aerosLinkAuthClient.SendPasswordReset(email, cancellationToken);
        }

        /// <summary>
        /// Checks whether the current auth token is valid.
        /// </summary>
        /// <param name="refreshIfExpired">If set to <c>true</c>, attempts to refresh authentication token if currently expired.</param>
        public async Task<bool> IsAuthTokenValid(bool refreshIfExpired, CancellationToken cancellationToken = default)
        {
            if (Account == null)
            {
                _logger.Information("User is not logged into aeRosLink.", _myType, nameof(IsAuthTokenValid));
                return false;
            }

            if (DateTime.UtcNow <= Account.ExpirationTime)
                return true;

            return refreshIfExpired && await RefreshAuthToken(cancellationToken: cancellationToken);
        }

        /// <summary>
        /// Refreshes the authentication token, when possible.  If we have stored credentials saved in secure settings and they haven't changed
        /// since the account has been authenticated, we'll refresh the account and broadcast an updated message.
        /// </summary>
        /// <returns>Async task, succeeded (true), failed (false).</returns>
        public async Task<bool> RefreshAuthToken(CancellationToken cancellationToken = default)
        {
            string storedUsername;
            string storedPassword;

            // Ok. Access to SecureStorage fails often for various reasons.   Keychain is used on iOS and this has tons of issues with permissions.
            // On Android, the operating system doesn't provide guaranteed encryption, and data may be destroyed by the system.
            try
            {   // Retrieve stored credentials.
                storedUsername = await SecureStorage.GetAsync(DefaultValues.AerosLinkSettingsEmail);
                storedPassword = await SecureStorage.GetAsync(DefaultValues.AerosLinkSettingsPassword);
            }
            catch (Exception ex)
            {
                _logger.Exception("Exception raised retrieving password from SecureStorage", ex, _myType, nameof(RefreshAuthToken));
                storedUsername = _appSettings.Get(DefaultValues.AerosLinkSettingsEmail, string.Empty);
                storedPassword = _appSettings.Get(DefaultValues.AerosLinkSettingsPassword, string.Empty);
            }

            if (string.IsNullOrEmpty(storedUsername) || string.IsNullOrEmpty(storedPassword) || storedUsername != Account?.UserName)
            {
                _logger.Information("Stored credentials do not match current account... cannot refresh.", _myType, nameof(RefreshAuthToken));
                await SignOut(cancellationToken: cancellationToken);
                return false;
            }

            return await Authenticate(storedUsername, storedPassword, cancellationToken);
        }

        private async Task<bool> Authenticate(string username, string password, CancellationToken cancellationToken = default)
        {
            _logger.Information($"About to authenticate [{username}] with aeRosLink", _myType, nameof(Authenticate));

            string authToken = null;
            try
            {
                authToken = await _aerosLinkAuthClient.Authenticate(username, password, cancellationToken);
            }
            catch (Exception ex)
            {
                _logger.Exception("Exception raised authenticating user", ex, _myType, nameof(Authenticate));
            }

            // Check token.
            if (string.IsNullOrEmpty(authToken))
            {
                _logger.Information($"[{username}] authentication failed.", _myType, nameof(Authenticate));
                return false;
            }
            else
            {
                _logger.Information($"[{username}] authenticated sucessfully.", _myType, nameof(Authenticate));
            }

            // If we read this line, then we're authenticated.
            Account = new AerosLinkAccount(authToken);

            // Update application settings with new token.
            _appSettings.AuthenticationToken = Account.Token;
            _logger.Information($"AerosLink Account: {Account}", _myType, nameof(Authenticate));

            // Cache user name to check and see if account has changed since logging in.
            _appSettings.UserName = Account.UserName;

            // Let any interested parties know that the token has been updated.
            _messenger.Send(new AerosLinkAuthTokenUpdate { Token = Account.Token, UserName = Account.UserName, ExpirationTime = Account.ExpirationTime });

            return true;
        }

        private string PrettifyErrorMessage(string errorMessage)
        {
            var lowerCase = errorMessage.ToLower();

            if (lowerCase.Contains(EMAIL_ERROR_KEY))
                return Translations.EmailError;

            if (lowerCase.Contains(FIRST_NAME_ERROR_KEY))
                return Translations.FirstNameError;

            if (lowerCase.Contains(LAST_NAME_ERROR_KEY))
                return Translations.LastNameError;

            if (lowerCase.Contains(ACCOUNT_EXISTS_KEY))
                return Translations.AccountAlreadyExistsError;

            return Translations.ValidPassword;
        } 
        #region Organization Management
        /// <summary>
        /// Gets the available organizations the account has access to.
        /// </summary>
        /// <param name="forceRefresh">If set to <c>true</c>, forces organizations to be retrieved from the aerosLink server.</param>
        /// <returns>Async Task, resulting in list of organizations.</returns>
        public async Task<List<AerosLinkOrganization>> GetOrganizations(bool forceRefresh = false, CancellationToken cancellationToken = default)
        {
            if (Account == null)
            {
                _logger.Error("Cannot retrieve organizations when not signed in!!", _myType, nameof(GetOrganizations));
                _orgCache = null;
                return null;
            }

            // Check to see if we can return the last organizations retrieved.

            if (!forceRefresh && _orgCache != null && DateTime.Now < _orgCacheRefreshTime)
            {
                _logger.Debug("Returning cached list of organizations.", _myType, nameof(GetOrganizations));
                return _orgCache;
            }

            if (!await IsAuthTokenValid(true))
            {
                _logger.Warning("No valid Auth Token... unable to retrive user organizations.", _myType, nameof(GetOrganizations));
                return null;
            }

            // If we can't use a cached version, we must go retrive them from the server.
            try
            {
                _orgCache = await _aerosLinkSorsClient.GetOrganizations(Account.Token, forceRefresh, cancellationToken);
                _orgCacheRefreshTime = DateTime.Now.AddMilliseconds(ORG_CACHE_REFRESH_TIME_MS);
                return _orgCache;
            }
            catch (Exception ex)
            {
                _logger.Exception($"Error retrieving user's organizations", ex, _myType, nameof(GetOrganizations));
                return null;
            }
        }

        /// <summary>
        /// Checks ahead of time to see if a retrieved Organization is accessible.  
        /// Necessary to prevent manually creating an invalid organization object that the user should not have access to and attempting to select it.
        /// </summary>
        /// <returns>The organization valid.</returns>
        /// <param name="orgId">Org id.</param>
        public async Task<bool> IsOrganizationValid(string orgId, CancellationToken cancellationToken = default)
        {
            List<AerosLinkOrganization> orgs = await GetOrganizations(false, cancellationToken);

            if (orgs == null)
            {
                _logger.Information("Error retriving organizations for user.", _myType, nameof(IsOrganizationValid));
                return false;    // If no organizations are found, then no organization is valid.
            }

            if (orgs.Any(o => o.Id == orgId))
                return true;

            return false;
        }

        /// <summary>
        /// Selects the active organization that subsequent operations will apply to.
        /// </summary>
        /// <param name="orgId">The id of the organization to select.</param>
        /// <returns>Async task that results in a success or failure.</returns>
        public async Task<bool> SelectOrganization(string orgId, CancellationToken cancellationToken = default)
        {
            // Retrieve latest list of organizations from the server and get local access to the id that we're
            // stating is valid.   Prevents us from creating an arbitrary app that we wouldn't otherwise have access.
            if (!await IsOrganizationValid(orgId, cancellationToken))
            {
                _logger.Information($"Organization: {orgId} is *not* valid for this user.", _myType, nameof(SelectOrganization));
                return false;
            }

            Organization = _orgCache.FirstOrDefault(o => o.Id == orgId);

            // Store selected organization in settings.
            _appSettings.SelectedOrganizationName = Organization.Name;
            _appSettings.SelectedOrganizationId = Organization.Id;

            // Broadcast an update that an Organization has been selected and other services can use this info.
            _messenger.Send(new AerosLinkAccountStatus()
            {
                UserName = Account.UserName,
                UserUuid = Account.UserUuid,
                Token = Account.Token,
                OrganizationName = Organization.Name,
                OrganizationId = Organization.Id
            });

            _messenger.Send(new UserAccountInfoReceivedMessage(Account.UserName, Organization.Name, true));

            if (_crashAnalyticsReportingService != null)
            {
                var folderType = Organization.Name.StartsWith("Personal Folder") ? "Personal Folder" : Organization.Name;
                _crashAnalyticsReportingService?.TrackEvent($"Organization Selected: {folderType}");
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Deletes User Account with AerosLink.
        /// </summary>
        /// <returns> Async task, succeeded (true), failed (false).</returns>
        public Task<bool> DeleteAccount(CancellationToken cancellationToken = default)
        {
            return _aerosLinkAuthClient.SendDeleteAccount(Account.Token, cancellationToken);
        }
    }
}
