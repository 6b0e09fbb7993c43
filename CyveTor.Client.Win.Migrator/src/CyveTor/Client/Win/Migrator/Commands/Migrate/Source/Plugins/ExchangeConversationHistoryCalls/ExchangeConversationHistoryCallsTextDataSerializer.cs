using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.ExchangeConversationHistoryCalls.Dto;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.ExchangeConversationHistoryCalls
{
    /// <summary>
    /// Reads the text data of an Exchange conversation history calls timeline.
    /// </summary>
    public static class ExchangeConversationHistoryCallsTextDataSerializer
    {
        public static ExchangeConversationHistoryCallsTextData Deserialize(string textData) => TextDataReader.Read<ExchangeConversationHistoryCallsTextData>(textData);
    }
}
