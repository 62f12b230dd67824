/*
 * Serializable record with six settable album properties; the thumbnail width is held as a string,
 * while the image count is a 64-bit long.
 */
using System;
using System.Data.SqlClient;
using DotNetNuke.Common.Utilities;


namespace LanraVex.Modules.LanraVexGallery.SocialMediaStream
{
    [Serializable()]
    public class SocialStreamAlbum
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Thumbnail { get; set; }
        public string ThumbnailWidth { get; set; }
        public long ImageCount { get; set; }
        public string OriginalPostUrl { get; set; }
    }
}
