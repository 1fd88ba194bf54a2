/*
 * Keeps the running application in touch with an update server and installs new versions it
 * offers. A background loop first posts a JSON description of the machine, its license and its
 * cameras. Once that post succeeds, the loop asks for updates every ten minutes, with disk, RAM,
 * remote-desktop and lost-camera details in the query string. The AutoUpdater library's static
 * events then hand the server reply to the two handlers. These apply camera view sizes, decide
 * whether to install, and download the update before exiting the app. Flags shared between the
 * loop thread and the handlers carry whether the app info was sent and whether the user started
 * the check.
 */
using AutoUpdaterDotNET;
using Newtonsoft.Json;
using ObdeNix.ALPR.UserControls.Base;
using ObdeNix.ALPR.UserControls.CustomControls.FormControls;
using ObdeNix.ALPR.UserControls.Models.Common;
using ObdeNix.ALPR.UserControls.Services;
using ObdeNix.ALPR.UserControls.ViewModels.Setting;
using ObdeNix.Common.Base;
using ObdeNix.Common.Controllers;
using ObdeNix.Common.Helpers;
using ObdeNix.Common.Internationalization;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace ObdeNix.ALPR.Interface.AutoUpdater
{
    public class AutoUpdaterApplication
    {
        // Tự kiểm tra cập nhật cách nhau X thời gian
        private const int AutoCheckUpdateTimeMs = 10 * 60 * 1000;

        private const string UpdaterUrl = "https://updates.example:19178/api/app/updater";
        private const string SetAppInfoUrl = "https://updates.example:19178/api/app/info";

        // Trạng thái đã gửi app info lên server
        private bool _isSentAppInfoToServer = false;

        // Trạng thái kiểm tra cập nhật bởi người dùng
        private bool _isCheckUpdateByUser = false;

        // Trạng thái gửi thông tin camera
        private bool _isSendCamInfo = false;

        /// <summary>
        /// Used to marshal update dialogs and message boxes onto the UI thread, because the library
        /// events can fire off it.
        /// </summary>
        private MainForm _mainForm;

        public string CurrentVersion
        {
            get
            {
                return _currentVersion;
            }
        }

        /// <summary>
        /// Placeholder only; the constructor overwrites it with the assembly version.
        /// </summary>
        private string _currentVersion = "1.0.0.0.0";
        /// <summary>
        /// Starts at 4 so that GetMemoryInfo reports disk and RAM on the third check after start-up
        /// rather than the seventh.
        /// </summary>
        private int _countSendMemory = 4;

        public AutoUpdaterApplication(MainForm mainForm)
        {
            _mainForm = mainForm;

            _currentVersion = GetCurrentVersion();

            // The handlers attach to static library events, so they apply process-wide and are
            // added again for every instance constructed.
            AutoUpdaterDotNET.AutoUpdater.CheckForUpdateEvent += AutoUpdater_CheckForUpdateEvent;
            AutoUpdaterDotNET.AutoUpdater.ParseUpdateInfoEvent += AutoUpdater_ParseUpdateInfoEvent;

            AutoUpdaterDotNET.AutoUpdater.AppTitle = Global.GetAppTitle(false).Trim();
        }

        private string GetCurrentVersion()
        {
            return Assembly.GetExecutingAssembly().FullName.Split(',')[1].Split('=')[1];
        }

        /// <summary>
        /// Returns the first IPv4 address of this host. It falls back to "Unknow Ip" when there is
        /// none or the DNS lookup throws.
        /// </summary>
        private string GetLocalIPAddress()
        {
            try
            {
                var host = Dns.GetHostEntry(Dns.GetHostName());
                foreach (var ip in host.AddressList)
                {
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        return ip.ToString();
                    }
                }
            }
            catch
            {
                // dont nothing
            }
            return "Unknow Ip";
        }

        /// <summary>
        /// Returns false only when a post was attempted and the server did not report success. It
        /// returns true when the setting says nothing needs sending, and also after an exception,
        /// so the loop goes on to the update check.
        /// </summary>
        private bool SendAppInfoToServer()
        {
            try
            {
                if (AppSettingViewModel.Instance.Setting.IsSendInfoToServer)
                {
                    var clientId = AppSettingViewModel.Instance.GetClientId();
                    var winUuid = Global.LicenseKeyInfo.WinUUID;

                    // The cameras field holds a JSON string produced by GetCameras, so it is sent
                    // as text nested inside the outer JSON object.
                    var data = new
                    {
                        app_name = Environment.MachineName,
                        app_type = 1,
                        client_id = clientId,
                        win_uuid = winUuid,
                        version = _currentVersion,
                        features_support = Global.LicenseKeyInfo.LicenseKeyInfo.FeaturesSupport,
                        country_code = (int)Global.LicenseKeyInfo.LicenseKeyInfo.ALPRCountryCode,
                        cam_support = Global.LicenseKeyInfo.LicenseKeyInfo.NumOfCameraSupport,
                        license_used_time = (int)Global.LicenseKeyInfo.LicenseKeyInfo.LicenseUsedTime,
                        license_expires = Global.LicenseKeyInfo.ExperimentDateExpiresFormat,
                        app_ip = GetLocalIPAddress(),
                        is_vms_mode = Global.IsVMS,
                        cameras = GetCameras()
                    };

                    var res = HttpController.SendPostRequest(SetAppInfoUrl, data);
                    if (res.Result == RESULT_ENUM.SUCCESS)
                    {
                        // Clearing and saving the flag means later calls skip the post until the
                        // server's 500 status or a finished update sets it again.
                        AppSettingViewModel.Instance.Setting.IsSendInfoToServer = false;
                        AppSettingViewModel.Instance.SaveSettingForce();

                        return true;
                    }
                    else
                    {
                        if (res.Data != null)
                            Global.WriteLog(res.Data.ToString());

                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Global.WriteLog(ex);
            }

            return true;
        }

        public void StartAutoCheckForUpdate()
        {
            // Runs the loop on its own thread so the blocking sleeps and network calls stay off
            // the UI.
            new BackgroundThread(AutoCheckForUpdateThreadProc).Start();
        }

        private void AutoCheckForUpdateThreadProc()
        {
            try
            {
                // Delays the first report five seconds after start-up.
                Thread.Sleep(5000);

                Global.WriteLog("Start app, version: " + CurrentVersion + ", app id: " + AppSettingViewModel.Instance.GetClientId());

                // Forces a post on the first pass even if the saved setting was cleared, so every
                // start reports the current version.
                AppSettingViewModel.Instance.Setting.IsSendInfoToServer = true;

                while (true)
                {
                    // Short-circuits: once a send has succeeded, the post is skipped until a 500
                    // reply resets _isSentAppInfoToServer. A failed send retries after 30 seconds
                    // instead of ten minutes.
                    if (_isSentAppInfoToServer || SendAppInfoToServer())
                    {
                        _isSentAppInfoToServer = true;

                        CheckForUpdateProc();

                        Thread.Sleep(AutoCheckUpdateTimeMs);
                    }
                    else
                    {
                        Thread.Sleep(30 * 1000);
                    }
                }


            }
            catch (Exception ex)
            {
                Global.WriteLog(ex);
            }
        }


        /// <summary>
        /// Kiểm tra cập nhật
        /// </summary>
        public void CheckForUpdateProc(bool isCallByAuto = true)
        {
            try
            {
                // Shared with both event handlers, which read it to decide whether a non-mandatory
                // update or an "already updated" message is shown. The loop calls with the default
                // and so marks the check as automatic.
                _isCheckUpdateByUser = !isCallByAuto;

                var clientId = AppSettingViewModel.Instance.GetClientId();
                var appType = 1;
                var memoryInfo = GetMemoryInfo();
                var lostConnectCameras = GetLostConnectCameras();
                // memoryInfo and lostConnectCameras are either empty or start with '&', so they
                // append straight onto the query. AutoUpdater.Start downloads the reply and raises
                // ParseUpdateInfoEvent, then CheckForUpdateEvent.
                AutoUpdaterDotNET.AutoUpdater.Start($"{UpdaterUrl}?id={clientId}&app_type={appType}&anydesk={GetAnydeskId()}{memoryInfo}{lostConnectCameras}");
            }
            catch (Exception ex)
            {
                Global.WriteLog(ex);
            }
        }

        private string GetLostConnectCameras()
        {
            try
            {
                // The first call only sets the flag and returns nothing, so lost cameras are
                // reported from the second check onward.
                if (!_isSendCamInfo)
                {
                    _isSendCamInfo = true;
                    return string.Empty;
                }
                else
                {
                    var cameras = CameraSettingViewModel.Instance.Cameras;
                    var lostConnId = string.Empty;

                    foreach (var cam in cameras)
                    {
                        // Only cameras that are playing but not connected count; stopped cameras
                        // are ignored.
                        if (CameraService.IsPlaying(cam.Id) && !CameraService.IsCameraConnected(cam.Id))
                        {
                            lostConnId += cam.Id.ToString() + ",";
                        }
                    }

                    if (lostConnId.Length > 0)
                    {
                        // Drops the trailing comma, e.g. "3,7," becomes "3,7" and yields
                        // "&cam=3,7". With no lost camera the result is "&cam=" with an empty
                        // value.
                        lostConnId = lostConnId.Substring(0, lostConnId.Length - 1);
                    }

                    return $"&cam={lostConnId}";
                }
            }
            catch (Exception ex)
            {
                Global.WriteLog(ex);
            }
            return string.Empty;
        }

        private string GetCameras()
        {
            try
            {
                var lstCams = new List<Object>();

                foreach (var cam in CameraSettingViewModel.Instance.Cameras)
                {
                    lstCams.Add(new
                    {
                        id = cam.Id,
                        name = cam.CameraName,
                        ip = cam.IpDomain
                    });
                }

                // An empty camera list serialises to "[]", which also matches the fallback after
                // an exception.
                return JsonConvert.SerializeObject(lstCams);
            }
            catch (Exception ex)
            {
                Global.WriteLog(ex);
            }

            return "[]";
        }

        private string GetMemoryInfo()
        {
            try
            {
                // Post-increment compares the old value. Starting from 4, the calls see 4, 5, then
                // 6, which matches, resets to 0 and returns data. After that, the sequence 0..6
                // means every seventh call reports.
                if (_countSendMemory++ == 6)
                {
                    _countSendMemory = 0;
                    return GetDiskSpaceInfo() + GetFreeRamSpace();
                }
            }
            catch (Exception ex)
            {
                Global.WriteLog(ex);
            }
            return string.Empty;
        }

        private string GetDiskSpaceInfo()
        {
            try
            {
                var partitions = StorageRecordSettingViewModel.Instance.GetPartitions();
                var disks = string.Empty;

                foreach (var partition in partitions)
                {
                    if (partition.DriveType == DriveType.Fixed)
                    {
                        // Only fixed drives are listed. Each entry strips separators and colons
                        // from the root path and joins root, free GB and total GB, truncated to
                        // integers. For example, "C:\" with 120.7 free of 237.9 gives
                        // "Cpp120pp237aa".
                        disks += partition.PartitionRootPath.Replace("/", "").Replace("\\", "").Replace(":", "").Replace(Path.DirectorySeparatorChar.ToString(), "") + "pp" + (int)partition.FreeSpaceGB + "pp" + (int)partition.TotalSpaceGB + "aa";
                    }
                }

                return $"&disk={disks}";
            }
            catch (Exception ex)
            {
                Global.WriteLog(ex);
            }
            return string.Empty;
        }

        private string GetFreeRamSpace()
        {
            try
            {
                using (var ramCounter = new PerformanceCounter("Memory", "Available Bytes"))
                {
                    // Available Bytes is a raw counter, so a single NextValue call gives a usable
                    // reading, truncated to a whole byte count.
                    var freeRam = ((long)ramCounter.NextValue()).ToString();
                    return $"&ram={freeRam}";
                }
            }
            catch (Exception ex)
            {
                Global.WriteLog(ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Looks for system.conf under an Anydesk folder in ApplicationData, then Program Files,
        /// then Program Files (x86). It stops at the first that exists.
        /// </summary>
        private string GetAnydeskId()
        {
            Boolean isConfFileFound = false;

            string currentUserPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string confFile = Path.Combine(currentUserPath, "Anydesk", "system.conf");
            if (!File.Exists(confFile))
            {
                confFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Anydesk", "system.conf");
            }
            else
            {
                isConfFileFound = true;
            }

            // Reached with isConfFileFound false only when the ApplicationData file was missing.
            // If the Program Files path exists, the else branch marks it found; otherwise the x86
            // path is tried.
            if (!isConfFileFound && !File.Exists(confFile))
            {
                confFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Anydesk", "system.conf");
                isConfFileFound = File.Exists(confFile);
            }
            else
            {
                isConfFileFound = true;
            }

            if (isConfFileFound)
            {
                try
                {
                    var id = "";
                    // FileShare.ReadWrite lets the file be read while another process holds it
                    // open for writing.
                    using (FileStream fs = new System.IO.FileStream(confFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                    {
                        using (StreamReader sr = new System.IO.StreamReader(fs))
                        {
                            String line;
                            while ((line = sr.ReadLine()) != null)
                            {
                                if (line != null)
                                {
                                    if (line.StartsWith("ad.anynet.id="))
                                    {
                                        // If several lines match, the last one wins; dashes are
                                        // removed, so "ad.anynet.id=123-456" gives "123456".
                                        id = line.Replace("ad.anynet.id=", "").Replace("-", "");
                                    }
                                }
                            }
                            sr.Close();
                        }

                        fs.Close();
                    }

                    // Appends "-1" or "-0" for whether the Anydesk process is running, e.g.
                    // "123456-1". If no id line exists, the result is just "-1" or "-0".
                    return id + "-" + (ProcessHelper.IsProcessRunning("Anydesk") ? "1" : "0");
                }
                catch (Exception ex)
                {
                    Global.WriteLog(ex);
                    return "unknow";
                }
            }
            else
            {
                return GetAnydeskIdCmd();
            }
        }

        private string GetAnydeskIdCmd()
        {
            return "unknow";
        }

        private void AutoUpdater_ParseUpdateInfoEvent(ParseUpdateInfoEventArgs args)
        {
            //Khi khong truong co bat checup tu dong, chi nguoi dung bat
            if (Global.PreventAutoUpdate && !_isCheckUpdateByUser)
                return;

            // Returning without setting args.UpdateInfo leaves the library with no update data for
            // this check.
            dynamic json = JsonConvert.DeserializeObject(args.RemoteData);

            // Kiểm tra kết quả Api
            if (json == null)
                return;

            // Kiểm tra trạng thái trả về
            string status = json.status.ToString();
            if (status == "404")
                return;

            // A 500 status makes the loop resend app info on its next pass. Both the in-memory
            // flag and the saved setting are reset, because SendAppInfoToServer checks the
            // setting. Processing then continues.
            if (status == "500")
            {
                _isSentAppInfoToServer = false;
                AppSettingViewModel.Instance.Setting.IsSendInfoToServer = true;
                AppSettingViewModel.Instance.SaveSettingForce();
            }

            // Cập nhật kích thước hiển thị camera
            int width = 0;
            object parseWidth = json.width;

            // The view size is applied only when both width and height parse as integers.
            if (parseWidth != null && int.TryParse(parseWidth.ToString(), out width))
            {
                int height = 0;
                object parseHeight = json.height;

                if (parseHeight != null && int.TryParse(parseHeight.ToString(), out height))
                {
                    CameraSettingViewModel.Instance.UpdateCameraViewSize(width, height);
                }
            }

            // Maps the server's version, changelog, url and mandatory fields into the library's
            // update info. A reply missing the mandatory object throws here.
            args.UpdateInfo = new UpdateInfoEventArgs
            {
                CurrentVersion = json.version,
                ChangelogURL = json.changelog,
                DownloadURL = json.url,
                Mandatory = new Mandatory
                {
                    Value = json.mandatory.value,
                    UpdateMode = json.mandatory.mode
                }
            };
        }

        private void AutoUpdater_CheckForUpdateEvent(UpdateInfoEventArgs args)
        {
            if (args.Error == null)
            {
                // Plain string inequality: any version text that differs from the running one,
                // older or newer, counts as an update.
                if (args.CurrentVersion != _currentVersion)
                {
                    // Automatic checks act only on mandatory updates; non-mandatory ones are
                    // ignored silently unless the user asked.
                    if (!args.Mandatory.Value && !_isCheckUpdateByUser)
                        return;

                    _isCheckUpdateByUser = false;

                    // Stops the supervisor before installing, with a one-second pause, so it does
                    // not interfere. UpdateAvailableProc starts it again if the download does not
                    // go ahead.
                    Global.StopSupervisorApp();
                    Thread.Sleep(1000);

                    _mainForm.BeginMainFormInvoke(() =>
                    {
                        UpdateAvailableProc(args);
                    });

                }
                else if (_isCheckUpdateByUser)
                {
                    // Shown only for a user-started check that found the same version; automatic
                    // checks stay silent.
                    _mainForm.BeginMainFormInvoke(() =>
                    {
                        CustomMessageBox.Info(StringResources.Find("APP_UPDATED"));
                    });

                    _isCheckUpdateByUser = false;
                }
            }
            else
            {
                // Library errors are only logged, so the user flag stays set until a later
                // successful check clears it.
                Global.WriteLog(args.Error);
            }
        }

        private void UpdateAvailableProc(UpdateInfoEventArgs args)
        {
            try
            {
                // Both settings are static on the library and stay in effect for later update
                // runs.
                AutoUpdaterDotNET.AutoUpdater.RunUpdateAsAdmin = false;
                AutoUpdaterDotNET.AutoUpdater.ReportErrors = false;

                if (AutoUpdaterDotNET.AutoUpdater.DownloadUpdate(args))
                {
                    Global.WriteLog("Update new version: " + args.InstalledVersion.ToString());

                    // Saved before exiting so the flag persists across the restart into the new
                    // version.
                    AppSettingViewModel.Instance.Setting.IsSendInfoToServer = true;
                    AppSettingViewModel.Instance.SaveSettingForce();

                    Application.Exit();
                }
                else
                {
                    // DownloadUpdate returned false, so the app keeps running and the supervisor
                    // stopped earlier is restarted.
                    Global.StartSupervisorApp(Global.GetAppTitle(false));
                }
            }
            catch (Exception ex)
            {
                Global.WriteLog(ex);
                Global.StartSupervisorApp(Global.GetAppTitle(false));

            }
        }
    }
}
