using System;

namespace DFPBridge
{
    internal static class Program
    {
        /// <summary>
        /// DFPBridge.exe hardwareId outputFile: writes the service's device details for the
        /// hardware ID into outputFile in the temp folder.
        /// </summary>
        static void Main(string[] args)
        {
            Console.WriteLine(new DFPBridge().fixDriverNew(args[1], args[0]));
        }
    }
}
