// Stand-in for DotNetNuke (DNN host): HostController over the HostSettings table, written from the module's calls.
using System;
using System.Collections.Generic;
using System.Data;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Data;
using DotNetNuke.Framework;

namespace DotNetNuke.Entities.Controllers
{
    public interface IHostController
    {
        string GetString(string key, string defaultValue);
        bool GetBoolean(string key, bool defaultValue);
    }

    public class HostController : ServiceLocator<IHostController, HostController>, IHostController
    {
        private const string CacheKey = "DNN_HostSettings";

        /// <summary>SettingName to SettingValue of the HostSettings table, cached.</summary>
        public Dictionary<string, string> GetSettingsDictionary()
        {
            var settings = DataCache.GetCache(CacheKey) as Dictionary<string, string>;
            if (settings == null)
            {
                settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                try
                {
                    foreach (DataRow row in HostData.Table("SELECT SettingName, SettingValue FROM {HostSettings}").Rows)
                    {
                        settings[HostData.Str(row, "SettingName")] = HostData.Str(row, "SettingValue");
                    }
                    DataCache.SetCache(CacheKey, settings, TimeSpan.FromMinutes(20));
                }
                catch (Exception)
                {
                    // No database reachable: defaults apply, and the next call tries again.
                }
            }
            return settings;
        }

        public string GetString(string key, string defaultValue)
        {
            string value;
            return GetSettingsDictionary().TryGetValue(key, out value) && value != null ? value : defaultValue;
        }

        public bool GetBoolean(string key, bool defaultValue)
        {
            string value = GetString(key, null);
            if (string.IsNullOrEmpty(value)) return defaultValue;
            value = value.Trim().ToUpperInvariant();
            // Only Y, TRUE, 1 or YES (trimmed, any case) give true here, whereas DNN's
            // HostController takes any value that starts with Y or equals TRUE, so 1 gives false
            // there.
            return value == "Y" || value == "TRUE" || value == "1" || value == "YES";
        }
    }
}
