public static class Constants
{
    /// <summary>
    /// Table file lines are key=value.
    /// </summary>
    public const string SEPARATOR = "=";
    /// <summary>
    /// Table files are split on these characters.
    /// </summary>
    public const string txt_newline = "\r\n";
    /// <summary>
    /// The line-break control code of the second line-breaking layout.
    /// </summary>
    public const string NEWLINE = "(LINE)";
}
