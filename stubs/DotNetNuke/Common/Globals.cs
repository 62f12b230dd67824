// Stand-in for DotNetNuke (DNN host): Globals, written from the module's calls.
using System;
using System.Text;
using System.Web;
using System.Xml;
using DotNetNuke.Entities.Portals;

namespace DotNetNuke.Common
{
    public sealed class Globals
    {
        /// <summary>Caching levels of the host; the number is the caching factor.</summary>
        public enum PerformanceSettings
        {
            NoCaching = 0,
            LightCaching = 1,
            ModerateCaching = 3,
            HeavyCaching = 6
        }

        public const string glbDefaultPage = "Default.aspx";
        public const string glbRoleAllUsersName = "All Users";
        public const string glbRoleUnauthUserName = "Unauthenticated Users";

        /// <summary>The site's virtual path without a trailing slash ("" at the root).</summary>
        public static string ApplicationPath
        {
            get
            {
                string path = HttpRuntime.AppDomainAppVirtualPath;
                if (string.IsNullOrEmpty(path) || path == "/") return string.Empty;
                return path.TrimEnd('/');
            }
        }

        /// <summary>The site's physical folder without a trailing separator.</summary>
        public static string ApplicationMapPath
        {
            get
            {
                string path = HttpRuntime.AppDomainAppPath;
                if (string.IsNullOrEmpty(path)) path = AppDomain.CurrentDomain.BaseDirectory;
                return path.TrimEnd('\\', '/');
            }
        }

        public static string NavigateURL(string controlKey, params string[] additionalParameters)
        {
            PortalSettings settings = PortalSettings.Current;
            int tabId = settings != null && settings.ActiveTab != null ? settings.ActiveTab.TabID : -1;
            return NavigateURL(tabId, controlKey, additionalParameters);
        }

        public static string NavigateURL(int tabID, string controlKey, params string[] additionalParameters)
        {
            return NavigateURL(tabID, false, PortalSettings.Current, controlKey, null, additionalParameters);
        }

        /// <summary>
        /// Builds "{ApplicationPath}/Default.aspx?tabid=N[&amp;ctl=key][&amp;language=xx][&amp;param...]".
        /// Parameters come as "name=value" (a "name/value" pair is also accepted).
        /// </summary>
        public static string NavigateURL(int tabID, bool isSuperTab, PortalSettings settings, string controlKey, string language, params string[] additionalParameters)
        {
            var url = new StringBuilder(ApplicationPath + "/" + glbDefaultPage + "?tabid=" + tabID);
            if (!string.IsNullOrEmpty(controlKey)) url.Append("&ctl=").Append(HttpUtility.UrlEncode(controlKey));
            if (!string.IsNullOrEmpty(language)) url.Append("&language=").Append(HttpUtility.UrlEncode(language));
            if (additionalParameters != null)
            {
                foreach (string parameter in additionalParameters)
                {
                    if (string.IsNullOrEmpty(parameter)) continue;
                    string value = parameter.TrimStart('&', '?');
                    if (value.IndexOf('=') < 0 && value.IndexOf('/') > 0)
                    {
                        int slash = value.IndexOf('/');
                        value = value.Substring(0, slash) + "=" + value.Substring(slash + 1);
                    }
                    url.Append('&').Append(value);
                }
            }
            return url.ToString();
        }

        /// <summary>The profile page of a user: the portal's user tab with "userId=N".</summary>
        public static string UserProfileURL(int userId)
        {
            PortalSettings settings = PortalSettings.Current;
            int tabId = settings != null ? settings.UserTabId : -1;
            return NavigateURL(tabId, string.Empty, "userId=" + userId);
        }

        /// <summary>Resolves "~/" against the application path.</summary>
        public static string ResolveUrl(string url)
        {
            if (string.IsNullOrEmpty(url)) return url;
            if (url.StartsWith("~")) return ApplicationPath + url.Substring(1);
            return url;
        }

        /// <summary>
        /// Parses module content XML and returns the node named contentType: the root element when it has that
        /// name, else the first such element below it (null when absent); the root when contentType is empty.
        /// </summary>
        public static XmlNode GetContent(string content, string contentType)
        {
            var document = new XmlDocument();
            try
            {
                document.LoadXml(content);
            }
            catch (XmlException)
            {
                // More than one top-level element: read them under one wrapper.
                document.LoadXml("<content>" + content + "</content>");
            }
            if (string.IsNullOrEmpty(contentType)) return document.DocumentElement;
            if (document.DocumentElement.Name == contentType) return document.DocumentElement;
            return document.DocumentElement.SelectSingleNode("descendant::" + contentType);
        }
    }
}
