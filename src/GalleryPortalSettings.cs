/*
 * Serializable per-portal settings record that PortalSettingsController hands to
 * PortalSettingsDataDB for saving and gets back when loading. It keeps keys and tokens for the
 * outside services, the preferred video service, and the options for image resizing, download
 * version, cookies, sharing buttons and watermarking.
 */
using System;
using System.Web;
using System.Web.UI;
using DotNetNuke.Common;
using DotNetNuke.Entities;
using DotNetNuke.Services;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Security;

namespace LanraVex.Modules.LanraVexGallery
{
    [Serializable]
    public class GalleryPortalSettings
    {
        public int PortalID;
        public string GoogleAPIKey;
        public string WistiaAPIKey;
        public string AddThisProfileID;
        public string FlowplayerKey;
        public string FlowplayerLogoUrl;
        public string VimeoAPIToken;
        public string GoogleReCaptchaSiteKey;
        public string GoogleReCaptchaSecretKey;
        public string FacebookAppID;
        public string FacebookAppSecret;
        public string FlickrApiKey;
        public VideoServices PreferedVideoService;
        public bool EnableAutoResize;
        public int ResizeWidth;
        public int ResizeHeight;
        public bool UseOriginalImageAsDownloadversion;
        public bool DisableApplicationCookies;
        public bool DisableSharingButtons;
        public bool EnableWaterMark;
        public WaterMarkSize WaterMarkSize;
        public WaterMarkPosition WaterMarkPosition;
        public int WaterMarkTransparency;

        /// <summary>
        /// Only the resize, download and watermark fields get defaults: resizing off at 800 by 800,
        /// watermark on with Auto size, MiddleCenter and transparency 100. PortalID, the keys,
        /// PreferedVideoService and the other flags stay at null, 0, false or the enum default.
        /// </summary>
        public GalleryPortalSettings()
        {
            EnableAutoResize = false;
            ResizeWidth = 800;
            ResizeHeight = 800;
            UseOriginalImageAsDownloadversion = false;
            EnableWaterMark = true;
            this.WaterMarkSize = LanraVex.Modules.LanraVexGallery.WaterMarkSize.Auto;
            this.WaterMarkPosition = LanraVex.Modules.LanraVexGallery.WaterMarkPosition.MiddleCenter;
            WaterMarkTransparency = 100;
        }
    }
}
