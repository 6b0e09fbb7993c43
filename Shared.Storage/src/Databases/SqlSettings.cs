namespace Shared.Storage.Databases
{
    public static class SqlSettings
    {
        /// <summary>
        /// Values put into one statement as parameters; SQLite takes at most 999 parameters.
        /// </summary>
        public const int ParameterBatchSize = 500;
    }
}
