using System.Collections.Generic;
using Oblatix.CyveTor.Plugins.Timelines;

namespace Oblatix.CyveTor.Client.Views
{
    /// <summary>
    /// What the timeline editor's wizard works on: the timeline being edited (null when adding), and the timelines
    /// its pages added or changed.
    /// </summary>
    public class TimelineEditorWizardState
    {
        public Timeline Timeline { get; set; }

        public List<Timeline> NewTimelines { get; } = new List<Timeline>();

        public List<Timeline> ChangedTimelines { get; } = new List<Timeline>();
    }
}
