/*
 * Sets up the custom title plugin. It builds the rules retriever over the plugin's common and
 * local data folders and moves an older rules file from the timeline data folder into the common
 * folder. It then writes the bundled default rules there if no file exists and registers the
 * retriever as a document retriever. The move runs before the default copy, so a migrated file is
 * kept and defaults only fill an empty slot.
 */
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Plugins;
using Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using System;
using System.IO;

namespace Plugins.CustomTitle
{
    [Oblatix.CyveTor.Shared.Plugins.Plugin]
    public class PluginRegistrator : IDisposable
    {
        private readonly CustomTitleRetreiver documentRetreiver;

        public PluginRegistrator(IGlobalAppSettingsSnapshot appSettingsSnapshot,
                         IServiceRegistry serviceRegistry, PluginContext pluginContext)
        {
            documentRetreiver = new CustomTitleRetreiver(
                pluginContext.CommonPluginDataPath,
                pluginContext.LocalPluginDataPath);
            var oldRulesFile = Path.Combine(appSettingsSnapshot.TimelineDataPath, "CustomTitleRules.txt");
            MoveRulesFile(oldRulesFile, documentRetreiver.GetCommonRulesFilePath());
            CopyDefaultRules(documentRetreiver.GetCommonRulesFilePath());
            serviceRegistry.RegisterInstance<IDocumentRetreiver>(documentRetreiver);
        }

        private void MoveRulesFile(string oldRulesFilePath, string rulesFilePath)
        {
            try
            {
                if (!File.Exists(oldRulesFilePath))
                    return;
                // An old file that still holds the unchanged default text carries no user rules,
                // so it is simply deleted.
                if (string.Equals(File.ReadAllText(oldRulesFilePath), Resource.DefaultText))
                {
                    File.Delete(oldRulesFilePath);
                    return;
                }
                // A customised old file replaces the target only when the target is missing or
                // still the default; otherwise the old file is left where it is.
                if (!File.Exists(rulesFilePath))
                {
                    EnsureDirectory(rulesFilePath);
                    File.Move(oldRulesFilePath, rulesFilePath);
                }
                else if (string.Equals(File.ReadAllText(rulesFilePath), Resource.DefaultText))
                {
                    File.Delete(rulesFilePath);
                    File.Move(oldRulesFilePath, rulesFilePath);
                }
            }
            catch (Exception e)
            {
                // Migration errors are logged and never stop plugin setup.
                Logger.Log(e);
            }
        }

        private void CopyDefaultRules(string rulesFilePath)
        {
            try
            {
                if (File.Exists(rulesFilePath))
                    return;
                EnsureDirectory(rulesFilePath);
                File.WriteAllText(rulesFilePath, Resource.DefaultText);
                Logger.Info("Default custom title rules created: {0}", rulesFilePath);
            }
            catch (Exception e)
            {
                Logger.Log(e);
            }
        }

        private static void EnsureDirectory(string filePath)
        {
            var directory = Path.GetDirectoryName(filePath);
            if (directory != null && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);
        }

        public void Dispose()
        {
            // Disposing the retriever stops and releases its rules file watchers.
            documentRetreiver.Dispose();
        }
    }
}
