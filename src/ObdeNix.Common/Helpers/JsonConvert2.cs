using Newtonsoft.Json;

namespace ObdeNix.Common.Helpers
{
    public static class JsonConvert2
    {
        public static string SerializeObject(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static dynamic DeserializeObject3(string value)
        {
            return JsonConvert.DeserializeObject(value);
        }
    }
}
