/*
 * Helpers that turn relative paths into absolute URLs based on the current request, plus a
 * redirect shortcut.
 */
using System;
using System.Web;

namespace LanraVex.Modules.LanraVexGallery
{
    public class UrlHelpers
    {
        public static string GetResourceAbsoluteUrl(HttpContext httpContext, string relativeUri)
        {
            // Resolves against the full request URL, so a path without a leading slash replaces
            // the last segment of the current page path.
            var fullUrl = new Uri(httpContext.Request.Url, relativeUri);
            return fullUrl.AbsoluteUri;
        }

        public static string ToAbsoluteUrl(HttpRequest request, string relativeUrl)

        {



            // Null, empty and any value beginning with http, including https, come back unchanged.
            if (string.IsNullOrEmpty(relativeUrl) || relativeUrl.StartsWith(@"http"))

                return relativeUrl;



            // A tilde path is rooted at the application path; any other path gets a leading slash
            // below.
            if (relativeUrl.StartsWith(@"~"))

                relativeUrl = VirtualPathUtility.ToAbsolute(relativeUrl);

            if (!relativeUrl.StartsWith(@"/"))

                relativeUrl = relativeUrl.Insert(0, @"/");



            Uri url = request.Url;

            // The port is left out only when it is 80, so a request on port 443 gets ":443" in the
            // result.
            string port = url.Port != 80 ? (@":" + url.Port) : String.Empty;



            return string.Format(@"{0}://{1}{2}{3}", url.Scheme, url.Host, port, VirtualPathUtility.ToAbsolute(relativeUrl));

        }

        /// <summary>
        /// Shortcut for Rsponse.Redirect(link), mainly used with Flash videos
        /// </summary>
        /// <param name="link"></param>
        public static void Redirect(HttpResponse Response, string link)
        {
            Response.Redirect(link);
        }


    }
}
