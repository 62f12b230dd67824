/*
 * Serializable data shapes for one item from a social media stream. An item carries its ID, parent
 * ID, name and picture, a list of sized images, the original post URL, optional Facebook video
 * data and the stream service it came from.
 */
using System;
using System.Collections.Generic;
using LanraVex.Modules.LanraVexGallery.FacebookVideo;

namespace LanraVex.Modules.LanraVexGallery.SocialMediaStream
{
    [Serializable]
    public class SocialStreamMedia
    {
        public string Id { get; set; }

        public string ParentId { get; set; }

        public string Name { get; set; }

        public string Picture { get; set; }

        public List<Image> Images { get; set; }

        public SocialMediaStreamService StreamService { get; set; }

        public string OriginalPostUrl { get; set; }
        public VideoData FacebookVideo { get; set; }
    }

    [Serializable]
    public class Image
    {
        /// <summary>
        /// Width and Height are long values stored beside the image Source string.
        /// </summary>
        public long Height { get; set; }

        public string Source { get; set; }

        public long Width { get; set; }
    }
}
