// Stand-in for the vendor installers (driver setups, app update, runtime installer):
// records its own file name and arguments in %TEMP%\stand-ins.log and exits 0.
using System;
using System.IO;
using System.Reflection;

namespace Setup
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string name = Path.GetFileName(Assembly.GetEntryAssembly().Location);
            string line = name + " " + string.Join(" ", args);
            File.AppendAllText(Path.Combine(Path.GetTempPath(), "stand-ins.log"), line + Environment.NewLine);
            return 0;
        }
    }
}
