/*
 * Checks a server URL with a username and secret and returns a SettingsServer built from whichever
 * login succeeded. First it asks the server, with no credentials, which authentication it uses. A
 * bearer answer leads to OAuth: either a fresh login with username and password, or a test of the
 * stored token when the stored entry has the same username and a token equal to the given
 * password. Any other answer tries NTLM. On each path Success becomes settings, and every other
 * status throws a CyveTorAuthenticationException.
 */
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using CyveTor.Client.ServerCommunication.V3;
using CyveTor.Client.Synchronization;
using CyveTor.Client.Storage.ServerCommunication;

namespace CyveTor.Client.ServerCommunication {
    public class TestServerConnection {
        public TestServerConnection(GlobalAppSettings globalAppSettings, ServerHttpClientFactory serverHttpClientFactory) {
            _globalAppSettings = globalAppSettings;
            _serverHttpClientFactory = serverHttpClientFactory;
        }

        /// <summary>
        /// The client's using block encloses every awaited path, so it is disposed only after the
        /// chosen authentication call has finished or thrown.
        /// </summary>
        public async Task<SettingsServer> GetServerCredentialsAsync(string url, string username, string password,
                                                                    CancellationToken cancellationToken) {
            // No credentials are needed because this first request only learns the authentication
            // type; the later calls take the credentials as arguments.
            using (var httpClient = _serverHttpClientFactory.CreateHttpClient(url, NoCredentials.Value, null)) {
                var authenticationType = await httpClient.GetAuthenticationTypeAsync(cancellationToken);
                if (authenticationType.EqualsIgnoringCase(HttpAuthenticationMethods.Bearer)) {
                    // A missing server entry, or one holding non-OAuth credentials, gives null
                    // here and forces a fresh login.
                    var existingOAuthCredentials =
                        _globalAppSettings.GetSnapshot().GetServer()?.Credentials as OAuthCredentials;
                    var existingUsername = _globalAppSettings.GetSnapshot().GetServer()?.Username;

                    // In the token branch the password argument carries the token. Example: with
                    // stored username u1 and token t1, a call with (u1, t1) tests t1, while (u1,
                    // x) or (u2, t1) logs in anew.
                    if (existingOAuthCredentials == null || existingUsername != username || existingOAuthCredentials.AccessToken != password) {
                        return await TestOauthCredentialsAsync(httpClient, url, username, password, cancellationToken);
                    } else {
                        return await TestOauthCredentialsWithExistingTokenAsync(httpClient, url, username, password, cancellationToken);
                    }
                } else {
                    // Any answer other than bearer, compared ignoring case, lands here.
                    return await TestNtlmCredentialsAsync(httpClient, url, username, password, cancellationToken);
                }
            }
        }

        private async Task<SettingsServer> TestNtlmCredentialsAsync(ServerHttpClient httpClient, string url, string username, string password,
                                                                    CancellationToken cancellationToken) {
            // A null username selects the default NTLM credentials and ignores the password;
            // otherwise a NetworkCredential is built from both.
            var credentials = username == null ? NtlmCredentials.Default.Credentials : new NetworkCredential(username, password);
            var result = await httpClient.AuthenticateNtlmAsync(credentials, cancellationToken).ConfigureAwait(false);

            switch (result.Status) {
                case HttpAuthenticationStatus.Success:
                    return CreateSettingsServer(url, username, password, null);
                // InvalidCredentials and Failed build the exception from the whole result; any
                // other status throws with the status alone.
                case HttpAuthenticationStatus.InvalidCredentials:
                case HttpAuthenticationStatus.Failed:
                    throw CyveTorAuthenticationException.Create(result);
                default:
                    throw new CyveTorAuthenticationException(result.Status);
            }
        }

        private async Task<SettingsServer> TestOauthCredentialsAsync(ServerHttpClient httpClient, string url, string username, string password,
                                                                     CancellationToken cancellationToken) {
            // The password is traded for a token; on success only the token goes into the
            // settings, and the password is passed as null.
            var result = await httpClient.AuthenticateOAuthAsync(username, password, cancellationToken).ConfigureAwait(false);

            switch (result.Status) {
                case HttpAuthenticationStatus.Success:
                    return CreateSettingsServer(url, username, null, result.AccessToken);
                case HttpAuthenticationStatus.InvalidCredentials:
                case HttpAuthenticationStatus.Failed:
                    throw CyveTorAuthenticationException.Create(result);
                default:
                    throw new CyveTorAuthenticationException(result.Status);
            }
        }

        private async Task<SettingsServer> TestOauthCredentialsWithExistingTokenAsync(ServerHttpClient httpClient, string url, string username,
                                                                                      string existingAuthenticationToken,
                                                                                      CancellationToken cancellationToken) {
            // Only the stored token is sent, and the username is just copied into the result. The
            // token from the result, not the one sent, is stored on success.
            var result = await httpClient.TestOAuthAsync(existingAuthenticationToken, cancellationToken).ConfigureAwait(false);

            switch (result.Status) {
                case HttpAuthenticationStatus.Success:
                    return CreateSettingsServer(url, username, null, result.AccessToken);
                case HttpAuthenticationStatus.InvalidCredentials:
                case HttpAuthenticationStatus.Failed:
                    throw CyveTorAuthenticationException.Create(result);
                default:
                    throw new CyveTorAuthenticationException(result.Status);
            }
        }

        /// <summary>
        /// Every caller fills exactly one of password (NTLM) or access token (OAuth) and passes
        /// null for the other.
        /// </summary>
        private SettingsServer CreateSettingsServer(string url, string username, string password, string accessToken) => new SettingsServer("", url, username, password, accessToken);

        private readonly GlobalAppSettings _globalAppSettings;
        private readonly ServerHttpClientFactory _serverHttpClientFactory;
    }
}
