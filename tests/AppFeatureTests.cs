using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using CalriTra;
using Microsoft.Win32;
using Newtonsoft.Json;
using Xunit;

namespace Tests
{
    [Collection("stand-ins")]
    public class AppFeatureTests
    {
        const string RUN_KEY = "Software\\Microsoft\\Windows\\CurrentVersion\\Run";

        /// <summary>
        /// xUnit builds a new instance for each test, so Clean runs before every test.
        /// </summary>
        public AppFeatureTests() { StandIns.Clean(); }

        /// <summary>
        /// Returns only once the log shows "updateInfo(", so a test never sends commands before the
        /// first page has been filled.
        /// </summary>
        static App loaded(string par = "", bool broadcast = false)
        {
            App app = new App(par, broadcast);
            Assert.True(app.Shows("updateInfo("));
            return app;
        }

        /// <summary>
        /// Regex.Escape makes the brackets and quotes in script calls match literally.
        /// </summary>
        static int count(string text, string part) { return Regex.Matches(text, Regex.Escape(part)).Count; }

        /// <summary>
        /// Null when no task file exists, so Assert.Null on it checks that a task was removed.
        /// </summary>
        static string task(string name)
        {
            string file = StandIns.Temp + "schtasks/" + name;
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }

        static string runValue(string name)
        {
            // CreateSubKey also opens an existing key, so this works on a fresh registry; GetValue
            // gives null for a name that is not there.
            using (RegistryKey run = Registry.CurrentUser.CreateSubKey(RUN_KEY)) return (string)run.GetValue(name);
        }

        static T waitForForm<T>() where T : Form
        {
            T form = null;
            // The assignment inside the lambda keeps the form that was found; the type name is the
            // failure message.
            Assert.True(StandIns.WaitFor(() => (form = Ui.OpenForms().OfType<T>().FirstOrDefault()) != null), typeof(T).Name);
            return form;
        }

        [Fact]
        public void RegisterIsRefusedByTheLicenceServer()
        {
            // Only requests made after this point are counted below.
            int from = StandIns.Requests.Length;
            using (App app = loaded())
            {
                app.Send("webRegisterPage");
                Assert.True(app.OnPage("money-back.html"));
                app.Send("register", "a@b.c|KEY-123");
                Assert.True(app.Shows("regnFailure(\"The licence key is not valid.\");"));
                // A key left empty after the '|' still reaches the licence server: two checks are
                // expected.
                app.Send("register", "a@b.c|");
                Assert.True(StandIns.WaitFor(() => count(app.Log, "regnFailure(\"The licence key is not valid.\");") == 2));
                Assert.Equal(2, count(StandIns.Requests.Substring(from), "/api/check-license-key"));
                // A refused key leaves no registration hash behind.
                Assert.Equal("", Common.getRegistration().hash);
            }
        }

        static string settings(string schedule, string date, string time, string mon, string weekTime, string runAtStartup)
        {
            // Seventeen strings in the order the page sends them: index 3 is the schedule, 4 the
            // date, 5 the time, 7 Monday, 14 the weekly time and 16 run at startup.
            return JsonConvert.SerializeObject(new[] { "1", "0", "0", schedule, date, time, "", mon, "0", "0", "0", "0", "0", "0", weekTime, "1", runAtStartup });
        }

        [Fact]
        public void SettingsShowSaveAndScheduleTheScan()
        {
            using (App app = loaded())
            {
                app.Send("webSettingsPage");
                Assert.True(app.Shows("updateUI('" + settings("1", "", "", "0", "", "1") + "');"));

                // A date in the future for the one-off run. The task takes it as MM/dd/yyyy and
                // the time gains seconds, so 10:30 becomes 10:30:00.
                string day = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
                app.Send("updateSettings", settings("2", day, "10:30", "0", "", "1"));
                Assert.True(app.Shows("showModalAlert(\"Settings Saved!\");"));
                Assert.Equal(Common.SCHEDULE_ONCE, Common.getSettings().scheduleType);
                Assert.EndsWith(" -scan /SC ONCE /SD " + DateTime.Today.AddDays(1).ToString("MM/dd/yyyy") + " /ST 10:30:00\n", task("OCDScan"));
                // The Run value holds a quoted path.
                string entry = runValue(Common.APP_NAME).Trim('"');
                Assert.True(File.Exists(entry));
                // BaseDirectory ends in a separator, hence the one added here.
                Assert.Equal(AppDomain.CurrentDomain.BaseDirectory, Path.GetDirectoryName(entry) + Path.DirectorySeparatorChar);

                // With "from", Shows looks only at log text after this point, so the earlier
                // "Settings Saved!" does not count.
                int from = app.Log.Length;
                app.Send("updateSettings", settings("3", day, "10:30", "1", "08:00", "0"));
                Assert.True(app.Shows("Settings Saved!", from));
                Assert.EndsWith(" /SC WEEKLY /D MON /ST 08:00:00\n", task("OCDScan"));
                // runAtStartup "0" removes the Run value.
                Assert.Null(runValue(Common.APP_NAME));

                from = app.Log.Length;
                // Schedule "1" deletes the scan task.
                app.Send("updateSettings", settings("1", day, "10:30", "1", "08:00", "0"));
                Assert.True(app.Shows("Settings Saved!", from));
                Assert.Null(task("OCDScan"));

                // A weekly schedule with no weekday is refused with a message box, and Ui.Answer
                // returns its text.
                app.Send("updateSettings", settings("3", day, "10:30", "0", "08:00", "0"));
                Assert.Equal("At least one weekday must be selected", Ui.Answer());
            }
        }

        [Fact]
        public void AboutShowsUnregisteredTheVersionAndPlaceholders()
        {
            using (App app = loaded())
            {
                app.Send("webAboutPage");
                Assert.True(app.Shows("updateInfo(\" + isRegd + \",\"Unregistered\",\"Unlicensed\",\"" + Common.APP_VERSION + "\",\"---\",\"---\",\"---\");"));
                Assert.True(app.Shows("toggleControlsForRegn(\"false\");"));
            }
        }

        [Fact]
        public void CheckForUpdatesSaysUpToDateOrInstallsTheNewerVersion()
        {
            // Read before WithCatalogue swaps the file, so the edit starts from the unchanged
            // text.
            string catalogue = File.ReadAllText(StandIns.Catalogue);
            using (App app = loaded())
            {
                app.Send("checkUpdates");
                Assert.Equal("Application is up-to-date", Ui.Answer());
                Assert.True(app.OnPage("index.html"));

                // The app's version in the catalogue becomes 1.0.1, which the app must take as
                // newer than APP_VERSION.
                StandIns.WithCatalogue(catalogue.Replace("\"version\": \"" + Common.APP_VERSION + "\"", "\"version\": \"1.0.1\""), () =>
                {
                    // Post rather than Run: the click opens message boxes that only Ui.Answer
                    // closes.
                    Ui.Post(() => app.Field<ToolStripMenuItem>("toolStripMenuItemCheck").PerformClick());
                    Assert.Equal("There is a newer version available. Proceed with update?", Ui.Answer("Yes"));
                    Assert.Equal("The updated version will now be installed. This version will terminate.", Ui.Answer());
                    Assert.True(StandIns.WaitFor(() => StandIns.StandInsLog.Contains("RenraToSetup_STD.exe")));
                    // Accepting the update ends this instance.
                    Assert.True(StandIns.WaitFor(() => Ui.Get(() => app.Main.IsDisposed)));
                });
            }
        }

        [Fact]
        public void ToolsStartTheirWindowsPrograms()
        {
            string[] tools = { "device_mgr", "prog_uninst", "registry_edit", "event_viewer", "resource_monitor", "task_mgr", "windows_update", "system_restore", "sys_info" };
            using (App app = loaded())
            {
                app.Send("webToolsTab");
                Assert.True(app.OnPage("system-tools.html"));
                foreach (string tool in tools) app.Send("tool", tool);
                // Each started tool adds one line ending in a newline, so the split has one empty
                // piece more than there are tools.
                Assert.True(StandIns.WaitFor(() => StandIns.StandInsLog.Split('\n').Length == tools.Length + 1));
                // Sorted ordinally so the order in which the tools started does not matter.
                Assert.Equal(new[] { "control /name Microsoft.BackupAndRestoreCenter", "control /name Microsoft.System", "control /name Microsoft.WindowsUpdate",
                    "control appwiz.cpl", "eventvwr.exe", "mmc.exe devmgmt.msc", "regedit.exe", "resmon.exe", "taskmgr.exe" },
                    StandIns.StandInsLog.Split('\n').Where(l => l != "").Select(l => l.Trim()).OrderBy(l => l, StringComparer.Ordinal));
            }
        }

        [Fact]
        public void Alert2SwitchListsTheReportsDrivers()
        {
            // A scan first, so the alert has a report to list.
            Common.checkForFiles();
            Common.callDFPBridge();
            File.WriteAllText(StandIns.Temp + "alert2.dup", "-alert2");
            using (App app = loaded("-alert2"))
            {
                // A short interval makes the alert timer fire within the wait.
                Ui.Run(() => app.Field<Timer>("mTimAlerts").Interval = 200);
                dlgAlert2 alert = waitForForm<dlgAlert2>();
                // Only the three outdated drivers of the five found are listed.
                Assert.Equal(new[] { "Intel(R) UHD Graphics 620", "Contoso HD Webcam", "Realtek PCIe GbE Family Controller" },
                    Ui.Get(() => alert.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(i => i.Text).ToArray()));
            }
        }

        [Fact]
        public void ScanSwitchesRunTheScan()
        {
            using (App app = loaded("-scan"))
            {
                Assert.True(app.Shows("Page: scanning-screen.html"));
                Assert.True(app.OnPage("outdated-drivers.html"));
            }
            // Started without loaded(): the silent scan is expected to leave the tray icon
            // showing.
            using (App app = new App("-silentscan"))
            {
                Assert.True(app.OnPage("outdated-drivers.html"));
                Assert.True(Ui.Get(() => app.Field<NotifyIcon>("notifyIcon1").Visible));
            }
        }

        [Fact]
        public void FirstRunInstallsTheRuntimeStoresSettingsAndCreatesTasks()
        {
            // A stray Run value that the first run must remove.
            Common.runOnStartup("DUP", "old.exe");
            using (App app = new App("-firstrun"))
            {
                // Waits for OCDAlert3, after which the other tasks are expected to be in place
                // too.
                Assert.True(StandIns.WaitFor(() => task("OCDAlert3") != null));
                Assert.Contains("windowsdesktop-runtime-7.0.18-win-x64.exe /quiet", StandIns.StandInsLog);
                Assert.Contains(" -silentscan /SC ONLOGON", task("OCDStartup"));
                Assert.Contains(" -alert1 /SC ONLOGON /DELAY 0005:00", task("OCDAlert1"));
                Assert.Contains(" -alert3 /SC ONLOGON /DELAY 0010:00", task("OCDAlert2"));
                Assert.Contains(" -alert3 /SC ONIDLE", task("OCDAlert3"));
                Assert.Null(runValue("DUP"));
                Assert.Equal("1", Common.getSettings().runAtStartup);
            }

            int from = StandIns.Requests.Length;
            // The tid parameter is sent to the install endpoint together with the product ID.
            using (App app = loaded("tid=T-42"))
            {
                Assert.True(StandIns.WaitFor(() => StandIns.Requests.Substring(from).Contains("POST /api/install {\"pid\": \"PRODUCT_ID_PLACEHOLDER\",\"tid\": \"T-42\"}")));
            }
        }

        [Fact]
        public void TrayMenuOpensTheWindowScansShowsSettingsAndChecksForUpdates()
        {
            using (App app = loaded())
            {
                // Hidden first, so the Visible check proves that the menu item showed the window.
                Ui.Run(() => app.Main.Hide());
                Ui.Run(() => app.Field<ToolStripMenuItem>("toolStripMenuItemShowApp").PerformClick());
                Assert.True(Ui.Get(() => app.Main.Visible));

                Ui.Run(() => app.Field<ToolStripMenuItem>("toolStripMenuItemSettings").PerformClick());
                Assert.True(app.OnPage("settings.html"));

                Ui.Run(() => app.Field<ToolStripMenuItem>("toolStripMenuItemScan").PerformClick());
                Assert.True(app.OnPage("outdated-drivers.html"));

                // Posted because the click shows a message box.
                Ui.Post(() => app.Field<ToolStripMenuItem>("toolStripMenuItemCheck").PerformClick());
                Assert.Equal("Application is up-to-date", Ui.Answer());
            }
        }

        [Fact]
        public void BroadcastShowsOnceAsABalloon()
        {
            using (App app = loaded(broadcast: true))
            {
                Assert.True(StandIns.WaitFor(() => Ui.Get(() => app.Field<NotifyIcon>("notifyIcon1").BalloonTipTitle) == "New driver catalogue"));
                // The broadcast ID is stored so the same broadcast is not shown again.
                Assert.Equal("b-001", Common.getLastBroadcastId());
            }
            int from = StandIns.Requests.Length;
            using (App app = loaded(broadcast: true))
            {
                Assert.True(StandIns.WaitFor(() => StandIns.Requests.Substring(from).Contains("/showongui.aspx")));
                // Fixed wait: a balloon that should not appear cannot be waited for.
                System.Threading.Thread.Sleep(500);
                Assert.Equal("", Ui.Get(() => app.Field<NotifyIcon>("notifyIcon1").BalloonTipTitle));
            }
        }

        [Fact]
        public void Fv6mShowsTheRenewalAlertOnceAndRecordsIt()
        {
            SETTINGS s = Common.getSettings();
            s.fv6mFlag = "1";
            // A start date 151 days back, which the test expects to count as five months.
            s.fv6mStartDate = DateTime.Today.AddDays(-151).ToString("yyyy-MM-dd");
            Common.saveSettings(s);
            using (App app = loaded())
            {
                waitForForm<dlgFV6M>();
                Assert.Equal("1", Common.getSettings().fv6m5MonthsShown);
                app.Send("webSettingsPage");
                Assert.True(app.OnPage("settings.html"));
                Assert.True(app.Shows("updateUI("));
                // Going to another page does not open the dialog a second time.
                Assert.Single(Ui.OpenForms().OfType<dlgFV6M>());
            }
        }
    }
}
