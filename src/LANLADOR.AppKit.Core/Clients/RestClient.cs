/*
 * Sends HTTP requests through one shared HttpClient and turns each reply into T. Every public
 * method picks a verb and hands off to SendAsync, which builds the request, sets a per-call
 * timeout, attaches the token and reads the body before checking the status, so a failure can
 * carry that body. GET and DELETE can send the token as a Bearer header, while POST always sends
 * it bare.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LANLADOR.AppKit.Core.Exceptions;
using Newtonsoft.Json;

namespace LANLADOR.AppKit.Core.Clients
{
    /// <summary>
    /// IRestClient over HttpClient. Bodies go as JSON; a reply is read as JSON into T, except that a
    /// string T gets the body as it came. A failure status throws LANLADORApiRequestFailedException;
    /// a call that gets no answer throws what HttpClient throws.
    /// </summary>
    public class RestClient : IRestClient
    {
        /// <summary>
        /// One client serves every call, so connections are reused. Its own timeout is off because
        /// each call sets its own through a cancellation token. Tokens go on each request rather
        /// than on DefaultRequestHeaders, so calls running at once with different tokens do not
        /// mix.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        public Task<T> GetAsync<T>(string url, string authenticationToken, CancellationToken cancellationToken = default(CancellationToken), double timeout = 100000d, bool requireAuth = false)
        {
            return SendAsync<T>(HttpMethod.Get, url, null, authenticationToken, requireAuth, cancellationToken, timeout);
        }

        public Task<T> DeleteWithBodyAsync<T>(string url, object contentObject, string authenticationToken, CancellationToken cancellationToken = default(CancellationToken), double timeout = 100000d, bool requireAuth = false)
        {
            return SendAsync<T>(HttpMethod.Delete, url, contentObject, authenticationToken, requireAuth, cancellationToken, timeout);
        }

        public Task<T> DeleteAsync<T>(string url, string authenticationToken, CancellationToken cancellationToken = default(CancellationToken), double timeout = 100000d, bool requireAuth = false)
        {
            return SendAsync<T>(HttpMethod.Delete, url, null, authenticationToken, requireAuth, cancellationToken, timeout);
        }

        /// <summary>
        /// The dictionary is serialized as a JSON object like any other body, not form-encoded: a=1
        /// goes as {"a":"1"}.
        /// </summary>
        public Task<T> PostAsync<T>(string url, Dictionary<string, string> parameters, string authenticationToken = null, CancellationToken cancellationToken = default(CancellationToken), double timeout = 100000d)
        {
            return SendAsync<T>(HttpMethod.Post, url, parameters, authenticationToken, false, cancellationToken, timeout);
        }

        public Task<T> PostAsync<T>(string url, object body, string authenticationToken = null, CancellationToken cancellationToken = default(CancellationToken), double timeout = 100000d)
        {
            return SendAsync<T>(HttpMethod.Post, url, body, authenticationToken, false, cancellationToken, timeout);
        }

        /// <summary>
        /// The token goes as "Authorization: Bearer token" when requireAuth is set, else as the bare
        /// header value when there is one.
        /// </summary>
        private static async Task<T> SendAsync<T>(HttpMethod method, string url, object body, string authenticationToken, bool requireAuth, CancellationToken cancellationToken, double timeout)
        {
            // The linked source fires when the caller cancels or when the timeout passes,
            // whichever comes first.
            using (var timeoutSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            using (var request = new HttpRequestMessage(method, url))
            {
                // The timeout is in milliseconds, so the default 100000 gives 100 seconds.
                timeoutSource.CancelAfter(TimeSpan.FromMilliseconds(timeout));
                if (body != null)
                {
                    request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                }
                if (requireAuth)
                {
                    // With requireAuth set and a null token, the header still goes out, holding
                    // the Bearer scheme alone.
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authenticationToken);
                }
                else if (!string.IsNullOrEmpty(authenticationToken))
                {
                    // Skipping validation lets a token in any form, such as one already carrying
                    // its scheme, pass exactly as written.
                    request.Headers.TryAddWithoutValidation("Authorization", authenticationToken);
                }

                var response = await Client.SendAsync(request, timeoutSource.Token).ConfigureAwait(false);
                // The body is read before the status check, and a reply with no content reads as
                // an empty string.
                var content = response.Content == null ? string.Empty : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                try
                {
                    response.EnsureSuccessStatusCode();
                }
                catch (HttpRequestException e)
                {
                    throw new LANLADORApiRequestFailedException(new HttpRequestException($"{method} {url} failed.", e), content, response);
                }

                // A string T gets the raw body unparsed, quotes and all; any other T is parsed by
                // Json.NET.
                if (typeof(T) == typeof(string))
                {
                    return (T)(object)content;
                }
                return JsonConvert.DeserializeObject<T>(content);
            }
        }
    }
}
