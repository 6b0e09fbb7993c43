/*
 * Holds an activity's data in private fields behind Get/Set method pairs, plus a dictionary of
 * extra string data by key. A new activity can merge with the same activity and is locatable until
 * these flags are set otherwise.
 */
using System;
using System.Collections.Generic;
using Oblatix.CyveTor.Plugins.Groups;

namespace Oblatix.CyveTor.Plugins.Activities
{
    /// <summary>
    /// A span of time on a timeline, with its text, its group and the id it has at its source.
    /// </summary>
    public class Activity
    {
        /// <summary>
        /// The dictionary has no comparer, so keys match case-sensitively and ordinally, and a null
        /// key throws in both accessors.
        /// </summary>
        private readonly Dictionary<string, string> additionalData = new Dictionary<string, string>();
        private string sourceId;
        private string title;
        private string description;
        private Group group;
        /// <summary>
        /// Until set, start and end are DateTime.MinValue.
        /// </summary>
        private DateTime startTime;
        private DateTime endTime;
        private bool canMergeWithSame = true;
        private bool locatable = true;

        public string GetSourceId() { return sourceId; }
        public void SetSourceId(string value) { sourceId = value; }

        public string GetTitle() { return title; }
        public void SetTitle(string value) { title = value; }

        public string GetDescription() { return description; }
        public void SetDescription(string value) { description = value; }

        public Group GetGroup() { return group; }
        public void SetGroup(Group value) { group = value; }

        public DateTime GetStartTime() { return startTime; }
        public void SetStartTime(DateTime value) { startTime = value; }

        public DateTime GetEndTime() { return endTime; }
        public void SetEndTime(DateTime value) { endTime = value; }

        public bool GetCanMergeWithSame() { return canMergeWithSame; }
        public void SetCanMergeWithSame(bool value) { canMergeWithSame = value; }

        /// <summary>
        /// False for activities with no real start or end time, such as all-day meetings.
        /// </summary>
        public bool GetLocatable() { return locatable; }
        public void SetLocatable(bool value) { locatable = value; }

        public string GetAdditionalData(string key)
        {
            string value;
            // A missing key gives null, the same as a key stored with a null value.
            return additionalData.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>
        /// Setting an existing key replaces its value instead of throwing.
        /// </summary>
        public void SetAdditionalData(string key, string value) { additionalData[key] = value; }
    }
}
