namespace Oblatix.CyveTor.Shared.Logging
{
    /// <summary>
    /// The kind of a log entry, from the most to the least important; as a logging level, the
    /// entries of that kind and of the more important ones are written.
    /// </summary>
    public enum LogEntryType
    {
        Error = 0,
        Warning = 1,
        Info = 2,
        Debug = 3
    }
}
