/*
 * Settings kept in AppSetting.json: the client id and a send-info flag.
 */
namespace ObdeNix.ALPR.UserControls.Models.Common
{
    public class AppSettingModel
    {
        public string ClientId { get; set; }

        public bool IsSendInfoToServer { get; set; }
    }
}
