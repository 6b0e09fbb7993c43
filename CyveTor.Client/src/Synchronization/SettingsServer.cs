using System.Net;
using CyveTor.Client.ServerCommunication;

namespace CyveTor.Client.Synchronization {
    /// <summary>
    /// A server the client logs in to and synchronizes with. A saved access token means a bearer login;
    /// otherwise the user name and password (none: the logged-on Windows user) log in with NTLM.
    /// </summary>
    public class SettingsServer {
        public SettingsServer(string id, string url, string username, string password, string accessToken) {
            Id = id;
            Url = url;
            Username = username;
            Password = password;
            AccessToken = accessToken;
        }

        public string Id { get; set; }
        public string Url { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string AccessToken { get; set; }
        public SettingsServerType ServerType { get; set; }
        public SettingsServerTimeline[] Timelines { get; set; } = new SettingsServerTimeline[0];
        public bool PublishScreenshots { get; set; }
        public bool IsSyncPaused { get; set; }

        public IServerHttpCredentials Credentials =>
            AccessToken != null ? new OAuthCredentials(AccessToken)
            : Username == null ? NtlmCredentials.Default
            : (IServerHttpCredentials) new NtlmCredentials(new NetworkCredential(Username, Password));
    }
}
