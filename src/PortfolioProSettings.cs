/*
 * Holds one gallery module's display, sorting, lightbox and image-output configuration as get/set
 * properties over private fields, with defaults set in the constructor. No setter validates, so
 * zero or negative sizes and qualities outside 0 to 100 are stored as given.
 * DataAcess.FillObjectFromXML can fill an instance by matching XML element names to these property
 * names. It handles string, int, bool and its listed enum types, so PortalSharing, InlinePosition
 * and AllButtonPosition are never set that way.
 */
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Modules;

namespace LanraVex.Modules.LanraVexGallery
{
    public class PortfolioProSettings
    {
        /// <summary>
        /// Free text defaulting to "Galleries"; the setter accepts any string, including null.
        /// </summary>
        public string DisplayType
        {
            get
            {
                return displayType;
            }
            set
            {
                displayType = value;
            }
        }
        /// <summary>
        /// ModuleID, PortalID, TabID, CategoryID and GalleryID are not set by the constructor and
        /// start at 0.
        /// </summary>
        public int ModuleID
        {
            get
            {
                return moduleId;
            }
            set
            {
                moduleId = value;
            }
        }
        public int PortalID
        {
            get
            {
                return portalId;
            }
            set
            {
                portalId = value;
            }
        }
        public int TabID
        {
            get
            {
                return tabId;
            }
            set
            {
                tabId = value;
            }
        }
        public int CategoryID
        {
            get
            {
                return categoryId;
            }
            set
            {
                categoryId = value;
            }
        }
        public int GalleryID
        {
            get
            {
                return galleryId;
            }
            set
            {
                galleryId = value;
            }
        }
        /// <summary>
        /// With the defaults of 400 by 300, thumbnails have a 4:3 width-to-height ratio. Nothing
        /// here keeps either side above zero.
        /// </summary>
        public int ThumbnailWidth
        {
            get
            {
                return thumbWidth;
            }
            set
            {
                thumbWidth = value;
            }
        }
        public int ThumbnailHeight
        {
            get
            {
                return thumbHeight;
            }
            set
            {
                thumbHeight = value;
            }
        }
        /// <summary>
        /// ShowTitle, ShowDescription and ShowSubtitle start false, because the constructor leaves
        /// their fields at the bool default.
        /// </summary>
        public bool ShowTitle
        {
            get
            {
                return showTitle;
            }
            set
            {
                showTitle = value;
            }
        }
        public bool ShowDescription
        {
            get
            {
                return showDescription;
            }
            set
            {
                showDescription = value;
            }
        }
        public bool ShowSubtitle
        {
            get
            {
                return showSubtitle;
            }
            set
            {
                showSubtitle = value;
            }
        }
        public string CssTheme
        {
            get
            {
                return cssTheme;
            }
            set
            {
                cssTheme = value;
            }
        }
        /// <summary>
        /// Sorting is kept as two strings, "Title" and "asc" by default, rather than as the sorting
        /// enum types. FillObjectFromXML therefore trims these values instead of parsing them.
        /// </summary>
        public string MediaSorting
        {
            get
            {
                return mediaSorting;
            }
            set
            {
                mediaSorting = value;
            }
        }
        public string MediaSortingAscType
        {
            get
            {
                return mediaSortingAscType;
            }
            set
            {
                mediaSortingAscType = value;
            }
        }
        /// <summary>
        /// Defaults to 9; a value of 0 or below is stored as given.
        /// </summary>
        public int ItemsPerPage
        {
            get
            {
                return itemsPerPage;
            }
            set
            {
                itemsPerPage = value;
            }
        }
        /// <summary>
        /// Vertical and horizontal gaps both default to 10 and are set independently.
        /// </summary>
        public int ItemsGapVertical
        {
            get
            {
                return itemsGapVertical;
            }
            set
            {
                itemsGapVertical = value;
            }
        }
        public int ItemsGapHorizontal
        {
            get
            {
                return itemsGapHorizontal;
            }
            set
            {
                itemsGapHorizontal = value;
            }
        }
        /// <summary>
        /// Not set by the constructor, so it starts at the ImageDisplayTypes value 0.
        /// NestedGalleriesAnimationType and CaptionAnimation also start at their enum value 0.
        /// </summary>
        public ImageDisplayTypes ImagesDisplayType
        {
            get
            {
                return imagesDisplayType;
            }
            set
            {
                imagesDisplayType = value;
            }
        }
        public int DisplayTypeSpeed
        {
            get
            {
                return displayTypeSpeed;
            }
            set
            {
                displayTypeSpeed = value;
            }
        }
        public NestedAnimationType NestedGalleriesAnimationType
        {
            get
            {
                return nestedGalleriesAnimationType;
            }
            set
            {
                nestedGalleriesAnimationType = value;
            }
        }
        public CaptionAnimationType CaptionAnimation
        {
            get
            {
                return captionAnimation;
            }
            set
            {
                captionAnimation = value;
            }
        }
        /// <summary>
        /// The only enum the constructor sets explicitly, to GridAdjustmentType.noadjustment.
        /// </summary>
        public GridAdjustmentType GridAdjustment
        {
            get
            {
                return gridAdjustment;
            }
            set
            {
                gridAdjustment = value;
            }
        }
        /// <summary>
        /// Backed by the showAll field, which defaults to true. XML for this setting must use the
        /// element name ShowAllButton, not the field name.
        /// </summary>
        public bool ShowAllButton
        {
            get
            {
                return showAll;
            }
            set
            {
                showAll = value;
            }
        }
        /// <summary>
        /// DisplayNestedGalleries and DisplayAllNestedGalleries both start false.
        /// </summary>
        public bool DisplayNestedGalleries
        {
            get
            {
                return displayNestedGalleries;
            }
            set
            {
                displayNestedGalleries = value;
            }
        }
        public bool DisplayAllNestedGalleries
        {
            get
            {
                return displayAllNestedGalleries;
            }
            set
            {
                displayAllNestedGalleries = value;
            }
        }
        /// <summary>
        /// Backed by showCounter, which defaults to true. It is separate from ShowImageCounter
        /// below, which also defaults to true.
        /// </summary>
        public bool ShowGalleryMediaCounter
        {
            get
            {
                return showCounter;
            }
            set
            {
                showCounter = value;
            }
        }
        /// <summary>
        /// Starts at the NestedNavigationTypes value 0, as LightboxType below does for its own
        /// enum.
        /// </summary>
        public NestedNavigationTypes NestedNavigationType
        {
            get
            {
                return nestedNavigation;
            }
            set
            {
                nestedNavigation = value;
            }
        }
        /// <summary>
        /// Declared as LightboxTypes, so FillObjectFromXML fills it through its LightboxTypes
        /// branch rather than the LightBoxType one.
        /// </summary>
        public LightboxTypes LightboxType
        {
            get
            {
                return lightbox;
            }
            set
            {
                lightbox = value;
            }
        }
        public bool ShowImageCounter
        {
            get
            {
                return showImageCounter;
            }
            set
            {
                showImageCounter = value;
            }
        }
        /// <summary>
        /// ShowTitleInLightbox defaults to true, while ShowDescriptionInLightbox defaults to false.
        /// </summary>
        public bool ShowTitleInLightbox
        {
            get
            {
                return showTitleInLightBox;
            }
            set
            {
                showTitleInLightBox = value;
            }
        }
        public bool ShowDescriptionInLightbox
        {
            get
            {
                return showDescriptionInLightBox;
            }
            set
            {
                showDescriptionInLightBox = value;
            }
        }
        /// <summary>
        /// InlinePositionTypes is not among the types FillObjectFromXML handles. This property
        /// keeps its current value, the enum value 0 after construction, when settings come from
        /// XML.
        /// </summary>
        public InlinePositionTypes InlinePosition
        {
            get
            {
                return inlinePosition;
            }
            set
            {
                inlinePosition = value;
            }
        }
        /// <summary>
        /// Defaults to "Default". An XML element that sets it must be spelled TempalteName to match
        /// this property.
        /// </summary>
        public string TempalteName
        {
            get
            {
                return tempalteName;
            }
            set
            {
                tempalteName = value;
            }
        }
        /// <summary>
        /// GridClass and LiClass default to "mi-grid" and "grid__item" and are stored without
        /// validation.
        /// </summary>
        public string GridClass
        {
            get
            {
                return gridClass;
            }
            set
            {
                gridClass = value;
            }
        }
        public string LiClass
        {
            get
            {
                return liClass;
            }
            set
            {
                liClass = value;
            }
        }
        /// <summary>
        /// Backed by importModule and false after construction.
        /// </summary>
        public bool ImportedModule
        {
            get
            {
                return importModule;
            }
            set
            {
                importModule = value;
            }
        }
        /// <summary>
        /// Nullable and null by default, so a missing value stays distinct from 0.
        /// FillObjectFromXML compares types exactly, and int? is not int, so XML never sets this
        /// property.
        /// </summary>
        public int? PortalSharing
        {
            get
            {
                return portalsSharing;
            }
            set
            {
                portalsSharing = value;
            }
        }
        /// <summary>
        /// Defaults to 97; no setter clamps it to a 0 to 100 range.
        /// </summary>
        public int JpegQuality
        {
            get
            {
                return jpegQuality;
            }
            set
            {
                jpegQuality = value;
            }
        }
        /// <summary>
        /// Defaults to "_self", a standard HTML link target value.
        /// </summary>
        public string MediaUrlTarget
        {
            get
            {
                return mediaUrlTarget;
            }
            set
            {
                mediaUrlTarget = value;
            }
        }
        /// <summary>
        /// AllButtonPositions is another type FillObjectFromXML does not handle; after construction
        /// this holds the enum value 0.
        /// </summary>
        public AllButtonPositions AllButtonPosition
        {
            get
            {
                return allButtonPosition;
            }
            set
            {
                allButtonPosition = value;
            }
        }
        /// <summary>
        /// Defaults to false; WebpImageQuality defaults to 95, two points below JpegQuality.
        /// </summary>
        public bool EnableWebpImages
        {
            get
            {
                return enableWebpImages;
            }
            set
            {
                enableWebpImages = value;
            }
        }
        public int WebpImageQuality
        {
            get
            {
                return webpImageQuality;
            }
            set
            {
                webpImageQuality = value;
            }
        }
        /// <summary>
        /// Field order differs from property order, and some names differ too: showAll backs
        /// ShowAllButton, showCounter backs ShowGalleryMediaCounter, importModule backs
        /// ImportedModule.
        /// </summary>
        private string displayType;
        private int moduleId;
        private int thumbWidth;
        private int thumbHeight;
        private string cssTheme;
        private string mediaSorting;
        private string mediaSortingAscType;
        private int itemsPerPage;
        private int itemsGapVertical;
        private int itemsGapHorizontal;
        private ImageDisplayTypes imagesDisplayType;
        private int displayTypeSpeed;
        private NestedAnimationType nestedGalleriesAnimationType;
        private CaptionAnimationType captionAnimation;
        private GridAdjustmentType gridAdjustment;
        private bool showAll;
        private bool showTitle;
        private bool showDescription;
        private bool showSubtitle;
        private bool displayNestedGalleries;
        private bool displayAllNestedGalleries;
        private bool showCounter;
        private NestedNavigationTypes nestedNavigation;
        private LightboxTypes lightbox;
        private bool showImageCounter;
        private bool showTitleInLightBox;
        private bool showDescriptionInLightBox;
        private string tempalteName;
        private string gridClass;
        private string liClass;
        private bool importModule;
        private int? portalsSharing;
        private int portalId;
        private int tabId;
        private int categoryId;
        private int jpegQuality;
        private int galleryId;
        private string mediaUrlTarget;
        private AllButtonPositions allButtonPosition;
        private bool enableWebpImages;
        private int webpImageQuality;
        private InlinePositionTypes inlinePosition;

        /// <summary>
        /// Sets defaults on a new instance. FillObjectFromXML later overwrites a property only when
        /// its element is present and non-empty, so these values remain for anything the XML omits.
        /// </summary>
        public PortfolioProSettings()
        {
            displayType = "Galleries";
            thumbWidth = 400;
            thumbHeight = 300;
            cssTheme = "blue";
            mediaSorting = "Title";
            mediaSortingAscType = "asc";
            itemsPerPage = 9;
            itemsGapVertical = 10;
            itemsGapHorizontal = 10;
            displayTypeSpeed = 100;
            gridAdjustment = GridAdjustmentType.noadjustment;
            showAll = true;
            showCounter = true;
            showImageCounter = true;
            showTitleInLightBox = true;
            tempalteName = "Default";
            gridClass = "mi-grid";
            liClass = "grid__item";
            portalsSharing = null;
            jpegQuality = 97;
            mediaUrlTarget = "_self";
            webpImageQuality = 95;
        }
    }
}
