using System;
using System.Drawing;
using System.Windows.Forms;

namespace CalriTra
{
    /// <summary>
    /// Common part of the small alerts shown at the bottom-right of the screen: a message and the
    /// "Register Now" / "Check for Updates" buttons that call back into the main window. Closing an
    /// alert brings the main window back from where frmMain parked it (Left = -1200).
    /// </summary>
    public class dlgAlertBase : Form
    {
        private const int MARGIN = 12;

        protected frmMain mMain;
        protected Label lblTitle;
        protected Label lblMessage;
        protected Button btnRegister;
        protected Button btnUpdate;

        public dlgAlertBase()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lblTitle = new Label();
            this.lblMessage = new Label();
            this.btnRegister = new Button();
            this.btnUpdate = new Button();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lblTitle.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Bold);
            this.lblTitle.Location = new Point(MARGIN, 10);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new Size(336, 20);
            this.lblTitle.Text = Common.APP_NAME;
            // 
            // lblMessage
            // 
            this.lblMessage.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lblMessage.Location = new Point(MARGIN, 36);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new Size(336, 44);
            // 
            // btnRegister
            // 
            this.btnRegister.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnRegister.Location = new Point(MARGIN, 90);
            this.btnRegister.Name = "btnRegister";
            this.btnRegister.Size = new Size(160, 30);
            this.btnRegister.TabIndex = 0;
            this.btnRegister.Text = "Register Now";
            this.btnRegister.Click += new EventHandler(this.btnRegister_Click);
            // 
            // btnUpdate
            // 
            this.btnUpdate.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnUpdate.Location = new Point(188, 90);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.Size = new Size(160, 30);
            this.btnUpdate.TabIndex = 1;
            this.btnUpdate.Text = "Check for Updates";
            this.btnUpdate.Click += new EventHandler(this.btnUpdate_Click);
            // 
            // dlgAlertBase
            // 
            this.ClientSize = new Size(360, 132);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.btnRegister);
            this.Controls.Add(this.btnUpdate);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "dlgAlertBase";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.Text = Common.APP_NAME;
            this.TopMost = true;
            this.Load += new EventHandler(this.dlgAlertBase_Load);
            this.FormClosed += new FormClosedEventHandler(this.dlgAlertBase_FormClosed);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Called by each alert's init: remembers the main window and sets the message.
        /// </summary>
        protected void initAlert(frmMain main, string message)
        {
            this.mMain = main;
            this.lblMessage.Text = message;
        }

        /// <summary>
        /// Puts an extra control (e.g. a list) under the message and grows the alert to fit it.
        /// </summary>
        protected void addContent(Control content)
        {
            content.Location = new Point(MARGIN, this.lblMessage.Bottom + 4);
            content.Width = this.ClientSize.Width - 2 * MARGIN;
            content.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.ClientSize = new Size(this.ClientSize.Width, this.ClientSize.Height + content.Height + 8);
            this.Controls.Add(content);
        }

        private void dlgAlertBase_Load(object sender, EventArgs e)
        {
            // bottom-right corner of the working area, like a tray notification
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            this.Location = new Point(area.Right - this.Width - 8, area.Bottom - this.Height - 8);
        }

        private void dlgAlertBase_FormClosed(object sender, FormClosedEventArgs e)
        {
            this.restoreMain();
        }

        // frmMain moves itself off screen before showing an alert; put it back
        private void restoreMain()
        {
            if ((this.mMain != null) && (this.mMain.Left < 0))
            {
                this.mMain.Left = this.mMain.mLeftPosSaved;
            }
        }

        private void btnRegister_Click(object sender, EventArgs e)
        {
            if (this.mMain != null)
            {
                this.restoreMain();
                this.mMain.Show();
                this.mMain.upgradeClick();
            }
            this.Close();
        }

        private void btnUpdate_Click(object sender, EventArgs e)
        {
            if (this.mMain != null)
            {
                this.restoreMain();
                this.mMain.Show();
                this.mMain.updateClick();
            }
            this.Close();
        }
    }
}
