using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CalriTra;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;
using Xunit;

namespace Tests
{
    /// <summary>
    /// One UI thread with a message loop for the run: the app's windows are made and driven on
    /// it. Exceptions that reach the loop are collected instead of shown.
    /// </summary>
    public static class Ui
    {
        static Form host;
        public static readonly List<Exception> Errors = new List<Exception>();

        static Form Host
        {
            get
            {
                lock (Errors)
                {
                    if (host == null)
                    {
                        ManualResetEvent ready = new ManualResetEvent(false);
                        Thread thread = new Thread(() =>
                        {
                            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
                            Application.ThreadException += (s, e) => Errors.Add(e.Exception);
                            Form form = new Form();
                            IntPtr handle = form.Handle;
                            host = form;
                            ready.Set();
                            // Application.Exit (after a newer version is installed) ends a loop; the next one starts
                            while (true) Application.Run();
                        });
                        thread.SetApartmentState(ApartmentState.STA);
                        thread.IsBackground = true;
                        thread.Start();
                        ready.WaitOne();
                    }
                    return host;
                }
            }
        }

        public static void Run(Action action) { Host.Invoke(action); }

        /// <summary>Runs the action on the UI thread without waiting, for actions that show a modal box.</summary>
        public static void Post(Action action) { Host.BeginInvoke(action); }

        public static T Get<T>(Func<T> func) { return (T)Host.Invoke(func); }

        public static List<Form> OpenForms() { return Get(() => Application.OpenForms.Cast<Form>().ToList()); }

        /// <summary>Waits for a message box, presses the button and returns the box's text.</summary>
        public static string Answer(string button = "OK", int seconds = 30)
        {
            Form box = null;
            Assert.True(StandIns.WaitFor(() => (box = OpenForms().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm")) != null, seconds), "no message box");
            string answered = Get(() =>
            {
                string text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                box.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick();
                return text;
            });
            // the next step starts once the box's own loop has ended
            Assert.True(StandIns.WaitFor(() => !OpenForms().Contains(box)), "message box still open");
            return answered;
        }
    }

    /// <summary>The main window as Program.Main starts it, driven through the WebView2 stand-in.</summary>
    public sealed class App : IDisposable
    {
        public frmMain Main;
        public WebView2 Web;

        /// <param name="broadcast">false: the broadcast counts as checked, so no broadcast timer
        /// outlives the test and writes to the registry while the next one runs</param>
        public App(string par = "", bool broadcast = false)
        {
            Ui.Run(() =>
            {
                Main = new frmMain(par);
                Web = Field<WebView2>("web");
                typeof(frmMain).GetField("mBroadcastHasBeenChecked", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Main, !broadcast);
            });
            // Load may show a message box, so the window is shown without waiting
            Ui.Post(() => Main.Show());
        }

        public T Field<T>(string name)
        {
            return (T)typeof(frmMain).GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(Main);
        }

        public string Log { get { return Ui.Get(() => Web.Log); } }

        public string Page { get { return Ui.Get(() => Web.Source == null ? "" : Web.Source.AbsolutePath); } }

        public void Send(string key, string value = "")
        {
            Web.ReceiveWebMessage(JsonConvert.SerializeObject(new { key = key, value = value }));
        }

        /// <summary>Waits until the log, after what it held at <paramref name="from"/>, shows the text.</summary>
        public bool Shows(string text, int from = 0, int seconds = 30)
        {
            return StandIns.WaitFor(() => Log.Substring(from).Contains(text), seconds);
        }

        public bool OnPage(string page, int seconds = 30)
        {
            return StandIns.WaitFor(() => Page.EndsWith("/" + page), seconds);
        }

        public void Dispose()
        {
            Ui.Run(() =>
            {
                foreach (FieldInfo f in typeof(frmMain).GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Where(f => f.FieldType == typeof(System.Windows.Forms.Timer)))
                {
                    ((System.Windows.Forms.Timer)f.GetValue(Main))?.Stop();
                }
                Main.Dispose();
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Namespace == "CalriTra").ToList())
                {
                    f.Dispose();
                }
            });
        }
    }
}
