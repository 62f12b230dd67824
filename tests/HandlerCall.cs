using System.IO;
using System.Web;

namespace LanraVexGallery.Tests
{
    /// <summary>Calls an IHttpHandler as the host would, with a request built from a query string.</summary>
    public static class HandlerCall
    {
        public static string Run(System.Func<IHttpHandler> create, string path, string query, object portalSettings = null, object user = null)
        {
            var output = new StringWriter();
            var context = new HttpContext(new HttpRequest("", "http://127.0.0.1/DesktopModules/LanraVexGallery/" + path, query), new HttpResponse(output));
            if (portalSettings != null) context.Items["PortalSettings"] = portalSettings;
            if (user != null) context.Items["UserInfo"] = user;
            HttpContext.Current = context;
            try { create().ProcessRequest(context); }
            finally { HttpContext.Current = null; }
            return output.ToString();
        }
    }
}
