/*
 * Scheme names; TestServerConnection compares the server's answer with Bearer, ignoring case.
 */
namespace CyveTor.Client.ServerCommunication.V3 {
    public static class HttpAuthenticationMethods {
        public static readonly string Ntlm = "ntlm";
        public static readonly string Bearer = "bearer";
    }
}
