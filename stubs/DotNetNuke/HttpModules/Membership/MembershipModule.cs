// Stand-in for DotNetNuke (DNN host): the HTTP module that gives each request its portal and user, as
// HttpContext.Items["PortalSettings"] and HttpContext.Items["UserInfo"] (DNN's keys). Register it in web.config
// (<system.webServer><modules> or <system.web><httpModules>) after FormsAuthentication.
using System;
using System.Web;
using DotNetNuke.Common;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;

namespace DotNetNuke.HttpModules.Membership
{
    public class MembershipModule : IHttpModule
    {
        public void Init(HttpApplication application)
        {
            application.BeginRequest += OnBeginRequest;
            application.PostAuthenticateRequest += OnPostAuthenticateRequest;
        }

        public void Dispose()
        {
        }

        /// <summary>The portal whose PortalAlias matches the request's host (with port, then without) and path;
        /// else the first portal. The "tabid" query value, when numeric, becomes the active tab.</summary>
        private static void OnBeginRequest(object sender, EventArgs e)
        {
            HttpContext context = ((HttpApplication)sender).Context;
            HttpRequest request = context.Request;
            int tabId;
            if (!int.TryParse(request.QueryString["tabid"], out tabId)) tabId = -1;

            string path = request.Url.AbsolutePath;
            PortalAliasInfo alias = PortalAliasController.GetPortalAliasByRequest(request.Url.Authority, path)
                                    ?? PortalAliasController.GetPortalAliasByRequest(request.Url.Host, path);
            PortalSettings settings;
            if (alias != null)
            {
                settings = new PortalSettings(tabId, alias);
            }
            else
            {
                var portals = new PortalController().GetPortals();
                settings = portals.Count > 0 ? new PortalSettings(tabId, ((PortalInfo)portals[0]).PortalID) : new PortalSettings();
                settings.PortalAlias = new PortalAliasInfo
                {
                    PortalID = settings.PortalId,
                    HTTPAlias = request.Url.Authority + Globals.ApplicationPath
                };
            }
            context.Items["PortalSettings"] = settings;
        }

        /// <summary>The user named by the authentication ticket (forms cookie), found by Username; anonymous
        /// (UserID -1) when there is none or it is unknown.</summary>
        private static void OnPostAuthenticateRequest(object sender, EventArgs e)
        {
            HttpContext context = ((HttpApplication)sender).Context;
            var settings = context.Items["PortalSettings"] as PortalSettings;
            int portalId = settings != null ? settings.PortalId : -1;
            UserInfo user = null;
            if (context.User != null && context.User.Identity != null && context.User.Identity.IsAuthenticated)
            {
                user = UserController.GetUserByName(portalId, context.User.Identity.Name);
                if (user != null && user.IsDeleted) user = null;
            }
            context.Items["UserInfo"] = user ?? new UserInfo { PortalID = portalId };
        }
    }
}
