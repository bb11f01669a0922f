// Stand-in for the WebView2 control, used when the app runs under Mono.
// The real WebView2 needs the Windows-only WebView2Loader.dll; this stand-in
// renders nothing. It shows a text log of the loaded page (title and plain
// text), of the scripts the host runs, and of the web messages sent to the
// host, which can be typed as JSON into the one-line box under the log.

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : UserControl, ISupportInitialize
    {
        private static readonly string[] Keywords =
            { "if", "for", "while", "switch", "return", "function", "typeof", "new", "catch" };

        private readonly TextBox log;
        private readonly TextBox input;

        // The page's HTML followed by the text of its own script files.
        private string pageCode = "";

        public WebView2()
        {
            log = new TextBox();
            log.Multiline = true;
            log.ReadOnly = true;
            log.ScrollBars = ScrollBars.Both;
            log.WordWrap = false;
            log.BackColor = Color.White;
            log.Dock = DockStyle.Fill;

            input = new TextBox();
            input.Dock = DockStyle.Bottom;
            input.KeyDown += Input_KeyDown;

            // The box added last is docked first, so the log fills what is left.
            Controls.Add(log);
            Controls.Add(input);
        }

        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;

        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;

        public bool AllowExternalDrop { get; set; } = true;

        public CoreWebView2CreationProperties CreationProperties { get; set; }

        public Color DefaultBackgroundColor
        {
            get { return log.BackColor; }
            set { log.BackColor = value; }
        }

        public double ZoomFactor { get; set; } = 1.0;

        public CoreWebView2 CoreWebView2 { get; private set; }

        // The last URI navigated to.
        public Uri Source { get; private set; }

        // The text of the log, for tests.
        public string Log
        {
            get
            {
                if (InvokeRequired)
                    return (string)Invoke(new Func<string>(() => log.Text));
                return log.Text;
            }
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null)
        {
            if (!IsHandleCreated)
                CreateHandle();
            if (CoreWebView2 == null)
                CoreWebView2 = new CoreWebView2(this);
            return Task.CompletedTask;
        }

        public Task<string> ExecuteScriptAsync(string script)
        {
            if (InvokeRequired)
                BeginInvoke(new Action(() => RunScript(script)));
            else
                RunScript(script);
            return Task.FromResult("null");
        }

        // Does what pressing Enter in the one-line box does.
        public void ReceiveWebMessage(string json)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => ReceiveWebMessage(json)));
                return;
            }
            AppendLog("< " + json);
            WebMessageReceived?.Invoke(this, new CoreWebView2WebMessageReceivedEventArgs(json));
        }

        // Called by CoreWebView2.Navigate.
        internal void NavigateTo(string uri)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => NavigateTo(uri)));
                return;
            }

            bool found = LoadPage(uri);

            // Like the real control, report completion after Navigate has returned.
            if (!IsHandleCreated)
                CreateHandle();
            BeginInvoke(new Action(() =>
            {
                // a control disposed meanwhile raises nothing
                if (!IsDisposed) NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(found));
            }));
        }

        private void Input_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter)
                return;
            e.Handled = true;
            e.SuppressKeyPress = true;

            string json = input.Text.Trim();
            input.Clear();
            if (json.Length > 0)
                ReceiveWebMessage(json);
        }

        private void AppendLog(string line)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => AppendLog(line)));
                return;
            }
            log.AppendText(line + Environment.NewLine);
        }

        private bool LoadPage(string uri)
        {
            pageCode = "";
            string path = LocalPath(uri);
            Source = new Uri("file://" + path);

            if (!File.Exists(path))
            {
                AppendLog("Page not found: " + path);
                return false;
            }

            string html = File.ReadAllText(path);
            var code = new StringBuilder(html);
            string folder = Path.GetDirectoryName(path);
            foreach (Match m in Regex.Matches(html, @"<script\b[^>]*\bsrc\s*=\s*[""']([^""']+)[""']", RegexOptions.IgnoreCase))
            {
                string file = Path.Combine(folder, CleanPath(m.Groups[1].Value));
                if (File.Exists(file))
                    code.AppendLine().Append(File.ReadAllText(file));
                else
                    AppendLog("Script not found: " + file);
            }
            pageCode = code.ToString();

            AppendLog("Page: " + Path.GetFileName(path));
            Match title = Regex.Match(html, @"<title[^>]*>(.*?)</title\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (title.Success)
                AppendLog("Title: " + Regex.Replace(WebUtility.HtmlDecode(title.Groups[1].Value), @"\s+", " ").Trim());
            foreach (string line in PlainText(html))
                AppendLog("  " + line);
            return true;
        }

        // Turns a file:// URI into a local path. Like Windows, treats '\' as a
        // path separator: "file:///home/x/bin\html\/index.html" -> "/home/x/bin/html/index.html".
        private static string LocalPath(string uri)
        {
            return Uri.UnescapeDataString(CleanPath(uri.Substring("file:".Length)));
        }

        private static string CleanPath(string path)
        {
            return Regex.Replace(path.Replace('\\', '/'), "/{2,}", "/");
        }

        // The page's text without tags, scripts and styles, as non-empty lines.
        private static List<string> PlainText(string html)
        {
            const RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
            string text = Regex.Replace(html, "<!--.*?-->", " ", options);
            text = Regex.Replace(text, @"<(script|style|title)\b[^>]*>.*?</\1\s*>", " ", options);
            text = Regex.Replace(text, @"\s+", " ");
            text = Regex.Replace(text, @"<br\s*/?>|</?(p|div|li|ul|ol|tr|table|h[1-6]|section|header|footer|nav|form|button|option)\b[^>]*>", "\n", options);
            text = Regex.Replace(text, "<[^>]*>", " ");
            text = WebUtility.HtmlDecode(text);

            var lines = new List<string>();
            foreach (string raw in text.Split('\n'))
            {
                string line = Regex.Replace(raw, @"\s+", " ").Trim();  // again, for decoded &nbsp;
                if (line.Length > 0)
                    lines.Add(line);
            }
            return lines;
        }

        private void RunScript(string script)
        {
            AppendLog("> " + script);
            foreach (string name in CalledFunctions(script))
            {
                if (!IsDefined(name))
                    AppendLog("not defined in page: " + name);
            }
        }

        // Names of the functions a script calls, e.g. "showReport" in
        // "data=`a|b`; showReport();". Method calls such as "x.push(" are skipped.
        private static List<string> CalledFunctions(string script)
        {
            string code = RemoveStrings(script);
            var names = new List<string>();
            foreach (Match m in Regex.Matches(code, @"(?<![\w$])([A-Za-z_$][\w$]*)\s*\("))
            {
                string name = m.Groups[1].Value;
                int before = m.Index - 1;
                while (before >= 0 && char.IsWhiteSpace(code[before]))
                    before--;
                if (before >= 0 && code[before] == '.')
                    continue;
                if (Array.IndexOf(Keywords, name) >= 0 || names.Contains(name))
                    continue;
                names.Add(name);
            }
            return names;
        }

        // Replaces '...', "..." and `...` literals (with backslash escapes) by a space.
        private static string RemoveStrings(string script)
        {
            var result = new StringBuilder();
            int i = 0;
            while (i < script.Length)
            {
                char c = script[i];
                if (c == '\'' || c == '"' || c == '`')
                {
                    i++;
                    while (i < script.Length && script[i] != c)
                        i += script[i] == '\\' ? 2 : 1;
                    i++;
                    result.Append(' ');
                }
                else
                {
                    result.Append(c);
                    i++;
                }
            }
            return result.ToString();
        }

        private bool IsDefined(string name)
        {
            string n = Regex.Escape(name);
            return Regex.IsMatch(pageCode, @"\bfunction\s+" + n + @"\s*\(")
                || Regex.IsMatch(pageCode, @"(?<![\w$])" + n + @"\s*=\s*function\b")
                || Regex.IsMatch(pageCode, @"\b(const|let|var)\s+" + n + @"\s*=");
        }
    }
}
