extern alias PluginsAutoCAD;
extern alias AutoCAD;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Plugins;
using Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;
using Xunit;

namespace CyveTor.Tests.TrackerPlugins
{
    public class TrackerPluginTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "tracker-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(root))
                Directory.Delete(root, true);
        }

        private IDocumentRetreiver CustomTitle(out Plugins.CustomTitle.PluginRegistrator plugin)
        {
            var registry = new ServiceRegistry();
            var context = new PluginContext { CommonPluginDataPath = Path.Combine(root, "common"), LocalPluginDataPath = Path.Combine(root, "local") };
            var settings = new GlobalAppSettings();
            settings.SetDefaultSource(new MemorySettingsSource(new Oblatix.CyveTor.Shared.DynamicSettings().With(nameof(settings.TimelineDataPath), Path.Combine(root, "old"))));
            plugin = new Plugins.CustomTitle.PluginRegistrator(settings, registry, context);
            return registry.GetAll<IDocumentRetreiver>().Single();
        }

        [Fact]
        public void CustomTitleRuleGivesTheDocumentAndFollowsTheRulesFile()
        {
            Directory.CreateDirectory(Path.Combine(root, "common"));
            var rules = Path.Combine(root, "common", "CustomTitleRules.txt");
            File.WriteAllText(rules, "notepad\t(\\w+)\\.txt\n");
            var retriever = CustomTitle(out var plugin);
            using (plugin)
            {
                var document = retriever.GetDocument(new ApplicationInfo { ProcessName = "Notepad", WindowTitle = "plan.txt - Notepad" });
                Assert.Equal("plan", document.DocumentIdentifier);
                Assert.Equal("plan", document.Description);
                Assert.Equal("File", document.DocumentType);
                Assert.Null(retriever.GetDocument(new ApplicationInfo { ProcessName = "word", WindowTitle = "plan.txt - Notepad" }));

                File.WriteAllText(rules, "notepad\t(\\w+)\\.txt\t[$1]\t(\\w+)\\.txt\t$1 notes\n");
                DocumentInfo changed = null;
                for (var i = 0; i < 100 && changed?.DocumentIdentifier != "[plan] - Notepad"; i++)
                {
                    Thread.Sleep(100);
                    changed = retriever.GetDocument(new ApplicationInfo { ProcessName = "notepad", WindowTitle = "plan.txt - Notepad" });
                }
                Assert.Equal("[plan] - Notepad", changed.DocumentIdentifier);
                Assert.Equal("plan notes - Notepad", changed.Description);
            }
        }

        [Fact]
        public void DefaultRulesAreWrittenAndAnEditedOldFileMovesIn()
        {
            Directory.CreateDirectory(Path.Combine(root, "old"));
            File.WriteAllText(Path.Combine(root, "old", "CustomTitleRules.txt"), "code\t(\\w+)\\.cs\n");
            var retriever = CustomTitle(out var plugin);
            using (plugin)
            {
                Assert.False(File.Exists(Path.Combine(root, "old", "CustomTitleRules.txt")));
                Assert.Equal("Program", retriever.GetDocument(new ApplicationInfo { ProcessName = "code", WindowTitle = "Program.cs" }).DocumentIdentifier);
            }
            Directory.Delete(Path.Combine(root, "common"), true);
            CustomTitle(out plugin).GetDocument(new ApplicationInfo { ProcessName = "code", WindowTitle = "Program.cs" });
            plugin.Dispose();
            Assert.StartsWith("#", File.ReadAllText(Path.Combine(root, "common", "CustomTitleRules.txt")));
        }

        [Fact]
        public void ComRetrieversAnswerNothingForOtherProcessesAndNoRunningApplication()
        {
            var registry = new ServiceRegistry();
            new PluginsAutoCAD::Plugins.AutoCAD.PluginRegistrator(registry);
            new AutoCAD::Plugins.AutoCAD.PluginRegistrator(registry);
            var retrievers = registry.GetAll<IDocumentRetreiver>().ToArray();
            Assert.Equal(2, retrievers.Length);
            foreach (var name in new[] { "notepad", "acad", "ACAD", "RobotStructProgram" })
                Assert.All(retrievers, r => Assert.Null(r.GetDocument(new ApplicationInfo { ProcessName = name, WindowTitle = "x" })));
        }
    }
}
