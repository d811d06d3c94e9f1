/*
 * Contract for the account session: sign-in and sign-out, signup, password reset, account
 * deletion, auth token checks and refresh, and organization choice. The current account, sign-in
 * state and selected organization are exposed as properties. SignUpAerosDrive returns a
 * ResultTuple so a failure can carry its message and exception, unlike the plain bool results of
 * the other operations.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using LANLADOR.AppKit.aeRosLink.Models;

namespace LANLADOR.AppKit.aeRosLink.Services
{
    public interface IAerosLinkAccountService
    {
        Task<bool> SignIn(string username, string password, CancellationToken cancellationToken = default);

        Task<bool> SignOut(bool SendAccountStatusMessage = true, CancellationToken cancellationToken = default);

        Task<bool> DeleteAccount(CancellationToken cancellationToken = default);
        Task<ResultTuple<bool>> SignUpAerosDrive(NewUserAccountInfo newUserAccountInfo, CancellationToken token = default);
        Task<bool> RequestPasswordReset(string email, CancellationToken token = default);

        Task<bool> IsAuthTokenValid(bool refreshIfExpired, CancellationToken token = default);

        Task<bool> RefreshAuthToken(CancellationToken token = default);

        AerosLinkAccount Account { get; }

        bool IsSignedIn { get; }

        Task<List<AerosLinkOrganization>> GetOrganizations(bool forceRefresh = false, CancellationToken cancellationToken = default);

        Task<bool> IsOrganizationValid(string orgId, CancellationToken cancellationToken = default);

        Task<bool> SelectOrganization(string orgId, CancellationToken cancellationToken = default);

        AerosLinkOrganization Organization { get; }
    }
}
