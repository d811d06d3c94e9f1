/*
 * Contract for an asynchronous REST client whose GET, DELETE and POST methods return the response
 * as T. Each method takes an authentication token, a cancellation token and a timeout.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace LANLADOR.AppKit.Core
{
    public interface IRestClient
    {
        /// <summary>
        /// Only the GET and DELETE methods take requireAuth. The POST methods instead make the
        /// token optional, with null as the default.
        /// </summary>
        Task<T> GetAsync<T>(string url, string authenticationToken, CancellationToken cancellationToken = default(CancellationToken), double timeout = 100000d, bool requireAuth = false);
        Task<T> DeleteWithBodyAsync<T>(string url, object contentObject, string authenticationToken, CancellationToken cancellationToken = default(CancellationToken), double timeout = 100000d, bool requireAuth = false);
        Task<T> DeleteAsync<T>(string url, string authenticationToken, CancellationToken cancellationToken = default(CancellationToken), double timeout = 100000d, bool requireAuth = false);
        /// <summary>
        /// This overload takes string pairs, while the next takes any body object. A call with a
        /// Dictionary&lt;string, string&gt; argument binds here because that type is more specific
        /// than object.
        /// </summary>
        Task<T> PostAsync<T>(string url, Dictionary<string, string> parameters, string authenticationToken = null, CancellationToken cancellationToken = default(CancellationToken), double timeout = 100000d);
        Task<T> PostAsync<T>(string url, object body, string authenticationToken = null, CancellationToken cancellationToken = default(CancellationToken), double timeout = 100000d);
    }
}
