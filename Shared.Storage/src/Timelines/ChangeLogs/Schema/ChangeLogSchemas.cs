/*
 * Defines four fixed change-log schemas that differ only in the name Create weaves into them: a
 * versioned schema type, a "<name>.timeline" file name and the name itself, each with the same
 * four entity schemas.
 */
using System;

namespace Shared.Storage.Timelines.ChangeLogs.Schema
{
    public static class ChangeLogSchemas
    {
        public static readonly ChangeLogSchema Document = Create("Document");

        public static readonly ChangeLogSchema ComputerUsage = Create("ComputerUsage");

        public static readonly ChangeLogSchema Application = Create("Application");

        public static readonly ChangeLogSchema Tag = Create("Tag");

        /// <summary>
        /// Static initializers run in textual order, so this array must stay below the four fields
        /// it lists; moved above them, it would hold four nulls.
        /// </summary>
        public static readonly ChangeLogSchema[] All = { Document, ComputerUsage, Application, Tag };

        /// <summary>
        /// Folders and groups are keyed by their key, group lists by the ids of their groups;
        /// activities have no key.
        /// </summary>
        private static ChangeLogSchema Create(string name)
        {
            return new ChangeLogSchema(
                new ChangeLogSchemaType("CyveTor/" + name, new Version(1, 0)),
                name + ".timeline",
                name,
                new EntitySchema(EntityTypes.Folder, "Key"),
                new EntitySchema(EntityTypes.Group, "Key"),
                new EntitySchema(EntityTypes.GroupList, "GroupIds"),
                new EntitySchema(EntityTypes.Activity, null));
        }
    }
}
