using Oblatix.CyveTor.Shared.SystemInformation;

namespace Oblatix.CyveTor.Shared.Windows
{
    /// <summary>
    /// The system the Windows client runs on, with the command line it was started with.
    /// </summary>
    public class WindowsSystemInfo : SystemInfo
    {
        public WindowsSystemInfo(string[] arguments, string shortNameInArguments)
        {
            Arguments = arguments ?? new string[0];
            ShortNameInArguments = shortNameInArguments;
        }

        public string[] Arguments { get; }

        public string ShortNameInArguments { get; }

        public override string OperatingSystem => "windows";
    }
}
