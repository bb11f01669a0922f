using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CalriTra
{
    /// <summary>
    /// Alert telling how many outdated drivers were found, with the list of them.
    /// </summary>
    public class dlgAlert2 : dlgAlertBase
    {
        private ListView lstReport;

        public void init(frmMain main, int count, List<REPORTITEM> report)
        {
            this.initAlert(main, count.ToString() + " outdated drivers were found on your PC");

            this.lstReport = new ListView();
            this.lstReport.FullRowSelect = true;
            this.lstReport.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.lstReport.Name = "lstReport";
            this.lstReport.Size = new Size(456, 150);
            this.lstReport.View = View.Details;
            this.lstReport.Columns.Add("Driver", 240);
            this.lstReport.Columns.Add("Installed", 100);
            this.lstReport.Columns.Add("Latest", 100);
            foreach (REPORTITEM item in report)
            {
                this.lstReport.Items.Add(new ListViewItem(new string[] { item.name, item.oldDate, item.newDate }));
            }

            // wider than the other alerts, to fit the columns
            this.ClientSize = new Size(480, this.ClientSize.Height);
            this.addContent(this.lstReport);
        }
    }
}
