/*
 * Singleton holding the app settings read from Settings/AppSetting.json beside the executable, or
 * defaults when that file is missing. The client id is created on first request and saved at once,
 * so later runs read the same id back.
 */
using Newtonsoft.Json;
using ObdeNix.ALPR.UserControls.Models.Common;
using System;
using System.IO;

namespace ObdeNix.ALPR.UserControls.ViewModels.Setting
{
    public class AppSettingViewModel
    {
        private static readonly string SettingPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings", "AppSetting.json");

        public static AppSettingViewModel Instance { get; } = new AppSettingViewModel();

        public AppSettingModel Setting { get; }

        private AppSettingViewModel()
        {
            Setting = File.Exists(SettingPath) ? JsonConvert.DeserializeObject<AppSettingModel>(File.ReadAllText(SettingPath)) : new AppSettingModel();
        }

        public string GetClientId()
        {
            if (string.IsNullOrEmpty(Setting.ClientId))
            {
                Setting.ClientId = Guid.NewGuid().ToString();
                SaveSettingForce();
            }
            return Setting.ClientId;
        }

        public void SaveSettingForce()
        {
            // Creates the Settings folder first, because WriteAllText fails when the folder is
            // missing. The whole model is rewritten on each save.
            Directory.CreateDirectory(Path.GetDirectoryName(SettingPath));
            File.WriteAllText(SettingPath, JsonConvert.SerializeObject(Setting));
        }
    }
}
