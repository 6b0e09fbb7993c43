/*
 * Reads appointments from Outlook calendars through late-bound COM calls and turns them into
 * Activity objects for a timeline, and lists the calendar folders a user can pick from. The
 * parameterless entry points obtain an Outlook application object, pass it to the overload that
 * takes the object, and release it in a finally block. Every COM object fetched along the way is
 * reached through Invoke, which calls members by name via reflection, and is handed to Release
 * once used. Activities are grouped either by Outlook category or by item subject, chosen by
 * useCategories, and all groups and activities come from the caller's factory delegates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Groups;
using Activity = Oblatix.CyveTor.Plugins.Activities.Activity;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public static class OutlookCalendarImporter
    {

      /// <summary>
      /// Attaches to a running Outlook first and starts a new instance only when attaching fails
      /// with a COMException; the instance is released even when reading throws.
      /// </summary>
      public static Activity[] GetEvents(List<OutlookCalendar> outlookCalendars, bool useCategories, Func<Group> getNewGroup, Func<Activity> getNewActivity, DateTime from, DateTime to)
      {
        object outlook = null;

        try
        {
          try
          {
            try
            {
              outlook = Marshal.GetActiveObject("Outlook.Application");
            }
            catch (FileNotFoundException ex)
            {
              // Only this exact load-failure message is tolerated: it is logged and the attach is
              // tried once more, while any other FileNotFoundException propagates.
              if (ex.Message != "Could not load file or assembly 'office, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c' or one of its dependencies. The system cannot find the file specified.")
              {
                throw;
              }
              else
              {
                Trace.WriteLine(ex);
                // A COMException from this retry is still caught by the outer handler, which then
                // creates a new instance.
                outlook = Marshal.GetActiveObject("Outlook.Application");
              }
            }
          }
          catch (COMException e)
          {
            Trace.WriteLine(e);
            outlook = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application"));
          }

          return GetEvents(outlook, outlookCalendars, useCategories, getNewGroup, getNewActivity, from, to);
        }
        finally
        {
          if (outlook != null)
          {
            Release(outlook);
          }
        }
      }

      /// <summary>
      /// Reads the appointments from the given Outlook application object, as described above.
      /// </summary>
      public static Activity[] GetEvents(object outlook, List<OutlookCalendar> outlookCalendars, bool useCategories, Func<Group> getNewGroup, Func<Activity> getNewActivity, DateTime from, DateTime to)
      {
        // Both the session and the MAPI namespace are fetched: the default folder comes from the
        // namespace, folders chosen by id come from the session, and both are released at the end.
        var session = Invoke(outlook, "Session", BindingFlags.GetProperty);

        var activities = new List<Activity>();

        var outlookGroups = new OutlookGroups();

        var @namespace = Invoke(outlook, "GetNamespace", BindingFlags.InvokeMethod, "MAPI");
        // Category groups are optional: a COMException while reading categories is swallowed,
        // leaving outlookGroups without category entries.
        try
        {
          var categories = (IEnumerable)Invoke(@namespace, "Categories", BindingFlags.GetProperty);
          foreach (var category in categories)
          {
            var categoryGroup = getNewGroup();
            categoryGroup.SetLabel(Convert.ToString(Invoke(category, "Name", BindingFlags.GetProperty)));
            categoryGroup.SetKey(categoryGroup.GetLabel());
            // Category colours are Outlook colour codes converted by OutlookGroups, while label,
            // key and source id all take the category name.
            categoryGroup.SetColor(OutlookGroups.MapOutlookColorToColor((int)Invoke(category, "Color", BindingFlags.GetProperty)));
            categoryGroup.SetSourceId(categoryGroup.GetLabel());
            outlookGroups.Add(categoryGroup);
            Release(category);
          }
          Release(categories);
        }
        catch (COMException)
        {
        }

        // Coarse text filter built with the current culture's general date/time format: it keeps
        // items whose Start is no later than to and whose End is no earlier than from, so items
        // that only touch a boundary also pass and are refined below. For example, with from at
        // 09:00 and to at 17:00, an item running 08:00 to 09:00 passes here and is then dropped by
        // the exact check.
        var restrictionFilter = "[Start] <= '" + to.ToString("g") + "' AND [End] >= '" + from.ToString("g") + "'";
        foreach (var outlookCalendar in outlookCalendars)
        {
          object folder;
          // A calendar without an id reads the namespace's default folder selected by the value 9;
          // otherwise the folder is looked up by its entry id.
          if (outlookCalendar.OutlookCalendarId == null)
          {
            folder = Invoke(@namespace, "GetDefaultFolder", BindingFlags.InvokeMethod, 9);
          }
          else
          {
            folder = Invoke(session, "GetFolderFromID", BindingFlags.InvokeMethod, outlookCalendar.OutlookCalendarId);
          }
          var entries = Invoke(folder, "Items", BindingFlags.GetProperty, null);

          var calendarGroup = getNewGroup();
          calendarGroup.SetColor(outlookCalendar.Color);
          calendarGroup.SetLabel(outlookCalendar.Name);
          calendarGroup.SetKey(calendarGroup.GetLabel());
          calendarGroup.SetSourceId(outlookCalendar.OutlookCalendarId);
          // Each calendar gets its own group, handed to outlookGroups before that calendar's items
          // are read.
          outlookGroups.SetDefaultGroup(calendarGroup);

          // The collection is sorted by Start and IncludeRecurrences is set before Restrict, so
          // that the restricted collection holds the single occurrences of recurring appointments;
          // the order of these three calls matters.
          Invoke(entries, "Sort", BindingFlags.InvokeMethod, "[Start]", false);
          Invoke(entries, "IncludeRecurrences", BindingFlags.SetProperty, true);
          var filteredEntries = Invoke(entries, "Restrict", BindingFlags.InvokeMethod, restrictionFilter);
          var entry = Invoke(filteredEntries, "GetFirst", BindingFlags.InvokeMethod, null);
          // Subject groups are built anew for each calendar and keyed by the lower-cased subject,
          // so "Review" and "review" share the group made by whichever comes first, with that
          // spelling as its label.
          var subjectGroups = new Dictionary<string, Group>();

          while (entry != null)
          {
            var start = (DateTime)Invoke(entry, "Start", BindingFlags.GetProperty, null);
            var end = (DateTime)Invoke(entry, "End", BindingFlags.GetProperty, null);
            var allDay = (bool)Invoke(entry, "AllDayEvent", BindingFlags.GetProperty, null);
            // Timed items must still overlap the range exactly and have a positive length,
            // because the text filter is coarse; all-day items are kept only if they start on or
            // before from's date and end after from (one ending at from belongs to the day before).
            if ((!allDay && start < to && end > from && start < end) || (allDay && !(start.Date > from.Date) && end > from))
            {
              var subject = Convert.ToString(Invoke(entry, "Subject", BindingFlags.GetProperty, null));
              var location = Convert.ToString(Invoke(entry, "Location", BindingFlags.GetProperty, null));
              var entryId = Convert.ToString(Invoke(entry, "EntryID", BindingFlags.GetProperty, null));
              var body = Convert.ToString(Invoke(entry, "Body", BindingFlags.GetProperty, null));
              var activity = getNewActivity();
              activity.SetSourceId(entryId);
              activity.SetTitle(subject + (!string.IsNullOrEmpty(location) ? (" (" + location + ")") : ""));
              var itemCategories = Convert.ToString(Invoke(entry, "Categories", BindingFlags.GetProperty, null));

              if (useCategories)
              {
                // The item's category string is passed on unchanged; OutlookGroups decides which
                // group it maps to.
                activity.SetGroup(outlookGroups.GetGroup(itemCategories));
              }
              else
              {
                Group subjectGroup;
                string groupName = subject;

                if (!subjectGroups.ContainsKey(groupName.ToLowerInvariant()))
                {
                  subjectGroup = getNewGroup();
                  subjectGroup.SetLabel(groupName);
                  subjectGroup.SetKey(subjectGroup.GetLabel());
                  subjectGroup.SetColor(OutlookGroups.GetColor(groupName));
                  subjectGroup.SetSourceId(groupName);
                  subjectGroups.Add(groupName.ToLowerInvariant(), subjectGroup);
                }

                activity.SetGroup(subjectGroups[groupName.ToLowerInvariant()]);

              }

              activity.SetDescription(body);

              // Timed items are clipped to the range: with from at 09:00 and to at 17:00, an item
              // from 08:00 to 10:00 becomes 09:00 to 10:00.
              if (!allDay)
              {
                activity.SetStartTime(start < from ? from : start);
                activity.SetEndTime(end > to ? to : end);
              }
              else
              {
                // All-day items span the whole requested range and are marked not to merge with
                // equal activities.
                activity.SetStartTime(from);
                activity.SetEndTime(to);
                activity.SetCanMergeWithSame(false);
              }


              activities.Add(activity);
            }
            // The current item is released before the next one is fetched, so only one item object
            // is held at a time.
            Release(entry);
            entry = Invoke(filteredEntries, "GetNext", BindingFlags.InvokeMethod, null);
          }
          Release(filteredEntries);
          Release(entries);
          Release(folder);
        }
        Release(@namespace);
        Release(session);

        return activities.ToArray();
      }

      /// <summary>
      /// Creates the Outlook application object through its ProgID, without trying to attach first,
      /// and releases it after listing.
      /// </summary>
      public static List<OutlookCalendarFolder> GetAllCalendarFolders()
      {
        object outlook = null;
        try
        {
          outlook = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application"));

          return GetAllCalendarFolders(outlook);
        }
        finally
        {
          if (outlook != null)
          {
            Release(outlook);
          }
        }
      }

      /// <summary>
      /// Lists the calendar folders of the given Outlook application object.
      /// </summary>
      public static List<OutlookCalendarFolder> GetAllCalendarFolders(object outlook)
      {
        // The session's Folders collection holds the top-level folders, which fill walks down
        // from.
        var ns = Invoke(outlook, "Session", BindingFlags.GetProperty);
        var root = Invoke(ns, "Folders", BindingFlags.GetProperty);

        var folders = new List<OutlookCalendarFolder>();
        fill(folders, "", root, 0);
        Release(ns);
        Release(root);

        return folders;
      }

      /// <summary>
      /// Walks a Folders collection with GetFirst and GetNext and records each folder whose
      /// DefaultItemType is 1, using a backslash-joined path such as "Top\Calendar\Team". It
      /// descends into every folder at depths 0 and 1, but below that only into folders of item
      /// type 1, so a calendar inside a non-calendar folder at depth 2 or deeper is not found.
      /// </summary>
      private static void fill(List<OutlookCalendarFolder> folders, string path, object parentFolders, int depth)
      {
        var subFolder = Invoke(parentFolders, "GetFirst", BindingFlags.InvokeMethod, null);
        while (subFolder != null)
        {
          try
          {
            var subFolderItemType = Invoke(subFolder, "DefaultItemType", BindingFlags.GetProperty);
            var name = Invoke(subFolder, "Name", BindingFlags.GetProperty);
            var id = Invoke(subFolder, "EntryID", BindingFlags.GetProperty);
            string subpath = string.IsNullOrEmpty(path) ? Convert.ToString(name) : path + "\\" + name;

            if ((int)subFolderItemType == 1)
            {
              folders.Add(new OutlookCalendarFolder
              {
                Name = subpath,
                Id = Convert.ToString(id)
              });
            }

            var subFolders = Invoke(subFolder, "Folders", BindingFlags.GetProperty);
            if ((int)subFolderItemType == 1 || depth <= 1)
            {
              fill(folders, subpath, subFolders, depth + 1);
            }
            Release(subFolders);
          }
          catch (Exception e)
          {
            Trace.WriteLine(e);
          }
          finally
          {
            Release(subFolder);
            subFolder = Invoke(parentFolders, "GetNext", BindingFlags.InvokeMethod, null);
          }
        }
      }

      /// <summary>
      /// Releases an object of Outlook's COM object model; objects that are not COM objects hold nothing to release.
      /// </summary>
      private static void Release(object o)
      {
        if (Marshal.IsComObject(o))
        {
          Marshal.ReleaseComObject(o);
        }
      }

      /// <summary>
      /// Calls a property or method by name on the object's runtime type, which for COM objects
      /// goes through late binding, so no Outlook interop types are needed.
      /// </summary>
      private static object Invoke(object target, string name, BindingFlags flags, params object[] args)
      {
        return target.GetType().InvokeMember(name, flags, null, target, args);
      }
  }
}
