using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline.Dto;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline
{
    /// <summary>
    /// Reads the text data of an automatic tag timeline.
    /// </summary>
    public static class AutoTagTimelineTextDataSerializer
    {
        public static AutoTagTimelineTextData Deserialize(string textData) => TextDataReader.Read<AutoTagTimelineTextData>(textData);
    }
}
