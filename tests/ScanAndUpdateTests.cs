using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using CalriTra;
using Xunit;

namespace Tests
{
    [Collection("stand-ins")]
    public class ScanAndUpdateTests
    {
        /// <summary>
        /// Row ID, then the hardware ID with '~' in place of each backslash.
        /// </summary>
        const string IntelRow = @"drv1|PCI~VEN_8086&DEV_9BC4&SUBSYS_09C41028&REV_05~3&11583659&0&10";

        public ScanAndUpdateTests() { StandIns.Clean(); }

        static int count(string text, string part) { return Regex.Matches(text, Regex.Escape(part)).Count; }

        static App scannedApp()
        {
            App app = new App();
            Assert.True(app.Shows("updateInfo("));
            app.Send("webScanTab");
            Assert.True(app.OnPage("outdated-drivers.html"));
            Assert.True(app.Shows("showReport();"));
            return app;
        }

        [Fact]
        public void ScanOpensResultsWithOutdatedDriversTotalsAndCategories()
        {
            using (App app = scannedApp())
            {
                Assert.True(app.Shows("showCats('{\"Display\":1,\"Camera\":1,\"Net\":1}');"));
                string log = app.Log;
                Assert.Contains("updateTotals(\"3\",\"3 outdated drivers found on your Computer\",", log);
                Assert.Contains("|Intel(R) UHD Graphics 620|27.20.100.8681|31.0.101.2111|PCI~VEN_8086", log);
                Assert.Contains("|Contoso HD Webcam|1.0.0.0|2.5.0.0|USB~VID_1234", log);
                // An up-to-date driver gets no row.
                Assert.DoesNotContain("|Realtek High Definition Audio|", log);
                Assert.DoesNotContain("not defined in page", log);
            }
        }

        [Fact]
        public void ScanWithNothingOutdatedSaysSoAndShowsTheOverview()
        {
            string[] devices = File.ReadAllLines(StandIns.Root + "stubs/data/devices.csv");
            // The header and one device, which gives a scan with nothing outdated.
            File.WriteAllLines(StandIns.Temp + "test-devices.csv", new[] { devices[0], devices[2] });
            // Points the scan at the short list; the finally block clears it for later tests.
            Environment.SetEnvironmentVariable("DEVICES_CSV", StandIns.Temp + "test-devices.csv");
            try
            {
                using (App app = new App())
                {
                    Assert.True(app.Shows("updateInfo("));
                    app.Send("webScanTab");
                    Assert.Equal("Hurray! No outdated driver has been found in your system", Ui.Answer());
                    Assert.True(app.OnPage("index.html"));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("DEVICES_CSV", null);
            }
        }

        [Fact]
        public void StopScanReturnsToTheOverview()
        {
            int from = StandIns.Requests.Length;
            using (App app = new App(broadcast: true))
            {
                // every start-up request is in before the service goes
                Assert.True(StandIns.WaitFor(() => new[] { "/Showonlytfn.aspx", "/api/version", "/showongui.aspx" }.All(StandIns.Requests.Substring(from).Contains)));
                // a service that holds the scan's request until the scan was stopped
                StandIns.StopServer();
                // Listens on the server's port and accepts the scan's connection without answering
                // it.
                TcpListener held = new TcpListener(IPAddress.Loopback, new Uri(StandIns.BaseUrl).Port);
                held.Start();
                try
                {
                    app.Send("webScanTab");
                    using (TcpClient client = held.AcceptTcpClient())
                    {
                        app.Send("stopScan");
                        Assert.True(app.OnPage("index.html"));
                        // Content-Length 14 is the length of {"data":false}.
                        byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 14\r\nConnection: close\r\n\r\n{\"data\":false}");
                        client.GetStream().Write(answer, 0, answer.Length);
                        // the stopped scan still ends: its answer is dropped and the overview stays
                        Assert.True(StandIns.WaitFor(() => !app.Field<bool>("mScanWasStopped")));
                    }
                }
                finally
                {
                    held.Stop();
                    StandIns.StartServer();
                }
                // The late answer did not move the app away from the overview.
                Assert.EndsWith("/index.html", app.Page);
            }
        }

        [Fact]
        public void ScanWithTheServiceDownShowsTheError()
        {
            int from = StandIns.Requests.Length;
            using (App app = new App())
            {
                // Waits for the start-up version check, so the request that fails is the scan's.
                Assert.True(StandIns.WaitFor(() => StandIns.Requests.Substring(from).Contains("/api/version")));
                StandIns.StopServer();
                try
                {
                    app.Send("webScanTab");
                    Assert.StartsWith("Error encountered :", Ui.Answer());
                }
                finally
                {
                    StandIns.StartServer();
                }
            }
        }

        [Fact]
        public void FixNowOpensTheLastResultsWhoseRowsSendUpdateDriver()
        {
            Common.checkForFiles();
            Common.callDFPBridge();
            using (App app = new App())
            {
                Assert.True(app.Shows("toggleFixNow(true);"));
                // The same count after fixNow shows that the last results were reused without a
                // new scan.
                int scans = count(StandIns.Requests, "/api/driver-dump");
                app.Send("fixNow");
                Assert.True(app.OnPage("outdated-drivers.html"));
                Assert.True(app.Shows("showReport();"));
                Assert.Equal(scans, count(StandIns.Requests, "/api/driver-dump"));

                // the page's own script turns the rows into update buttons (run by node)
                string script = Regex.Match(app.Log, "> (data=`.*`;  showReport\\(\\);)").Groups[1].Value;
                string page = File.ReadAllText(StandIns.Root + "CalriTra/html-1080-680/outdated-drivers.html");
                // A minimal DOM: el hands out stub elements, and postMessage records "key value".
                string js = "var sent = [], els = {};\n" +
                    "function el(id) { return els[id] || (els[id] = { innerHTML: '', style: {}, classList: { toggle: function () {} } }); }\n" +
                    "var document = { getElementById: el, querySelectorAll: function () { return []; } };\n" +
                    "var window = { chrome: { webview: { postMessage: function (m) { sent.push(m.key + ' ' + m.value); } } } };\n" +
                    File.ReadAllText(StandIns.Root + "CalriTra/html-1080-680/app.js") + "\n" +
                    Regex.Match(page, "<script>([\\s\\S]*?)</script>").Groups[1].Value + "\n" + script + "\n" +
                    "var re = /<button[^>]* id=\"(drv\\d+)\" data-id=\"([^\"]*)\"/g, m;\n" +
                    "while ((m = re.exec(el('rows').innerHTML))) updDrv({ id: m[1], getAttribute: function () { return this.d; }, d: m[2].replace(/&amp;/g, '&') });\n" +
                    "console.log(sent.join('\\n'));";
                File.WriteAllText(StandIns.Temp + "test-page.js", js);
                // Needs node on the PATH.
                Process node = Process.Start(new ProcessStartInfo("node", StandIns.Temp + "test-page.js") { UseShellExecute = false, RedirectStandardOutput = true });
                string[] sent = node.StandardOutput.ReadToEnd().Trim().Split('\n');
                File.Delete(StandIns.Temp + "test-page.js");
                // The data-id values come back with &amp; turned into &.
                Assert.Equal(new[] { "updateDriver " + IntelRow, "updateDriver drv2|USB~VID_1234&PID_5678&MI_00~6&2A5B3C4D&0&0000",
                    "updateDriver drv3|PCI~VEN_10EC&DEV_8168&SUBSYS_08671028&REV_15~4&1B2C3D4E&0&00E1" }, sent);
            }
        }

        [Fact]
        public void UpdateDriverDownloadsAndRunsTheServersFile()
        {
            using (App app = scannedApp())
            {
                app.Send("updateDriver", IntelRow);
                Assert.StartsWith("The downloaded driver will now start installation.", Ui.Answer());
                Assert.True(StandIns.WaitFor(() => StandIns.StandInsLog.Contains("testdriver.exe")));
                Assert.True(app.Shows("updateDriverElement('drv1','Updated', false);"));
                // The lookup sends the ID cut to two parts.
                Assert.True(StandIns.WaitFor(() => StandIns.Requests.Contains("\"hardware_id\":\"PCI\\\\VEN_8086&DEV_9BC4\"")));

                // the catalogue has no file for the network adapter
                app.Send("updateDriver", "drv3|PCI~VEN_10EC&DEV_8168&SUBSYS_08671028&REV_15~4&1B2C3D4E&0&00E1");
                // The message starts with a space.
                Assert.Equal(" Error driver file could not be downloaded.", Ui.Answer());

                // a download the server does not have ends in an error and frees the next update, an MSI goes to msiexec
                string catalogue = File.ReadAllText(StandIns.Catalogue);
                // The server has no .cab file, so it answers 404; an .msi is started through
                // msiexec.
                StandIns.WithCatalogue(catalogue.Replace("contoso-cam.exe", "contoso-cam.cab").Replace("intel-gfx.exe", "intel-gfx.msi"), () =>
                {
                    app.Send("updateDriver", "drv2|USB~VID_1234&PID_5678&MI_00~6&2A5B3C4D&0&0000");
                    Assert.Equal("Error-The remote server returned an error: (404) Not Found.", Ui.Answer());
                    app.Send("updateDriver", IntelRow);
                    Assert.StartsWith("The downloaded driver will now start installation.", Ui.Answer());
                    Assert.True(StandIns.WaitFor(() => StandIns.StandInsLog.Contains("msiexec.exe /i " + StandIns.Temp + "testdriver.msi")));
                });
            }
        }

        [Fact]
        public void UpdateAllUnregisteredOpensTheRegisterPageAndInstallsNothing()
        {
            using (App app = scannedApp())
            {
                int from = StandIns.Requests.Length;
                app.Send("updateAll");
                Assert.True(app.OnPage("money-back.html"));
                Assert.Equal(0, count(StandIns.Requests.Substring(from), "/api/hardware-detail"));
                // No installer was started.
                Assert.Equal("", StandIns.StandInsLog);
            }
        }
    }
}
