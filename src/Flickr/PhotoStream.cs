/*
 * Newtonsoft.Json model for a Flickr photo list response. PhotoStream holds the photos block and
 * the stat string, Photos holds the paging counts and the item list, and each Photo holds one
 * item's identifiers, visibility flags and the url, height and width fields for each size suffix.
 * The JsonProperty attributes map the lower-case JSON keys onto these properties. A key absent
 * from a response leaves its property null or 0.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Web;

namespace LanraVex.Modules.LanraVexGallery.Flickr
{
    /// <summary>
    /// Marks the type for .NET runtime serialization, so instances can be stored through
    /// serializers that require the attribute.
    /// </summary>
    [Serializable]
    public class PhotoStream
    {
        [JsonProperty("photos")]
        public Photos Photos { get; set; }

        [JsonProperty("stat")]
        public string Stat { get; set; }
    }
    [Serializable]
    public class Photos
    {
        [JsonProperty("page")]
        public long Page { get; set; }

        [JsonProperty("pages")]
        public long Pages { get; set; }

        [JsonProperty("perpage")]
        public long Perpage { get; set; }

        /// <summary>
        /// Total is a string while the paging fields are long, so a total sent either quoted or as
        /// a bare number ends up as text.
        /// </summary>
        [JsonProperty("total")]
        public string Total { get; set; }

        /// <summary>
        /// Null when the response has no photo key, so callers must check it before iterating.
        /// </summary>
        [JsonProperty("photo")]
        public List<Photo> Photo { get; set; }
    }
    [Serializable]
    public class Photo
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("owner")]
        public string Owner { get; set; }

        [JsonProperty("secret")]
        public string Secret { get; set; }

        [JsonProperty("server")]
        public string Server { get; set; }

        [JsonProperty("farm")]
        public long Farm { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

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
        /// Size values are strings here, so a caller that needs numbers has to parse HeightQ,
        /// WidthQ and the others itself.
        /// </summary>
        [JsonProperty("url_q")]
        public string UrlQ { get; set; }

        [JsonProperty("height_q")]
        public string HeightQ { get; set; }

        [JsonProperty("width_q")]
        public string WidthQ { get; set; }
        
        [JsonProperty("url_o")]
        public string UrlO { get; set; }

        [JsonProperty("height_o")]
        public string HeightO { get; set; }
        [JsonProperty("width_l")]
        public string WidthL { get; set; }
        [JsonProperty("url_l")]
        public string UrlL { get; set; }
        [JsonProperty("height_l")]
        public string HeightL { get; set; }
        [JsonProperty("width_o")]
        public string WidthO { get; set; }
        [JsonProperty("url_n")]
        public string UrlN { get; set; }
        [JsonProperty("height_n")]
        public string HeightN { get; set; }
        [JsonProperty("width_n")]
        public string WidthN { get; set; }
    }
}
