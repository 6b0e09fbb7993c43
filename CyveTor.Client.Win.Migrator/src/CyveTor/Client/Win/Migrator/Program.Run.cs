using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyveTor.Client.Win.Migrator.CommandLineParsing;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using CyveTor.Client.Win.Migrator.Infrastructure;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;

namespace CyveTor.Client.Win.Migrator
{
    internal partial class Program
    {
        /// <summary>
        /// Name of the target database file, the same one the document stores open.
        /// </summary>
        private const string TargetDatabaseFileName = "CyveTorCore.db";

        /// <summary>
        /// Parses the command line, builds the container with the migrator's settings and runs the
        /// application controller; its result is the exit code.
        /// </summary>
        internal static async Task<int> RunAsync(string[] args, CancellationToken cancellationToken)
        {
            // Log entries go to stderr; stdout carries the progress the caller reads.
            if (!Trace.Listeners.OfType<ConsoleTraceListener>().Any())
                Trace.Listeners.Add(new ConsoleTraceListener(true));

            CommandLineParserResult commandLine;
            try
            {
                commandLine = CommandLineParser.Parse(args);
            }
            catch (CommandLineException exception)
            {
                System.Console.Error.WriteLine(exception.Message);
                return 1;
            }
            var configuration = MigrateConfiguration.FromCommandLine(commandLine);

            // The target database lies in the target folder: the data folder of the document
            // stores, and the location setting the migration's own connection is built from.
            var targetFolder = MigrationPathResolver.Resolve(configuration);
            var settingsSource = new MigratorSettingsSourceSource(new DynamicSettings()
                .With(nameof(IGlobalAppSettingsSnapshot.TimelineDataPath), targetFolder)
                .With(StringTable.GetString(6135), Path.Combine(targetFolder, TargetDatabaseFileName)));
            var globalAppSettings = new GlobalAppSettings();
            globalAppSettings.AddSource(settingsSource);

            var serviceLocator = new ApplicationConfigurator()
                .WithInstance(globalAppSettings)
                .WithInstance(commandLine)
                .WithInstance(configuration)
                .WithAssembly(typeof(SharedModule).Assembly)
                .WithAssembly(typeof(MigratorModule).Assembly)
                .Configure();

            return await serviceLocator.GetInstance<ApplicationController>().RunAsync(cancellationToken).ConfigureAwait(false);
        }
    }
}
