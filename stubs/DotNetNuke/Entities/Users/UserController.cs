// Stand-in for DotNetNuke (DNN host): UserController over the Users and UserPortals tables, written from the module's calls.
using System.Data;
using System.Web;
using DotNetNuke.Data;

namespace DotNetNuke.Entities.Users
{
    public class UserController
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

        /// <summary>The user with that id (a superuser from any portal); null when unknown.</summary>
        public static UserInfo GetUserById(int portalId, int userId)
        {
            if (userId < 0) return null;
            DataRow row = HostData.Row(UserSql + "WHERE u.UserID = @UserID", "@PortalID", portalId, "@UserID", userId);
            return row == null ? null : UserInfo.FromRow(row, portalId);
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
    }
}
