// Stand-in for DotNetNuke (DNN host): RoleController over the Roles and UserRoles tables, written from the module's calls.
using System;
using System.Collections.Generic;
using System.Data;
using DotNetNuke.Data;

namespace DotNetNuke.Security.Roles
{
    public class RoleController
    {
        /// <summary>The role with that id in that portal (or a global role, PortalID -1); null when unknown.</summary>
        public RoleInfo GetRole(int roleId, int portalId)
        {
            DataRow row = HostData.Row("SELECT * FROM {Roles} WHERE RoleID = @RoleID AND (PortalID = @PortalID OR PortalID IS NULL OR PortalID = -1)",
                "@RoleID", roleId, "@PortalID", portalId);
            return row == null ? null : RoleInfo.FromRow(row);
        }

        /// <summary>The roles a user holds now: UserRoles joined to Roles, within their effective and expiry dates.</summary>
        internal static List<RoleInfo> GetUserRoleInfos(int portalId, int userId)
        {
            try
            {
                return HostData.List(RoleInfo.FromRow,
                    "SELECT r.* FROM {UserRoles} ur " +
                    "INNER JOIN {Roles} r ON r.RoleID = ur.RoleID " +
                    "WHERE ur.UserID = @UserID AND (@PortalID < 0 OR r.PortalID = @PortalID OR r.PortalID IS NULL OR r.PortalID = -1) " +
                    "AND (ur.EffectiveDate IS NULL OR ur.EffectiveDate <= @Now) AND (ur.ExpiryDate IS NULL OR ur.ExpiryDate >= @Now)",
                    "@UserID", userId, "@PortalID", portalId, "@Now", DateTime.Now);
            }
            catch (Exception)
            {
                return new List<RoleInfo>();
            }
        }
    }
}
