/*
 * Outcome codes for RequestResult; SUCCESS is the default value 0.
 */
namespace ObdeNix.Common.Base
{
    public enum RESULT_ENUM
    {
        SUCCESS,
        FAILED
    }
}
