// Stand-in for DotNetNuke (DNN host): PortalSettings, written from the module's calls.
using System;
using System.Web;
using DotNetNuke.Common;
using DotNetNuke.Entities.Tabs;

namespace DotNetNuke.Entities.Portals
{
    /// <summary>The portal of the current request, its settings and its active tab.</summary>
    public class PortalSettings
    {
        public PortalSettings()
        {
            PortalId = -1;
            UserTabId = -1;
            DefaultLanguage = "en-US";
            CultureCode = "en-US";
            HomeDirectory = Globals.ApplicationPath + "/Portals/0/";
            HomeDirectoryMapPath = new PortalInfo().HomeDirectoryMapPath;
            AdministratorRoleName = "Administrators";
            ActiveTab = new TabInfo();
            TimeZone = TimeZoneInfo.Local;
        }

        /// <summary>Settings of portal portalId with tab tabId active; unknown ids keep the defaults.</summary>
        public PortalSettings(int tabId, int portalId) : this()
        {
            PortalInfo portal = PortalController.GetPortalInfo(portalId);
            if (portal == null)
            {
                PortalId = portalId;
            }
            else
            {
                Load(portal);
            }
            if (tabId > -1)
            {
                TabInfo tab = new TabController().GetTab(tabId, PortalId, false);
                if (tab != null) ActiveTab = tab;
            }
        }

        public PortalSettings(int tabId, PortalAliasInfo portalAlias) : this(tabId, portalAlias == null ? -1 : portalAlias.PortalID)
        {
            PortalAlias = portalAlias;
        }

        private void Load(PortalInfo portal)
        {
            PortalId = portal.PortalID;
            PortalName = portal.PortalName;
            GUID = portal.GUID;
            DefaultLanguage = portal.DefaultLanguage;
            CultureCode = string.IsNullOrEmpty(portal.CultureCode) ? portal.DefaultLanguage : portal.CultureCode;
            if (!string.IsNullOrEmpty(portal.AdministratorRoleName)) AdministratorRoleName = portal.AdministratorRoleName;
            UserTabId = portal.UserTabId;
            HomeDirectory = Globals.ApplicationPath + "/" + portal.HomeDirectory.Replace('\\', '/').Trim('/') + "/";
            HomeDirectoryMapPath = portal.HomeDirectoryMapPath;
            string zone = PortalController.GetPortalSetting("TimeZone", portal.PortalID, null);
            if (!string.IsNullOrEmpty(zone))
            {
                try { TimeZone = TimeZoneInfo.FindSystemTimeZoneById(zone); }
                catch (Exception) { TimeZone = TimeZoneInfo.Local; }
            }
        }

        /// <summary>The current request's portal: HttpContext.Items["PortalSettings"], set per request by the host.</summary>
        public static PortalSettings Current
        {
            get
            {
                HttpContext context = HttpContext.Current;
                return context == null ? null : context.Items["PortalSettings"] as PortalSettings;
            }
        }

        public int PortalId { get; set; }
        public string PortalName { get; set; }
        public Guid GUID { get; set; }
        public string DefaultLanguage { get; set; }
        public string CultureCode { get; set; }
        public string AdministratorRoleName { get; set; }
        public int UserTabId { get; set; }

        /// <summary>The portal folder as a URL path with a trailing slash: "/Portals/0/".</summary>
        public string HomeDirectory { get; set; }

        /// <summary>The portal folder's physical path, with a trailing separator.</summary>
        public string HomeDirectoryMapPath { get; set; }

        public TimeZoneInfo TimeZone { get; set; }
        public PortalAliasInfo PortalAlias { get; set; }
        public TabInfo ActiveTab { get; set; }
    }
}
