using Oblatix.CyveTor.Client.Main.Views;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    public partial class AddOutlookCalendarSourceTimelineView : ViewControl
    {
        /// <summary>
        /// The view's bindings target AddOutlookCalendarSourceTimelineViewModel through the
        /// inherited control.
        /// </summary>
        public AddOutlookCalendarSourceTimelineView()
        {
            InitializeComponent();
        }
    }
}
