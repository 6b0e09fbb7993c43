using System.Net;
using System.Net.Http;

namespace CyveTor.Client.ServerCommunication {
    /// <summary>
    /// Anonymous requests.
    /// </summary>
    public class NoCredentials : IServerHttpCredentials {
        public static readonly NoCredentials Value = new NoCredentials();

        private NoCredentials() {
        }

        /// <summary>
        /// There are no handler credentials and no header, so requests go out anonymous.
        /// </summary>
        public ICredentials HandlerCredentials => null;

        public void Apply(HttpRequestMessage request) {
        }
    }
}
