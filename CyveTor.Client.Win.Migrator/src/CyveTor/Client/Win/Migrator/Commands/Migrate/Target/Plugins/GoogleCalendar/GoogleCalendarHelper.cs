/*
 * Maps a serialized calendar blob to Server and Username properties. It also replaces the caller's
 * timeline key with the blob's server value.
 */
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.GoogleCalendar;
using System.Collections.Generic;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins.GoogleCalendar
{
    public static class GoogleCalendarHelper
    {
        public static bool MigrateTargetValues(string textData, out string viewTimelineKey,
            out Dictionary<string, object> properties)
        {
            var googleCalendarTextData = GoogleCalendarTextDataSerializer.Deserialize(textData);

            {
                // The server value becomes the view timeline key. It overrides the key that
                // TimelinePluginsHelper presets before calling in.
                viewTimelineKey = googleCalendarTextData.Server;

                {
                    var localProperties = new Dictionary<string, object>();

                    localProperties["Server"] = googleCalendarTextData.Server;
                    localProperties["Username"] = googleCalendarTextData.Username;

                    properties = localProperties;
                    return true;
                }
            }
        }
    }
}
