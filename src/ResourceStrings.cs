// The project's files hide their own strings behind ids. This table is a placeholder: it decodes
// nothing and returns the id's decimal digits, so LookupString(82835) gives "82835".
using System.Globalization;

internal static class ResourceStrings
{
    internal static string LookupString(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
