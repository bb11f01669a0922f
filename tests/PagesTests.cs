using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    [Collection("stand-ins")]
    public class PagesTests
    {
        /// <summary>
        /// The page folder the app loads from.
        /// </summary>
        static readonly string Pages = StandIns.Root + "CalriTra/html-1080-680/";

        public PagesTests() { StandIns.Clean(); }

        [Fact]
        public void EachTabOpensItsPageWithEveryFunctionTheAppCalls()
        {
            using (App app = new App())
            {
                Assert.True(app.Shows("updateInfo("));
                // Each entry holds the command, the page it opens and the start of that page's
                // title.
                foreach (string[] tab in new[] { new[] { "webStartupTab", "manage-setup.html", "Startup" },
                    new[] { "webToolsTab", "system-tools.html", "Tools" }, new[] { "webSettingsPage", "settings.html", "Settings" },
                    new[] { "webAboutPage", "about.html", "About" }, new[] { "webRegisterPage", "money-back.html", "Register" },
                    new[] { "webOverviewTab", "index.html", "Overview" }, new[] { "webScanTab", "scanning-screen.html", "Scan" } })
                {
                    int from = app.Log.Length;
                    app.Send(tab[0]);
                    Assert.True(app.OnPage(tab[1]), tab[1]);
                    Assert.True(app.Shows("Title: " + tab[2] + " - ", from), tab[1]);
                    // "> " comes before each script the app runs in the page, so the page got at
                    // least one call.
                    Assert.True(app.Shows("> ", from), tab[1]);
                }
                Assert.DoesNotContain("not defined in page", app.Log);
            }
        }

        [Fact]
        public void PagesSendExactlyTheMessagesTheAppHandles()
        {
            string source = File.ReadAllText(StandIns.Root + "CalriTra/src/frmMain.cs");
            // The handler text runs from the method's start to "mLastWebCommand = msg.key";
            // renaming either string breaks this test.
            string handler = source.Substring(source.IndexOf("web_WebMessageReceived(object"));
            handler = handler.Substring(0, handler.IndexOf("mLastWebCommand = msg.key"));
            var handled = Regex.Matches(handler, "case \"(\\w+)\":").Cast<Match>().Select(m => m.Groups[1].Value).OrderBy(k => k);

            // Matches send('key') and send("key"), with whitespace allowed after the bracket.
            var sent = Directory.GetFiles(Pages).SelectMany(f => Regex.Matches(File.ReadAllText(f), "send\\(\\s*['\"](\\w+)['\"]").Cast<Match>())
                .Select(m => m.Groups[1].Value).Distinct().OrderBy(k => k);

            // The page keys are distinct but the case labels are not, so a repeated case label
            // also fails.
            Assert.Equal(handled, sent);
        }
    }
}
