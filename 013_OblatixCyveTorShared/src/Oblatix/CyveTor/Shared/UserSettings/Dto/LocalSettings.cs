namespace Oblatix.CyveTor.Shared.UserSettings.Dto
{
    /// <summary>
    /// The settings of this computer's user, as kept in the local settings file.
    /// </summary>
    public class LocalSettings
    {
        /// <summary>
        /// The themes the client ships, each as Themes/{name}Theme/Main.xaml.
        /// </summary>
        public static readonly string[] ThemeNames = { "Light", "Dark" };

        public string Theme { get; set; } = "Light";

        public bool HardwareAccelerationDisabled { get; set; }
    }
}
