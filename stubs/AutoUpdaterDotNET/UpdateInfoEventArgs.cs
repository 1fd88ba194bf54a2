// Autoupdater.NET stand-in (see AutoUpdater.cs).
using System;

namespace AutoUpdaterDotNET
{
    public class UpdateInfoEventArgs : EventArgs
    {
        public string CurrentVersion { get; set; }

        public string ChangelogURL { get; set; }

        public string DownloadURL { get; set; }

        public Mandatory Mandatory { get; set; }

        public Version InstalledVersion { get; set; }

        public Exception Error { get; set; }
    }
}
