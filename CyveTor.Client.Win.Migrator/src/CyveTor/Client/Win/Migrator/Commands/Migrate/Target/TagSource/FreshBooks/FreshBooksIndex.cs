namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource.FreshBooks
{
    /// <summary>
    /// The date part of a FreshBooks daily time entry index; it holds no '-', which separates the index's parts.
    /// </summary>
    public static class FreshBooksIndex
    {
        public const string DateIndexFormat = "yyyy/MM/dd";
    }
}
