/*
 * Moves four kinds of data read through sourceReader into their new databases: recent searches,
 * QuickBooks settings, dynamic settings and tag combinations. Each step opens a scope from
 * CommandFactory.Create, prints a progress line to the console, builds or reads its data and then
 * awaits the save with the caller's cancellation token. Tag migration runs in two passes, because
 * the combination documents need ids that exist only once the instances are saved.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.StartupServices;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource;

internal partial class MigrationStartupService : IStartupService
{
    private async Task ImportRecentSearchesAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        using (CommandFactory.Create(StringTable.Get(5277), null))
        {
            Console.WriteLine("Converting 'RecentSearches' to new format.");

            var recentSearches = sourceReader.GetRecentSearches(cancellationToken);
            // When the reader returns null, nothing is saved and the method returns early, and the
            // using block still disposes the scope.
            if (recentSearches == null)
                return;

            await recentSearchesDatabase.Save(recentSearches, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }
    }

    private async Task MigrateQuickBooksSettings(CancellationToken cancellationToken)
    {
        using (CommandFactory.Create(StringTable.Get(5293), null))
        {
            Console.WriteLine("Converting QuickBooks Settings to new format.");

            var quickBooksSettings = QuickBooksSettingsBuilder.Create(sourceReader, cancellationToken);

            // A null result from the builder skips the save in the same way.
            if (quickBooksSettings == null)
                return;

            await quickBooksSettingsDatabase.Save(quickBooksSettings, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }
    }

    private async Task MigrateDynamicSettings(
        MigrationInfo migrationInfo,
        CancellationToken cancellationToken)
    {
        using (CommandFactory.Create(StringTable.Get(5237), null))
        {
            Console.WriteLine("Converting Dynamic Settings to new format.");

            var dynamicSettings = new DynamicSettings();
            // Each helper takes dynamicSettings by ref, so it can change or replace the instance
            // the next helper sees. This order decides which values finally reach Save.
            MigrateSettings(migrationInfo, ref dynamicSettings, cancellationToken);
            UpdateSettingsFromDatabase(ref dynamicSettings, cancellationToken);
            ApplyTagShortcuts(ref dynamicSettings, cancellationToken);
            ApplyPinnedTags(ref dynamicSettings, cancellationToken);

            await settingsDatabase.Save(dynamicSettings, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }
    }

    private async Task MigrateTagsAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        using (CommandFactory.Create(StringTable.Get(5130), null))
        {
            Console.WriteLine("Converting Tag Combinations to new format.");

            var tagSourceInstances = TagSourceHelper.CreateTagSourceInstanceDocuments(sourceReader, migrationInfo, cancellationToken);
            // Maps each source tag id to the TagSourceInstanceId assigned on save. If a tag id
            // repeats, the id from its last save wins.
            var dictionary = new Dictionary<int, int>();

            foreach (var tagSourceInstance in tagSourceInstances)
            {
                var tagId = tagSourceInstance.Item1;
                var savedInstance =
                    await tagSourceInstanceDatabase.SaveAsync(
                        tagSourceInstance.Item2,
                        cancellationToken).ConfigureAwait(false);
                dictionary[tagId] = savedInstance.TagSourceInstanceId;
            }

            // Reads the finished map, so it has to run after every instance above has been saved.
            var tagCombinations = TagSourceHelper.CreateTagSourceInstanceCacheDocuments(sourceReader, dictionary, cancellationToken);

            foreach (var tagCombination in tagCombinations)
            {
                // Combination lists are saved one at a time, in the order the helper returns them.
                await tagCombinationListDatabase.SaveTagCombinationListAsync(
                    tagCombination,
                    cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
        }
    }
}
