using System.IO;
using System.Xml.Serialization;

namespace Oblatix.CyveTor.Client.AppSettings
{
    /// <summary>
    /// Keeps one settings object as XML in a file.
    /// </summary>
    public class SettingsFileRepository
    {
        public SettingsFileRepository(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; }

        /// <summary>
        /// The stored settings, or new ones when the file does not exist yet.
        /// </summary>
        public T Load<T>() where T : new()
        {
            if (!File.Exists(FilePath))
                return new T();
            using (var stream = File.OpenRead(FilePath))
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }

        /// <summary>
        /// Writes a new file and then puts it in place of the old one, so a failed write leaves the
        /// stored settings as they were.
        /// </summary>
        public void Save<T>(T settings)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
            var tempPath = FilePath + ".tmp";
            using (var stream = File.Create(tempPath))
                new XmlSerializer(typeof(T)).Serialize(stream, settings);
            if (File.Exists(FilePath))
                File.Delete(FilePath);
            File.Move(tempPath, FilePath);
        }
    }
}
