using System;
using System.Net.Http;

namespace LANLADOR.AppKit.Core.Exceptions
{
    /// <summary>
    /// Thrown by RestClient when the server answers with a failure status. Exception is the
    /// HttpRequestException of the call, JsonMessage the body the server sent with it.
    /// </summary>
    public class LANLADORApiRequestFailedException : Exception
    {
        public LANLADORApiRequestFailedException(Exception exception, string jsonMessage, HttpResponseMessage responseMessage)
            : base(exception.Message, exception)
        {
            Exception = exception;
            JsonMessage = jsonMessage;
            ResponseMessage = responseMessage;
        }

        public Exception Exception { get; }

        public string JsonMessage { get; }

        public HttpResponseMessage ResponseMessage { get; }
    }
}
