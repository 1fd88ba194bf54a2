/*
 * License data; Global fills only WinUUID and an empty key record.
 */
namespace ObdeNix.ALPR.UserControls.Models.Common
{
    public class LicenseInfo
    {
        public string WinUUID { get; set; }

        public string ExperimentDateExpiresFormat { get; set; }

        public LicenseKeyInfo LicenseKeyInfo { get; set; }
    }
}
