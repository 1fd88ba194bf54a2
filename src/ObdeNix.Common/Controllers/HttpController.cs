/*
 * Posts an object as UTF-8 JSON and wraps the outcome: the response body on success, or the
 * exception message on any failure. This includes HTTP error statuses, which WebClient raises as
 * exceptions.
 */
using Newtonsoft.Json;
using ObdeNix.Common.Base;
using System;
using System.Net;
using System.Text;

namespace ObdeNix.Common.Controllers
{
    public static class HttpController
    {
        public static RequestResult SendPostRequest(string url, object data)
        {
            try
            {
                using (var client = new WebClient { Encoding = Encoding.UTF8 })
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    return new RequestResult { Result = RESULT_ENUM.SUCCESS, Data = client.UploadString(url, JsonConvert.SerializeObject(data)) };
                }
            }
            catch (Exception ex)
            {
                return new RequestResult { Result = RESULT_ENUM.FAILED, Data = ex.Message };
            }
        }
    }
}
