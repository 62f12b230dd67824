/*
 * Holds the display configuration for one social media stream module: theme and template names,
 * data source and service, lightbox type, thumbnail sizes, and per-level switches and limits for
 * albums, items and details. It has no logic of its own, and unset properties keep their defaults
 * of null, false or 0.
 */
using System;
using LanraVex.Modules.LanraVexGallery.Facebook;

namespace LanraVex.Modules.LanraVexGallery.SocialMediaStream
{
    /// <summary>
    /// Binary serialization of this type also serializes FacebookAccessTokenInfo and the other
    /// property types, so those must be serializable too.
    /// </summary>
    [Serializable]
    public class SocialMediaStreamSettings
    {
        public int ModuleId { get; set; }
        public string ThemeName { get; set; }
        public string ThemeFolder { get; set; }
        public string ThemeCssFile { get; set; }
        public string ThemeCssStlyeClass { get; set; }
        public string GalleryTemplate { get; set; }
        public string ItemTemplate { get; set; }
        public string DetailsTemplate { get; set; }
        public FacebookAccessTokenInfo FacebookAccessToken { get; set; }

        public string FlickrUsername {get;set;}
        public SocialMediaStreamDataSource SocialMediaStreamDataSource { get; set; }

        public bool DisplayAllAlbums { get; set; }

        public bool DisplayAlbums { get; set; }
        public bool DisplayItems { get; set; }
        public bool DisplayDetails { get; set; }

        //album settings
        public bool AlbumDisplayTitle { get; set; }
        /// <summary>
        /// The title limits and page sizes are plain ints with no range checks here, so 0 or
        /// negative values pass through unchanged to whatever reads them.
        /// </summary>
        public int AlbumTitleLimit { get; set; }
        public int AlbumNumberOfItemsPerPage { get; set; }
        public bool AlbumDisplayNumberOfImageItems { get; set; }

        //items settings
        public bool ItemsDisplayTitle { get; set; }
        public int ItemsTitleLimit { get; set; }
        public int ItemsNumberOfItemsPerPage { get; set; }

        //details settings
        public bool DetailsDisplayTitle { get; set; }

        public SocialMediaStreamService StreamSource { get; set; }
        public LightBoxType LightboxType { get; set; }

        public SocialMediaStreamThumbnailSize AlbumLevelThumbnailSize { get; set; }
        public SocialMediaStreamThumbnailSize ItemLevelThumbnailSize { get; set; }

        public bool AlbumDisplayLinkToOriginalPost { get; set; }
        public bool ItemsDisplayLinkToOriginalPost { get; set; }
        public bool DetailsDisplayLinkToOriginalPost { get; set; }



    }

}
