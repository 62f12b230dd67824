namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// Names of the video services, as GetPreferredVideoService returns them.
    /// </summary>
    public class VideoServicesStrings
    {
        public const string YouTube = "YouTube";
        public const string Vimeo = "Vimeo";
        public const string Wistia = "Wistia";
    }
}
