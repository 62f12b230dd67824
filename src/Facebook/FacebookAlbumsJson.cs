/*
 * Newtonsoft.Json mapping classes for a Facebook album listing. The root holds a data list of
 * albums and a paging block with before/after cursors and next/previous links. Each album carries
 * an id, name, photo count, link, a picture whose data gives the image URL and silhouette flag,
 * and a cover photo with its own id and a list of images.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Web;

namespace LanraVex.Modules.LanraVexGallery.Facebook
{
    [Serializable]
    public class FacebookAlbumInfo
    {
        [JsonProperty("data")]
        public List<Album> Data { get; set; }
        [JsonProperty("paging")]
        public Paging Paging { get; set; }
    }

    [Serializable]
    public class Paging
    {
        [JsonProperty("cursors")]
        public Cursors Cursors { get; set; }
        [JsonProperty("next")]
        public string Next { get; set; }
        [JsonProperty("previous")]
        public string Previous { get; set; }
    }

    [Serializable]
    public class Cursors
    {
        [JsonProperty("after")]
        public string After { get; set; }
        [JsonProperty("before")]
        public string Before { get; set; }
    }

    [Serializable]
    public class Album
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("photo_count")]
        public long PhotoCount { get; set; }
        [JsonProperty("picture")]
        public Picture Picture { get; set; }
        [JsonProperty("cover_photo")]
        public CoverPhoto CoverPhoto { get; set; }
        [JsonProperty("link")]
        public string Link { get; set; }
    }
    public class CoverPhoto
    {
        [JsonProperty("images")]
        public List<Image> Images
        {
            get;
            set;
        }
        [JsonProperty("id")]
        public string Id
        {
            get;
            set;
        }
    }
    [Serializable]
    public class Picture
    {
        [JsonProperty("data")]
        public Data Data { get; set; }
    }
    [Serializable]
    public class Data
    {
        [JsonProperty("is_silhouette")]
        public bool IsSilhouette { get; set; }
        [JsonProperty("url")]
        public string Url { get; set; }
        /// <summary>
        /// Width and Height have no JsonProperty, so Newtonsoft binds them by property name,
        /// matching JSON keys such as width and height case-insensitively.
        /// </summary>
        public int Width { get; set; }
        public int Height { get; set; }
    }

}
