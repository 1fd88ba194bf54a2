namespace ObdeNix.Common.Base
{
    /// <summary>
    /// With HttpController, Data holds the response text on SUCCESS and the exception message on
    /// FAILED.
    /// </summary>
    public class RequestResult
    {
        public RESULT_ENUM Result { get; set; }

        // Nội dung trả về, hoặc thông báo lỗi
        public object Data { get; set; }
    }
}
