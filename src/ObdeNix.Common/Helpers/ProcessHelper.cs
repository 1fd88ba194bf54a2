/*
 * True when at least one process has this name, given without the .exe extension.
 */
using System.Diagnostics;

namespace ObdeNix.Common.Helpers
{
    public static class ProcessHelper
    {
        public static bool IsProcessRunning(string name)
        {
            return Process.GetProcessesByName(name).Length > 0;
        }
    }
}
