using Oblatix.CyveTor.Plugins.Timelines;

namespace ClientPlugins.Timelines.GoogleCalendar
{
  /// <summary>
  /// Contains settings for the google calendar timeline.
  /// </summary>
  public class GoogleCalendarTimeline : Timeline
  {
    /// <summary>
    /// Group color.
    /// </summary>
    public int GroupColor
    {
      // Stored under the name "GroupColor", so the getter and setter keys must stay identical;
      // renaming one alone would read a different stored value than was written.
      get { return GetPropertyValueOrDefault<int>("GroupColor"); }
      set { SetPropertyValue("GroupColor", value); }
    }

    /// <summary>
    /// Calendars to show.
    /// </summary>
    public string[] CalendarsToShow
    {
      // The same rule applies here: "CalendarsToShow" is the storage key shared by get and set,
      // and changing it separates reads from earlier writes.
      get { return GetPropertyValueOrDefault<string[]>("CalendarsToShow"); }
      set { SetPropertyValue("CalendarsToShow", value); }
    }

    /// <summary>
    /// The key the user's sign-in is stored under.
    /// </summary>
    public string CalendarKey
    {
      get { return GetPropertyValueOrDefault<string>("CalendarKey"); }
      set { SetPropertyValue("CalendarKey", value); }
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    public GoogleCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, System.Func<Timeline, string> getDefaultDisplayName) : base(timelineType, typeName, genericTypeName, getDefaultDisplayName) { }
  }
}
