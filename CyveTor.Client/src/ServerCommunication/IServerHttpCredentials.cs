using System.Net;
using System.Net.Http;

namespace CyveTor.Client.ServerCommunication {
    /// <summary>
    /// How a request proves who sends it: Windows credentials the HTTP handler answers challenges with,
    /// and/or headers set on the request itself.
    /// </summary>
    public interface IServerHttpCredentials {
        ICredentials HandlerCredentials { get; }

        void Apply(HttpRequestMessage request);
    }
}
