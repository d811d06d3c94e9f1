/*
 * Wraps a WebDAV client for remote folder creation, existence checks, recursive listing, download,
 * upload and delete. One of the Init overloads must run first. It stores the base URL and builds
 * the underlying client over an HttpClient, using a handler from IHttpClientHandlerProvider and
 * either a bearer header or network credentials. FileExists, CreateFolder and PutFile take paths
 * relative to that base URL, while DeleteFile, GetFile and GetResources take absolute URIs.
 * Folders known to exist are kept in a set, so repeated CreateFolder calls skip the network.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using LANLADOR.AppKit.aeRosLink.Models;
using LANLADOR.AppKit.Core;
using LANLADOR.AppKit.Core.Interfaces;
using CommonServiceLocator;
using WebDav;

namespace LANLADOR.AppKit.aeRosLink.Clients
{
    public class LANLADORWebDavClient : IAFLWebDavClient
    {
        /// <summary>
        /// Total number of attempts, not extra retries, for MKCOL in CreateFolder and PUT in
        /// PutFile. Failed attempts follow each other with no delay.
        /// </summary>
        private const int AEROSLINK_RETRIES = 5;

        private readonly IAppSettings AppSettings;
        /// <summary>
        /// Remote folder paths confirmed to exist, compared as exact strings, so a/b and a/b/ are
        /// separate entries. Only ClearCache removes entries.
        /// </summary>
        private readonly HashSet<string> CachedAerosLinkDirectories;
        private readonly IFileSaveInterface FileSaveInterface;
        private readonly IHttpClientHandlerProvider HttpClientHandlerProvider;
        private readonly ILogger Logger;

        /// <summary>
        /// These three are set by Init and used by every remote call; they stay null until Init
        /// runs.
        /// </summary>
        private WebDavClientParams UnderlyingClientParams;
        private WebDavClient UnderlyingClient;
        private string UnderlyingURI;

        /// <summary>
        /// Resolves its dependencies from the global ServiceLocator, so all four services must be
        /// registered before construction.
        /// </summary>
        public LANLADORWebDavClient()
        {
            AppSettings = ServiceLocator.Current.GetInstance<IAppSettings>();
            Logger = ServiceLocator.Current.GetInstance<ILogger>();
            FileSaveInterface = ServiceLocator.Current.GetInstance<IFileSaveInterface>();
            HttpClientHandlerProvider = ServiceLocator.Current.GetInstance<IHttpClientHandlerProvider>();
            CachedAerosLinkDirectories = new HashSet<string>();
        }

        public void ClearCache()
        {
            CachedAerosLinkDirectories.Clear();
        }

        /// <summary>
        /// Returns true once the folder exists, whether created now or already present. Otherwise
        /// it throws.
        /// </summary>
        public async Task<bool> CreateFolder(string remoteFolderName)
        {
            if (CachedAerosLinkDirectories.Contains(remoteFolderName))
            {
                return true;
            }

            // See if the folder already exists via the .dir file
            if (await FileExists(remoteFolderName + "/.dir"))
            {
                CachedAerosLinkDirectories.Add(remoteFolderName);
                return true;
            }

            // MKCOL is tried up to AEROSLINK_RETRIES times. With 5, a folder that keeps failing is
            // tried five times as the counter goes 5, 4, 3, 2, 1 and stops at 0.
            var watch = System.Diagnostics.Stopwatch.StartNew();
            var retryCounter = AEROSLINK_RETRIES;

            WebDavResponse response;


            while (true)
            {
                response = await UnderlyingClient.Mkcol(remoteFolderName);
                if (response.IsSuccessful)
                {
                    break;
                }

                retryCounter--;
                if (retryCounter <= 0)
                {
                    break;
                }
            }
            watch.Stop();
            Logger.Information($"Creating remote folder (MKCOL) took: {watch.ElapsedMilliseconds} ms. [remote folder={remoteFolderName}]");

            if (!response.IsSuccessful)
            {
                //This can happen if the folder already exists, even though it cannot succeed
                // See if the folder already exists
                if (!await FileExists(remoteFolderName + "/.dir"))
                {
                    throw new System.Exception("Failed to create remote folder " + remoteFolderName);
                }
                
            }

            // Reached on success, or when the .dir probe finds the folder after failed MKCOLs.
            // Caching it lets later calls return at the first check.
            CachedAerosLinkDirectories.Add(remoteFolderName);
            return true;

        }

        /// <summary>
        /// An unsuccessful reply and any exception, including a malformed URI, both end as a new
        /// Exception whose message embeds the original.
        /// </summary>
        public async Task<bool> DeleteFile(string remoteFilePath)
        {
            try
            {
                var response = await UnderlyingClient.Delete(new Uri(remoteFilePath));
                if (!response.IsSuccessful)
                {
                    throw new System.Exception("Failed to Delete " + remoteFilePath);
                }
            }
            catch (Exception e)
            {
                throw new System.Exception($"Exception trying to DeleteFile {remoteFilePath} Error={e}");
            }

            return true;
        }

        public async Task<bool> FileExists(string remoteFileName)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            var serverFile = await UnderlyingClient.Propfind(UnderlyingURI + remoteFileName);
            watch.Stop();

            Logger.Information($"Checking remote file (PROPFIND) took: {watch.ElapsedMilliseconds} ms. [remoteFileName={remoteFileName}, successful={serverFile.IsSuccessful}, result={serverFile}]");
            return serverFile.IsSuccessful;
        }

        /// <summary>
        /// On success the caller owns the returned response and its stream and must dispose it. On
        /// failure it is disposed here before throwing.
        /// </summary>
        public async Task<WebDavStreamResponse> GetFile(string remoteFilePath)
        {
            WebDavStreamResponse response;

            try
            {
                response = await UnderlyingClient.GetRawFile(new Uri(remoteFilePath));
                if (!response.IsSuccessful)
                {
                    response.Dispose();
                    throw new System.Exception("Failed to GetFile " + remoteFilePath);
                }
            }
            catch (System.Exception e)
            {
                throw new System.Exception($"Exception trying to GetFile {remoteFilePath} Error={e}");
            }

            return response;

        }

        /// <summary>
        /// Lists a folder depth-first, collecting resources into one list that nested calls append
        /// to. An unsuccessful PROPFIND adds nothing and returns the list as it stands.
        /// </summary>
        public async Task<IEnumerable<WebDavResource>> GetResources(string remoteFilePath, List<WebDavResource> webDavResources = null)
        {
            var resources = webDavResources ?? new List<WebDavResource>();
            try
            {
                var data = await UnderlyingClient.Propfind(new Uri(remoteFilePath));
                if (data.IsSuccessful)
                {

                    foreach (var resource in data.Resources)
                    {
                        Logger.Debug($"Resource Name: {resource.DisplayName} Is directory: {resource.IsCollection} Uri: {resource.Uri}");

                        // WebDAV seems to return Uri twice in ResourcesCollection.  But only once in a recursive call. So I am adding this hack to prevent duplicates
                        if (resources.LastOrDefault() == null || resources.LastOrDefault().Uri != resource.Uri)
                        {
                            resources.Add(resource);
                        }


                        // Recurses into a collection unless it is the listed folder itself, which
                        // stops the listed folder from listing itself again.
                        var resourceUri = new Uri(new Uri(UnderlyingURI), resource.Uri);
                        if (resourceUri.AbsolutePath.TrimEnd('/') != new Uri(remoteFilePath).AbsolutePath.TrimEnd('/') && resource.IsCollection)
                        {
                            // The resource path is resolved against the base URI's server.
                            resources = (await GetResources(resourceUri.AbsoluteUri, resources)).ToList();
                        }

                    }

                }
            }
            catch (Exception e)
            {
                throw new System.Exception($"Exception trying to GetRemoteResources {remoteFilePath} Error={e}");
            }

            return resources;
        }

        /// <summary>
        /// Every request carries an Authorization header built from the token. Calling Init again
        /// replaces the client and base URL but keeps the folder cache.
        /// </summary>
        public void Init(string baseUrl, string bearerAuthToken)
        {
            UnderlyingURI = baseUrl;

            UnderlyingClientParams = new WebDavClientParams
            {
                BaseAddress = new Uri(UnderlyingURI),
                DefaultRequestHeaders = new Dictionary<string, string>
                {
                    { "Authorization", "Bearer " + bearerAuthToken },
                },
            };

            UnderlyingClient = new WebDavClient(ConfigureHttpClient(UnderlyingClientParams));
        }

        /// <summary>
        /// The handler authenticates with the user name and password, and ConfigureHttpClient turns
        /// default credentials off.
        /// </summary>
        public void Init(string baseUrl, string username, string password)
        {
            UnderlyingURI = baseUrl;

            UnderlyingClientParams = new WebDavClientParams
            {
                BaseAddress = new Uri(UnderlyingURI),
                Credentials = new NetworkCredential(username, password)
            };

            UnderlyingClient = new WebDavClient(ConfigureHttpClient(UnderlyingClientParams));

        }
        /// <summary>
        /// Uploads a file read through FileSaveInterface. If the destination name is taken, the
        /// upload moves into the first free subfolder named after AppSettings.UserName plus a
        /// counter, and each tried folder is created. For docs/a.txt and user name U, it tries
        /// docs/U(1)/a.txt, then docs/U(2)/a.txt.
        /// </summary>
        public async Task<WebDavResult> PutFile(string destFileName, string sourceFileName)
        {
            var exists = await FileExists(destFileName);
            if (exists)
            {
                var folderCounter = 1;
                var remoteFolder = Path.GetDirectoryName(destFileName);
                var fileName = Path.GetFileName(destFileName);
                do
                {
                    var folder = string.Format("{0}({1})", AppSettings.UserName, folderCounter++);
                    var folderToPlaceFileIn = remoteFolder + "/" + folder;
                    await CreateFolder(folderToPlaceFileIn);
                    destFileName = folderToPlaceFileIn + "/" + fileName;
                    exists = await FileExists(destFileName);
                } while (exists);
            }

            try
            {
                var watch = System.Diagnostics.Stopwatch.StartNew();
                var retryCounter = AEROSLINK_RETRIES;
                WebDavResponse response;

                while (true)
                {
                    // Attempts are numbered from 0, so five attempts log as #0 to #4.
                    Logger.Information($"[Attempt #{AEROSLINK_RETRIES - retryCounter}] PutFile: src={sourceFileName}, dest={destFileName}");

                    // The source is read again on every attempt, so each PUT gets a fresh stream
                    // from the start.
                    using (var fileData = new MemoryStream(FileSaveInterface.Read(sourceFileName)))
                    {
                        response = await UnderlyingClient.PutFile(destFileName, fileData);
                    }

                    Logger.Information($"[Attempt #{AEROSLINK_RETRIES - retryCounter}] result={response}");

                    if (response.IsSuccessful)
                        break;

                    retryCounter--;

                    if (retryCounter <= 0)
                    {
                        break;
                    }
                }
                watch.Stop();



                // After the last failed attempt the outcome is returned as an unsuccessful
                // WebDavResult. Only exceptions reach the catch below.
                if (response.IsSuccessful)
                {
                    Logger.Information($"Putting file (PUT) took: {watch.ElapsedMilliseconds} [file={destFileName}]");
                }
                else
                {
                    Logger.Information($"Failed to upload file {sourceFileName} to {UnderlyingURI}{destFileName}, Code: {response.StatusCode}, Description: {response.Description}");
                }

                return new WebDavResult
                {
                    IsSuccessful = response.IsSuccessful,
                    StatusCode = response.StatusCode,
                    Description = response.Description
                };
            }
            catch (Exception e)
            {
                throw new System.Exception($"Exception trying to upload file {sourceFileName} to {UnderlyingURI}{destFileName}.  Error={e}");

            }
        }

        /// <summary>
        /// Copies the settings from Params onto the provider's handler. The handler is passed with
        /// disposeHandler true, so disposing the HttpClient disposes it too.
        /// </summary>
        private HttpClient ConfigureHttpClient(WebDavClientParams Params)
        {
            var webRequestHandler = HttpClientHandlerProvider.Create();

            webRequestHandler.AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip;
            webRequestHandler.PreAuthenticate = Params.PreAuthenticate;
            webRequestHandler.UseDefaultCredentials = Params.UseDefaultCredentials;
            webRequestHandler.UseProxy = Params.UseProxy;

            // Explicit credentials override the UseDefaultCredentials value copied above.
            if (Params.Credentials != null)
            {
                webRequestHandler.Credentials = Params.Credentials;
                webRequestHandler.UseDefaultCredentials = false;
            }

            if (Params.Proxy != null)
            {
                webRequestHandler.Proxy = Params.Proxy;
            }

            var httpClient = new HttpClient(webRequestHandler, true);

            if (Params.BaseAddress != null)
            {
                httpClient.BaseAddress = Params.BaseAddress;
            }

            if (Params.Timeout.HasValue)
            {
                httpClient.Timeout = Params.Timeout.Value;
            }

            foreach (var header in Params.DefaultRequestHeaders)
            {
                httpClient.DefaultRequestHeaders.Add(header.Key, header.Value);
            }


            return httpClient;
        }
    }

    /// <summary>
    /// Contract implemented by LANLADORWebDavClient. Init must be called before any remote method.
    /// </summary>
    public interface IAFLWebDavClient
    {
        void ClearCache();

        Task<bool> CreateFolder(string remoteFolderName);

        Task<bool> DeleteFile(string remoteFilePath);

        Task<WebDavStreamResponse> GetFile(string remoteFilePath);

        Task<IEnumerable<WebDavResource>> GetResources(string remoteFilePath, List<WebDavResource> webDavResources = null);

        void Init(string baseUrl, string bearerAuthToken);

        void Init(string baseUrl, string userName, string password);

        Task<WebDavResult> PutFile(string destFileName, string sourceFileName);
    }
}
