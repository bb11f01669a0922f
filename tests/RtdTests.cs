using System.Diagnostics;
using System.IO;
using System.Threading;
using RTD;
using Xunit;

namespace Tests
{
    [Collection("stand-ins")]
    public class RtdTests
    {
        static bool appRunsWithScan()
        {
            Process pgrep = Process.Start(new ProcessStartInfo("pgrep", "-f \"OneClickDriver.exe -scan\"") { UseShellExecute = false });
            pgrep.WaitForExit();
            return pgrep.ExitCode == 0;
        }

        [Fact]
        public void DownloadsRunsTheInstallerThenStartsTheApp()
        {
            // a temp folder of its own, so that the app it starts leaves its signal files there
            string temp = StandIns.Temp + "rtd-test/";
            Directory.CreateDirectory(temp);
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + StandIns.Bin + "RTD.exe\" " + StandIns.BaseUrl
                + "/x/setup.exe setup.exe \"Downloading files\" -scan") { UseShellExecute = false };
            start.EnvironmentVariables["TMPDIR"] = temp;
            try
            {
                Assert.True(Process.Start(start).WaitForExit(30000));
                Assert.True(File.Exists(temp + "setup.exe"));
                Assert.Contains("setup.exe /quiet", File.ReadAllText(temp + "stand-ins.log"));
                Assert.True(StandIns.WaitFor(appRunsWithScan));
            }
            finally
            {
                Process.Start("pkill", "-f OneClickDriver.exe").WaitForExit();
                Directory.Delete(temp, true);
            }

            // a URL that fails at once, while the window is still busy showing: the error box closes it
            Form1 form = null;
            Ui.Run(() => { form = new Form1("setup.exe", "setup.exe", "Downloading files", null); form.Show(); Thread.Sleep(500); });
            Assert.StartsWith("Invalid URI", Ui.Answer());
            Assert.True(StandIns.WaitFor(() => Ui.Get(() => form.IsDisposed)), "the window stayed open");
        }
    }
}
