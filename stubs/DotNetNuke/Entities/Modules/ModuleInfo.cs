// Stand-in for DotNetNuke (DNN host): ModuleInfo, written from the module's calls.
using System;
using System.Collections;
using System.Data;
using DotNetNuke.Data;
using DotNetNuke.Security.Permissions;

namespace DotNetNuke.Entities.Modules
{
    /// <summary>A module instance placed on a tab (a Modules row with its TabModules row).</summary>
    [Serializable]
    public class ModuleInfo
    {
        private ModulePermissionCollection _modulePermissions;
        private Hashtable _moduleSettings;
        private Hashtable _tabModuleSettings;

        public ModuleInfo()
        {
            ModuleID = -1;
            TabID = -1;
            TabModuleID = -1;
            PortalID = -1;
            ModuleDefID = -1;
            ModuleTitle = string.Empty;
        }

        public int ModuleID { get; set; }
        public int TabID { get; set; }
        public int TabModuleID { get; set; }
        public int PortalID { get; set; }
        public int ModuleDefID { get; set; }
        public string ModuleTitle { get; set; }
        public string PaneName { get; set; }
        public int ModuleOrder { get; set; }
        public string CultureCode { get; set; }
        public bool IsDeleted { get; set; }
        public bool InheritViewPermissions { get; set; }
        public bool AllTabs { get; set; }

        /// <summary>The module's permission rows (ModulePermission joined to Permission and Roles), read on first use.</summary>
        public ModulePermissionCollection ModulePermissions
        {
            get
            {
                if (_modulePermissions == null) _modulePermissions = ModulePermissionController.GetModulePermissions(ModuleID, TabID);
                return _modulePermissions;
            }
            set { _modulePermissions = value; }
        }

        public Hashtable ModuleSettings
        {
            get
            {
                if (_moduleSettings == null) _moduleSettings = new ModuleController().GetModuleSettings(ModuleID);
                return _moduleSettings;
            }
        }

        public Hashtable TabModuleSettings
        {
            get
            {
                if (_tabModuleSettings == null) _tabModuleSettings = new ModuleController().GetTabModuleSettings(TabModuleID);
                return _tabModuleSettings;
            }
        }

        internal static ModuleInfo FromRow(DataRow row)
        {
            return new ModuleInfo
            {
                ModuleID = HostData.Int(row, "ModuleID"),
                TabID = HostData.Int(row, "TabID"),
                TabModuleID = HostData.Int(row, "TabModuleID"),
                PortalID = HostData.Int(row, "PortalID"),
                ModuleDefID = HostData.Int(row, "ModuleDefID"),
                ModuleTitle = HostData.Str(row, "ModuleTitle"),
                PaneName = HostData.Str(row, "PaneName"),
                ModuleOrder = HostData.Int(row, "ModuleOrder", 0),
                CultureCode = HostData.Str(row, "CultureCode"),
                IsDeleted = HostData.Bool(row, "IsDeleted"),
                InheritViewPermissions = HostData.Bool(row, "InheritViewPermissions"),
                AllTabs = HostData.Bool(row, "AllTabs")
            };
        }
    }
}
