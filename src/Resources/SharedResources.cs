/*
 * Reads the module's shared social streaming messages by key from one resource file. Each property
 * passes its own name as the key to a single private lookup, which asks DNN's localization for the
 * text.
 */
using DotNetNuke.Services.Localization;

namespace LanraVex.Modules.LanraVexGallery.Resources
{
    /// <summary>
    /// Typed access to the module's shared texts in App_LocalResources/SharedResources.resx,
    /// read through DNN's localization (current language first, then the file's default).
    /// </summary>
    public static class SharedResources
    {
        /// <summary>
        /// The path is app-relative and must name the file that holds every key asked for below. A
        /// key renamed in the file needs the matching property's string renamed too.
        /// </summary>
        public const string ResourceFile = "~/DesktopModules/LanraVexGallery/App_LocalResources/SharedResources.resx";

        private static string Get(string key)
        {
            return Localization.GetString(key, ResourceFile);
        }

        /// <summary>
        /// Every get calls the lookup afresh; this class keeps no copy of the text.
        /// </summary>
        public static string SocialStreamingModuleIDNotPresent
        {
            get { return Get("SocialStreamingModuleIDNotPresent"); }
        }

        public static string SocialStreamingTabIDNotPresent
        {
            get { return Get("SocialStreamingTabIDNotPresent"); }
        }

        public static string SocialStreamingButtonWidthNotPresent
        {
            get { return Get("SocialStreamingButtonWidthNotPresent"); }
        }

        public static string SocialStreamingFailToLoadPortalInfo
        {
            get { return Get("SocialStreamingFailToLoadPortalInfo"); }
        }

        public static string SocialStreamingFailToLoadUserInfo
        {
            get { return Get("SocialStreamingFailToLoadUserInfo"); }
        }

        public static string SocialStreamingNoSettingFound
        {
            get { return Get("SocialStreamingNoSettingFound"); }
        }
    }
}
