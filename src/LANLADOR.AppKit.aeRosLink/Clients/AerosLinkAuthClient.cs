/*
 * Wraps the account endpoints reached through AerosLinkAuthenticationBaseUrl: login, signup,
 * password reset, account deletion and app-version checks. Each method resolves a fixed relative
 * name against that base URL, sends its data through the injected IRestClient and logs through
 * ILogger. Authenticate and SignUpAerosDrive turn every exception into a null token or a response
 * carrying an Error. CheckVersionValidity turns LANLADORApiRequestFailedException into false.
 * SendPasswordReset and SendDeleteAccount let rest-client exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using LANLADOR.AppKit.aeRosLink.Exceptions;
using LANLADOR.AppKit.aeRosLink.Messages;
using LANLADOR.AppKit.aeRosLink.Models;
using LANLADOR.AppKit.Core;
using LANLADOR.AppKit.Core.Exceptions;
using LANLADOR.AppKit.Core.Interfaces;
using LANLADOR.AppKit.Core.Models;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LANLADOR.AppKit.aeRosLink.Clients
{
    public class AerosLinkAuthClient : IAerosLinkAuthClient
    {
        /// <summary>
        /// Type of the running instance, passed with the method name to every log call.
        /// </summary>
        private readonly Type _myType;
        private readonly ILogger _logger;
        private readonly IMessenger _messenger;
        private readonly IAppSettings _appSettings;
        private readonly IConnectivity _connectivity;
        private readonly IRestClient _restClient;

        public AerosLinkAuthClient(ILogger logger, IMessenger messenger, IAppSettings appSettings, IConnectivity connectivity, IRestClient restClient)
        {
            _myType = GetType();
            _logger = logger;
            _messenger = messenger;
            _appSettings = appSettings;
            _connectivity = connectivity;
            _restClient = restClient;
        }

        /// <summary>
        /// Gets the auth token for the supplied user.
        /// </summary>
        /// <param name="username">Username (Email address). Required.</param>
        /// <param name="password">Password associated with the account (must be > 1 char). Required.</param>
        /// <remarks>
        /// This function does not throw exceptions. If there is an error, the function will return null.
        /// </remarks>
        public async Task<string> Authenticate(string username, string password, CancellationToken cancellationToken = default)
        {
            try
            {
                var requestPostData = new Dictionary<string, string>
                {
                    {"email", username},
                    {"password", password}
                };
                var loginUri = new Uri(new Uri(_appSettings.AerosLinkAuthenticationBaseUrl), "login");

                _logger.Information($"Authenticating [{username}] at url: {loginUri.ToString()}", _myType, nameof(Authenticate));

                // Posts email and password as the request data and expects the token back as a
                // plain string. The timeout value is handed to the rest client unchanged.
                var result = await _restClient.PostAsync<string>(loginUri.ToString(), requestPostData, cancellationToken: cancellationToken, timeout: 100_000);
                // A null or empty reply yields null, the same result as a thrown exception, so
                // callers cannot tell a rejected login from a failed request.
                if (!string.IsNullOrEmpty(result))
                {
                    _logger.Information("Authentication successful", _myType, nameof(Authenticate));
                    return result;
                }

                return null;
            }
            catch (LANLADORApiRequestFailedException fe)
            {
                _logger.Exception("Fl", fe, _myType, nameof(Authenticate));
                

                return null;
            }
            catch (Exception e)
            {
                _logger.Exception("AccountBusinessModel : Authenticate Error ", e, _myType, nameof(Authenticate));
                return null;
            }
        }

        /// <summary>
        /// Posts the new account's email, password and names, and returns the server's response
        /// object. Failures come back as a response whose Error is set, not as exceptions.
        /// </summary>
        public async Task<AerosLinkSignUpResponse> SignUpAerosDrive(NewUserAccountInfo newUserAccountInfo, CancellationToken cancellationToken = default)
        {
            try
            {
                var url = new Uri(new Uri(_appSettings.AerosLinkAuthenticationBaseUrl), "signup").ToString();
                var requestPostData = new Dictionary<string, string>
                {
                    {"email",  newUserAccountInfo.Email},
                    {"password",  newUserAccountInfo.Password},
                    {"firstName",  newUserAccountInfo.FirstName},
                    {"lastName",  newUserAccountInfo.LastName}
                };

                _logger.Information($"Sending account signup request for [{newUserAccountInfo.Email}] to: {url}", _myType, nameof(SignUpAerosDrive));

                var response = await _restClient.PostAsync<AerosLinkSignUpResponse>(url, requestPostData, cancellationToken: cancellationToken, timeout: 100_000);

                _logger.Information($"Signup response: {response}", _myType, nameof(SignUpAerosDrive));
                return response;
            }
            catch (LANLADORApiRequestFailedException fe) when (fe.Exception is HttpRequestException)
            {
                _logger.Exception("HTTP request exception caught while signing up new user.", fe.InnerException, _myType, nameof(SignUpAerosDrive));

                // Copies the HTTP status from the failed response and pulls a readable message out
                // of the raw JSON body.
                return new AerosLinkSignUpResponse
                {
                    Error = new RestApiError { Code = fe.ResponseMessage.StatusCode, Message = ExtractSignonErrorMessage(fe.JsonMessage), Exception = fe }
                };
            }
            catch (Exception e)
            {
                _logger.Exception("Error caught while signing up new user.", e, _myType, nameof(SignUpAerosDrive));

                // Code keeps its default value of 0 here, unlike the HTTP branch above.
                return new AerosLinkSignUpResponse()
                {
                    Error = new RestApiError { Message = "Unspecified error", Exception = e }
                };
            }
        }

        /// <summary>
        /// Returns the Result flag of the server reply. There is no exception handling, so
        /// rest-client failures propagate.
        /// </summary>
        public async Task<bool> SendPasswordReset(string email, CancellationToken cancellationToken = default)
        {
            var url = new Uri(new Uri(_appSettings.AerosLinkAuthenticationBaseUrl), "resetPassword").ToString();
            var requestPostData = new Dictionary<string, string>
            {
                {"email", email},
            };

            _logger.Information($"Sending password reset request for [{email}] to endpoint: {url}", _myType, nameof(SendPasswordReset));
            var response = await _restClient.PostAsync<ReplyData>(url, requestPostData, cancellationToken: cancellationToken, timeout: 100_000);

            if (!response.Result)
                _logger.Error($"Password reset request for email={email} failed.", _myType, nameof(SendPasswordReset));

            return response.Result;
        }

        /// <summary>
        /// Sends an authenticated DELETE with Token and requireAuth set, and returns the reply's
        /// Result flag. Like SendPasswordReset, it catches nothing.
        /// </summary>
        public async Task<bool> SendDeleteAccount(string Token, CancellationToken cancellationToken = default)
        {
            var url = new Uri(new Uri(_appSettings.AerosLinkAuthenticationBaseUrl), "deleteAeRosLinkUser").ToString();

            _logger.Information($"Sending Delete Account to endpoint: {url}", _myType, nameof(SendDeleteAccount));
            var response = await _restClient.DeleteAsync<ReplyData>(url, Token, cancellationToken: cancellationToken, timeout: 100_000, requireAuth: true);

            if (!response.Result)
                _logger.Error($"Delete Account request failed.", _myType, nameof(SendDeleteAccount));

            return response.Result;
        }

        public async Task<bool> CheckVersionValidity(string appName, string version, CancellationToken cancellationToken = default)
        {
            var url = new Uri(new Uri(_appSettings.AerosLinkAuthenticationBaseUrl), "version").ToString();
            // The body nests the two values under an appVersion key, unlike the flat dictionaries
            // the other endpoints send.
            var requestPostData = new Dictionary<string, Dictionary<string, string>>()
            {  
                {"appVersion",
                    new Dictionary<string, string>() {
                        { "appname", appName },
                        { "version", version }
                }}
            };
            

            _logger.Information($"Sending App version verification request to: {url}", _myType, nameof(CheckVersionValidity));
            ReplyData response = null;
            try
            {
                response = await _restClient.PostAsync<ReplyData>(url, body: requestPostData, cancellationToken: cancellationToken, timeout: 100_000);
            }
            catch (LANLADORApiRequestFailedException fe)
            {
                // A failure whose inner exception message contains the text 426 is logged as a
                // warning that this version is rejected. Any other request failure is logged as an
                // error. Both paths return false, so callers see one negative result.
                if (fe != null && fe.Exception != null && fe.Exception.InnerException != null && !string.IsNullOrEmpty(fe.Exception.InnerException.Message) && fe.Exception.InnerException.Message.Contains("426"))
                {
                    _logger.Warning($"App version exception: {version} is not supported by current version of aeRosLink.", _myType, nameof(CheckVersionValidity));
                    return false;
                }
                else
                {
                    _logger.Error($"App version exception: {version} could not be verified in current version of aeRosLink.", _myType, nameof(CheckVersionValidity));
                    _logger.Exception("Exception raised checking App version", fe, _myType, nameof(CheckVersionValidity));
                            
                }
                return false;
            }

            if (!response.Result)
            {
                _logger.Error($"App version: {version} is not supported by current version of aeRosLink.", _myType, nameof(CheckVersionValidity));
            }
            return response.Result;
        }

        /// <summary>
        /// Turns the raw error body of a failed signup into a display message, falling back to
        /// Unspecified error.
        /// </summary>
        private string ExtractSignonErrorMessage(string responseBody)
        {
            var error = "Unspecified error";
            if (string.IsNullOrEmpty(responseBody))
                return error;

            try
            {
                // the error is actually nested in the body portion of the response for some reason.
                var rbOuter = JObject.Parse(responseBody);
                // The body field holds JSON text that is parsed a second time. If it is missing,
                // parsing the empty string throws and the fallback is returned. Example:
                // {"body":"{\"message\":\"Email taken\"}"} yields Email taken.
                var rbInner = JObject.Parse((string)rbOuter["body"] ?? "");

                // If the inner object has no message field, this returns null rather than the
                // fallback text.
                return (string)rbInner["message"];
            }
            catch (JsonReaderException jre)
            {
                _logger.Exception("Error reading response body JSON", jre, _myType, nameof(ExtractSignonErrorMessage));
            }
            catch (Exception e)
            {
                _logger.Exception("Error parsing response body", e, _myType, nameof(ExtractSignonErrorMessage));
            }

            return error;
        }
    }
}
