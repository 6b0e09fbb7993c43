namespace Oblatix.CyveTor.Shared
{
    /// <summary>
    /// The command line the application was started with, and the short name the settings give
    /// for the arguments.
    /// </summary>
    public class StartupArguments
    {
        public StartupArguments(string[] arguments, string shortName)
        {
            Arguments = arguments ?? new string[0];
            ShortName = shortName;
        }

        public string[] Arguments { get; }

        public string ShortName { get; }
    }
}
