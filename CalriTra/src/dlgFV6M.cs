namespace CalriTra
{
    /// <summary>
    /// Alert for the licence-period messages; the first button reads "Renew Now".
    /// </summary>
    public class dlgFV6M : dlgAlertBase
    {
        public void init(string msg, frmMain main)
        {
            this.initAlert(main, msg);
            this.btnRegister.Text = "Renew Now";
        }
    }
}
