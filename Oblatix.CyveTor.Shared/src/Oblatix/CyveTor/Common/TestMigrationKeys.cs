namespace Oblatix.CyveTor.Common
{
    /// <summary>
    /// Names under which the old database counts what an earlier migration test took over.
    /// </summary>
    public static class TestMigrationKeys
    {
        public const string SettingsCount = "MigratedSettingsCount";
    }
}
