/*
 * Declares the option sets used across the gallery: lightbox kinds, resize methods, video
 * services, link targets, watermark placement, display modes, sorting, animations and pagination.
 * They are plain enums with implicit values counting from zero except where stated. Some carry a
 * DefaultValue attribute naming their zero member, and UserAdminInterface gives its first member
 * extra names that share its value.
 */
using System.ComponentModel;

namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// define the type of lightbox the gallery will use to present images
    /// </summary>
    public enum LightBoxType
    {
        None,
        SocialMediaBox,
        SMBLight,
        SMBPlus,
        IBox
    }

    /// <summary>
    /// Defines image resizing operation
    /// </summary>
    public enum ResizeMethods
    {
        Proportional,
        Crop,
        ProportionalFixedWidth,
        ProportionalFixedHeight
    }

    public enum VideoServices
    {
        Wistia,
        Vimeo,
        YouTube
    }

    public enum UserAdminInterface
    {
        AdminInterface,
        InlineInterface,
        Both,
        // Other names used by the tokens for the forms opened from a link (the admin interface).
        Admin = AdminInterface,
        Standard = AdminInterface,
        User = AdminInterface
    }

    /// <summary>
    /// The attribute only records _self as the default for tools that read it; an unassigned
    /// LinkTarget is already 0, which is also _self.
    /// </summary>
    [DefaultValue(LinkTarget._self)]
    public enum LinkTarget
    {
        /// <summary>
        /// The names spell the HTML link target keywords, so ToString gives the attribute text
        /// directly, and the explicit numbers keep stored values fixed if members are reordered.
        /// </summary>
        _self = 0,
        _blank = 1,
        _parent = 2,
        _top = 3
    }
    public enum WaterMarkSize
    {
        Original,
        Auto
    }
    public enum WaterMarkPosition
    {
        /// <summary>
        /// The nine members form a three by three grid read row by row from the top and left to
        /// right, so value 4 is MiddleCenter and value 8 is BottomRight.
        /// </summary>
        TopLeft,
        TopCenter,
        TopRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        BottomLeft,
        BottomCenter,
        BottomRight
    }

    public enum ReportMediaReasons
    {
        Violence,
        Spam,
        Hate,
        SexualllyExplicit,
        Unauthorized,
    }


    public enum GravityDisplayMode
    {
        Standard,
        Portfolio,
        Widget,
        TagCloud
    }

    public enum GoogleMapTypes
    {
        ROADMAP,
        SATELLITE,
        HYBRID,
        TERRAIN
    }

    public enum SortingDirectionTypes
    {
        ASC,
        DESC
    }

    public enum GridAdjustmentType
    {
        responsive,
        alignCenter,
        noadjustment
    }

    public enum AllButtonPositions
    {
        First, Last
    }

    public enum DisplayLevel
    {
        /// <summary>
        /// Members run from the broadest level to the narrowest, Categories 0 to Details 3, with
        /// None placed last at 4.
        /// </summary>
        Categories, Galleries, Items, Details, None
    }

    public enum LightboxTypes
    {
        standard, fullpage, inline, none
    }

    public enum NestedAnimationType
    {
        fadeOut,      
        quicksand,     
        boxShadow,    
        bounceLeft,   
        bounceTop,    
        bounceBottom, 
        moveLeft,     
        slideLeft,    
        fadeOutTop,   
        sequentially, 
        skew,         
        slideDelay,   
        rotateSides,  
        flipOutDelay,
        flipOut,     
        unfold,      
        foldLeft,     
        scaleDown,    
        scaleSides,   
        frontRow,     
        flipBottom,   
        rotateRoom    
    }

    public enum CaptionAnimationType
    {
        pushTop,
        pushDown,
        revealBottom,
        revealTop,
        revealRight,
        revealLeft,
        overlayBottomPush,
        overlayBottom,
        overlayBottomReveal,
        overlayBottomAlong,
        overlayRightAlong,
        minimal,
        fadeIn,
        zoom
    }

    public enum ImageDisplayTypes
    {
        asLoaded,
        fadeIn,
        lazyLoading,
        fadeInToTop,
        sequentially,
        bottomToTop
    }

    public enum NestedNavigationTypes
    {
        dropdown,
        menubar
    }

    public enum CategoryItemsSortingTypes
    {
        Position, CategoryName
    }

    public enum GalleryItemsSortingTypes
    {
        Position, GalleryName, DateCreated, DateLastModified, PublishDate
    }

    public enum ListItemsSortingTypes
    {
        Position, Title, Filename, DateUploaded, PositionGroupByGallery
    }

    public enum InlinePositionTypes
    {
        above, below, top
    }

    public enum TagsSortOrder
    {
        NumberOfTags, TagName
    }

    public enum WrapperResizeDurationValues
    {
        None, Fast, Slow
    }

    /// <summary>
    /// NormalPagination is member 0, so an unset value and the attribute's default are the same.
    /// </summary>
    [DefaultValue(GalleryPaginationType.NormalPagination)]
    public enum GalleryPaginationType
    {
        NormalPagination, InfiniteOnButtonClick, InfiniteOnButtonClickAndScroll
    }
}
