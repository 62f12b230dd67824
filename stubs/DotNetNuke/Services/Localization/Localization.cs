// Stand-in for DotNetNuke (DNN host): Localization (GetString over .resx files, page locale, active languages), written from the module's calls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Xml;
using DotNetNuke.Data;
using DotNetNuke.Entities.Portals;

namespace DotNetNuke.Services.Localization
{
    public class Localization
    {
        // Looked in after the given file, as the site-wide resources.
        private const string GlobalResourceFile = "~/App_GlobalResources/SharedResources.resx";

        private static readonly ConcurrentDictionary<string, ResourceFile> Files = new ConcurrentDictionary<string, ResourceFile>(StringComparer.OrdinalIgnoreCase);
        private static readonly Regex CultureSuffix = new Regex(@"^[A-Za-z]{2,3}(-[A-Za-z0-9]{2,8})*$");

        /// <summary>The text of key in resourceFile for the current culture; "" when no file has the key.</summary>
        public static string GetString(string key, string resourceFile)
        {
            return GetString(key, resourceFile, null);
        }

        /// <summary>
        /// The text of key for language (a culture code; the current culture when empty): looked up in
        /// resourceFile.&lt;language&gt;.resx, then resourceFile.resx, then the site's shared resources, each time as
        /// the key itself and with or without the ".Text" ending. resourceFile is a virtual path ("~/...",
        /// "/DesktopModules/...", with or without ".resx", possibly naming a culture already).
        /// </summary>
        public static string GetString(string key, string resourceFile, string language)
        {
            if (string.IsNullOrEmpty(key))
            {
                return string.Empty;
            }
            string[] keys = key.EndsWith(".Text", StringComparison.Ordinal)
                ? new[] { key, key.Substring(0, key.Length - 5) }
                : new[] { key, key + ".Text" };

            foreach (string path in CandidateFiles(resourceFile, language))
            {
                Dictionary<string, string> values = Load(path);
                foreach (string k in keys)
                {
                    string value;
                    if (values.TryGetValue(k, out value))
                    {
                        return value;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>Number of languages enabled for the portal (rows in PortalLanguages); 1 when none are listed.</summary>
        public static int ActiveLanguagesByPortalID(int portalID)
        {
            int result = 0;
            try
            {
                object count = HostData.Scalar("SELECT COUNT(*) FROM {PortalLanguages} WHERE PortalID = @PortalID", "@PortalID", portalID);
                result = count == null ? 0 : Convert.ToInt32(count);
            }
            catch (System.Data.Common.DbException)
            {
                // No PortalLanguages table: the portal has its one default language.
            }
            return result > 0 ? result : 1;
        }

        /// <summary>
        /// The culture of the page: the request's "language" value when it is a known culture, else the
        /// portal's default language, else en-US.
        /// </summary>
        public static CultureInfo GetPageLocale(PortalSettings portalSettings)
        {
            HttpContext context = HttpContext.Current;
            string requested = null;
            if (context != null)
            {
                try { requested = context.Request["language"]; } catch (HttpException) { }
            }
            CultureInfo culture = TryCulture(requested);
            if (culture == null && portalSettings != null)
            {
                culture = TryCulture(portalSettings.DefaultLanguage);
            }
            return culture ?? new CultureInfo("en-US");
        }

        private static CultureInfo TryCulture(string name)
        {
            if (string.IsNullOrEmpty(name) || !CultureSuffix.IsMatch(name))
            {
                return null;
            }
            try
            {
                return new CultureInfo(name);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        /// <summary>Physical .resx paths to look in, most specific first.</summary>
        private static List<string> CandidateFiles(string resourceFile, string language)
        {
            var result = new List<string>();
            AddCandidates(result, resourceFile, language);
            AddCandidates(result, GlobalResourceFile, language);
            return result;
        }

        private static void AddCandidates(List<string> result, string resourceFile, string language)
        {
            string relative = ToSiteRelative(resourceFile);
            if (relative.Length == 0 || relative.EndsWith("/", StringComparison.Ordinal))
            {
                return;
            }
            string stem = relative.EndsWith(".resx", StringComparison.OrdinalIgnoreCase) ? relative.Substring(0, relative.Length - 5) : relative;

            var cultures = new List<string>();
            int dot = stem.LastIndexOf('.');
            int slash = stem.LastIndexOf('/');
            if (dot > slash + 1 && TryCulture(stem.Substring(dot + 1)) != null)
            {
                cultures.Add(stem.Substring(dot + 1));
                stem = stem.Substring(0, dot);
            }
            if (!string.IsNullOrEmpty(language))
            {
                cultures.Add(language);
            }
            string current = Thread.CurrentThread.CurrentCulture.Name;
            if (!string.IsNullOrEmpty(current))
            {
                cultures.Add(current);
            }

            string root = SiteRoot();
            foreach (string culture in cultures)
            {
                string path = Path.Combine(root, (stem + "." + culture + ".resx").Replace('/', Path.DirectorySeparatorChar));
                if (!result.Contains(path)) result.Add(path);
            }
            string neutral = Path.Combine(root, (stem + ".resx").Replace('/', Path.DirectorySeparatorChar));
            if (!result.Contains(neutral)) result.Add(neutral);
        }

        /// <summary>"~/a/b", "/app/a/b" or "a/b" (query and fragment dropped) as "a/b", relative to the site root.</summary>
        private static string ToSiteRelative(string virtualPath)
        {
            if (string.IsNullOrEmpty(virtualPath))
            {
                return string.Empty;
            }
            string path = virtualPath.Replace('\\', '/');
            int cut = path.IndexOfAny(new[] { '?', '#' });
            if (cut >= 0)
            {
                path = path.Substring(0, cut);
            }
            if (path.StartsWith("~/", StringComparison.Ordinal))
            {
                path = path.Substring(2);
            }
            else if (path.StartsWith("/", StringComparison.Ordinal))
            {
                string appPath = HttpRuntime.AppDomainAppVirtualPath;
                if (!string.IsNullOrEmpty(appPath) && appPath != "/" && path.StartsWith(appPath + "/", StringComparison.OrdinalIgnoreCase))
                {
                    path = path.Substring(appPath.Length);
                }
            }
            while (path.Contains("//"))
            {
                path = path.Replace("//", "/");
            }
            return path.TrimStart('/');
        }

        private static string SiteRoot()
        {
            return HttpRuntime.AppDomainAppPath ?? AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>The string entries of one .resx file, read once and again when the file changes.</summary>
        private static Dictionary<string, string> Load(string path)
        {
            DateTime stamp = File.Exists(path) ? File.GetLastWriteTimeUtc(path) : DateTime.MinValue;
            ResourceFile cached;
            if (Files.TryGetValue(path, out cached) && cached.Stamp == stamp)
            {
                return cached.Values;
            }
            var values = new Dictionary<string, string>(StringComparer.Ordinal);
            if (stamp != DateTime.MinValue)
            {
                try
                {
                    var document = new XmlDocument();
                    document.Load(path);
                    foreach (XmlNode data in document.SelectNodes("/root/data"))
                    {
                        XmlAttribute name = data.Attributes["name"];
                        if (name == null || data.Attributes["type"] != null || data.Attributes["mimetype"] != null)
                        {
                            continue;
                        }
                        XmlNode value = data.SelectSingleNode("value");
                        values[name.Value] = value == null ? string.Empty : value.InnerText;
                    }
                }
                catch (XmlException)
                {
                    // An unreadable file holds no strings.
                }
            }
            Files[path] = new ResourceFile { Stamp = stamp, Values = values };
            return values;
        }

        private class ResourceFile
        {
            public DateTime Stamp;
            public Dictionary<string, string> Values;
        }
    }
}
