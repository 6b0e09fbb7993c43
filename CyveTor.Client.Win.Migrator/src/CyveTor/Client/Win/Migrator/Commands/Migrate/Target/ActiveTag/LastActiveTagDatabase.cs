/*
 * Writes four kinds of last-active-tag documents through a shared DocumentDatabase for the
 * migration target. The constructor registers a DocumentConfiguration for each of the four
 * document types, so all of them are configured before any write made through this instance. Each
 * Update method passes its one document to CreateAsync, passes the caller's cancellation token
 * through, and awaits the call without resuming on the caller's context.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DocumentDb;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    public class LastActiveTagDatabase
    {
        /// <summary>
        /// Set once in the constructor; every write in this class goes through it.
        /// </summary>
        private readonly DocumentDatabase documentDatabase;

        public LastActiveTagDatabase(DocumentDatabase documentDatabase)
        {
            this.documentDatabase = documentDatabase;

            documentDatabase.Configure(DocumentConfiguration.Create<LastActiveTagController>());
            documentDatabase.Configure(DocumentConfiguration.Create<LastTimerDurations>());
            documentDatabase.Configure(DocumentConfiguration.Create<LastStopwatchTag>());
            documentDatabase.Configure(DocumentConfiguration.Create<LastPomodoroTag>());
        }

        /// <summary>
        /// The other three Update methods follow the same pattern, each differing only in the
        /// document type it passes on.
        /// </summary>
        public async Task UpdateLastActiveTagControllerAsync(LastActiveTagController lastActiveTagController, CancellationToken cancellationToken)
        {
            await documentDatabase.CreateAsync(lastActiveTagController, cancellationToken)
                .ConfigureAwait(false);
        }

        public async Task UpdateLastTimerDurationsAsync(LastTimerDurations lastTimerDurations, CancellationToken cancellationToken)
        {
            await documentDatabase.CreateAsync(lastTimerDurations, cancellationToken)
                .ConfigureAwait(false);
        }

        public async Task UpdateLastStopwatchTagAsync(LastStopwatchTag lastStopwatchTag, CancellationToken cancellationToken)
        {
            await documentDatabase.CreateAsync(lastStopwatchTag, cancellationToken)
                .ConfigureAwait(false);
        }

        public async Task UpdateLastPomodoroTagAsync(LastPomodoroTag lastPomodoroTag, CancellationToken cancellationToken)
        {
            await documentDatabase.CreateAsync(lastPomodoroTag, cancellationToken)
                .ConfigureAwait(false);
        }
    }
}
