/*
 * Newtonsoft.Json binding targets for a Flickr photoset listing: PhotosetList wraps the set and
 * the response status, PhotosetFromList holds paging counts and the photo array, and PhotosetPhoto
 * describes one photo with its flags and sized image URLs.
 */
using System.Collections.Generic;
using System.Web;
using Newtonsoft.Json;

namespace LanraVex.Modules.LanraVexGallery.Flickr
{
    public class PhotosetList
    {
        [JsonProperty("photoset")]
        public PhotosetFromList Photoset { get; set; }

        [JsonProperty("stat")]
        public string Stat { get; set; }
    }

    public class PhotosetFromList
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("primary")]
        public string Primary { get; set; }

        [JsonProperty("owner")]
        public string Owner { get; set; }

        [JsonProperty("ownername")]
        public string Ownername { get; set; }

        /// <summary>
        /// Elements are bound as Photo, not as the PhotosetPhoto class below.
        /// </summary>
        [JsonProperty("photo")]
        public List<Photo> PhotosetPhoto { get; set; }


        /// <summary>
        /// Page is kept as a string while the other paging counts are long.
        /// </summary>
        [JsonProperty("page")]
        public string Page { get; set; }

        /// <summary>
        /// Both the per_page and perpage keys are accepted, each into its own property; whichever
        /// key the JSON lacks leaves its property at 0.
        /// </summary>
        [JsonProperty("per_page")]
        public long PerPage { get; set; }

        [JsonProperty("perpage")]
        public long Perpage { get; set; }

        [JsonProperty("pages")]
        public long Pages { get; set; }


        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("total")]
        public long Total { get; set; }
    }

    public class PhotosetPhoto {
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("secret")]
    public string Secret { get; set; }

    [JsonProperty("server")]
    public string Server { get; set; }

    [JsonProperty("farm")]
    public long Farm { get; set; }

    [JsonProperty("title")]
    public string Title { get; set; }

    /// <summary>
    /// Isprimary is a string while the other is-flags are long, so it keeps the JSON value as text.
    /// </summary>
    [JsonProperty("isprimary")]
    public string Isprimary { get; set; }

    [JsonProperty("ispublic")]
    public long Ispublic { get; set; }

    [JsonProperty("isfriend")]
    public long Isfriend { get; set; }

    [JsonProperty("isfamily")]
    public long Isfamily { get; set; }

    [JsonProperty("media")]
    public string Media { get; set; }

    [JsonProperty("media_status")]
    public string MediaStatus { get; set; }

    /// <summary>
    /// The q and l URL and size fields stay null when their keys are absent; the sizes are held as
    /// strings, not numbers.
    /// </summary>
    [JsonProperty("url_q")]
    public string UrlQ { get; set; }

    [JsonProperty("height_q")]
    public string HeightQ { get; set; }

    [JsonProperty("width_q")]
    public string WidthQ { get; set; }

    [JsonProperty("url_l")]
    public string UrlL { get; set; }

    [JsonProperty("height_l")]
    public string HeightL { get; set; }

    [JsonProperty("width_l")]
    public string WidthL { get; set; }
}

}
