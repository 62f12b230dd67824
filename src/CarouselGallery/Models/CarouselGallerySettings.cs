using System.Data;
using System.Web;
using System.Web.UI;
using System.IO;
using System.IO.Compression;
using System.Web.Caching;
using System.Web.Script.Serialization;
using LanraVex.Modules.LanraVexGallery;

// The CarouselGallerySettings is a class that can be used to store all the properties associated with
// Carousel Gallery for MY SPECIFIC One Module
namespace LanraVex.Modules.LanraVexGallery.CarouselGallery.Models
{
    /// <summary>
    /// Holds the settings of one carousel module instance. The constructor sets only the strings
    /// and a few timing and layout values; every other number starts at 0 and every other flag at
    /// false.
    /// </summary>
    public class CarouselGallerySettings
    {
        // the standard ID property. This is the ID of the DataRow from the SettingsTable
        private int _Id;

        // The module id. 
        private int _ModuleID;

        // The portal id. could come in handy is some cases 
        private int _PortalID;
        // The name of the theme
        private string _ThemeName;

        // The folder of the theme. 
        private string _ThemeFolder;

        // The CSS File path. 
        private string _ThemeCssFile;

        // This is the style class. The benefit of it, is that you can get this thru your Razor and get the name of it
        private string _ThemeCssStlyeClass;

        // The item template
        private string _ItemTemplate;

        // The thumbnail height used for generating the thumbnail images
        private int _ThumbnailHeight;

        // The thumbnail width used for generating the thumbnail images
        private int _ThumbnailWidth;

        /// <summary>
        /// When set, items are drawn from all galleries and not only the selected one.
        /// </summary>
        private bool _DisplayAllGalleries;

        // The sorting type of the items
        private ListItemsSortingTypes _ItemsSorting;

        // The sort direction of the items, ascending or descending. 
        private SortingDirectionTypes _ItemsSortingDirection;

        // The light box type
        private LightBoxType _LightboxType;

        // Property that shows if the pagination should be enabled
        private bool _IsPaginationEnabled;

        // Property that sets the pagination type
        private CarouselPaginationType _PaginationType;

        // Property that shows if the next and previous buttons should be enabled
        private bool _IsNavigationEnabled;

        // Property that sets the carousel to peform an autoplay. 
        private bool _Autoplay;

        // property that set the autoplay delay in milliseconds
        private int _AutoplayDelay;

        // Property that shows if the title should be displayed or not
        private bool _DisplayTitle;

        // Property that shows if the description should be displayed or not
        private bool _DisplayDescription;

        // Property that shows if the subtitle should be displayed or not
        private bool _DisplaySubtitle;


        // Defines the number ms for the slide transition to be completed
        private int _TransitionSpeed;

        // Decides whether the images should be stretched or written using the specified width and height
        private ResizeMethods _ResiznigMethod;

        // A unique ID. this can be used for when we have two carousels on the page, so we can do some client side actions
        private int _UID;

        // decides whether you to use cache for image loading
        private bool _UseCache;

        // The amount of px to have between slides
        private int _SpaceBetweenSlides;

        /// <summary>
        /// Number of slides visible at once. It starts at 0, so a value must be assigned unless
        /// AutoSlidesPerView is used.
        /// </summary>
        private int _SlidesPerView;

        // At what amount of px should limit the title content. 
        private int _ItemTitleLimit;

        /// <summary>
        /// Limit for the item description, in the same unit as ItemTitleLimit.
        /// </summary>
        private int _ItemDescriptionLimit;

        /// <summary>
        /// Rows of slides per column. The constructor sets it to 1, so a single row is used unless
        /// changed.
        /// </summary>
        private int _SlidesPerColumn;

        // Sets if automatic resize of the slides wrapped in Carousel should happen. 
        private bool _AutoSlidesPerView;

        /// <summary>
        /// Limit for the item subtitle, in the same unit as ItemTitleLimit.
        /// </summary>
        private int _ItemSubtitleLimit;

        /// <summary>
        /// When false, WebpImageQuality has no effect.
        /// </summary>
        private bool _EnableWebpImages;

        // The webp image Quality. 
        private int _WebpImageQuality;

        public int Id
        {
            get { return _Id; }
            set { _Id = value; }
        }
        public int ModuleID
        {
            get { return _ModuleID; }
            set { _ModuleID = value; }
        }
        public int PortalID
        {
            get { return _PortalID; }
            set { _PortalID = value; }
        }

        public string ThemeName
        {
            get { return _ThemeName; }
            set { _ThemeName = value; }
        }

        public string ThemeFolder
        {
            get { return _ThemeFolder; }
            set { _ThemeFolder = value; }
        }

        public string ThemeCssFile
        {
            get { return _ThemeCssFile; }
            set { _ThemeCssFile = value; }
        }

        public string ThemeCssStlyeClass
        {
            get { return _ThemeCssStlyeClass; }
            set { _ThemeCssStlyeClass = value; }
        }

        public string ItemTemplate
        {
            get { return _ItemTemplate; }
            set { _ItemTemplate = value; }
        }

        /// <summary>
        /// Starts at 0 like ThumbnailWidth, so both must be assigned before thumbnails are
        /// generated.
        /// </summary>
        public int ThumbnailHeight
        {
            get { return _ThumbnailHeight; }
            set { _ThumbnailHeight = value; }
        }

        public int ThumbnailWidth
        {
            get { return _ThumbnailWidth; }
            set { _ThumbnailWidth = value; }
        }

        public bool DisplayAllGalleries
        {
            get { return _DisplayAllGalleries; }
            set { _DisplayAllGalleries = value; }
        }

        public ListItemsSortingTypes ItemsSorting
        {
            get { return _ItemsSorting; }
            set { _ItemsSorting = value; }
        }

        public SortingDirectionTypes ItemsSortingDirection
        {
            get { return _ItemsSortingDirection; }
            set { _ItemsSortingDirection = value; }
        }

        /// <summary>
        /// The light box type
        /// </summary>
        public LightBoxType LightboxType
        {
            get { return _LightboxType; }
            set { _LightboxType = value; }
        }

        /// <summary>
        /// Property that shows if the pagination should be enabled
        /// </summary>
        public bool IsPaginationEnabled
        {
            get { return _IsPaginationEnabled; }
            set { _IsPaginationEnabled = value; }
        }

        /// <summary>
        /// Property that sets the pagination type
        /// </summary>
        public CarouselPaginationType PaginationType
        {
            get { return _PaginationType; }
            set { _PaginationType = value; }
        }

        /// <summary>
        /// Property that shows if the next and previous buttons should be enabled
        /// </summary>
        public bool IsNavigationEnabled
        {
            get { return _IsNavigationEnabled; }
            set { _IsNavigationEnabled = value; }
        }

        /// <summary>
        /// Property that sets the carousel to peform an autoplay. 
        /// https://idangero.us/swiper/api/#param-autoplay-enabled
        /// </summary>
        public bool Autoplay
        {
            get { return _Autoplay; }
            set { _Autoplay = value; }
        }

        /// <summary>
        /// property that set the autoplay delay in milliseconds
        /// </summary>
        public int AutoplayDelay
        {
            get { return _AutoplayDelay; }
            set { _AutoplayDelay = value; }
        }

        /// <summary>
        /// Property that shows if the title should be displayed or not
        /// </summary>
        public bool DisplayTitle
        {
            get { return _DisplayTitle; }
            set { _DisplayTitle = value; }
        }

        /// <summary>
        /// Property that shows if the description should be displayed or not
        /// </summary>
        public bool DisplayDescription
        {
            get { return _DisplayDescription; }
            set { _DisplayDescription = value; }
        }

        /// <summary>
        /// Property that shows if the subtitle should be displayed or not
        /// </summary>
        public bool DisplaySubtitle
        {
            get { return _DisplaySubtitle; }
            set { _DisplaySubtitle = value; }
        }


        /// <summary>
        /// Defines the number ms for the slide transition to be completed
        /// </summary>
        public int TransitionSpeed
        {
            get { return _TransitionSpeed; }
            set { _TransitionSpeed = value; }
        }

        /// <summary>
        /// Decides whether the images should be stretched or written using the specified width and height
        /// </summary>
        public ResizeMethods ResiznigMethod
        {
            get { return _ResiznigMethod; }
            set { _ResiznigMethod = value; }
        }

        /// <summary>
        /// A unique ID. this can be used for when we have two carousels on the page, so we can do some client side actions
        /// </summary>
        public int UID
        {
            get { return _UID; }
            set { _UID = value; }
        }


        /// <summary>
        /// decides whether to use cache for image loading
        /// </summary>
        public bool UseCache
        {
            get { return _UseCache; }
            set { _UseCache = value; }
        }


        /// <summary>
        ///  The amount of px to have between slides
        /// </summary>
        public int SpaceBetweenSlides
        {
            get { return _SpaceBetweenSlides; }
            set { _SpaceBetweenSlides = value; }
        }

        public int SlidesPerView
        {
            get { return _SlidesPerView; }
            set { _SlidesPerView = value; }
        }

        /// <summary>
        /// Sets if automatic resize of the slides wrapped in the Carousel should happen. 
        /// </summary>
        public bool AutoSlidesPerView
        {
            get { return _AutoSlidesPerView; }
            set { _AutoSlidesPerView = value; }
        }

        /// <summary>
        /// To what amount of px should limit the title content
        /// </summary>
        public int ItemTitleLimit
        {
            get { return _ItemTitleLimit; }
            set { _ItemTitleLimit = value; }
        }


        /// <summary>
        /// To what amount of px should limit the description content
        /// </summary>
        public int ItemDescriptionLimit
        {
            get { return _ItemDescriptionLimit; }
            set { _ItemDescriptionLimit = value; }
        }

        public int SlidesPerColumn
        {
            get { return _SlidesPerColumn; }
            set { _SlidesPerColumn = value; }
        }

        /// <summary>
        /// To what amount of px should limit the subtitle content.
        /// </summary>
        public int ItemSubtitleLimit
        {
            get { return _ItemSubtitleLimit; }
            set { _ItemSubtitleLimit = value; }
        }

        /// <summary>
        /// Enables or disables webp images usage. 
        /// </summary>
        public bool EnableWebpImages
        {
            get { return _EnableWebpImages; }
            set { _EnableWebpImages = value; }
        }

        /// <summary>
        /// The webp image Quality. 
        /// </summary>
        public int WebpImageQuality
        {
            get { return _WebpImageQuality; }
            set { _WebpImageQuality = value; }
        }

        /// <summary>
        /// Strings start empty, not null, so callers can combine or compare them without null
        /// checks. Timing values are in ms: a 5000 autoplay delay and a 300 transition. Spacing is
        /// 10 px, WebP quality is 95, and the lightbox is SocialMediaBox.
        /// </summary>
        public CarouselGallerySettings()
        {
            _ThemeName = string.Empty;
            _ThemeFolder = string.Empty;
            _ThemeCssFile = string.Empty;
            _ThemeCssStlyeClass = string.Empty;
            _ItemTemplate = string.Empty;
            _LightboxType = LightBoxType.SocialMediaBox;
            _AutoplayDelay = 5000;
            _TransitionSpeed = 300;
            _UID = 5000;
            _SpaceBetweenSlides = 10;
            _SlidesPerColumn = 1;
            _WebpImageQuality = 95;
        }

    }
}
