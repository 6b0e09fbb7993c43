/*
 * Holds one selected calendar: its label, its colour and its Outlook folder id, where a null id
 * means the default calendar.
 */
using System.CodeDom;

namespace ClientPlugins.Timelines.OutlookCalendar
{
  
  public class OutlookCalendar
  {
    public string Name { get; set; }
    public int Color { get; set; }
    public string OutlookCalendarId { get; set; }

  }
  
}
