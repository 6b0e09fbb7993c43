using System;

namespace Shared.Storage.Databases
{
    /// <summary>
    /// A column by name, with its CLR type taken from the generic argument of Create.
    /// </summary>
    public class DbColumn
    {
        public string Name { get; }

        public Type Type { get; }

        private DbColumn(string name, Type type)
        {
            Name = name;
            Type = type;
        }

        public static DbColumn Create<T>(string name)
        {
            return new DbColumn(name, typeof(T));
        }
    }
}
