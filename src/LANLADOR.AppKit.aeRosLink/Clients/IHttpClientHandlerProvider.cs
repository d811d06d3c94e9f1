/*
 * Supplies the HttpClientHandler that LANLADORWebDavClient configures and wraps.
 */
namespace LANLADOR.AppKit.aeRosLink.Clients
{
    using System.Net.Http;

    public interface IHttpClientHandlerProvider
    {
        HttpClientHandler Create();
    }
}
