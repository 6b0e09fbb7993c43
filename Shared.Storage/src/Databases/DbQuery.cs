namespace Shared.Storage.Databases
{
    public class DbQuery
    {
        public string Sql { get; }

        public DbQueryParameter[] Parameters { get; }

        private DbQuery(string sql, DbQueryParameter[] parameters)
        {
            Sql = sql;
            // Passing null for the parameters gives an empty array, so Parameters is never null.
            Parameters = parameters ?? new DbQueryParameter[0];
        }

        public static DbQuery Create(string sql, params DbQueryParameter[] parameters)
        {
            return new DbQuery(sql, parameters);
        }
    }
}
