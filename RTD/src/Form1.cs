using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace RTD
{
    public partial class Form1 : Form
    {
        private string mURL;
        private string mTargetPath;
        private string mAppPath;
        private bool mDownloading;
        private string mPar;
        private const string APP_NAME = "Runtime Downloader";

        #region Form Methods..

        public Form1(string url, string path, string message, string par)
        {
            InitializeComponent();
            mURL = url;
            mTargetPath = path;
            mPar = par;
            lblDownloading.Text = message;
            // to center the message
            lblDownloading.Left = (Width - lblDownloading.Width) / 2;
            // relative application path..
            mAppPath = Path.GetDirectoryName(Application.ExecutablePath) + "//OneClickDriver.exe";
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            start();
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (mDownloading)
            {
                BeginInvoke(new Action(() =>
                {
                    MessageBox.Show("Please wait till process completes", APP_NAME);
                }));
                e.Cancel = true;
            }
        }

        #endregion

        private void start()
        {
            // we will download file and shell exe
            downloadFile(mURL, mTargetPath);
        }

        // download and execute automatically
        private async Task downloadFile(string url, string target)
        {
            mDownloading = true;
            BeginInvoke(new Action(() =>
            {
                prgDown.Value = 0;
            }));
            await Task.Run(() =>
            {
                try
                {
                    // enable TLS protocol..
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    using HttpWebResponse res = (HttpWebResponse)WebRequest.Create(url).GetResponse();
                    using Stream strm = res.GetResponseStream();
                    string tempLocation = Path.GetTempPath();
                    string fPath = tempLocation + target;
                    // file length..
                    long len = res.ContentLength;
                    long cur = 0;
                    // 100 kbytes..
                    byte[] buffer = new byte[102400];
                    using FileStream fs = new FileStream(fPath, FileMode.Create);
                    // 100 kbytes at time..
                    int rd = 0;
                    while ((rd = strm.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        fs.Write(buffer, 0, rd);
                        cur += rd;
                        if (cur > len)
                        {
                            cur = len;
                        }
                        BeginInvoke(new Action(() =>
                        {
                            prgDown.Value = (int)((cur * 100) / len);
                        }));
                    }
                    fs.Close();
                    BeginInvoke(new Action(() =>
                    {
                        lblDownloading.Text = "Executing support files..";
                    }));
                    if (File.Exists(tempLocation + target))
                    {
                        Process setupProcess = new Process
                        {
                            StartInfo =
                            {
                                FileName = tempLocation + target,
                                // silently.. without user intervention..
                                Arguments = "/quiet"
                            }
                        };
                        setupProcess.Start();
                        // wait for exit..
                        setupProcess.WaitForExit();
                        // now execute the app OneClickDriver.exe
                        string par = "-firstrun";
                        if (mPar != null && mPar != "")
                        {
                            par = mPar;
                        }
                        Process appProcess = new Process
                        {
                            StartInfo =
                            {
                                FileName = mAppPath,
                                Arguments = par
                            }
                        };
                        appProcess.Start();
                        mDownloading = false;
                        BeginInvoke(new Action(() =>
                        {
                            Close();
                        }));
                    }
                }
                catch (Exception ex)
                {
                    mDownloading = false;
                    BeginInvoke(new Action(() =>
                    {
                        MessageBox.Show(ex.Message);
                        Close();
                    }));
                }
            });
        }
    }
}
