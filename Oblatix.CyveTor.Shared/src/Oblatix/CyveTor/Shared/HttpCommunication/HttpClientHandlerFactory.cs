using System.Net;
using System.Net.Http;

namespace Oblatix.CyveTor.Shared.HttpCommunication
{
    public static class HttpClientHandlerFactory
    {
        /// <summary>
        /// A handler that answers Windows (NTLM/Negotiate) challenges with the given credentials, or with
        /// none when they are null. Cookies are not kept, so requests carry only what the caller sets.
        /// </summary>
        public static HttpClientHandler Create(ICredentials credentials)
        {
            return new HttpClientHandler
            {
                Credentials = credentials,
                UseCookies = false,
                AllowAutoRedirect = false,
                PreAuthenticate = false
            };
        }
    }
}
