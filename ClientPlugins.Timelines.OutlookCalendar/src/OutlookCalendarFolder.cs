/*
 * Holds a calendar folder's name and identifier as plain get/set properties over backing fields,
 * with no validation.
 */
namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarFolder
    {
        private string _name;
        private string _id;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }
    }
}
