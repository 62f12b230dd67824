/*
 * Holds one gallery module's configuration as a flat, serializable set of values. It covers the
 * module, portal and tab identity, theme and template names, and per-view display switches for
 * categories, galleries, item lists and details. It also holds sorting, paging, map, upload,
 * comment, tag and image options, plus the markup pieces for a paging bar. The constructor seeds
 * defaults for about a hundred fields, and the rest keep their type's zero value. Every property
 * except LastDisplayLevel stores and returns its value unchanged with no validation, so properties
 * can be assigned in any order. LastDisplayLevel is computed from three of the display flags.
 */
using System;

namespace LanraVex.Modules.LanraVexGallery
{
    #region GravityGallerySettings

    /// <summary>
    /// Because of [Serializable], runtime serialization that honours this attribute writes and
    /// restores the private fields, not the properties. A restored instance does not run the
    /// constructor or the property initializers at the end of the class, so its values come only
    /// from the stored data. Renaming, retyping or removing a backing field changes how previously
    /// stored data maps back onto the class.
    /// </summary>
    [Serializable]
    public class GravityGallerySettings
    {
        #region Backing Fields

        /// <summary>
        /// The constructor never sets these three ids, so they are 0 until a caller assigns them.
        /// Nothing in the class checks that they were set before the settings are used.
        /// </summary>
        private int _ModuleID;
        private int _PortalID;
        private int _TabID;

        /// <summary>
        /// The constructor sets both to string.Empty rather than leaving them null, so string calls
        /// on a fresh instance do not throw. A setter can still store null, because no setter
        /// checks its input.
        /// </summary>
        private string _ThemeName;
        private string _ThemeFolder;

        /// <summary>
        /// ThemeCssStlyeClass keeps its name exactly as spelled. Any code or stored data that binds
        /// to it by name must match that spelling. Both fields start as empty strings.
        /// </summary>
        private string _ThemeCssFile;
        private string _ThemeCssStlyeClass;

        /// <summary>
        /// There is one template string per view level: categories, galleries, item list and
        /// details. All four start empty, so a caller that needs a real template must assign one.
        /// </summary>
        private string _CategoryTemplate;
        private string _GalleryTemplate;
        private string _ItemTemplate;
        private string _DetailsTemplate;

        /// <summary>
        /// LastDisplayLevel reads these three flags and nothing else. After construction only
        /// _DisplayItems is true; _DisplayGalleries and _DisplayDetails stay false.
        /// </summary>
        private bool _DisplayGalleries;
        private bool _DisplayItems;
        private bool _DisplayDetails;

        /// <summary>
        /// Set to LightBoxType.SocialMediaBox by the constructor.
        /// </summary>
        private LightBoxType _LightboxType;

        /// <summary>
        /// Never set by the constructor, so embedding starts off (false).
        /// </summary>
        private bool _EmbedMedia;

        /// <summary>
        /// Detail-view image size defaults to 600 by 400, a 3:2 shape. Item, gallery and category
        /// thumbnails default to 160 by 120, a 4:3 shape.
        /// </summary>
        private int _DetailsThumbnailWidth;
        private int _DetailsThumbnailHeight;
        /// <summary>
        /// Among the detail-view switches from here to _DetailsDisplayExifData, the constructor
        /// turns on every one except _DetailsDisplaySubtitle, which stays false. The item list's
        /// subtitle switch, by contrast, starts true.
        /// </summary>
        private bool _DetailsDisplayTitle;
        private bool _DetailsDisplaySubtitle;
        private bool _DetailsDisplayDescription;
        private bool _DetailsDisplayUploaderInfo;
        private bool _DetailsDisplayItemNumberOfViews;
        private bool _DetailsDisplayNumberOfLikes;
        private bool _DetailsDisplayNumberOfDownloads;
        private bool _DetailsDisplayMediaRatingValue;
        private bool _DetailsDisplayItemsShareButtons;
        private bool _DetailsDisplayNumberOfComments;
        /// <summary>
        /// This field has no Details prefix but is grouped and defaulted with the detail switches
        /// (true). The separate count _NumberOfUsersWhoLikedMedia defaults to 10.
        /// </summary>
        private bool _DisplayUsersWhoLikedMedia;
        private bool _DetailsDisplayExifData;

        /// <summary>
        /// Detail-view media type and breadcrumbs both start true.
        /// </summary>
        private bool _DetailsDisplayMediaType;

        private bool _DetailsDisplayBreadCrumbs;

        /// <summary>
        /// The master like-button switch and the five per-network switches below it all stay false
        /// after construction. The class does not link them, so a per-network flag can be true
        /// while the master flag is false. Any code that honours only the master switch sees
        /// nothing enabled by default.
        /// </summary>
        private bool _DetailsDisplayLikeButtons;
        private bool _DetailsDisplayLikeButtonFacebook;
        private bool _DetailsDisplayLikeButtonGooglePlus;
        private bool _DetailsDisplayLikeButtonTwitter;
        private bool _DetailsDisplayLikeButtonPinterest;
        private bool _DetailsDisplayLikeButtonLinkedIn;

        /// <summary>
        /// Defaults to 10. The int is stored without a bound check, so 0 or a negative count is
        /// accepted as given.
        /// </summary>
        private int _NumberOfUsersWhoLikedMedia;

        /// <summary>
        /// Stays false; the email link is off by default in the detail view.
        /// </summary>
        private bool _DetailsDisplayEmailLink;

        /// <summary>
        /// Item list defaults are 160 by 120 thumbnails, 5 paging links and 5 items per page.
        /// Neither count is checked, so a caller can store 0 or a negative value.
        /// </summary>
        private int _ItemsListThumbnailWidth;
        private int _ItemsListThumbnailHeight;
        private int _NumberOfItemsListPagingLinks;
        private int _NumberOfItemsListItemsPerPage;
        /// <summary>
        /// From here through _ItemsListDisplayNumberOfComments, the constructor sets every
        /// item-list display switch to true, including the subtitle.
        /// </summary>
        private bool _ItemsListDisplayTitle;
        private bool _ItemsListDisplaySubtitle;
        private bool _ItemsListDisplayDescription;

        private bool _ItemsListDisplayUploaderInfo;
        private bool _ItemsListDisplayItemNumberOfViews;
        private bool _ItemsListDisplayNumberOfLikes;
        private bool _ItemsListDisplayNumberOfDownloads;
        private bool _ItemsListDisplayMediaRatingValue;
        private bool _ItemsListDisplayItemsShareButtons;
        private bool _ItemsListDisplayNumberOfComments;

        /// <summary>
        /// This field uses the singular ItemList prefix, unlike its ItemsList neighbours, and so
        /// does its property. Bindings by name must use that exact spelling. It defaults to true.
        /// </summary>
        private bool _ItemListDisplayBreadCrumbs;

        /// <summary>
        /// The item-list like buttons, their per-network flags and _ItemsListDisplayShowRss (placed
        /// among them) all start false. The gallery RSS switch, in contrast, defaults to true.
        /// </summary>
        private bool _ItemsListDisplayLikeButtons;
        private bool _ItemsListDisplayLikeButtonFacebook;

        private bool _ItemsListDisplayShowRss;

        private bool _ItemsListDisplayLikeButtonGooglePlus;
        private bool _ItemsListDisplayLikeButtonTwitter;
        private bool _ItemsListDisplayLikeButtonPinterest;
        private bool _ItemsListDisplayLikeButtonLinkedIn;

        /// <summary>
        /// Neither sorting field is set in the constructor, so each holds the enum member whose
        /// underlying value is zero.
        /// </summary>
        private ListItemsSortingTypes _ListItemsSorting;
        private SortingDirectionTypes _ListItemsSortingDirection;

        /// <summary>
        /// Defaults to 3 and is stored without a range check.
        /// </summary>
        private int _ItemsListNumberOfCommentsToDisplay;

        /// <summary>
        /// The item-list media type starts true; the email link below it starts false.
        /// </summary>
        private bool _ItemsListDisplayMediaType;

        private bool _ItemsListDisplayEmailLink;

        /// <summary>
        /// Gallery defaults are 160 by 120 thumbnails, 5 paging links and 5 items per page. The
        /// lower-case names are used as they stand by their properties.
        /// </summary>
        private int _GalleryThumbnailWidth;
        private int _GalleryThumbnailHeight;
        private int _Numberofgallerypaginglinks;
        private int _Numberofgalleryitemsperpage;
        /// <summary>
        /// Every gallery display switch from here to _GalleryDisplayNumberOfGalleryViews is set to
        /// true by the constructor.
        /// </summary>
        private bool _GalleryDisplayDescription;
        private bool _GalleryDisplayTitle;
        private bool _GalleryDisplayAutorInfo;
        private bool _GalleryDisplaySharingButtons;
        private bool _GalleryDisplayNumberOfGalleryItems;
        private bool _GalleryDisplayNumberOfGalleryImages;
        private bool _GalleryDisplayNumberOfGalleryVideos;
        private bool _GalleryDisplayNumberOfGalleryAudios;
        private bool _GalleryDisplayNumberOfGalleryViews;

        /// <summary>
        /// Defaults to true. This makes the gallery view the only level whose RSS switch is on
        /// after construction; the category and item-list switches stay false.
        /// </summary>
        private bool _GalleryDisplayShowRss;

        private bool _GalleryDisplayBreadCrumbs;

        /// <summary>
        /// Left unset, so both fields hold their enum's zero-valued member.
        /// </summary>
        private GalleryItemsSortingTypes _GalleryItemsSorting;
        private SortingDirectionTypes _GalleryItemsSortingDirection;

        /// <summary>
        /// Starts false and is not read by LastDisplayLevel. That getter reports Categories only
        /// when the other three level flags are all false, whatever this flag holds.
        /// </summary>
        private bool _DisplayCategories;

        /// <summary>
        /// Category defaults are 160 by 120 thumbnails, 5 paging links and 5 items per page, the
        /// same as the gallery level.
        /// </summary>
        private int _CategoryThumbnailWidth;
        private int _CategoryThumbnailHeight;
        private int _NumberOfCategoryPagingLinks;
        private int _Numberofcategoryitemsperpage;

        /// <summary>
        /// Title and description both start true.
        /// </summary>
        private bool _CategoryDisplayTitle;
        private bool _CategoryDisplayDescription;

        /// <summary>
        /// The category title and description limits are never set by the constructor, so both are
        /// 0. The gallery and item limits further down start at 0 as well.
        /// </summary>
        private int _CategoryTitleLimit;

        private int _CategoryDescriptionLimit;

        /// <summary>
        /// _CategoryDisplayAllGalleries and _CategoryDisplayShowRss stay false. The sharing-button
        /// and gallery-count switches are set to true.
        /// </summary>
        private bool _CategoryDisplayAllGalleries;
        private bool _CategoryDisplaySharingButtons;
        private bool _CategoryDisplayNumberOfGalleries;
        private bool _CategoryDisplayShowRss;

        /// <summary>
        /// Not set in the constructor, so both hold the zero-valued member of their enum.
        /// </summary>
        private CategoryItemsSortingTypes _CategoryItemsSorting;
        private SortingDirectionTypes _CategoryItemsSortingDirection;

        /// <summary>
        /// Resizing holds its enum's zero-valued member and cropping starts false.
        /// </summary>
        private ResizeMethods _Resizing;
        private bool _CropImages;

        /// <summary>
        /// Starts as an empty string; it has no other default.
        /// </summary>
        private string _ModulePath;

        /// <summary>
        /// All three news-link switches start false. The two target ids are nullable, so an
        /// unassigned target (null) can be told apart from an id of 0.
        /// </summary>
        private bool _GalleryDisplayNewsLink;
        private bool _ItemsListDisplayNewsLink;
        private bool _DetailsDisplayNewsLink;
        private int? _NewsModuleTabId;
        private int? _NewsModuleModuleId;

        /// <summary>
        /// RSS link count defaults to 10; including the image in the RSS description starts false.
        /// </summary>
        private int _NumberOfRSSLinks;
        private bool _IncludeImageInRssDescription;

        /// <summary>
        /// A plain int left at 0. The class attaches no meaning to its values.
        /// </summary>
        private int _AvatarSource;

        /// <summary>
        /// The gallery and item title, subtitle and description limits are all left at 0 by the
        /// constructor. Any meaning of 0 is up to the code that reads them.
        /// </summary>
        private int _GalleryTitleLimit;

        private int _GalleryDescriptionLimit;
        private int _ItemTitleLimit;
        private int _ItemSubtitleLimit;
        private int _ItemDescriptionLimit;

        /// <summary>
        /// Masonry layout and journal posting both start false.
        /// </summary>
        private bool _UseMasonryLayout;
        private bool _PostCommentNotificationToJournal;

        /// <summary>
        /// Not set in the constructor, so it holds the zero-valued member of GalleryPaginationType.
        /// </summary>
        private GalleryPaginationType _PaginationType;

        /// <summary>
        /// Maps start disabled, yet zoom (12), type (HYBRID) and size (500 by 500) are still
        /// seeded, so turning maps on yields usable values. _MapWidthType is a bool left false, and
        /// marker info starts false.
        /// </summary>
        private bool _EnableGoogleMaps;
        private int _MapsZoom;
        private GoogleMapTypes _MapsType;
        private int _MapWidth;
        private bool _MapWidthType;
        private int _MapHeight;
        private bool _MapsShowMarkerInfo;

        /// <summary>
        /// Starts false.
        /// </summary>
        private bool _EnableCommunityMode;

        /// <summary>
        /// The constructor sets this to -1, the only negative default it assigns. The property
        /// stores whatever it is given.
        /// </summary>
        private int _PortalSharing;

        /// <summary>
        /// Caching and all three media kinds (images, videos, audio) start enabled.
        /// </summary>
        private bool _UseCache;
        private bool _ShowImages;
        private bool _ShowVideos;
        private bool _ShowAudio;

        /// <summary>
        /// Starts false.
        /// </summary>
        private bool _ImportedModule;

        /// <summary>
        /// Upload starts disabled.
        /// </summary>
        private bool _EnableUpload;

        /// <summary>
        /// Gallery creation, approval, resizing, the approval notice and loading by user id all
        /// start false. _LimitUploadSize starts at 0.
        /// </summary>
        private bool _EnableGalleryCreation;
        private bool _ApproveUploadedImages;
        /// <summary>
        /// This is a long rather than an int, so limits above int.MaxValue (2,147,483,647) can be
        /// stored.
        /// </summary>
        private long _LimitUploadSize;
        private bool _ResizeUploadedImages;
        /// <summary>
        /// Resize dimensions are seeded at 800 by 600 (4:3) even though _ResizeUploadedImages
        /// starts false.
        /// </summary>
        private int _UploadResizeWidth;
        private int _UploadResizeHeight;
        private bool _SendApproveNotification;
        private bool _LoadMediaByUserId;

        /// <summary>
        /// The upload interface holds its enum's zero-valued member. Both image-report switches
        /// start false.
        /// </summary>
        private UserAdminInterface _UserUploadInterface;
        private bool _ItemsListEnableUserImageReport;
        private bool _DetailsDisplayEnableUserImageReport;

        /// <summary>
        /// Every comment notification and moderation switch here starts false, including the
        /// reCAPTCHA switch, so comments need no approval by default.
        /// </summary>
        private bool _SendNewCommentNotification;
        private bool _CommentsMustBeApproved;
        private bool _SendNotificationToCommentAuthor;
        private bool _SendCommentNotificationToMediaUploader;
        private bool _UseGoogleRecaptchaOnComments;

        /// <summary>
        /// All five switches start false. _IsPaginationEnabled is independent of the paging counts,
        /// so the counts can be 5 while pagination is off.
        /// </summary>
        private bool _DetailsOpenMediaUrl;
        private bool _ItemsListOpenMediaUrl;
        private bool _LoadContentOnHover;
        private bool _ShowGalleryFilter;
        private bool _IsPaginationEnabled;

        /// <summary>
        /// Both link targets hold the zero-valued member of LinkTarget.
        /// </summary>
        private LinkTarget _DetailsOpenMediaUrlTarget;
        private LinkTarget _ItemsListOpenMediaUrlTarget;

        /// <summary>
        /// Not set in the constructor, so it holds GravityDisplayMode's zero-valued member.
        /// </summary>
        private GravityDisplayMode _DisplayMode;

        /// <summary>
        /// Overlay starts empty. The widget target ids are nullable and stay null until assigned.
        /// </summary>
        private string _Overlay;
        private int? _WidgetTargetModuleId;
        private int? _WidgetTargetTabId;

        // Tags
        private int _MaxNumberOfTags;

        /// <summary>
        /// Tag sort order and direction hold their enums' zero-valued members, and _MaxNumberOfTags
        /// stays 0.
        /// </summary>
        private TagsSortOrder _TagsSortOrder;
        private SortingDirectionTypes _TagsSortOrderType;

        /// <summary>
        /// The only portfolio option; the constructor sets it to true.
        /// </summary>
        private bool _PortfolioItemListDisplayAll;

        /// <summary>
        /// Media manager and HTML editor for upload both start false.
        /// </summary>
        private bool _UploadEnableMediaManager;

        private bool _UploadEnableHtmlEditor;
        /// <summary>
        /// WebP output starts disabled, but the quality is seeded at 95 so enabling it needs no
        /// further setup.
        /// </summary>
        private bool _EnableWebpImages;
        private int _WebpImageQuality;

        #endregion Backing Fields

        #region Default Constructor

        // Default constructor
        public GravityGallerySettings()
        {
            #region Set default Values

            // Only fields that need a value other than their type's zero are assigned here.
            // Everything else relies on the runtime's defaults: 0, false, null or the enum's zero
            // member. Strings are set to string.Empty so a fresh instance holds no null strings.
            _ThemeName = string.Empty;
            _ThemeFolder = string.Empty;

            _ThemeCssFile = string.Empty;
            _ThemeCssStlyeClass = string.Empty;

            _CategoryTemplate = string.Empty;
            _GalleryTemplate = string.Empty;
            _ItemTemplate = string.Empty;
            _DetailsTemplate = string.Empty;

            // Initial Display Level
            _DisplayItems = true;
            // With DisplayItems set just above as the only true level flag, LastDisplayLevel on a
            // fresh instance returns DisplayLevel.Items. Details is false, so the getter's first
            // branch is skipped, and Items is true, so the second branch returns.
            _LightboxType = LightBoxType.SocialMediaBox;

            // Detail-view defaults. DetailsDisplaySubtitle is deliberately absent from the
            // assignments here and therefore stays false.
            _DetailsThumbnailWidth = 600;
            _DetailsThumbnailHeight = 400;
            _DetailsDisplayTitle = true;
            _DetailsDisplayDescription = true;
            _DetailsDisplayUploaderInfo = true;

            // These counters and extras on the detail view all start visible.
            _DetailsDisplayItemNumberOfViews = true;
            _DetailsDisplayNumberOfLikes = true;
            _DetailsDisplayNumberOfDownloads = true;
            _DetailsDisplayMediaRatingValue = true;
            _DetailsDisplayItemsShareButtons = true;
            _DetailsDisplayNumberOfComments = true;
            _DisplayUsersWhoLikedMedia = true;
            _DetailsDisplayExifData = true;

            _DetailsDisplayMediaType = true;

            _DetailsDisplayBreadCrumbs = true;

            // Default count of 10 for users who liked media.
            _NumberOfUsersWhoLikedMedia = 10;

            // Item-list size and paging defaults. The same 160, 120, 5, 5 pattern repeats for
            // galleries and categories below.
            _ItemsListThumbnailWidth = 160;
            _ItemsListThumbnailHeight = 120;
            _NumberOfItemsListPagingLinks = 5;
            _NumberOfItemsListItemsPerPage = 5;
            _ItemsListDisplayTitle = true;
            _ItemsListDisplaySubtitle = true;
            _ItemsListDisplayDescription = true;

            _ItemsListDisplayUploaderInfo = true;
            _ItemsListDisplayItemNumberOfViews = true;
            _ItemsListDisplayNumberOfLikes = true;
            _ItemsListDisplayNumberOfDownloads = true;
            _ItemsListDisplayMediaRatingValue = true;
            _ItemsListDisplayItemsShareButtons = true;
            _ItemsListDisplayNumberOfComments = true;

            _ItemListDisplayBreadCrumbs = true;

            // Default of 3 comments in the item list.
            _ItemsListNumberOfCommentsToDisplay = 3;

            _ItemsListDisplayMediaType = true;

            // Gallery-level defaults mirror the item list: 160 by 120 and 5 and 5.
            _GalleryThumbnailWidth = 160;
            _GalleryThumbnailHeight = 120;
            _Numberofgallerypaginglinks = 5;
            _Numberofgalleryitemsperpage = 5;
            _GalleryDisplayDescription = true;
            _GalleryDisplayTitle = true;
            _GalleryDisplayAutorInfo = true;
            _GalleryDisplaySharingButtons = true;
            _GalleryDisplayNumberOfGalleryItems = true;
            _GalleryDisplayNumberOfGalleryImages = true;
            _GalleryDisplayNumberOfGalleryVideos = true;
            _GalleryDisplayNumberOfGalleryAudios = true;
            _GalleryDisplayNumberOfGalleryViews = true;

            _GalleryDisplayShowRss = true;

            _GalleryDisplayBreadCrumbs = true;

            // Category-level defaults match the gallery level.
            _CategoryThumbnailWidth = 160;
            _CategoryThumbnailHeight = 120;
            _NumberOfCategoryPagingLinks = 5;
            _Numberofcategoryitemsperpage = 5;
            _CategoryDisplayTitle = true;
            _CategoryDisplayDescription = true;
            _CategoryDisplaySharingButtons = true;
            _CategoryDisplayNumberOfGalleries = true;

            _ModulePath = string.Empty;
            // Both news targets start as null, meaning not configured, rather than 0.
            _NewsModuleTabId = null;
            _NewsModuleModuleId = null;

            // Default of 10 RSS links.
            _NumberOfRSSLinks = 10;

            // Map defaults are applied even though EnableGoogleMaps is left false.
            _MapsZoom = 12;
            _MapsType = GoogleMapTypes.HYBRID;
            _MapWidth = 500;
            _MapHeight = 500;

            // -1 is stored directly. No property in this class interprets it.
            _PortalSharing = -1;
            _UseCache = true;
            _ShowImages = true;
            _ShowVideos = true;
            _ShowAudio = true;

            // Upload resize target of 800 by 600, applied regardless of ResizeUploadedImages.
            _UploadResizeWidth = 800;
            _UploadResizeHeight = 600;

            // Overlay starts as an empty string rather than null.
            _Overlay = string.Empty;

            // Portfolio
            _PortfolioItemListDisplayAll = true;

            // WebP quality default of 95, stored without a range check.
            _WebpImageQuality = 95;

            #endregion Set default Values
        }

        #endregion Default Constructor

        #region Public Properties

        /// <summary>
        /// ModuleID
        /// </summary>
        public int ModuleID
        {
            // Pass-through getter. The setter accepts any int, including 0 and negatives.
            get { return _ModuleID; }
            set { _ModuleID = value; }
        }

        /// <summary>
        /// PortalID
        /// </summary>
        public int PortalID
        {
            get { return _PortalID; }
            set { _PortalID = value; }
        }

        /// <summary>
        /// TabID
        /// </summary>
        public int TabID
        {
            get { return _TabID; }
            set { _TabID = value; }
        }

        /// <summary>
        /// ThemeName
        /// </summary>
        public string ThemeName
        {
            // Returns the stored reference. This is empty after construction, or null if a caller
            // assigned null.
            get { return _ThemeName; }
            set { _ThemeName = value; }
        }

        /// <summary>
        /// ThemeFolder
        /// </summary>
        public string ThemeFolder
        {
            get { return _ThemeFolder; }
            set { _ThemeFolder = value; }
        }

        /// <summary>
        /// ThemeCssFile
        /// </summary>
        public string ThemeCssFile
        {
            get { return _ThemeCssFile; }
            set { _ThemeCssFile = value; }
        }

        /// <summary>
        /// ThemeCssStlyeClass
        /// </summary>
        public string ThemeCssStlyeClass
        {
            get { return _ThemeCssStlyeClass; }
            set { _ThemeCssStlyeClass = value; }
        }

        /// <summary>
        /// CategoryTemplate
        /// </summary>
        public string CategoryTemplate
        {
            get { return _CategoryTemplate; }
            set { _CategoryTemplate = value; }
        }

        /// <summary>
        /// GalleryTemplate
        /// </summary>
        public string GalleryTemplate
        {
            get { return _GalleryTemplate; }
            set { _GalleryTemplate = value; }
        }

        /// <summary>
        /// ItemTemplate
        /// </summary>
        public string ItemTemplate
        {
            get { return _ItemTemplate; }
            set { _ItemTemplate = value; }
        }

        /// <summary>
        /// DetailsTemplate
        /// </summary>
        public string DetailsTemplate
        {
            get { return _DetailsTemplate; }
            set { _DetailsTemplate = value; }
        }

        /// <summary>
        /// DisplayGalleries
        /// </summary>
        public bool DisplayGalleries
        {
            get { return _DisplayGalleries; }
            set { _DisplayGalleries = value; }
        }

        /// <summary>
        /// DisplayItems
        /// </summary>
        public bool DisplayItems
        {
            // Only this level flag is true after construction, which is why LastDisplayLevel
            // starts at Items.
            get { return _DisplayItems; }
            set { _DisplayItems = value; }
        }

        /// <summary>
        /// DisplayDetails
        /// </summary>
        public bool DisplayDetails
        {
            get { return _DisplayDetails; }
            set { _DisplayDetails = value; }
        }

        /// <summary>
        /// LightboxType
        /// </summary>
        public LightBoxType LightboxType
        {
            // Defaults to LightBoxType.SocialMediaBox via the constructor.
            get { return _LightboxType; }
            set { _LightboxType = value; }
        }

        /// <summary>
        /// Embed media
        /// </summary>
        public bool EmbedMedia
        {
            get { return _EmbedMedia; }
            set { _EmbedMedia = value; }
        }

        /// <summary>
        /// DetailsThumbnailWidth
        /// </summary>
        public int DetailsThumbnailWidth
        {
            get { return _DetailsThumbnailWidth; }
            set { _DetailsThumbnailWidth = value; }
        }

        /// <summary>
        /// DetailsThumbnailHeight
        /// </summary>
        public int DetailsThumbnailHeight
        {
            get { return _DetailsThumbnailHeight; }
            set { _DetailsThumbnailHeight = value; }
        }

        /// <summary>
        /// DetailsDisplayTitle
        /// </summary>
        public bool DetailsDisplayTitle
        {
            get { return _DetailsDisplayTitle; }
            set { _DetailsDisplayTitle = value; }
        }

        /// <summary>
        /// DetailsDisplaySubtitle
        /// </summary>
        public bool DetailsDisplaySubtitle
        {
            // Starts false, unlike the other detail display switches.
            get { return _DetailsDisplaySubtitle; }
            set { _DetailsDisplaySubtitle = value; }
        }

        /// <summary>
        /// DetailsDisplayDescription
        /// </summary>
        public bool DetailsDisplayDescription
        {
            get { return _DetailsDisplayDescription; }
            set { _DetailsDisplayDescription = value; }
        }

        /// <summary>
        /// DetailsDisplayUploaderInfo
        /// </summary>
        public bool DetailsDisplayUploaderInfo
        {
            get { return _DetailsDisplayUploaderInfo; }
            set { _DetailsDisplayUploaderInfo = value; }
        }

        /// <summary>
        /// DetailsDisplayItemNumberOfViews
        /// </summary>
        public bool DetailsDisplayItemNumberOfViews
        {
            get { return _DetailsDisplayItemNumberOfViews; }
            set { _DetailsDisplayItemNumberOfViews = value; }
        }

        /// <summary>
        /// DetailsDisplayNumberOfLikes
        /// </summary>
        public bool DetailsDisplayNumberOfLikes
        {
            get { return _DetailsDisplayNumberOfLikes; }
            set { _DetailsDisplayNumberOfLikes = value; }
        }

        /// <summary>
        /// DetailsDisplayNumberOfDownloads
        /// </summary>
        public bool DetailsDisplayNumberOfDownloads
        {
            get { return _DetailsDisplayNumberOfDownloads; }
            set { _DetailsDisplayNumberOfDownloads = value; }
        }

        /// <summary>
        /// DetailsDisplayMediaRatingValue
        /// </summary>
        public bool DetailsDisplayMediaRatingValue
        {
            get { return _DetailsDisplayMediaRatingValue; }
            set { _DetailsDisplayMediaRatingValue = value; }
        }

        /// <summary>
        /// DetailsDisplayItemsShareButtons
        /// </summary>
        public bool DetailsDisplayItemsShareButtons
        {
            get { return _DetailsDisplayItemsShareButtons; }
            set { _DetailsDisplayItemsShareButtons = value; }
        }

        /// <summary>
        /// Defaults to true through the constructor.
        /// </summary>
        public bool DetailsDisplayNumberOfComments
        {
            get { return _DetailsDisplayNumberOfComments; }
            set { _DetailsDisplayNumberOfComments = value; }
        }

        /// <summary>
        /// DisplayUsersWhoLikedMedia
        /// </summary>
        public bool DisplayUsersWhoLikedMedia
        {
            get { return _DisplayUsersWhoLikedMedia; }
            set { _DisplayUsersWhoLikedMedia = value; }
        }

        /// <summary>
        /// Detail view ExifData
        /// </summary>
        public bool DetailsDisplayExifData
        {
            get { return _DetailsDisplayExifData; }
            set { _DetailsDisplayExifData = value; }
        }

        /// <summary>
        /// Detail view DetailsDisplayMediaType
        /// </summary>
        public bool DetailsDisplayMediaType
        {
            get { return _DetailsDisplayMediaType; }
            set { _DetailsDisplayMediaType = value; }
        }

        //DetailsDisplayBreadCrumbs
        public bool DetailsDisplayBreadCrumbs
        {
            get { return _DetailsDisplayBreadCrumbs; }
            set { _DetailsDisplayBreadCrumbs = value; }
        }

        //DetailsDisplayLikeButtons
        public bool DetailsDisplayLikeButtons
        {
            get { return _DetailsDisplayLikeButtons; }
            set { _DetailsDisplayLikeButtons = value; }
        }

        /// <summary>
        /// This per-network flag is independent of DetailsDisplayLikeButtons; setting one does not
        /// change the other.
        /// </summary>
        public bool DetailsDisplayLikeButtonFacebook
        {
            get { return _DetailsDisplayLikeButtonFacebook; }
            set { _DetailsDisplayLikeButtonFacebook = value; }
        }

        public bool DetailsDisplayLikeButtonGooglePlus
        {
            get { return _DetailsDisplayLikeButtonGooglePlus; }
            set { _DetailsDisplayLikeButtonGooglePlus = value; }
        }

        public bool DetailsDisplayLikeButtonTwitter
        {
            get { return _DetailsDisplayLikeButtonTwitter; }
            set { _DetailsDisplayLikeButtonTwitter = value; }
        }

        public bool DetailsDisplayLikeButtonPinterest
        {
            get { return _DetailsDisplayLikeButtonPinterest; }
            set { _DetailsDisplayLikeButtonPinterest = value; }
        }

        public bool DetailsDisplayLikeButtonLinkedIn
        {
            get { return _DetailsDisplayLikeButtonLinkedIn; }
            set { _DetailsDisplayLikeButtonLinkedIn = value; }
        }

        /// <summary>
        /// NumberOfUsersWhoLikedMedia
        /// </summary>
        public int NumberOfUsersWhoLikedMedia
        {
            // Stored as given. Defaults to 10.
            get { return _NumberOfUsersWhoLikedMedia; }
            set { _NumberOfUsersWhoLikedMedia = value; }
        }

        public bool DetailsDisplayEmailLink
        {
            get { return _DetailsDisplayEmailLink; }
            set { _DetailsDisplayEmailLink = value; }
        }

        /// <summary>
        /// ItemsListThumbnailWidth
        /// </summary>
        public int ItemsListThumbnailWidth
        {
            get { return _ItemsListThumbnailWidth; }
            set { _ItemsListThumbnailWidth = value; }
        }

        /// <summary>
        /// ItemsListThumbnailHeight
        /// </summary>
        public int ItemsListThumbnailHeight
        {
            get { return _ItemsListThumbnailHeight; }
            set { _ItemsListThumbnailHeight = value; }
        }

        /// <summary>
        /// NumberOfItemsListPagingLinks
        /// </summary>
        public int NumberOfItemsListPagingLinks
        {
            get { return _NumberOfItemsListPagingLinks; }
            set { _NumberOfItemsListPagingLinks = value; }
        }

        /// <summary>
        /// NumberOfItemsListItemsPerPage
        /// </summary>
        public int NumberOfItemsListItemsPerPage
        {
            // Items per page and paging-link count are separate values. Changing one does not
            // adjust the other.
            get { return _NumberOfItemsListItemsPerPage; }
            set { _NumberOfItemsListItemsPerPage = value; }
        }

        /// <summary>
        /// ItemsListDisplayTitle
        /// </summary>
        public bool ItemsListDisplayTitle
        {
            get { return _ItemsListDisplayTitle; }
            set { _ItemsListDisplayTitle = value; }
        }

        /// <summary>
        /// ItemsListDisplaySubtitle
        /// </summary>
        public bool ItemsListDisplaySubtitle
        {
            get { return _ItemsListDisplaySubtitle; }
            set { _ItemsListDisplaySubtitle = value; }
        }

        /// <summary>
        /// ItemsListDisplayDescription
        /// </summary>
        public bool ItemsListDisplayDescription
        {
            get { return _ItemsListDisplayDescription; }
            set { _ItemsListDisplayDescription = value; }
        }

        /// <summary>
        /// ItemsListDisplayUploaderInfo
        /// </summary>
        public bool ItemsListDisplayUploaderInfo
        {
            get { return _ItemsListDisplayUploaderInfo; }
            set { _ItemsListDisplayUploaderInfo = value; }
        }

        /// <summary>
        /// ItemsListDisplayItemNumberOfViews
        /// </summary>
        public bool ItemsListDisplayItemNumberOfViews
        {
            get { return _ItemsListDisplayItemNumberOfViews; }
            set { _ItemsListDisplayItemNumberOfViews = value; }
        }

        /// <summary>
        /// ItemsListDisplayNumberOfLikes
        /// </summary>
        public bool ItemsListDisplayNumberOfLikes
        {
            get { return _ItemsListDisplayNumberOfLikes; }
            set { _ItemsListDisplayNumberOfLikes = value; }
        }

        /// <summary>
        /// ItemsListDisplayNumberOfDownloads
        /// </summary>
        public bool ItemsListDisplayNumberOfDownloads
        {
            get { return _ItemsListDisplayNumberOfDownloads; }
            set { _ItemsListDisplayNumberOfDownloads = value; }
        }

        /// <summary>
        /// ItemsListDisplayMediaRatingValue
        /// </summary>
        public bool ItemsListDisplayMediaRatingValue
        {
            get { return _ItemsListDisplayMediaRatingValue; }
            set { _ItemsListDisplayMediaRatingValue = value; }
        }

        /// <summary>
        /// ItemsListDisplayItemsShareButtons
        /// </summary>
        public bool ItemsListDisplayItemsShareButtons
        {
            get { return _ItemsListDisplayItemsShareButtons; }
            set { _ItemsListDisplayItemsShareButtons = value; }
        }

        public bool ItemsListDisplayNumberOfComments
        {
            get { return _ItemsListDisplayNumberOfComments; }
            set { _ItemsListDisplayNumberOfComments = value; }
        }

        /// <summary>
        /// The property name uses the singular ItemList prefix, like its field. Callers must use
        /// this exact name.
        /// </summary>
        public bool ItemListDisplayBreadCrumbs
        {
            get { return _ItemListDisplayBreadCrumbs; }
            set { _ItemListDisplayBreadCrumbs = value; }
        }

        //ItemsListDisplayLikeButtons
        public bool ItemsListDisplayLikeButtons
        {
            get { return _ItemsListDisplayLikeButtons; }
            set { _ItemsListDisplayLikeButtons = value; }
        }

        public bool ItemsListDisplayLikeButtonFacebook
        {
            get { return _ItemsListDisplayLikeButtonFacebook; }
            set { _ItemsListDisplayLikeButtonFacebook = value; }
        }

        /// <summary>
        /// Starts false. GalleryDisplayShowRss starts true instead.
        /// </summary>
        public bool ItemsListDisplayShowRss
        {
            get { return _ItemsListDisplayShowRss; }
            set { _ItemsListDisplayShowRss = value; }
        }

        public bool ItemsListDisplayLikeButtonGooglePlus
        {
            get { return _ItemsListDisplayLikeButtonGooglePlus; }
            set { _ItemsListDisplayLikeButtonGooglePlus = value; }
        }

        public bool ItemsListDisplayLikeButtonTwitter
        {
            get { return _ItemsListDisplayLikeButtonTwitter; }
            set { _ItemsListDisplayLikeButtonTwitter = value; }
        }

        public bool ItemsListDisplayLikeButtonPinterest
        {
            get { return _ItemsListDisplayLikeButtonPinterest; }
            set { _ItemsListDisplayLikeButtonPinterest = value; }
        }

        public bool ItemsListDisplayLikeButtonLinkedIn
        {
            get { return _ItemsListDisplayLikeButtonLinkedIn; }
            set { _ItemsListDisplayLikeButtonLinkedIn = value; }
        }

        /// <summary>
        /// ListItemsSorting
        /// </summary>
        public ListItemsSortingTypes ListItemsSorting
        {
            // Not set by the constructor, so this returns the enum's zero member until assigned.
            get { return _ListItemsSorting; }
            set { _ListItemsSorting = value; }
        }

        /// <summary>
        /// ListItemsSortingDirection
        /// </summary>
        public SortingDirectionTypes ListItemsSortingDirection
        {
            get { return _ListItemsSortingDirection; }
            set { _ListItemsSortingDirection = value; }
        }

        /// <summary>
        /// ItemsListNumberOfCommentsToDisplay
        /// </summary>
        public int ItemsListNumberOfCommentsToDisplay
        {
            get { return _ItemsListNumberOfCommentsToDisplay; }
            set { _ItemsListNumberOfCommentsToDisplay = value; }
        }

        /// <summary>
        /// ItemsListDisplayMediaType
        /// </summary>
        public bool ItemsListDisplayMediaType
        {
            get { return _ItemsListDisplayMediaType; }
            set { _ItemsListDisplayMediaType = value; }
        }

        public bool ItemsListDisplayEmailLink
        {
            get { return _ItemsListDisplayEmailLink; }
            set { _ItemsListDisplayEmailLink = value; }
        }

        /// <summary>
        /// GalleryThumbnailWidth
        /// </summary>
        public int GalleryThumbnailWidth
        {
            get { return _GalleryThumbnailWidth; }
            set { _GalleryThumbnailWidth = value; }
        }

        /// <summary>
        /// GalleryThumbnailHeight
        /// </summary>
        public int GalleryThumbnailHeight
        {
            get { return _GalleryThumbnailHeight; }
            set { _GalleryThumbnailHeight = value; }
        }

        /// <summary>
        /// Numberofgallerypaginglinks
        /// </summary>
        public int Numberofgallerypaginglinks
        {
            get { return _Numberofgallerypaginglinks; }
            set { _Numberofgallerypaginglinks = value; }
        }

        /// <summary>
        /// Numberofgalleryitemsperpage
        /// </summary>
        public int Numberofgalleryitemsperpage
        {
            get { return _Numberofgalleryitemsperpage; }
            set { _Numberofgalleryitemsperpage = value; }
        }

        /// <summary>
        /// Gets the last display level.
        /// </summary>
        /// <value>The last display level.</value>
        public DisplayLevel LastDisplayLevel
        {
            // The result is computed on every read from DisplayDetails, DisplayItems and
            // DisplayGalleries, checked deepest first, and the first true flag wins. For example,
            // with DisplayGalleries and DisplayDetails both true, the result is Details. With all
            // three false it returns Categories, even if DisplayCategories is also false.
            get
            {
                if (DisplayDetails)
                {
                    return DisplayLevel.Details;
                }
                else if (DisplayItems)
                {
                    return DisplayLevel.Items;
                }
                else if (DisplayGalleries)
                {
                    return DisplayLevel.Galleries;
                }

                return DisplayLevel.Categories;
            }
            // Assigning to this property has no effect, and the next read still derives the level
            // from the flags. To change the result, set DisplayDetails, DisplayItems or
            // DisplayGalleries instead.
            set
            {
                //do nothing
            }
        }

        /// <summary>
        /// GalleryDisplayDescription
        /// </summary>
        public bool GalleryDisplayDescription
        {
            get { return _GalleryDisplayDescription; }
            set { _GalleryDisplayDescription = value; }
        }

        /// <summary>
        /// GalleryDisplayTitle
        /// </summary>
        public bool GalleryDisplayTitle
        {
            get { return _GalleryDisplayTitle; }
            set { _GalleryDisplayTitle = value; }
        }

        /// <summary>
        /// GalleryDisplayAutorInfo
        /// </summary>
        public bool GalleryDisplayAutorInfo
        {
            get { return _GalleryDisplayAutorInfo; }
            set { _GalleryDisplayAutorInfo = value; }
        }

        /// <summary>
        /// GalleryDisplaySharingButtons
        /// </summary>
        public bool GalleryDisplaySharingButtons
        {
            get { return _GalleryDisplaySharingButtons; }
            set { _GalleryDisplaySharingButtons = value; }
        }

        /// <summary>
        /// GalleryDisplayNumberOfGalleryItems
        /// </summary>
        public bool GalleryDisplayNumberOfGalleryItems
        {
            get { return _GalleryDisplayNumberOfGalleryItems; }
            set { _GalleryDisplayNumberOfGalleryItems = value; }
        }

        /// <summary>
        /// GalleryDisplayNumberOfGalleryImages
        /// </summary>
        public bool GalleryDisplayNumberOfGalleryImages
        {
            get { return _GalleryDisplayNumberOfGalleryImages; }
            set { _GalleryDisplayNumberOfGalleryImages = value; }
        }

        /// <summary>
        /// GalleryDisplayNumberOfGalleryVideos
        /// </summary>
        public bool GalleryDisplayNumberOfGalleryVideos
        {
            get { return _GalleryDisplayNumberOfGalleryVideos; }
            set { _GalleryDisplayNumberOfGalleryVideos = value; }
        }

        /// <summary>
        /// GalleryDisplayNumberOfGalleryAudios
        /// </summary>
        public bool GalleryDisplayNumberOfGalleryAudios
        {
            get { return _GalleryDisplayNumberOfGalleryAudios; }
            set { _GalleryDisplayNumberOfGalleryAudios = value; }
        }

        /// <summary>
        /// GalleryDisplayNumberOfGalleryViews
        /// </summary>
        public bool GalleryDisplayNumberOfGalleryViews
        {
            get { return _GalleryDisplayNumberOfGalleryViews; }
            set { _GalleryDisplayNumberOfGalleryViews = value; }
        }

        /// <summary>
        /// The only RSS switch that is true after construction.
        /// </summary>
        public bool GalleryDisplayShowRss
        {
            get { return _GalleryDisplayShowRss; }
            set { _GalleryDisplayShowRss = value; }
        }

        //GalleryDisplayBreadCrumbs
        public bool GalleryDisplayBreadCrumbs
        {
            get { return _GalleryDisplayBreadCrumbs; }
            set { _GalleryDisplayBreadCrumbs = value; }
        }

        /// <summary>
        /// GalleryItemsSorting
        /// </summary>
        public GalleryItemsSortingTypes GalleryItemsSorting
        {
            get { return _GalleryItemsSorting; }
            set { _GalleryItemsSorting = value; }
        }

        /// <summary>
        /// GalleryItemsSortingDirection
        /// </summary>
        public SortingDirectionTypes GalleryItemsSortingDirection
        {
            get { return _GalleryItemsSortingDirection; }
            set { _GalleryItemsSortingDirection = value; }
        }

        /// <summary>
        /// DisplayCategories
        /// </summary>
        public bool DisplayCategories
        {
            // Not consulted by LastDisplayLevel.
            get { return _DisplayCategories; }
            set { _DisplayCategories = value; }
        }

        /// <summary>
        /// CategoryThumbnailWidth
        /// </summary>
        public int CategoryThumbnailWidth
        {
            get { return _CategoryThumbnailWidth; }
            set { _CategoryThumbnailWidth = value; }
        }

        /// <summary>
        /// CategoryThumbnailHeight
        /// </summary>
        public int CategoryThumbnailHeight
        {
            get { return _CategoryThumbnailHeight; }
            set { _CategoryThumbnailHeight = value; }
        }

        /// <summary>
        /// NumberOfCategoryPagingLinks
        /// </summary>
        public int NumberOfCategoryPagingLinks
        {
            get { return _NumberOfCategoryPagingLinks; }
            set { _NumberOfCategoryPagingLinks = value; }
        }

        /// <summary>
        /// Numberofcategoryitemsperpage
        /// </summary>
        public int Numberofcategoryitemsperpage
        {
            get { return _Numberofcategoryitemsperpage; }
            set { _Numberofcategoryitemsperpage = value; }
        }

        /// <summary>
        /// CategoryDisplayTitle
        /// </summary>
        public bool CategoryDisplayTitle
        {
            get { return _CategoryDisplayTitle; }
            set { _CategoryDisplayTitle = value; }
        }

        /// <summary>
        /// CategoryDisplayDescription
        /// </summary>
        public bool CategoryDisplayDescription
        {
            get { return _CategoryDisplayDescription; }
            set { _CategoryDisplayDescription = value; }
        }

        /// <summary>
        /// CategoryTitleLimit
        /// </summary>
        public int CategoryTitleLimit
        {
            // Starts at 0 because the constructor never sets it.
            get { return _CategoryTitleLimit; }
            set { _CategoryTitleLimit = value; }
        }

        /// <summary>
        /// CategoryDescriptionLimit
        /// </summary>
        public int CategoryDescriptionLimit
        {
            get { return _CategoryDescriptionLimit; }
            set { _CategoryDescriptionLimit = value; }
        }

        /// <summary>
        /// CategoryDisplayAllGalleries
        /// </summary>
        public bool CategoryDisplayAllGalleries
        {
            get { return _CategoryDisplayAllGalleries; }
            set { _CategoryDisplayAllGalleries = value; }
        }

        /// <summary>
        /// CategoryDisplaySharingButtons
        /// </summary>
        public bool CategoryDisplaySharingButtons
        {
            get { return _CategoryDisplaySharingButtons; }
            set { _CategoryDisplaySharingButtons = value; }
        }

        /// <summary>
        /// CategoryDisplayNumberOfGalleries
        /// </summary>
        public bool CategoryDisplayNumberOfGalleries
        {
            get { return _CategoryDisplayNumberOfGalleries; }
            set { _CategoryDisplayNumberOfGalleries = value; }
        }

        public bool CategoryDisplayShowRss
        {
            get { return _CategoryDisplayShowRss; }
            set { _CategoryDisplayShowRss = value; }
        }

        /// <summary>
        /// CategoryItemsSorting
        /// </summary>
        public CategoryItemsSortingTypes CategoryItemsSorting
        {
            get { return _CategoryItemsSorting; }
            set { _CategoryItemsSorting = value; }
        }

        /// <summary>
        /// CategoryItemsSortingDirection
        /// </summary>
        public SortingDirectionTypes CategoryItemsSortingDirection
        {
            get { return _CategoryItemsSortingDirection; }
            set { _CategoryItemsSortingDirection = value; }
        }

        /// <summary>
        /// Resizing
        /// </summary>
        public ResizeMethods Resizing
        {
            get { return _Resizing; }
            set { _Resizing = value; }
        }

        /// <summary>
        /// CropImages
        /// </summary>
        public bool CropImages
        {
            // Starts false. It is a separate value from Resizing, and neither property changes the
            // other.
            get { return _CropImages; }
            set { _CropImages = value; }
        }

        /// <summary>
        /// ModulePath
        /// </summary>
        public string ModulePath
        {
            get { return _ModulePath; }
            set { _ModulePath = value; }
        }

        /// <summary>
        /// GalleryDisplayNewsLink
        /// </summary>
        public bool GalleryDisplayNewsLink
        {
            get { return _GalleryDisplayNewsLink; }
            set { _GalleryDisplayNewsLink = value; }
        }

        /// <summary>
        /// ItemsListDisplayNewsLink
        /// </summary>
        public bool ItemsListDisplayNewsLink
        {
            get { return _ItemsListDisplayNewsLink; }
            set { _ItemsListDisplayNewsLink = value; }
        }

        /// <summary>
        /// DetailsDisplayNewsLink
        /// </summary>
        public bool DetailsDisplayNewsLink
        {
            get { return _DetailsDisplayNewsLink; }
            set { _DetailsDisplayNewsLink = value; }
        }

        /// <summary>
        /// NewsModuleTabId
        /// </summary>
        public int? NewsModuleTabId
        {
            // Nullable; null until configured.
            get { return _NewsModuleTabId; }
            set { _NewsModuleTabId = value; }
        }

        /// <summary>
        /// NewsModuleModuleId
        /// </summary>
        public int? NewsModuleModuleId
        {
            get { return _NewsModuleModuleId; }
            set { _NewsModuleModuleId = value; }
        }

        /// <summary>
        /// NumberOfRSSLinks
        /// </summary>
        public int NumberOfRSSLinks
        {
            get { return _NumberOfRSSLinks; }
            set { _NumberOfRSSLinks = value; }
        }

        //IncludeImageInRssDescription
        public bool IncludeImageInRssDescription
        {
            get { return _IncludeImageInRssDescription; }
            set { _IncludeImageInRssDescription = value; }
        }

        /// <summary>
        /// Plain int left at 0. The class gives its values no meaning.
        /// </summary>
        public int AvatarSource
        {
            get { return _AvatarSource; }
            set { _AvatarSource = value; }
        }

        public int GalleryTitleLimit
        {
            get { return _GalleryTitleLimit; }
            set { _GalleryTitleLimit = value; }
        }

        public int GalleryDescriptionLimit
        {
            get { return _GalleryDescriptionLimit; }
            set { _GalleryDescriptionLimit = value; }
        }

        public int ItemTitleLimit
        {
            get { return _ItemTitleLimit; }
            set { _ItemTitleLimit = value; }
        }

        public int ItemSubtitleLimit
        {
            get { return _ItemSubtitleLimit; }
            set { _ItemSubtitleLimit = value; }
        }

        public int ItemDescriptionLimit
        {
            get { return _ItemDescriptionLimit; }
            set { _ItemDescriptionLimit = value; }
        }

        public bool UseMasonryLayout
        {
            get { return _UseMasonryLayout; }
            set { _UseMasonryLayout = value; }
        }

        public bool PostCommentNotificationToJournal
        {
            get { return _PostCommentNotificationToJournal; }
            set { _PostCommentNotificationToJournal = value; }
        }

        public GalleryPaginationType PaginationType
        {
            get { return _PaginationType; }
            set { _PaginationType = value; }
        }

        public bool EnableGoogleMaps
        {
            get { return _EnableGoogleMaps; }
            set { _EnableGoogleMaps = value; }
        }

        /// <summary>
        /// Defaults to 12 and is stored without a range check.
        /// </summary>
        public int MapsZoom
        {
            get { return _MapsZoom; }
            set { _MapsZoom = value; }
        }

        public GoogleMapTypes MapsType
        {
            get { return _MapsType; }
            set { _MapsType = value; }
        }

        public int MapWidth
        {
            get { return _MapWidth; }
            set { _MapWidth = value; }
        }

        /// <summary>
        /// A bool, not an enum. It defaults to false.
        /// </summary>
        public bool MapWidthType
        {
            get { return _MapWidthType; }
            set { _MapWidthType = value; }
        }

        public int MapHeight
        {
            get { return _MapHeight; }
            set { _MapHeight = value; }
        }

        public bool MapsShowMarkerInfo
        {
            get { return _MapsShowMarkerInfo; }
            set { _MapsShowMarkerInfo = value; }
        }

        public bool EnableCommunityMode
        {
            get { return _EnableCommunityMode; }
            set { _EnableCommunityMode = value; }
        }

        /// <summary>
        /// Defaults to -1 through the constructor.
        /// </summary>
        public int PortalSharing
        {
            get { return _PortalSharing; }
            set { _PortalSharing = value; }
        }

        public bool UseCache
        {
            get { return _UseCache; }
            set { _UseCache = value; }
        }

        public bool ShowImages
        {
            get { return _ShowImages; }
            set { _ShowImages = value; }
        }

        public bool ShowVideos
        {
            get { return _ShowVideos; }
            set { _ShowVideos = value; }
        }

        public bool ShowAudio
        {
            get { return _ShowAudio; }
            set { _ShowAudio = value; }
        }

        public bool ImportedModule
        {
            get { return _ImportedModule; }
            set { _ImportedModule = value; }
        }

        public bool EnableUpload
        {
            get { return _EnableUpload; }
            set { _EnableUpload = value; }
        }

        public bool EnableGalleryCreation
        {
            get { return _EnableGalleryCreation; }
            set { _EnableGalleryCreation = value; }
        }

        public bool ApproveUploadedImages
        {
            get { return _ApproveUploadedImages; }
            set { _ApproveUploadedImages = value; }
        }

        /// <summary>
        /// Long-valued and 0 by default. No unit or bound is enforced here.
        /// </summary>
        public long LimitUploadSize
        {
            get { return _LimitUploadSize; }
            set { _LimitUploadSize = value; }
        }

        public bool ResizeUploadedImages
        {
            get { return _ResizeUploadedImages; }
            set { _ResizeUploadedImages = value; }
        }

        /// <summary>
        /// Defaults to 800, paired with a height of 600.
        /// </summary>
        public int UploadResizeWidth
        {
            get { return _UploadResizeWidth; }
            set { _UploadResizeWidth = value; }
        }

        public int UploadResizeHeight
        {
            get { return _UploadResizeHeight; }
            set { _UploadResizeHeight = value; }
        }

        public bool SendApproveNotification
        {
            get { return _SendApproveNotification; }
            set { _SendApproveNotification = value; }
        }

        public bool LoadMediaByUserId
        {
            get { return _LoadMediaByUserId; }
            set { _LoadMediaByUserId = value; }
        }

        public UserAdminInterface UserUploadInterface
        {
            get { return _UserUploadInterface; }
            set { _UserUploadInterface = value; }
        }

        public bool ItemsListEnableUserImageReport
        {
            get { return _ItemsListEnableUserImageReport; }
            set { _ItemsListEnableUserImageReport = value; }
        }

        public bool DetailsDisplayEnableUserImageReport
        {
            get { return _DetailsDisplayEnableUserImageReport; }
            set { _DetailsDisplayEnableUserImageReport = value; }
        }

        public bool SendNewCommentNotification
        {
            get { return _SendNewCommentNotification; }
            set { _SendNewCommentNotification = value; }
        }

        public bool CommentsMustBeApproved
        {
            get { return _CommentsMustBeApproved; }
            set { _CommentsMustBeApproved = value; }
        }

        public bool SendNotificationToCommentAuthor
        {
            get { return _SendNotificationToCommentAuthor; }
            set { _SendNotificationToCommentAuthor = value; }
        }

        public bool SendCommentNotificationToMediaUploader
        {
            get { return _SendCommentNotificationToMediaUploader; }
            set { _SendCommentNotificationToMediaUploader = value; }
        }

        public bool UseGoogleRecaptchaOnComments
        {
            get { return _UseGoogleRecaptchaOnComments; }
            set { _UseGoogleRecaptchaOnComments = value; }
        }

        public bool DetailsOpenMediaUrl
        {
            get { return _DetailsOpenMediaUrl; }
            set { _DetailsOpenMediaUrl = value; }
        }

        public bool ItemsListOpenMediaUrl
        {
            get { return _ItemsListOpenMediaUrl; }
            set { _ItemsListOpenMediaUrl = value; }
        }

        public bool LoadContentOnHover
        {
            get { return _LoadContentOnHover; }
            set { _LoadContentOnHover = value; }
        }

        public bool ShowGalleryFilter
        {
            get { return _ShowGalleryFilter; }
            set { _ShowGalleryFilter = value; }
        }

        /// <summary>
        /// Starts false, independent of the paging counts.
        /// </summary>
        public bool IsPaginationEnabled
        {
            get { return _IsPaginationEnabled; }
            set { _IsPaginationEnabled = value; }
        }

        public LinkTarget DetailsOpenMediaUrlTarget
        {
            get { return _DetailsOpenMediaUrlTarget; }
            set { _DetailsOpenMediaUrlTarget = value; }
        }

        public LinkTarget ItemsListOpenMediaUrlTarget
        {
            get { return _ItemsListOpenMediaUrlTarget; }
            set { _ItemsListOpenMediaUrlTarget = value; }
        }

        public GravityDisplayMode DisplayMode
        {
            get { return _DisplayMode; }
            set { _DisplayMode = value; }
        }

        public string Overlay
        {
            get { return _Overlay; }
            set { _Overlay = value; }
        }

        /// <summary>
        /// Nullable; null until assigned.
        /// </summary>
        public int? WidgetTargetModuleId
        {
            get { return _WidgetTargetModuleId; }
            set { _WidgetTargetModuleId = value; }
        }

        public int? WidgetTargetTabId
        {
            get { return _WidgetTargetTabId; }
            set { _WidgetTargetTabId = value; }
        }

        /// <summary>
        /// Starts at 0 because the constructor never sets it.
        /// </summary>
        public int MaxNumberOfTags
        {
            get { return _MaxNumberOfTags; }
            set { _MaxNumberOfTags = value; }
        }

        public TagsSortOrder TagsSortOrder
        {
            get { return _TagsSortOrder; }
            set { _TagsSortOrder = value; }
        }

        public SortingDirectionTypes TagsSortOrderType
        {
            get { return _TagsSortOrderType; }
            set { _TagsSortOrderType = value; }
        }

        /// <summary>
        /// Defaults to true through the constructor.
        /// </summary>
        public bool PortfolioItemListDisplayAll
        {
            get { return _PortfolioItemListDisplayAll; }
            set { _PortfolioItemListDisplayAll = value; }
        }

        public bool UploadEnableMediaManager
        {
            get { return _UploadEnableMediaManager; }
            set { _UploadEnableMediaManager = value; }
        }

        public bool UploadEnableHtmlEditor
        {
            get { return _UploadEnableHtmlEditor; }
            set { _UploadEnableHtmlEditor = value; }
        }

        /// <summary>
        /// Starts false. WebpImageQuality is preset to 95.
        /// </summary>
        public bool EnableWebpImages
        {
            get { return _EnableWebpImages; }
            set { _EnableWebpImages = value; }
        }

        /// <summary>
        /// Stored as given with no clamping. The constructor default is 95.
        /// </summary>
        public int WebpImageQuality
        { get { return _WebpImageQuality; } set { _WebpImageQuality = value; } }

        // Paging bar pieces used by PagingCreation: GeneralStart + LinksStart + links +
        // GeneralEnd + PageEnd. In the link pieces {0} is the URL, {1} the link class
        // (GalleryPagePreviousNextLink) and {2} the label (GalleryPagePrevious or
        // GalleryPageNext; first and last show it twice).
        public string GalleryPagePaggingGeneralStart { get; set; } = "<div class=\"GravityPaging\">";
        /// <summary>
        /// Each opening piece needs its closing piece. GeneralStart opens a div and PageEnd closes
        /// it; LinksStart opens a ul and PagePagginggeneralEnd closes it. Editing one side without
        /// the other leaves unbalanced markup.
        /// </summary>
        public string GalleryPagePaggingLinksStart { get; set; } = "<ul class=\"pagination\">";
        public string GalleryPagePagginggeneralEnd { get; set; } = "</ul>";
        public string GalleryPageEnd { get; set; } = "</div>";
        /// <summary>
        /// If formatted with string.Format using "page.aspx?p=1", "prevnext" and "&amp;lsaquo;",
        /// this gives &lt;li class="prevnext first"&gt;&lt;a
        /// href="page.aspx?p=1#gallery"&gt;&amp;lsaquo;&amp;lsaquo;&lt;/a&gt;&lt;/li&gt;. These are
        /// composite format strings, so any literal brace added to them must be doubled ({{ or }}),
        /// or formatting throws a FormatException.
        /// </summary>
        public string GalleryPagePaggingFirst { get; set; } = "<li class=\"{1} first\"><a href=\"{0}#gallery\">{2}{2}</a></li>";
        /// <summary>
        /// The Index piece carries the "previous" class and the Second piece the "next" class. Each
        /// href ends in #gallery, so the browser jumps to an element with that id if the page has
        /// one.
        /// </summary>
        public string GalleryPagePaggingIndex { get; set; } = "<li class=\"{1} previous\"><a href=\"{0}#gallery\">{2}</a></li>";
        public string GalleryPagePaggingSecond { get; set; } = "<li class=\"{1} next\"><a href=\"{0}#gallery\">{2}</a></li>";
        /// <summary>
        /// Mirrors the First piece, using the "last" class and a doubled label.
        /// </summary>
        public string GalleryPagePaggingLast { get; set; } = "<li class=\"{1} last\"><a href=\"{0}#gallery\">{2}{2}</a></li>";
        /// <summary>
        /// Placed into {1}, so the resulting class attributes are "prevnext first", "prevnext
        /// previous", "prevnext next" and "prevnext last".
        /// </summary>
        public string GalleryPagePreviousNextLink { get; set; } = "prevnext";
        /// <summary>
        /// These HTML entities render as single left and right angle quotation marks, and doubled
        /// in the first and last links they appear as two marks. They are inserted as raw markup,
        /// not plain text.
        /// </summary>
        public string GalleryPagePrevious { get; set; } = "&lsaquo;";
        public string GalleryPageNext { get; set; } = "&rsaquo;";

        #endregion Public Properties
    }

    #endregion GravityGallerySettings
}
