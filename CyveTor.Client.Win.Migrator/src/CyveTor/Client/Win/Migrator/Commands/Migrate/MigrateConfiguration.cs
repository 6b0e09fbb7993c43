using System;
using System.Collections.Generic;
using System.Linq;
using CyveTor.Client.Win.Migrator.CommandLineParsing;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate
{
    /// <summary>
    /// What the migrate command works on: the old database, its password, and the folder of the
    /// new database.
    /// </summary>
    public partial class MigrateConfiguration
    {
        public MigrateConfiguration(string sourceDatabasePath, string sourceDatabasePassword, string targetFolder)
        {
            SourceDatabasePath = sourceDatabasePath;
            SourceDatabasePassword = sourceDatabasePassword;
            TargetFolder = targetFolder;
        }

        public string SourceDatabasePath { get; }

        public string SourceDatabasePassword { get; }

        /// <summary>
        /// Null when not given: the current folder is used.
        /// </summary>
        public string TargetFolder { get; }

        /// <summary>
        /// Reads the options of "migrate --source file [--password text] [--target folder]".
        /// </summary>
        public static MigrateConfiguration FromCommandLine(CommandLineParserResult commandLine)
        {
            return new MigrateConfiguration(
                commandLine.GetOption("source"),
                commandLine.GetOption("password"),
                commandLine.GetOption("target"));
        }
    }

    public class MigrationInfo
    {
        /// <summary>
        /// The migration of this process.
        /// </summary>
        public static MigrationInfo Current { get; } = new MigrationInfo();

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
            MigratedTimelineNames = new Dictionary<int, int>();
            DeletedProjectIds = new List<string>();
            DeletedTagIds = new List<string>();
            Subset = new MigrationSubset();
        }

        /// <summary>
        /// The migrated timelines by source timeline id.
        /// </summary>
        public Dictionary<int, ViewTimeline> Timelines => SourceTimelineIdToTargetTimelineMap;

        public IEnumerable<ViewTimeline> ViewTimelines => SourceTimelineIdToTargetTimelineMap.Values;

        /// <summary>
        /// Source timeline id to the id of the timeline it became.
        /// </summary>
        public Dictionary<int, int> MigratedTimelineNames { get; }

        /// <summary>
        /// Source server id to target server id: the "port" of a server timeline's address.
        /// </summary>
        public Dictionary<int, string> MigratedPorts => SourceServerIdToTargetServerIdMap;

        /// <summary>
        /// The id of the source database (its account), set when the source is read.
        /// </summary>
        public string SourceDatabase { get; set; }

        public List<string> DeletedProjectIds { get; }

        public List<string> DeletedTagIds { get; }

        public MigrationSubset Subset { get; }

        public int? TotalSettingsCount { get; private set; }

        public void SetTotalSettingsCount(int? totalSettingsCount)
        {
            TotalSettingsCount = totalSettingsCount;
        }

        public void SetPrimaryServer(int? primarySourceServerId)
        {
            PrimarySourceServerId = primarySourceServerId;
        }
    }

    /// <summary>
    /// The parts of the migration asked for, by package schema key; all when none is named.
    /// </summary>
    public class MigrationSubset
    {
        public string[] RequestedKeys { get; set; }

        public bool IsRequested(string[] keys)
        {
            return RequestedKeys == null || keys.Any(RequestedKeys.Contains);
        }
    }

    public static class MigrationResult
    {
        /// <summary>
        /// A process-wide flag shared through static state, not owned by any one migration.
        /// </summary>
        public static Boolean Completed { get; set; }

        public static void SetSucceeded(bool succeeded)
        {
            Completed = succeeded;
        }
    }
}
