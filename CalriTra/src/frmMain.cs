/*
 * Runs a desktop driver scanning and updating tool whose whole interface is a set of local HTML
 * pages in a WebView2 control, with this form as the bridge between page scripts and the work done
 * in C#. Page scripts post JSON messages that web_WebMessageReceived dispatches by key, and C#
 * pushes results back by calling page functions through ExecuteScriptAsync. Every navigation sets
 * mCurrPage before calling loadPage, because web_NavigationCompleted picks the page's load handler
 * from mCurrPage. Scans, single updates and the update-all loop share the inProcess busy flag, and
 * long work runs on pool threads that return to the UI thread through BeginInvoke. Timers poll
 * marker files in the temp folder and call web services for broadcasts, license status and new
 * versions.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.CompilerServices;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net.Sockets;
using System.IO.Compression;
using Task = System.Threading.Tasks.Task;
using System.Globalization;
using WinForms = System.Windows.Forms;
using DFPBridge;

namespace CalriTra
{
    public partial class frmMain :  Form
    {

        List<REPORTITEM> mReport = new List<REPORTITEM>();
        /// <summary>
        /// Scan results as DriverItem objects. runDFPBridgeAsync replaces the list from the bridge,
        /// and fixNow rebuilds it from the report files in the temp folder. populateUI, countCats,
        /// updateDriver and sendDriverToIgnoreList read it. It is null after a failed bridge call.
        /// </summary>
        ArrayList mReportNew = new ArrayList();
        /// <summary>
        /// The single command-line string given to the constructor. Most checks compare it for
        /// exact equality with switches such as "-firstrun", "-scan", "-silentscan", "-alert1",
        /// "-alert3" and "-unreg", so extra text makes those checks fail. The "tid=" check is a
        /// substring search instead.
        /// </summary>
        string mParams = "";
        SYSTEMINFO mSystemInfo;
        SCANCOUNT mScanCounts;
        /// <summary>
        /// When true, closing the form hides it to the tray and cancels the close. init sets it
        /// from the minimizeOnClose setting. The Exit menu item and the update installer set it to
        /// false so that Close really ends the form.
        /// </summary>
        bool minToTray = true;
        bool mouseDown;
        Point lastLocation;
        /// <summary>
        /// Busy flag shared by scanning, single driver updates and the update-all loop. Each path
        /// sets it before starting work and clears it in its completion or failure branch.
        /// updateAll polls it to learn when one driver cycle is done, and FormClosing refuses to
        /// close while it is set.
        /// </summary>
        bool inProcess = false;
        /// <summary>
        /// Missing plus out-of-date driver count, recomputed by updateScanCountUI and balloonTip.
        /// Zero suppresses the alert dialogs and the close confirmation, and it lets doScan run a
        /// fresh scan instead of reusing earlier results.
        /// </summary>
        int mTotalErrors = 0;
        /// <summary>
        /// Registration state computed by processRegistration from the stored registration hash and
        /// expiry date. It is forced to false whenever mIsDisabled is set.
        /// </summary>
        bool mIsRegd = false;
        SETTINGS mSettings;
        /// <summary>
        /// Keeps the one-time tray and context-menu setup in frmMain_Load from running a second
        /// time.
        /// </summary>
        bool mIsLoaded = false;
        String mBroadcastURL = "";
        /// <summary>
        /// Guards so that the "-silentscan" and "-scan" startup modes act only once per process,
        /// even though the overview page, whose load handler checks them, is loaded many times.
        /// </summary>
        bool mSilentScanRun = false;
        bool mScanRun = false;
        /// <summary>
        /// Each timer is created where it is first needed. The broadcast, disabled, create-alert
        /// and create-scan timers switch themselves off after their work, while the alerts timer
        /// keeps running.
        /// </summary>
        System.Windows.Forms.Timer mTimBroadcast, mTimDisabled, mTimAlerts, mTimCreateAlert1, mTimCreateAlert2, mTimCreateScan;
        bool mBroadcastInProgress = false;
        /// <summary>
        /// Set once getDisabledStatus or getBroadcast has started its request, so the overview page
        /// does not schedule that check again on later loads.
        /// </summary>
        bool mDisabledHasBeenChecked = false;
        bool mBroadcastHasBeenChecked = false;
        /// <summary>
        /// Set by getDisabledStatus when the server reports the license as expired or disabled.
        /// processRegistration and onAboutPageLoaded then force mIsRegd to false.
        /// </summary>
        bool mIsDisabled = false;
        /// <summary>
        /// Set once the 60-second alerts timer has been started, so that overview reloads do not
        /// start another one. The showAlert methods move the main window off-screen only while this
        /// is still false.
        /// </summary>
        bool mAlertsInProgress = false;
        bool mTollFreeGot = false;
        bool mDownloaderShown = false;
        /// <summary>
        /// Set by doStopScan. A bridge result that arrives while this is set is discarded.
        /// onScanPageLoaded clears it, so a stop from an earlier scan does not affect the next one.
        /// </summary>
        bool mScanWasStopped = false;
        System.Windows.Forms.Timer mTimRestoreWin;
        /// <summary>
        /// One-shot flag. When set, FormClosing skips the "close without fixing" question, and it
        /// is cleared at the end of every FormClosing call.
        /// </summary>
        bool mAvoidClosingAlert = false;
        /// <summary>
        /// Set when the user accepts an update found by the silent check. The next
        /// checkUpdate(false), run by the check-updates page, then downloads without asking again
        /// and clears the flag.
        /// </summary>
        bool mAutoDownload = false;
        /// <summary>
        /// These five fields hold the parts of the mListUpdateAll entry that updateAll is working
        /// on, in the same order as that entry.
        /// </summary>
        string mCategoryId = "";
        string mDriverName = "";
        string mDriverKey = "";
        string mDriverFileSize = "";
        string mDriverLink = "";
        /// <summary>
        /// The window's Left value saved before a showAlert method moves the window to x = -1200.
        /// It is public, and the alert dialogs receive this form in their init calls.
        /// </summary>
        public int mLeftPosSaved;
        /// <summary>
        /// The first-run branch in onOverviewPageLoaded runs only while this is true, and firstRun
        /// sets it to false at its end.
        /// </summary>
        bool mFirstRun = true;
        /// <summary>
        /// Folder of the HTML pages with a trailing backslash. loadPage still adds its own "/"
        /// separator.
        /// </summary>
        string mHTMLBase = "";
        /// <summary>
        /// True when the settings field fv6mFlag is "1", as computed by processFV6M. Like
        /// registration, it unlocks whitelisting and update-all.
        /// </summary>
        bool mIsFV6M = false;
        /// <summary>
        /// The one FV6M dialog. While it is non-null, showAlertFV6M returns at once, and nothing in
        /// this file sets it back to null.
        /// </summary>
        dlgFV6M alertFV6M;
        /// <summary>
        /// Whitelist copy built by fillWhiteList, with each key stored as its own value. populateUI
        /// treats keys as prefixes of device IDs, while updateDriver and updateAll look up whole
        /// hardware IDs.
        /// </summary>
        Dictionary<String, String> mDictWhitelist = new Dictionary<string, string>();
        /// <summary>
        /// Default INF value read from the bridge output in fixDriver. It is passed to the unzip
        /// helper as its second argument for .zip and .cab downloads.
        /// </summary>
        String mDefaultINF = "";
        /// <summary>
        /// Page element id from the first part of an "updateDriver" message. The download
        /// completion handler uses it to mark that row as "Updated".
        /// </summary>
        String mDriverUIElem = "";
        string mTID = "";
        /// <summary>
        /// Makes sure Client_DownloadFileCompleted starts the installer at most once per download.
        /// fixDriver resets it before each update.
        /// </summary>
        bool mStartedInstaller = false;
        /// <summary>
        /// Set when runDriverInstaller reaches its end. init then shows "Fixed" instead of "Not Yet
        /// Fixed" on the overview.
        /// </summary>
        bool mFixesDone = false;
        /// <summary>
        /// Category breakdown from Common.getCatBreakup, holding CategoryItem entries. getCats
        /// turns it into the JSON object shown on the page.
        /// </summary>
        ArrayList mArrCats;

        /// <summary>
        /// True only while the updateAll loop is running.
        /// </summary>
        bool mHideFixAlerts = false;
        /// <summary>
        /// One string per outdated, non-whitelisted driver shown in the results, in the form
        /// "deviceID|deviceName|hardwareID|fileSize|downloadURL". populateUI rebuilds it, and
        /// updateAll reads it by index, using part 2 (the hardware ID) as the driver key.
        /// </summary>
        ArrayList mListUpdateAll;

        /// <summary>
        /// Indexed by (int)PAGES, so the order of these file names must match the order of the
        /// PAGES members exactly. For example, PAGES.SCAN_RESULTS is 6 and selects
        /// "outdated-drivers.html".
        /// </summary>
        public string[] PAGE_NAMES = new string[] {"index.html",
                                                    "scanning-screen.html",
                                                    "manage-setup.html",
                                                    "system-tools.html",
                                                    "settings.html",
                                                    "about.html",
                                                    "outdated-drivers.html",
                                                    "money-back.html",
                                                    "checking-updates.html"};

        bool mIsCheckUpdate = false;

        /// <summary>
        /// Adding or reordering a member here requires the same change in PAGE_NAMES and a case in
        /// web_NavigationCompleted.
        /// </summary>
        public enum PAGES { OVERVIEW, SCAN, STARTUP, TOOLS, SETTINGS, ABOUT, SCAN_RESULTS, REGISTER, CHECK_UPDATES };

        /// <summary>
        /// Shape of each message a page posts, for example {"key":"tool","value":"task_mgr"}.
        /// Json.NET fills the public fields by name, and a message without a value leaves value
        /// null.
        /// </summary>
        private struct JSONMSG
        {
            public string key;
            public string value;
        }

        /// <summary>
        /// Must be set before each loadPage call, because web_NavigationCompleted uses it, not the
        /// URL, to choose the page's load handler.
        /// </summary>
        public PAGES mCurrPage = PAGES.OVERVIEW;

        /// <summary>
        /// Service endpoints. Most are resolved once through ServiceUrl.Of when the class is first
        /// used, while the const entries are used exactly as written.
        /// </summary>
        private static readonly String URL_FIRST_UPDATE = ServiceUrl.Of("https://app-vendor.example/api/install-software");
        /// <summary>
        /// Ends with "reg=", so getBroadcast appends "y" or "n" for the registration state.
        /// </summary>
        private static readonly String URL_GET_BROADCAST = ServiceUrl.Of("https://admin.app-vendor.example/showongui.aspx?tid=std&pid=2&bitver=64&reg=");
        /// <summary>
        /// getDisabledStatus appends "?hash_key=" and the stored registration hash to this address.
        /// </summary>
        private static readonly String URL_GET_DISABLED = ServiceUrl.Of("https://app-vendor.example/api/license-remaining");
        private const String URL_POST_INSTALL = "https://www.app-vendor.example/install-complete";
        private static readonly String URL_TOLL_FREE = ServiceUrl.Of("http://api.admin.app-vendor.example/Showonlytfn.aspx");
       
        private static readonly String URL_SEND_TID = ServiceUrl.Of("https://www.driver-api.example/api/install");
        private const String URL_DISABLE = "https://www.status-check.example/isdisabled.asp?h=jk";
        private static readonly String URL_AUTHENTI = ServiceUrl.Of("https://www.driver-api.example/api/check-license-key");
        private static readonly String URL_CATEGORIES = ServiceUrl.Of("https://www.driver-api.example/api/parent-categories");
        private static readonly String URL_WHITELIST_DRIVER = ServiceUrl.Of("https://www.driver-api.example/api/ignore-list");
        private static readonly String URL_CHECK_UPDATE = ServiceUrl.Of("https://www.driver-api.example/api/version");

        /// <summary>
        /// Downloaded by dlgDownloader on first run and saved under the RUNTIME_EXE file name.
        /// </summary>
        private static readonly string URL_RUNTIME_DOWNLOADER = ServiceUrl.Of("https://download.visualstudio.microsoft.com/download/pr/e8b0aac4-7f86-4a7b-9a9a-448aa2b0f116/99a4178751b799db3d059b4b22b4451e/windowsdesktop-runtime-7.0.18-win-x64.exe");
        private const string RUNTIME_EXE = "windowsdesktop-runtime-7.0.18-win-x64.exe";


        /// <summary>
        /// The primary screen size is captured once here. Its height picks the footer margins on
        /// every page, with breakpoints at 768, 800 and 1080 pixels.
        /// </summary>
        public frmMain(string par)
        {
            InitializeComponent();

            this.mParams = par;

            this.mScreenWidth = WinForms.Screen.PrimaryScreen.Bounds.Width;
            this.mScreenHeight = WinForms.Screen.PrimaryScreen.Bounds.Height;
        }

        private async void frmMain_Load(object sender, EventArgs e)
        {
            // Clears the stored registration and tells the user to restart, but loading then
            // continues as usual.
            if (this.mParams == "-unreg")
            {
                Common.clearRegistration();
                MessageBox.Show("Registration was cleared. Restart the app.");
            }


            // The path to the temporary directory
            string tempPath = Path.GetTempPath();

            // create the webview2 environment  
            var webView2Environment = await CoreWebView2Environment.CreateAsync(null, tempPath, new CoreWebView2EnvironmentOptions());

            // ensure the core api is intialized
            await this.web.EnsureCoreWebView2Async(webView2Environment);

            // turn off unwanted view settings
            this.web.CoreWebView2.Settings.IsStatusBarEnabled = false;
            // The environment created above keeps its WebView2 user data in the temp folder. These
            // settings switch off browser keys, the default context menu and dev tools so the page
            // behaves like application UI rather than a browser tab.
            this.web.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
            this.web.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            this.web.CoreWebView2.Settings.AreDevToolsEnabled = false;

            // ready to go. lets load the page
            mHTMLBase = Application.StartupPath + "\\html-1080-680\\";
            if (mScreenHeight <= 768)
            {
                mHTMLBase = Application.StartupPath + "\\html-1080-680\\";
            }

            
            // The first navigation comes only after both awaits, because the overview load handler
            // calls page scripts through CoreWebView2, which exists only once
            // EnsureCoreWebView2Async has finished.
            this.mCurrPage = PAGES.OVERVIEW;
            loadPage(PAGE_NAMES[(int)PAGES.OVERVIEW]);

            // Polls the temp folder once a second for restore.dup, the marker that brings the
            // window back from the tray. This timer is never stopped.
            this.mTimRestoreWin = new System.Windows.Forms.Timer();
            this.mTimRestoreWin.Tick += MTimRestoreWin_Tick;
            this.mTimRestoreWin.Interval = 1000;
            this.mTimRestoreWin.Start();

            if (this.mIsLoaded == false)
            {

                this.contextMenuStrip1.ForeColor = System.Drawing.Color.White;
                this.contextMenuStrip1.BackColor = System.Drawing.Color.FromArgb(16, 107, 187);
                this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;

                // The designer leaves the tray icon visible. It is hidden here and shown again
                // only when the form hides itself to the tray.
                this.notifyIcon1.Visible = false;

                this.mIsLoaded = true;
            }

            this.BackgroundImageLayout = ImageLayout.Zoom;


            //set tid value if passed param - first install
            if (this.mParams.IndexOf("tid=") > -1)
            {
                // Expects exactly one '=' in the parameter. For example, "tid=abc" splits into two
                // parts and gives the TID "abc", while "tid=a=b" splits into three parts and is
                // ignored.
                String[] ar = this.mParams.Split('=');
                if(ar.Length == 2)
                {
                    String tid = ar[1];
                    this.mTID = tid;
                    // Not awaited, so the TID upload runs in the background while loading
                    // continues.
                    this.sendTIDValue(tid);
                }
            }
            else
            {
                // Without a "tid=" parameter, the TID saved by Common is used instead.
                this.mTID = Common.getTIDValue();
            }

            if (this.mTollFreeGot == false)
            {
                this.getTollFree();
            }


            // Ordinary launches check for updates silently. First run, alert launches and scan
            // launches skip the check.
            if ((this.mParams != "-firstrun") && (this.mParams != "-alert1") && (this.mParams != "-alert3") && (this.mParams != "-silentscan") && (this.mParams != "-scan"))
            {
                //check updates silently
                this.checkUpdate(true);
            }

            // Alert launches start hidden with only the tray icon showing. The alert dialogs
            // themselves come from the marker files polled by the alerts timer.
            if ((mParams == "-alert1") || (mParams == "-alert3"))
            {
                Hide();
                this.notifyIcon1.Visible = true;
                this.ShowInTaskbar = false;
            }
        }

        /// <summary>
        /// Posts the product id and the TID as JSON with the shared Authorization header. A failing
        /// GetResponse is caught and ignored, and a successful response is parsed and then dropped.
        /// </summary>
        public async System.Threading.Tasks.Task sendTIDValue(String tidValue)
        {

            await Task.Run(() =>
            {
                // The TLS 1.2 setting is process-wide through ServicePointManager, and each
                // network method in this form sets it before creating its request.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                String strJsonData = "{\"pid\": \"PRODUCT_ID_PLACEHOLDER\",\"tid\": \"" + tidValue + "\"}";
                byte[] dataBytes = Encoding.UTF8.GetBytes(strJsonData);
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(URL_SEND_TID);
                req.Headers.Add("Authorization", Common.HEADER_AUTH_VALUE);
                req.Method = "POST";
                req.ContentType = "application/json";
                req.ContentLength = dataBytes.Length;
                using (var stream = req.GetRequestStream()) stream.Write(dataBytes, 0, dataBytes.Length);

                WebResponse response = null;

                try
                {
                    response = req.GetResponse();                    
                }
                catch (Exception ex)
                {
                }

                if (response != null)
                {
                    var streamReader = new StreamReader(response.GetResponseStream());
                    string jsonResult = streamReader.ReadToEnd();
                    response.Close();
                    var msg = JsonConvert.DeserializeObject(jsonResult);
                }
            });
        }
        
        
        /// <summary>
        /// Navigation is asynchronous, so page scripts cannot be called right after this returns.
        /// The work belongs in the matching onXxxPageLoaded handler that web_NavigationCompleted
        /// runs.
        /// </summary>
        public void loadPage(String filename)
        {
            this.web.CoreWebView2.Navigate("file://" + this.mHTMLBase + "/" + filename);
        }
        
        
        
        
        private void web_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Key of the last message handled. It is stored after the switch, so when a handler starts
        /// a navigation the register page later reads the key that caused it. For example, an
        /// unregistered "updateAll" leads to setSourcePage("updateAll").
        /// </summary>
        String mLastWebCommand = "";
        private void web_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            // Pages must post a JSON object with key and value fields. Unknown keys fall through
            // the switch but are still stored in mLastWebCommand.
            JSONMSG msg = JsonConvert.DeserializeObject<JSONMSG>(e.WebMessageAsJson);
            
            switch(msg.key)
            {
                case "webMin":
                    this.WindowState = FormWindowState.Minimized;
                    break;
                
                case "webClose":
                    this.Close();
                    break;
                
                case "webOverviewTab":
                    this.mCurrPage = PAGES.OVERVIEW;
                    loadPage(PAGE_NAMES[(int)PAGES.OVERVIEW]);
                    break;

                case "webScanTab":
                    this.mCurrPage = PAGES.SCAN;
                    loadPage(PAGE_NAMES[(int)PAGES.SCAN]);
                    break;

                case "webStartupTab":
                    this.mCurrPage = PAGES.STARTUP;
                    loadPage(PAGE_NAMES[(int)PAGES.STARTUP]);
                    break;

                case "webToolsTab":
                    this.mCurrPage = PAGES.TOOLS;
                    loadPage(PAGE_NAMES[(int)PAGES.TOOLS]);
                    break;

                case "webSettingsPage":
                    this.mCurrPage = PAGES.SETTINGS;
                    loadPage(PAGE_NAMES[(int)PAGES.SETTINGS]);
                    break;

                case "webAboutPage":
                    this.mCurrPage = PAGES.ABOUT;
                    loadPage(PAGE_NAMES[(int)PAGES.ABOUT]);
                    break;

                case "webRegisterPage":
                    this.mCurrPage = PAGES.REGISTER;
                    loadPage(PAGE_NAMES[(int)PAGES.REGISTER]);
                    break;

                case "stopScan":
                    doStopScan();
                    break;

                // The value has the form "elementId|driverKey", where the key is a device ID with
                // backslashes written as '~'.
                case "updateDriver":
                    updateDriver(msg.value);
                    break;

                case "updateAll":
                    doUpdateAll();
                    break;

                // The value has the form "email|license", split on '|' in doRegister.
                case "register":
                    doRegister(msg.value);
                    break;

                // The value is a JSON array of 17 strings, in the order that updateSettingsUI
                // sends.
                case "updateSettings":
                    updateSettingsData(msg.value);
                    break;

                case "webSupport":
                    webSupport();
                    break;

                case "webEULA":
                    webEULA();
                    break;

                case "webPrivacy":
                    webPrivacy();
                    break;

                case "webUninstall":
                    webUninstall();
                    break;

                case "checkUpdates":
                    checkUpdates();
                    break;

                // With force false, doScan either reuses the report files through fixNow or runs a
                // new scan, depending on the error count and on whether the files exist.
                case "fixNow":
                    callScan(false);
                    break;

                case "tool":
                    launchTool(msg.value);
                    break;
            }

            mLastWebCommand = msg.key;
        }
       
        
        /// <summary>
        /// Every page runs its own load handler here, because page functions such as updateInfo or
        /// showCats can be called only after the document has loaded.
        /// </summary>
        private void web_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            switch(this.mCurrPage)
            {
                case PAGES.OVERVIEW: onOverviewPageLoaded(); break;
                case PAGES.SCAN: onScanPageLoaded(); break;
                case PAGES.TOOLS: onToolsPageLoaded(); break;
                case PAGES.STARTUP: onStartupPageLoaded(); break;
                case PAGES.SETTINGS: onSettingsPageLoaded(); break;
                case PAGES.ABOUT: onAboutPageLoaded(); break;
                case PAGES.SCAN_RESULTS: onScanResultsPageLoaded(); break;
                case PAGES.REGISTER: onRegisterPageLoaded(); break;
                case PAGES.CHECK_UPDATES: onCheckUpdatesPageLoaded(); break;
            }
        }




        ////////////////      OVERVIEW PAGE

        private void onOverviewPageLoaded()
        {
            // Footer margins use the height captured in the constructor. For example, a 900-pixel
            // screen fails the 768 and 800 checks and gets 120px, while screens taller than 1080
            // get no call and keep the page's own margin.
            int h = this.mScreenHeight;
            // The first-run branch works only once. firstRun clears mFirstRun, so later overview
            // loads go to init instead.
            if (this.mParams == "-firstrun" && (this.mFirstRun == true))
            {
                if (h <= 768)
                {

                    setFooterMargin("margin-top:60px;");
                }
                else if (h <= 800)
                {
                    setFooterMargin("margin-top:80px;");

                }
                else if (h <= 1080)
                {

                    setFooterMargin("margin-top:120px;");
                }

                this.firstRun();

            }
            else
            {
                this.init();
            }

            if (this.mParams == "-silentscan")
            {
                // The overview page is loaded again and again, and mSilentScanRun keeps the forced
                // scan to a single run per process.
                if (!this.mSilentScanRun)
                {
                    this.mSilentScanRun = true;

                    // With minimize-on-close on, the silent scan runs from the tray. Otherwise the
                    // window is shown minimized on the taskbar.
                    if (this.mSettings.minimizeOnClose == "1")
                    {
                        this.Hide();
                        this.notifyIcon1.Visible = true;
                        this.ShowInTaskbar = false;
                    }
                    else
                    {
                        this.Show();
                        this.WindowState = FormWindowState.Minimized;
                        this.ShowInTaskbar = true;
                    }

                    this.callScan(true);
                }

            }

            // Only switches to the scan page, whose load handler starts the forced scan.
            if (this.mParams == "-scan")
            {
                if (!this.mScanRun)
                {
                    this.mScanRun = true;

                    this.Show();
                    this.WindowState = FormWindowState.Normal;
                    this.ShowInTaskbar = true;

                    this.mCurrPage = PAGES.SCAN;
                    loadPage(PAGE_NAMES[(int)PAGES.SCAN]);
                }
            }

            // One-shot, three-second delay before the broadcast request. The tick handler disables
            // the timer, and getBroadcast sets mBroadcastHasBeenChecked.
            if (this.mBroadcastHasBeenChecked == false)
            {
                this.mTimBroadcast = new System.Windows.Forms.Timer();
                this.mTimBroadcast.Tick += MTimBroadcast_Tick;
                this.mTimBroadcast.Interval = 3000;
                this.mTimBroadcast.Start();
            }

            // Only registered copies check the license status, after a 100 ms delay so the
            // overview can finish drawing first.
            if ((this.mIsRegd == true) && (this.mDisabledHasBeenChecked == false))
            {
                this.mTimDisabled = new System.Windows.Forms.Timer();
                this.mTimDisabled.Tick += MTimDisabled_Tick;
                this.mTimDisabled.Interval = 100;
                this.mTimDisabled.Start();
            }

            // Unregistered copies poll for alert marker files every 60 seconds. mAlertsInProgress
            // keeps this to one timer.
            if ((this.mIsRegd == false) && (this.mAlertsInProgress == false))
            {
                this.mTimAlerts = new System.Windows.Forms.Timer();
                this.mTimAlerts.Tick += MTimAlerts_Tick;
                this.mTimAlerts.Interval = 60000;
                this.mTimAlerts.Start();

                this.mAlertsInProgress = true;
            }


            // Cached category JSON stored by getCats. When no errors are known it is replaced with
            // a single zero entry, so the page shows {"Outdated Drivers":0}. The text is placed
            // inside single quotes in the script call.
            String catCounts = Common.getCatCounts();
            if (mTotalErrors == 0)
            {
                catCounts = "{" + "\"Outdated Drivers\":0}";
            }
            this.web.ExecuteScriptAsync("showCats('" + catCounts + "');");

        }

        int mScreenWidth = 0;
        int mScreenHeight = 0;

        /// <summary>
        /// val is a whole CSS declaration such as "margin-top:60px;", passed to the page's
        /// adjustFooterTopMargin function.
        /// </summary>
        void setFooterMargin(string val)
        {
            this.web.ExecuteScriptAsync("adjustFooterTopMargin('" + val + "');");
        }

        ////////////////      SCAN PAGE
        private void onScanPageLoaded()
        {
            // Settings are loaded first because processFV6M reads them. Registration is checked
            // only outside FV6M mode. The page ends by starting a forced scan.
            this.mSettings = Common.getSettings();

            this.processFV6M();
            if(!this.mIsFV6M)
            {
                this.processRegistration();
            }
            this.mSystemInfo = Common.getSysInfo();
            this.mScanCounts = Common.getScanCounts();
            this.updateScanCountUI();
            this.updateSystemInfoUI();
            this.toggleControlsForScan(false);
            this.mScanWasStopped = false;

            int h = this.mScreenHeight;

            if (h <= 768)
            {
                setFooterMargin("margin-top:10px;");
            }
            else if (h <= 800)
            {

                setFooterMargin("margin-top:60px;");
            }
            else if (h <= 1080)
            {

                setFooterMargin("margin-top:120px;");
            }
            this.doScan(true);
        }

        /// <summary>
        /// Passes a JavaScript boolean literal to the page. false disables the page controls during
        /// a scan, and true restores them.
        /// </summary>
        private void toggleControlsForScan(bool flag)
        {
            String val = "false";
            if (flag)
            {
                val = "true";
            }
            this.web.ExecuteScriptAsync("toggleControlsForScan(" + val + ");");
        }

        /// <summary>
        /// Records the scan date, then either scans or shows the earlier results. A scan runs when
        /// no errors are known, when report files are missing, or when force is true. For example,
        /// with 5 known errors, files present and force false, it goes to fixNow and reuses the
        /// files.
        /// </summary>
        public void doScan(bool force)
        {
            Common.updateLastScanDate(DateTime.Now.ToString("dd MMMM yyyy, h:mm tt"));
            if (((mTotalErrors == 0) || (Common.areFilesMissing())) || force)
            {
                if ((this.mParams == "-silentscan") && (!this.mSilentScanRun))
                {
                    this.mSilentScanRun = true;

                    if (this.mSettings.minimizeOnClose == "1")
                    {
                        this.Hide();
                        this.notifyIcon1.Visible = true;
                        this.ShowInTaskbar = false;
                    }
                    else
                    {

                        this.Show();
                        this.WindowState = FormWindowState.Minimized;
                    }
                }
                else
                {
                    this.Show();
                }
                // Not awaited. The scan continues on a pool thread, and doScan returns straight
                // away.
                this.runDFPBridgeAsync();
            }
            else
            {
                this.fixNow();
            }
        }
        
        /// <summary>
        /// Sets inProcess, then runs Common.checkForFiles and Common.callDFPBridge on a pool
        /// thread. The results are handled on the UI thread through BeginInvoke. A null report
        /// means the scan failed and Common.mDFPError holds the reason.
        /// </summary>
        public async Task runDFPBridgeAsync()
        {
            this.inProcess = true;
            this.BeginInvoke((System.Action)(() =>
            {
            }));

            await Task.Run(() =>
            {

                Common.checkForFiles();
                mReportNew = Common.callDFPBridge();
                if (mReportNew != null)
                {
                    this.BeginInvoke((System.Action)(() =>
                    {
                    this.WindowState = FormWindowState.Normal;
                    this.mScanCounts = Common.getScanCounts();

                        // A non-empty Common.mDFPError stops the report from being shown, even
                        // when a report list came back.
                        if((Common.mDFPError != null) && (Common.mDFPError != ""))
                        {
                            MessageBox.Show("Error encountered :" + Common.mDFPError, Common.APP_NAME);
                            return;
                        }

                        // doStopScan ran while the bridge was working, so this finished result is
                        // dropped and the overview is shown instead.
                        if(this.mScanWasStopped == true)
                        {
                            this.inProcess = false;
                            this.mScanWasStopped = false;

                            this.mCurrPage = PAGES.OVERVIEW;
                            this.loadPage(this.PAGE_NAMES[(int)PAGES.OVERVIEW]);

                            return;
                        }

                    this.showReport();
                    this.inProcess = false;
                    }));
                }
                else
                {

                    // Failure branch: after the error message it goes through doStopScan, which
                    // also returns to the overview.
                    this.BeginInvoke((System.Action)(() =>
                    {
                        MessageBox.Show("Error encountered :" + Common.mDFPError, Common.APP_NAME);

                    this.WindowState = FormWindowState.Normal;
                    this.inProcess = false;
                    this.mScanCounts = Common.getScanCounts();

                    this.doStopScan();
                    }));
                }
            });
        }

        /// <summary>
        /// Does not stop the running bridge call. It only sets flags so that runDFPBridgeAsync
        /// discards the result when it arrives, then restores the controls and returns to the
        /// overview.
        /// </summary>
        void doStopScan()
        {
            this.inProcess = false;
            this.mScanWasStopped = true;

            this.toggleControlsForScan(true);


            this.mCurrPage = PAGES.OVERVIEW;
            this.loadPage(this.PAGE_NAMES[(int)PAGES.OVERVIEW]);

        }

        /// <summary>
        /// Navigation only. onScanResultsPageLoaded fills the page once it has loaded.
        /// </summary>
        public void showReport()
        {
            this.inProcess = false;
            this.mCurrPage = PAGES.SCAN_RESULTS;
            this.loadPage(this.PAGE_NAMES[(int)PAGES.SCAN_RESULTS]);
        }



        ////////////////      SCAN RESULTS PAGE
        private void onScanResultsPageLoaded()
        {
            // The whitelist must be filled before populateUI, which skips whitelisted devices, and
            // mArrCats must be refreshed before getCats reads it.
            this.mSettings = Common.getSettings();
            this.fillWhiteList();

            this.processFV6M();
            if (!this.mIsFV6M)
            {
                this.processRegistration();
            }

            this.mSystemInfo = Common.getSysInfo();
            this.mScanCounts = Common.getScanCounts();

            // populateUI recomputes the counts and calls viewTotals again, so these first totals
            // are soon replaced.
            this.viewTotals(); 
            this.populateUI();
            this.mArrCats = Common.getCatBreakup();

            getCats();


            int h = this.mScreenHeight;

            if (h <= 768)
            {
                setFooterMargin("margin-top:-10px;");
            }
            else if (h <= 800)
            {
                setFooterMargin("margin-top:0px;");
            }
            else if (h <= 1080)
            {

                setFooterMargin("margin-top:90px;");
            }


        }

        /// <summary>
        /// The error count is missing plus out of date. For example, 2 missing and 3 out of date
        /// give "5" and "5 outdated drivers found on your Computer". The values are placed inside
        /// double quotes in the script call.
        /// </summary>
        void viewTotals()
        {
            int errors = this.mScanCounts.missing + this.mScanCounts.outOfDate;
            String errorCount = errors.ToString();
            String errorText = errors.ToString() + " outdated drivers found on your Computer";
            String lastScan = "Last Scan: " + Common.getLastScanDate();
            this.web.ExecuteScriptAsync("updateTotals(\"" + errorCount + "\",\"" + errorText + "\",\"" + lastScan + "\");");
        }

        /// <summary>
        /// Counts drivers per driverClass, skipping items with no class and items already marked
        /// updated. For example, two Display drivers and one updated Net driver give {"Display":2}.
        /// </summary>
        private Dictionary<String, int> countCats()
        {
            Dictionary<String, int> catCounts = new Dictionary<string, int>();

            String strCat = "";
            int count = 0;
            foreach (DriverItem item in this.mReportNew)
            {
                strCat = item.driverClass;
                if ((strCat == null) || (strCat == "") || (item.status == Common.DRIVER_STATUS_UPDATED))
                {
                    continue;
                }

                if (catCounts.ContainsKey(strCat))
                {

                    count = catCounts[strCat];
                    count++;
                    catCounts[strCat] = count;

                }
                else
                {
                    catCounts.Add(strCat, 1);
                }
            }

            return catCounts;   
        }
        /// <summary>
        /// Rebuilds the lookup from Common.mlstWhitelist, dropping duplicate entries. An empty or
        /// null list leaves the lookup empty.
        /// </summary>
        public void fillWhiteList()
        {
            this.mDictWhitelist.Clear();

            if ((Common.mlstWhitelist != null) && (Common.mlstWhitelist.Count > 0))
            {
                foreach (string k in Common.mlstWhitelist)
                {
                    if (!this.mDictWhitelist.ContainsKey(k))
                    {
                        this.mDictWhitelist.Add(k, k);
                    }
                }
            }
        }
        /// <summary>
        /// Builds the results table as text. Each outdated, non-whitelisted driver becomes one row
        /// of '|'-separated fields: installed date, latest date, name, installed version, latest
        /// version, then the device ID with '\' written as '~'. Each row ends with '='. It also
        /// rebuilds mListUpdateAll and adjusts and saves the counts before sending the table to the
        /// page.
        /// </summary>
        public void populateUI()
        {
            int whiteListCount = 0;
            int outdated = 0;
            int counter = 1;
            // Starts from the stored counts. Up-to-date drivers are added to uptoDate, and
            // whitelisted ones are later subtracted from outOfDate.
            SCANCOUNT sCounts = Common.getScanCounts();
            StringBuilder sb = new StringBuilder("");

            this.mListUpdateAll = new ArrayList();
            //hardware_id// here we are passing Device_id instead of Hardware_id
            StringBuilder sbUpdateAll = new StringBuilder("{\"hardware_id\":\"");
            foreach (DriverItem item in this.mReportNew)
            {
                if (item.status != Common.DRIVER_STATUS_OUTOFDATE)
                {
                    sCounts.uptoDate = sCounts.uptoDate + 1;
                }
                else
                {

                    //check whitelist first
                    if (this.mIsRegd == true || this.mIsFV6M == true)
                    {
                        bool inWlist = false;
                        string devID = item.deviceID;
                        foreach (KeyValuePair<string, string> wrds in this.mDictWhitelist)
                        {
                            string wStr = wrds.Key;
                            // Prefix match. A whitelist key matches any device ID that starts with
                            // it, and each matching driver adds one to whiteListCount.
                            if (devID.StartsWith(wStr))
                            {
                                whiteListCount++;
                                inWlist = true;
                                break;
                            }
                        }

                        if (inWlist)
                        {
                            continue;
                        }

                    }


                    outdated++;

                    //COL 2 - DRIVER INSTALLED DATE
                    String strItemInstalledDate = "";
                    // Defaults to now and is reused for the latest date below. Only the formatted
                    // string is appended to the row.
                    DateTime dtInstalled = DateTime.Now;
                    if (item.driverDate != null && item.driverDate != "")
                    {
                        // A dash picks the "yyyy-MM-dd" format, and anything else is parsed as
                        // "yyyyMMdd". Any other format makes ParseExact throw, and nothing in this
                        // method catches it.
                        if (item.driverDate.IndexOf("-") > -1)
                        {
                            dtInstalled = DateTime.ParseExact(item.driverDate, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            dtInstalled = DateTime.ParseExact(item.driverDate, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
                        }
                        strItemInstalledDate = dtInstalled.ToString("dd MMM yyyy");
                        sb.Append(strItemInstalledDate + "|");
                    }
                    else
                    {
                        sb.Append("--" + "|");
                    }

                    //COL 3  - DRIVER LATEST DATE
                    String strItemLatestDate = "";
                    if (item.latestDate != null && item.latestDate != "")
                    {
                        if (item.latestDate.IndexOf("-") > -1)
                        {
                            dtInstalled = DateTime.ParseExact(item.latestDate, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            dtInstalled = DateTime.ParseExact(item.latestDate, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
                        }
                        strItemLatestDate = dtInstalled.ToString("dd MMM yyyy");
                        sb.Append(strItemLatestDate + "|");
                    }
                    else
                    {
                        sb.Append("--" + "|");
                    }

                    //COL 4 - DRIVER MODEL
                    if (item.deviceName == null || item.deviceName == "")
                    {
                        sb.Append("Unknown driver name" + "|");
                    }
                    else
                    {
                        sb.Append(item.deviceName + "|");
                    }
                    //COL 5 - INSTALLED VERSION
                    sb.Append(item.driverVersion + "|");

                    //COL 6 - LATEST VERSION
                    sb.Append(item.latestVersion + "|");


                    if (item.status == Common.DRIVER_STATUS_OUTOFDATE)
                    {
                        // Entry consumed by updateAll. Its field order must match the indexes read
                        // there.
                        String sbUA = item.deviceID + "|" + item.deviceName + "|" +
                            item.hardwareID + "|" + item.fileSize + "|" +
                            item.downloadURL;
                        mListUpdateAll.Add(sbUA);


                        String id = item.deviceID;

                        // Line breaks are removed and backslashes turned into '~' for the row id,
                        // while the JSON copy doubles backslashes instead. For example, PCI\VEN_1
                        // becomes PCI~VEN_1 in the row and PCI\\VEN_1 in the JSON text.
                        // updateDriver reverses the '~' form.
                        id = id.Replace("\n", "");
                        id = id.Replace("\r", "");
                        String strJson = id.Replace("\\", "\\\\");
                        id = id.Replace("\\", "~");

                        sb.Append(id);

                        // counter starts at 1, so a comma goes before every ID except the first.
                        if (counter > 1)
                        {
                            sbUpdateAll.Append(",");
                        }
                        sbUpdateAll.Append(strJson);
                    }

                   
                    sb.Append("=");

                    counter++;
                }
            }
            sbUpdateAll.Append("\"}");


            // Whitelisted drivers are taken off the out-of-date count, clamped at 0. For example,
            // 3 out of date with 4 whitelisted matches gives 0.
            if (whiteListCount > 0)
            {
                sCounts.outOfDate = sCounts.outOfDate - whiteListCount;
            }
            if (sCounts.outOfDate < 0)
            {
                sCounts.outOfDate = 0;
            }
            Common.updateCounts(sCounts.uptoDate, sCounts.outOfDate, sCounts.missing);

            this.mScanCounts = sCounts;

            this.viewTotals();

            string data = sb.ToString();
            data = data.Replace("\n", "");

            // The table is placed inside a JavaScript template literal, which is why line breaks
            // are stripped first. The page's showReport splits rows on '=' and fields on '|'.
            this.web.ExecuteScriptAsync("data=`" + data + "`;  showReport();");

            Dictionary<String, int> catCounts = this.countCats();
            String cats = JsonConvert.SerializeObject(catCounts);
            this.getCats();


            // When nothing outdated remains, the user is told so and returned to the overview
            // instead of seeing an empty table.
            if (sCounts.outOfDate <= 0)
            {
                MessageBox.Show("Hurray! No outdated driver has been found in your system", Common.APP_NAME);
                this.mCurrPage = PAGES.OVERVIEW;
                this.loadPage(this.PAGE_NAMES[(int)PAGES.OVERVIEW]);
                return;
            }
        }

        void toggleControlsForUpdate(bool flag)
        {
            String btnVal = "false";
            if (flag)
            {
                btnVal = "true";
            }

            this.web.ExecuteScriptAsync("toggleControlsForUpdate(" + btnVal + ");");
        }
        /// <summary>
        /// The message value is "elementId|driverKey". The key is turned back from '~' to '\' and
        /// matched against device IDs with line breaks removed, which mirrors the encoding in
        /// populateUI. The busy check comes after the lookup, and the actual update runs in
        /// fixDriver.
        /// </summary>
        void updateDriver(string val)
        {
            string[] valParts = val.Split('|');
            string driverKey = valParts[1];


            this.mDriverUIElem = valParts[0];

            DriverItem driverItem = null;
            driverKey = driverKey.Replace("~", "\\");
            foreach (DriverItem item in mReportNew)
            {
                if (item.deviceID.Replace("\n", "").Replace("\r", "") == driverKey)
                {
                    driverItem = item;
                    break;
                }
            }

            String categoryId = driverItem.deviceID;
            String name = driverItem.deviceName;
            String hwID = driverItem.hardwareID;
            String fSize = driverItem.fileSize;
            String dURL = driverItem.downloadURL;

            if (this.inProcess)
            {
                MessageBox.Show("A driver update is already in progress. Please let it finish first.", Common.APP_NAME);
                return;
            }
            this.inProcess = true;
            this.toggleControlsForUpdate(false);

            // Registered copies add the hardware ID to the saved whitelist and move one driver
            // from out of date to up to date in the stored counts before the update runs.
            if ((this.mIsRegd == true) && (!this.mDictWhitelist.ContainsKey(hwID)))
            {
                Common.mlstWhitelist.Add(hwID);
                Common.saveSettings(Common.getSettings());

                SCANCOUNT sCounts = Common.getScanCounts();
                sCounts.uptoDate = sCounts.uptoDate + 1;
                sCounts.outOfDate = sCounts.outOfDate - 1;
                Common.updateCounts(sCounts.uptoDate, sCounts.outOfDate, sCounts.missing);
            }
            // Not awaited. fixDriver returns at its first await, and it receives the device ID,
            // the name and the hardware ID.
            fixDriver(categoryId, name, hwID);
        }
        /// <summary>
        /// Full path of the file being downloaded, read by Client_DownloadFileCompleted when it
        /// starts the installer.
        /// </summary>
        string mDownloadFile = "";

        /// <summary>
        /// Runs DFPBridge.exe from the temp folder with the quoted driver key and an output file
        /// name, and waits for it to exit. It then reads that JSON file from the temp folder to get
        /// the download link and default INF, picks a local file name by extension, and starts an
        /// asynchronous download. The installer starts from the download completion handler, not
        /// here.
        /// </summary>
        async Task fixDriver(string categoryId, string name, string driverKey)
        {
            string downloadURL = "";
            string param = categoryId + " ";
            mDefaultINF = "";
            this.BeginInvoke((System.Action)(() =>
            {
                this.web.ExecuteScriptAsync("toggleProgress(true);");
            }));

            string tempPath = Path.GetTempPath();


            // A timestamp name such as 20240101_101500.dat in the "yyyyMMdd_hhmmss" pattern, where
            // hh is the 12-hour clock.
            string outputFile = System.DateTime.Now.ToString("yyyyMMdd_hhmmss") + ".dat";

            var exePath = tempPath + "DFPBridge.exe";
            param = "\"" + driverKey + "\" " + outputFile;
            var startInfo = new ProcessStartInfo();
            startInfo.FileName = exePath;
            startInfo.Arguments = param;
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;

            bool isError = false;
            this.mStartedInstaller = false;

            // The bridge process is started and awaited off the UI thread, so every UI change
            // inside this lambda goes through BeginInvoke.
            await Task.Run(() =>
            {

                Process exeProcess = new Process();
                exeProcess.StartInfo = startInfo;
                exeProcess.EnableRaisingEvents = true;
                try
                {
                    exeProcess.Start();
                    exeProcess.WaitForExit();

                }
                catch (Exception e)
                {
                    isError = true;
                } // ignore errors
                // The return inside the queued lambda only ends that lambda. fixDriver itself
                // carries on to the output file check below.
                if (isError)
                {
                    this.BeginInvoke((System.Action)(() =>
                    {
                        this.web.ExecuteScriptAsync("toggleProgress(false);");
                        this.inProcess = false;
                        this.web.ExecuteScriptAsync("toggleControlsForUpdate(true);");

                        this.mSystemInfo = Common.getSysInfo();
                        this.mScanCounts = Common.getScanCounts();
                        this.viewTotals();
                        return;
                    }));
                }
                else
                {
                    exeProcess.Close();

                    this.BeginInvoke((System.Action)(() =>
                    {
                    this.mSystemInfo = Common.getSysInfo();
                    this.mScanCounts = Common.getScanCounts();
                    this.viewTotals();
                    }));
                }

                // Queued after both the success and the failure branch.
                this.BeginInvoke((System.Action)(() =>
                {
                this.web.ExecuteScriptAsync("enableUpdateButtons();");
                }));

            });



            // The rest of the method runs after the await, possibly on a pool thread when called
            // from updateAll. So page calls are queued through BeginInvoke, while inProcess is
            // cleared directly.
            if (!File.Exists(tempPath + "/" + outputFile))
            {
                this.inProcess = false;
                this.BeginInvoke((System.Action)(() =>
                {
                    this.web.ExecuteScriptAsync("toggleProgress(false);");
                    this.web.ExecuteScriptAsync("toggleControlsForUpdate(true);");
                    MessageBox.Show(" Error driver file could not be downloaded.", Common.APP_NAME);
                }));

                return;
            }

            // The bridge output is expected to be an object with a boolean success and a data
            // object.
            dynamic file = JsonConvert.DeserializeObject(System.IO.File.ReadAllText(tempPath + "/" + outputFile));


            if (file.success == true)
            {

                try
                {
                    JObject jsonData = file.data;
                    string dLink = "";
                    string defaultInf = "";

                    if (file.success == true)
                    {
                        // Reads data by position, not by name. The link is the leaf reached by
                        // four First steps into data, and the default INF is two siblings after
                        // the entry holding it. If anything throws, the catch leaves downloadURL
                        // empty, and the extension check below then reports an unknown file.
                        dLink = (string)jsonData.First.First.First.First;
                        defaultInf = (string)jsonData.First.First.First.Next.Next;
                    }

                    downloadURL = dLink;
                    mDefaultINF = defaultInf;
                }
                catch (Exception)
                {
                }
            }
            else
            {
                this.inProcess = false;
                this.BeginInvoke((System.Action)(() =>
                {
                    this.web.ExecuteScriptAsync("toggleProgress(false);");
                    this.web.ExecuteScriptAsync("toggleControlsForUpdate(true);");
                    MessageBox.Show(" Error driver file could not be downloaded.", Common.APP_NAME);
                }));
                return;
            }
            string downloadFile = "";

            // The extension is found by a substring search anywhere in the URL, in the order .exe,
            // .zip, .cab, .msi. A URL containing both ".zip" and ".exe" is therefore saved as
            // testdriver.exe. The fixed names in the temp folder overwrite any earlier download.
            if (downloadURL != null && downloadURL.ToLower().IndexOf(".exe") > -1)
            {
                downloadFile = "testdriver.exe";
            }
            else if (downloadURL != null && downloadURL.ToLower().IndexOf(".zip") > -1)
            {
                downloadFile = "testdriver.zip";
            }
            else if (downloadURL != null && downloadURL.ToLower().IndexOf(".cab") > -1)
            {
                downloadFile = "testdriver.cab";
            }
            else if (downloadURL != null && downloadURL.ToLower().IndexOf(".msi") > -1)
            {
                downloadFile = "testdriver.msi";
            }
            else
            {
                this.BeginInvoke((System.Action)(() =>
                {
                    this.web.ExecuteScriptAsync("toggleProgress(false);");
                    this.inProcess = false;
                    this.web.ExecuteScriptAsync("toggleControlsForUpdate(true);");
                    MessageBox.Show("ERROR -Unknown download file detected. Unable to install " + downloadURL, Common.APP_NAME);
                }));

                return;
            }

            downloadFile = Path.GetTempPath() + downloadFile;
            mDownloadFile = downloadFile;
            string error = "";
            isError = false;

            this.BeginInvoke((System.Action)(() =>
            {
                this.web.ExecuteScriptAsync("toggleProgress(true);");
            }));

            // DownloadFileAsync returns as soon as the transfer starts, and its end is reported
            // through Client_DownloadFileCompleted. Only exceptions thrown while starting the
            // transfer land in this catch.
            await Task.Run(() =>
            {
                using (var client = new WebClient())
                {
                    try
                    {
                        client.DownloadFileCompleted += Client_DownloadFileCompleted;
                        client.DownloadProgressChanged += Client_DownloadProgressChanged;
                        client.DownloadFileAsync(new Uri(downloadURL), downloadFile);
                    }
                    catch (Exception ex)
                    {
                        isError = true;
                        error = ex.Message;
                    }
                }

                if (isError)
                {
                    this.BeginInvoke((System.Action)(() =>
                    {
                        this.web.ExecuteScriptAsync("toggleProgress(false);");
                        this.inProcess = false;
                        this.web.ExecuteScriptAsync("toggleControlsForUpdate(true);");
                        MessageBox.Show("Error-" + error, Common.APP_NAME);
                    }));

                }



            });
        }

        /// <summary>
        /// Sends the percentage to the page as text such as "42%".
        /// </summary>
        private void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
                this.BeginInvoke((System.Action)(() =>
                {
                    String downPer = e.ProgressPercentage.ToString() + "%";
                this.web.ExecuteScriptAsync("updateProgress(\"" + downPer + "\");");
                }));

        }

        /// <summary>
        /// An error or cancel restores the controls. Otherwise the first completion marks the page
        /// row "Updated" and runs the installer on the UI thread, which waits there until the
        /// installer exits.
        /// </summary>
        private void Client_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
                this.BeginInvoke((System.Action)(() =>
                {
                if (e.Error != null || e.Cancelled)
                    {
                        this.web.ExecuteScriptAsync("toggleProgress(false);");
                        this.inProcess = false;
                        this.web.ExecuteScriptAsync("toggleControlsForUpdate(true);");
                        MessageBox.Show("Error-" + e.Error?.Message, Common.APP_NAME);
                    }
                else if (this.mStartedInstaller == false)
                    {
                        this.mStartedInstaller = true;

                        this.web.ExecuteScriptAsync("toggleProgress(false);");
                        this.inProcess = false;
                        this.web.ExecuteScriptAsync("toggleControlsForUpdate(true);");

                        this.web.ExecuteScriptAsync("updateDriverElement('" + this.mDriverUIElem + "','Updated', false);");
                        this.runDriverInstaller(this.mDownloadFile);
                    }
                }));
        }

        /// <summary>
        /// Chooses the installer by extension. An .exe is run directly, .zip and .cab go to the
        /// unzip helper with the file name and mDefaultINF, and an .msi goes to msiexec /i with the
        /// quoted path. Each one waits for the process to exit before returning.
        /// </summary>
        private void runDriverInstaller(String file)
        {
            string error = "";
            if (file.ToLower().EndsWith(".exe"))
            {
                MessageBox.Show("The downloaded driver will now start installation. Some drivers may require a Windows restart to complete the installation", Common.APP_NAME);
                var startInfo = new ProcessStartInfo();
                startInfo.FileName = file;
                startInfo.Arguments = "";
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;

                bool isError = false;
                Process exeProcess = new Process();
                exeProcess.StartInfo = startInfo;
                exeProcess.EnableRaisingEvents = true;
                try
                {
                    exeProcess.Start();
                    exeProcess.WaitForExit();


                }
                catch (Exception e)
                {
                    isError = true;
                    error = e.Message;
                } 
                if (isError)
                {
                    this.BeginInvoke((System.Action)(() =>
                    {
                        MessageBox.Show(error, Common.APP_NAME);
                        this.web.ExecuteScriptAsync("toggleProgress(false);");
                        this.inProcess = false;
                        this.web.ExecuteScriptAsync("toggleControlsForUpdate(true);");



                    }));
                }
                else
                {
                    exeProcess.Close();
                }

            }
            else if (file.ToLower().EndsWith(".zip"))
            {
                MessageBox.Show("The downloaded driver is a zip file. The Unzip Tool will now help you install the driver.", Common.APP_NAME);
                //Driver Fixer Pro
                File.WriteAllText(Path.GetTempPath() + "/param.dfp", "Driver Fixer Pro");
                // Only the file name after the last backslash is passed, so
                // ...\Temp\testdriver.zip becomes testdriver.zip. The helper is then given that
                // name and the default INF, separated by one space.
                String driverFile = file.Substring(file.LastIndexOf("\\") + 1);
                String unzipExe = Path.GetTempPath() + "RenraToSoftUnzip.exe";
                var ziStartInfo = new ProcessStartInfo();
                ziStartInfo.FileName = unzipExe;
                ziStartInfo.Arguments = driverFile + " " + mDefaultINF;
                ziStartInfo.UseShellExecute = false;
                ziStartInfo.CreateNoWindow = true;

                bool isError = false;
                Process exeProcess = new Process();
                exeProcess.StartInfo = ziStartInfo;
                exeProcess.EnableRaisingEvents = true;
                try
                {
                    exeProcess.Start();
                    exeProcess.WaitForExit();

                }
                catch (Exception e)
                {
                    isError = true;
                    error = e.Message;
                }
                if (isError)
                {
                    MessageBox.Show(error, Common.APP_NAME);
                    this.web.ExecuteScriptAsync("toggleProgress(false);");
                    this.inProcess = false;
                    this.web.ExecuteScriptAsync("toggleControlsForUpdate(true);");
                    return;
                }
                else
                {
                    exeProcess.Close();
                }
            }
            else if (file.ToLower().EndsWith(".cab"))
            {
                MessageBox.Show("The downloaded driver is a cab  file. The Driver Fixer Unzip Tool will now help you install the driver.", Common.APP_NAME);
                //Driver Fixer Pro
                File.WriteAllText(Path.GetTempPath() + "/param.dfp", "Driver Fixer Pro");


                string driverFile = file.Substring(file.LastIndexOf("\\") + 1);

                // Unlike the .zip branch, the .cab helper is taken from the application folder. It
                // runs through the shell with the temp folder as its working directory, so the
                // bare file name resolves there.
                string unzipExe = AppDomain.CurrentDomain.BaseDirectory + "RenraToSoftUnzip.exe";

                var ziStartInfo = new ProcessStartInfo();
                ziStartInfo.FileName = unzipExe;
                ziStartInfo.Arguments = driverFile + " " + mDefaultINF;
                ziStartInfo.WorkingDirectory = Path.GetTempPath();
                ziStartInfo.UseShellExecute = true;
                ziStartInfo.CreateNoWindow = true;

                bool isError = false;
                Process exeProcess = new Process();
                exeProcess.StartInfo = ziStartInfo;
                exeProcess.EnableRaisingEvents = true;
                try
                {
                    exeProcess.Start();
                    exeProcess.WaitForExit();

                }
                catch (Exception e)
                {
                    isError = true;
                    error = e.Message;
                }
                if (isError)
                {
                    MessageBox.Show(error, Common.APP_NAME);
                    this.web.ExecuteScriptAsync("toggleProgress(false);");
                    this.inProcess = false;
                    this.web.ExecuteScriptAsync("toggleControlsForUpdate(true);");
                    return;
                }
                else
                {
                    exeProcess.Close();
                }

            }
            else if (file.ToLower().EndsWith(".msi"))
            {
                MessageBox.Show("The downloaded driver will now start installation. Some drivers may require a Windows restart to complete the installation", Common.APP_NAME);
                var startInfo = new ProcessStartInfo();
                startInfo.FileName = "msiexec.exe";
                // The path is quoted so that a temp folder with spaces still reaches msiexec as
                // one argument.
                startInfo.Arguments = "/i \"" + file + "\"";
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;

                bool isError = false;
                Process exeProcess = new Process();
                exeProcess.StartInfo = startInfo;
                exeProcess.EnableRaisingEvents = true;
                try
                {
                    exeProcess.Start();
                    exeProcess.WaitForExit();


                }
                catch (Exception e)
                {
                    isError = true;
                    error = e.Message;
                }
                if (isError)
                {
                    MessageBox.Show(error, Common.APP_NAME);
                    this.web.ExecuteScriptAsync("toggleProgress(false);");
                    this.inProcess = false;
                    this.web.ExecuteScriptAsync("toggleControlsForUpdate(true);");
                    return;
                }
                else
                {
                    exeProcess.Close();
                }

            }
            mFixesDone = true;
        }

        /// <summary>
        /// Finds the first scan result whose hardware ID equals driverKey and sends a trimmed copy
        /// to the ignore-list service. The fields this form does not send are blank and scanCount
        /// is "0". With no match, nothing is sent.
        /// </summary>
        void sendDriverToIgnoreList(String driverKey)
        {
            DriverItemForWL item = null;
            foreach (DriverItem value in this.mReportNew)
            {
                if (value.hardwareID == driverKey)
                {
                    item = new DriverItemForWL();
                    item.hardware_id = value.hardwareID;
                    item.latest_version = value.latestVersion;
                    item.manufacturer = value.manufacturer;
                    item.driver_model = value.deviceName;
                    item.driver_class = "";
                    item.download_url = "";
                    item.file_size = "";
                    item.latest_date = "";
                    item.scanCount = "0";
                    break;
                }
            }

            if (item != null)
            {
                sendDriverToWhitelist(item);
            }

        }


        /// <summary>
        /// Posts the item as JSON built by Common.wlDriverItemToJSON, with the shared Authorization
        /// header. A failing GetResponse is ignored, and a successful response is parsed and then
        /// dropped.
        /// </summary>
        public async Task sendDriverToWhitelist(DriverItemForWL item)
        {
            await Task.Run(() =>
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                String strJsonData = Common.wlDriverItemToJSON(item);
                byte[] dataBytes = Encoding.UTF8.GetBytes(strJsonData);
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(URL_WHITELIST_DRIVER);
                req.Method = "POST";
                req.ContentType = "application/json";
                req.ContentLength = dataBytes.Length;
                req.Headers.Add("Authorization", Common.HEADER_AUTH_VALUE);
                using (var stream = req.GetRequestStream()) stream.Write(dataBytes, 0, dataBytes.Length);

                WebResponse response = null;

                try
                {
                    response = req.GetResponse();
                }
                catch (Exception ex)
                {
                }

                if (response != null)
                {
                    var streamReader = new StreamReader(response.GetResponseStream());
                    string jsonResult = streamReader.ReadToEnd();
                    response.Close();
                    var msg = JsonConvert.DeserializeObject(jsonResult);
                }
            });
        }

        void doUpdateAll()
        {
            if (this.inProcess)
            {
                MessageBox.Show("Updation is in process. Please wait..", Common.APP_NAME);
                return;
            }

            this.updateAll();
        }

        /// <summary>
        /// Updates every entry in mListUpdateAll one after another on the UI thread. It first
        /// clears the saved whitelist when its date stamp is missing or older than
        /// Common.WHITELIST_CLEAR_HOURS. Unregistered copies without FV6M are sent to the register
        /// page instead.
        /// </summary>
        async Task updateAll()
        {
            List<Task> taskList = new List<Task>();

            bool toCreate = false;
            String whiteListOn = Common.getWhiteListOn();
            int clearHours = Common.WHITELIST_CLEAR_HOURS;
            if (whiteListOn != null && whiteListOn != "")
            {
                try
                {
                    // The stamp holds only a date, so the gap counts whole days from today. For
                    // example, with a limit of 24 hours, a stamp from two days ago gives 48 hours
                    // and clears the list, while yesterday gives exactly 24 and keeps it. An
                    // unparsable stamp keeps the list.
                    DateTime dt = DateTime.ParseExact(whiteListOn, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    TimeSpan ts = DateTime.Today - dt;
                    if (ts.TotalHours > clearHours)
                    {
                        toCreate = true;
                    }
                }
                catch (Exception ex)
                {

                }
            }
            else
            {
                toCreate = true;
            }

            if (toCreate)
            {
                Common.updateWhiteLastOn(DateTime.Today.ToString("yyyy-MM-dd"));
                //clear up whitelist
                Common.mlstWhitelist.Clear();
                Common.saveSettings(this.mSettings);
            }

            if ((mIsRegd == false) && (mIsFV6M == false))
            {

                this.BeginInvoke((System.Action)(() =>
                {
                    this.mCurrPage = PAGES.REGISTER;
                    this.loadPage(this.PAGE_NAMES[(int)PAGES.REGISTER]);
                    return;
                }));
            
            }
            else
            {
                this.BeginInvoke((System.Action)(() =>
                {
                    this.web.ExecuteScriptAsync("toggleProgress(true);");
                    this.web.ExecuteScriptAsync("toggleControlsForUpdate(false);");
                }));
                this.mHideFixAlerts = true;
                bool allDone = false;
                int counter = 0;
                // Polling loop. A new entry starts only while inProcess is false. fixDriver sets
                // it through this loop and the download or error paths clear it. DoEvents and a
                // 100 ms sleep keep the window responsive while waiting.
                while (allDone == false)
                {

                    if (!this.inProcess)
                    {

                        try
                        {

                            string driverItem = (string)this.mListUpdateAll[counter];
                            string[] driverItemParts = driverItem.Split('|');

                            mCategoryId = driverItemParts[0];
                            mDriverName = driverItemParts[1];
                            mDriverKey = driverItemParts[2];
                            mDriverFileSize = driverItemParts[3];
                            mDriverLink = driverItemParts[4];

                            this.inProcess = true;


                            // Registered copies record each driver. Just after a whitelist clear,
                            // unknown keys are added and the stored counts adjusted. Otherwise,
                            // keys already in the lookup are reported to the ignore-list service
                            // and new ones are saved.
                            if ((this.mIsRegd == true))
                            {
                                if (toCreate)
                                {
                                    if (!this.mDictWhitelist.ContainsKey(mDriverKey))
                                    {
                                        Common.mlstWhitelist.Add(mDriverKey);
                                        Common.saveSettings(Common.getSettings());

                                        SCANCOUNT sCounts = Common.getScanCounts();
                                        sCounts.uptoDate = sCounts.uptoDate + 1;
                                        sCounts.outOfDate = sCounts.outOfDate - 1;
                                        Common.updateCounts(sCounts.uptoDate, sCounts.outOfDate, sCounts.missing);

                                    }
                                }
                                else
                                {
                                    if (this.mDictWhitelist.ContainsKey(mDriverKey))
                                    {
                                        sendDriverToIgnoreList(mDriverKey);
                                    }
                                    else
                                    {
                                        if (!this.mDictWhitelist.ContainsKey(mDriverKey))
                                        {
                                            SETTINGS sett = Common.getSettings();
                                            Common.mlstWhitelist.Add(mDriverKey);
                                            Common.saveSettings(sett);
                                        }
                                    }
                                }
                            }

                            this.BeginInvoke((System.Action)(() =>
                            {
                                this.web.ExecuteScriptAsync("toggleControlsForUpdate(false);");
                            }));

                            // Runs fixDriver's first part off the UI thread. The await ends once
                            // the download has started, not when it finishes.
                            await Task.Run(() => this.fixDriver(mCategoryId, mDriverName, mDriverKey));
                        }
                        catch (Exception e)
                        {
                            // An exception from one entry, such as an index past the end of the
                            // list, is shown in a message box. inProcess stays false, so the loop
                            // moves on.
                            this.BeginInvoke((System.Action)(() =>
                            {
                                MessageBox.Show("Error: " + e.Message, Common.APP_NAME);
                            }));
                        }


                    }

                    Application.DoEvents();
                    Thread.Sleep(100);

                    // Moves to the next entry only after the current one has released inProcess,
                    // and stops once every entry has been tried.
                    if (!this.inProcess)
                    {
                        counter++;
                        if (counter >= this.mListUpdateAll.Count)
                        {
                            allDone = true;
                        }
                    }

                }
                this.inProcess = false;
                this.mHideFixAlerts = false;
                this.BeginInvoke((System.Action)(() =>
                {
                    this.web.ExecuteScriptAsync("toggleControlsForUpdate(true);");
                    this.mCurrPage = PAGES.OVERVIEW;
                    this.loadPage(this.PAGE_NAMES[(int)PAGES.OVERVIEW]);
                }));

            }
        }
        /// <summary>
        /// Builds the category JSON by hand from mArrCats. For example, Display with 2 and Audio
        /// with 1 give {"Display":2,"Audio":1}, and a null list gives {}. The result is cached
        /// through Common.updateCatCounts for the overview page and shown at once.
        /// </summary>
        public void getCats()
        {
            
            this.mCatResult = "{";
            if(this.mArrCats != null)
            {
                foreach(CategoryItem item in this.mArrCats)
                {
                    String cname = item.category_name;
                    String ccount = item.no_of_drivers.ToString();
                    if(this.mCatResult != "{")
                    {
                        mCatResult += ",";
                    }
                    this.mCatResult = this.mCatResult + "\"" + cname + "\":" + ccount;                
                }
            }

            this.mCatResult += "}";

            Common.updateCatCounts(this.mCatResult);
            this.web.ExecuteScriptAsync("showCats('" + this.mCatResult + "');");

        }

        /// <summary>
        /// A separate flag from inProcess, set by the network operations (register, update check
        /// and xgetCats). FormClosing and the update guards check inProcess, not this.
        /// </summary>
        bool mInProcess = false;
        string mCatResult = "";
        /// <summary>
        /// Posts data unchanged to the categories endpoint. On success it rebuilds mCatResult from
        /// the returned categories in the same format as getCats. An explicit false shows an error,
        /// and any other reply, including no response, only clears mInProcess.
        /// </summary>
        public async Task xgetCats(string data)
        {
            this.mInProcess = true;

            string email = "";
            string license = "";

            var ids = data;

            await Task.Run(() =>
            {
                string uq = Common.getMacId();

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                String regHashKey = getRegHashKey(email, license, Common.HASHKEYVALUE);

                String strJsonData = ids;
                var request1 = (HttpWebRequest)WebRequest.Create(URL_CATEGORIES);
                var data1 = Encoding.UTF8.GetBytes(strJsonData);
                request1.ContentType = "application/json";

                request1.ContentLength = data1.Length;
                request1.Method = "POST";
                request1.Headers.Add("Authorization", Common.HEADER_AUTH_VALUE);

                using (var stream1 = request1.GetRequestStream())
                {
                    stream1.Write(data1, 0, data1.Length);
                }


                String resultDisp = "";
                WebResponse response1 = null;

                try
                {
                    response1 = request1.GetResponse();

                }
                catch (Exception ex)
                {
                    String s = ex.Message;
                }

                if (response1 != null)
                {
                    using (var streamReader1 = new StreamReader(response1.GetResponseStream()))
                    {
                        resultDisp = streamReader1.ReadToEnd();
                    }
                }
                else
                {
                    resultDisp = "{}";
                }
                dynamic msgo = JsonConvert.DeserializeObject(resultDisp);

                // Casting a JSON boolean to string gives "True", which is why both "True" and
                // "true" are accepted.
                String status1 = (string)msgo["success"];
                var cats = msgo["categories"];
                if ((status1 == "True") || (status1 == "true"))
                {
                    this.BeginInvoke((System.Action)(() =>
                    {
                        this.mInProcess = false;
                        this.mCatResult = "{";
                        foreach (var an in cats)
                        {
                            String cname = an.category_name;
                            String ccount = an.no_of_drivers;
                            if (this.mCatResult != "{")
                            {
                                mCatResult += ",";
                            }
                            this.mCatResult = this.mCatResult + "\"" + cname + "\":" + ccount;
                        }

                        this.mCatResult += "}";

                        Common.updateCatCounts(this.mCatResult);
                        this.web.ExecuteScriptAsync("showCats('" + this.mCatResult + "');");
                    }));


                }
                else if (status1 == "false")
                {
                    this.BeginInvoke((System.Action)(() =>
                    {
                        this.mInProcess = false;
                        MessageBox.Show("Error while getting driver categories", Common.APP_NAME);
                        return;
                    }));
                }
                else
                {
                    this.BeginInvoke((System.Action)(() =>
                    {
                    this.mInProcess = false;
                    }));
                }

            });
        }

       

        /// <summary>
        /// Same refresh order as the other tab pages: settings, FV6M or registration state, system
        /// info, counts, then the page text.
        /// </summary>
        private void onStartupPageLoaded()
        {

            this.mSettings = Common.getSettings();
            this.processFV6M();
            if (!this.mIsFV6M)
            {
                this.processRegistration();
            }
            this.mSystemInfo = Common.getSysInfo();
            this.mScanCounts = Common.getScanCounts();
            this.updateScanCountUI();
            this.updateSystemInfoUI();
        }

        private void onToolsPageLoaded()
        {

            this.mSettings = Common.getSettings();
            this.processFV6M();
            if (!this.mIsFV6M)
            {
                this.processRegistration();
            }
            this.mSystemInfo = Common.getSysInfo();
            this.mScanCounts = Common.getScanCounts();
            this.updateScanCountUI();
            this.updateSystemInfoUI();

            int h = this.mScreenHeight;

            if (h <= 768)
            {
                setFooterMargin("margin-top:10px;");
            }
            else if (h <= 800)
            {

                setFooterMargin("margin-top:40px;");
            }
            else if (h <= 1080)
            {

                setFooterMargin("margin-top:120px;");
            }
        }
        /// <summary>
        /// Besides the shared refresh, it reads the registration directly to fill the about page. A
        /// registered copy shows its key, email and dates, while an unregistered or disabled copy
        /// shows the "---" placeholders.
        /// </summary>
        private void onAboutPageLoaded()
        {

            this.mSettings = Common.getSettings();
            this.processFV6M();
            if (!this.mIsFV6M)
            {
                this.processRegistration();
            }
            this.mSystemInfo = Common.getSysInfo();
            this.mScanCounts = Common.getScanCounts();
            this.updateScanCountUI();
            this.updateSystemInfoUI();

            REGISTRATION regd = Common.getRegistration();

            if ((regd.hash == null) || (regd.hash == ""))
            {
                this.mIsRegd = false;
            }
            else if (DateTime.ParseExact(regd.expiresOn, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) >= DateTime.Today)
            {
                this.mIsRegd = true;
            }
            if (this.mIsDisabled)
            {
                this.mIsRegd = false;
            }

            String isRegd = "Unregistered";
            String licKey = "Unlicensed";
            String currVer = Common.APP_VERSION;
            String email = "---";
            String regn = "---";
            String till = "---";

            if (this.mIsRegd)
            {
                isRegd = "Registered";
                licKey = regd.key;
                email = regd.email;
                till = regd.expiresOn;
                regn = regd.regdOn;

                this.web.ExecuteScriptAsync("toggleControlsForRegn(\"true\");");

            }
            else
            {

                this.web.ExecuteScriptAsync("toggleControlsForRegn(\"false\");");
            }

            // Sends registration status, license key, app version, email, registration date and
            // expiry date to the page, each inside double quotes.
            this.web.ExecuteScriptAsync("updateInfo(\" + isRegd + \",\"" + isRegd + "\",\"" + licKey + "\",\"" + currVer + "\",\"" + email + "\",\"" + regn + "\",\"" + till + "\");");

            int h = this.mScreenHeight;

            if (h <= 768)
            {
                setFooterMargin("margin-top:10px;");
            }
            else if (h <= 800)
            {

                setFooterMargin("margin-top:40px;");
            }
            else if (h <= 1080)
            {

                setFooterMargin("margin-top:120px;");
            }
        }

        private void onSettingsPageLoaded()
        {
            this.mSettings = Common.getSettings();
            this.processFV6M();
            if (!this.mIsFV6M)
            {
                this.processRegistration();
            }
            this.mSystemInfo = Common.getSysInfo();
            this.mScanCounts = Common.getScanCounts();
            this.updateScanCountUI();
            this.updateSystemInfoUI();
            this.updateSettingsUI();

            int h = this.mScreenHeight;

            if(h <= 768)
            {
                setFooterMargin("margin-top:10px;");
            }
            else if(h <= 800)
            {

                setFooterMargin("margin-top:40px;");
            }
            else if(h <= 1080)
            {

                setFooterMargin("margin-top:120px;");
            }
        }
        /// <summary>
        /// Gives the page the key of the message that led here, then opens the order page in the
        /// default browser on every load of this page.
        /// </summary>
        private void onRegisterPageLoaded()
        {
            this.web.ExecuteScriptAsync("setSourcePage(\"" + this.mLastWebCommand + "\");");
            ProcessStartInfo psi = new ProcessStartInfo("https://app-vendor.example/order");
            psi.UseShellExecute = true;
            Process.Start(psi);


            this.mSettings = Common.getSettings();
            this.mSystemInfo = Common.getSysInfo();
            this.mScanCounts = Common.getScanCounts();
            this.updateScanCountUI();
            this.updateSystemInfoUI();

            int h = this.mScreenHeight;

            if (h <= 768)
            {
                setFooterMargin("margin-top:20px;");
            }
            else if (h <= 800)
            {

                setFooterMargin("margin-top:50px;");
            }
            else if (h <= 1080)
            {

                setFooterMargin("margin-top:130px;");
            }
        }

        /// <summary>
        /// These four handlers open their page in the default browser through shell execute, so no
        /// browser path is needed.
        /// </summary>
        private void webSupport()
        {
            ProcessStartInfo psi = new ProcessStartInfo("https://app-vendor.example/contact-us/");
            psi.UseShellExecute = true;
            Process.Start(psi);
        }
        private void webEULA()
        {
            ProcessStartInfo psi = new ProcessStartInfo("https://app-vendor.example/eula/");
            psi.UseShellExecute = true;
            Process.Start(psi);
        }
        private void webPrivacy()
        {
            ProcessStartInfo psi = new ProcessStartInfo("https://app-vendor.example/privacy-policy/");
            psi.UseShellExecute = true;
            Process.Start(psi);
        }
        private void webUninstall()
        {
            ProcessStartInfo psi = new ProcessStartInfo("https://app-vendor.example/uninstall");
            psi.UseShellExecute = true;
            Process.Start(psi);
        }

        /// <summary>
        /// SHA-256 of the email, the license key and Common.HASHKEYVALUE joined with no separator,
        /// using Common.sha256_hash.
        /// </summary>
        String getRegHashKey(string email, string key, string hashkey)
        {
            return Common.sha256_hash(email + key + hashkey);
        }

        /// <summary>
        /// The value must be "email|license". With fewer than two parts the indexing throws before
        /// any request is made. It posts the MAC-based id, the registration hash and the product
        /// id. The reply's status decides between saving the registration, showing the server's
        /// message and a generic connection error.
        /// </summary>
        public async System.Threading.Tasks.Task doRegister(string data)
        {
            this.mInProcess = true;
            String email = "";
            String license = "";
            String[] parts = data.Split('|');
            email = parts[0];
            license = parts[1];

            await Task.Run(() =>
            {
                String uq = Common.getMacId();

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                String regHashKey = getRegHashKey(email, license, Common.HASHKEYVALUE);

                String strJsonData = "{\"uq\": \"" + uq + "\",\"hash_key\": \"" + regHashKey + "\",\"product_id\":\"PRODUCT_ID_PLACEHOLDER\"}";
                var request1 = (HttpWebRequest)WebRequest.Create(URL_AUTHENTI);
                var data1 = Encoding.UTF8.GetBytes(strJsonData);
                request1.ContentType = "application/json";

                request1.ContentLength = data1.Length;
                request1.Method = "POST";
                request1.Headers.Add("Authorization", Common.HEADER_AUTH_VALUE);

                using (var stream1 = request1.GetRequestStream())
                {
                    stream1.Write(data1, 0, data1.Length);
                }


                String resultDisp = "";
                WebResponse response1 = null;

                try
                {
                    response1 = (HttpWebResponse)request1.GetResponse();

                }
                catch (Exception ex)
                {
                    String s = ex.Message;
                }

                if (response1 != null)
                {
                    using (var streamReader1 = new StreamReader(response1.GetResponseStream()))
                    {
                        resultDisp = streamReader1.ReadToEnd();
                    }
                }
                else
                {
                    resultDisp = "{}";
                }
                // With no response the text "{}" is parsed, so status is null and the generic
                // connection error branch runs.
                dynamic msgo = JsonConvert.DeserializeObject(resultDisp);

                String status1 = (string)msgo["status"];
                String message = (string)msgo["message"];
                if (status1 == "True")
                {
                    // Success saves the registration, removes the three scheduled alert tasks,
                    // re-evaluates registration and returns to the overview.
                    this.BeginInvoke((System.Action)(() =>
                    {

                        //set registration
                        Common.setRegistration(email, license, Common.HASHKEYVALUE);
                        Common.deleteTaskByName(Common.TASK_NAME_ALERT1);
                        Common.deleteTaskByName(Common.TASK_NAME_ALERT2);
                        Common.deleteTaskByName(Common.TASK_NAME_ALERT3);

                        this.mInProcess = false;
                        this.web.ExecuteScriptAsync("toggleControlsForRegn(\"true\");");
                        MessageBox.Show(message, Common.APP_NAME);

                        this.processRegistration();

                        this.mCurrPage = PAGES.OVERVIEW;
                        this.loadPage(this.PAGE_NAMES[(int)PAGES.OVERVIEW]);
                        return;
                    }));
                }
                else if (status1 == "False" || status1 == "failure")
                {
                    this.BeginInvoke((System.Action)(() =>
                    {
                        this.mInProcess = false;
                        this.web.ExecuteScriptAsync("toggleControlsForRegn(\"true\");");

                        this.web.ExecuteScriptAsync("regnFailure(\"" + message + "\");");

                        return;
                    }));
                }
                else
                {
                    this.BeginInvoke((System.Action)(() =>
                    {
                        this.mInProcess = false;
                        this.web.ExecuteScriptAsync("toggleControlsForRegn(\"true\");");
                        this.web.ExecuteScriptAsync("regnFailure(\"There was an error connecting to the server. Please try again..\");");

                        return;
                    }));
                }

            });
        }

        public bool isAppDisabled()
        {
            return mIsDisabled;
        }

        /// <summary>
        /// Refreshes the overview. It reloads state, sets minToTray from the settings, re-checks
        /// registration, and for unregistered copies checks FV6M and starts the scan.dup poll. It
        /// then sends last scan date, counts, fix status, slogan and the Fix Now state to the page.
        /// </summary>
        public void init()
        {
            this.mSystemInfo = Common.getSysInfo();
            this.mScanCounts = Common.getScanCounts();

            this.mSettings = Common.getSettings();
            if (this.mSettings.minimizeOnClose == "1")
            {
                this.minToTray = true;
            }
            else
            {
                this.minToTray = false;
            }

            this.processRegistration();

            if (!this.mIsRegd)
            {

                this.processFV6M();

                this.mTimCreateScan = new System.Windows.Forms.Timer();
                this.mTimCreateScan.Tick += MTimCreateScan_Tick;
                this.mTimCreateScan.Interval = 1000;
                this.mTimCreateScan.Start();
            }

            this.updateScanCountUI();
            this.updateSystemInfoUI();

            String lastScanOn = Common.getLastScanDate(); 

            String outOfDateVal = this.mScanCounts.outOfDate.ToString();
            String uptoDateVal = this.mScanCounts.uptoDate.ToString();
            String fixStatus = "Not Yet Fixed";
            if (mFixesDone)
            {
                fixStatus = "Fixed";
            }


            this.web.ExecuteScriptAsync("updateInfo(\"" + lastScanOn + "\",\"" + outOfDateVal + "\",\"" + uptoDateVal + "\",\"" + fixStatus + "\");");

            // "Never" is the last-scan text Common gives before any scan. It takes priority over
            // the error count when choosing the slogan.
            if (lastScanOn == "Never")
            {
                this.web.ExecuteScriptAsync("updateScanSlogan(\"You’re about to perform your first scan\");");
            }
            else if (mTotalErrors == 0)
            {
                this.web.ExecuteScriptAsync("updateScanSlogan(\"Hurray!! No Outdated Drivers Found on Your PC\");");

            }
            else
            {
                this.web.ExecuteScriptAsync("updateScanSlogan(\"Your System needs to be scanned for outdated drivers!\");");
            }

            if (mTotalErrors > 0)
            {
                this.web.ExecuteScriptAsync("toggleFixNow(true);");

                int h = this.mScreenHeight;

                if (h <= 768)
                {
                    setFooterMargin("margin-top:20px;");
                }
                else if (h <= 800)
                {

                    setFooterMargin("margin-top:60px;");
                }
                else if (h <= 1080)
                {

                    setFooterMargin("margin-top:120px;");
                }
            }
            else
            {
                this.web.ExecuteScriptAsync("toggleFixNow(false);");

                int h = this.mScreenHeight;

                if (h <= 768)
                {

                    setFooterMargin("margin-top:44px;");
                }
                else if (h <= 800)
                {
                    setFooterMargin("margin-top:0px;");
                }
                else if (h <= 1080)
                {

                    setFooterMargin("margin-top:146px;");
                }
            }
        }

        /// <summary>
        /// No stored hash means unregistered. An expiry date on or after today means registered. A
        /// past date means unregistered and also clears the saved whitelist setting. A disabled
        /// license overrides all of these, and the page controls follow the result.
        /// </summary>
        private void processRegistration()
        {
            REGISTRATION reg = Common.getRegistration();
            if ((reg.hash == null) || (reg.hash == ""))
            {
                this.mIsRegd = false;
            }
            else if(DateTime.ParseExact(reg.expiresOn, "yyyy-MM-dd", CultureInfo.InvariantCulture) >= DateTime.Today) 
            {
                this.mIsRegd = true;
            }else
            {
                //date exprired
                this.mIsRegd = false;
                SETTINGS st = Common.getSettings();
                st.whitelist = "";
                Common.saveSettings(st);
            }

            
            if(this.mIsDisabled)
            {
                this.mIsRegd = false;
            }

            this.toggleControlsForRegistration(this.mIsRegd);
        }

        /// <summary>
        /// Needs mSettings loaded first. The alerts count fractional days since fv6mStartDate
        /// toward an end 180 days later. Each of the four reminders in the 150–178 day window fires
        /// once and is then saved as shown.
        /// </summary>
        private void processFV6M()
        {
            if(mSettings.fv6mFlag == "1")
            {
                this.mIsFV6M = true;
            }
            else{
                this.mIsFV6M = false;
            }
            this.toggleControlsForFV6M(this.mIsFV6M);

            if (this.mIsFV6M)
            {
                DateTime dt = Convert.ToDateTime(this.mSettings.fv6mStartDate);
                DateTime dtToday = DateTime.Now;
                TimeSpan tsDiff = dtToday - dt;

                DateTime activationEndDate = dt.AddDays(180);
                TimeSpan tsDiffToEnd = activationEndDate - dtToday;
                String alertMsg5MonthDone = "Your licence for Driver Fixer Pro will expire on " + activationEndDate.ToString("yyyy-MM-dd") + ". " +
                "Click on the button below to renew the licence and keep your system drivers up to date.\r\n;";

                // The cast drops the fraction. For example, 12.7 days left reads "12 days".
                String alertMsg = "Your licence for Driver Fixer Pro will expire in " +  ((int)tsDiffToEnd.TotalDays).ToString() + " days." +
                "Click on the button below to renew the licence and keep your system drivers up to date.";

                double totDays = tsDiff.TotalDays;

                if((totDays >= 150) && (totDays < 157) && (this.mSettings.fv6m5MonthsShown != "1"))
                {
                    this.showAlertFV6M(alertMsg5MonthDone);
                    this.mSettings.fv6m5MonthsShown = "1";
                    Common.saveSettings(this.mSettings);
                }
                if ((totDays >= 150) && (totDays < 164) && (this.mSettings.fv6m5Months1WeekShown != "1"))
                {
                    this.showAlertFV6M(alertMsg5MonthDone);
                    this.mSettings.fv6m5Months1WeekShown = "1";
                    Common.saveSettings(this.mSettings);
                }
                if ((totDays >= 150) && (totDays < 171) && (this.mSettings.fv6m5Months2WeekShown != "1"))
                {
                    this.showAlertFV6M(alertMsg5MonthDone);
                    this.mSettings.fv6m5Months2WeekShown = "1";
                    Common.saveSettings(this.mSettings);
                }
                if ((totDays >= 150) && (totDays < 178) && (this.mSettings.fv6m5Months3WeekShown != "1"))
                {
                    this.showAlertFV6M(alertMsg5MonthDone);
                    this.mSettings.fv6m5Months3WeekShown = "1";
                    Common.saveSettings(this.mSettings);
                }

                // In the final week, the number of reminders shown is kept as a number string in
                // fv6m5Months4WeekShown, and it is raised and saved after each one.
                if ((totDays >= 150) && (totDays < 185))
                {
                    int alertCounter4Week = Convert.ToInt16(this.mSettings.fv6m5Months4WeekShown);

                    bool flag4WeekAlert = false;
                    for(int m = 0; m < 7; m++)
                    {
                        if(((totDays == (179 + m)) && (alertCounter4Week == m)))
                        {
                            flag4WeekAlert = true;
                        }
                    }
                    if((alertCounter4Week <= 7) && (flag4WeekAlert))
                    {
                        this.showAlertFV6M(alertMsg);
                        alertCounter4Week++;
                        this.mSettings.fv6m5Months4WeekShown = alertCounter4Week.ToString();
                        Common.saveSettings(this.mSettings);
                    }
                }
            }
        }

        public void toggleControlsForRegistration(bool isRegd)
        {
            String val = "false";
            if(isRegd)
            {
                val = "true";
            }

            this.web.ExecuteScriptAsync("toggleControlsForRegistration(" + val + ");");
        }

        public void toggleControlsForFV6M(bool isInMode)
        {
            String val = "false";
            if (isInMode == true)
            {
                val = "true";
            }

            this.web.ExecuteScriptAsync("toggleControlsForFV6M(" + val + ");");
        }

        /// <summary>
        /// Only recomputes mTotalErrors from the current mScanCounts. Callers refresh mScanCounts
        /// first.
        /// </summary>
        private void updateScanCountUI()
        {
            this.mTotalErrors = this.mScanCounts.missing + this.mScanCounts.outOfDate;
        }

        /// <summary>
        /// Shows the machine name and an OS text made of name, architecture and service pack,
        /// joined by spaces.
        /// </summary>
        private void updateSystemInfoUI()
        {
            String osName = this.mSystemInfo.osName + " " + this.mSystemInfo.osArch + " " + this.mSystemInfo.osServicePack;
            String machName = this.mSystemInfo.machineName;

            this.web.ExecuteScriptAsync("updateSystemInfo(\"" + machName + "\",\"" +  osName + "\");");
        }
        
        private void callScan(bool force)
        {
            this.doScan(force);
        }

        /// <summary>
        /// If the report files are present, it parses DriverDataRequest.txt and
        /// DriverResultsNew.txt from the temp folder into mReportNew and shows the results without
        /// scanning. Otherwise it calls doScan(false), which scans because the files are missing.
        /// The two methods cannot call each other in a loop while Common.areFilesMissing gives the
        /// same answer to both.
        /// </summary>
        public void fixNow()
        {
            if (!Common.areFilesMissing())
            {
                string tempPath = Path.GetTempPath();
                string reportOutputFileNew = tempPath;
                string reportInputFile = tempPath;

                reportInputFile += "DriverDataRequest.txt";
                reportOutputFileNew += "DriverResultsNew.txt";

                this.mReportNew = Common.parseReportNew(reportInputFile, reportOutputFileNew);

                this.mCurrPage = PAGES.SCAN_RESULTS;
                this.loadPage(this.PAGE_NAMES[(int)PAGES.SCAN_RESULTS]);
            }
            else
            {
                this.doScan(false);
            }
        }

        
        
        //show alert
        public void showAlert1()
        {
            // No dialog opens when mTotalErrors is zero. Before the alerts timer has started, the
            // main window is moved to x = -1200, with its old Left kept in mLeftPosSaved.
            this.mScanCounts = Common.getScanCounts();
            if(this.mTotalErrors == 0)
            {
                return;
            }
            dlgAlert1 alert = new dlgAlert1();
            alert.init(this.mTotalErrors, this);
            if(mAlertsInProgress == false)
            {
                this.mLeftPosSaved = this.Left;
                this.Left = -1200;
            }
            alert.Show();
        }

        

        public void showAlert2()
        {
            this.mScanCounts = Common.getScanCounts();
            if (this.mTotalErrors == 0)
            {
                return;
            }
            // The second alert needs a non-empty report from Common.getReport. Without one,
            // nothing is shown and the window stays where it is.
            List<REPORTITEM> report = Common.getReport();
            if ((report != null) && (report.Count > 0))
            {
                dlgAlert2 alert = new dlgAlert2();
                alert.init(this, this.mTotalErrors, report);
                alert.Show();
                if(mAlertsInProgress == false)
                {
                    this.mLeftPosSaved = this.Left;
                    this.Left = -1200;
                }
            }
        }

        public void showAlert3()
        {
            this.mScanCounts = Common.getScanCounts();
            if (this.mTotalErrors == 0)
            {
                return;
            }
            dlgAlert3 alert = new dlgAlert3();
            alert.init(this);
            if (mAlertsInProgress == false)
            {
                this.mLeftPosSaved = this.Left;
                this.Left = -1200;
            }
            alert.Show();
        }

        public void showAlertFV6M(string msg)
        {
            if (this.alertFV6M != null)
            {
                return;
            }
            this.alertFV6M = new dlgFV6M();
            this.alertFV6M.init(msg, this);
            if (mAlertsInProgress == false)
            {
                this.mLeftPosSaved = this.Left;
                this.Left = -1200;
            }
            this.alertFV6M.Show();
        }

        /// <summary>
        /// Checks run in this order. A busy scan or update cancels the close. An unregistered copy
        /// with errors asks for confirmation unless mAvoidClosingAlert is set. With minToTray the
        /// form hides to the tray and cancels the close, so only the Exit item or the updater ends
        /// the app.
        /// </summary>
        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {

            if (this.inProcess)
            {
                MessageBox.Show("Scanning is in process. Please wait..", Common.APP_NAME);
                e.Cancel = true;
                return;
            }

            if ((this.mIsRegd == false) && (this.mTotalErrors > 0))
            {
                if (!mAvoidClosingAlert)
                {
                    DialogResult dlgResult =
                        MessageBox.Show("You have " + this.mTotalErrors.ToString() + " Outdated Drivers on Your System. Would You Like to close " + Common.APP_NAME + " without Fixing the Issues?",
                            Common.APP_NAME, MessageBoxButtons.YesNo);
                    if (dlgResult == DialogResult.No)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
            }

            if (minToTray)
            {
                this.Hide();
                this.notifyIcon1.Visible = true;
                this.ShowInTaskbar = false;
                this.balloonTip();
                e.Cancel = true;
            }
            mAvoidClosingAlert = false;
        }

        /// <summary>
        /// Recomputes the error count and, when it is positive, asks for a tray balloon lasting 30
        /// seconds. Clicking it leads to notifyIcon1_BalloonTipClicked.
        /// </summary>
        public void balloonTip()
        {

            this.mTotalErrors = this.mScanCounts.missing + this.mScanCounts.outOfDate;
            if (this.mTotalErrors > 0)
            {
                this.notifyIcon1.BalloonTipTitle = this.mTotalErrors.ToString() + " outdated drivers need to be updated on your PC.";
                this.notifyIcon1.BalloonTipText = "Click here to update all drivers now";
                this.notifyIcon1.ShowBalloonTip(30000);
            }

        }
        /// <summary>
        /// Only title and text are used here. getBroadcast stores the link in mBroadcastURL before
        /// queuing this call.
        /// </summary>
        public void balloonTipForBroadcast(String id, String title, String text, String url)
        {

            this.notifyIcon1.BalloonTipTitle = title;
            this.notifyIcon1.BalloonTipText = text;
            this.notifyIcon1.ShowBalloonTip(30000);

        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Goes to fixNow only when something is missing or out of date.
        /// </summary>
        private void lblMissingValue_Click(object sender, EventArgs e)
        {
            if ((this.mScanCounts.outOfDate > 0) || (this.mScanCounts.missing > 0))
            {
                fixNow();
            }
        }

        private void btnSettings_Click_1(object sender, EventArgs e)
        {

        }

        private void btnScan_Click(object sender, EventArgs e)
        {
            doScan(false);
        }

        private void lblScanAgain_MouseClick(object sender, MouseEventArgs e)
        {
        }

        private void lblFixNow_Click(object sender, EventArgs e)
        {
            this.fixNow();
        }

        private void btnAbout_Click(object sender, EventArgs e)
        {
        }

        
        
        
        /// <summary>
        /// Positions the window and, on a first run or a "tid=" launch, does one-time setup. It
        /// shows the runtime downloader, resets settings, whitelist and category cache, creates the
        /// scheduled tasks and marker-file timers, then opens the post-install page, starts a scan
        /// and reports the install.
        /// </summary>
        private void firstRun()
        {

            if (Common.mLeftX > 0)
            {
                this.Left = Common.mLeftX;
                this.Top = Common.mTopY;
            }
            else
            {
                // Centers the window in the primary working area with integer division. For
                // example, a width of 1920 and a window 1217 wide give (1920 − 1217) / 2 = 351.
                // The position is kept in Common for later runs.
                this.Left = (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width - this.Width) / 2;
                this.Top = (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height - this.Height) / 2;

                Common.mLeftX = this.Left;
                Common.mTopY = this.Top;
            }

            if (this.WindowState == FormWindowState.Minimized)
            {
                this.WindowState = FormWindowState.Normal;
            }

            if (((this.mParams == "-firstrun") && (this.mFirstRun == true)) || (this.mParams.IndexOf("tid=") > -1))
            {

                if (this.mDownloaderShown == false)
                {
                    // Shown modally, so the setup below waits until the runtime download dialog
                    // closes.
                    dlgDownloader dlg = new dlgDownloader(URL_RUNTIME_DOWNLOADER, RUNTIME_EXE, "Downloading Windows Runtime Files");
                    dlg.ShowDialog();
                    this.mDownloaderShown = true;
                }


                Common.scanCount = "0";

                mSettings = Common.getSettings();
                mSettings.runAtStartup = "1";
                mSettings.minimizeOnClose = "1";
                mSettings.fv6mFlag = "0";
                mSettings.fv6mStartDate = "";
                Common.mlstWhitelist.Clear();
                Common.saveSettings(mSettings);

                Common.updateCatCounts("");

                String param = "";
                String exePath = "\"" + System.AppDomain.CurrentDomain.BaseDirectory + "RenraTo.exe" + "\"";
                param = exePath + " -silentscan";

                Common.removeRunOnStartup("DUP");

                // The startup task, two delayed startup tasks and an idle task relaunch the app in
                // its alert modes, with 5 and 10 as the delays passed to Common. The second
                // delayed task passes "-alert3".
                Common.createTaskForStartup();
                Common.createTaskForStartupWithDelay(5, Common.TASK_NAME_ALERT1, "-alert1");
                Common.createTaskForStartupWithDelay(10, Common.TASK_NAME_ALERT2, "-alert3");

                Common.createTaskForIdle(Common.TASK_NAME_ALERT3, "-alert3");
                // For unregistered copies, these one-shot timers write alert1.dup after 10 seconds
                // and alert2.dup after 60 seconds, and the alerts timer turns those files into
                // dialogs.
                if (!mIsRegd)
                {
                    this.mTimCreateAlert1 = new System.Windows.Forms.Timer();
                    this.mTimCreateAlert1.Tick += MTimCreateAlert1_Tick;
                    this.mTimCreateAlert1.Interval = 10000;
                    this.mTimCreateAlert1.Start();

                    this.mTimCreateAlert2 = new System.Windows.Forms.Timer();
                    this.mTimCreateAlert2.Tick += MTimCreateAlert2_Tick;
                    this.mTimCreateAlert2.Interval = 60000; // 1min
                    this.mTimCreateAlert2.Start();
                }

                ProcessStartInfo psi = new ProcessStartInfo(URL_POST_INSTALL);
                psi.UseShellExecute = true;
                Process.Start(psi);

                this.mCurrPage = PAGES.SCAN;
                this.loadPage(this.PAGE_NAMES[(int)PAGES.SCAN]);
                this.firstUpdate();

            }
            else
            {
                this.init();
            }

            this.mFirstRun = false;

        }

        /// <summary>
        /// Writes the marker once and disables its timer, so one first-run alert is queued for
        /// MTimAlerts_Tick.
        /// </summary>
        private void MTimCreateAlert1_Tick(object sender, EventArgs e)
        {
            String tempPath = Path.GetTempPath();
            string file = tempPath + "alert1.dup";
            File.WriteAllText(file, "alert1");

            this.mTimCreateAlert1.Enabled = false;
        }

        private void MTimCreateAlert2_Tick(object sender, EventArgs e)
        {
            String tempPath = Path.GetTempPath();
            string file = tempPath + "alert2.dup";
            File.WriteAllText(file, "alert2");

            this.mTimCreateAlert2.Enabled = false;
        }

        /// <summary>
        /// Polls each second until scan.dup appears. It then restores and shows the window, deletes
        /// the marker, stops the timer and opens the scan page, which starts the scan.
        /// </summary>
        private void MTimCreateScan_Tick(object sender, EventArgs e)
        {
            String tempPath = Path.GetTempPath();
            string file = tempPath + "scan.dup";
            if (File.Exists(file))
            {
                if (this.WindowState == FormWindowState.Minimized)
                {
                    this.WindowState = FormWindowState.Normal;
                }
                this.Show();
                this.notifyIcon1.Visible = false;
                this.ShowInTaskbar = true;

                File.Delete(file);

                this.mTimCreateScan.Enabled = false;


                this.mCurrPage = PAGES.SCAN;
                this.loadPage(this.PAGE_NAMES[(int)PAGES.SCAN]);
            }

        }
        /// <summary>
        /// The marker is deleted before the window is shown, so each restore.dup causes one
        /// restore.
        /// </summary>
        private void MTimRestoreWin_Tick(object sender, EventArgs e)
        {
            String tempPath = Path.GetTempPath();
            string file = tempPath + "restore.dup";
            if (File.Exists(file))
            {

                File.Delete(file);
                this.toolStripMenuItemShowApp_Click(null, null);
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// Shows at most one alert per tick, checking alert1, alert2 and alert3 markers in that
        /// order. Each marker is deleted before its dialog opens, so it is handled only once.
        /// </summary>
        private void MTimAlerts_Tick(object sender, EventArgs e)
        {
            String tempPath = Path.GetTempPath();
            string file = tempPath + "alert1.dup";
            if (File.Exists(file))
            {
                File.Delete(file);

                this.showAlert1();
                return;
            }
            file = tempPath + "alert2.dup";
            if (File.Exists(file))
            {
                File.Delete(file);

                this.showAlert2();
                return;
            }
            file = tempPath + "alert3.dup";
            if (File.Exists(file))
            {
                File.Delete(file);

                this.showAlert3();
                return;
            }
            
        }

        private void MTimDisabled_Tick(object sender, EventArgs e)
        {
            this.mTimDisabled.Enabled = false;
            this.getDisabledStatus();
        }


        /// <summary>
        /// One-shot. The sender timer is disabled before the request starts.
        /// </summary>
        private void MTimBroadcast_Tick(object sender, EventArgs e)
        {
            ((System.Windows.Forms.Timer)sender).Enabled = false;
            getBroadcast();
        }
        
        public async Task getBroadcast()
        {
            String regnStatus = "n";
            if (this.mIsRegd)
            {
                regnStatus = "y";
            }

            this.mBroadcastHasBeenChecked = true;
            await Task.Run(() =>
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URL_GET_BROADCAST + regnStatus);
                request.Method = "GET";
                request.Headers.Add("Authorization-Token", "asdsd");
                WebResponse response = null;
                try
                {
                    response = request.GetResponse();
                }
                catch (Exception ex)
                {
                }

                if (response != null)
                {
                    var streamReader = new StreamReader(response.GetResponseStream());
                    string jsonResult = streamReader.ReadToEnd();
                    response.Close();


                    String[] vals = jsonResult.Split('\n');

                    if (vals.Length < 4)
                    {
                        this.BeginInvoke((System.Action)(() =>
                        {
                            return;
                        }));
                        return;
                    }
                    String line1 = vals[0];
                    String line2 = vals[1];
                    String line3 = vals[2];
                    String line4 = vals[3];

                    if ((line4 != null) && (line4 != ""))
                    {
                        if (line1 != Common.getLastBroadcastId())
                        {
                            Common.updateBroadcastId(line1);

                            this.mBroadcastInProgress = true;
                            this.mBroadcastURL = line4;
                            this.BeginInvoke((System.Action)(() =>
                            {
                                this.balloonTipForBroadcast(line1, line2, line3, line4);
                                return;
                            }));
                        }
                    }
                }
            });
        }

        /// <summary>
        /// GETs the endpoint and reads the trimmed body. Nothing from the reply is stored in this
        /// form's state.
        /// </summary>
        public async Task getTollFree()
        {
            await Task.Run(() =>
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URL_TOLL_FREE);
                request.Method = "GET";
                request.Headers.Add("Authorization-Token", "asdsd");
                WebResponse response = null;
                try
                {
                    response = request.GetResponse();
                }
                catch (Exception ex)
                {
                }

                if (response != null)
                {
                    var streamReader = new StreamReader(response.GetResponseStream());
                    string jsonResult = streamReader.ReadToEnd().Trim();
                    response.Close();

                    this.BeginInvoke((System.Action)(() =>
                    {
                        return;
                    }));
                }
            });
        }
        /// <summary>
        /// Sends the stored registration hash and reads status and license_remaining. "success"
        /// with a value of 0 or more keeps the copy enabled, for example "0", and "-1" counts as
        /// expired. "disabled" revokes the license. Both revoking paths clear the whitelist and
        /// registration and re-run processRegistration.
        /// </summary>
        public async Task getDisabledStatus()
        {
            String key = Common.getRegistration().hash;

            await Task.Run(() =>
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URL_GET_DISABLED + "?hash_key=" + key);
                request.Method = "GET";
                request.Headers.Add("Authorization", Common.HEADER_AUTH_VALUE);
                WebResponse response = null;

                this.mDisabledHasBeenChecked = true;
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (Exception ex)
                {
                }

                if (response != null)
                {
                    
                    var streamReader = new StreamReader(response.GetResponseStream());
                    string jsonResult = streamReader.ReadToEnd();
                    response.Close();
                    dynamic msg = JsonConvert.DeserializeObject(jsonResult);

                    String status = (string)msg["status"];
                    String message = (string)msg["message"];
                    string licRemaining = (string)msg["license_remaining"];

                    if ((status == "success") && (licRemaining != ""))
                    {
                        // A missing license_remaining is null, and Convert.ToInt16 turns null into
                        // 0, which counts as not expired.
                        if (Convert.ToInt16(licRemaining) >= 0)
                        {
                            this.mIsDisabled = false;
                        }
                        else
                        {
                            this.BeginInvoke((System.Action)(() =>
                            {
                                this.mIsDisabled = true;
                                MessageBox.Show("Your License for " + Common.APP_NAME + " has expired.\nKindly renew it.", Common.APP_NAME);
                                this.mIsRegd = false;
                                this.toggleControlsForRegistration(this.mIsRegd);
                                this.mSettings = Common.getSettings();
                                Common.mlstWhitelist.Clear();
                                Common.saveSettings(this.mSettings);


                                Common.clearRegistration();
                                this.processRegistration();
                            }));
                        }
                    }
                    else if (status == "disabled")
                    {
                        this.BeginInvoke((System.Action)(() =>
                        {
                            this.mIsDisabled = true;
                            MessageBox.Show("Your License for " + Common.APP_NAME + " has been disabled.\nKindly contact support for more information.", Common.APP_NAME);
                            this.mIsRegd = false;
                            this.toggleControlsForRegistration(this.mIsRegd);
                            this.mSettings = Common.getSettings();
                            Common.mlstWhitelist.Clear();
                            Common.saveSettings(this.mSettings);

                            Common.clearRegistration();
                            this.processRegistration();
                        }));
                    }

                }
            });
        }

        public void btnUpgrade_Click(object sender, EventArgs e)
        {
            this.processRegistration();
        }

        private void btnSupport_Click(object sender, EventArgs e)
        {
            ProcessStartInfo psi = new ProcessStartInfo("https://app-vendor.example/support/");
            psi.UseShellExecute = true;
            Process.Start(psi);
        }

        private void btnActivate_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Brings the window back from the tray. The tray icon itself stays visible.
        /// </summary>
        private void toolStripMenuItemShowApp_Click(object sender, EventArgs e)
        {
            this.ShowInTaskbar = true;
            this.Show();
        }

        /// <summary>
        /// minToTray must be cleared first, or FormClosing would only hide the form again.
        /// </summary>
        private void toolStripMenuItemQuitApp_Click(object sender, EventArgs e)
        {
            this.minToTray = false;
            this.Close();
        }

        private void notifyIcon1_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// A right click opens the styled context menu at the cursor, and a left click shows the
        /// main window.
        /// </summary>
        private void notifyIcon1_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                this.contextMenuStrip1.Show(Control.MousePosition);
            }
            else if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                toolStripMenuItemShowApp_Click(null, null);
            }

        }

        private void btnMin_Click(object sender, EventArgs e)
        {
            this.WindowState = FormWindowState.Minimized;
            this.ShowInTaskbar = true;
        }

        private void lblScanAgain_Click(object sender, EventArgs e)
        {
        }

        private void settingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.ShowInTaskbar = true;
            this.Show();
            this.mCurrPage = PAGES.SETTINGS;
            this.loadPage(this.PAGE_NAMES[(int)PAGES.SETTINGS]);
        }

        /// <summary>
        /// A broadcast balloon opens its stored link. Any other balloon is the outdated-drivers
        /// tip, so it starts doScan(false), which may reuse the earlier results.
        /// </summary>
        private void notifyIcon1_BalloonTipClicked(object sender, EventArgs e)
        {
            if (this.mBroadcastInProgress)
            {
                this.mBroadcastInProgress = false;
                ProcessStartInfo psi = new ProcessStartInfo(this.mBroadcastURL);
                psi.UseShellExecute = true;
                Process.Start(psi);
                return;
            }

            this.doScan(false);
        }

        private void notifyIcon1_BalloonTipClosed(object sender, EventArgs e)
        {
            // Clears the broadcast flag when the balloon closes without a click, so a later
            // outdated-drivers balloon is not taken for a broadcast.
            this.mBroadcastInProgress = false;
        }


        private void lblOutOfDateValue_Click(object sender, EventArgs e)
        {
            if ((this.mScanCounts.outOfDate > 0) || (this.mScanCounts.missing > 0))
            {
                fixNow();
            }
        }



        private void toolStripMenuItemScan_Click(object sender, EventArgs e)
        {
            this.ShowInTaskbar = true;
            this.Show();
            this.mCurrPage = PAGES.SCAN;
            this.loadPage(this.PAGE_NAMES[(int)PAGES.SCAN]);
        }

        /// <summary>
        /// Shows the window first, because checkUpdates navigates to a page the user has to see.
        /// </summary>
        private void toolStripMenuItemCheck_Click(object sender, EventArgs e)
        {
            this.ShowInTaskbar = true;
            this.Show();
            this.checkUpdates();
        }

        /// <summary>
        /// Lets other code set the one-shot flag that skips the close confirmation, and read it
        /// back through getAvoidClosingAlert.
        /// </summary>
        public void setAvoidClosingAlert(bool flag)
        {
            this.mAvoidClosingAlert = flag;
        }

        public bool getAvoidClosingAlert()
        {
            return (this.mAvoidClosingAlert);
        }

        /// <summary>
        /// Posts install details, including the client IP from Common.getIPAddress. The reply is
        /// parsed and dropped.
        /// </summary>
        public async Task firstUpdate()
        {
            await Task.Run(() =>
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                String ipadd = Common.getIPAddress();
                String version = "STD";
                String strJsonData = "{\"pid\": \"2\",\"uid\": \"1234\",\"os\": \"window\",\"version\": \"2.0\",\"ipaddress\":\"" + ipadd + "\",\"vername\":\"" + version + "\"}";
                byte[] dataBytes = Encoding.UTF8.GetBytes(strJsonData);
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(URL_FIRST_UPDATE);
                req.Headers.Add("Authorization", Common.HEADER_AUTH_VALUE);
                req.Method = "POST";
                req.ContentType = "application/json";
                req.ContentLength = dataBytes.Length;
                using (var stream = req.GetRequestStream()) stream.Write(dataBytes, 0, dataBytes.Length);

                WebResponse response = null;

                try
                {
                    response = req.GetResponse();
                }
                catch (Exception ex)
                {
                }

                if (response != null)
                {
                    var streamReader = new StreamReader(response.GetResponseStream());
                    string jsonResult = streamReader.ReadToEnd();
                    response.Close();
                    var msg = JsonConvert.DeserializeObject(jsonResult);
                }
            });
        }

        /// <summary>
        /// Fills a 17-slot array for the settings page. 0–2 are device options, 3 is the schedule
        /// type as "1", "2" or "3", 4 the scan date, 5 the scan time, 6 is left empty, 7–13 Monday
        /// to Sunday, 14 the weekly time, 15 minimize-on-close and 16 run-at-startup. Null slots
        /// are sent as empty strings.
        /// </summary>
        void updateSettingsUI()
        {
            String[] settArr = new String[17];
            CultureInfo provider = CultureInfo.InvariantCulture;

            settArr[0] = this.mSettings.systemDevices;
            settArr[1] = this.mSettings.unplugged;
            settArr[2] = this.mSettings.onlyManu;

            if (this.mSettings.scheduleType == Common.SCHEDULE_NONE)
            {
                settArr[3] = "1";
            }
            else if (this.mSettings.scheduleType == Common.SCHEDULE_ONCE)
            {
                settArr[3] = "2";
            }
            else if (this.mSettings.scheduleType == Common.SCHEDULE_WEEKLY)
            {
                settArr[3] = "3";
            }

            DateTime dt = DateTime.Now;

            if ((this.mSettings.scanDate != null) && (this.mSettings.scanDate != ""))
            {
                try
                {
                    // A saved one-time scan date in the past is shown as today instead.
                    DateTime newDT = System.DateTime.ParseExact(this.mSettings.scanDate, "yyyy-MM-dd", provider);
                    if (newDT < DateTime.Today)
                    {
                        newDT = DateTime.Today;
                    }
                    settArr[4] = newDT.ToString("yyyy-MM-dd");
                }
                catch(Exception ex)
                {

                }
            }

            if ((this.mSettings.scanTime != null) && (this.mSettings.scanTime != ""))
            {
                try
                {
                    DateTime newDT = System.DateTime.ParseExact(this.mSettings.scanTime, "HH:mm", provider);
                    if (newDT < DateTime.Today)
                    {
                        newDT = DateTime.Today;
                    }
                    settArr[5] = newDT.ToString("HH:mm");
                }
                catch (Exception ex)
                {

                }
            }
            //@6 ignore
            settArr[7] = this.mSettings.mon;
            settArr[8] = this.mSettings.tue;
            settArr[9] = this.mSettings.wed;
            settArr[10] = this.mSettings.thu;
            settArr[11] = this.mSettings.fri;
            settArr[12] = this.mSettings.sat;
            settArr[13] = this.mSettings.sun;
            if ((this.mSettings.weekTime != null) && (this.mSettings.weekTime != ""))
            {
                try
                {
                    DateTime newDT = System.DateTime.ParseExact(this.mSettings.weekTime, "HH:mm", provider);
                    settArr[14] = newDT.ToString("HH:mm");
                }
                catch (Exception ex)
                {

                }
            }
            settArr[15] = this.mSettings.minimizeOnClose;
            settArr[16] = this.mSettings.runAtStartup;

            String jsonResult = JsonConvert.SerializeObject(settArr);
            jsonResult = jsonResult.Replace("null", "\"\"");

            this.web.ExecuteScriptAsync("updateUI('" + jsonResult + "');");
        }

        /// <summary>
        /// Reverses updateSettingsUI's slot order, saves the settings, then applies them: run at
        /// startup on or off, and the scan schedule (none deletes the task, once creates a one-time
        /// task, weekly creates a weekly task). Times get ":00" added, so "14:30" is passed as
        /// "14:30:00".
        /// </summary>
        void updateSettingsData(String data)
        {
            JArray sArr = JArray.Parse(data);
            this.mSettings.systemDevices = (String)sArr[0];
            this.mSettings.unplugged = (String)sArr[1];
            this.mSettings.onlyManu = (String)sArr[2];

            if ((String)sArr[3] == "1")
            {
                this.mSettings.scheduleType = Common.SCHEDULE_NONE;
            }
            else if((String)sArr[3] == "2")
            {
                this.mSettings.scheduleType = Common.SCHEDULE_ONCE;
            }
            else if ((String)sArr[3] == "3")
            {
                this.mSettings.scheduleType = Common.SCHEDULE_WEEKLY;
            }

            this.mSettings.scanDate = (String)sArr[4];
            this.mSettings.scanTime = (String)sArr[5];
            //@6 ignore
            this.mSettings.mon = (String)sArr[7];
            this.mSettings.tue = (String)sArr[8];
            this.mSettings.wed = (String)sArr[9];
            this.mSettings.thu = (String)sArr[10];
            this.mSettings.fri = (String)sArr[11];
            this.mSettings.sat = (String)sArr[12];
            this.mSettings.sun = (String)sArr[13];
            this.mSettings.weekTime = (String)sArr[14];
            this.mSettings.minimizeOnClose = (String)sArr[15];
            this.mSettings.runAtStartup = (String)sArr[16];

            Common.saveSettings(this.mSettings);

            
            if (this.mSettings.runAtStartup == "1")
            {
                string path = AppDomain.CurrentDomain.BaseDirectory + "OneClickDriver.exe"; 
                Common.runOnStartup(Common.APP_NAME, path);
            }
            else
            {
                Common.removeRunOnStartup(Common.APP_NAME);
            }

            if (this.mSettings.scheduleType == Common.SCHEDULE_NONE)
            {
                Common.deleteTask();
            }
            else if (this.mSettings.scheduleType == Common.SCHEDULE_ONCE)
            {
                String sDate = this.mSettings.scanDate;
                String sTime = this.mSettings.scanTime;
                sTime += ":00";
               
                Common.createTaskOnce(sDate, sTime);
            }
            else if (this.mSettings.scheduleType == Common.SCHEDULE_WEEKLY)
            {
                // A weekly schedule with no day chosen is rejected after the settings have already
                // been saved, and "Settings Saved!" is not shown.
                if ((this.mSettings.sun == "0") && (this.mSettings.mon == "0") && (this.mSettings.tue == "0") && 
                    (this.mSettings.wed == "0") && (this.mSettings.thu == "0") && (this.mSettings.fri == "0") && 
                    (this.mSettings.sat == "0"))
                {
                    MessageBox.Show("At least one weekday must be selected", Common.APP_NAME);
                    return;
                }
                Common.createTaskWeekly((this.mSettings.weekTime + ":00"), this.mSettings.sun == "1",
                    this.mSettings.mon == "1", this.mSettings.tue == "1", this.mSettings.wed == "1",
                    this.mSettings.thu == "1", this.mSettings.fri == "1", this.mSettings.sat == "1");

            }
            this.web.ExecuteScriptAsync("showModalAlert(\"Settings Saved!\");");
        }

        // CALLBACKS FROM DIALOG ALERTS
        public void upgradeClick()
        {
            // Called back from the alert dialogs: upgrade opens the register page, and update goes
            // through the check-updates page.
            this.mCurrPage = PAGES.REGISTER;
            this.loadPage(this.PAGE_NAMES[(int)PAGES.REGISTER]);
        }

        public void updateClick()
        {
            this.checkUpdates();
        }

        /// <summary>
        /// Only navigates. The check itself runs from onCheckUpdatesPageLoaded through
        /// checkUpdate(false).
        /// </summary>
        public void checkUpdates()
        {
            this.mIsCheckUpdate = true;
            this.mCurrPage = PAGES.CHECK_UPDATES;
            this.loadPage(this.PAGE_NAMES[(int)PAGES.CHECK_UPDATES]);
        }

        private void onCheckUpdatesPageLoaded()
        {

            this.mSettings = Common.getSettings();
            this.processFV6M();
            if (!this.mIsFV6M)
            {
                this.processRegistration();
            }
            this.mSystemInfo = Common.getSysInfo();
            this.mScanCounts = Common.getScanCounts();
            this.updateScanCountUI();
            this.updateSystemInfoUI();

            this.web.ExecuteScriptAsync("toggleControlsForCheckUpdating(false);");
            int h = this.mScreenHeight;

            if (h <= 768)
            {
                setFooterMargin("margin-top:10px;");
            }
            else if (h <= 800)
            {

                setFooterMargin("margin-top:40px;");
            }
            else if (h <= 1080)
            {

                setFooterMargin("margin-top:120px;");
            }
            checkUpdate(false);

        }

        /// <summary>
        /// Interactive check: posts the product id, compares the returned version with
        /// Common.APP_VERSION and reports either result. A failed request shows an error and
        /// returns to the overview.
        /// </summary>
        public async Task checkUpdate()
        {
            this.mInProcess = true;
            string downloadURL = "";

            await Task.Run(() =>
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                // Create a request using a URL that can receive a post. 
                WebRequest request = WebRequest.Create(URL_CHECK_UPDATE);
                // Set the Method property of the request to POST.
                request.Method = "POST";
                request.Headers.Add("Authorization", Common.HEADER_AUTH_VALUE);
                String jsonString = "{\"product_id\":\"PRODUCT_ID_PLACEHOLDER\"}";
                // Create POST data and convert it to a byte array.

                byte[] byteArray = Encoding.UTF8.GetBytes(jsonString);

                // Set the ContentType property of the WebRequest.
                request.ContentType = "application/json";
                // Set the ContentLength property of the WebRequest.
                request.ContentLength = byteArray.Length;

                // Get the request stream.
                using (Stream dataStream = request.GetRequestStream())
                {
                    // Write the data to the request stream.
                    dataStream.Write(byteArray, 0, byteArray.Length);
                }


                WebResponse response = null;

                try
                {
                    response = request.GetResponse();
                }
                catch (Exception ex)
                {
                    this.BeginInvoke((System.Action)(() =>
                    {
                        MessageBox.Show("Error while trying to get version info", Common.APP_NAME);
                        this.mInProcess = false;
                        this.mCurrPage = PAGES.OVERVIEW;
                        this.loadPage(this.PAGE_NAMES[(int)PAGES.OVERVIEW]);
                        return;
                    }));
                }

                if (response != null)
                {
                    // Open the stream using a StreamReader for easy access.
                    var streamReader = new StreamReader(response.GetResponseStream());
                    string jsonResult = streamReader.ReadToEnd();
                    response.Close();
                    dynamic msg = JsonConvert.DeserializeObject(jsonResult);

                    String status = (string)msg["status"];
                    String ver = (string)msg["version"];

                    downloadURL = (string)msg["url"];
                    // Compares version parts as numbers, so "2.10" is newer than "2.9".
                    Version onlineVersion = new Version(ver);
                    Version localVersion = new Version(Common.APP_VERSION);
                    if (onlineVersion > localVersion)
                    {
                        this.BeginInvoke((System.Action)(() =>
                        {
                            DialogResult dr = MessageBox.Show("There is a newer version available. Proceed with update?", Common.APP_NAME, MessageBoxButtons.YesNo);
                            if (dr == DialogResult.Yes)
                            {
                                this.downloadUpdate(downloadURL);
                            }
                            else
                            {
                                this.mInProcess = false;

                                this.mCurrPage = PAGES.OVERVIEW;
                                this.loadPage(this.PAGE_NAMES[(int)PAGES.OVERVIEW]);
                            }
                            return;
                        }));
                    }
                    else
                    {
                        this.BeginInvoke((System.Action)(() =>
                        {
                            MessageBox.Show("Application is up-to-date", Common.APP_NAME);
                        this.mInProcess = false;

                        this.mCurrPage = PAGES.OVERVIEW;
                        this.loadPage(this.PAGE_NAMES[(int)PAGES.OVERVIEW]);
                        return;
                        }));
                    }
                }
            });
        }
        /// <summary>
        /// With silent true, as used at startup, an up-to-date reply shows nothing. A newer version
        /// accepted by the user sets mAutoDownload and opens the check-updates page, whose load
        /// calls this again with false and then downloads without asking. With silent false, an
        /// accepted update downloads at once.
        /// </summary>
        public async Task checkUpdate(bool silent)
        {
            this.mInProcess = true;
            string downloadURL = "";

            await Task.Run(() =>
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                // Create a request using a URL that can receive a post. 
                WebRequest request = WebRequest.Create(URL_CHECK_UPDATE);
                // Set the Method property of the request to POST.
                request.Method = "POST";
                request.Headers.Add("Authorization", Common.HEADER_AUTH_VALUE);
                String jsonString = "{\"product_id\":\"PRODUCT_ID_PLACEHOLDER\"}";
                // Create POST data and convert it to a byte array.

                byte[] byteArray = Encoding.UTF8.GetBytes(jsonString);

                // Set the ContentType property of the WebRequest.
                request.ContentType = "application/json";
                // Set the ContentLength property of the WebRequest.
                request.ContentLength = byteArray.Length;

                // Get the request stream.
                using (Stream dataStream = request.GetRequestStream())
                {
                    // Write the data to the request stream.
                    dataStream.Write(byteArray, 0, byteArray.Length);
                }


                WebResponse response = null;

                try
                {
                    response = request.GetResponse();
                }
                catch (Exception ex)
                {
                    this.BeginInvoke((System.Action)(() =>
                    {
                        MessageBox.Show("Error while trying to get version info", Common.APP_NAME);
                        this.mInProcess = false;
                        this.mCurrPage = PAGES.OVERVIEW;
                        this.loadPage(this.PAGE_NAMES[(int)PAGES.OVERVIEW]);
                        return;
                    }));
                }

                if (response != null)
                {
                    // Open the stream using a StreamReader for easy access.
                    var streamReader = new StreamReader(response.GetResponseStream());
                    string jsonResult = streamReader.ReadToEnd();
                    response.Close();
                    dynamic msg = JsonConvert.DeserializeObject(jsonResult);

                    String status = (string)msg["status"];
                    String ver = (string)msg["version"];

                    downloadURL = (string)msg["url"];
                    Version onlineVersion = new Version(ver);
                    Version localVersion = new Version(Common.APP_VERSION);
                    if (onlineVersion > localVersion)
                    {
                        this.BeginInvoke((System.Action)(() =>
                        {
                            if (mAutoDownload)
                            {
                                downloadUpdate(downloadURL);
                                mAutoDownload = false;
                                return;
                            }
                            DialogResult dr = MessageBox.Show("There is a newer version available. Proceed with update?", Common.APP_NAME, MessageBoxButtons.YesNo);
                            if (dr == DialogResult.Yes)
                            {
                                if (!silent)
                                {
                                    downloadUpdate(downloadURL);
                                }
                                else
                                {
                                    this.mAutoDownload = true;
                                    checkUpdates();
                                }
                            }
                            else
                            {
                                this.mInProcess = false;

                                this.mCurrPage = PAGES.OVERVIEW;
                                this.loadPage(this.PAGE_NAMES[(int)PAGES.OVERVIEW]);
                            }
                            return;
                        }));
                    }
                    else
                    {
                        if (!silent)
                        {
                            this.BeginInvoke((System.Action)(() =>
                            {
                                MessageBox.Show("Application is up-to-date", Common.APP_NAME);
                                this.mInProcess = false;

                                this.mCurrPage = PAGES.OVERVIEW;
                                this.loadPage(this.PAGE_NAMES[(int)PAGES.OVERVIEW]);
                                return;
                            }));
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Streams the update zip to the temp folder in 100 KB chunks with page progress, deletes
        /// any old setup file, extracts the zip, and if the setup file now exists runs it and
        /// closes this app. Any exception is shown in a message box.
        /// </summary>
        public async Task downloadUpdate(string url)
        {
            this.BeginInvoke((System.Action)(() =>
            {
                this.web.ExecuteScriptAsync("toggleProgress(true);");
            }));

            await Task.Run(() =>
            {

                try
                {
                    var request = (HttpWebRequest)WebRequest.Create(url);
                    using var response = (HttpWebResponse)request.GetResponse();

                    using var responseStream = response.GetResponseStream();
                    String tempPath = Path.GetTempPath();
                    var path = tempPath + "EDDriverFix2Setup_STD.zip";
                    using var fileStream = new FileStream(path, FileMode.Create);

                    long fileSize = response.ContentLength;
                    long bytesDone = 0;

                    byte[] bytes = new byte[1024 * 100];
                    int bytesRead;
                    while ((bytesRead = responseStream.Read(bytes, 0, bytes.Length)) != 0)
                    {
                        fileStream.Write(bytes, 0, bytesRead);
                        bytesDone += bytesRead;

                        if (bytesDone > fileSize)
                        {
                            bytesDone = fileSize;
                        }
                        this.BeginInvoke((System.Action)(() =>
                        {
                            // Integer percentage. For example, 512000 of 2048000 bytes gives 25%.
                            String downPer = (((bytesDone * 100) / fileSize)).ToString() + "%";
                        this.web.ExecuteScriptAsync("updateProgress(\"" + downPer + "\");");
                        }));
                    }
                    fileStream.Close();

                    this.BeginInvoke((System.Action)(() =>
                    {
                        this.web.ExecuteScriptAsync("toggleProgress(false);");
                    }));


                    // The old setup file is deleted first because ExtractToDirectory throws when a
                    // file it would write already exists, and because its presence afterwards must
                    // mean it came from this zip.
                    if (File.Exists(tempPath + "RenraToSetup_STD.exe"))
                    {
                        File.Delete(tempPath + "RenraToSetup_STD.exe");
                    }

                    System.IO.Compression.ZipFile.ExtractToDirectory(path, tempPath);

                    this.BeginInvoke((System.Action)(() =>
                    {
                        this.web.ExecuteScriptAsync("toggleProgress(false);");
                    }));

                    this.mInProcess = false;

                    if (File.Exists(tempPath + "RenraToSetup_STD.exe"))
                    {

                        this.BeginInvoke((System.Action)(() =>
                        {
                            this.mCurrPage = PAGES.OVERVIEW;
                            this.loadPage(this.PAGE_NAMES[(int)PAGES.OVERVIEW]);

                            MessageBox.Show("The updated version will now be installed. This version will terminate.", Common.APP_NAME);

                            Process.Start(tempPath + "RenraToSetup_STD.exe");

                            // Skips the close confirmation and tray hiding, so Close really closes
                            // before Application.Exit.
                            this.mAvoidClosingAlert = true;
                            this.minToTray = false;
                            this.Close();
                            Application.Exit();

                        }));
                    }

                }
                catch (Exception ex)
                {
                    this.BeginInvoke((System.Action)(() =>
                    {
                        MessageBox.Show(ex.Message);
                        this.mInProcess = false;

                    }));
                }
            });
        }

        /// <summary>
        /// Maps a page tool name to a Windows tool. Device manager runs through mmc with
        /// devmgmt.msc, programs, Windows Update, backup/restore and system go through control, and
        /// the rest start their own executables. Unknown names do nothing.
        /// </summary>
        void launchTool(String tname)
        {

            switch (tname)
            {
                case "device_mgr":
                    ProcessStartInfo startInfo = new ProcessStartInfo
                    {
                        FileName = "mmc.exe",
                        Arguments = "devmgmt.msc"
                    };
                    new Process { StartInfo = startInfo }.Start();
                    break;
                case "prog_uninst":
                    Process.Start("control", "appwiz.cpl");
                    break;
                case "registry_edit":
                    Process.Start(@"regedit.exe");
                    break;
                case "event_viewer":
                    ProcessStartInfo startInfo3 = new ProcessStartInfo
                    {
                        FileName = "eventvwr.exe",
                        Arguments = string.Empty
                    };
                    new Process { StartInfo = startInfo3 }.Start();
                    break;
                case "resource_monitor":
                    ProcessStartInfo startInfo2 = new ProcessStartInfo
                    {
                        FileName = "resmon.exe",
                        Arguments = string.Empty
                    };
                    new Process { StartInfo = startInfo2 }.Start();
                    break;
                case "task_mgr":
                    ProcessStartInfo startInfo4 = new ProcessStartInfo
                    {
                        FileName = "taskmgr.exe",
                        Arguments = string.Empty
                    };
                    new Process { StartInfo = startInfo4 }.Start();
                    break;
                case "windows_update":
                    Process.Start("control", "/name Microsoft.WindowsUpdate");
                    break;
                case "system_restore":
                    Process.Start("control", "/name Microsoft.BackupAndRestoreCenter");
                    break;
                case "sys_info":
                    Process.Start("control", "/name Microsoft.System");
                    break;
            }
        }
        
    }
}
