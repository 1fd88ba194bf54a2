// Autoupdater.NET stand-in (see AutoUpdater.cs).
namespace AutoUpdaterDotNET
{
    public class ParseUpdateInfoEventArgs
    {
        public string RemoteData { get; set; }

        public UpdateInfoEventArgs UpdateInfo { get; set; }
    }
}
