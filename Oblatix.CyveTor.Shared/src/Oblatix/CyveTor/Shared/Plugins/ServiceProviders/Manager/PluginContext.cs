namespace Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager
{
    /// <summary>
    /// What the host tells a plug-in about itself: its name and its data folders.
    /// </summary>
    public class PluginContext
    {
        public string Name { get; set; }

        public string CommonPluginDataPath { get; set; }

        public string LocalPluginDataPath { get; set; }
    }
}
