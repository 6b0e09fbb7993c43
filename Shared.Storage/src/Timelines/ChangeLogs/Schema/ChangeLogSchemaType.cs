using System;

namespace Shared.Storage.Timelines.ChangeLogs.Schema
{
    public class ChangeLogSchemaType
    {
        public string Name { get; }

        public Version Version { get; }

        public ChangeLogSchemaType(string name, Version version)
        {
            Name = name;
            Version = version;
        }
    }
}
