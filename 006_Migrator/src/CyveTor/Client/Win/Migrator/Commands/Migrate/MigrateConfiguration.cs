using System;
using System.Collections.Generic;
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

        public static void SetSucceeded(bool succeeded)
        {
            Completed = succeeded;
        }
    }
}
