/*
 * Singleton for camera settings. The constructor copies the public properties found in
 * Settings/CameraSetting.json onto this instance. UpdateCameraViewSize stores the new view size
 * and writes the whole instance, including the camera list, back to that file.
 */
using Newtonsoft.Json;
using ObdeNix.ALPR.UserControls.Models.Common;
using System;
using System.Collections.Generic;
using System.IO;

namespace ObdeNix.ALPR.UserControls.ViewModels.Setting
{
    public class CameraSettingViewModel
    {
        private static readonly string SettingPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings", "CameraSetting.json");

        public static CameraSettingViewModel Instance { get; } = new CameraSettingViewModel();

        public List<CameraModel> Cameras { get; set; } = new List<CameraModel>();

        public int CameraViewWidth { get; set; }

        public int CameraViewHeight { get; set; }

        private CameraSettingViewModel()
        {
            if (File.Exists(SettingPath))
            {
                // Json.NET adds the file's cameras to the empty list already there. Properties the
                // file lacks keep their defaults, so width and height stay 0.
                JsonConvert.PopulateObject(File.ReadAllText(SettingPath), this);
            }
        }

        public void UpdateCameraViewSize(int width, int height)
        {
            CameraViewWidth = width;
            CameraViewHeight = height;

            Directory.CreateDirectory(Path.GetDirectoryName(SettingPath));
            File.WriteAllText(SettingPath, JsonConvert.SerializeObject(this));
        }
    }
}
