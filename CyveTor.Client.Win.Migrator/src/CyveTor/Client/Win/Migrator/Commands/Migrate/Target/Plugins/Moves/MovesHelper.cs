/*
 * Copies the start and end UTC times from a serialized blob into target properties.
 */
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.Moves;
using System.Collections.Generic;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins.Moves
{
    public static class MovesHelper
    {
        public static bool MigrateTargetValues(string textData, out Dictionary<string, object> properties)
        {
            var movesTextData = MovesTextDataSerializer.Deserialize(textData);

            {
                var localProperties = new Dictionary<string, object>();

                // Both keys carry a "Moves." prefix, unlike the other helpers' plain keys.
                localProperties["Moves.UtcStartTime"] = movesTextData.UtcStartTime;
                localProperties["Moves.UtcEndTime"] = movesTextData.UtcEndTime;

                properties = localProperties;
            }

            return true;
        }
    }
}
