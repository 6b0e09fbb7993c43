using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Oblatix.CyveTor.Shared.AppSettings
{
    /// <summary>
    /// Settings kept in a JSON file as one object of key/value pairs. A missing file holds no
    /// settings; the file is read again when it has changed. Written settings replace the file.
    /// </summary>
    public class FileSettingsSource : IDynamicSettingsSource, IDynamicSettingsSourceUpdater
    {
        private readonly string filePath;
        private readonly object sync = new object();
        private DateTime readTimestamp;
        private DynamicSettings settings;

        public FileSettingsSource(string filePath)
        {
            this.filePath = filePath;
        }

        public DynamicSettings Settings
        {
            get
            {
                lock (sync)
                {
                    // A missing file counts as DateTime.MinValue, so deleting the file triggers
                    // one reread that yields empty settings.
                    var timestamp = File.Exists(filePath) ? File.GetLastWriteTimeUtc(filePath) : DateTime.MinValue;
                    // Rereads on first use or when the last write time differs from the one last
                    // read.
                    if (settings == null || timestamp != readTimestamp)
                    {
                        settings = Read();
                        readTimestamp = timestamp;
                    }
                    return settings;
                }
            }
        }

        public Task UpdateAsync(DynamicSettings settings, CancellationToken cancellationToken)
        {
            var json = new JObject();
            foreach (var pair in settings)
                json[pair.Key] = pair.Value == null ? JValue.CreateNull() : JToken.FromObject(pair.Value);

            lock (sync)
            {
                // The folder is created first so the write also works where it does not exist yet.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
                File.WriteAllText(filePath, json.ToString(Formatting.Indented));
                // Clearing the cache makes the next Settings read load the file just written.
                this.settings = null;
            }
            return Task.CompletedTask;
        }

        private DynamicSettings Read()
        {
            var result = new DynamicSettings();
            if (!File.Exists(filePath))
                return result;

            foreach (var property in JObject.Parse(File.ReadAllText(filePath)).Properties())
                result = result.With(property.Name, property.Value is JValue value ? value.Value : property.Value);
            return result;
        }
    }
}
