// Stands in for Outlook's object model ("Outlook.Application" over COM), with only the members the Outlook calendar
// plug-in reaches late bound: the session and its folders, a folder's items with Sort, IncludeRecurrences, Restrict
// and GetFirst/GetNext, appointments and categories. Plain objects, handed to the importer in place of Outlook.
using System;
using System.Collections.Generic;
using System.Linq;

namespace OutlookObjectModel
{
    public class Application
    {
        public Application(NameSpace session)
        {
            Session = session;
        }

        public NameSpace Session { get; }

        public NameSpace GetNamespace(string type)
        {
            if (type != "MAPI")
                throw new ArgumentException("Unknown namespace " + type);
            return Session;
        }
    }

    public class NameSpace
    {
        public const int OlFolderCalendar = 9;

        public List<Category> Categories { get; } = new List<Category>();

        public Folders Folders { get; } = new Folders();

        public MAPIFolder GetDefaultFolder(int folderType)
        {
            if (folderType != OlFolderCalendar)
                throw new ArgumentException("Only the calendar folder is kept");
            return All(Folders).First(f => f.DefaultItemType == 1);
        }

        public MAPIFolder GetFolderFromID(string entryId)
        {
            var folder = All(Folders).FirstOrDefault(f => f.EntryID == entryId);
            if (folder == null)
                throw new ArgumentException("No folder has the id " + entryId);
            return folder;
        }

        private static IEnumerable<MAPIFolder> All(Folders folders)
        {
            return folders.SelectMany(f => new[] { f }.Concat(All(f.Folders)));
        }
    }

    public class Category
    {
        public string Name { get; set; }

        /// <summary>OlCategoryColor, 0 to 25.</summary>
        public int Color { get; set; }
    }

    /// <summary>
    /// A folder collection walked with GetFirst and GetNext.
    /// </summary>
    public class Folders : List<MAPIFolder>
    {
        private int position;

        public MAPIFolder GetFirst()
        {
            position = 0;
            return GetNext();
        }

        public MAPIFolder GetNext()
        {
            return position < Count ? this[position++] : null;
        }
    }

    public class MAPIFolder
    {
        public string Name { get; set; }

        public string EntryID { get; set; }

        /// <summary>OlItemType: 1 for calendar folders.</summary>
        public int DefaultItemType { get; set; }

        public Folders Folders { get; } = new Folders();

        public Items Items { get; } = new Items();
    }

    public class AppointmentItem
    {
        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public bool AllDayEvent { get; set; }

        public string Subject { get; set; }

        public string Location { get; set; }

        public string EntryID { get; set; }

        public string Body { get; set; }

        /// <summary>Comma-separated category names.</summary>
        public string Categories { get; set; }
    }
}
