using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.ExchangeCalendar.Dto;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.ExchangeCalendar
{
    /// <summary>
    /// Reads the text data of an Exchange calendar timeline.
    /// </summary>
    public static class ExchangeCalendarTextDataSerializer
    {
        public static ExchangeCalendarTextData Deserialize(string textData) => TextDataReader.Read<ExchangeCalendarTextData>(textData);
    }
}
