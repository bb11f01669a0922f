using System;
using System.Windows.Forms;

namespace RTD
{
    internal static class Program
    {
        /// <summary>
        /// RTD.exe url path message [par]: downloads url to path in the temp folder, runs it, then
        /// starts the app with par.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1(args[0], args[1], args[2], args.Length > 3 ? args[3] : null));
        }
    }
}
