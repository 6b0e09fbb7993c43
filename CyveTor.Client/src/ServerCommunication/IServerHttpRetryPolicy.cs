using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace CyveTor.Client.ServerCommunication {
    /// <summary>
    /// Sends a request, again if the policy decides so; send builds a fresh request message each time.
    /// </summary>
    public interface IServerHttpRetryPolicy {
        Task<HttpResponseMessage> SendAsync(HttpMethod method, Func<Task<HttpResponseMessage>> send, CancellationToken cancellationToken);
    }
}
