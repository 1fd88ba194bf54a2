/*
 * Shows an OK information box, titled with the app name without version and without the trailing
 * space.
 */
using ObdeNix.ALPR.UserControls.Base;
using System.Windows.Forms;

namespace ObdeNix.ALPR.UserControls.CustomControls.FormControls
{
    public static class CustomMessageBox
    {
        public static void Info(string message)
        {
            MessageBox.Show(message, Global.GetAppTitle(false).Trim(), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
