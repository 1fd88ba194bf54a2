/*
 * Looks up localized strings from the resources named after this class; a key with no entry comes
 * back as the key itself.
 */
using System.Resources;

namespace ObdeNix.Common.Internationalization
{
    public static class StringResources
    {
        private static readonly ResourceManager _resources = new ResourceManager(typeof(StringResources));

        public static string Find(string key)
        {
            return _resources.GetString(key) ?? key;
        }
    }
}
