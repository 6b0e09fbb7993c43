using System;
using System.Collections.Generic;

namespace CyveTor.Client.Storage.ServerCommunication {
    /// <summary>
    /// Features by the oldest server version that offers them.
    /// </summary>
    public static class ServerFeatures {
        public const string ServerTagTimeline = "ServerTagTimeline";
        public const string CreateServerTagTimeline = "CreateServerTagTimeline";

        public static Version GetMinServerVersionForFeature(string feature) => MinServerVersions[feature];

        /// <summary>
        /// An unknown server version supports nothing.
        /// </summary>
        public static bool SupportsFeature(string feature, Version serverVersion) =>
            serverVersion != null && serverVersion >= GetMinServerVersionForFeature(feature);

        private static readonly Dictionary<string, Version> MinServerVersions = new Dictionary<string, Version> {
            {ServerTagTimeline, new Version(3, 0)},
            {CreateServerTagTimeline, new Version(3, 2)}
        };
    }
}
