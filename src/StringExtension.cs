public static class StringExtension
{
    /// <summary>
    /// The text with its first letter in upper case.
    /// </summary>
    public static string ToFirstUpper(this string text)
    {
        if (text.Length == 0)
            return text;
        return char.ToUpper(text[0]) + text.Substring(1);
    }
}
