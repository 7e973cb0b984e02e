/*
 * Parses the command line and sets the global verbose and debug flags, then builds a MainManager
 * on the project folder and either dumps the script or writes it back to the ROM. Any exception
 * becomes its message on standard error and exit code 1.
 */
using System;
using System.Linq;

public static class Program
{
    const string Usage = "Usage: Spiro dump|write <projectFolder> [--verbose] [--debug]";

    public static int Main(string[] args)
    {
        // Arguments may come in any order, since anything starting with "--" counts as an option.
        var positional = args.Where(a => !a.StartsWith("--")).ToArray();
        var options = args.Where(a => a.StartsWith("--")).ToArray();
        if (positional.Length != 2 || (positional[0] != "dump" && positional[0] != "write") || options.Any(o => o != "--verbose" && o != "--debug"))
        {
            Console.Error.WriteLine(Usage);
            return 1;
        }
        Global.Verbose = options.Contains("--verbose");
        Global.Debug = options.Contains("--debug");
        try
        {
            var mainManager = new MainManager(positional[1]);
            if (positional[0] == "dump")
            {
                mainManager.DumpScript();
            }
            else
            {
                mainManager.WriteScriptToROM();
            }
        }
        catch (Exception e)
        {
            Console.Error.WriteLine(e.Message);
            return 1;
        }
        return 0;
    }
}
