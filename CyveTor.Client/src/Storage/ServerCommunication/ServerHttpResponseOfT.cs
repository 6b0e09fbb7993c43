using System;

namespace CyveTor.Client.Storage.ServerCommunication {
    /// <summary>
    /// An answer with the resource read from its JSON body; a body that could not be read leaves the
    /// resource empty and the exception in ResourceDeserializationException.
    /// </summary>
    public class ServerHttpResponse<T> : ServerHttpResponse {
        public ServerHttpResponse(ServerHttpResponse response, T resource, Exception resourceDeserializationException)
            : base(response.StatusCode, response.Headers, response.Content) {
            Resource = resource;
            ResourceDeserializationException = resourceDeserializationException;
        }

        public T Resource { get; }
        public Exception ResourceDeserializationException { get; }

        /// <summary>
        /// The same answer carrying another resource.
        /// </summary>
        public ServerHttpResponse<TNew> WithResource<TNew>(TNew resource) => new ServerHttpResponse<TNew>(this, resource, null);
    }
}
