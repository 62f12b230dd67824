/*
 * Newtonsoft.Json binding targets for a Facebook album photo listing: the root pairs a page of
 * photos with paging data, and each photo carries its album, link and a list of image renditions.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Newtonsoft.Json;

namespace LanraVex.Modules.LanraVexGallery.Facebook
{
    [Serializable]
    public class FacebookAlbumPhotos
    {
        [JsonProperty("data")]
        public List<AlbumPhoto> Data { get; set; }
        [JsonProperty("paging")]
        public Paging Paging { get; set; }
    }

    [Serializable]
    public class AlbumPhoto
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("album")]
         public Album Album { get; set; }
        [JsonProperty("picture")]
         public string Picture { get; set; }
        [JsonProperty("images")]
        public List<Image> Images { get; set; }

        [JsonProperty("link")]
        public string Link { get; set; }

        /// <summary>
        /// Has no JsonProperty attribute, so it binds only a JSON key matching its own name;
        /// otherwise it stays null.
        /// </summary>
        public LanraVex.Modules.LanraVexGallery.FacebookVideo.VideoData FacebookVideo { get; set; } 
    }

    /// <summary>
    /// Height and Width are long, so any integer size in the JSON fits.
    /// </summary>
    [Serializable]
    public class Image
    {
        [JsonProperty("height")]
        public long Height { get; set; }

        [JsonProperty("source")]
        public string Source { get; set; }

        [JsonProperty("width")]
        public long Width { get; set; }
    }

}
