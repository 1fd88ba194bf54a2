/*
 * Builds the main window. Its title is the app name and version, and one button runs
 * CheckForUpdateProc(false). The updater is created with this form, and the form's first showing
 * starts its automatic checks.
 */
using ObdeNix.ALPR.Interface.AutoUpdater;
using ObdeNix.ALPR.UserControls.Base;
using ObdeNix.Common.Internationalization;
using System;
using System.Windows.Forms;

namespace ObdeNix.ALPR.Interface
{
    public class MainForm : Form
    {
        private readonly AutoUpdaterApplication _autoUpdater;

        public MainForm()
        {
            Text = Global.GetAppTitle(true);
            _autoUpdater = new AutoUpdaterApplication(this);

            var checkForUpdateButton = new Button { Text = StringResources.Find("CHECK_FOR_UPDATE"), AutoSize = true };
            checkForUpdateButton.Click += (sender, e) => _autoUpdater.CheckForUpdateProc(false);
            Controls.Add(checkForUpdateButton);

            // Shown fires only once the window exists. Starting the checks here means the form's
            // handle is already created, which BeginInvoke on this form needs.
            Shown += (sender, e) => _autoUpdater.StartAutoCheckForUpdate();
        }

        public void BeginMainFormInvoke(Action action)
        {
            // Returns at once; the action runs later on the thread that owns the form. Throws if
            // the handle is not created yet.
            BeginInvoke(action);
        }
    }
}
