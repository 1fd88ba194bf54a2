/*
 * One ready drive: root path, drive type, and free and total space in gibibytes.
 */
using System.IO;

namespace ObdeNix.ALPR.UserControls.Models.Common
{
    public class PartitionModel
    {
        public string PartitionRootPath { get; set; }

        public DriveType DriveType { get; set; }

        public double FreeSpaceGB { get; set; }

        public double TotalSpaceGB { get; set; }
    }
}
