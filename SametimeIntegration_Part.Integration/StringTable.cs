using System.Globalization;

/// <summary>
/// The part's hidden texts (host name, protocol words, registry keys, log texts) are looked up by id
/// in a table that is not in the repository. Without it, the id itself is returned as text, so no
/// lookup finds a real key, host or protocol word.
/// </summary>
internal static class StringTable
{
    public static string Get(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
