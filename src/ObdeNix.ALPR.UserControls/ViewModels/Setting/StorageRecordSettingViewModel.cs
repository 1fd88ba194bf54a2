/*
 * Lists the machine's ready drives as PartitionModel records, converting free and total size from
 * bytes to gibibytes.
 */
using ObdeNix.ALPR.UserControls.Models.Common;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ObdeNix.ALPR.UserControls.ViewModels.Setting
{
    public class StorageRecordSettingViewModel
    {
        public static StorageRecordSettingViewModel Instance { get; } = new StorageRecordSettingViewModel();

        public List<PartitionModel> GetPartitions()
        {
            // Drives that are not ready are left out. 1073741824 is 1024³, so 536870912 bytes of
            // space available to the user gives 0.5.
            return DriveInfo.GetDrives().Where(drive => drive.IsReady).Select(drive => new PartitionModel
            {
                PartitionRootPath = drive.RootDirectory.FullName,
                DriveType = drive.DriveType,
                FreeSpaceGB = drive.AvailableFreeSpace / 1073741824.0,
                TotalSpaceGB = drive.TotalSize / 1073741824.0
            }).ToList();
        }
    }
}
