/*
 * Holds one gallery's display, upload, sharing and layout settings as a flat set of string
 * properties that XmlSerializer reads from and writes to a GallerySettings XML element. Each
 * public property wraps a private backing field and carries an XmlElement name, so the stored
 * element name is pinned separately from the C# identifier. On load, XmlSerializer first runs the
 * parameterless constructor, which seeds nine fields through StringTable lookups. It then assigns
 * a property for each matching child element it finds, so properties whose element is absent keep
 * the seeded value or stay null. Nothing here parses, checks or normalises a value, so every
 * reader of these settings receives raw text and has to convert it itself.
 */
using System.Xml.Serialization;

namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// The stored root element is GallerySettings, not the class name, so renaming the class leaves
    /// saved XML readable. Deserializing a document whose root element has any other name makes
    /// XmlSerializer throw InvalidOperationException rather than return a partly filled object.
    /// </summary>
    [XmlRoot(ElementName="GallerySettings")]
    public class SSSettings
    {
        /// <summary>
        /// XmlSerializer needs this public parameterless constructor and calls it before reading
        /// any element, so the assignments below act as defaults for elements missing from stored
        /// XML. Any field not assigned here starts as null. A round trip shows the effect: set
        /// JpegQuality to null, serialize, and the null property is omitted from the output;
        /// deserializing that output runs this constructor again, so JpegQuality comes back holding
        /// the StringTable value for key 555630 instead of null.
        /// </summary>
        public SSSettings()
        {
            // Each default is looked up by integer key at construction time, so the value depends
            // on what StringTable returns when the object is built, not when the class is loaded.
            // Every line assigns a different field, so reordering these lines changes nothing.
            _chameleonResponsiveImageWidth = StringTable.Get(112598);
            // Seeded separately from the width above; nothing in this class ties the two values
            // together, so a stored width without a stored height leaves this default in place.
            _chameleonResponsiveImageHeight = StringTable.Get(112608);
            // The quality is kept as text under its own key; any conversion to a number happens in
            // code that reads JpegQuality.
            _jpegQuality = StringTable.Get(555630);
            _addedSpaceColor = StringTable.Get(111978);
            // This line, the ImportedModule line and the NewThumbnails line all pass key 111964,
            // so those three fields start from the same lookup rather than from separate keys.
            _enableWebpImages = StringTable.Get(111964);
            // WebP quality uses key 555638, a different key from JpegQuality, so the two formats
            // get independent starting values.
            _webpImageQuality = StringTable.Get(555638);
            // Shares key 111964 with EnableWebpImages and NewThumbnails; changing the default for
            // one of the three by editing that key changes all of them.
            _importedModule = StringTable.Get(111964);
            // The only default drawn from key 555646; a stored HeightReferencesWidth element
            // overwrites it after construction.
            _heightReferencesWidth = StringTable.Get(555646);
            // Last of the three assignments that share key 111964.
            _newThumbnails = StringTable.Get(111964);
        }

        /// <summary>
        /// XmlSerializer writes and reads only public read/write members, so this private field
        /// reaches the XML only through the GalleryID property below. It is null whenever the
        /// GalleryID element is missing, because the constructor does not seed it.
        /// </summary>
        private string _galleryID;
        /// <summary>
        /// The ElementName string, not the property name, is what must match the stored XML.
        /// Renaming the property keeps old files readable, but changing this string means existing
        /// GalleryID elements no longer match; XmlSerializer skips unmatched elements without an
        /// error, so the value silently becomes null.
        /// </summary>
        [XmlElement(ElementName = "GalleryID")]
        public string GalleryID { get => _galleryID; set => _galleryID = value; }

        private string _categoryID;
        /// <summary>
        /// CategoryID is held as text with no check for a numeric form or for emptiness. An empty
        /// stored element such as &lt;CategoryID/&gt; yields an empty string, not null, so callers
        /// that test only for null will see "" pass through.
        /// </summary>
        [XmlElement(ElementName = "CategoryID")]
        public string CategoryID { get => _categoryID; set => _categoryID = value; }

        private string _displayType;
        /// <summary>
        /// DisplayType is free text; whatever values select a layout are compared by the code that
        /// reads it, and an unrecognised value is stored here unchanged.
        /// </summary>
        [XmlElement(ElementName = "DisplayType")]
        public string DisplayType { get => _displayType; set => _displayType = value; }

        private string _lightboxType;
        [XmlElement(ElementName = "LightboxType")]
        public string LightboxType { get => _lightboxType; set => _lightboxType = value; }

        private string _lightboxTitle;
        [XmlElement(ElementName = "LightboxTitle")]
        public string LightboxTitle { get => _lightboxTitle; set => _lightboxTitle = value; }

        private string _lightboxOpacity;
        /// <summary>
        /// Opacity is stored as a string, so a value such as 0.5 depends on how the reading code
        /// parses decimals; nothing here fixes a culture or a range.
        /// </summary>
        [XmlElement(ElementName = "LightboxOpacity")]
        public string LightboxOpacity { get => _lightboxOpacity; set => _lightboxOpacity = value; }

        private string _lightboxPadding;
        [XmlElement(ElementName = "LightboxPadding")]
        public string LightboxPadding { get => _lightboxPadding; set => _lightboxPadding = value; }

        private string _lightBoxSSAP;
        [XmlElement(ElementName = "LightBoxSSAP")]
        public string LightBoxSSAP { get => _lightBoxSSAP; set => _lightBoxSSAP = value; }

        private string _lightboxShowFullscreen;
        [XmlElement(ElementName = "LightboxShowFullscreen")]
        public string LightboxShowFullscreen { get => _lightboxShowFullscreen; set => _lightboxShowFullscreen = value; }

        private string _lightboxAnimationSpeed;
        [XmlElement(ElementName = "LightboxAnimationSpeed")]
        public string LightboxAnimationSpeed { get => _lightboxAnimationSpeed; set => _lightboxAnimationSpeed = value; }

        private string _ebnableUserUpload;
        /// <summary>
        /// The element name EbnableUserUpload has to be kept exactly as written, letter for letter
        /// and in the same case, because XML element matching is exact; an element stored under any
        /// other spelling would leave this property null.
        /// </summary>
        [XmlElement(ElementName = "EbnableUserUpload")]
        public string EbnableUserUpload { get => _ebnableUserUpload; set => _ebnableUserUpload = value; }

        private string _sstn4TitlePosition;
        [XmlElement(ElementName = "SSTN4TitlePosition")]
        public string SSTN4TitlePosition { get => _sstn4TitlePosition; set => _sstn4TitlePosition = value; }

        private string _rolesToUpload;
        /// <summary>
        /// RolesToUpload holds one string; if it carries several roles, the separator and splitting
        /// belong to the code that reads it, since this property never splits or trims.
        /// </summary>
        [XmlElement(ElementName = "RolesToUpload")]
        public string RolesToUpload { get => _rolesToUpload; set => _rolesToUpload = value; }

        private string _uploadImages;
        [XmlElement(ElementName = "UploadImages")]
        public string UploadImages { get => _uploadImages; set => _uploadImages = value; }

        private string _uploadVideo;
        [XmlElement(ElementName = "UploadVideo")]
        public string UploadVideo { get => _uploadVideo; set => _uploadVideo = value; }

        private string _showEnterUrl;
        [XmlElement(ElementName = "ShowEnterUrl")]
        public string ShowEnterUrl { get => _showEnterUrl; set => _showEnterUrl = value; }

        private string _lightboxFullscreenTheme;
        [XmlElement(ElementName = "LightboxFullscreenTheme")]
        public string LightboxFullscreenTheme { get => _lightboxFullscreenTheme; set => _lightboxFullscreenTheme = value; }

        private string _portfolioShowFullscreen;
        [XmlElement(ElementName = "PortfolioShowFullscreen")]
        public string PortfolioShowFullscreen { get => _portfolioShowFullscreen; set => _portfolioShowFullscreen = value; }

        private string _uploadAudio;
        [XmlElement(ElementName = "UploadAudio")]
        public string UploadAudio { get => _uploadAudio; set => _uploadAudio = value; }

        private string _approveMedia;
        [XmlElement(ElementName = "ApproveMedia")]
        public string ApproveMedia { get => _approveMedia; set => _approveMedia = value; }

        private string _downloadRoles;
        /// <summary>
        /// DownloadRoles is a single string like RolesToUpload and is stored independently of it,
        /// so upload and download roles can differ.
        /// </summary>
        [XmlElement(ElementName = "DownloadRoles")]
        public string DownloadRoles { get => _downloadRoles; set => _downloadRoles = value; }

        private string _useViewAsDownload;
        [XmlElement(ElementName = "UseViewAsDownload")]
        public string UseViewAsDownload { get => _useViewAsDownload; set => _useViewAsDownload = value; }

        private string _showDownloadLink;
        [XmlElement(ElementName = "ShowDownloadLink")]
        public string ShowDownloadLink { get => _showDownloadLink; set => _showDownloadLink = value; }

        private string _portfolioFullscreenTheme;
        [XmlElement(ElementName = "PortfolioFullscreenTheme")]
        public string PortfolioFullscreenTheme { get => _portfolioFullscreenTheme; set => _portfolioFullscreenTheme = value; }

        private string _portfolioMenuType;
        [XmlElement(ElementName = "PortfolioMenuType")]
        public string PortfolioMenuType { get => _portfolioMenuType; set => _portfolioMenuType = value; }

        private string _portfolioShowArrows;
        [XmlElement(ElementName = "PortfolioShowArrows")]
        public string PortfolioShowArrows { get => _portfolioShowArrows; set => _portfolioShowArrows = value; }

        private string _portfolioAutoHideArrows;
        [XmlElement(ElementName = "PortfolioAutoHideArrows")]
        public string PortfolioAutoHideArrows { get => _portfolioAutoHideArrows; set => _portfolioAutoHideArrows = value; }

        private string _portfolioDisplayTitle;
        [XmlElement(ElementName = "PortfolioDisplayTitle")]
        public string PortfolioDisplayTitle { get => _portfolioDisplayTitle; set => _portfolioDisplayTitle = value; }

        private string _overlayGallery;
        [XmlElement(ElementName = "OverlayGallery")]
        public string OverlayGallery { get => _overlayGallery; set => _overlayGallery = value; }

        private string _protfolioDDMFile;
        /// <summary>
        /// The element name ProtfolioDDMFile is spelled differently from the neighbouring Portfolio
        /// elements and must stay exactly as written; a text search for "Portfolio" will not find
        /// it.
        /// </summary>
        [XmlElement(ElementName = "ProtfolioDDMFile")]
        public string ProtfolioDDMFile { get => _protfolioDDMFile; set => _protfolioDDMFile = value; }

        private string _portfolioArrowFile;
        /// <summary>
        /// PortfolioArrowFile stores a file reference as plain text; nothing here checks that the
        /// file exists.
        /// </summary>
        [XmlElement(ElementName = "PortfolioArrowFile")]
        public string PortfolioArrowFile { get => _portfolioArrowFile; set => _portfolioArrowFile = value; }

        private string _lightboxFullscreenShowNavigation;
        [XmlElement(ElementName = "LightboxFullscreenShowNavigation")]
        public string LightboxFullscreenShowNavigation { get => _lightboxFullscreenShowNavigation; set => _lightboxFullscreenShowNavigation = value; }

        private string _imageCarouselArrows;
        [XmlElement(ElementName = "ImageCarouselArrows")]
        public string ImageCarouselArrows { get => _imageCarouselArrows; set => _imageCarouselArrows = value; }

        private string _integrateBlog;
        [XmlElement(ElementName = "IntegrateBlog")]
        public string IntegrateBlog { get => _integrateBlog; set => _integrateBlog = value; }

        private string _uploadResize;
        /// <summary>
        /// UploadResize is separate from the width and height that follow; setting it does not fill
        /// them in, and they stay null unless their own elements are stored.
        /// </summary>
        [XmlElement(ElementName = "UploadResize")]
        public string UploadResize { get => _uploadResize; set => _uploadResize = value; }

        private string _uploadResizeWidth;
        /// <summary>
        /// UploadResizeWidth and UploadResizeHeight are text, so code that parses them has to
        /// handle null, "" and non-numeric input itself.
        /// </summary>
        [XmlElement(ElementName = "UploadResizeWidth")]
        public string UploadResizeWidth { get => _uploadResizeWidth; set => _uploadResizeWidth = value; }

        private string _uploadResizeHeight;
        [XmlElement(ElementName = "UploadResizeHeight")]
        public string UploadResizeHeight { get => _uploadResizeHeight; set => _uploadResizeHeight = value; }

        private string _lightBoxSlideShow;
        [XmlElement(ElementName = "LightBoxSlideShow")]
        public string LightBoxSlideShow { get => _lightBoxSlideShow; set => _lightBoxSlideShow = value; }

        private string _lightBoxSlideShowInterval;
        /// <summary>
        /// The interval is stored as text with no unit attached here; the code that reads
        /// LightBoxSlideShowInterval decides how to interpret it.
        /// </summary>
        [XmlElement(ElementName = "LightBoxSlideShowInterval")]
        public string LightBoxSlideShowInterval { get => _lightBoxSlideShowInterval; set => _lightBoxSlideShowInterval = value; }

        private string _queryString;
        /// <summary>
        /// QueryString is stored verbatim; XmlSerializer escapes characters such as &amp; and &lt;
        /// when writing and restores them when reading, so the text comes back exactly as set.
        /// </summary>
        [XmlElement(ElementName = "QueryString")]
        public string QueryString { get => _queryString; set => _queryString = value; }

        private string _storedSizeX;
        /// <summary>
        /// StoredSizeX and StoredSizeY are independent strings; nothing keeps them in step or
        /// derives one from the other.
        /// </summary>
        [XmlElement(ElementName = "StoredSizeX")]
        public string StoredSizeX { get => _storedSizeX; set => _storedSizeX = value; }

        private string _storedSizeY;
        [XmlElement(ElementName = "StoredSizeY")]
        public string StoredSizeY { get => _storedSizeY; set => _storedSizeY = value; }

        private string _showTitle;
        [XmlElement(ElementName = "ShowTitle")]
        public string ShowTitle { get => _showTitle; set => _showTitle = value; }

        private string _showDescription;
        [XmlElement(ElementName = "ShowDescription")]
        public string ShowDescription { get => _showDescription; set => _showDescription = value; }

        private string _showMediaTitle;
        [XmlElement(ElementName = "ShowMediaTitle")]
        public string ShowMediaTitle { get => _showMediaTitle; set => _showMediaTitle = value; }

        private string _showMediaDescription;
        [XmlElement(ElementName = "ShowMediaDescription")]
        public string ShowMediaDescription { get => _showMediaDescription; set => _showMediaDescription = value; }

        private string _includejQuery;
        /// <summary>
        /// The element names IncludejQuery and OverrideJquery use different capitalisation; each
        /// must match its own attribute exactly, so copying one spelling onto the other would break
        /// loading of stored values.
        /// </summary>
        [XmlElement(ElementName = "IncludejQuery")]
        public string IncludejQuery { get => _includejQuery; set => _includejQuery = value; }

        private string _overrideJquery;
        [XmlElement(ElementName = "OverrideJquery")]
        public string OverrideJquery { get => _overrideJquery; set => _overrideJquery = value; }

        private string _showMediaTitleThumbnail;
        [XmlElement(ElementName = "ShowMediaTitleThumbnail")]
        public string ShowMediaTitleThumbnail { get => _showMediaTitleThumbnail; set => _showMediaTitleThumbnail = value; }

        private string _showMediaDescriptionThumbnail;
        [XmlElement(ElementName = "ShowMediaDescriptionThumbnail")]
        public string ShowMediaDescriptionThumbnail { get => _showMediaDescriptionThumbnail; set => _showMediaDescriptionThumbnail = value; }

        private string _openMediaUrl;
        [XmlElement(ElementName = "OpenMediaUrl")]
        public string OpenMediaUrl { get => _openMediaUrl; set => _openMediaUrl = value; }

        private string _newWindow;
        [XmlElement(ElementName = "NewWindow")]
        public string NewWindow { get => _newWindow; set => _newWindow = value; }

        private string _assInterval;
        /// <summary>
        /// The ASSInterval element is written in capitals and must be stored under exactly that
        /// name to be read.
        /// </summary>
        [XmlElement(ElementName = "ASSInterval")]
        public string ASSInterval { get => _assInterval; set => _assInterval = value; }

        private string _portfolioRandomNumber;
        /// <summary>
        /// PortfolioRandomNumber stores text; any numeric meaning is up to its readers.
        /// </summary>
        [XmlElement(ElementName = "PortfolioRandomNumber")]
        public string PortfolioRandomNumber { get => _portfolioRandomNumber; set => _portfolioRandomNumber = value; }

        private string _randomizeMedia;
        [XmlElement(ElementName = "RandomizeMedia")]
        public string RandomizeMedia { get => _randomizeMedia; set => _randomizeMedia = value; }

        private string _smartCrop;
        [XmlElement(ElementName = "SmartCrop")]
        public string SmartCrop { get => _smartCrop; set => _smartCrop = value; }

        private string _showPanel;
        [XmlElement(ElementName = "ShowPanel")]
        public string ShowPanel { get => _showPanel; set => _showPanel = value; }

        private string _filmStrip;
        [XmlElement(ElementName = "FilmStrip")]
        public string FilmStrip { get => _filmStrip; set => _filmStrip = value; }

        private string _filmStripSize;
        /// <summary>
        /// FilmStripSize is kept apart from the FilmStrip element above, so one can be present in
        /// stored XML without the other.
        /// </summary>
        [XmlElement(ElementName = "FilmStripSize")]
        public string FilmStripSize { get => _filmStripSize; set => _filmStripSize = value; }

        private string _ssImageWidth;
        /// <summary>
        /// SSImageWidth and SSImageHeight are plain strings; any aspect ratio between them is not
        /// enforced here.
        /// </summary>
        [XmlElement(ElementName = "SSImageWidth")]
        public string SSImageWidth { get => _ssImageWidth; set => _ssImageWidth = value; }

        private string _ssImageHeight;
        [XmlElement(ElementName = "SSImageHeight")]
        public string SSImageHeight { get => _ssImageHeight; set => _ssImageHeight = value; }

        private string _ssImageWidthResponsive;
        /// <summary>
        /// The Responsive variants are separate elements from SSImageWidth and SSImageHeight;
        /// setting one pair never changes the other, so both pairs must be stored if both are
        /// needed.
        /// </summary>
        [XmlElement(ElementName = "SSImageWidthResponsive")]
        public string SSImageWidthResponsive { get => _ssImageWidthResponsive; set => _ssImageWidthResponsive = value; }

        private string _ssImageHeightResponsive;
        [XmlElement(ElementName = "SSImageHeightResponsive")]
        public string SSImageHeightResponsive { get => _ssImageHeightResponsive; set => _ssImageHeightResponsive = value; }

        private string _ssThumbImageWidth;
        /// <summary>
        /// Thumbnail width and height are kept separate from the main SSImage sizes above and start
        /// as null.
        /// </summary>
        [XmlElement(ElementName = "SSThumbImageWidth")]
        public string SSThumbImageWidth { get => _ssThumbImageWidth; set => _ssThumbImageWidth = value; }

        private string _ssThumbImageHeight;
        [XmlElement(ElementName = "SSThumbImageHeight")]
        public string SSThumbImageHeight { get => _ssThumbImageHeight; set => _ssThumbImageHeight = value; }

        private string _sliderTransition;
        [XmlElement(ElementName = "SliderTransition")]
        public string SliderTransition { get => _sliderTransition; set => _sliderTransition = value; }

        private string _sliderEffect;
        [XmlElement(ElementName = "SliderEffect")]
        public string SliderEffect { get => _sliderEffect; set => _sliderEffect = value; }

        private string _ssAutoSlide;
        [XmlElement(ElementName = "SSAutoSlide")]
        public string SSAutoSlide { get => _ssAutoSlide; set => _ssAutoSlide = value; }

        private string _ssAutoSlidePause;
        /// <summary>
        /// SSAutoSlidePause, SSAutoSlideRandom and SSAutoStartRandom are independent elements; none
        /// of them is derived from SSAutoSlide.
        /// </summary>
        [XmlElement(ElementName = "SSAutoSlidePause")]
        public string SSAutoSlidePause { get => _ssAutoSlidePause; set => _ssAutoSlidePause = value; }

        private string _ssAutoSlideRandom;
        [XmlElement(ElementName = "SSAutoSlideRandom")]
        public string SSAutoSlideRandom { get => _ssAutoSlideRandom; set => _ssAutoSlideRandom = value; }

        private string _ssAutoStartRandom;
        [XmlElement(ElementName = "SSAutoStartRandom")]
        public string SSAutoStartRandom { get => _ssAutoStartRandom; set => _ssAutoStartRandom = value; }

        private string _ssCSSFile;
        /// <summary>
        /// SSCSSFile holds a file reference as text, the same as TGCSSFile and VGCSSFile further
        /// down; each is read from its own element.
        /// </summary>
        [XmlElement(ElementName = "SSCSSFile")]
        public string SSCSSFile { get => _ssCSSFile; set => _ssCSSFile = value; }

        private string _overlayPosition;
        [XmlElement(ElementName = "OverlayPosition")]
        public string OverlayPosition { get => _overlayPosition; set => _overlayPosition = value; }

        private string _overlaySize;
        [XmlElement(ElementName = "OverlaySize")]
        public string OverlaySize { get => _overlaySize; set => _overlaySize = value; }

        private string _overlayOpacity;
        /// <summary>
        /// OverlayOpacity, like LightboxOpacity, is text whose parsing and range are left to the
        /// reader.
        /// </summary>
        [XmlElement(ElementName = "OverlayOpacity")]
        public string OverlayOpacity { get => _overlayOpacity; set => _overlayOpacity = value; }

        private string _overlayTextColor;
        [XmlElement(ElementName = "OverlayTextColor")]
        public string OverlayTextColor { get => _overlayTextColor; set => _overlayTextColor = value; }

        private string _overlayColor;
        /// <summary>
        /// OverlayColor and OverlayTextColor are separate strings; no colour format is checked
        /// here.
        /// </summary>
        [XmlElement(ElementName = "OverlayColor")]
        public string OverlayColor { get => _overlayColor; set => _overlayColor = value; }

        private string _thumbnailPosition;
        [XmlElement(ElementName = "ThumbnailPosition")]
        public string ThumbnailPosition { get => _thumbnailPosition; set => _thumbnailPosition = value; }

        private string _sstnProportionally;
        [XmlElement(ElementName = "SSTNProportionally")]
        public string SSTNProportionally { get => _sstnProportionally; set => _sstnProportionally = value; }

        private string _transitionInterval;
        /// <summary>
        /// TransitionInterval and TransitionSpeed are stored side by side but not related by any
        /// code in this class.
        /// </summary>
        [XmlElement(ElementName = "TransitionInterval")]
        public string TransitionInterval { get => _transitionInterval; set => _transitionInterval = value; }

        private string _transitionSpeed;
        [XmlElement(ElementName = "TransitionSpeed")]
        public string TransitionSpeed { get => _transitionSpeed; set => _transitionSpeed = value; }

        private string _borderSize;
        [XmlElement(ElementName = "BorderSize")]
        public string BorderSize { get => _borderSize; set => _borderSize = value; }

        private string _borderColor;
        [XmlElement(ElementName = "BorderColor")]
        public string BorderColor { get => _borderColor; set => _borderColor = value; }

        private string _pagingVisible;
        [XmlElement(ElementName = "PagingVisible")]
        public string PagingVisible { get => _pagingVisible; set => _pagingVisible = value; }

        private string _tgColumns;
        /// <summary>
        /// TGColumns is text, so a value of "0", "" or null reaches any caller that divides by the
        /// column count unchanged.
        /// </summary>
        [XmlElement(ElementName = "TGColumns")]
        public string TGColumns { get => _tgColumns; set => _tgColumns = value; }

        private string _tgImageWidth;
        [XmlElement(ElementName = "TGImageWidth")]
        public string TGImageWidth { get => _tgImageWidth; set => _tgImageWidth = value; }

        private string _tgImageHeight;
        [XmlElement(ElementName = "TGImageHeight")]
        public string TGImageHeight { get => _tgImageHeight; set => _tgImageHeight = value; }

        private string _tgItemsPerPage;
        /// <summary>
        /// TGItemsPerPage is stored as text with no lower bound; readers must cope with zero or
        /// missing values.
        /// </summary>
        [XmlElement(ElementName = "TGItemsPerPage")]
        public string TGItemsPerPage { get => _tgItemsPerPage; set => _tgItemsPerPage = value; }

        private string _tgCSSFile;
        [XmlElement(ElementName = "TGCSSFile")]
        public string TGCSSFile { get => _tgCSSFile; set => _tgCSSFile = value; }

        private string _preloaderType;
        [XmlElement(ElementName = "PreloaderType")]
        public string PreloaderType { get => _preloaderType; set => _preloaderType = value; }

        private string _displayNestedGalleries;
        /// <summary>
        /// DisplayNestedGalleries is one element; the NG settings below are stored whether or not
        /// it is set.
        /// </summary>
        [XmlElement(ElementName = "DisplayNestedGalleries")]
        public string DisplayNestedGalleries { get => _displayNestedGalleries; set => _displayNestedGalleries = value; }

        private string _ngShowName;
        [XmlElement(ElementName = "NGShowName")]
        public string NGShowName { get => _ngShowName; set => _ngShowName = value; }

        private string _ngCatShowName;
        [XmlElement(ElementName = "NGCatShowName")]
        public string NGCatShowName { get => _ngCatShowName; set => _ngCatShowName = value; }

        private string _ngThumbWidth;
        /// <summary>
        /// NGThumbWidth and NGThumbHeight are separate from NGCategoryThumbWidth and
        /// NGCategroyThumbHeight, so gallery and category thumbnails keep independent sizes.
        /// </summary>
        [XmlElement(ElementName = "NGThumbWidth")]
        public string NGThumbWidth { get => _ngThumbWidth; set => _ngThumbWidth = value; }

        private string _ngCatResizeProportionally;
        [XmlElement(ElementName = "NGCatResizeProportionally")]
        public string NGCatResizeProportionally { get => _ngCatResizeProportionally; set => _ngCatResizeProportionally = value; }

        private string _ngGalResizeProportionally;
        [XmlElement(ElementName = "NGGalResizeProportionally")]
        public string NGGalResizeProportionally { get => _ngGalResizeProportionally; set => _ngGalResizeProportionally = value; }

        private string _ngColumns;
        [XmlElement(ElementName = "NGColumns")]
        public string NGColumns { get => _ngColumns; set => _ngColumns = value; }

        private string _ngThumbHeight;
        [XmlElement(ElementName = "NGThumbHeight")]
        public string NGThumbHeight { get => _ngThumbHeight; set => _ngThumbHeight = value; }

        private string _ngCategoryThumbWidth;
        [XmlElement(ElementName = "NGCategoryThumbWidth")]
        public string NGCategoryThumbWidth { get => _ngCategoryThumbWidth; set => _ngCategoryThumbWidth = value; }

        private string _ngCategoryColumns;
        [XmlElement(ElementName = "NGCategoryColumns")]
        public string NGCategoryColumns { get => _ngCategoryColumns; set => _ngCategoryColumns = value; }

        private string _ngCategroyThumbHeight;
        /// <summary>
        /// The element name NGCategroyThumbHeight must keep exactly this spelling; a search for
        /// "Category" will miss it, and an element saved under a different spelling will not
        /// populate it.
        /// </summary>
        [XmlElement(ElementName = "NGCategroyThumbHeight")]
        public string NGCategroyThumbHeight { get => _ngCategroyThumbHeight; set => _ngCategroyThumbHeight = value; }

        private string _ngShowdescription;
        /// <summary>
        /// NGShowdescription and NGCatShowdescription use a lowercase d in their element names, and
        /// XML matching is case-sensitive, so an element written as NGShowDescription would be
        /// skipped.
        /// </summary>
        [XmlElement(ElementName = "NGShowdescription")]
        public string NGShowdescription { get => _ngShowdescription; set => _ngShowdescription = value; }

        private string _ngCatShowdescription;
        [XmlElement(ElementName = "NGCatShowdescription")]
        public string NGCatShowdescription { get => _ngCatShowdescription; set => _ngCatShowdescription = value; }

        private string _nestedCategory;
        [XmlElement(ElementName = "NestedCategory")]
        public string NestedCategory { get => _nestedCategory; set => _nestedCategory = value; }

        private string _ngListOfCategories;
        /// <summary>
        /// NGListOfCategories is a single string; any list inside it is split by its readers, not
        /// here.
        /// </summary>
        [XmlElement(ElementName = "NGListOfCategories")]
        public string NGListOfCategories { get => _ngListOfCategories; set => _ngListOfCategories = value; }

        private string _ngShowAllCategories;
        [XmlElement(ElementName = "NGShowAllCategories")]
        public string NGShowAllCategories { get => _ngShowAllCategories; set => _ngShowAllCategories = value; }

        private string _ngGalleriesToShow;
        /// <summary>
        /// NGGalleriesToShow and NGCategoriesToShow are stored independently of NGShowAllGalleries
        /// and NGShowAllCategories; this class does not reconcile a show-all flag with an explicit
        /// list.
        /// </summary>
        [XmlElement(ElementName = "NGGalleriesToShow")]
        public string NGGalleriesToShow { get => _ngGalleriesToShow; set => _ngGalleriesToShow = value; }

        private string _ngCategoriesToShow;
        [XmlElement(ElementName = "NGCategoriesToShow")]
        public string NGCategoriesToShow { get => _ngCategoriesToShow; set => _ngCategoriesToShow = value; }

        private string _ngShowAllGalleries;
        [XmlElement(ElementName = "NGShowAllGalleries")]
        public string NGShowAllGalleries { get => _ngShowAllGalleries; set => _ngShowAllGalleries = value; }

        private string _ngCategoryItems;
        [XmlElement(ElementName = "NGCategoryItems")]
        public string NGCategoryItems { get => _ngCategoryItems; set => _ngCategoryItems = value; }

        private string _tgSmartResize;
        /// <summary>
        /// TGSmartResize is a different element from SmartCrop above and is read separately.
        /// </summary>
        [XmlElement(ElementName = "TGSmartResize")]
        public string TGSmartResize { get => _tgSmartResize; set => _tgSmartResize = value; }

        private string _lightboxDescription;
        [XmlElement(ElementName = "LightboxDescription")]
        public string LightboxDescription { get => _lightboxDescription; set => _lightboxDescription = value; }

        private string _vgColumns;
        [XmlElement(ElementName = "VGColumns")]
        public string VGColumns { get => _vgColumns; set => _vgColumns = value; }

        private string _vgNumOfColumns;
        /// <summary>
        /// VGColumns and VGNumOfColumns are two distinct elements; this class does not make one
        /// follow the other.
        /// </summary>
        [XmlElement(ElementName = "VGNumOfColumns")]
        public string VGNumOfColumns { get => _vgNumOfColumns; set => _vgNumOfColumns = value; }

        private string _vgCSSFile;
        [XmlElement(ElementName = "VGCSSFile")]
        public string VGCSSFile { get => _vgCSSFile; set => _vgCSSFile = value; }

        private string _vgSkin;
        [XmlElement(ElementName = "VGSkin")]
        public string VGSkin { get => _vgSkin; set => _vgSkin = value; }

        private string _infoButton;
        [XmlElement(ElementName = "InfoButton")]
        public string InfoButton { get => _infoButton; set => _infoButton = value; }

        private string _startPhoto;
        [XmlElement(ElementName = "StartPhoto")]
        public string StartPhoto { get => _startPhoto; set => _startPhoto = value; }

        private string _playOnLoad;
        [XmlElement(ElementName = "PlayOnLoad")]
        public string PlayOnLoad { get => _playOnLoad; set => _playOnLoad = value; }

        private string _initialVolume;
        /// <summary>
        /// InitialVolume is stored apart from AudioVolume further down; each comes from its own
        /// element.
        /// </summary>
        [XmlElement(ElementName = "InitialVolume")]
        public string InitialVolume { get => _initialVolume; set => _initialVolume = value; }

        private string _allowFullscren;
        /// <summary>
        /// The AllowFullscren element name must be matched exactly as written for stored values to
        /// load.
        /// </summary>
        [XmlElement(ElementName = "AllowFullscren")]
        public string AllowFullscren { get => _allowFullscren; set => _allowFullscren = value; }

        private string _embed;
        [XmlElement(ElementName = "Embed")]
        public string Embed { get => _embed; set => _embed = value; }

        private string _generateLink;
        [XmlElement(ElementName = "GenerateLink")]
        public string GenerateLink { get => _generateLink; set => _generateLink = value; }

        private string _mainGallery;
        [XmlElement(ElementName = "MainGallery")]
        public string MainGallery { get => _mainGallery; set => _mainGallery = value; }

        private string _showCategory;
        [XmlElement(ElementName = "ShowCategory")]
        public string ShowCategory { get => _showCategory; set => _showCategory = value; }

        private string _flashGalTheme;
        [XmlElement(ElementName = "FlashGalTheme")]
        public string FlashGalTheme { get => _flashGalTheme; set => _flashGalTheme = value; }

        private string _agNumberOfColumns;
        [XmlElement(ElementName = "AGNumberOfColumns")]
        public string AGNumberOfColumns { get => _agNumberOfColumns; set => _agNumberOfColumns = value; }

        private string _audioVolume;
        [XmlElement(ElementName = "AudioVolume")]
        public string AudioVolume { get => _audioVolume; set => _audioVolume = value; }

        private string _audioPlayOnLoad;
        [XmlElement(ElementName = "AudioPlayOnLoad")]
        public string AudioPlayOnLoad { get => _audioPlayOnLoad; set => _audioPlayOnLoad = value; }

        private string _tooltipPosition;
        [XmlElement(ElementName = "TooltipPosition")]
        public string TooltipPosition { get => _tooltipPosition; set => _tooltipPosition = value; }

        private string _targetPosition;
        [XmlElement(ElementName = "TargetPosition")]
        public string TargetPosition { get => _targetPosition; set => _targetPosition = value; }

        private string _showEffect;
        [XmlElement(ElementName = "ShowEffect")]
        public string ShowEffect { get => _showEffect; set => _showEffect = value; }

        private string _showEffectDuration;
        [XmlElement(ElementName = "ShowEffectDuration")]
        public string ShowEffectDuration { get => _showEffectDuration; set => _showEffectDuration = value; }

        private string _hideEffect;
        [XmlElement(ElementName = "HideEffect")]
        public string HideEffect { get => _hideEffect; set => _hideEffect = value; }

        private string _hideEffectDuration;
        [XmlElement(ElementName = "HideEffectDuration")]
        public string HideEffectDuration { get => _hideEffectDuration; set => _hideEffectDuration = value; }

        private string _tooltipBorder;
        [XmlElement(ElementName = "TooltipBorder")]
        public string TooltipBorder { get => _tooltipBorder; set => _tooltipBorder = value; }

        private string _tooltipRadius;
        [XmlElement(ElementName = "TooltipRadius")]
        public string TooltipRadius { get => _tooltipRadius; set => _tooltipRadius = value; }

        private string _tooltipTheme;
        [XmlElement(ElementName = "TooltipTheme")]
        public string TooltipTheme { get => _tooltipTheme; set => _tooltipTheme = value; }

        private string _version;
        /// <summary>
        /// Version is an ordinary child element like the rest, not an attribute or a schema marker;
        /// nothing here compares it, and it is null when the element is absent.
        /// </summary>
        [XmlElement(ElementName = "Version")]
        public string Version { get => _version; set => _version = value; }

        private string _mediaSorting;
        /// <summary>
        /// MediaSorting and MediaSortingAscType are independent strings; the sort itself is
        /// performed by code that reads them.
        /// </summary>
        [XmlElement(ElementName = "MediaSorting")]
        public string MediaSorting { get => _mediaSorting; set => _mediaSorting = value; }

        private string _mediaSortingAscType;
        [XmlElement(ElementName = "MediaSortingAscType")]
        public string MediaSortingAscType { get => _mediaSortingAscType; set => _mediaSortingAscType = value; }

        private string _useFlowPlayer;
        [XmlElement(ElementName = "UseFlowPlayer")]
        public string UseFlowPlayer { get => _useFlowPlayer; set => _useFlowPlayer = value; }

        private string _showToolTips;
        [XmlElement(ElementName = "ShowToolTips")]
        public string ShowToolTips { get => _showToolTips; set => _showToolTips = value; }

        private string _showGalleriesByUser;
        [XmlElement(ElementName = "ShowGalleriesByUser")]
        public string ShowGalleriesByUser { get => _showGalleriesByUser; set => _showGalleriesByUser = value; }

        private string _showAllUserImages;
        [XmlElement(ElementName = "ShowAllUserImages")]
        public string ShowAllUserImages { get => _showAllUserImages; set => _showAllUserImages = value; }

        private string _userImagesDisplayMode;
        [XmlElement(ElementName = "UserImagesDisplayMode")]
        public string UserImagesDisplayMode { get => _userImagesDisplayMode; set => _userImagesDisplayMode = value; }

        private string _showGalleryOwner;
        [XmlElement(ElementName = "ShowGalleryOwner")]
        public string ShowGalleryOwner { get => _showGalleryOwner; set => _showGalleryOwner = value; }

        private string _repeatDirection;
        [XmlElement(ElementName = "RepeatDirection")]
        public string RepeatDirection { get => _repeatDirection; set => _repeatDirection = value; }

        private string _imageStretch;
        [XmlElement(ElementName = "ImageStretch")]
        public string ImageStretch { get => _imageStretch; set => _imageStretch = value; }

        private string _lightboxSelection;
        [XmlElement(ElementName = "LightboxSelection")]
        public string LightboxSelection { get => _lightboxSelection; set => _lightboxSelection = value; }

        private string _socialMediaBoxItemPanel;
        /// <summary>
        /// The socialMediaBox properties and elements start with a lowercase letter; the stored
        /// element names must match that case exactly.
        /// </summary>
        [XmlElement(ElementName = "socialMediaBoxItemPanel")]
        public string socialMediaBoxItemPanel { get => _socialMediaBoxItemPanel; set => _socialMediaBoxItemPanel = value; }

        private string _socialMediaBoxShowComments;
        [XmlElement(ElementName = "socialMediaBoxShowComments")]
        public string socialMediaBoxShowComments { get => _socialMediaBoxShowComments; set => _socialMediaBoxShowComments = value; }

        private string _socialMediaBoxShowRating;
        [XmlElement(ElementName = "socialMediaBoxShowRating")]
        public string socialMediaBoxShowRating { get => _socialMediaBoxShowRating; set => _socialMediaBoxShowRating = value; }

        private string _socialMediaBoxShowSocialSharing;
        [XmlElement(ElementName = "socialMediaBoxShowSocialSharing")]
        public string socialMediaBoxShowSocialSharing { get => _socialMediaBoxShowSocialSharing; set => _socialMediaBoxShowSocialSharing = value; }

        private string _socialMediaBoxShowFacebook;
        [XmlElement(ElementName = "socialMediaBoxShowFacebook")]
        public string socialMediaBoxShowFacebook { get => _socialMediaBoxShowFacebook; set => _socialMediaBoxShowFacebook = value; }

        private string _socialMediaBoxShowTwitter;
        [XmlElement(ElementName = "socialMediaBoxShowTwitter")]
        public string socialMediaBoxShowTwitter { get => _socialMediaBoxShowTwitter; set => _socialMediaBoxShowTwitter = value; }

        private string _socialMediaBoxShowGooglePlus;
        /// <summary>
        /// Each socialMediaBoxShow flag is its own element, so enabling one service leaves the
        /// others null unless they are stored too.
        /// </summary>
        [XmlElement(ElementName = "socialMediaBoxShowGooglePlus")]
        public string socialMediaBoxShowGooglePlus { get => _socialMediaBoxShowGooglePlus; set => _socialMediaBoxShowGooglePlus = value; }

        private string _socialMediaBoxShowLinkedIn;
        [XmlElement(ElementName = "socialMediaBoxShowLinkedIn")]
        public string socialMediaBoxShowLinkedIn { get => _socialMediaBoxShowLinkedIn; set => _socialMediaBoxShowLinkedIn = value; }

        private string _socialMediaBoxShowPintrest;
        /// <summary>
        /// The element socialMediaBoxShowPintrest differs in spelling from ShowPinterest further
        /// down; they are two separate elements, and neither one feeds the other.
        /// </summary>
        [XmlElement(ElementName = "socialMediaBoxShowPintrest")]
        public string socialMediaBoxShowPintrest { get => _socialMediaBoxShowPintrest; set => _socialMediaBoxShowPintrest = value; }

        private string _mediaTypeToDisplay;
        [XmlElement(ElementName = "MediaTypeToDisplay")]
        public string MediaTypeToDisplay { get => _mediaTypeToDisplay; set => _mediaTypeToDisplay = value; }

        private string _jpegQuality;
        /// <summary>
        /// JpegQuality is one of the nine fields seeded in the constructor, so it is non-null after
        /// loading even when its element is missing, as long as the lookup for key 555630 returns a
        /// value.
        /// </summary>
        [XmlElement(ElementName = "JpegQuality")]
        public string JpegQuality { get => _jpegQuality; set => _jpegQuality = value; }

        private string _webpImageQuality;
        [XmlElement(ElementName = "WebpImageQuality")]
        public string WebpImageQuality { get => _webpImageQuality; set => _webpImageQuality = value; }

        private string _enableWebpImages;
        /// <summary>
        /// EnableWebpImages is seeded from key 111964; a stored element replaces that value, while
        /// an absent element leaves it.
        /// </summary>
        [XmlElement(ElementName = "EnableWebpImages")]
        public string EnableWebpImages { get => _enableWebpImages; set => _enableWebpImages = value; }

        private string _addedSpaceColor;
        /// <summary>
        /// AddedSpaceColor is seeded from key 111978 and keeps that value unless the stored XML has
        /// its own element.
        /// </summary>
        [XmlElement(ElementName = "AddedSpaceColor")]
        public string AddedSpaceColor { get => _addedSpaceColor; set => _addedSpaceColor = value; }

        private string _importedModule;
        /// <summary>
        /// ImportedModule is seeded from the same key as EnableWebpImages; stored XML can still
        /// give the two different values.
        /// </summary>
        [XmlElement(ElementName = "ImportedModule")]
        public string ImportedModule { get => _importedModule; set => _importedModule = value; }

        private string _newThumbnails;
        [XmlElement(ElementName = "NewThumbnails")]
        public string NewThumbnails { get => _newThumbnails; set => _newThumbnails = value; }

        private string _heightReferencesWidth;
        /// <summary>
        /// HeightReferencesWidth is seeded in the constructor, so a file written before this
        /// element existed still loads with a value.
        /// </summary>
        [XmlElement(ElementName = "HeightReferencesWidth")]
        public string HeightReferencesWidth { get => _heightReferencesWidth; set => _heightReferencesWidth = value; }

        private string _chameleonResponsiveImageWidth;
        /// <summary>
        /// ChameleonResponsiveImageWidth and ChameleonResponsiveImageHeight are the only size
        /// settings with constructor defaults; the other width and height properties stay null when
        /// absent.
        /// </summary>
        [XmlElement(ElementName = "ChameleonResponsiveImageWidth")]
        public string ChameleonResponsiveImageWidth { get => _chameleonResponsiveImageWidth; set => _chameleonResponsiveImageWidth = value; }

        private string _chameleonResponsiveImageHeight;
        [XmlElement(ElementName = "ChameleonResponsiveImageHeight")]
        public string ChameleonResponsiveImageHeight { get => _chameleonResponsiveImageHeight; set => _chameleonResponsiveImageHeight = value; }

        private string _fixedResponsiveLayoutTypeSelect;
        /// <summary>
        /// Unlike the Chameleon sizes just above, FixedResponsiveLayoutTypeSelect and
        /// ChameleonLayoutTypePreset have no constructor default and are null when missing.
        /// </summary>
        [XmlElement(ElementName = "FixedResponsiveLayoutTypeSelect")]
        public string FixedResponsiveLayoutTypeSelect { get => _fixedResponsiveLayoutTypeSelect; set => _fixedResponsiveLayoutTypeSelect = value; }

        private string _chameleonLayoutTypePreset;
        [XmlElement(ElementName = "ChameleonLayoutTypePreset")]
        public string ChameleonLayoutTypePreset { get => _chameleonLayoutTypePreset; set => _chameleonLayoutTypePreset = value; }

        private string _videoPlayerLoop;
        [XmlElement(ElementName = "VideoPlayerLoop")]
        public string VideoPlayerLoop { get => _videoPlayerLoop; set => _videoPlayerLoop = value; }

        private string _videoPlayerScaling;
        [XmlElement(ElementName = "VideoPlayerScaling")]
        public string VideoPlayerScaling { get => _videoPlayerScaling; set => _videoPlayerScaling = value; }

        private string _portalSharing;
        [XmlElement(ElementName = "PortalSharing")]
        public string PortalSharing { get => _portalSharing; set => _portalSharing = value; }

        private string _chameleonEnableDragging;
        [XmlElement(ElementName = "ChameleonEnableDragging")]
        public string ChameleonEnableDragging { get => _chameleonEnableDragging; set => _chameleonEnableDragging = value; }

        private string _qtip2Show;
        [XmlElement(ElementName = "Qtip2Show")]
        public string Qtip2Show { get => _qtip2Show; set => _qtip2Show = value; }

        private string _qtip2ShowTitle;
        [XmlElement(ElementName = "Qtip2ShowTitle")]
        public string Qtip2ShowTitle { get => _qtip2ShowTitle; set => _qtip2ShowTitle = value; }

        private string _qtip2ShowDescription;
        [XmlElement(ElementName = "Qtip2ShowDescription")]
        public string Qtip2ShowDescription { get => _qtip2ShowDescription; set => _qtip2ShowDescription = value; }

        private string _qtip2ShowPosition;
        [XmlElement(ElementName = "Qtip2ShowPosition")]
        public string Qtip2ShowPosition { get => _qtip2ShowPosition; set => _qtip2ShowPosition = value; }

        private string _qtip2ShowStlye;
        /// <summary>
        /// The element name Qtip2ShowStlye must stay exactly as written; Qtip2ShowPosition and the
        /// other Qtip2 elements are read independently of it.
        /// </summary>
        [XmlElement(ElementName = "Qtip2ShowStlye")]
        public string Qtip2ShowStlye { get => _qtip2ShowStlye; set => _qtip2ShowStlye = value; }

        private string _chameleonMainResizeMode;
        [XmlElement(ElementName = "ChameleonMainResizeMode")]
        public string ChameleonMainResizeMode { get => _chameleonMainResizeMode; set => _chameleonMainResizeMode = value; }

        private string _grayscaleThumbnails;
        [XmlElement(ElementName = "GrayscaleThumbnails")]
        public string GrayscaleThumbnails { get => _grayscaleThumbnails; set => _grayscaleThumbnails = value; }

        private string _chameleonFullscreen;
        [XmlElement(ElementName = "ChameleonFullscreen")]
        public string ChameleonFullscreen { get => _chameleonFullscreen; set => _chameleonFullscreen = value; }

        private string _chameleonFullscreenAutoHide;
        [XmlElement(ElementName = "ChameleonFullscreenAutoHide")]
        public string ChameleonFullscreenAutoHide { get => _chameleonFullscreenAutoHide; set => _chameleonFullscreenAutoHide = value; }

        private string _portfolioMenuWidth;
        [XmlElement(ElementName = "PortfolioMenuWidth")]
        public string PortfolioMenuWidth { get => _portfolioMenuWidth; set => _portfolioMenuWidth = value; }

        private string _cssThemeDisplayStyle;
        [XmlElement(ElementName = "CSSThemeDisplayStyle")]
        public string CSSThemeDisplayStyle { get => _cssThemeDisplayStyle; set => _cssThemeDisplayStyle = value; }

        private string _audioPlayPlace;
        [XmlElement(ElementName = "AudioPlayPlace")]
        public string AudioPlayPlace { get => _audioPlayPlace; set => _audioPlayPlace = value; }

        private string _videoPlayPlace;
        [XmlElement(ElementName = "VideoPlayPlace")]
        public string VideoPlayPlace { get => _videoPlayPlace; set => _videoPlayPlace = value; }

        private string _nothngOnClick;
        /// <summary>
        /// NothngOnClick must be stored under exactly this spelling to be read.
        /// </summary>
        [XmlElement(ElementName = "NothngOnClick")]
        public string NothngOnClick { get => _nothngOnClick; set => _nothngOnClick = value; }

        private string _thumbnailPriority;
        [XmlElement(ElementName = "ThumbnailPriority")]
        public string ThumbnailPriority { get => _thumbnailPriority; set => _thumbnailPriority = value; }

        private string _expandCategory;
        [XmlElement(ElementName = "ExpandCategory")]
        public string ExpandCategory { get => _expandCategory; set => _expandCategory = value; }

        private string _expandThumbnails;
        [XmlElement(ElementName = "ExpandThumbnails")]
        public string ExpandThumbnails { get => _expandThumbnails; set => _expandThumbnails = value; }

        private string _expandGalleryCaption;
        [XmlElement(ElementName = "ExpandGalleryCaption")]
        public string ExpandGalleryCaption { get => _expandGalleryCaption; set => _expandGalleryCaption = value; }

        private string _expandCaption;
        [XmlElement(ElementName = "ExpandCaption")]
        public string ExpandCaption { get => _expandCaption; set => _expandCaption = value; }

        private string _categoryPriority;
        /// <summary>
        /// CategoryPriority, MediaCaptionPriority, GalleryCaptionPriority and ThumbnailPriority are
        /// separate strings; this class does not resolve conflicts between them.
        /// </summary>
        [XmlElement(ElementName = "CategoryPriority")]
        public string CategoryPriority { get => _categoryPriority; set => _categoryPriority = value; }

        private string _mediaCaptionPriority;
        [XmlElement(ElementName = "MediaCaptionPriority")]
        public string MediaCaptionPriority { get => _mediaCaptionPriority; set => _mediaCaptionPriority = value; }

        private string _galleryCaptionPriority;
        [XmlElement(ElementName = "GalleryCaptionPriority")]
        public string GalleryCaptionPriority { get => _galleryCaptionPriority; set => _galleryCaptionPriority = value; }

        private string _showGalleryTitle;
        [XmlElement(ElementName = "ShowGalleryTitle")]
        public string ShowGalleryTitle { get => _showGalleryTitle; set => _showGalleryTitle = value; }

        private string _showGalleryDescription;
        [XmlElement(ElementName = "ShowGalleryDescription")]
        public string ShowGalleryDescription { get => _showGalleryDescription; set => _showGalleryDescription = value; }

        private string _showNavigation;
        [XmlElement(ElementName = "ShowNavigation")]
        public string ShowNavigation { get => _showNavigation; set => _showNavigation = value; }

        private string _showPlayPause;
        [XmlElement(ElementName = "ShowPlayPause")]
        public string ShowPlayPause { get => _showPlayPause; set => _showPlayPause = value; }

        private string _thumbDirection;
        [XmlElement(ElementName = "ThumbDirection")]
        public string ThumbDirection { get => _thumbDirection; set => _thumbDirection = value; }

        private string _categoryDirection;
        [XmlElement(ElementName = "CategoryDirection")]
        public string CategoryDirection { get => _categoryDirection; set => _categoryDirection = value; }

        private string _thumbPanelInOut;
        [XmlElement(ElementName = "ThumbPanelInOut")]
        public string ThumbPanelInOut { get => _thumbPanelInOut; set => _thumbPanelInOut = value; }

        private string _thumbPanelLRTB;
        /// <summary>
        /// ThumbPanelLRTB and ThumbPanelInOut are independent text values; the same pattern repeats
        /// for Category, GalleryCaption and Caption below.
        /// </summary>
        [XmlElement(ElementName = "ThumbPanelLRTB")]
        public string ThumbPanelLRTB { get => _thumbPanelLRTB; set => _thumbPanelLRTB = value; }

        private string _categoryHeight;
        /// <summary>
        /// Each panel below has plain and Responsive variants of height, width, Y and X; every
        /// variant is its own element, and none is computed from another here.
        /// </summary>
        [XmlElement(ElementName = "CategoryHeight")]
        public string CategoryHeight { get => _categoryHeight; set => _categoryHeight = value; }

        private string _categoryWidth;
        [XmlElement(ElementName = "CategoryWidth")]
        public string CategoryWidth { get => _categoryWidth; set => _categoryWidth = value; }

        private string _categoryHeightResponsive;
        [XmlElement(ElementName = "CategoryHeightResponsive")]
        public string CategoryHeightResponsive { get => _categoryHeightResponsive; set => _categoryHeightResponsive = value; }

        private string _categoryWidthResponsive;
        [XmlElement(ElementName = "CategoryWidthResponsive")]
        public string CategoryWidthResponsive { get => _categoryWidthResponsive; set => _categoryWidthResponsive = value; }

        private string _categoryY;
        [XmlElement(ElementName = "CategoryY")]
        public string CategoryY { get => _categoryY; set => _categoryY = value; }

        private string _categoryX;
        [XmlElement(ElementName = "CategoryX")]
        public string CategoryX { get => _categoryX; set => _categoryX = value; }

        private string _categoryYResponsive;
        [XmlElement(ElementName = "CategoryYResponsive")]
        public string CategoryYResponsive { get => _categoryYResponsive; set => _categoryYResponsive = value; }

        private string _categoryXResponsive;
        [XmlElement(ElementName = "CategoryXResponsive")]
        public string CategoryXResponsive { get => _categoryXResponsive; set => _categoryXResponsive = value; }

        private string _categoryInOut;
        [XmlElement(ElementName = "CategoryInOut")]
        public string CategoryInOut { get => _categoryInOut; set => _categoryInOut = value; }

        private string _categoryLRTB;
        [XmlElement(ElementName = "CategoryLRTB")]
        public string CategoryLRTB { get => _categoryLRTB; set => _categoryLRTB = value; }

        private string _galleryCaptionHeight;
        /// <summary>
        /// GalleryCaption positions and sizes are stored as text, so a value such as "50%" or "200"
        /// passes through unchanged for the reader to interpret.
        /// </summary>
        [XmlElement(ElementName = "GalleryCaptionHeight")]
        public string GalleryCaptionHeight { get => _galleryCaptionHeight; set => _galleryCaptionHeight = value; }

        private string _galleryCaptionWidth;
        [XmlElement(ElementName = "GalleryCaptionWidth")]
        public string GalleryCaptionWidth { get => _galleryCaptionWidth; set => _galleryCaptionWidth = value; }

        private string _galleryCaptionY;
        [XmlElement(ElementName = "GalleryCaptionY")]
        public string GalleryCaptionY { get => _galleryCaptionY; set => _galleryCaptionY = value; }

        private string _galleryCaptionX;
        [XmlElement(ElementName = "GalleryCaptionX")]
        public string GalleryCaptionX { get => _galleryCaptionX; set => _galleryCaptionX = value; }

        private string _galleryCaptionHeightResponsive;
        [XmlElement(ElementName = "GalleryCaptionHeightResponsive")]
        public string GalleryCaptionHeightResponsive { get => _galleryCaptionHeightResponsive; set => _galleryCaptionHeightResponsive = value; }

        private string _galleryCaptionWidthResponsive;
        [XmlElement(ElementName = "GalleryCaptionWidthResponsive")]
        public string GalleryCaptionWidthResponsive { get => _galleryCaptionWidthResponsive; set => _galleryCaptionWidthResponsive = value; }

        private string _galleryCaptionYResponsive;
        [XmlElement(ElementName = "GalleryCaptionYResponsive")]
        public string GalleryCaptionYResponsive { get => _galleryCaptionYResponsive; set => _galleryCaptionYResponsive = value; }

        private string _galleryCaptionXResponsive;
        [XmlElement(ElementName = "GalleryCaptionXResponsive")]
        public string GalleryCaptionXResponsive { get => _galleryCaptionXResponsive; set => _galleryCaptionXResponsive = value; }

        private string _galleryCaptionInOut;
        [XmlElement(ElementName = "GalleryCaptionInOut")]
        public string GalleryCaptionInOut { get => _galleryCaptionInOut; set => _galleryCaptionInOut = value; }

        private string _galleryCaptionLRTB;
        [XmlElement(ElementName = "GalleryCaptionLRTB")]
        public string GalleryCaptionLRTB { get => _galleryCaptionLRTB; set => _galleryCaptionLRTB = value; }

        private string _captionHeight;
        /// <summary>
        /// The Caption block mirrors the GalleryCaption block but uses its own elements, so
        /// changing one block leaves the other untouched.
        /// </summary>
        [XmlElement(ElementName = "CaptionHeight")]
        public string CaptionHeight { get => _captionHeight; set => _captionHeight = value; }

        private string _captionWidth;
        [XmlElement(ElementName = "CaptionWidth")]
        public string CaptionWidth { get => _captionWidth; set => _captionWidth = value; }

        private string _captionY;
        [XmlElement(ElementName = "CaptionY")]
        public string CaptionY { get => _captionY; set => _captionY = value; }

        private string _captionX;
        [XmlElement(ElementName = "CaptionX")]
        public string CaptionX { get => _captionX; set => _captionX = value; }

        private string _captionHeightResponsive;
        [XmlElement(ElementName = "CaptionHeightResponsive")]
        public string CaptionHeightResponsive { get => _captionHeightResponsive; set => _captionHeightResponsive = value; }

        private string _captionWidthResponsive;
        [XmlElement(ElementName = "CaptionWidthResponsive")]
        public string CaptionWidthResponsive { get => _captionWidthResponsive; set => _captionWidthResponsive = value; }

        private string _captionYResponsive;
        [XmlElement(ElementName = "CaptionYResponsive")]
        public string CaptionYResponsive { get => _captionYResponsive; set => _captionYResponsive = value; }

        private string _captionXResponsive;
        [XmlElement(ElementName = "CaptionXResponsive")]
        public string CaptionXResponsive { get => _captionXResponsive; set => _captionXResponsive = value; }

        private string _captionInOut;
        [XmlElement(ElementName = "CaptionInOut")]
        public string CaptionInOut { get => _captionInOut; set => _captionInOut = value; }

        private string _captionLRTB;
        [XmlElement(ElementName = "CaptionLRTB")]
        public string CaptionLRTB { get => _captionLRTB; set => _captionLRTB = value; }

        private string _imapgePanelTopY;
        /// <summary>
        /// The eight ImapgePanel elements share this exact prefix; each must be stored with that
        /// spelling to load.
        /// </summary>
        [XmlElement(ElementName = "ImapgePanelTopY")]
        public string ImapgePanelTopY { get => _imapgePanelTopY; set => _imapgePanelTopY = value; }

        private string _imapgePanelTopX;
        [XmlElement(ElementName = "ImapgePanelTopX")]
        public string ImapgePanelTopX { get => _imapgePanelTopX; set => _imapgePanelTopX = value; }

        private string _imapgePanelTopYResponsive;
        [XmlElement(ElementName = "ImapgePanelTopYResponsive")]
        public string ImapgePanelTopYResponsive { get => _imapgePanelTopYResponsive; set => _imapgePanelTopYResponsive = value; }

        private string _imapgePanelTopXResponsive;
        [XmlElement(ElementName = "ImapgePanelTopXResponsive")]
        public string ImapgePanelTopXResponsive { get => _imapgePanelTopXResponsive; set => _imapgePanelTopXResponsive = value; }

        private string _imapgePanelWidth;
        [XmlElement(ElementName = "ImapgePanelWidth")]
        public string ImapgePanelWidth { get => _imapgePanelWidth; set => _imapgePanelWidth = value; }

        private string _imapgePanelHeight;
        [XmlElement(ElementName = "ImapgePanelHeight")]
        public string ImapgePanelHeight { get => _imapgePanelHeight; set => _imapgePanelHeight = value; }

        private string _imapgePanelWidthResponsive;
        [XmlElement(ElementName = "ImapgePanelWidthResponsive")]
        public string ImapgePanelWidthResponsive { get => _imapgePanelWidthResponsive; set => _imapgePanelWidthResponsive = value; }

        private string _imapgePanelHeightResponsive;
        [XmlElement(ElementName = "ImapgePanelHeightResponsive")]
        public string ImapgePanelHeightResponsive { get => _imapgePanelHeightResponsive; set => _imapgePanelHeightResponsive = value; }

        private string _thumbPanelWidth;
        /// <summary>
        /// ThumbPanel width, height and position are separate from the ImapgePanel values above; no
        /// shared layout is computed here.
        /// </summary>
        [XmlElement(ElementName = "ThumbPanelWidth")]
        public string ThumbPanelWidth { get => _thumbPanelWidth; set => _thumbPanelWidth = value; }

        private string _thumbPanelHeight;
        [XmlElement(ElementName = "ThumbPanelHeight")]
        public string ThumbPanelHeight { get => _thumbPanelHeight; set => _thumbPanelHeight = value; }

        private string _thumbPanelWidthResponsive;
        [XmlElement(ElementName = "ThumbPanelWidthResponsive")]
        public string ThumbPanelWidthResponsive { get => _thumbPanelWidthResponsive; set => _thumbPanelWidthResponsive = value; }

        private string _thumbPanelHeightResponsive;
        [XmlElement(ElementName = "ThumbPanelHeightResponsive")]
        public string ThumbPanelHeightResponsive { get => _thumbPanelHeightResponsive; set => _thumbPanelHeightResponsive = value; }

        private string _thumbPanelY;
        [XmlElement(ElementName = "ThumbPanelY")]
        public string ThumbPanelY { get => _thumbPanelY; set => _thumbPanelY = value; }

        private string _thumbPanelX;
        [XmlElement(ElementName = "ThumbPanelX")]
        public string ThumbPanelX { get => _thumbPanelX; set => _thumbPanelX = value; }

        private string _thumbPanelYResponsive;
        [XmlElement(ElementName = "ThumbPanelYResponsive")]
        public string ThumbPanelYResponsive { get => _thumbPanelYResponsive; set => _thumbPanelYResponsive = value; }

        private string _thumbPanelXResponsive;
        [XmlElement(ElementName = "ThumbPanelXResponsive")]
        public string ThumbPanelXResponsive { get => _thumbPanelXResponsive; set => _thumbPanelXResponsive = value; }

        private string _rtmpFileURL;
        /// <summary>
        /// RTMPFileURL and RTMPServer are stored as plain text and are not checked as addresses or
        /// combined here.
        /// </summary>
        [XmlElement(ElementName = "RTMPFileURL")]
        public string RTMPFileURL { get => _rtmpFileURL; set => _rtmpFileURL = value; }

        private string _rtmpServer;
        [XmlElement(ElementName = "RTMPServer")]
        public string RTMPServer { get => _rtmpServer; set => _rtmpServer = value; }

        private string _showTwitter;
        /// <summary>
        /// ShowTwitter, ShowGooglePlus, ShowPinterest and ShowFacebook are separate elements from
        /// the socialMediaBoxShow set, so the two sets can hold different values for the same
        /// service.
        /// </summary>
        [XmlElement(ElementName = "ShowTwitter")]
        public string ShowTwitter { get => _showTwitter; set => _showTwitter = value; }

        private string _showGooglePlus;
        [XmlElement(ElementName = "ShowGooglePlus")]
        public string ShowGooglePlus { get => _showGooglePlus; set => _showGooglePlus = value; }

        private string _showPinterest;
        [XmlElement(ElementName = "ShowPinterest")]
        public string ShowPinterest { get => _showPinterest; set => _showPinterest = value; }

        private string _showFacebook;
        [XmlElement(ElementName = "ShowFacebook")]
        public string ShowFacebook { get => _showFacebook; set => _showFacebook = value; }

        private string _openSocialSharingonButton;
        /// <summary>
        /// OpenSocialSharingonButton uses a lowercase "on" in its element name, and the stored XML
        /// has to match that case.
        /// </summary>
        [XmlElement(ElementName = "OpenSocialSharingonButton")]
        public string OpenSocialSharingonButton { get => _openSocialSharingonButton; set => _openSocialSharingonButton = value; }

        private string _displayControl;
        [XmlElement(ElementName = "DisplayControl")]
        public string DisplayControl { get => _displayControl; set => _displayControl = value; }

        private string _nestedSortingAscType;
        /// <summary>
        /// NestedSortingAscType and NestedSorting are independent of MediaSorting and
        /// MediaSortingAscType, so nested items can be sorted differently from media.
        /// </summary>
        [XmlElement(ElementName = "NestedSortingAscType")]
        public string NestedSortingAscType { get => _nestedSortingAscType; set => _nestedSortingAscType = value; }

        private string _nestedSorting;
        [XmlElement(ElementName = "NestedSorting")]
        public string NestedSorting { get => _nestedSorting; set => _nestedSorting = value; }

        private string _showMediaLink;
        [XmlElement(ElementName = "ShowMediaLink")]
        public string ShowMediaLink { get => _showMediaLink; set => _showMediaLink = value; }

        private string _socialSharingButtons;
        [XmlElement(ElementName = "SocialSharingButtons")]
        public string SocialSharingButtons { get => _socialSharingButtons; set => _socialSharingButtons = value; }

        private string _videoGalleryPagging;
        /// <summary>
        /// VideoGalleryPagging has to be matched exactly as written; PagingVisible above is a
        /// different element.
        /// </summary>
        [XmlElement(ElementName = "VideoGalleryPagging")]
        public string VideoGalleryPagging { get => _videoGalleryPagging; set => _videoGalleryPagging = value; }

        private string _gallerificRandom;
        /// <summary>
        /// GallerificRandom is distinct from RandomizeMedia and SSAutoSlideRandom; each is read
        /// from its own element.
        /// </summary>
        [XmlElement(ElementName = "GallerificRandom")]
        public string GallerificRandom { get => _gallerificRandom; set => _gallerificRandom = value; }

        private string _lightboxSocialSharing;
        [XmlElement(ElementName = "LightboxSocialSharing")]
        public string LightboxSocialSharing { get => _lightboxSocialSharing; set => _lightboxSocialSharing = value; }

        private string _lightboxShowPrint;
        [XmlElement(ElementName = "LightboxShowPrint")]
        public string LightboxShowPrint { get => _lightboxShowPrint; set => _lightboxShowPrint = value; }

        private string _lbNestedbackButtonPos;
        /// <summary>
        /// LbNestedbackButtonPos is stored as text like the other position settings and must keep
        /// this exact element name.
        /// </summary>
        [XmlElement(ElementName = "LbNestedbackButtonPos")]
        public string LbNestedbackButtonPos { get => _lbNestedbackButtonPos; set => _lbNestedbackButtonPos = value; }

        private string _sstnMainPanelBackColor;
        [XmlElement(ElementName = "SSTNMainPanelBackColor")]
        public string SSTNMainPanelBackColor { get => _sstnMainPanelBackColor; set => _sstnMainPanelBackColor = value; }

        private string _sstnFimStripBackColor;
        /// <summary>
        /// SSTNFimStripBackColor must keep exactly this spelling; it is a different element from
        /// FilmStrip and FilmStripSize.
        /// </summary>
        [XmlElement(ElementName = "SSTNFimStripBackColor")]
        public string SSTNFimStripBackColor { get => _sstnFimStripBackColor; set => _sstnFimStripBackColor = value; }

        private string _lightboxShowEmail;
        /// <summary>
        /// LightboxShowEmail and LightboxShowPrint are independent flags next to
        /// LightboxSocialSharing; none is derived from another.
        /// </summary>
        [XmlElement(ElementName = "LightboxShowEmail")]
        public string LightboxShowEmail { get => _lightboxShowEmail; set => _lightboxShowEmail = value; }

        private string _portfolioShowAllButton;
        [XmlElement(ElementName = "PortfolioShowAllButton")]
        public string PortfolioShowAllButton { get => _portfolioShowAllButton; set => _portfolioShowAllButton = value; }

        private string _vgShowImages;
        /// <summary>
        /// Like every property here, VGShowImages stores any string, including null, without
        /// validation; a new setting added after it follows the same field, attribute and property
        /// pattern, and it needs a constructor default if old files must load with a non-null
        /// value.
        /// </summary>
        [XmlElement(ElementName = "VGShowImages")]
        public string VGShowImages { get => _vgShowImages; set => _vgShowImages = value; }
    }
}
