using System;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;

namespace CalriTra
{
    internal static class Program
    {
        static Mutex mutex;
        private const string APP_NAME = "One Click Driver";
        const string WINDOW_NAME = "One Click Driver";

        /// <summary>
        ///  The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            bool createdNew;

            // Owning the named mutex marks this process as the single running copy; createdNew is
            // false when another copy already holds "OCD", and every second-launch branch below
            // keys off that flag.
            mutex = new Mutex(true, "OCD", out createdNew);
            ApplicationConfiguration.Initialize();

            string cmdLine = "";

            if (args.Length > 0)
            {
                cmdLine = args[0];

                // The alert and scan switches come from scheduled launches, and any other first
                // argument is treated as a plain launch.
                if(cmdLine == "-alert1" || cmdLine == "-alert2" || cmdLine == "-alert3" || cmdLine == "-scan")
                {
                    // we are in screen saver mode
                    string tempDir = System.IO.Path.GetTempPath();
                    string didFileName = "";

                    if (cmdLine == "-alert1")
                    {
                        didFileName = "alert1.dup";
                    }

                    if (cmdLine == "-alert2")
                    {
                        didFileName = "alert2.dup";
                    }

                    if (cmdLine == "-alert3")
                    {
                        didFileName = "alert3.dup";
                    }

                    if (cmdLine == "-scan")
                    {
                        didFileName = "scan.dup";
                    }

                    // Only reachable with one of the four known switches, so a name is always set
                    // here; the check guards the path join against an empty name.
                    if(didFileName != "")
                    {
                        // create the file that tells the app the screensaver wants something
                        didFileName = tempDir + didFileName;
                        // The signal file is written before the instance check, so a running copy
                        // finds it even though this process exits; if this is the first copy, the
                        // file stays for frmMain to see.
                        System.IO.File.WriteAllText(didFileName, cmdLine);
                    }
                    
                    if (createdNew == false)
                    {
                        // an instance is already running - it picks up the file, so exit
                        return;
                    }
                }
                else
                {
                    // the call was not with a screensaver command
                    if (createdNew == false)
                    {
                        // Opening the existing mutex does not take ownership; this process exits
                        // right after without waiting on it.
                        Mutex mutexInclude = Mutex.OpenExisting("OCD");

                        // create a tmp file so that the running app knows to restore itself
                        // this is for situations where the app is running and the user clicks on 
                        // the app's icon, but the app is minimized

                        createNotifFile();

                        // A second copy never shows a window; the running copy is left to react to
                        // the restore file.
                        return;
                    }
                }
            }
            else
            {
                if (createdNew == false)
                {
                    Mutex mutexInclude = Mutex.OpenExisting("OCD");

                    // create a tmp file so that the running app knows to restore itself
                    // this is for situations where the app is running and the user clicks on 
                    // the app's icon, but the app is minimized
                    createNotifFile();

                    return;
                }
            }

            string mainArg = "";
            if (args.Length > 0) mainArg = args[0];

            // To customize application configuration such as set high DPI settings or default font,
            // see https://aka.ms/applicationconfiguration.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            bool showSplash = true;
            if (args.Length > 0)
            {
                // Scheduled alert and scan launches skip the splash so they go straight to the
                // main window with their switch.
                if(mainArg == "-alert1" || mainArg == "-alert2" || mainArg == "-alert3" || mainArg == "-scan")
                {
                    showSplash = false;
                }
            }

            if (showSplash == true)
            {
                // show splash screen
                frmSplash splash = new frmSplash();
                // ShowDialog blocks until the splash closes, so the main window only starts after
                // it.
                splash.ShowDialog();
            }

            // The first argument, or an empty string, is passed on so frmMain can tell which
            // switch started it.
            Application.Run(new frmMain(mainArg));
            // Keeps the mutex object reachable until the message loop ends, so it is not collected
            // and released while the main window is still open.
            GC.KeepAlive(mutex);
        }

        /// <summary>
        /// Writes restore.dup in the user's temp folder, overwriting any earlier copy, to ask the
        /// running copy to restore its window.
        /// </summary>
        private static void createNotifFile()
        {
            string tempDir = System.IO.Path.GetTempPath();
            string didFileName = tempDir + "restore.dup";
            System.IO.File.WriteAllText(didFileName, "restore");
        }
    }

    /// <summary>
    /// Holds driver details as strings, including the latest version and date alongside the
    /// installed ones.
    /// </summary>
    public struct DRIVERITEM
    {
        public string deviceName;
        public string friendlyName;
        public string manufacturer;
        public string driverVersion;
        public string driverDate;
        public string hardwareID;
        public string deviceID;
        public string status;
        public string latestVersion;
        public string latestDate;
    };

    /// <summary>
    /// Running totals of out-of-date, missing and up-to-date drivers from a scan.
    /// </summary>
    public struct SCANCOUNT
    {
        public int outOfDate;
        public int missing;
        public int uptoDate;
    }
    public struct REGISTRATION
    {
        public string email;
        public string key;
        public string hash;
        public string regdOn;
        public string expiresOn;
    };

    public struct REPORTITEM
    {
        public string cat;
        public string name;
        public string driverKey;
        public string stat;
        public string oldDate;
        public string newDate;
        public string categoryId;
        public string catDisp;
        public string desc;
        public string imagePath;
        public bool isCategory;
    }

    public struct SYSTEMINFO
    {
        public string osName;
        public string osArch;
        public string osServicePack;
        public string totalRAM;
        public string cpuName;
        public string machineName;
    }

    /// <summary>
    /// Every setting is kept as a string, including the day-of-week flags and the startup and close
    /// options.
    /// </summary>
    public struct SETTINGS
    {
        public string systemDevices;
        public string unplugged;
        public string onlyManu;
        public string scheduleType;
        public string scanDate;
        public string scanTime;
        public string mon;
        public string tue;
        public string wed;
        public string thu;
        public string fri;
        public string sat;
        public string sun;
        public string weekTime;
        public string minimizeOnClose;
        public string runAtStartup;
        public string whitelist;
        public string fv6mFlag;
        public string fv6mStartDate;
        public string fv6m5MonthsShown;
        public string fv6m5Months1WeekShown;
        public string fv6m5Months2WeekShown;
        public string fv6m5Months3WeekShown;
        public string fv6m5Months4WeekShown;
    }
}
