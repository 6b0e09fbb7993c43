using System.Net;
using System.Net.Http;

namespace CyveTor.Client.ServerCommunication {
    /// <summary>
    /// Windows authentication: the handler answers the server's NTLM challenge with these credentials.
    /// </summary>
    public class NtlmCredentials : IServerHttpCredentials {
        /// <summary>
        /// The logged-on Windows user.
        /// </summary>
        public static readonly NtlmCredentials Default = new NtlmCredentials(CredentialCache.DefaultCredentials);

        public NtlmCredentials(ICredentials credentials) {
            Credentials = credentials;
        }

        public ICredentials Credentials { get; }

        public ICredentials HandlerCredentials => Credentials;

        public void Apply(HttpRequestMessage request) {
        }
    }
}
