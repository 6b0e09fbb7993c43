/*
 * Picks the per-plugin conversion for one source timeline by its exact base schema name. Every out
 * value is preset from the inputs first. Each helper then overwrites only the values it takes as
 * out parameters and returns its own success flag. In the shown helpers, only the server timeline
 * path can return false.
 */
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using System.Collections.Generic;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins
{
    public static class TimelinePluginsHelper
    {
        public static bool MigrateTargetValues(
            SourceTimeline sourceTimeline,
            string timelineKey,
            MigrationInfo migrationInfo,
            out string viewTimelineKey,
            out string sourceAddress,
            out string schemaName,
            out Dictionary<string, object> properties
        )
        {
            // These defaults are what the caller gets for outputs a helper does not touch. For
            // example, the calendar path through OutlookCalendarHelper keeps the given key and the
            // original address. Properties stays null unless a helper builds a dictionary.
            viewTimelineKey = timelineKey;
            sourceAddress = sourceTimeline.SourceAddress;
            schemaName = sourceTimeline.SchemaName;
            properties = null;

            switch (sourceTimeline.BaseSchemaName)
            {
                case "CyveTor.Plugin.OutlookCalendar.CalendarTimeline":
                    {
                        return OutlookCalendar.OutlookCalendarHelper.MigrateTargetValues(sourceTimeline.TextData, out properties);
                    }

                case "CyveTor.Plugins.Moves":
                    {
                        return Moves.MovesHelper.MigrateTargetValues(sourceTimeline.TextData, out properties);
                    }

                case "CalendarTimeline.CyveTor.Plugin.GoogleCalendar":
                    {
                        return GoogleCalendar.GoogleCalendarHelper.MigrateTargetValues(sourceTimeline.TextData, out viewTimelineKey, out properties);
                    }

                case "CyveTor.Plugins.CallLogBrowser":
                    {
                        // This case replaces schemaName with the same string as the matched base
                        // schema name.
                        return SkypeCalls.SkypeCallsHelper.MigrateTargetValues(out schemaName);
                    }

                case "CyveTor.Plugin.ExchangeConversationHistoryCalls.Timeline":
                    {
                        return ExchangeConversationHistoryCalls.ExchangeConversationHistoryCallsHelper.MigrateTargetValues(sourceTimeline.TextData, out properties);
                    }

                case "CalendarTimeline.CyveTor.Plugin.NativeExchangeCalendar":
                    {
                        return ExchangeCalendar.ExchangeCalendarHelper.MigrateTargetValues(sourceTimeline.TextData, out properties);
                    }

                case "CyveTor.Plugin.AutoTagTimeline":
                    {
                        return AutoTagTimeline.AutoTagTimelineHelper.MigrateTargetValues(sourceTimeline.TextData, out properties);
                    }

                case "CyveTor.Plugin.ServerTimeline.TimelineType":
                    {
                        // On an early failure this helper sets the key to null, so viewTimelineKey
                        // comes back null along with false.
                        return ServerTimeline.ServerTimelineHelper.MigrateTargetValues(sourceTimeline, out viewTimelineKey, out sourceAddress, migrationInfo);
                    }

                // An unknown base schema is not an error. The timeline passes through with the
                // preset values and true.
                default:
                    {
                        break;
                    }
            }

            return true;
        }
    }
}
