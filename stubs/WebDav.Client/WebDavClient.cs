// Stand-in for the WebDav.Client package (not served here): MKCOL, DELETE, PROPFIND, GET and PUT over a caller-supplied HttpClient.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace WebDav
{
    /// <summary>
    /// Relative addresses resolve against the HttpClient's BaseAddress, as HttpClient does.
    /// A non-2xx status is returned in the response; network failures throw as HttpClient does.
    /// </summary>
    public class WebDavClient
    {
        private static readonly HttpMethod MkcolMethod = new HttpMethod("MKCOL");
        private static readonly HttpMethod PropfindMethod = new HttpMethod("PROPFIND");
        private static readonly XNamespace Dav = "DAV:";

        private const string PropfindBody =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?><D:propfind xmlns:D=\"DAV:\"><D:allprop/></D:propfind>";

        private readonly HttpClient httpClient;

        public WebDavClient(HttpClient httpClient)
        {
            this.httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        }

        public Task<WebDavResponse> Mkcol(string requestUri)
        {
            return Send(new HttpRequestMessage(MkcolMethod, requestUri));
        }

        public Task<WebDavResponse> Delete(Uri requestUri)
        {
            return Send(new HttpRequestMessage(HttpMethod.Delete, requestUri));
        }

        public Task<WebDavResponse> PutFile(string requestUri, Stream stream)
        {
            // The stream stays the caller's: the request (which would dispose it) is not disposed here.
            var request = new HttpRequestMessage(HttpMethod.Put, requestUri) { Content = new StreamContent(stream) };
            return Send(request);
        }

        public Task<PropfindResponse> Propfind(string requestUri)
        {
            return Propfind(new HttpRequestMessage(PropfindMethod, requestUri));
        }

        public Task<PropfindResponse> Propfind(Uri requestUri)
        {
            return Propfind(new HttpRequestMessage(PropfindMethod, requestUri));
        }

        public async Task<WebDavStreamResponse> GetRawFile(Uri requestUri)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, requestUri);
            var response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
            var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
            return new WebDavStreamResponse((int)response.StatusCode, response.ReasonPhrase, stream, response);
        }

        private async Task<WebDavResponse> Send(HttpRequestMessage request)
        {
            using (var response = await httpClient.SendAsync(request).ConfigureAwait(false))
            {
                return new WebDavResponse((int)response.StatusCode, response.ReasonPhrase);
            }
        }

        private async Task<PropfindResponse> Propfind(HttpRequestMessage request)
        {
            request.Headers.Add("Depth", "1");
            request.Content = new StringContent(PropfindBody, Encoding.UTF8, "application/xml");

            using (request)
            using (var response = await httpClient.SendAsync(request).ConfigureAwait(false))
            {
                var statusCode = (int)response.StatusCode;
                var resources = new List<WebDavResource>();
                if (statusCode >= 200 && statusCode <= 299)
                {
                    var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!string.IsNullOrWhiteSpace(body))
                    {
                        resources = ParseMultistatus(body);
                    }
                }

                return new PropfindResponse(statusCode, response.ReasonPhrase, resources);
            }
        }

        private static List<WebDavResource> ParseMultistatus(string xml)
        {
            // Each resource here carries only its href, display name and collection flag, while
            // the package's WebDavResource also reports properties such as content length, content
            // type and ETag, which this stub never reads.
            var resources = new List<WebDavResource>();
            foreach (var response in XDocument.Parse(xml).Descendants(Dav + "response"))
            {
                var href = ((string)response.Element(Dav + "href"))?.Trim();
                if (string.IsNullOrEmpty(href))
                {
                    continue;
                }

                // Only props reported with a 2xx status (or no status) describe the resource.
                var props = response.Elements(Dav + "propstat")
                    .Where(ps => IsOkStatus((string)ps.Element(Dav + "status")))
                    .Elements(Dav + "prop")
                    .ToList();

                var displayName = props.Elements(Dav + "displayname").Select(e => e.Value).FirstOrDefault(v => v.Length > 0);
                var isCollection = props.Elements(Dav + "resourcetype").Elements(Dav + "collection").Any();

                // When no 2xx propstat gives a non-empty displayname, this stub fills DisplayName
                // with the unescaped last path segment of the href (for "/drive/org/x.sor" that is
                // "x.sor"), while the WebDav.Client package leaves DisplayName null.
                resources.Add(new WebDavResource(href, displayName ?? LastSegment(href), isCollection));
            }

            return resources;
        }

        // A status line looks like "HTTP/1.1 200 OK".
        private static bool IsOkStatus(string statusLine)
        {
            if (string.IsNullOrWhiteSpace(statusLine))
            {
                return true;
            }

            var parts = statusLine.Trim().Split(' ');
            return parts.Length > 1 && parts[1].StartsWith("2", StringComparison.Ordinal);
        }

        private static string LastSegment(string href)
        {
            var path = Uri.TryCreate(href, UriKind.Absolute, out var absolute) && !absolute.IsFile ? absolute.AbsolutePath : href;
            path = path.TrimEnd('/');
            return Uri.UnescapeDataString(path.Substring(path.LastIndexOf('/') + 1));
        }
    }
}
