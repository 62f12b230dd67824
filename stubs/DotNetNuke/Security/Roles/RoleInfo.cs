// Stand-in for DotNetNuke (DNN host): RoleInfo and UserRoleInfo, written from the module's calls.
using System;
using System.Data;
using DotNetNuke.Data;

namespace DotNetNuke.Security.Roles
{
    [Serializable]
    public class RoleInfo
    {
        public RoleInfo()
        {
            RoleID = -1;
            PortalID = -1;
            RoleGroupID = -1;
        }

        public int RoleID { get; set; }
        public int PortalID { get; set; }
        public int RoleGroupID { get; set; }
        public string RoleName { get; set; }
        public string Description { get; set; }
        public bool IsPublic { get; set; }
        public bool AutoAssignment { get; set; }
        public bool IsSystemRole { get; set; }

        internal static RoleInfo FromRow(DataRow row)
        {
            var role = new RoleInfo();
            Fill(role, row);
            return role;
        }

        internal static void Fill(RoleInfo role, DataRow row)
        {
            role.RoleID = HostData.Int(row, "RoleID");
            role.PortalID = HostData.Int(row, "PortalID");
            role.RoleGroupID = HostData.Int(row, "RoleGroupID");
            role.RoleName = HostData.Str(row, "RoleName");
            role.Description = HostData.Str(row, "Description");
            role.IsPublic = HostData.Bool(row, "IsPublic");
            role.AutoAssignment = HostData.Bool(row, "AutoAssignment");
            role.IsSystemRole = HostData.Bool(row, "IsSystemRole");
        }
    }

    /// <summary>A user's membership of a role (a UserRoles row with its role).</summary>
    [Serializable]
    public class UserRoleInfo : RoleInfo
    {
        public int UserRoleID { get; set; }
        public int UserID { get; set; }
        public DateTime EffectiveDate { get; set; }
        public DateTime ExpiryDate { get; set; }
        public bool IsOwner { get; set; }

        internal static UserRoleInfo FromUserRoleRow(DataRow row)
        {
            var userRole = new UserRoleInfo();
            Fill(userRole, row);
            userRole.UserRoleID = HostData.Int(row, "UserRoleID");
            userRole.UserID = HostData.Int(row, "UserID");
            userRole.EffectiveDate = HostData.Date(row, "EffectiveDate");
            userRole.ExpiryDate = HostData.Date(row, "ExpiryDate");
            userRole.IsOwner = HostData.Bool(row, "IsOwner");
            return userRole;
        }
    }
}
