using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using Oblatix.CyveTor.Shared.Http;

namespace CyveTor.Client.Storage.ServerCommunication {
    /// <summary>
    /// The status, headers and body of an answer. The server names its version and its own environment
    /// in headers of every answer.
    /// </summary>
    public class ServerHttpResponse {
        public const string ServerVersionHeader = "CyveTor-Server-Version";
        public const string ServerEnvironmentIdHeader = "CyveTor-Server-Environment-Id";

        public ServerHttpResponse(HttpStatusCode statusCode, HttpHeaders headers, string content) {
            StatusCode = statusCode;
            Headers = headers;
            Content = content;
        }

        public HttpStatusCode StatusCode { get; }
        public HttpHeaders Headers { get; }
        public string Content { get; }

        /// <summary>
        /// Only 2xx counts, so 304 Not Modified is not a success here.
        /// </summary>
        public bool IsSuccessStatusCode => (int) StatusCode >= 200 && (int) StatusCode <= 299;

        /// <summary>
        /// Null when the header is missing or not a version. "2.5" parses, but "2.5-beta" gives
        /// null.
        /// </summary>
        public Version ServerVersion {
            get {
                Version version;
                return Version.TryParse(GetHeader(ServerVersionHeader), out version) ? version : null;
            }
        }

        public string ServerEnvironmentId => GetHeader(ServerEnvironmentIdHeader);

        public void EnsureSuccessStatusCode() {
            if (!IsSuccessStatusCode) throw new HttpStatusCodeException(StatusCode);
        }

        /// <summary>
        /// Takes the first value when a header repeats. Null headers or a missing name give null.
        /// </summary>
        private string GetHeader(string name) {
            IEnumerable<string> values;
            return Headers != null && Headers.TryGetValues(name, out values) ? values.FirstOrDefault() : null;
        }
    }
}
