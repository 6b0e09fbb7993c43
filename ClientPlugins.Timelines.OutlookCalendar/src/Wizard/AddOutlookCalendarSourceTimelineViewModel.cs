/*
 * Shows each calendar folder returned by OutlookCalendarImporter as a checkable item and saves the
 * chosen ones into an OutlookCalendarTimeline. OnViewLoaded fills the list and, when
 * State.Timeline is set, prefills it from that timeline. On advance, CanMoveToNextPage runs
 * ValidateAndSave on the UI dispatcher, which calls SaveTimeline. SaveTimeline builds the calendar
 * entries and test-reads one day of events. If the read succeeds, it adds the timeline to
 * State.NewTimelines or State.ChangedTimelines. State.Timeline being null means a new timeline,
 * and every edit-mode branch depends on that.
 */
namespace ClientPlugins.Timelines.OutlookCalendar.Wizard {
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Threading.Tasks;
	using System.Windows;
	using Oblatix.CyveTor.Client.Views;
	using Oblatix.CyveTor.Common;
	using Oblatix.CyveTor.Common.Core;
	using Oblatix.CyveTor.Plugins;
	using Oblatix.CyveTor.Plugins.Activities;
	using Oblatix.CyveTor.Plugins.Groups;
	using Oblatix.CyveTor.Shared;
	using Oblatix.CyveTor.Shared.Helpers;

	/// <summary>
	/// Pairs one calendar folder with its check state. Both setters raise PropertyChanged only when
	/// the value actually changes.
	/// </summary>
	public class OutlookCalendarModelItem : INotifyPropertyChanged {
		private bool isChecked;
		private OutlookCalendarFolder outlookCalendarFolder;

		public bool IsChecked {
			get { return isChecked; }
			set {
				if (isChecked == value) return;
				isChecked = value;
				this.OnPropertyChanged("IsChecked");
			}
		}

		public OutlookCalendarFolder OutlookCalendarFolder {
			get { return outlookCalendarFolder; }
			set {
				if (outlookCalendarFolder == value) return;
				outlookCalendarFolder = value;
				this.OnPropertyChanged("OutlookCalendarFolder");
			}
		}

		protected void OnPropertyChanged(string propertyName) {
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Starts with an empty handler, so raising the event works with no subscribers.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged = delegate { };
	}

	public class AddOutlookCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState> {
		private readonly ITimelineFactory timelineFactory;
		private readonly ITimelineEntityFactory timelineEntityFactory;
		/// <summary>
		/// Holds the interval in minutes as text, as typed by the user, and is parsed only when
		/// saving.
		/// </summary>
		private string updateInterval;
		private string title;
		private List<OutlookCalendarModelItem> outlookCalendars;
		private bool connectionStatusVisible;
		private Exception error;
		private bool useCategories;

		public string UpdateInterval {
			get { return this.updateInterval; }
			set {
				if (this.updateInterval == value) return;
				this.updateInterval = value;
				this.OnPropertyChanged("UpdateInterval");
			}
		}

		public string Title {
			get { return this.title; }
			set {
				if (this.title == value) return;
				this.title = value;
				this.OnPropertyChanged("Title");
			}
		}

		public List<OutlookCalendarModelItem> OutlookCalendars {
			get { return this.outlookCalendars; }
			set {
				if (this.outlookCalendars == value) return;
				this.outlookCalendars = value;
				this.OnPropertyChanged("OutlookCalendars");
			}
		}

		public bool ConnectionStatusVisible {
			get { return this.connectionStatusVisible; }
			set {
				if (this.connectionStatusVisible == value) return;
				this.connectionStatusVisible = value;
				this.OnPropertyChanged("ConnectionStatusVisible");
			}
		}

		public Exception Error {
			get { return this.error; }
			set {
				if (this.error == value) return;
				this.error = value;
				this.OnPropertyChanged("Error");
			}
		}

		/// <summary>
		/// Is false when the list is null or holds one folder. No setter raises its change, so
		/// OnViewLoaded raises it by hand after the list is replaced.
		/// </summary>
		public bool MultipleCalendars {
			get { return this.OutlookCalendars?.Count > 1; }
		}

		public bool UseCategories {
			get { return this.useCategories; }
			set {
				if (this.useCategories == value) return;
				this.useCategories = value;
				this.OnPropertyChanged("UseCategories");
			}
		}

		public AddOutlookCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory, ITimelineEntityFactory timelineEntityFactory) {
			this.timelineFactory = timelineFactory;
			this.timelineEntityFactory = timelineEntityFactory;
			this.PageTitle = Tr._("Calendar");
			this.Title = Tr._("Calendar");
			// Uses the same "2" minutes that ValidateAndSave falls back to for invalid input.
			this.UpdateInterval = "2";
			this.HelpTopic = WebTopics.HelpAddOutlookTimeline;

			this.UseCategories = true;
		}

		public override void OnViewLoaded(bool isReloaded) {
			base.OnViewLoaded(isReloaded);

			var outlookCalendars = OutlookCalendarImporter.GetAllCalendarFolders();

			this.OutlookCalendars = outlookCalendars.Select(f => {
				var item = new OutlookCalendarModelItem();
				item.OutlookCalendarFolder = f;
				return item;
			}).ToList();

			// With exactly one folder available, it is pre-checked so the user can go straight on.
			if (this.OutlookCalendars.Count() == 1) {
				this.OutlookCalendars.ElementAt(0).IsChecked = true;
			}

			// When editing, this casts State.Timeline to OutlookCalendarTimeline and checks each
			// folder whose name matches a saved calendar. Title falls back to the default when the
			// stored name is empty.
			if (State.Timeline != null) {
				this.OutlookCalendars.Where(o => IsOutlookCalendarModelItemSelected(o)).Each(o => o.IsChecked = true);

				this.Title = string.IsNullOrEmpty(State.Timeline.DisplayName) ? Tr._("Calendar") : State.Timeline.DisplayName;
				// TotalMinutes is a double, so a 90-minute interval shows as "90". A fractional
				// value such as 1.5 fails TryParse later and is reset to "2".
				this.UpdateInterval = State.Timeline.UpdateInterval.TotalMinutes.ToString();
				this.UseCategories = ((OutlookCalendarTimeline) State.Timeline).UseCategories;
			}

			this.OnPropertyChanged("MultipleCalendars");
		}

		/// <summary>
		/// Validation runs on a pool thread and then hops back to the dispatcher, because
		/// ValidateAndSave sets bound properties.
		/// </summary>
		public override Task<bool> CanMoveToNextPage() {
			return Task.Run(() => ValidateOnUiThread());
		}

		/// <summary>
		/// Returns gray (128,128,128) for a new timeline, since there are no saved colors to reuse.
		/// </summary>
		private int GetCalendarColor(string calendarName) {
			if (this.State.Timeline == null)
				return ColorHelper.FromRgb(128, 128, 128);

			// Colors are matched by display name, so an existing calendar keeps its color; a name
			// not found falls back to gray. Of saved calendars sharing a name, the first gives the
			// color.
			var selectedCalendar = ((OutlookCalendarTimeline) this.State.Timeline).OutlookCalendars
					.FirstOrDefault(c => c.Name == calendarName);

			return selectedCalendar != null ? selectedCalendar.Color : ColorHelper.FromRgb(128, 128, 128);
		}

		private bool SaveTimeline() {
			try {
				// Each checked item becomes a new OutlookCalendar with a color from
				// GetCalendarColor. If none is checked, the method returns false without setting
				// Error.
				var calendars = this.OutlookCalendars.Where(o => o.IsChecked)
						.Select(o => GetOutlookCalendar(o)).ToList();

				var checkedCount = calendars.Count;

				if (checkedCount <= 0) return false;

				OutlookCalendarTimeline timeline;
				if (this.State.Timeline == null) {
					timeline = (OutlookCalendarTimeline) this.timelineFactory.Create(
						OutlookCalendarLoaderPlugin.SourceTypeName,
						"OutlookCalendarSource");
					timeline.TypeName = OutlookCalendarLoaderPlugin.SourceTypeName;
				} else
					timeline = (OutlookCalendarTimeline) this.State.Timeline;

				timeline.DisplayName = (!string.IsNullOrEmpty(this.Title)) ? this.Title : Tr._("Calendar");
				// An empty string gives 1 minute. Otherwise the text is parsed, and
				// ValidateAndSave has already made it a positive integer.
				timeline.UpdateInterval = TimeSpan.FromMinutes(string.IsNullOrEmpty(this.UpdateInterval) ? 1 : int.Parse(this.UpdateInterval));

				timeline.OutlookCalendars = calendars;
				timeline.UseCategories = this.UseCategories;
				timeline.LastError = "";

				// This test-reads events from now to 24 hours later, with groups and activities
				// created for this timeline. If it throws, the catch stores the exception and the
				// timeline is not added to the state.
				OutlookCalendarImporter.GetEvents(
					calendars,
					this.UseCategories,
					() => this.timelineEntityFactory.Create<Group>(timeline),
					() => this.timelineEntityFactory.Create<Activity>(timeline),
					Clock.Now().DateTime,
					Clock.Now().AddDays(1).DateTime);

				// Only reached when the test read succeeded; an edited timeline goes to
				// ChangedTimelines, a new one to NewTimelines.
				if (this.State.Timeline == null)
					this.State.NewTimelines.Add(timeline);
				else
					this.State.ChangedTimelines.Add(timeline);

			} catch (Exception ex) {
				// Keeps the exception for the view to show, and returning false keeps the wizard
				// on this page.
				this.Error = ex;
				return false;
			}

			return true;
		}

		/// <summary>
		/// This is the only page, so there is no next page and IsLastPage is always true.
		/// </summary>
		public override WizardModel<TimelineEditorWizardState> GetNextPage() {
			return null;
		}

		public override bool IsLastPage {
			get { return true; }
		}

		/// <summary>
		/// Saved calendars are matched to folders by Name, not by Id.
		/// </summary>
		private bool IsOutlookCalendarModelItemSelected(OutlookCalendarModelItem item) {
			return ((OutlookCalendarTimeline) this.State.Timeline).OutlookCalendars
				.Any(c => { return c.Name == item.OutlookCalendarFolder.Name; });
		}

		private bool ValidateOnUiThread() {
			// Invoke blocks the pool thread until ValidateAndSave has finished on the UI thread,
			// then returns its result.
			return Application.Current.Dispatcher.Invoke(new Func<bool>(ValidateAndSave));
		}

		private bool ValidateAndSave() {
			int interval;
			// A blank, non-integer, zero or negative interval is reset to "2" before saving, so the
			// int.Parse in SaveTimeline only sees a positive value.
			if (string.IsNullOrEmpty(this.UpdateInterval) || !int.TryParse(this.UpdateInterval, out interval) || interval <= 0) {
				this.UpdateInterval = "2";
			}

			if (SaveTimeline()) {
				return true;
			}

			// Shows the connection status on any failure. When nothing was checked, Error keeps
			// whatever value it had before.
			this.ConnectionStatusVisible = true;
			return false;
		}

		/// <summary>
		/// Copies the folder's Id and Name, so an edited timeline is rebuilt from the current
		/// folders rather than the saved entries.
		/// </summary>
		private OutlookCalendar GetOutlookCalendar(OutlookCalendarModelItem item) {
			var outlookCalendar = new OutlookCalendar();
			outlookCalendar.OutlookCalendarId = item.OutlookCalendarFolder.Id;
			outlookCalendar.Name = item.OutlookCalendarFolder.Name;
			outlookCalendar.Color = GetCalendarColor(item.OutlookCalendarFolder.Name);
			return outlookCalendar;
		}
	}
}
