/*
 * Public-field record for one thumbnail: source picture id, target width and height, resize
 * method, media type, file name and URL.
 */
namespace LanraVex.Modules.LanraVexGallery
{
    public class GravityThumbInfo
    {
        public int PictureID;
        public int Width;
        public int Height;
        public ResizeMethods Resizing;
        public string MediaType;
        public string FileName;
        public string ThumbUrl;
    }
}
