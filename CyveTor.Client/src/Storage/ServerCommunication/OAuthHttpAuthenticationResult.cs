namespace CyveTor.Client.Storage.ServerCommunication {
    /// <summary>
    /// A bearer login's outcome with the access token it gave (null unless it succeeded).
    /// </summary>
    public class OAuthHttpAuthenticationResult : HttpAuthenticationResult {
        public OAuthHttpAuthenticationResult(HttpAuthenticationStatus status, string authenticationMethod, string accessToken)
            : base(status, authenticationMethod) {
            AccessToken = accessToken;
        }

        public string AccessToken { get; }
    }
}
