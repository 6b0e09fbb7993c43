/*
 * Target shape of FreshBooks tag source settings, which FreshBooksHelper fills and serializes into
 * a document's settings JSON. It holds no logic, so its property names become the JSON keys.
 */
using System;
using Oblatix.CyveTor.Shared.TimeSheet;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource.FreshBooks
{
    public class FreshBooksTagSourceSettings
    {
        public FreshBooksOAuthCredentials FreshBooksOAuthCredentials { get; set; }

        public FreshBooksProjectDto[] ProjectModelItems { get; set; }

        public DateTime? LastWorkUpdateFrom { get; set; }

        public DateTime? LastWorkUpdateTo { get; set; }

        public bool EnableRounding { get; set; }

        public bool NeverRoundToZero { get; set; }

        public int RoundingPrecisionInMinutes { get; set; }

        public RoundingOption RoundingOption { get; set; }

        public FreshBooksSyncGroupOption GroupByOption { get; set; }

        /// <summary>
        /// One entry per project and day, each with owned time entry ids and an index made by
        /// CreateIndex.
        /// </summary>
        public FreshBooksDailyTimeEntryPerProjectDocument[] Documents { get; set; }
    }
}
