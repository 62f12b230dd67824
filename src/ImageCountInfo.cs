using System;

namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// Summary description for ImageCountInfo
    /// </summary>
    [Serializable]
    public class ImageCountInfo
    {
        public bool CountImage;
        public bool CountVideo;
        public bool CountAudio;

        /// <summary>
        /// All three media types are counted unless a caller turns one off.
        /// </summary>
        public ImageCountInfo()
        {
            //default to count all
            CountImage = true;
            CountVideo = true;
            CountAudio = true;
        }
    }
}
