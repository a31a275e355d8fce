/// <summary>
/// The lookup of the program's hidden strings. It answers "R" followed by the id's digits (a valid
/// resource key and element name), not the hidden text.
/// </summary>
internal static class ResourceStrings
{
    public static string GetString(int id)
    {
        return "R" + id;
    }
}
