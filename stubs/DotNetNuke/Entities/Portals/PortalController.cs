// Stand-in for DotNetNuke (DNN host): PortalController and PortalAliasController, written from the module's calls.
// Portals, PortalLocalization, PortalSettings and PortalAlias are read from DNN's core tables.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Data;

namespace DotNetNuke.Entities.Portals
{
    public class PortalController
    {
        private const string PortalCacheKey = "DNN_Portal_{0}";
        private const string SettingsCacheKey = "DNN_PortalSettings_{0}";

        /// <summary>The current request's portal: HttpContext.Items["PortalSettings"].</summary>
        public static PortalSettings GetCurrentPortalSettings()
        {
            return PortalSettings.Current;
        }

        public PortalInfo GetPortal(int portalId)
        {
            return GetPortalInfo(portalId);
        }

        public ArrayList GetPortals()
        {
            var portals = new ArrayList();
            foreach (DataRow row in HostData.Table("SELECT PortalID FROM {Portals} ORDER BY PortalID").Rows)
            {
                PortalInfo portal = GetPortalInfo(HostData.Int(row, "PortalID"));
                if (portal != null) portals.Add(portal);
            }
            return portals;
        }

        public static string GetPortalSetting(string settingName, int portalId, string defaultValue)
        {
            string value;
            return GetPortalSettingsDictionary(portalId).TryGetValue(settingName, out value) && !string.IsNullOrEmpty(value) ? value : defaultValue;
        }

        /// <summary>SettingName to SettingValue of the PortalSettings table for a portal, cached.</summary>
        private static Dictionary<string, string> GetPortalSettingsDictionary(int portalId)
        {
            string key = string.Format(SettingsCacheKey, portalId);
            var settings = DataCache.GetCache(key) as Dictionary<string, string>;
            if (settings == null)
            {
                settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                try
                {
                    foreach (DataRow row in HostData.Table("SELECT SettingName, SettingValue FROM {PortalSettings} WHERE PortalID = @PortalID", "@PortalID", portalId).Rows)
                    {
                        settings[HostData.Str(row, "SettingName")] = HostData.Str(row, "SettingValue");
                    }
                    DataCache.SetCache(key, settings, TimeSpan.FromMinutes(20));
                }
                catch (Exception)
                {
                    // No settings table reachable: defaults apply, and the next call tries again.
                }
            }
            return settings;
        }

        /// <summary>A portal from Portals (with its PortalLocalization row and role names), cached; null when unknown.</summary>
        internal static PortalInfo GetPortalInfo(int portalId)
        {
            if (portalId < 0) return null;
            string key = string.Format(PortalCacheKey, portalId);
            var portal = DataCache.GetCache(key) as PortalInfo;
            if (portal != null) return portal;

            DataRow row = HostData.Row("SELECT * FROM {Portals} WHERE PortalID = @PortalID", "@PortalID", portalId);
            if (row == null) return null;
            portal = PortalInfo.FromRow(row);
            try
            {
                DataRow localized = HostData.Row("SELECT * FROM {PortalLocalization} WHERE PortalID = @PortalID AND CultureCode = @CultureCode",
                    "@PortalID", portalId, "@CultureCode", portal.DefaultLanguage);
                if (localized != null)
                {
                    if (string.IsNullOrEmpty(portal.PortalName)) portal.PortalName = HostData.Str(localized, "PortalName");
                    if (portal.UserTabId < 0) portal.UserTabId = HostData.Int(localized, "UserTabId");
                }
            }
            catch (Exception)
            {
                // PortalLocalization is optional.
            }
            portal.AdministratorRoleName = RoleName(portal.AdministratorRoleId) ?? "Administrators";
            DataCache.SetCache(key, portal, TimeSpan.FromMinutes(20));
            return portal;
        }

        private static string RoleName(int roleId)
        {
            if (roleId < 0) return null;
            return HostData.Scalar("SELECT RoleName FROM {Roles} WHERE RoleID = @RoleID", "@RoleID", roleId) as string;
        }
    }

    public class PortalAliasController
    {
        /// <summary>
        /// The alias that best matches a request URL's host and path: the longest HTTPAlias that equals
        /// "host/path..." up to a segment boundary.
        /// </summary>
        public static PortalAliasInfo GetPortalAliasByRequest(string host, string path)
        {
            string candidate = (host + (path ?? string.Empty)).ToLowerInvariant().TrimEnd('/');
            List<PortalAliasInfo> aliases = HostData.List(PortalAliasInfo.FromRow, "SELECT * FROM {PortalAlias}");
            return aliases
                .Where(a => !string.IsNullOrEmpty(a.HTTPAlias))
                .Where(a =>
                {
                    string alias = a.HTTPAlias.ToLowerInvariant().TrimEnd('/');
                    return candidate == alias || candidate.StartsWith(alias + "/");
                })
                .OrderByDescending(a => a.HTTPAlias.Length)
                .FirstOrDefault();
        }
    }
}
