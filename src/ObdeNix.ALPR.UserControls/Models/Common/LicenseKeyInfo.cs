/*
 * License key details; when created empty as Global does, the numbers are 0, the code None and the
 * string null.
 */
namespace ObdeNix.ALPR.UserControls.Models.Common
{
    public class LicenseKeyInfo
    {
        public string FeaturesSupport { get; set; }

        public ALPRCountryCode ALPRCountryCode { get; set; }

        public int NumOfCameraSupport { get; set; }

        public double LicenseUsedTime { get; set; }
    }
}
