/*
 * One configured camera as stored in CameraSetting.json.
 */
namespace ObdeNix.ALPR.UserControls.Models.Common
{
    public class CameraModel
    {
        public int Id { get; set; }

        public string CameraName { get; set; }

        public string IpDomain { get; set; }
    }
}
