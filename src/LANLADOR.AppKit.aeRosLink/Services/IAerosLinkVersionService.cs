/*
 * Contract for checking whether the app version is valid.
 */
using System.Threading;
using System.Threading.Tasks;

namespace LANLADOR.AppKit.aeRosLink.Services
{
    public interface IAerosLinkVersionService
    {
        Task<bool> IsAppVersionValid(CancellationToken cancellationToken = default);
    }
}
