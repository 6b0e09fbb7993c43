namespace CyveTor.Client.Storage.ServerCommunication {
    /// <summary>
    /// The outcome of a login and the scheme (see HttpAuthenticationMethods) it was tried with.
    /// </summary>
    public class HttpAuthenticationResult {
        public HttpAuthenticationResult(HttpAuthenticationStatus status, string authenticationMethod) {
            Status = status;
            AuthenticationMethod = authenticationMethod;
        }

        public HttpAuthenticationStatus Status { get; }
        public string AuthenticationMethod { get; }
    }
}
