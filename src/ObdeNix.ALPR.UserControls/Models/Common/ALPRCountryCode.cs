/*
 * Country codes for plate recognition; only None is defined.
 */
namespace ObdeNix.ALPR.UserControls.Models.Common
{
    public enum ALPRCountryCode
    {
        None
    }
}
