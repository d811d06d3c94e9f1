using System.Threading;
using System.Threading.Tasks;
using LANLADOR.AppKit.aeRosLink.Messages;
using LANLADOR.AppKit.aeRosLink.Models;
using LANLADOR.AppKit.Core.Models;

namespace LANLADOR.AppKit.aeRosLink.Clients
{
    /// <summary>
    /// Sign-in returns null on failure. The other members report failure by return value, but can
    /// still throw.
    /// </summary>
    public interface IAerosLinkAuthClient
    {
        /// <summary>
        /// Gets the auth token for the supplied user.
        /// </summary>
        /// <param name="username">Username (Email address). Required.</param>
        /// <param name="password">Password associated with the account (must be > 1 char). Required.</param>
        /// <remarks>
        /// This function does not throw exceptions. If there is an error, the function will return null.
        /// </remarks>
        Task<string> Authenticate(string username, string password, CancellationToken cancellationToken = default);

        Task<AerosLinkSignUpResponse> SignUpAerosDrive(NewUserAccountInfo newUserAccountInfo, CancellationToken cancellationToken = default);

        Task<bool> SendPasswordReset(string email, CancellationToken cancellationToken = default);

        /// <summary>
        /// The token is sent as the caller's authorization for deleting that same account.
        /// </summary>
        Task<bool> SendDeleteAccount(string Token, CancellationToken cancellationToken = default);

        /// <summary>
        /// False both when the version is rejected and when it cannot be checked.
        /// </summary>
        Task<bool> CheckVersionValidity(string appName, string version, CancellationToken cancellationToken = default);

    }
}
