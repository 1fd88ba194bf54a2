/*
 * Process-wide helpers. They build the window title, append timestamped lines under a lock to
 * Log.txt beside the executable, and kill or start the supervisor process by name. Two flags are
 * read from appSettings once, on first use of the class. A license record is exposed whose only
 * filled field is the machine UUID read through WMI.
 */
using ObdeNix.ALPR.UserControls.Models.Common;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Management;

namespace ObdeNix.ALPR.UserControls.Base
{
    public static class Global
    {
        private const string AppName = "ObdeNix ALPR Interface";

        // Chương trình giám sát (watchdog)
        private const string SupervisorName = "ObdeNix.ALPR.Supervisor";

        /// <summary>
        /// Keeps WriteLog calls from several threads of this process from writing to the file at
        /// the same time; it does nothing across processes.
        /// </summary>
        private static readonly object _logLock = new object();

        /// <summary>
        /// A missing or unparsable setting gives false. The setter changes the value in memory
        /// only.
        /// </summary>
        public static bool IsVMS { get; set; } = ReadFlag("IsVMS");

        public static bool PreventAutoUpdate { get; set; } = ReadFlag("PreventAutoUpdate");

        // Dự án không có khóa bản quyền: các trường giữ giá trị rỗng
        public static LicenseInfo LicenseKeyInfo { get; } = new LicenseInfo { WinUUID = GetWinUuid(), LicenseKeyInfo = new LicenseKeyInfo() };

        public static string GetAppTitle(bool withVersion)
        {
            // With withVersion false the result still ends in a space ("ObdeNix ALPR Interface "),
            // so callers that need a clean title trim it.
            return AppName + " " + (withVersion ? typeof(Global).Assembly.GetName().Version.ToString() : string.Empty);
        }

        public static void WriteLog(string message)
        {
            lock (_logLock)
            {
                // Each line is local time as year-month-day hour:minute:second, a space, then the
                // message.
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log.txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + message + Environment.NewLine);
            }
        }

        public static void WriteLog(Exception ex)
        {
            WriteLog(ex.ToString());
        }

        public static void StopSupervisorApp()
        {
            // Kills every process with this name, not only ones this app started; Kill does not
            // wait for the process to exit.
            foreach (var process in Process.GetProcessesByName(SupervisorName))
            {
                process.Kill();
            }
        }

        public static void StartSupervisorApp(string title)
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SupervisorName + ".exe");
            if (File.Exists(path))
            {
                // The title is wrapped in quotes so a title with spaces reaches the supervisor as
                // one argument.
                Process.Start(path, "\"" + title + "\"");
            }
        }

        private static bool ReadFlag(string key)
        {
            bool value;
            // TryParse ignores case, so "True" and "true" both give true; a missing key (null)
            // fails the parse and gives false.
            return bool.TryParse(ConfigurationManager.AppSettings[key], out value) && value;
        }

        private static string GetWinUuid()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT UUID FROM Win32_ComputerSystemProduct"))
                {
                    foreach (var product in searcher.Get())
                    {
                        // Only the first row is used. No rows, or any exception, falls through to
                        // the empty string.
                        return product["UUID"].ToString();
                    }
                }
            }
            catch
            {
                // WMI không trả lời (vd. trên Mono)
            }
            return string.Empty;
        }
    }
}
