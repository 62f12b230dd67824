namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// Display type names of the classic gallery settings (SSSettings.DisplayType), as stored in
    /// the settings and compared as text elsewhere (e.g. the search items of the module).
    /// </summary>
    public static class DisplayType
    {
        public const string DisplayTypeChameleon = "DisplayTypeChameleon";
        public const string FilmStrip = "FilmStrip";
        public const string SlideShowWithThumbnails = "SlideShowWithThumbnails";
        public const string ImageSlider = "ImageSlider";
        public const string AudioGallery = "AudioGallery";
        public const string FirmImageRotator = "FirmImageRotator";
        public const string FullScreenSlideShow = "FullScreenSlideShow";
        public const string VideoGallery = "VideoGallery";
        public const string ArtSlideShow = "ArtSlideShow";
        public const string AdvancedSlideShow = "AdvancedSlideShow";
        public const string SlideShow3 = "SlideShow3";
        public const string SlideShow2 = "SlideShow2";
        public const string SlideShowMediaNavigator = "SlideShowMediaNavigator";
        public const string SlideShow = "SlideShow";
        public const string Portfolio = "Portfolio";
        public const string LightBox = "LightBox";
        public const string ImageViewer = "ImageViewer";
    }
}
