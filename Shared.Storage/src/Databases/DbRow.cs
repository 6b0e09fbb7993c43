namespace Shared.Storage.Databases
{
    /// <summary>
    /// The values of one row, in the order of the table's columns.
    /// </summary>
    public class DbRow
    {
        public object[] Values { get; }

        public DbRow(params object[] values)
        {
            Values = values;
        }

        public static DbRow Create(params object[] values)
        {
            return new DbRow(values);
        }
    }
}
