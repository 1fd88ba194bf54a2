// Stand-in for the Autoupdater.NET.Official package, not served here: the members that the app calls.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;

namespace AutoUpdaterDotNET
{
    public static class AutoUpdater
    {
        public static string AppTitle;

        public static bool RunUpdateAsAdmin = true;

        public static bool ReportErrors;

        public static event Action<UpdateInfoEventArgs> CheckForUpdateEvent;

        public static event Action<ParseUpdateInfoEventArgs> ParseUpdateInfoEvent;

        public static void Start(string url)
        {
            // Bản đang cài: assembly chính (khi không có, assembly đã gọi Start)
            var installedVersion = (Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly()).GetName().Version;
            new Thread(() =>
            {
                var updateInfo = new UpdateInfoEventArgs();
                try
                {
                    using (var client = new WebClient())
                    {
                        var parseArgs = new ParseUpdateInfoEventArgs { RemoteData = client.DownloadString(url) };
                        ParseUpdateInfoEvent?.Invoke(parseArgs);
                        // With no ParseUpdateInfoEvent handler, this stub raises nothing, unlike
                        // Autoupdater.NET, which parses its own XML format.
                        if (parseArgs.UpdateInfo == null)
                        {
                            return;
                        }
                        updateInfo = parseArgs.UpdateInfo;
                        updateInfo.InstalledVersion = installedVersion;
                    }
                }
                catch (Exception ex)
                {
                    updateInfo.Error = ex;
                }
                CheckForUpdateEvent?.Invoke(updateInfo);
            }) { IsBackground = true }.Start();
        }

        public static bool DownloadUpdate(UpdateInfoEventArgs args)
        {
            try
            {
                var installerPath = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(args.DownloadURL).LocalPath));
                using (var client = new WebClient())
                {
                    client.DownloadFile(args.DownloadURL, installerPath);
                }

                // This stub runs the downloaded file at once with no download dialog, unlike
                // Autoupdater.NET.
                Process.Start(new ProcessStartInfo(installerPath) { UseShellExecute = true, Verb = RunUpdateAsAdmin ? "runas" : "" });
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
