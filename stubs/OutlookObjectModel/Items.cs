// Part of the stand-in for Outlook's object model (see Application.cs): a folder's items.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace OutlookObjectModel
{
    public class Items : List<AppointmentItem>
    {
        private int position;

        /// <summary>
        /// Only copied to Restrict results; occurrences are never expanded, unlike Outlook, which
        /// lists each occurrence when sorted by [Start].
        /// </summary>
        public bool IncludeRecurrences { get; set; }

        public void Sort(string property, bool descending)
        {
            var sorted = (descending ? this.OrderByDescending(i => Value(i, property)) : this.OrderBy(i => Value(i, property))).ToList();
            Clear();
            AddRange(sorted);
        }

        /// <summary>
        /// The items matching a filter such as "[Start] &lt;= '12/14/2026 5:00 PM' AND [End] &gt;= '12/14/2026 8:00 AM'",
        /// dates written in the current culture.
        /// </summary>
        public Items Restrict(string filter)
        {
            var conditions = filter.Split(new[] { " AND " }, StringSplitOptions.None)
                .Select(c => Regex.Match(c.Trim(), @"^\[(\w+)\]\s*(<=|>=|<>|<|>|=)\s*'(.*)'$"))
                .ToList();
            if (conditions.Any(c => !c.Success))
                throw new ArgumentException("Cannot read the filter " + filter);
            var result = new Items { IncludeRecurrences = IncludeRecurrences };
            result.AddRange(this.Where(i => conditions.All(c => Holds(i, c.Groups[1].Value, c.Groups[2].Value, c.Groups[3].Value))));
            return result;
        }

        public AppointmentItem GetFirst()
        {
            position = 0;
            return GetNext();
        }

        public AppointmentItem GetNext()
        {
            return position < Count ? this[position++] : null;
        }

        private static IComparable Value(AppointmentItem item, string property)
        {
            return (IComparable)typeof(AppointmentItem).GetProperty(property.Trim('[', ']')).GetValue(item);
        }

        private static bool Holds(AppointmentItem item, string property, string op, string text)
        {
            var value = Value(item, property);
            var other = value is DateTime ? (IComparable)DateTime.Parse(text, CultureInfo.CurrentCulture) : text;
            var comparison = value.CompareTo(other);
            switch (op)
            {
                case "<=": return comparison <= 0;
                case ">=": return comparison >= 0;
                case "<": return comparison < 0;
                case ">": return comparison > 0;
                case "<>": return comparison != 0;
                default: return comparison == 0;
            }
        }
    }
}
