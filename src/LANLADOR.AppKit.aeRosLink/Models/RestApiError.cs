/*
 * Error detail for a failed REST call: HTTP status, display message and the caught exception.
 */
using System;
using System.Net;

namespace LANLADOR.AppKit.aeRosLink.Models
{
    public class RestApiError
    {
        public HttpStatusCode Code { get; set; }

        public string Message { get; set; }
        public Exception Exception { get; set; }
    }
}
