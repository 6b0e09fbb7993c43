using System;

namespace CyveTor.Client.Storage.ServerCommunication {
    /// <summary>
    /// A login the server did not accept.
    /// </summary>
    [Serializable]
    public class CyveTorAuthenticationException : Exception {
        public CyveTorAuthenticationException(HttpAuthenticationStatus status)
            : this(status, "Authentication failed: " + status + ".") {
        }

        /// <summary>
        /// Private: callers pass a status or a full result, and the message is built from that.
        /// </summary>
        private CyveTorAuthenticationException(HttpAuthenticationStatus status, string message) : base(message) {
            Status = status;
        }

        public HttpAuthenticationStatus Status { get; }

        /// <summary>
        /// The message names the status and scheme, e.g. "Authentication failed: InvalidCredentials
        /// (no scheme)." when the result has no method.
        /// </summary>
        public static CyveTorAuthenticationException Create(HttpAuthenticationResult result) =>
            new CyveTorAuthenticationException(result.Status,
                "Authentication failed: " + result.Status + " (" + (result.AuthenticationMethod ?? "no scheme") + ").");
    }
}
