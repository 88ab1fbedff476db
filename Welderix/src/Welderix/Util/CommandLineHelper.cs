using System.Collections.Generic;
using System;

namespace Welderix.Util {

public class CommandLineHelper{
	/* Hash to keep all arguments in. */
	Dictionary<string, string> Arguments;

	/// <summary>
	/// Builds the switch table once from the process command line, whose first entry is the program
	/// path. Throws if any argument is an empty string, since each one is indexed at position 0.
	/// </summary>
	public CommandLineHelper() {
        Arguments = new Dictionary<string, string>();

        // A value that itself starts with '-' is read as the next flag, so "-n -5" stores "-n" as
        // "true" and "-5" as a flag.
        string[] CommandLine = System.Environment.GetCommandLineArgs();

        //Loop through cmdline to parse
        for (int i = 0; i < CommandLine.Length - 1; ++i) {

            /* Flag followed by a value...  -arg foo */
            if (CommandLine[i][0] == '-' && CommandLine[i + 1][0] != '-')
                Arguments[CommandLine[i]] = CommandLine[i + 1];
            /* Flag on its own...  -arg */
            else if (CommandLine[i][0] == '-')
                Arguments[CommandLine[i]] = "true";
        }

        /* Last argument might be a flag on its own. */
        if (CommandLine[CommandLine.Length - 1][0] == '-')
            Arguments[CommandLine[CommandLine.Length - 1]] = "true";
    }

    /* Return string value for arg, or init. */
    public string GetString(string arg, string init) {
        return Arguments.ContainsKey(arg) ? Arguments[arg] : init;
    }
    /* Return int value for arg, or init. */
    public int GetInt(string arg, int init) {
        // Throws on a non-numeric value, including "true" for a flag given without a value.
        return Arguments.ContainsKey(arg) ? int.Parse(Arguments[arg]) : init;
    }
    /* Return boolean value for arg, or init. */
    public bool GetBool(string arg, bool init) {
        // A bare flag stores "true", which parses. A value such as "yes" or "1" throws.
        return Arguments.ContainsKey(arg) ? bool.Parse(Arguments[arg]) : init;
    }
}

}
