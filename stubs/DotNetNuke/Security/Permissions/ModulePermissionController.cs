// Stand-in for DotNetNuke (DNN host): module permissions (ModulePermissionInfo, ModulePermissionCollection,
// ModulePermissionController) over the ModulePermission, Permission and Roles tables, written from the module's calls.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DotNetNuke.Data;
using DotNetNuke.Entities.Users;

namespace DotNetNuke.Security.Permissions
{
    /// <summary>One grant or denial of a permission key to a role (RoleID, -1 all users, -3 anonymous) or a user.</summary>
    [Serializable]
    public class ModulePermissionInfo
    {
        public string PermissionKey { get; set; }
        public int RoleID { get; set; }
        public string RoleName { get; set; }
        public int UserID { get; set; }
        public bool AllowAccess { get; set; }

        internal static ModulePermissionInfo FromRow(DataRow row)
        {
            return new ModulePermissionInfo
            {
                PermissionKey = HostData.Str(row, "PermissionKey"),
                RoleID = HostData.Int(row, "RoleID", int.MinValue),
                RoleName = HostData.Str(row, "RoleName"),
                UserID = HostData.Int(row, "UserID"),
                AllowAccess = HostData.Bool(row, "AllowAccess")
            };
        }
    }

    [Serializable]
    public class ModulePermissionCollection : List<ModulePermissionInfo>
    {
        public ModulePermissionCollection()
        {
        }

        public ModulePermissionCollection(IEnumerable<ModulePermissionInfo> permissions) : base(permissions)
        {
        }
    }

    public class ModulePermissionController
    {
        /// <summary>
        /// True when the current user has one of the comma-separated permission keys: superusers always;
        /// otherwise a grant to one of the user's roles (or to the user) with no matching denial.
        /// </summary>
        public static bool HasModulePermission(ModulePermissionCollection modulePermissions, string permissionKey)
        {
            UserInfo user = UserController.GetCurrentUserInfo();
            if (user.IsSuperUser) return true;
            if (modulePermissions == null || string.IsNullOrEmpty(permissionKey)) return false;
            var keys = permissionKey.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(k => k.Trim());
            bool granted = false;
            foreach (ModulePermissionInfo permission in modulePermissions)
            {
                if (!keys.Any(k => string.Equals(k, permission.PermissionKey, StringComparison.OrdinalIgnoreCase))) continue;
                if (!Applies(permission, user)) continue;
                if (!permission.AllowAccess) return false;
                granted = true;
            }
            return granted;
        }

        private static bool Applies(ModulePermissionInfo permission, UserInfo user)
        {
            int userId = user.UserID;
            if (permission.UserID > -1) return permission.UserID == userId && userId > -1;
            if (permission.RoleID == -1) return true;
            if (permission.RoleID == -3) return userId < 0;
            return !string.IsNullOrEmpty(permission.RoleName) && user.IsInRole(permission.RoleName);
        }

        /// <summary>The ModulePermission rows of a module with their Permission and role names.</summary>
        public static ModulePermissionCollection GetModulePermissions(int moduleId, int tabId)
        {
            if (moduleId < 0) return new ModulePermissionCollection();
            try
            {
                return new ModulePermissionCollection(HostData.List(ModulePermissionInfo.FromRow,
                    "SELECT mp.*, p.PermissionKey, r.RoleName FROM {ModulePermission} mp " +
                    "INNER JOIN {Permission} p ON p.PermissionID = mp.PermissionID " +
                    "LEFT OUTER JOIN {Roles} r ON r.RoleID = mp.RoleID " +
                    "WHERE mp.ModuleID = @ModuleID", "@ModuleID", moduleId));
            }
            catch (Exception)
            {
                return new ModulePermissionCollection();
            }
        }
    }
}
