/*
 * Rewrites a server timeline's "port:key" source address onto its migrated port. It returns false
 * when the address cannot be mapped or its key already exists among the migrated view timelines.
 */
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using System.Linq;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ServerTimeline
{
    public static class ServerTimelineHelper
    {
        public static bool MigrateTargetValues(SourceTimeline sourceTimeline, out string timelineKey,
            out string sourceAddress, MigrationInfo migrationInfo)
        {
            timelineKey = null;
            sourceAddress = sourceTimeline.SourceAddress;

            // The address must split into exactly two parts. A key that itself contains ':' is
            // rejected.
            var sourceAddressArray = sourceAddress.Split(':');

            if (sourceAddressArray.Length != 2)
            {
                return false;
            }

            if (!int.TryParse(sourceAddressArray[0], out var port))
            {
                return false;
            }

            if (!migrationInfo.MigratedPorts.TryGetValue(port, out var newPort))
            {
                return false;
            }

            var serverTimelineKey = sourceAddressArray[1];
            timelineKey = serverTimelineKey;

            // A key already used by a view timeline yields false. In that case timelineKey is
            // still set, but the address keeps its old value.
            if (migrationInfo.ViewTimelines.Any(x => x.TimelineKey == serverTimelineKey))
            {
                return false;
            }

            // For example, "8080:abc" with MigratedPorts mapping 8080 to 9090 becomes "9090:abc".
            sourceAddress = $"{newPort}:{timelineKey}";

            return true;
        }
    }
}
