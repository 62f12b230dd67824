/*
 * Carries a video identifier with its width and height, all as strings.
 */
using System.Web;


namespace LanraVex.Modules.LanraVexGallery
{
    public class VideoIDSize
    {
        public string videoID;
        public string videoWidth;
        public string videoHeight;
    }
}
