// Stand-in for DotNetNuke (DNN host): the sign-in page, reduced to a handler (~/Host/Login.ashx).
// ?user=NAME signs in as that user of the current portal (no password: the forms-authentication cookie is set
// for the user name); ?logout=1 signs out. Without the cookie a request is anonymous.
using System.Web;
using System.Web.Security;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;

namespace DotNetNuke.Services.Install
{
    public class LoginHandler : IHttpHandler
    {
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            if (context.Request.QueryString["logout"] == "1")
            {
                FormsAuthentication.SignOut();
                context.Response.Write("Signed out.\n");
                return;
            }
            string name = context.Request.QueryString["user"];
            var portal = context.Items["PortalSettings"] as PortalSettings;
            UserInfo user = UserController.GetUserByName(portal == null ? -1 : portal.PortalId, name);
            if (user == null || user.IsDeleted)
            {
                context.Response.StatusCode = 404;
                context.Response.Write("Unknown user: " + name + "\n");
                return;
            }
            FormsAuthentication.SetAuthCookie(user.Username, false);
            context.Response.Write("Signed in as " + user.Username + " (UserID " + user.UserID + (user.IsSuperUser ? ", superuser" : "") + ").\n");
        }
    }
}
