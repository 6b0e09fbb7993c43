using System;
using System.IO;
using System.Xml.Linq;
using Oblatix.CyveTor.Shared;

namespace Oblatix.CyveTor.Client.AppSettings
{
    /// <summary>
    /// The installation's settings, from CyveTorSettings.xml in the application folder. Every
    /// element is optional:
    /// &lt;CyveTorSettings&gt;
    ///   &lt;StartupArguments Value="short name" /&gt;
    ///   &lt;Log Level="0..3" /&gt; (LogEntryType: Error, Warning, Info, Debug)
    ///   &lt;LocalSettingsFolder Path="folder, environment variables allowed" /&gt;
    ///   &lt;DataFolder Path="folder, environment variables allowed" /&gt;
    ///   &lt;Server Id="" Url="" Username="" Password="protected with IPasswordEncryptor" /&gt;
    /// &lt;/CyveTorSettings&gt;
    /// </summary>
    public class CyveTorSettings
    {
        public const string FileName = "CyveTorSettings.xml";

        public StartupArgumentsSettings StartupArguments { get; set; }

        public LogSettings Log { get; set; }

        public string LocalSettingsFolder { get; set; }

        public string DataFolder { get; set; }

        public ServerSettings Server { get; set; }

        public static CyveTorSettings Load()
        {
            // The file sits in the application folder.
            return Load(Path.Combine(Paths.ApplicationDir, FileName));
        }

        public static CyveTorSettings Load(string filePath)
        {
            // XDocument.Load throws when the file is missing or is not well-formed XML.
            var root = XDocument.Load(filePath).Root;
            // Only the root's local name is checked, so an XML namespace on it is accepted.
            if (root == null || root.Name.LocalName != "CyveTorSettings")
                throw new InvalidDataException(filePath + " holds no CyveTorSettings element.");

            var startupArguments = root.Element("StartupArguments");
            var log = root.Element("Log");
            var server = root.Element("Server");
            return new CyveTorSettings
            {
                StartupArguments = startupArguments == null ? null : new StartupArgumentsSettings { Value = (string)startupArguments.Attribute("Value") },
                Log = log == null ? null : new LogSettings { Level = (int?)log.Attribute("Level") },
                LocalSettingsFolder = ExpandPath((string)root.Element("LocalSettingsFolder")?.Attribute("Path")),
                DataFolder = ExpandPath((string)root.Element("DataFolder")?.Attribute("Path")),
                Server = server == null ? null : new ServerSettings
                {
                    Id = (string)server.Attribute("Id"),
                    Url = (string)server.Attribute("Url"),
                    Username = (string)server.Attribute("Username"),
                    Password = (string)server.Attribute("Password")
                }
            };
        }

        private static string ExpandPath(string path)
        {
            return string.IsNullOrWhiteSpace(path) ? null : Environment.ExpandEnvironmentVariables(path);
        }

        public class StartupArgumentsSettings
        {
            public string Value { get; set; }
        }

        public class LogSettings
        {
            public int? Level { get; set; }
        }

        public class ServerSettings
        {
            public string Id { get; set; }
            public string Url { get; set; }
            public string Username { get; set; }

            /// <summary>
            /// The password as IPasswordEncryptor protected it.
            /// </summary>
            public string Password { get; set; }
        }
    }
}
