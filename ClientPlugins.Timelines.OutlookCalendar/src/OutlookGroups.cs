/*
 * Holds a list of Group entities that always includes the current default group once one is set.
 * It maps Outlook colour indices 0–25 to RGB colours and resolves an event's categories string to
 * a group. SetDefaultGroup must run before GetGroup, which throws otherwise. SetDefaultGroup swaps
 * the previous default out of the list for the new one. GetColor hashes a name onto one of the 26
 * palette indices handled by MapOutlookColorToColor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Plugins.Groups;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>
    /// This class represents list of Groups show in OutlookCalendar in MT
    /// </summary>
    public class OutlookGroups : List<Group>
    {
        private Group _defaultGroup;

        /// <summary>
        /// The group to be used as default (when no specific group was assigned to an Outlook event)
        /// </summary>
        public Group DefaultGroup
        {
            get { return _defaultGroup; }
        }

        /// <summary>
        /// Sets the _defaultGroup, removing the previous default group from the list and adding the new one
        /// </summary>
        /// <param name="defaultGroup">The new _defaultGroup</param>
        public void SetDefaultGroup(Group defaultGroup)
        {
            // Before any default is set, _defaultGroup is null and nothing is removed unless the
            // list holds a null entry; Remove drops only the first equal item.
            if (Contains(_defaultGroup))
            {
                Remove(_defaultGroup);
            }

            _defaultGroup = defaultGroup;

            Add(_defaultGroup);
        }

        #region Outlook colors
        //Based on: http://msdn.microsoft.com/en-us/library/office/ff869152%28v=office.15%29.aspx
        public static int MapOutlookColorToColor(int outlookColor)
        {
            // Only indices 0 through 25 have a colour; any other value falls through to the
            // exception below.
            switch (outlookColor)
            {
                case 0:
                    return ColorHelper.FromRgb(215, 174, 251);
                case 1:
                    return ColorHelper.FromRgb(250, 87, 60);
                case 2:
                    return ColorHelper.FromRgb(255, 187, 51);
                case 3:
                    return ColorHelper.FromRgb(255, 247, 141);
                case 4:
                    return ColorHelper.FromRgb(3, 192, 60);
                case 5:
                    return ColorHelper.FromRgb(20, 67, 201);
                case 6:
                    return ColorHelper.FromRgb(179, 220, 241);
                case 7:
                    return ColorHelper.FromRgb(126, 189, 41);
                case 8:
                    return ColorHelper.FromRgb(182, 108, 248);
                case 9:
                    return ColorHelper.FromRgb(244, 67, 54);
                case 10:
                    return ColorHelper.FromRgb(255, 235, 59);
                case 11:
                    return ColorHelper.FromRgb(255, 235, 9);
                case 12:
                    return ColorHelper.FromRgb(123, 82, 15);
                case 13:
                    return ColorHelper.FromRgb(102, 102, 102);
                case 14:
                    return ColorHelper.FromRgb(153, 153, 153);
                case 15:
                    return ColorHelper.FromRgb(204, 204, 204);
                case 16:
                    return ColorHelper.FromRgb(103, 189, 181);
                case 17:
                    return ColorHelper.FromRgb(21, 131, 12);
                case 18:
                    return ColorHelper.FromRgb(43, 43, 219);
                case 19:
                    return ColorHelper.FromRgb(180, 32, 0);
                case 20:
                    return ColorHelper.FromRgb(255, 203, 51);
                case 21:
                    return ColorHelper.FromRgb(177, 161, 0);
                case 22:
                    return ColorHelper.FromRgb(101, 103, 8);
                case 23:
                    return ColorHelper.FromRgb(44, 43, 78);
                case 24:
                    return ColorHelper.FromRgb(126, 120, 224);
                case 25:
                    return ColorHelper.FromRgb(123, 63, 243);
            }
            // Thrown for negative values or values above 25.
            throw new ArgumentOutOfRangeException("outlookColor");
        }

        /// <summary>
        /// A colour of Outlook's palette for a group name: the same name always gets the same colour.
        /// </summary>
        public static int GetColor(string groupName)
        {
            var hash = 0;
            // A null name is treated as empty, giving hash 0 and therefore palette index 0.
            foreach (var c in groupName ?? "")
            {
                // The multiply-by-31 hash wraps silently on overflow because of unchecked, so long
                // names never throw.
                hash = unchecked(hash * 31 + c);
            }
            // Masking with int.MaxValue clears the sign bit, so the remainder is always 0–25. For
            // example "ab" gives 97, then 97*31+98 = 3105, and 3105 % 26 = 11.
            return MapOutlookColorToColor((hash & int.MaxValue) % 26);
        }

        #endregion

        #region Utility
        public Group GetGroup(string categories)
        {
            // Thrown whenever SetDefaultGroup has not yet been called.
            if (DefaultGroup == null)
            {
                throw new NullReferenceException("categories");
            }

            if (string.IsNullOrEmpty(categories))
            {
                return DefaultGroup;
            }

            // Only the first comma-separated category counts, trimmed: "Work, Personal" becomes
            // "Work". A leading comma yields an empty category.
            var category = categories.Split(',').First().Trim();
            // The comparison is an exact, case-sensitive string match against each label in list
            // order, and the first match wins; no match falls back to the default group.
            var groupOrNull = this.FirstOrDefault(x => x.GetLabel() == (category));

            return groupOrNull ?? DefaultGroup;
        }
        #endregion
    }
}
