using System.Windows.Forms;

namespace CalriTra
{
    /// <summary>
    /// Bootstrap settings for the application, as the .NET generator writes them.
    /// </summary>
    internal static class ApplicationConfiguration
    {
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }
    }
}
