namespace Oblatix.CyveTor.Shared.UserSettings.Dto
{
    /// <summary>
    /// The settings of this computer's user, as kept in the local settings file.
    /// </summary>
    public class LocalSettings
    {
        /// <summary>
        /// Light or Dark: the themes the client ships, each as Themes/{name}Theme/Main.xaml.
        /// </summary>
        public string Theme { get; set; } = "Light";

        public bool HardwareAccelerationDisabled { get; set; }
    }
}
