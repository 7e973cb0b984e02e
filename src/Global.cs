/// <summary>
/// Program-wide static switches; Debug enables console notes on forced end-of-entry line breaks.
/// </summary>
public class Global
{
    public static bool Verbose = false;
    public static bool Debug = false;
}
