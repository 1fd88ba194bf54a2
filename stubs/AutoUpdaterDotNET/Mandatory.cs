// Autoupdater.NET stand-in (see AutoUpdater.cs).
namespace AutoUpdaterDotNET
{
    public class Mandatory
    {
        public bool Value { get; set; }

        public Mode UpdateMode { get; set; }
    }
}
