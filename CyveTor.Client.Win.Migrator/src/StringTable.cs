using System.Globalization;

/// <summary>
/// The string table. Its texts are not in the sources: each id stands for a value made from the id
/// alone, the same id always the same value.
/// </summary>
internal static class StringTable
{
    public static string GetString(int id) => "S" + id.ToString(CultureInfo.InvariantCulture);

    public static string Get(int id) => GetString(id);

    public static string das(int id) => GetString(id);
}

/// <summary>
/// The number table: each id stands for a value made from the id alone.
/// </summary>
internal static class ResourceTables
{
    public static int GetInt(int id) => id;

    public static double GetDouble(int id) => id;
}
