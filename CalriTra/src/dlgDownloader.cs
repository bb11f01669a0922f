using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CalriTra
{
    /// <summary>
    /// Downloads a setup file to the temp folder with a progress bar, runs it with /quiet, waits
    /// for it to finish and closes. Errors are shown in a message box, then the dialog closes.
    /// </summary>
    public class dlgDownloader : Form
    {

        private string mURL;
        private string mFileName;
        private bool mDownloading;
        private Label lblMessage;
        private ProgressBar prgDown;

        public dlgDownloader(string url, string fileName, string message)
        {
            InitializeComponent();
            this.mURL = url;
            this.mFileName = fileName;
            this.lblMessage.Text = message;
        }

        private void InitializeComponent()
        {
            this.lblMessage = new Label();
            this.prgDown = new ProgressBar();
            this.SuspendLayout();
            // 
            // lblMessage
            // 
            this.lblMessage.Location = new Point(12, 16);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new Size(396, 20);
            this.lblMessage.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // prgDown
            // 
            this.prgDown.Location = new Point(12, 46);
            this.prgDown.Name = "prgDown";
            this.prgDown.Size = new Size(396, 23);
            // 
            // dlgDownloader
            // 
            this.ClientSize = new Size(420, 88);
            this.ControlBox = false;
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.prgDown);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Name = "dlgDownloader";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = Common.APP_NAME;
            this.Shown += new EventHandler(this.dlgDownloader_Shown);
            this.FormClosing += new FormClosingEventHandler(this.dlgDownloader_FormClosing);
            this.ResumeLayout(false);
        }

        private void dlgDownloader_Shown(object sender, EventArgs e)
        {
            this.mDownloading = true;
            // The download runs off the UI thread so the dialog keeps painting. All control
            // updates go through onUI.
            Task.Run(() => this.downloadAndRun());
        }

        private void dlgDownloader_FormClosing(object sender, FormClosingEventArgs e)
        {
            // the box has no close button; Alt+F4 must not leave the setup half done
            if (this.mDownloading)
            {
                e.Cancel = true;
            }
        }

        // runs on a background thread
        private void downloadAndRun()
        {
            try
            {
                string fPath = Path.GetTempPath() + this.mFileName;
                // |= adds TLS 1.2 and keeps the protocols already enabled.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(this.mURL);
                using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
                using (Stream strm = res.GetResponseStream())
                using (FileStream fs = new FileStream(fPath, FileMode.Create))
                {
                    // ContentLength is -1 when the server sends none. The bar then stays at 0
                    // until it is set to 100 below.
                    long len = res.ContentLength;
                    long cur = 0;
                    int lastPercent = -1;
                    byte[] buffer = new byte[81920];
                    int rd;
                    while ((rd = strm.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        fs.Write(buffer, 0, rd);
                        cur += rd;
                        // Math.Min caps the value at 100 if more bytes arrive than declared. For
                        // example, 40960 of 81920 bytes gives 50.
                        int percent = (len > 0) ? (int)(Math.Min(cur, len) * 100 / len) : 0;
                        // Posting only on change limits UI calls to at most 101 per download.
                        if (percent != lastPercent)
                        {
                            lastPercent = percent;
                            this.onUI(() => this.prgDown.Value = percent);
                        }
                    }
                }

                this.onUI(() =>
                {
                    this.prgDown.Value = 100;
                    this.lblMessage.Text = "Installing support files...";
                });
                using (Process setup = new Process())
                {
                    setup.StartInfo.FileName = fPath;
                    setup.StartInfo.Arguments = "/quiet";
                    setup.StartInfo.UseShellExecute = false;
                    setup.Start();
                    setup.WaitForExit();
                }
                // finish must run on the UI thread. It clears mDownloading before Close, or
                // FormClosing would cancel the close.
                this.onUI(() => this.finish());
            }
            catch (Exception ex)
            {
                this.onUI(() =>
                {
                    MessageBox.Show(ex.Message, Common.APP_NAME);
                    this.finish();
                });
            }
        }

        private void finish()
        {
            this.mDownloading = false;
            this.Close();
        }

        private void onUI(Action action)
        {
            // If the handle is gone or the form is disposed, the action is dropped rather than
            // invoked.
            if (this.IsHandleCreated && !this.IsDisposed)
            {
                this.BeginInvoke(action);
            }
        }
    }
}
