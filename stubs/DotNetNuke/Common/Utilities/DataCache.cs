// Stand-in for DotNetNuke (DNN host): DataCache over HttpRuntime.Cache, written from the module's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Caching;

namespace DotNetNuke.Common.Utilities
{
    /// <summary>
    /// Keys go to HttpRuntime.Cache exactly as given, whereas DNN's DataCache works through its
    /// configured caching provider.
    /// </summary>
    public class DataCache
    {
        public static object GetCache(string cacheKey)
        {
            return string.IsNullOrEmpty(cacheKey) ? null : HttpRuntime.Cache.Get(cacheKey);
        }

        public static void SetCache(string cacheKey, object objObject, TimeSpan slidingExpiration)
        {
            if (objObject == null) { RemoveCache(cacheKey); return; }
            HttpRuntime.Cache.Insert(cacheKey, objObject, null, Cache.NoAbsoluteExpiration, slidingExpiration);
        }

        public static void RemoveCache(string cacheKey)
        {
            if (!string.IsNullOrEmpty(cacheKey)) HttpRuntime.Cache.Remove(cacheKey);
        }

        /// <summary>Removes every entry whose key starts with cachePrefix.</summary>
        public static void ClearCache(string cachePrefix)
        {
            var keys = new List<string>();
            IDictionaryEnumerator entries = HttpRuntime.Cache.GetEnumerator();
            while (entries.MoveNext())
            {
                string key = entries.Key as string;
                if (key != null && key.StartsWith(cachePrefix ?? string.Empty, StringComparison.Ordinal)) keys.Add(key);
            }
            foreach (string key in keys) HttpRuntime.Cache.Remove(key);
        }
    }
}
