namespace Shared.Storage.Databases
{
    /// <summary>
    /// A named query parameter, written in SQL as @Name.
    /// </summary>
    public class DbQueryParameter
    {
        public string Name { get; }

        public object Value { get; }

        public DbQueryParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public static DbQueryParameter Create(string name, object value)
        {
            return new DbQueryParameter(name, value);
        }
    }
}
