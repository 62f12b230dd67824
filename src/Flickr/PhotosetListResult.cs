using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LanraVex.Modules.LanraVexGallery.Flickr
{
    /// <summary>
    /// Reply of flickr.photosets.getList (format=json):
    /// {"photosets":{"page":…, "pages":…, "perpage":…, "total":…, "photoset":[…]}, "stat":"ok"}.
    /// Only the fields the module reads are mapped.
    /// </summary>
    [Serializable]
    public class PhotosetListResult
    {
        [JsonProperty("photosets")]
        public Photosets Photosets { get; set; }
    }

    [Serializable]
    public class Photosets
    {
        [JsonProperty("photoset")]
        public List<Photoset> Photoset { get; set; }
    }

    /// <summary>
    /// One album of the list. Its title comes as {"_content": text}; the primary photo's size
    /// urls are in primary_photo_extras.
    /// </summary>
    [Serializable]
    public class Photoset
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("photos")]
        public long Photos { get; set; }

        [JsonProperty("title")]
        public PhotosetContent Title { get; set; }

        [JsonProperty("primary_photo_extras")]
        public PrimaryPhotoExtras PrimaryPhotoExtras { get; set; }
    }

    [Serializable]
    public class PhotosetContent
    {
        [JsonProperty("_content")]
        public string Content { get; set; }
    }

    /// <summary>Small (s, 240), medium (n, 320) and large (l, 1024) size of the primary photo.</summary>
    [Serializable]
    public class PrimaryPhotoExtras
    {
        [JsonProperty("url_s")]
        public string UrlS { get; set; }

        [JsonProperty("width_s")]
        public string WidthS { get; set; }

        [JsonProperty("url_n")]
        public string UrlN { get; set; }

        [JsonProperty("width_n")]
        public string WidthN { get; set; }

        [JsonProperty("url_l")]
        public string UrlL { get; set; }

        [JsonProperty("width_l")]
        public string WidthL { get; set; }
    }
}
