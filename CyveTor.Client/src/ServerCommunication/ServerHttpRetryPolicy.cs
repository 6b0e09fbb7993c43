using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace CyveTor.Client.ServerCommunication {
    /// <summary>
    /// A GET that fails to reach the server is tried twice more, a second apart; other methods are sent
    /// once, so a change is never posted twice.
    /// </summary>
    public class ServerHttpRetryPolicy : IServerHttpRetryPolicy {
        public async Task<HttpResponseMessage> SendAsync(HttpMethod method, Func<Task<HttpResponseMessage>> send, CancellationToken cancellationToken) {
            for (var attempt = 1; ; attempt++) {
                try {
                    return await send().ConfigureAwait(false);
                } catch (HttpRequestException) when (method == HttpMethod.Get && attempt < 3 && !cancellationToken.IsCancellationRequested) {
                    await Task.Delay(TimeSpan.FromSeconds(1), cancellationToken).ConfigureAwait(false);
                }
            }
        }
    }
}
