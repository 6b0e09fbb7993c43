namespace Shared.Storage.DatabaseInitialization.Sql
{
    public enum DatabaseVersionCheckResult
    {
        UpToDate,
        UpgradeRequired,
        /// <summary>The database is at a version newer than the newest step this program knows.</summary>
        DatabaseIsNewer,
    }
}
