using System.Diagnostics;
using System.IO;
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
            Process rtd = Process.Start(new ProcessStartInfo("mono", "\"" + StandIns.Bin + "RTD.exe\" " + StandIns.BaseUrl
                + "/x/setup.exe setup.exe \"Downloading files\" -scan") { UseShellExecute = false });
            try
            {
                Assert.True(rtd.WaitForExit(30000));
                Assert.True(File.Exists(StandIns.Temp + "setup.exe"));
                Assert.Contains("setup.exe /quiet", StandIns.StandInsLog);
                Assert.True(StandIns.WaitFor(appRunsWithScan));
            }
            finally
            {
                Process.Start("pkill", "-f OneClickDriver.exe").WaitForExit();
            }
        }
    }
}
