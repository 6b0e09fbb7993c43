using System;
using System.Net;

namespace Oblatix.CyveTor.Shared.Http
{
    /// <summary>
    /// A server answered with a status its caller does not accept.
    /// </summary>
    [Serializable]
    public class HttpStatusCodeException : Exception
    {
        public HttpStatusCodeException(HttpStatusCode statusCode)
            : base("Server responded with " + (int) statusCode + " " + statusCode + ".")
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; }
    }
}
