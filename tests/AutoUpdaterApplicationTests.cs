/*
 * Tests the updater against one running app shared through AppFixture, run in declaration order so
 * each test starts from the state the last one left. In turn they check the startup log line and
 * the posted app info. Then the query fields over successive checks, and the message a user check
 * shows when up to date. Then the app's reaction to a missing release, to a release carrying a
 * view size, and to a changed client id. Last come skipped, failed and mandatory installs, ending
 * with the app exiting.
 */
using ObdeNix.ALPR.UserControls.Base;
using ObdeNix.ALPR.UserControls.ViewModels.Setting;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ObdeNix.ALPR.Interface.Tests
{
    // Một app cho cả tiến trình, như khi chạy thật: các test chạy theo thứ tự khai báo, bản cài (app thoát) sau cùng
    [TestCaseOrderer("ObdeNix.ALPR.Interface.Tests.DeclarationOrderer", "ObdeNix.ALPR.Interface.Tests")]
    public class AutoUpdaterApplicationTests : IClassFixture<AppFixture>
    {
        private readonly AppFixture _app;

        public AutoUpdaterApplicationTests(AppFixture app)
        {
            _app = app;
        }

        [Fact]
        public void Start_ShowsMainWindowAndLogsVersionAndClientId()
        {
            Assert.True(_app.Form.Visible);
            Assert.Contains("Start app, version: 1.0.0.0, app id: " + AppSettingViewModel.Instance.GetClientId(), File.ReadAllText("Log.txt"));
        }

        [Fact]
        public void AppInfo_PostedThenFlagClearedAndSaved()
        {
            // Single fails unless the server received exactly one info post.
            var info = _app.Lines("info").Single();
            Assert.Equal(AppSettingViewModel.Instance.GetClientId(), (string)info["client_id"]);
            Assert.Equal("1.0.0.0", (string)info["version"]);
            // The cameras field is a JSON string holding the list, checked here through the second
            // camera's name.
            Assert.Contains("\"name\":\"Lane\"", (string)info["cameras"]);
            // Read from the file, so the cleared flag must also have been saved.
            Assert.False((bool)_app.Saved("AppSetting.json")["IsSendInfoToServer"]);
        }

        [Fact]
        public void Query_Anydesk_CamerasFromSecondCheck_DiskAndRamOnThird()
        {
            _app.NoRelease();
            // Checks until three queries exist, counting the startup one, so the loop runs at most
            // twice.
            while (_app.Lines("query").Count < 3)
            {
                _app.AutoCheck();
            }
            var queries = _app.Lines("query");
            // The id 123-456-789 from system.conf must arrive without dashes and with -0 appended.
            Assert.Equal("123456789-0", (string)queries[0]["anydesk"]);
            Assert.Null(queries[0]["cam"]);
            Assert.Equal("2", (string)queries[1]["cam"]);
            Assert.Null(queries[1]["disk"]);
            Assert.Contains("pp", (string)queries[2]["disk"]);
            Assert.NotNull(queries[2]["ram"]);
        }

        [Fact]
        public void CheckByUser_UpToDate_ShowsAppUpdatedMessage()
        {
            _app.Release("1.0.0.0", false);
            // Single requires exactly one button. The click is queued on the UI thread, and
            // BeginInvoke returns before the box opens.
            _app.Form.BeginInvoke(new Action(_app.Form.Controls.OfType<Button>().Single().PerformClick));
            Form box = null;
            // The message box is taken to be the first open form other than the main window.
            AppFixture.WaitFor(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form != _app.Form)) != null);
            // Hộp thoại của Mono giữ nội dung ở UIAMessage
            Assert.Equal("You are using the latest version.", box.GetType().GetProperty("UIAMessage", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
            // Closes the box on its own thread so the click handler can return and later tests
            // find no extra form.
            box.Invoke(new Action(box.Close));
        }

        [Fact]
        public void ServerAnswer_404ChangesNothing_SizeSaved_500SetsInfoFlagAgain()
        {
            _app.NoRelease();
            var log = File.ReadAllText("Log.txt");
            _app.AutoCheck();
            // With the release file gone, the check must leave the log exactly as it was.
            Assert.Equal(log, File.ReadAllText("Log.txt"));

            // A release at the installed version carries width 800 and height 600, which must end
            // up in CameraSetting.json.
            _app.Release("1.0.0.0", true, 800, 600);
            _app.AutoCheck();
            Assert.Equal(800, (int)_app.Saved("CameraSetting.json")["CameraViewWidth"]);
            Assert.Equal(600, (int)_app.Saved("CameraSetting.json")["CameraViewHeight"]);

            // Một bản cài mà server chưa nhận thông tin từ khi khởi động
            var setting = AppSettingViewModel.Instance.Setting;
            var clientId = setting.ClientId;
            // Uses a fresh id for one check, then restores the old one before asserting so later
            // tests see the original id.
            setting.ClientId = Guid.NewGuid().ToString();
            _app.AutoCheck();
            setting.ClientId = clientId;
            // Read from the file, so the app must have saved the raised flag during the check.
            Assert.True((bool)_app.Saved("AppSetting.json")["IsSendInfoToServer"]);
        }

        [Fact]
        public void AutoCheck_SkipsOptionalAndPrevented_RestartsSupervisorIfDownloadFails_InstallsMandatoryAndExits()
        {
            // An optional newer release must not be installed by the automatic check.
            _app.Release("1.0.0.1", false);
            _app.AutoCheck();
            _app.Release("1.0.0.1", true);
            // Blocks the mandatory release for one check, then clears the flag before the checks
            // that should install.
            Global.PreventAutoUpdate = true;
            _app.AutoCheck();
            Global.PreventAutoUpdate = false;
            Thread.Sleep(2000);
            // Two seconds later the app must still be running, so neither check installed.
            Assert.True(_app.UiThread.IsAlive);

            // Download fails: the supervisor (here the installer) starts again
            var setup = Path.Combine(_app.Folder, "setup.exe");
            // Moving setup.exe makes the download fail and puts it where StartSupervisorApp looks,
            // so its marker file shows that the supervisor was started again.
            File.Move(setup, "ObdeNix.ALPR.Supervisor.exe");
            _app.AutoCheck();
            AppFixture.WaitFor(() => File.Exists(Path.Combine(_app.Folder, "installed")));
            // Restores the installer and removes the marker before the final check.
            File.Move("ObdeNix.ALPR.Supervisor.exe", setup);
            File.Delete(Path.Combine(_app.Folder, "installed"));

            _app.AutoCheck();
            // Join returns true only if Main returned within 30 seconds, meaning the app exited
            // for the install.
            Assert.True(_app.UiThread.Join(30000));
            // The marker proves the mandatory installer itself ran.
            AppFixture.WaitFor(() => File.Exists(Path.Combine(_app.Folder, "installed")));
        }
    }
}
