// Stand-in for DotNetNuke (DNN host): UserController over the Users and UserPortals tables, written from the module's calls.
using System;
using System.Collections;
using System.Data;
using System.Web;
using DotNetNuke.Data;
using DotNetNuke.Framework;

namespace DotNetNuke.Entities.Users
{
    public interface IUserController
    {
        UserInfo GetCurrentUserInfo();
        UserInfo GetUserById(int portalId, int userId);
        UserInfo GetUser(int portalId, int userId);
    }

    public class UserController : ServiceLocator<IUserController, UserController>, IUserController
    {
        private const string UserSql =
            "SELECT u.*, up.PortalId FROM {Users} u LEFT OUTER JOIN {UserPortals} up ON up.UserId = u.UserID AND up.PortalId = @PortalID ";

        /// <summary>The current request's user: HttpContext.Items["UserInfo"]; anonymous (UserID -1) when unset.</summary>
        public static UserInfo GetCurrentUserInfo()
        {
            HttpContext context = HttpContext.Current;
            var user = context == null ? null : context.Items["UserInfo"] as UserInfo;
            return user ?? new UserInfo();
        }

        UserInfo IUserController.GetCurrentUserInfo()
        {
            return GetCurrentUserInfo();
        }

        /// <summary>The user with that id (a superuser from any portal); null when unknown.</summary>
        public static UserInfo GetUserById(int portalId, int userId)
        {
            if (userId < 0) return null;
            DataRow row = HostData.Row(UserSql + "WHERE u.UserID = @UserID", "@PortalID", portalId, "@UserID", userId);
            return row == null ? null : UserInfo.FromRow(row, portalId);
        }

        UserInfo IUserController.GetUserById(int portalId, int userId)
        {
            return GetUserById(portalId, userId);
        }

        public UserInfo GetUser(int portalId, int userId)
        {
            return GetUserById(portalId, userId);
        }

        public static UserInfo GetUserByName(int portalId, string username)
        {
            if (string.IsNullOrEmpty(username)) return null;
            DataRow row = HostData.Row(UserSql + "WHERE u.Username = @Username", "@PortalID", portalId, "@Username", username);
            return row == null ? null : UserInfo.FromRow(row, portalId);
        }

        public static UserInfo GetUserByName(string username)
        {
            return GetUserByName(-1, username);
        }

        /// <summary>The portal's users (not deleted) as UserInfo objects.</summary>
        public static ArrayList GetUsers(int portalId)
        {
            var users = new ArrayList();
            foreach (DataRow row in HostData.Table("SELECT u.*, up.PortalId FROM {Users} u INNER JOIN {UserPortals} up ON up.UserId = u.UserID WHERE up.PortalId = @PortalID AND u.IsDeleted = 0 ORDER BY u.UserID", "@PortalID", portalId).Rows)
            {
                users.Add(UserInfo.FromRow(row, portalId));
            }
            return users;
        }
    }
}
