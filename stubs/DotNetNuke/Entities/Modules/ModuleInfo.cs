// Stand-in for DotNetNuke (DNN host): ModuleInfo, written from the module's calls.
using System;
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

        public ModuleInfo()
        {
            ModuleID = -1;
            TabID = -1;
            PortalID = -1;
            ModuleTitle = string.Empty;
        }

        public int ModuleID { get; set; }
        public int TabID { get; set; }
        public int PortalID { get; set; }
        public string ModuleTitle { get; set; }

        /// <summary>The module's permission rows (ModulePermission joined to Permission and Roles), read on first use.</summary>
        public ModulePermissionCollection ModulePermissions
        {
            get
            {
                if (_modulePermissions == null) _modulePermissions = ModulePermissionController.GetModulePermissions(ModuleID, TabID);
                return _modulePermissions;
            }
        }

        internal static ModuleInfo FromRow(DataRow row)
        {
            return new ModuleInfo
            {
                ModuleID = HostData.Int(row, "ModuleID"),
                TabID = HostData.Int(row, "TabID"),
                PortalID = HostData.Int(row, "PortalID"),
                ModuleTitle = HostData.Str(row, "ModuleTitle")
            };
        }
    }
}
