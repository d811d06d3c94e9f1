/*
 * Hands out a new HttpClientHandler with default settings on each Create call.
 */
using System.Net.Http;
using LANLADOR.AppKit.aeRosLink.Clients;

namespace LANLADOR.ConduitApp.Droid.Services
{
    public class HttpClientHandlerProvider : IHttpClientHandlerProvider
    {
        public HttpClientHandler Create()
        {
            return new HttpClientHandler();
        }
    }
}
