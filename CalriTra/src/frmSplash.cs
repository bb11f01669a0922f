using System;
using System.Drawing;
using System.Windows.Forms;

namespace CalriTra
{
    /// <summary>
    /// Borderless start-up window that closes itself after about two seconds, so ShowDialog returns.
    /// </summary>
    public class frmSplash : Form
    {
        private const int SPLASH_MS = 2000;

        private System.ComponentModel.IContainer components = null;
        private Label lblAppName;
        private Label lblLoading;
        private Timer timClose;

        public frmSplash()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lblAppName = new Label();
            this.lblLoading = new Label();
            this.timClose = new Timer(this.components);
            this.SuspendLayout();
            // 
            // lblAppName
            // 
            this.lblAppName.Font = new Font("Microsoft Sans Serif", 18F, FontStyle.Bold);
            this.lblAppName.ForeColor = Color.White;
            this.lblAppName.Location = new Point(0, 40);
            this.lblAppName.Name = "lblAppName";
            this.lblAppName.Size = new Size(380, 40);
            this.lblAppName.Text = Common.APP_NAME;
            this.lblAppName.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // lblLoading
            // 
            this.lblLoading.ForeColor = Color.White;
            this.lblLoading.Location = new Point(0, 100);
            this.lblLoading.Name = "lblLoading";
            this.lblLoading.Size = new Size(380, 20);
            this.lblLoading.Text = "Loading...";
            this.lblLoading.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // timClose
            // 
            this.timClose.Interval = SPLASH_MS;
            this.timClose.Tick += new EventHandler(this.timClose_Tick);
            // 
            // frmSplash
            // 
            this.BackColor = Color.FromArgb(0, 99, 177);
            this.ClientSize = new Size(380, 160);
            this.Controls.Add(this.lblAppName);
            this.Controls.Add(this.lblLoading);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "frmSplash";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = Common.APP_NAME;
            this.Load += new EventHandler(this.frmSplash_Load);
            this.ResumeLayout(false);
        }

        private void frmSplash_Load(object sender, EventArgs e)
        {
            // The two seconds count from Load.
            this.timClose.Start();
        }

        private void timClose_Tick(object sender, EventArgs e)
        {
            // Stopping first keeps a second tick from calling Close again.
            this.timClose.Stop();
            this.Close();
        }
    }
}
