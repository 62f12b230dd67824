// Stand-in for DotNetNuke (DNN host): RoleController over the Roles and UserRoles tables, written from the module's calls.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DotNetNuke.Data;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;

namespace DotNetNuke.Security.Roles
{
    public interface IRoleController
    {
        RoleInfo GetRole(int roleId, int portalId);
        RoleInfo GetRoleByName(int portalId, string roleName);
        IList<RoleInfo> GetRoles(int portalId);
        IList<UserRoleInfo> GetUserRoles(UserInfo user, bool includePrivate);
    }

    public class RoleController : ServiceLocator<IRoleController, RoleController>, IRoleController
    {
        /// <summary>The role with that id in that portal (or a global role, PortalID -1); null when unknown.</summary>
        public RoleInfo GetRole(int roleId, int portalId)
        {
            DataRow row = HostData.Row("SELECT * FROM {Roles} WHERE RoleID = @RoleID AND (PortalID = @PortalID OR PortalID IS NULL OR PortalID = -1)",
                "@RoleID", roleId, "@PortalID", portalId);
            return row == null ? null : RoleInfo.FromRow(row);
        }

        public RoleInfo GetRoleByName(int portalId, string roleName)
        {
            DataRow row = HostData.Row("SELECT * FROM {Roles} WHERE RoleName = @RoleName AND (PortalID = @PortalID OR PortalID IS NULL OR PortalID = -1)",
                "@RoleName", roleName, "@PortalID", portalId);
            return row == null ? null : RoleInfo.FromRow(row);
        }

        public IList<RoleInfo> GetRoles(int portalId)
        {
            return HostData.List(RoleInfo.FromRow, "SELECT * FROM {Roles} WHERE PortalID = @PortalID ORDER BY RoleName", "@PortalID", portalId);
        }

        public IList<UserRoleInfo> GetUserRoles(UserInfo user, bool includePrivate)
        {
            if (user == null || user.UserID < 0) return new List<UserRoleInfo>();
            return GetUserRoleInfos(user.PortalID, user.UserID).Where(r => includePrivate || r.IsPublic).ToList();
        }

        /// <summary>The roles a user holds now: UserRoles joined to Roles, within their effective and expiry dates.</summary>
        internal static List<UserRoleInfo> GetUserRoleInfos(int portalId, int userId)
        {
            try
            {
                return HostData.List(UserRoleInfo.FromUserRoleRow,
                    "SELECT r.*, ur.UserRoleID, ur.UserID, ur.EffectiveDate, ur.ExpiryDate, ur.IsOwner FROM {UserRoles} ur " +
                    "INNER JOIN {Roles} r ON r.RoleID = ur.RoleID " +
                    "WHERE ur.UserID = @UserID AND (@PortalID < 0 OR r.PortalID = @PortalID OR r.PortalID IS NULL OR r.PortalID = -1) " +
                    "AND (ur.EffectiveDate IS NULL OR ur.EffectiveDate <= @Now) AND (ur.ExpiryDate IS NULL OR ur.ExpiryDate >= @Now)",
                    "@UserID", userId, "@PortalID", portalId, "@Now", DateTime.Now);
            }
            catch (Exception)
            {
                return new List<UserRoleInfo>();
            }
        }
    }
}
