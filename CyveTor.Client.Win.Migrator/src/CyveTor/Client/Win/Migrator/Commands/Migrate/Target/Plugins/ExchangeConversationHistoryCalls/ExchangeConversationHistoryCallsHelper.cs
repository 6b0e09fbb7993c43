/*
 * Maps a serialized conversation-history calls blob to target properties: a TimeZone id taken from
 * the blob's TimeZoneInfo and a Text entry. The method reports success whenever deserialization
 * returns.
 */
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.ExchangeConversationHistoryCalls;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.ExchangeConversationHistoryCalls.Dto;
using System.Collections.Generic;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ExchangeConversationHistoryCalls
{
    public static class ExchangeConversationHistoryCallsHelper
    {
        public static bool MigrateTargetValues(string textData, out Dictionary<string, object> properties)
        {
            var exchangeConversationHistoryCallsTextData =
                ExchangeConversationHistoryCallsTextDataSerializer.Deserialize(textData);

            {
                var exchangeConversationHistoryCallsTextDataTimeZoneInfo =
                    exchangeConversationHistoryCallsTextData.TimeZoneInfo;

                {
                    var localProperties = new Dictionary<string, object>();

                    localProperties["TimeZone"] =
                        exchangeConversationHistoryCallsTextDataTimeZoneInfo.TimeZoneId;
                    // A null ConversationText is stored as an empty string, so Text always holds a
                    // non-null string.
                    localProperties["Text"] = exchangeConversationHistoryCallsTextData.ConversationText ?? "";

                    properties = localProperties;
                }
            }

            return true;
        }
    }
}
