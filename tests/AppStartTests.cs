using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CalriTra;
using DFPBridge;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    [Collection("stand-ins")]
    public class AppStartTests
    {
        public AppStartTests() { StandIns.Clean(); }

        [Fact]
        public void StartShowsSplashThenOverview()
        {
            DateTime start = DateTime.Now;
            Ui.Run(() => new frmSplash().ShowDialog());
            // The splash stays between one and ten seconds.
            Assert.InRange((DateTime.Now - start).TotalSeconds, 1, 10);

            using (App app = new App())
            {
                Assert.True(app.OnPage("index.html"));
                // A fresh state: never scanned and nothing found.
                Assert.True(app.Shows("updateInfo(\"Never\",\"0\",\"0\",\"Not Yet Fixed\");"));
                Assert.True(app.Shows("showCats("));
                // This text in the log means the app called a function that the page lacks.
                Assert.DoesNotContain("not defined in page", app.Log);
            }
        }

        [Fact]
        public void ScanThroughCommonStoresCountsReportAndCategories()
        {
            Common.checkForFiles();
            ArrayList drivers = Common.callDFPBridge();

            Assert.Equal("", Common.mDFPError);
            Assert.Equal(5, drivers.Count);
            Assert.Equal(3, Common.getScanCounts().outOfDate);
            Assert.Equal(new[] { "Intel(R) UHD Graphics 620", "Contoso HD Webcam", "Realtek PCIe GbE Family Controller" },
                Common.getReport().Select(r => r.name));
            Assert.Equal(new[] { "Display:1", "Camera:1", "Net:1" },
                Common.getCatBreakup().Cast<CategoryItem>().Select(c => c.category_name + ":" + c.no_of_drivers));
        }

        [Fact]
        public void SettingsAndWhitelistSurviveARestart()
        {
            SETTINGS s = Common.getSettings();
            Assert.Equal("1", s.minimizeOnClose);
            s.scheduleType = Common.SCHEDULE_WEEKLY;
            s.mon = "1";
            Common.mlstWhitelist.Clear();
            Common.mlstWhitelist.Add(@"PCI\VEN_8086&DEV_9BC4&SUBSYS_09C41028&REV_05");
            Common.saveSettings(s);

            // a new process reads the whitelist again on its first getSettings
            typeof(Common).GetField("mWhitelistLoaded", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            // An empty list, so whatever the list holds below was read back from the stored
            // settings.
            Common.mlstWhitelist = new List<string>();
            SETTINGS read = Common.getSettings();
            Assert.Equal(Common.SCHEDULE_WEEKLY, read.scheduleType);
            Assert.Equal("1", read.mon);
            Assert.Equal(new[] { @"PCI\VEN_8086&DEV_9BC4&SUBSYS_09C41028&REV_05" }, Common.mlstWhitelist);
            Common.mlstWhitelist.Clear();
        }

        [Fact]
        public void ScanThreadStoresCountsWhileTheWindowReadsSettings()
        {
            System.Threading.Tasks.Task scan = System.Threading.Tasks.Task.Run(() =>
            {
                // The last value written is 999; reading settings on the other thread must not
                // overwrite the counts.
                for (int i = 0; i < 1000; i++) Common.updateCounts(0, i, 0);
            });
            for (int i = 0; i < 1000; i++) Common.getSettings();
            scan.Wait();
            Assert.Equal(999, Common.getScanCounts().outOfDate);
        }

        [Fact]
        public void RegistrationCountsOnlyUntilItExpires()
        {
            Common.setRegistration("a@b.c", "KEY", Common.HASHKEYVALUE);
            // The hash is SHA-256 of email, key and HASHKEYVALUE joined with no separator.
            Assert.Equal(Common.sha256_hash("a@b.cKEY" + Common.HASHKEYVALUE), Common.getRegistration().hash);
            using (App app = new App())
            {
                Assert.True(app.Shows("toggleControlsForRegistration(true);"));
                // the licence stand-in refuses every licence, so the app clears it
                Assert.StartsWith("Your License for One Click Driver has been disabled.", Ui.Answer());
                Assert.True(StandIns.WaitFor(() => Common.getRegistration().hash == ""));
            }

            // Set again, since the first app cleared it.
            Common.setRegistration("a@b.c", "KEY", Common.HASHKEYVALUE);

            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\" + Common.APP_NAME))
            {
                // Yesterday's expiry date turns the registered controls off.
                key.SetValue("expiresOn", DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"));
            }
            using (App app = new App())
            {
                Assert.True(app.Shows("toggleControlsForRegistration(false);"));
            }
        }

        [Fact]
        public void UnregSwitchClearsTheRegistration()
        {
            Common.setRegistration("a@b.c", "KEY", Common.HASHKEYVALUE);
            using (App app = new App("-unreg"))
            {
                Assert.Equal("Registration was cleared. Restart the app.", Ui.Answer());
                Assert.Equal("", Common.getRegistration().hash);
            }
        }

        [Fact]
        public void Alert1ShowsTheCountAndReachesItsCallbacks()
        {
            Common.updateCounts(0, 3, 0);
            System.IO.File.WriteAllText(StandIns.Temp + "alert1.dup", "-alert1");
            using (App app = new App("-alert1"))
            {
                Assert.True(app.Shows("updateInfo("));
                // A short interval makes the alert timer fire within the wait.
                Ui.Run(() => app.Field<Timer>("mTimAlerts").Interval = 200);
                Form alert = null;
                Assert.True(StandIns.WaitFor(() => (alert = Ui.OpenForms().FirstOrDefault(f => f is dlgAlert1)) != null));
                Assert.Contains("3 outdated drivers", Ui.Get(() => string.Join(" ", alert.Controls.Cast<Control>().Select(c => c.Text))));

                Ui.Post(() => alert.Controls.OfType<Button>().First(b => b.Text == "Register Now").PerformClick());
                Assert.True(app.OnPage("money-back.html"));
                Assert.Equal(frmMain.PAGES.REGISTER, app.Main.mCurrPage);

                System.IO.File.WriteAllText(StandIns.Temp + "alert3.dup", "-alert3");
                Assert.True(StandIns.WaitFor(() => (alert = Ui.OpenForms().FirstOrDefault(f => f is dlgAlert3)) != null));
                Ui.Post(() => alert.Controls.OfType<Button>().First(b => b.Text == "Check for Updates").PerformClick());
                Assert.Equal("Application is up-to-date", Ui.Answer());
                Assert.True(app.OnPage("index.html"));
            }
        }

        [Fact]
        public void ClosingAsksFirstThenGoesToTrayAndExitCloses()
        {
            Common.updateCounts(0, 3, 0);
            using (App app = new App())
            {
                Assert.True(app.Shows("updateInfo("));
                Ui.Post(() => app.Main.Close());
                // "No" keeps the window open, and "Yes" below sends it to the tray.
                Assert.StartsWith("You have 3 Outdated Drivers", Ui.Answer("No"));
                Assert.True(Ui.Get(() => app.Main.Visible));

                Ui.Post(() => app.Main.Close());
                Ui.Answer("Yes");
                Assert.True(StandIns.WaitFor(() => !Ui.Get(() => app.Main.Visible)));
                Assert.True(Ui.Get(() => app.Field<NotifyIcon>("notifyIcon1").Visible));

                // Quitting asks first, then disposes of the main form.
                Ui.Post(() => app.Field<ToolStripMenuItem>("toolStripMenuItemQuitApp").PerformClick());
                Ui.Answer("Yes");
                Assert.True(StandIns.WaitFor(() => Ui.Get(() => app.Main.IsDisposed)));
            }
        }
    }
}
