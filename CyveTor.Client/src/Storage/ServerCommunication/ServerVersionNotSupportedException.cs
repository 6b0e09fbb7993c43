using System;

namespace CyveTor.Client.Storage.ServerCommunication {
    [Serializable]
    public class ServerVersionNotSupportedException : Exception {
        /// <summary>
        /// The message gains the needed version, e.g. "... Server version 3.1 or newer is needed."
        /// </summary>
        public ServerVersionNotSupportedException(string message, Version minServerVersion)
            : base(message + " Server version " + minServerVersion + " or newer is needed.") {
            MinServerVersion = minServerVersion;
        }

        public Version MinServerVersion { get; }
    }
}
