/*
 * Maps a serialized calendar timeline blob to target properties. It takes the time zone id from
 * the blob's TimeZoneInfo and the server, domain and user name from its Settings. Nothing else in
 * the blob is carried over.
 */
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.ExchangeCalendar;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.ExchangeCalendar.Dto;
using System.Collections.Generic;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ExchangeCalendar
{
    public static class ExchangeCalendarHelper
    {
        public static bool MigrateTargetValues(string textData, out Dictionary<string, object> properties)
        {
            var exchangeCalendarTextData = ExchangeCalendarTextDataSerializer.Deserialize(textData);
            {
                var exchangeCalendarTextDataTimeZoneInfo = exchangeCalendarTextData.TimeZoneInfo;

                {
                    var exchangeCalendarTextDataSettings = exchangeCalendarTextData.Settings;
                    var localProperties = new Dictionary<string, object>();

                    // The time zone is stored as its id string under TimeZone, not as the whole
                    // time zone object.
                    localProperties["TimeZone"] = exchangeCalendarTextDataTimeZoneInfo.TimeZoneId;
                    // Only these three connection settings move across, each under a key named
                    // after its source field.
                    localProperties["Server"] = exchangeCalendarTextDataSettings.Server;
                    localProperties["Domain"] = exchangeCalendarTextDataSettings.Domain;
                    localProperties["Username"] = exchangeCalendarTextDataSettings.Username;

                    properties = localProperties;
                }
            }

            return true;
        }
    }
}
