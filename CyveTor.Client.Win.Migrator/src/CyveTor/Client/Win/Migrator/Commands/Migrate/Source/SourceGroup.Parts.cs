using System.Collections.Generic;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceGroup
    {
        /// <summary>
        /// The group's folder, under the name the timeline code reads it by.
        /// </summary>
        public int? ParentGroupId => FolderId;

        /// <summary>
        /// Splits a group into the parts a storage path is made of: its key, its name, the folder
        /// path it lies under and its tag keys as attributes.
        /// </summary>
        public static void GetParts(string path, SourceGroup group, out string key, out string name, out string folder, out KeyValuePair<string, object>[] attributes)
        {
            key = group.Key;
            name = group.Name;
            folder = path;
            attributes = new[] { new KeyValuePair<string, object>("TagKeys", group.TagKeys) };
        }
    }

    public partial class SourceFolder
    {
        /// <summary>
        /// Splits a folder into the path token under the given path, its key and its name.
        /// </summary>
        public static void GetParts(string path, SourceFolder folder, out string pathToAppend, out string key, out string regularName)
        {
            key = folder.Key;
            regularName = folder.Name;
            pathToAppend = path == null ? folder.Key : path + "/" + folder.Key;
        }
    }
}
