namespace CalriTra
{
    /// <summary>
    /// Reminder alert to keep the drivers up to date.
    /// </summary>
    public class dlgAlert3 : dlgAlertBase
    {
        public void init(frmMain main)
        {
            this.initAlert(main, "Keep your drivers up to date");
        }
    }
}
