using System;
using System.Collections.Generic;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate
{
    public class MigrationInfo
    {
        /// <summary>
        /// Keyed by source server id, and maps to the target server id in string form.
        /// </summary>
        public Dictionary<int, String> SourceServerIdToTargetServerIdMap { get; }
        /// <summary>
        /// Null when no primary server has been set.
        /// </summary>
        public int? PrimarySourceServerId { get; private set; }
        public Dictionary<int, ViewTimeline> SourceTimelineIdToTargetTimelineMap { get; }

        public MigrationInfo()
        {
            SourceTimelineIdToTargetTimelineMap = new Dictionary<int, ViewTimeline>();
            SourceServerIdToTargetServerIdMap = new Dictionary<int, string>();
        }

        public void SetPrimaryServer(int? primarySourceServerId)
        {
            PrimarySourceServerId = primarySourceServerId;
        }
    }

    public static class MigrationResult
    {
        /// <summary>
        /// A process-wide flag shared through static state, not owned by any one migration.
        /// </summary>
        public static Boolean Completed { get; set; }
    }
}
