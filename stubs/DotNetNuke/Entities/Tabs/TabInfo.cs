// Stand-in for DotNetNuke (DNN host): TabInfo and TabController over the Tabs table, written from the module's calls.
using System;
using System.Data;
using DotNetNuke.Common;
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
            PortalID = -1;
            ParentId = -1;
            TabName = string.Empty;
            TabPath = string.Empty;
        }

        public int TabID { get; set; }
        public int PortalID { get; set; }
        public int ParentId { get; set; }
        public int TabOrder { get; set; }
        public string TabName { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string TabPath { get; set; }
        public string CultureCode { get; set; }
        public bool IsVisible { get; set; }
        public bool IsDeleted { get; set; }

        /// <summary>The tab's plain URL, "{ApplicationPath}/Default.aspx?tabid=N".</summary>
        public string FullUrl
        {
            get { return Globals.NavigateURL(TabID); }
        }

        internal static TabInfo FromRow(DataRow row)
        {
            return new TabInfo
            {
                TabID = HostData.Int(row, "TabID"),
                PortalID = HostData.Int(row, "PortalID"),
                ParentId = HostData.Int(row, "ParentId"),
                TabOrder = HostData.Int(row, "TabOrder", 0),
                TabName = HostData.Str(row, "TabName"),
                Title = HostData.Str(row, "Title"),
                Description = HostData.Str(row, "Description"),
                TabPath = HostData.Str(row, "TabPath"),
                CultureCode = HostData.Str(row, "CultureCode"),
                IsVisible = HostData.Bool(row, "IsVisible"),
                IsDeleted = HostData.Bool(row, "IsDeleted")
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

        public TabInfo GetTab(int tabId, int portalId)
        {
            return GetTab(tabId, portalId, false);
        }

        public TabInfo GetTabByName(string tabName, int portalId)
        {
            DataRow row = HostData.Row("SELECT * FROM {Tabs} WHERE TabName = @TabName AND PortalID = @PortalID AND IsDeleted = 0", "@TabName", tabName, "@PortalID", portalId);
            return row == null ? null : TabInfo.FromRow(row);
        }
    }
}
