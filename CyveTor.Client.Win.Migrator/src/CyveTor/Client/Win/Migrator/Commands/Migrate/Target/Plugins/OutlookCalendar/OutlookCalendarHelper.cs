/*
 * Maps a serialized calendar blob to target properties, renaming fields along the way.
 */
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.OutlookCalendar;
using System.Collections.Generic;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins.OutlookCalendar
{
    public static class OutlookCalendarHelper
    {
        public static bool MigrateTargetValues(string textData, out Dictionary<string, object> properties)
        {
            var outlookCalendarTextData =
                OutlookCalendarTextDataSerializer.Deserialize(textData);

            {
                var localProperties = new Dictionary<string, object>();

                // AccountName is stored as MailAddress, and StoragePath is stored as Path.
                localProperties["MailAddress"] = outlookCalendarTextData.AccountName;
                localProperties["Path"] = outlookCalendarTextData.StoragePath;

                properties = localProperties;
            }

            return true;
        }
    }
}
