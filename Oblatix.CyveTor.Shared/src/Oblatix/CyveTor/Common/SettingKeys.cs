namespace Oblatix.CyveTor.Common
{
    /// <summary>
    /// Keys of the settings the migration writes about the settings servers it took over.
    /// </summary>
    public static class SettingKeys
    {
        public const string TestMigratedSettingsCount = "migration.test.migratedSettingsCount";
        public const string TestMigratedGroup = "migration.test.migratedGroup";
        public const string TestMigratedOtherGroups = "migration.test.migratedOtherGroups";
    }
}
