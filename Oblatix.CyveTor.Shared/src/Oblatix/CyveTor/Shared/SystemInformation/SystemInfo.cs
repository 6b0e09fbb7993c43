using System;
using System.Reflection;

namespace Oblatix.CyveTor.Shared.SystemInformation
{
    /// <summary>
    /// What the program runs on. The host sets Current at start (the Windows client its own subclass);
    /// until then it describes the running process.
    /// </summary>
    public class SystemInfo
    {
        public static SystemInfo Current { get; set; } = new SystemInfo();

        public virtual string OperatingSystem => Environment.OSVersion.Platform == PlatformID.Win32NT ? "windows" : "linux";

        public virtual string OperatingSystemVersion => Environment.OSVersion.Version.ToString();

        public virtual string ApplicationVersion => (Assembly.GetEntryAssembly() ?? typeof(SystemInfo).Assembly).GetName().Version.ToString();
    }
}
