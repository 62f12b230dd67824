// Stand-in for DotNetNuke (DNN host): TabInfo and TabController over the Tabs table, written from the module's calls.
using System;
using System.Data;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Data;

namespace DotNetNuke.Entities.Tabs
{
    /// <summary>A page of a portal.</summary>
    [Serializable]
    public class TabInfo
    {
        public TabInfo()
        {
            TabID = -1;
            TabName = string.Empty;
        }

        public int TabID { get; set; }
        public int PortalID { get; set; }
        public string TabName { get; set; }

        internal static TabInfo FromRow(DataRow row)
        {
            return new TabInfo
            {
                TabID = HostData.Int(row, "TabID"),
                PortalID = HostData.Int(row, "PortalID"),
                TabName = HostData.Str(row, "TabName")
            };
        }
    }

    public class TabController
    {
        private const string CacheKey = "DNN_Tab_{0}";

        /// <summary>The tab with that id (in that portal, or any when portalId is -1); null when unknown.</summary>
        public TabInfo GetTab(int tabId, int portalId, bool ignoreCache)
        {
            if (tabId < 0) return null;
            string key = string.Format(CacheKey, tabId);
            var tab = ignoreCache ? null : DataCache.GetCache(key) as TabInfo;
            if (tab == null)
            {
                DataRow row = HostData.Row("SELECT * FROM {Tabs} WHERE TabID = @TabID", "@TabID", tabId);
                if (row == null) return null;
                tab = TabInfo.FromRow(row);
                DataCache.SetCache(key, tab, TimeSpan.FromMinutes(20));
            }
            if (portalId > -1 && tab.PortalID > -1 && tab.PortalID != portalId) return null;
            return tab;
        }
    }
}
