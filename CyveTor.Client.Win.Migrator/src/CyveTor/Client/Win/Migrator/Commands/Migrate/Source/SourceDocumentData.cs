using System.IO;
using System.IO.Compression;
using System.Text;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// The old database's compressed documents: DataCompressed holds the JSON text as UTF-8, deflated,
    /// and DataSize its length before compression.
    /// </summary>
    public static class SourceDocumentData
    {
        public static string Decompress(byte[] dataCompressed, long dataSize)
        {
            if (dataCompressed == null)
                return null;
            var data = new byte[dataSize];
            using (var stream = new DeflateStream(new MemoryStream(dataCompressed), CompressionMode.Decompress))
            {
                var read = 0;
                for (int count; read < data.Length && (count = stream.Read(data, read, data.Length - read)) > 0;)
                    read += count;
                return Encoding.UTF8.GetString(data, 0, read);
            }
        }
    }
}
