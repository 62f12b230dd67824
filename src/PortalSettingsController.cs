/*
 * Passes portal settings to and from PortalSettingsDataDB, and picks which video service a portal
 * should use from its configured keys.
 */
using System;
using DotNetNuke.Security;
using System.Web;

namespace LanraVex.Modules.LanraVexGallery
{
    public class PortalSettingsController
    {
        public void SaveSetting(GalleryPortalSettings gps)
        {
           PortalSettingsDataDB.SaveSettings(gps);
        }

        public GalleryPortalSettings LoadSettings(int PortalID)
        {
            return PortalSettingsDataDB.LoadSettings(PortalID);
        }

        /// <summary>
        /// YouTube is the fallback, and a Wistia key overrides it; Vimeo wins only with both a
        /// token and Vimeo as the preference. Example: a Wistia key, a Vimeo token and a YouTube
        /// preference give Wistia. gps must not be null.
        /// </summary>
        public static string GetPreferredVideoService(GalleryPortalSettings gps)
        {
            string videoService = VideoServicesStrings.YouTube;

            if (!String.IsNullOrEmpty(gps.WistiaAPIKey))
            {
                videoService = VideoServicesStrings.Wistia;
            }

           if (!string.IsNullOrEmpty(gps.VimeoAPIToken))
            {
                if (gps.PreferedVideoService == VideoServices.Vimeo)
                {
                    videoService = VideoServicesStrings.Vimeo;
                }
                else if (string.IsNullOrEmpty(gps.WistiaAPIKey) && gps.PreferedVideoService == VideoServices.YouTube)
                {
                    videoService = VideoServicesStrings.YouTube;
                }
            }

            return videoService;
        }
    }
}
