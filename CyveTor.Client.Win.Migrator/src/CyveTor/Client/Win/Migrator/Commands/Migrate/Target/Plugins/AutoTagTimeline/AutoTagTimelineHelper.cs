/*
 * Turns one serialized text blob from the source auto-tag timeline into a fresh name/value
 * dictionary for the target timeline's Properties. The blob is deserialized once, and then each
 * field is copied under a fixed key. Some fields are copied as they stand, one gets a default, and
 * the highlight settings are added only when present.
 */
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline.Dto;
using System.Collections.Generic;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins.AutoTagTimeline
{
    public static class AutoTagTimelineHelper
    {
        public static bool MigrateTargetValues(string textData, out Dictionary<string, object> properties)
        {
            var autoTagTimelineTextData = AutoTagTimelineTextDataSerializer.Deserialize(textData);

            {
                var localProperties = new Dictionary<string, object>();

                // Name, TagFilter and Delimiter are stored even when null, so these three keys are
                // always present in the result.
                localProperties["Name"] = autoTagTimelineTextData.Name;
                localProperties["TagFilter"] = autoTagTimelineTextData.TagFilter;
                localProperties["Delimiter"] = autoTagTimelineTextData.Delimiter;
                // A missing FilterOptions becomes 0. A source with no filter options therefore
                // yields FilterOptions = 0 rather than a null entry.
                localProperties["FilterOptions"] = autoTagTimelineTextData.FilterOptions ?? 0;

                // Each highlight setting gets a key only when the source has a value. A missing
                // key in the result means the setting was never set in the source.
                if (autoTagTimelineTextData.HighlightActivities != null)
                {
                    localProperties["HighlightActivities"] = autoTagTimelineTextData.HighlightActivities;
                }

                if (autoTagTimelineTextData.HighlightActivitiesColorRed != null)
                {
                    localProperties["HighlightActivitiesColorRed"] =
                        autoTagTimelineTextData.HighlightActivitiesColorRed;
                }

                if (autoTagTimelineTextData.HighlightActivitiesColorBlue != null)
                {
                    localProperties["HighlightActivitiesColorBlue"] =
                        autoTagTimelineTextData.HighlightActivitiesColorBlue;
                }

                if (autoTagTimelineTextData.HighlightActivitiesColorGreen != null)
                {
                    localProperties["HighlightActivitiesColorGreen"] =
                        autoTagTimelineTextData.HighlightActivitiesColorGreen;
                }

                if (autoTagTimelineTextData.HighlightGaps != null)
                {
                    localProperties["HighlightGaps"] = autoTagTimelineTextData.HighlightGaps;
                }

                properties = localProperties;
            }

            // No path returns false. A blob that fails to deserialize can only surface as an
            // exception from the serializer.
            return true;
        }
    }
}
