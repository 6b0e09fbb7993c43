/*
 * Combines the progress of several stages into one console percentage: each GetReporter call adds
 * a stage and returns a callback that updates that stage's share, sums all shares and prints the
 * total only when it changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate
{
    public class ProgressReport
    {
        private readonly List<ReporterEntry> costsForStages = new List<ReporterEntry>();
        private int _lastPercentage;

        public Action<long> GetReporter(long totalValue, double totalPct)
        {
            ReporterEntry costForStage = new ReporterEntry();
            costsForStages.Add(costForStage);
            return x =>
            {
                // Counts above totalValue are capped, so a stage never passes its share; with
                // totalValue 200 and totalPct 40, a count of 50 gives 50 * 40 / 200 = 10.
                costForStage.Percent = Math.Round((double)Math.Min(x, totalValue), 0) * totalPct / totalValue;
                var percentage = Convert.ToInt32(costsForStages.Sum(c => c.Percent));
                reportPercentage(percentage);
            };
        }

        public void ReportCompleted()
        {
            reportPercentage(100);
        }

        private void reportPercentage(int percentage)
        {
            if (_lastPercentage != percentage)
            {
                _lastPercentage = percentage;
                Console.WriteLine(percentage.ToString());
            }
        }

        internal class ReporterEntry
        {
            public double Percent { get; set; }
        }
    }
}
