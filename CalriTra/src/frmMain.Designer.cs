namespace CalriTra
{
    partial class frmMain
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.web = new Microsoft.Web.WebView2.WinForms.WebView2();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemShowApp = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemScan = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItemSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemCheck = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemQuitApp = new System.Windows.Forms.ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.web)).BeginInit();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // web
            // 
            this.web.AllowExternalDrop = true;
            this.web.CreationProperties = null;
            this.web.DefaultBackgroundColor = System.Drawing.Color.White;
            this.web.Location = new System.Drawing.Point(0, 0);
            this.web.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.web.Name = "web";
            this.web.Size = new System.Drawing.Size(1201, 801);
            this.web.TabIndex = 0;
            this.web.ZoomFactor = 1D;
            this.web.NavigationCompleted += new System.EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs>(this.web_NavigationCompleted);
            this.web.WebMessageReceived += new System.EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2WebMessageReceivedEventArgs>(this.web_WebMessageReceived);
            this.web.Click += new System.EventHandler(this.web_Click);
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "RenraTo ";
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.BalloonTipClicked += new System.EventHandler(this.notifyIcon1_BalloonTipClicked);
            this.notifyIcon1.BalloonTipClosed += new System.EventHandler(this.notifyIcon1_BalloonTipClosed);
            this.notifyIcon1.Click += new System.EventHandler(this.notifyIcon1_Click);
            this.notifyIcon1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon1_MouseClick);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemShowApp,
            this.toolStripMenuItemScan,
            this.toolStripSeparator1,
            this.toolStripMenuItemSettings,
            this.toolStripMenuItemCheck,
            this.toolStripMenuItemQuitApp});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(192, 120);
            // 
            // toolStripMenuItemShowApp
            // 
            this.toolStripMenuItemShowApp.ForeColor = System.Drawing.Color.White;
            this.toolStripMenuItemShowApp.Name = "toolStripMenuItemShowApp";
            this.toolStripMenuItemShowApp.Size = new System.Drawing.Size(191, 22);
            this.toolStripMenuItemShowApp.Text = "Open RenraTo";
            this.toolStripMenuItemShowApp.Click += new System.EventHandler(this.toolStripMenuItemShowApp_Click);
            // 
            // toolStripMenuItemScan
            // 
            this.toolStripMenuItemScan.ForeColor = System.Drawing.Color.White;
            this.toolStripMenuItemScan.Name = "toolStripMenuItemScan";
            this.toolStripMenuItemScan.Size = new System.Drawing.Size(191, 22);
            this.toolStripMenuItemScan.Text = "Scan Now!";
            this.toolStripMenuItemScan.Click += new System.EventHandler(this.toolStripMenuItemScan_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(188, 6);
            // 
            // toolStripMenuItemSettings
            // 
            this.toolStripMenuItemSettings.ForeColor = System.Drawing.Color.White;
            this.toolStripMenuItemSettings.Image = ((System.Drawing.Image)(resources.GetObject("toolStripMenuItemSettings.Image")));
            this.toolStripMenuItemSettings.Name = "toolStripMenuItemSettings";
            this.toolStripMenuItemSettings.Size = new System.Drawing.Size(191, 22);
            this.toolStripMenuItemSettings.Text = "Settings...";
            this.toolStripMenuItemSettings.Click += new System.EventHandler(this.settingsToolStripMenuItem_Click);
            // 
            // toolStripMenuItemCheck
            // 
            this.toolStripMenuItemCheck.ForeColor = System.Drawing.Color.White;
            this.toolStripMenuItemCheck.Image = global::CalriTra.Properties.Resources.update;
            this.toolStripMenuItemCheck.Name = "toolStripMenuItemCheck";
            this.toolStripMenuItemCheck.Size = new System.Drawing.Size(191, 22);
            this.toolStripMenuItemCheck.Text = "Check For Updates";
            this.toolStripMenuItemCheck.Click += new System.EventHandler(this.toolStripMenuItemCheck_Click);
            // 
            // toolStripMenuItemQuitApp
            // 
            this.toolStripMenuItemQuitApp.ForeColor = System.Drawing.Color.White;
            this.toolStripMenuItemQuitApp.Name = "toolStripMenuItemQuitApp";
            this.toolStripMenuItemQuitApp.Size = new System.Drawing.Size(191, 22);
            this.toolStripMenuItemQuitApp.Text = "Exit";
            this.toolStripMenuItemQuitApp.Click += new System.EventHandler(this.toolStripMenuItemQuitApp_Click);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1201, 801);
            this.Controls.Add(this.web);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.MaximizeBox = false;
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "RenraTo Soft";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmMain_FormClosing);
            this.Load += new System.EventHandler(this.frmMain_Load);
            ((System.ComponentModel.ISupportInitialize)(this.web)).EndInit();
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private Microsoft.Web.WebView2.WinForms.WebView2 web;
        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemShowApp;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemScan;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemSettings;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemCheck;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemQuitApp;
    }
}
