using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LanraVex.Modules.LanraVexGallery.FacebookVideo
{
    /// <summary>
    /// Reply of the Graph API "videos" edge: {"data":[video, …], "paging":{…}}. The callers read
    /// the list as VideosData.DataList.
    /// </summary>
    [Serializable]
    public class FacebookVideosDataList
    {
        [JsonProperty("data")]
        private List<VideoData> Data
        {
            set { VideosData = new FacebookVideosData { DataList = value }; }
        }

        [JsonIgnore]
        public FacebookVideosData VideosData { get; set; }
    }

    [Serializable]
    public class FacebookVideosData
    {
        public List<VideoData> DataList { get; set; }
    }

    /// <summary>
    /// One video node, with the fields the module asks for (id, created_time, description, name,
    /// permalink_url, picture) and those it reads when present (embed_html, thumbnails).
    /// </summary>
    [Serializable]
    public class VideoData
    {
        [JsonProperty("id")]
        public string id { get; set; }

        [JsonProperty("name")]
        public string Title { get; set; }

        [JsonProperty("permalink_url")]
        public string permalink_url { get; set; }

        [JsonProperty("picture")]
        public string picture { get; set; }

        [JsonProperty("embed_html")]
        public string embed_html { get; set; }

        [JsonProperty("thumbnails")]
        public VideoThumbnails Thumbnails { get; set; }
    }

    /// <summary>The "thumbnails" edge of a video: {"data":[thumbnail, …]}.</summary>
    [Serializable]
    public class VideoThumbnails
    {
        [JsonProperty("data")]
        public List<ThumbnailsData> data { get; set; }
    }

    [Serializable]
    public class ThumbnailsData
    {
        [JsonProperty("width")]
        public int width { get; set; }

        [JsonProperty("height")]
        public int height { get; set; }

        [JsonProperty("uri")]
        public string uri { get; set; }
    }
}
