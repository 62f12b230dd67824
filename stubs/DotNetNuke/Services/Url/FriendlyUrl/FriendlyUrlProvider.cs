// Stand-in for DotNetNuke (DNN host): FriendlyUrlProvider, building URL strings from the path given, written from the module's calls.
using System;
using System.Web;
using DotNetNuke.Entities.Tabs;

namespace DotNetNuke.Services.Url.FriendlyUrl
{
    public abstract class FriendlyUrlProvider
    {
        private static readonly FriendlyUrlProvider _instance = new PlainFriendlyUrlProvider();

        public static FriendlyUrlProvider Instance()
        {
            return _instance;
        }

        public abstract string FriendlyUrl(TabInfo tab, string path);

        public abstract string FriendlyUrl(TabInfo tab, string path, string pageName);
    }

    /// <summary>
    /// Keeps the query form of the URL: "~/Default.aspx?TabId=5", "Default.aspx?TabId=5" and "/x" all become
    /// the application path plus the rest, prefixed with the current request's scheme and host when there is
    /// one. pageName, when given, replaces the default page name.
    /// </summary>
    internal class PlainFriendlyUrlProvider : FriendlyUrlProvider
    {
        public override string FriendlyUrl(TabInfo tab, string path)
        {
            return FriendlyUrl(tab, path, null);
        }

        public override string FriendlyUrl(TabInfo tab, string path, string pageName)
        {
            string rest = path ?? string.Empty;
            if (rest.StartsWith("~/", StringComparison.Ordinal))
            {
                rest = rest.Substring(2);
            }
            rest = rest.TrimStart('/');
            if (!string.IsNullOrEmpty(pageName) && rest.StartsWith("Default.aspx", StringComparison.OrdinalIgnoreCase))
            {
                rest = pageName + rest.Substring("Default.aspx".Length);
            }

            string appPath = HttpRuntime.AppDomainAppVirtualPath ?? "/";
            if (!appPath.EndsWith("/", StringComparison.Ordinal))
            {
                appPath += "/";
            }
            string url = appPath + rest;

            HttpContext context = HttpContext.Current;
            if (context != null)
            {
                try
                {
                    Uri requestUrl = context.Request.Url;
                    url = requestUrl.Scheme + "://" + requestUrl.Authority + url;
                }
                catch (HttpException)
                {
                    // No request in this context: the URL stays relative to the site.
                }
            }
            return url;
        }
    }
}
