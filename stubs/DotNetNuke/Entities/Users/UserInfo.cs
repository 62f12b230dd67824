// Stand-in for DotNetNuke (DNN host): UserInfo, written from the module's calls.
using System;
using System.Data;
using System.Linq;
using DotNetNuke.Common;
using DotNetNuke.Data;
using DotNetNuke.Security.Roles;

namespace DotNetNuke.Entities.Users
{
    /// <summary>A user of a portal; UserID -1 is the anonymous visitor.</summary>
    [Serializable]
    public class UserInfo
    {
        private string[] _roles;

        public UserInfo()
        {
            UserID = -1;
            PortalID = -1;
            Username = string.Empty;
            DisplayName = string.Empty;
            Email = string.Empty;
        }

        public int UserID { get; set; }
        public int PortalID { get; set; }
        public string Username { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public bool IsSuperUser { get; set; }
        public bool IsDeleted { get; set; }

        /// <summary>Names of the user's roles in its portal (UserRoles joined to Roles), read on first use.</summary>
        public string[] Roles
        {
            get
            {
                if (_roles == null)
                {
                    _roles = UserID < 0
                        ? new string[0]
                        : RoleController.GetUserRoleInfos(PortalID, UserID).Select(r => r.RoleName).ToArray();
                }
                return _roles;
            }
        }

        /// <summary>True for the administrators role when the user is a superuser, for "All Users",
        /// for "Unauthenticated Users" when anonymous, and for each role the user holds.</summary>
        public bool IsInRole(string role)
        {
            if (string.IsNullOrEmpty(role)) return false;
            if (IsSuperUser) return true;
            if (role == Globals.glbRoleAllUsersName) return true;
            if (UserID < 0) return role == Globals.glbRoleUnauthUserName;
            return Roles.Any(r => string.Equals(r, role, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>True when the user is a superuser or holds the portal's administrators role.</summary>
        public bool IsAdmin
        {
            get
            {
                if (IsSuperUser) return true;
                var portal = DotNetNuke.Entities.Portals.PortalController.GetPortalInfo(PortalID);
                return IsInRole(portal != null && !string.IsNullOrEmpty(portal.AdministratorRoleName) ? portal.AdministratorRoleName : "Administrators");
            }
        }

        internal static UserInfo FromRow(DataRow row, int portalId)
        {
            var user = new UserInfo();
            user.UserID = HostData.Int(row, "UserID");
            user.PortalID = row.Table.Columns.Contains("PortalId") && row["PortalId"] != DBNull.Value ? Convert.ToInt32(row["PortalId"]) : portalId;
            user.Username = HostData.Str(row, "Username");
            user.DisplayName = HostData.Str(row, "DisplayName");
            user.Email = HostData.Str(row, "Email");
            user.IsSuperUser = HostData.Bool(row, "IsSuperUser");
            user.IsDeleted = HostData.Bool(row, "IsDeleted");
            return user;
        }
    }
}
