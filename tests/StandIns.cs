using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    [CollectionDefinition("stand-ins")]
    public class StandInsCollection : ICollectionFixture<StandIns> { }

    /// <summary>
    /// Starts the stand-in server once for the run, points SERVICE_BASE_URL at it and puts
    /// stubs/bin first on PATH; removes the temp files and registry values the code writes.
    /// </summary>
    public class StandIns : IDisposable
    {
        public static readonly string Temp = Path.GetTempPath();
        /// <summary>
        /// Trimming before appending leaves exactly one trailing slash.
        /// </summary>
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/";
        public static readonly string Root = findRoot();
        public static readonly string Catalogue = Temp + "test-catalogue.json";
        public static string BaseUrl;

        static readonly StringBuilder requests = new StringBuilder();
        static Process server;

        static readonly string[] tempFiles = { "PSDrivers.csv", "DriverDataRequest.txt", "DriverDataResponse.txt",
            "DriverResultsNew.txt", "DFPError.txt", "DFPBridge.exe", "DFPBridge.exe.config", "Newtonsoft.Json.dll",
            "stand-ins.log", "setup.exe", "testdriver.exe", "alert1.dup", "alert2.dup", "alert3.dup", "scan.dup",
            "restore.dup", "EDDriverFix2Setup_STD.zip", "RenraToSetup_STD.exe", "windowsdesktop-runtime-7.0.18-win-x64.exe",
            "out.dat", "test-devices.csv", "testdriver.cab", "testdriver.msi" };

        public StandIns()
        {
            Clean();
            File.Copy(Root + "stubs/data/catalogue.json", Catalogue, true);
            // Port 0 lets the OS pick a free port; the listener is stopped right away so the
            // server process can bind that same port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            BaseUrl = "http://127.0.0.1:" + port;
            StartServer();

            Environment.SetEnvironmentVariable("SERVICE_BASE_URL", BaseUrl);
            // The stubs directory goes first so its tools shadow real ones; the ':' separator is
            // the Unix form.
            Environment.SetEnvironmentVariable("PATH", Root + "stubs/bin:" + Environment.GetEnvironmentVariable("PATH"));
        }

        public static void StartServer()
        {
            // Only output after this point counts, so a "listening" line from an earlier server
            // start cannot satisfy the wait after a restart.
            int lines = Requests.Length;
            server = new Process { StartInfo = new ProcessStartInfo("mono", "\"" + Bin + "Server.exe\" " + new Uri(BaseUrl).Port + " \"" + Catalogue + "\"")
                { UseShellExecute = false, RedirectStandardOutput = true } };
            // Output arrives on another thread, so every append takes the same lock as Requests.
            server.OutputDataReceived += (s, e) => { lock (requests) requests.AppendLine(e.Data); };
            server.Start();
            server.BeginOutputReadLine();
            Assert.True(WaitFor(() => Requests.Substring(lines).Contains("listening")), "server did not start");
        }

        /// <summary>Runs the action while the server reads <paramref name="text"/> as its catalogue.</summary>
        public static void WithCatalogue(string text, Action action)
        {
            File.WriteAllText(Catalogue, text);
            try
            {
                action();
            }
            finally
            {
                // The default catalogue comes back even when the action throws, so later tests
                // never see the replaced text.
                File.Copy(Root + "stubs/data/catalogue.json", Catalogue, true);
            }
        }

        public static void StopServer()
        {
            server.Kill();
            server.WaitForExit();
        }

        /// <summary>Every request line the server logged so far.</summary>
        public static string Requests { get { lock (requests) return requests.ToString(); } }

        public static string StandInsLog { get { return File.Exists(Temp + "stand-ins.log") ? File.ReadAllText(Temp + "stand-ins.log") : ""; } }

        public static bool WaitFor(Func<bool> condition, int seconds = 20)
        {
            // Polls every 100 ms and returns false on timeout instead of throwing.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end) return false;
                Thread.Sleep(100);
            }
            return true;
        }

        public static void Clean()
        {
            // Every *.dat file in the temp directory is also removed, not only the listed names.
            foreach (string f in tempFiles.Concat(Directory.GetFiles(Temp, "*.dat").Select(Path.GetFileName)))
            {
                File.Delete(Temp + f);
            }
            if (Directory.Exists(Temp + "schtasks")) Directory.Delete(Temp + "schtasks", true);
            // a value the last test's app saves on another thread may land in the key while it is deleted
            for (int tries = 1; ; tries++)
            {
                try { Registry.CurrentUser.DeleteSubKeyTree("Software\\One Click Driver", false); break; }
                catch (IOException) when (tries < 10) { Thread.Sleep(100); }
            }
            using (RegistryKey run = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run"))
            {
                run.DeleteValue("One Click Driver", false);
            }
        }

        static string findRoot()
        {
            DirectoryInfo d = new DirectoryInfo(Bin);
            while (!File.Exists(Path.Combine(d.FullName, "DriverTools.slnx"))) d = d.Parent;
            return d.FullName + "/";
        }

        public void Dispose()
        {
            // A test may already have stopped the server.
            if (!server.HasExited) StopServer();
            Clean();
            File.Delete(Catalogue);
        }
    }
}
