using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DFPBridge;

namespace CalriTra
{
    /// <summary>
    /// Values and helpers shared by the app: remembered values are kept as string values in the
    /// registry under HKEY_CURRENT_USER\Software\APP_NAME; scan results come from the bridge's files
    /// in the temp folder.
    /// </summary>
    public static class Common
    {
        public const string APP_NAME = "One Click Driver";
        public const string APP_VERSION = "1.0.0";
        public const string HEADER_AUTH_VALUE = "Bearer AUTH_TOKEN_PLACEHOLDER";
        public const string HASHKEYVALUE = "HASH_SALT_PLACEHOLDER";

        public const string SCHEDULE_NONE = "none";
        public const string SCHEDULE_ONCE = "once";
        public const string SCHEDULE_WEEKLY = "weekly";

        public const string TASK_NAME_ALERT1 = "OCDAlert1";
        public const string TASK_NAME_ALERT2 = "OCDAlert2";
        public const string TASK_NAME_ALERT3 = "OCDAlert3";
        private const string TASK_NAME_STARTUP = "OCDStartup";
        private const string TASK_NAME_SCAN = "OCDScan";

        public const int WHITELIST_CLEAR_HOURS = 24;

        public const string DRIVER_STATUS_OUTOFDATE = "OUT_OF_DATE";
        public const string DRIVER_STATUS_UPDATED = "UPDATED";

        private static readonly string URL_CATEGORIES = ServiceUrl.Of("https://www.driver-api.example/api/parent-categories");

        private const string RUN_KEY = "Software\\Microsoft\\Windows\\CurrentVersion\\Run";
        private const string REQUEST_FILE = "DriverDataRequest.txt";
        private const string RESULTS_FILE = "DriverResultsNew.txt";

        public static List<string> mlstWhitelist = new List<string>();
        public static string mDFPError = "";
        public static int mLeftX = 0;
        public static int mTopY = 0;
        public static string scanCount = "0";

        private static bool mWhitelistLoaded = false;

        ////////////////      REGISTRY

        // The scan thread and the window both read and write the values; Mono's registry
        // is not safe for that without a lock.
        private static readonly object registryLock = new object();

        /// <summary>
        /// Values are written as strings by setValue, and a missing value gives defaultValue. A
        /// value of any other registry type would make this cast throw. CreateSubKey also creates
        /// the app key on first read.
        /// </summary>
        private static string getValue(string name, string defaultValue = "")
        {
            lock (registryLock)
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\" + APP_NAME))
            {
                return (string)key.GetValue(name, defaultValue);
            }
        }

        private static void setValue(string name, string value)
        {
            lock (registryLock)
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\" + APP_NAME))
            {
                // A null is stored as "", so values written here never read back as null.
                key.SetValue(name, value ?? "");
            }
        }

        ////////////////      SETTINGS

        public static SETTINGS getSettings()
        {
            SETTINGS s;
            string stored = getValue("settings");
            // An empty stored value means settings were never saved, so these defaults apply.
            if (stored != "")
            {
                s = JsonConvert.DeserializeObject<SETTINGS>(stored);
            }
            else
            {
                s = new SETTINGS
                {
                    systemDevices = "1", unplugged = "0", onlyManu = "0",
                    scheduleType = SCHEDULE_NONE, scanDate = "", scanTime = "",
                    mon = "0", tue = "0", wed = "0", thu = "0", fri = "0", sat = "0", sun = "0",
                    weekTime = "", minimizeOnClose = "1", runAtStartup = "1", whitelist = "",
                    fv6mFlag = "0", fv6mStartDate = "", fv6m5MonthsShown = "", fv6m5Months1WeekShown = "",
                    fv6m5Months2WeekShown = "", fv6m5Months3WeekShown = "", fv6m5Months4WeekShown = "0"
                };
            }

            // The whitelist string is read into mlstWhitelist only once per process. Later calls
            // keep the in-memory list, and saveSettings writes that list back.
            if (!mWhitelistLoaded)
            {
                mWhitelistLoaded = true;
                mlstWhitelist = (s.whitelist ?? "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }
            return s;
        }

        public static void saveSettings(SETTINGS s)
        {
            // Whatever whitelist the caller put in s is replaced by mlstWhitelist.
            s.whitelist = string.Join(",", mlstWhitelist);
            setValue("settings", JsonConvert.SerializeObject(s));
        }

        ////////////////      REMEMBERED VALUES

        public static SCANCOUNT getScanCounts()
        {
            SCANCOUNT c;
            // A missing value counts as 0. A stored value that is not a whole number makes
            // Convert.ToInt32 throw FormatException.
            c.uptoDate = Convert.ToInt32(getValue("upToDate", "0"));
            c.outOfDate = Convert.ToInt32(getValue("outOfDate", "0"));
            c.missing = Convert.ToInt32(getValue("missing", "0"));
            return c;
        }

        public static void updateCounts(int upToDate, int outOfDate, int missing)
        {
            setValue("upToDate", upToDate.ToString());
            setValue("outOfDate", outOfDate.ToString());
            setValue("missing", missing.ToString());
        }

        /// <summary>
        /// Gives "Never" until a scan date has been stored.
        /// </summary>
        public static string getLastScanDate() { return getValue("lastScanDate", "Never"); }
        public static void updateLastScanDate(string s) { setValue("lastScanDate", s); }
        public static string getCatCounts() { return getValue("catCounts"); }
        public static void updateCatCounts(string s) { setValue("catCounts", s); }
        public static string getWhiteListOn() { return getValue("whiteListOn"); }
        public static void updateWhiteLastOn(string s) { setValue("whiteListOn", s); }
        public static string getLastBroadcastId() { return getValue("broadcastId"); }
        public static void updateBroadcastId(string s) { setValue("broadcastId", s); }
        public static string getTIDValue() { return getValue("tid"); }

        ////////////////      REGISTRATION

        public static REGISTRATION getRegistration()
        {
            REGISTRATION r;
            r.email = getValue("email");
            r.key = getValue("key");
            r.hash = getValue("hash");
            r.regdOn = getValue("regdOn");
            r.expiresOn = getValue("expiresOn");
            return r;
        }

        public static void setRegistration(string email, string key, string hashkey)
        {
            setValue("email", email);
            setValue("key", key);
            // The stored hash is 64 lowercase hex characters over email, key and hashkey joined
            // with no separator.
            setValue("hash", sha256_hash(email + key + hashkey));
            // Both dates are yyyy-MM-dd, and the expiry is one calendar year after the day of
            // registration.
            setValue("regdOn", DateTime.Today.ToString("yyyy-MM-dd"));
            setValue("expiresOn", DateTime.Today.AddYears(1).ToString("yyyy-MM-dd"));
        }

        public static void clearRegistration()
        {
            // The values are set to "" rather than deleted, so getValue gives "" here, not its
            // default.
            foreach (string name in new string[] { "email", "key", "hash", "regdOn", "expiresOn" })
            {
                setValue(name, "");
            }
        }

        public static string sha256_hash(string value)
        {
            using (SHA256 hash = SHA256.Create())
            {
                byte[] bytes = hash.ComputeHash(Encoding.UTF8.GetBytes(value));
                // "x2" gives two lowercase hex digits per byte, so 32 bytes of SHA-256 become 64
                // characters.
                return string.Concat(bytes.Select(b => b.ToString("x2")));
            }
        }

        ////////////////      SYSTEM

        public static SYSTEMINFO getSysInfo()
        {
            SYSTEMINFO info = new SYSTEMINFO();
            info.osName = Environment.OSVersion.VersionString;
            info.osArch = Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit";
            info.osServicePack = Environment.OSVersion.ServicePack;
            info.machineName = Environment.MachineName;
            return info;
        }

        public static string getMacId()
        {
            // Takes the first interface that is up and not loopback, in the order the system lists
            // them. Gives "" when there is none.
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                {
                    return nic.GetPhysicalAddress().ToString();
                }
            }
            return "";
        }

        public static string getIPAddress()
        {
            try
            {
                // Only an IPv4 address is taken. Any lookup failure gives "".
                IPAddress ip = Dns.GetHostAddresses(Dns.GetHostName()).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
                return ip == null ? "" : ip.ToString();
            }
            catch (Exception)
            {
                return "";
            }
        }

        ////////////////      START-UP AND TASKS

        public static void runOnStartup(string name, string path)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RUN_KEY))
            {
                // The path is quoted so that a path with spaces still runs from the Run key.
                key.SetValue(name, "\"" + path + "\"");
            }
        }

        public static void removeRunOnStartup(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RUN_KEY))
            {
                // false: a value that is not there is not an error.
                key.DeleteValue(name, false);
            }
        }

        private static string appCommand(string arg)
        {
            // Gives /TR "\"<exe path>\" <arg>". The inner quotes keep an exe path with spaces as
            // one token for schtasks.
            return "/TR \"\\\"" + Application.ExecutablePath + "\\\" " + arg + "\"";
        }

        public static void createTaskForStartup()
        {
            // /F replaces an existing task of the same name, so calling this again does not fail.
            runTaskScheduler("/Create /F /TN " + TASK_NAME_STARTUP + " " + appCommand("-silentscan") + " /SC ONLOGON");
        }

        public static void createTaskForStartupWithDelay(int minutes, string name, string arg)
        {
            // schtasks wants the delay as mmmm:ss, so 5 minutes becomes "0005:00".
            runTaskScheduler("/Create /F /TN " + name + " " + appCommand(arg) + " /SC ONLOGON /DELAY " + minutes.ToString("0000") + ":00");
        }

        public static void createTaskForIdle(string name, string arg)
        {
            // /I 10: the task runs after 10 minutes of idle time.
            runTaskScheduler("/Create /F /TN " + name + " " + appCommand(arg) + " /SC ONIDLE /I 10");
        }

        public static void createTaskOnce(string date, string time)
        {
            // The date must be yyyy-MM-dd, or ParseExact throws FormatException. It is passed to
            // schtasks as MM/dd/yyyy; the time is passed unchanged.
            string sd = DateTime.ParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture).ToString("MM/dd/yyyy");
            runTaskScheduler("/Create /F /TN " + TASK_NAME_SCAN + " " + appCommand("-scan") + " /SC ONCE /SD " + sd + " /ST " + time);
        }

        public static void createTaskWeekly(string time, bool sun, bool mon, bool tue, bool wed, bool thu, bool fri, bool sat)
        {
            string[] names = { "SUN", "MON", "TUE", "WED", "THU", "FRI", "SAT" };
            bool[] flags = { sun, mon, tue, wed, thu, fri, sat };
            // The day names follow the flags in order, so sun and wed give "SUN,WED".
            string days = string.Join(",", names.Where((n, i) => flags[i]));
            runTaskScheduler("/Create /F /TN " + TASK_NAME_SCAN + " " + appCommand("-scan") + " /SC WEEKLY /D " + days + " /ST " + time);
        }

        public static void deleteTask()
        {
            deleteTaskByName(TASK_NAME_SCAN);
        }

        public static void deleteTaskByName(string name)
        {
            runTaskScheduler("/Delete /F /TN " + name);
        }

        /// <summary>
        /// Blocks until schtasks exits. A failure to start is swallowed and the exit code is not
        /// read, so callers cannot tell whether the task changed.
        /// </summary>
        private static void runTaskScheduler(string arguments)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("schtasks.exe", arguments);
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            try
            {
                using (Process process = Process.Start(startInfo))
                {
                    process.WaitForExit();
                }
            }
            catch (Exception)
            {
            }
        }

        ////////////////      SCAN RESULTS

        public static void checkForFiles()
        {
            string appDir = AppDomain.CurrentDomain.BaseDirectory;
            string tempPath = Path.GetTempPath();
            foreach (string name in new string[] { "DFPBridge.exe", "DFPBridge.exe.config", "Newtonsoft.Json.dll" })
            {
                // Copies only when the temp folder lacks the file, so a copy already there is
                // never replaced. GetTempPath ends with a separator, so plain concatenation is
                // used.
                if (File.Exists(Path.Combine(appDir, name)) && !File.Exists(tempPath + name))
                {
                    File.Copy(Path.Combine(appDir, name), tempPath + name);
                }
            }
        }

        public static bool areFilesMissing()
        {
            string tempPath = Path.GetTempPath();
            return !File.Exists(tempPath + REQUEST_FILE) || !File.Exists(tempPath + RESULTS_FILE);
        }

        public static ArrayList callDFPBridge()
        {
            string tempPath = Path.GetTempPath();
            try
            {
                // Deleting the old results first means the parse below reads this run's results,
                // or the request file if the bridge wrote none. File.Delete does nothing when the
                // file is absent.
                File.Delete(tempPath + RESULTS_FILE);
                mDFPError = "";
                // Wait blocks the calling thread until the bridge is done. A fault inside it
                // arrives as an exception caught below.
                new DFPBridge.DFPBridge().getDriverList(scanCount, "PRODUCT_ID_PLACEHOLDER").Wait();
                if (File.Exists(tempPath + "DFPError.txt"))
                {
                    mDFPError = File.ReadAllText(tempPath + "DFPError.txt");
                }

                ArrayList report = parseReportNew(tempPath + REQUEST_FILE, tempPath + RESULTS_FILE);
                // Only the out-of-date count comes from this scan. The up-to-date and missing
                // counts are stored as 0.
                updateCounts(0, report.Cast<DriverItem>().Count(d => d.status == DRIVER_STATUS_OUTOFDATE), 0);
                return report;
            }
            catch (Exception e)
            {
                mDFPError = e.Message;
                // Null on any failure, with the message in mDFPError.
                return null;
            }
        }

        public static ArrayList parseReportNew(string inputFile, string outputFileNew)
        {
            // The results file wins. The request file is read only when no results exist.
            string file = File.Exists(outputFileNew) ? outputFileNew : inputFile;
            return new ArrayList(JsonConvert.DeserializeObject<List<DriverItem>>(File.ReadAllText(file)));
        }

        private static IEnumerable<DriverItem> lastOutdatedDrivers()
        {
            string tempPath = Path.GetTempPath();
            // Re-reads the files on every call, so it always reflects the last scan on disk.
            return parseReportNew(tempPath + REQUEST_FILE, tempPath + RESULTS_FILE).Cast<DriverItem>()
                .Where(d => d.status == DRIVER_STATUS_OUTOFDATE);
        }

        public static List<REPORTITEM> getReport()
        {
            List<REPORTITEM> report = new List<REPORTITEM>();
            foreach (DriverItem d in lastOutdatedDrivers())
            {
                report.Add(new REPORTITEM { cat = d.driverClass, name = d.deviceName, driverKey = d.hardwareID, stat = d.status, oldDate = d.driverDate, newDate = d.latestDate });
            }
            return report;
        }

        public static ArrayList getCatBreakup()
        {
            ArrayList cats = new ArrayList();
            try
            {
                // Device IDs are sent as one comma-separated string.
                string ids = string.Join(",", lastOutdatedDrivers().Select(d => d.deviceID));
                using (WebClient client = new WebClient())
                {
                    client.Headers.Add("Content-Type", "application/json");
                    client.Headers.Add("Authorization", HEADER_AUTH_VALUE);
                    JObject resp = JObject.Parse(client.UploadString(URL_CATEGORIES, JsonConvert.SerializeObject(new { hardware_id = ids })));
                    // A missing or non-boolean "success" throws. That failure, like any network or
                    // parse failure, ends in an empty list.
                    if ((bool)resp["success"])
                    {
                        cats.AddRange(resp["categories"].ToObject<List<CategoryItem>>());
                    }
                }
            }
            catch (Exception)
            {
            }
            return cats;
        }

        public static string wlDriverItemToJSON(DriverItemForWL item)
        {
            return JsonConvert.SerializeObject(item);
        }
    }
}
