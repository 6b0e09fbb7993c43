using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.Moves
{
    /// <summary>
    /// Reads the text data of a Moves timeline.
    /// </summary>
    public static class MovesTextDataSerializer
    {
        public static MovesTextData Deserialize(string textData) => TextDataReader.Read<MovesTextData>(textData);
    }

    public class MovesTextData
    {
        public DateTime? UtcStartTime { get; set; }
        public DateTime? UtcEndTime { get; set; }
    }
}
