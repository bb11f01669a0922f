namespace CalriTra
{
    /// <summary>
    /// Alert telling how many outdated drivers the last scan found.
    /// </summary>
    public class dlgAlert1 : dlgAlertBase
    {
        public void init(int count, frmMain main)
        {
            this.initAlert(main, count.ToString() + " outdated drivers were found on your PC");
        }
    }
}
