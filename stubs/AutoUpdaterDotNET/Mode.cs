// Autoupdater.NET stand-in (see AutoUpdater.cs): the server's number for the update mode.
namespace AutoUpdaterDotNET
{
    public enum Mode
    {
        /// <summary>
        /// Autoupdater.NET also defines Forced and ForcedDownload; this stub has only Normal.
        /// </summary>
        Normal
    }
}
