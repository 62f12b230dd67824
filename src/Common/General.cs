using System;
using System.Collections.Generic;

namespace LanraVex.Modules.LanraVexGallery.Common
{
    /// <summary>
    /// Helpers shared by the token renderers, the notifications and the platform checks.
    /// </summary>
    public class General
    {
        // Query-string keys of the non-friendly breadcrumb links; the friendly links put the same
        // codes in the path ("/{moduleId}/9999/{galleryId}", "/99999/{categoryId}", "/9998/{mediaId}").
        public const string ModuleIDParam = "mid=";
        public const string GalleryIDParam = "9999=";
        public const string MediaIDParam = "9998=";

        private const string NoSkinSrc = "SkinSrc=[G]Skins/_default/No Skin";
        private const string NoContainerSrc = "ContainerSrc=[G]Containers/_default/No Container";

        /// <summary>
        /// Link to the tab that shows the page without the site's skin and container, with the
        /// given query parameters. A key that starts with "[" is a skin path (for example
        /// "[G]Skins/…/viewOutsideWindow.ascx") and is used instead of the empty skin; any other
        /// non-empty key is a module control key, opened for moduleId.
        /// </summary>
        public static string GetNoSkinUrl(int tabId, int moduleId, string controlKey, List<string> parameters)
        {
            List<string> urlParams = new List<string>();
            string key = controlKey ?? string.Empty;
            if (key.StartsWith("["))
            {
                urlParams.Add("SkinSrc=" + key);
                key = string.Empty;
            }
            else
            {
                urlParams.Add(NoSkinSrc);
                if (key.Length > 0)
                {
                    urlParams.Add("mid=" + moduleId);
                }
            }
            urlParams.Add(NoContainerSrc);
            if (parameters != null)
            {
                urlParams.AddRange(parameters);
            }
            return DotNetNuke.Common.Globals.NavigateURL(tabId, key, urlParams.ToArray());
        }

        /// <summary>
        /// The platform's version, read from the assembly that holds DotNetNuke.Common.Globals.
        /// Returns false, with all parts 0, when it cannot be read.
        /// </summary>
        public static bool SafeDNNVersion(out int major, out int minor, out int build, out int revision)
        {
            major = minor = build = revision = 0;
            try
            {
                Version version = typeof(DotNetNuke.Common.Globals).Assembly.GetName().Version;
                if (version == null)
                {
                    return false;
                }
                major = version.Major;
                minor = version.Minor;
                build = Math.Max(version.Build, 0);
                revision = Math.Max(version.Revision, 0);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
