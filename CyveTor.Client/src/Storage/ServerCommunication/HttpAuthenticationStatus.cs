namespace CyveTor.Client.Storage.ServerCommunication {
    public enum HttpAuthenticationStatus {
        /// <summary>
        /// Success is the first member, so a default value of this enum means success.
        /// </summary>
        Success,
        InvalidCredentials,
        Failed,
        UnsupportedAuthenticationMethod
    }
}
