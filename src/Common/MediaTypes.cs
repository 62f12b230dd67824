namespace LanraVex.Modules.LanraVexGallery.Common
{
    /// <summary>
    /// MediaType values of carousel items: images, external (embedded) videos and uploaded clips.
    /// </summary>
    public class MediaTypes
    {
        public const string IMAGE = "image";
        public const string VIDEO = "external";
        public const string VIDEOCLIP = "video";
    }
}
