using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate
{
    public partial class MigrateConfiguration
    {
        /// <summary>
        /// The end time the old database gives an activity that is still running ('9999-12-31').
        /// </summary>
        public static readonly DateTime MaximumDateTime = new DateTime(9999, 12, 31);
    }
}
