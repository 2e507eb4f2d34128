// Stand-in for the Windows PowerShell host (not served here; PowerShell 7 on Linux cannot run the module).
// Usage: mono PSRunner.exe <Verb-Noun> [-Name value | -Name:value | positional | -Switch] ...
// Loads the binary module PSModules.dll beside the runner and runs one cmdlet (see CommandHost).
using System;

namespace PSRunner
{
    class Program
    {
        static int Main(string[] args)
        {
            return new CommandHost(Console.Out, Console.Error, Console.In).Run(args);
        }
    }
}
