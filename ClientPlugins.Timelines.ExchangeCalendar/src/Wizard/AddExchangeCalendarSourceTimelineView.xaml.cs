/*
 * Code-behind for the wizard page view; its constructor only loads the markup via
 * InitializeComponent.
 */
using Oblatix.CyveTor.Client.Main.Views;
using System.Windows.Controls;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
    public partial class AddExchangeCalendarSourceTimelineView : ViewControl
    {
        public AddExchangeCalendarSourceTimelineView()
        {
            InitializeComponent();
        }
    }
}
