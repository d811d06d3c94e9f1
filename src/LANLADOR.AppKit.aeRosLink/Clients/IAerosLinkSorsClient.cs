/*
 * Defines fetching the organization list for an auth token, with a forceRefresh flag passed
 * through to implementations.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using LANLADOR.AppKit.aeRosLink.Models;

namespace LANLADOR.AppKit.aeRosLink.Clients
{
    public interface IAerosLinkSorsClient
    {
        Task<List<AerosLinkOrganization>> GetOrganizations(string authToken, bool forceRefresh = false, CancellationToken cancellationToken = default);
    }
}
