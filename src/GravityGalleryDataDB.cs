/*
 * Overwrites a gallery module's stored settings row with the values of one GravityGallerySettings
 * object, using a single parameterized UPDATE against the settings table. SaveSettings reads the
 * object qualifier, gets a connection from ConnectionManager, builds the statement, binds one
 * parameter per column and executes it. Nothing is read back or returned. The row is found by
 * ModuleID, so the call only changes a row that already exists and never inserts one. Booleans go
 * to Bit columns, enum-valued settings are cast to their integer values, and a few optional values
 * become SQL NULL before binding.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Caching;
using System.Web.SessionState;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Framework;
using DotNetNuke.Services.Localization;

namespace LanraVex.Modules.LanraVexGallery
{
    public partial class GravityGalleryDataDB : IRequiresSessionState
    {
        /// <summary>
        /// Saves every setting carried by ggs for the module identified by ggs.ModuleID. A null ggs
        /// throws a NullReferenceException at the first property read. Database errors from the
        /// connection or the execute call reach the caller, because nothing here catches them. With
        /// no matching row the UPDATE affects zero rows and the method still returns normally.
        /// </summary>
        public static void SaveSettings(GravityGallerySettings ggs)
        {
            // Object qualifier prefixed to the table name, so that with a qualifier such as "dnn_"
            // the statement targets "dnn_LanraVexGallery_Settings"; an empty qualifier leaves the
            // bare table name.
            string dbo = ConnectionManager.GetObjectQualifier();

            // The using block disposes the connection when the block ends, including when an
            // exception leaves it, so the connection is released on every path out of this method.
            using (SqlConnection sqlConnection = ConnectionManager.GetDBConnection())
            {
                // The SET list and the parameter bindings below must stay in step. SqlClient binds
                // parameters by name, not by position, so the order of the Add calls does not
                // matter. Every @name in this text needs a matching parameter, or SQL Server
                // rejects the statement at execution. Adding a setting therefore means adding a
                // column assignment here and a binding below. Only the qualifier is concatenated
                // into the text; every setting value travels as a parameter.
                SqlCommand sqlCommand = new SqlCommand("UPDATE " + dbo + "LanraVexGallery_Settings " +
                    "SET PortalID=@PortalID, ModuleID=@ModuleID, ThemeName = @ThemeName, ThemeFolder = @ThemeFolder, ThemeCssFile = @ThemeCssFile, ThemeCssStlyeClass = @ThemeCssStlyeClass, CategoryTemplate = @CategoryTemplate, GalleryTemplate = @GalleryTemplate, ItemTemplate = @ItemTemplate, DetailsTemplate = @DetailsTemplate, DetailsThumbnailWidth = @DetailsThumbnailWidth, DetailsThumbnailHeight = @DetailsThumbnailHeight, DetailsDisplayTitle = @DetailsDisplayTitle, DetailsDisplayDescription = @DetailsDisplayDescription, DetailsDisplayUploaderInfo = @DetailsDisplayUploaderInfo, DetailsDisplayItemNumberOfViews = @DetailsDisplayItemNumberOfViews, DetailsDisplayNumberOfLikes = @DetailsDisplayNumberOfLikes, DetailsDisplayNumberOfDownloads = @DetailsDisplayNumberOfDownloads, DetailsDisplayMediaRatingValue = @DetailsDisplayMediaRatingValue, DetailsDisplayItemsShareButtons = @DetailsDisplayItemsShareButtons, DetailsDisplayNumberOfComments = @DetailsDisplayNumberOfComments, DetailsDisplayMediaType = @DetailsDisplayMediaType, DisplayUsersWhoLikedMedia = @DisplayUsersWhoLikedMedia, DetailsDisplayBreadCrumbs = @DetailsDisplayBreadCrumbs, DetailsDisplayEmailLink = @DetailsDisplayEmailLink, DetailsDisplayLikeButtons = @DetailsDisplayLikeButtons, DetailsDisplayLikeButtonFacebook = @DetailsDisplayLikeButtonFacebook, DetailsDisplayLikeButtonGooglePlus = @DetailsDisplayLikeButtonGooglePlus, DetailsDisplayLikeButtonTwitter = @DetailsDisplayLikeButtonTwitter, DetailsDisplayLikeButtonPinterest = @DetailsDisplayLikeButtonPinterest, DetailsDisplayLikeButtonLinkedIn = @DetailsDisplayLikeButtonLinkedIn, NumberOfUsersWhoLikedMedia = @NumberOfUsersWhoLikedMedia, ItemsListThumbnailWidth = @ItemsListThumbnailWidth, ItemsListThumbnailHeight = @ItemsListThumbnailHeight, ItemsListDisplayTitle = @ItemsListDisplayTitle, ItemsListDisplayDescription = @ItemsListDisplayDescription, NumberOfItemsListItemsPerPage = @NumberOfItemsListItemsPerPage, NumberOfItemsListPagingLinks = @NumberOfItemsListPagingLinks, ItemsListDisplayUploaderInfo = @ItemsListDisplayUploaderInfo, ItemsListDisplayItemNumberOfViews = @ItemsListDisplayItemNumberOfViews, ItemsListDisplayNumberOfLikes = @ItemsListDisplayNumberOfLikes, ItemsListDisplayNumberOfDownloads = @ItemsListDisplayNumberOfDownloads, ItemsListDisplayMediaRatingValue = @ItemsListDisplayMediaRatingValue, ItemsListDisplayItemsShareButtons = @ItemsListDisplayItemsShareButtons, ItemsListDisplayNumberOfComments = @ItemsListDisplayNumberOfComments, ItemsListNumberOfCommentsToDisplay = @ItemsListNumberOfCommentsToDisplay, ItemListDisplayBreadCrumbs = @ItemListDisplayBreadCrumbs, ItemsListDisplayMediaType = @ItemsListDisplayMediaType, ItemsListDisplayEmailLink = @ItemsListDisplayEmailLink, ItemsListDisplayLikeButtons = @ItemsListDisplayLikeButtons, ItemsListDisplayLikeButtonFacebook = @ItemsListDisplayLikeButtonFacebook, ItemsListDisplayLikeButtonGooglePlus = @ItemsListDisplayLikeButtonGooglePlus, ItemsListDisplayLikeButtonTwitter = @ItemsListDisplayLikeButtonTwitter, ItemsListDisplayLikeButtonPinterest = @ItemsListDisplayLikeButtonPinterest, ItemsListDisplayLikeButtonLinkedIn = @ItemsListDisplayLikeButtonLinkedIn, ItemsListDisplayShowRss = @ItemsListDisplayShowRss, DisplayGalleries = @DisplayGalleries, GalleryThumbnailWidth = @GalleryThumbnailWidth, GalleryThumbnailHeight = @GalleryThumbnailHeight, Numberofgalleryitemsperpage = @Numberofgalleryitemsperpage, Numberofgallerypaginglinks = @Numberofgallerypaginglinks, GalleryDisplayTitle = @GalleryDisplayTitle, GalleryDisplayDescription = @GalleryDisplayDescription, GalleryTitleLimit = @GalleryTitleLimit, GalleryDescriptionLimit = @GalleryDescriptionLimit, GalleryDisplayAutorInfo = @GalleryDisplayAutorInfo, GalleryDisplaySharingButtons = @GalleryDisplaySharingButtons, GalleryDisplayNumberOfGalleryItems = @GalleryDisplayNumberOfGalleryItems, GalleryDisplayNumberOfGalleryImages = @GalleryDisplayNumberOfGalleryImages, GalleryDisplayNumberOfGalleryAudios = @GalleryDisplayNumberOfGalleryAudios, GalleryDisplayNumberOfGalleryVideos = @GalleryDisplayNumberOfGalleryVideos, GalleryDisplayNumberOfGalleryViews = @GalleryDisplayNumberOfGalleryViews, GalleryDisplayShowRss = @GalleryDisplayShowRss, DetailsDisplayExifData = @DetailsDisplayExifData, ListItemsSortingDirection = @ListItemsSortingDirection, GalleryItemsSortingDirection = @GalleryItemsSortingDirection, GalleryDisplayBreadCrumbs = @GalleryDisplayBreadCrumbs, CategoryItemsSortingDirection = @CategoryItemsSortingDirection, ListItemsSorting = @ListItemsSorting, GalleryItemsSorting = @GalleryItemsSorting, CategoryItemsSorting = @CategoryItemsSorting, CategoryThumbnailWidth = @CategoryThumbnailWidth, CategoryThumbnailHeight = @CategoryThumbnailHeight, Numberofcategoryitemsperpage = @Numberofcategoryitemsperpage, NumberOfCategoryPagingLinks = @NumberOfCategoryPagingLinks, LightboxType = @LightboxType, EmbedMedia = @EmbedMedia, Resizing = @Resizing, DisplayCategories = @DisplayCategories, DisplayItems = @DisplayItems, DisplayDetails = @DisplayDetails, IncludeImageInRssDescription = @IncludeImageInRssDescription, NumberOfRSSLinks = @NumberOfRSSLinks, AvatarSource = @AvatarSource, CategoryTitleLimit = @CategoryTitleLimit, CategoryDescriptionLimit = @CategoryDescriptionLimit, ItemTitleLimit = @ItemTitleLimit, ItemDescriptionLimit = @ItemDescriptionLimit, CategoryDisplayTitle = @CategoryDisplayTitle, CategoryDisplayDescription = @CategoryDisplayDescription, CategoryDisplayAllGalleries = @CategoryDisplayAllGalleries, CategoryDisplayNumberOfGalleries = @CategoryDisplayNumberOfGalleries, CategoryDisplaySharingButtons = @CategoryDisplaySharingButtons, CategoryDisplayShowRss = @CategoryDisplayShowRss, EnableGoogleMaps = @EnableGoogleMaps, MapsZoom = @MapsZoom, Mapstype = @Mapstype, MapsShowMarkerInfo = @MapsShowMarkerInfo, MapWidth = @MapWidth, MapHeight = @MapHeight, MapWidthType = @MapWidthType, PaginationType = @PaginationType, Masonry = @Masonry, tabid = @tabid, ModuleId1 = @ModuleId1, GalleryDisplayNewsLink = @GalleryDisplayNewsLink, ItemsListDisplayNewsLink = @ItemsListDisplayNewsLink, DetailsDisplayNewsLink = @DetailsDisplayNewsLink, PostCommentNotificationToJournal = @PostCommentNotificationToJournal, EnableCommunityMode = @EnableCommunityMode, PortalSharing = @PortalSharing, UseCache = @UseCache, ShowImages = @ShowImages, ShowVideos = @ShowVideos, ShowAudio = @ShowAudio, ImportedModule = @ImportedModule, EnableUpload = @EnableUpload, ApproveUploadedImages = @ApproveUploadedImages, LimitUploadSize = @LimitUploadSize, ResizeUploadedImages = @ResizeUploadedImages, UploadResizeWidth = @UploadResizeWidth, UploadResizeHeight = @UploadResizeHeight, SendApproveNotification = @SendApproveNotification, UserUploadInterface = @UserUploadInterface, ItemsListEnableUserImageReport = @ItemsListEnableUserImageReport, DetailsDisplayEnableUserImageReport = @DetailsDisplayEnableUserImageReport, SendNewCommentNotification = @SendNewCommentNotification, CommentsMustBeApproved = @CommentsMustBeApproved, SendNotificationToCommentAuthor = @SendNotificationToCommentAuthor,  SendCommentNotificationToMediaUploader = @SendCommentNotificationToMediaUploader, UseGoogleRecaptchaOnComments = @UseGoogleRecaptchaOnComments, DetailsOpenMediaUrl = @DetailsOpenMediaUrl, ItemsListOpenMediaUrl = @ItemsListOpenMediaUrl, DetailsOpenMediaUrlTarget = @DetailsOpenMediaUrlTarget, ItemsListOpenMediaUrlTarget = @ItemsListOpenMediaUrlTarget, EnableGalleryCreation = @EnableGalleryCreation, DisplayMode = @DisplayMode, LoadContentOnHover = @LoadContentOnHover, ShowGalleryFilter = @ShowGalleryFilter, IsPaginationEnabled = @IsPaginationEnabled, Overlay = @Overlay, LoadMediaByUserId = @LoadMediaByUserId, WidgetTargetModuleId = @WidgetTargetModuleId, WidgetTargetPageId = @WidgetTargetPageId, MaxNumberOfTags = @MaxNumberOfTags, TagsSortOrder = @TagsSortOrder, TagsSortOrderType = @TagsSortOrderType, DetailsDisplaySubtitle = @DetailsDisplaySubtitle, ItemsListDisplaySubtitle = @ItemsListDisplaySubtitle, ItemSubtitleLimit = @ItemSubtitleLimit, PortfolioItemListDisplayAll = @PortfolioItemListDisplayAll, UploadEnableMediaManger = @UploadEnableMediaManger, UploadEnableHtmlEditor = @UploadEnableHtmlEditor, EnableWebpImages = @EnableWebpImages, WebpImageQuality = @WebpImageQuality WHERE ModuleID = @ModuleID", sqlConnection);
                sqlCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = ggs.PortalID;
                // ModuleID both picks the row in the WHERE clause and is assigned the same value
                // in SET, so that column never actually changes. A zero or unknown ModuleID simply
                // matches no row.
                sqlCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ggs.ModuleID;
                // Text settings are bound as NVarChar with a fixed size, and SqlClient cuts a
                // longer input value down to that size when sending. For example, a 160-character
                // theme name is stored as its first 150 characters.
                sqlCommand.Parameters.Add("@ThemeName", SqlDbType.NVarChar, 150).Value = ggs.ThemeName;
                // ThemeFolder allows 550 characters, far more than the other text settings, which
                // are limited to 150, or to 50 for the CSS class.
                sqlCommand.Parameters.Add("@ThemeFolder", SqlDbType.NVarChar, 550).Value = ggs.ThemeFolder;
                sqlCommand.Parameters.Add("@ThemeCssFile", SqlDbType.NVarChar, 150).Value = ggs.ThemeCssFile;
                // ThemeCssStlyeClass is spelled the same way in the property, the parameter and
                // the column. Renaming it means changing all three together.
                sqlCommand.Parameters.Add("@ThemeCssStlyeClass", SqlDbType.NVarChar, 50).Value = ggs.ThemeCssStlyeClass;
                sqlCommand.Parameters.Add("@CategoryTemplate", SqlDbType.NVarChar, 150).Value = ggs.CategoryTemplate;
                sqlCommand.Parameters.Add("@GalleryTemplate", SqlDbType.NVarChar, 150).Value = ggs.GalleryTemplate;
                sqlCommand.Parameters.Add("@ItemTemplate", SqlDbType.NVarChar, 150).Value = ggs.ItemTemplate;
                sqlCommand.Parameters.Add("@DetailsTemplate", SqlDbType.NVarChar, 150).Value = ggs.DetailsTemplate;
                // Width and height are sent as plain Int with no range check here, so zero or
                // negative sizes reach the database unchanged.
                sqlCommand.Parameters.Add("@DetailsThumbnailWidth", SqlDbType.Int).Value = ggs.DetailsThumbnailWidth;
                sqlCommand.Parameters.Add("@DetailsThumbnailHeight", SqlDbType.Int).Value = ggs.DetailsThumbnailHeight;
                // Each bool setting is bound as Bit, so true is stored as 1 and false as 0. This
                // pattern repeats for the display toggles that follow.
                sqlCommand.Parameters.Add("@DetailsDisplayTitle", SqlDbType.Bit).Value = ggs.DetailsDisplayTitle;
                sqlCommand.Parameters.Add("@DetailsDisplayDescription", SqlDbType.Bit).Value = ggs.DetailsDisplayDescription;
                sqlCommand.Parameters.Add("@DetailsDisplayUploaderInfo", SqlDbType.Bit).Value = ggs.DetailsDisplayUploaderInfo;
                sqlCommand.Parameters.Add("@DetailsDisplayItemNumberOfViews", SqlDbType.Bit).Value = ggs.DetailsDisplayItemNumberOfViews;
                sqlCommand.Parameters.Add("@DetailsDisplayNumberOfLikes", SqlDbType.Bit).Value = ggs.DetailsDisplayNumberOfLikes;
                sqlCommand.Parameters.Add("@DetailsDisplayNumberOfDownloads", SqlDbType.Bit).Value = ggs.DetailsDisplayNumberOfDownloads;
                sqlCommand.Parameters.Add("@DetailsDisplayMediaRatingValue", SqlDbType.Bit).Value = ggs.DetailsDisplayMediaRatingValue;
                sqlCommand.Parameters.Add("@DetailsDisplayItemsShareButtons", SqlDbType.Bit).Value = ggs.DetailsDisplayItemsShareButtons;
                sqlCommand.Parameters.Add("@DetailsDisplayNumberOfComments", SqlDbType.Bit).Value = ggs.DetailsDisplayNumberOfComments;
                sqlCommand.Parameters.Add("@DetailsDisplayMediaType", SqlDbType.Bit).Value = ggs.DetailsDisplayMediaType;
                sqlCommand.Parameters.Add("@DisplayUsersWhoLikedMedia", SqlDbType.Bit).Value = ggs.DisplayUsersWhoLikedMedia;
                sqlCommand.Parameters.Add("@DetailsDisplayBreadCrumbs", SqlDbType.Bit).Value = ggs.DetailsDisplayBreadCrumbs;
                sqlCommand.Parameters.Add("@DetailsDisplayEmailLink", SqlDbType.Bit).Value = ggs.DetailsDisplayEmailLink;
                sqlCommand.Parameters.Add("@DetailsDisplayLikeButtons", SqlDbType.Bit).Value = ggs.DetailsDisplayLikeButtons;
                sqlCommand.Parameters.Add("@DetailsDisplayLikeButtonFacebook", SqlDbType.Bit).Value = ggs.DetailsDisplayLikeButtonFacebook;
                sqlCommand.Parameters.Add("@DetailsDisplayLikeButtonGooglePlus", SqlDbType.Bit).Value = ggs.DetailsDisplayLikeButtonGooglePlus;
                sqlCommand.Parameters.Add("@DetailsDisplayLikeButtonTwitter", SqlDbType.Bit).Value = ggs.DetailsDisplayLikeButtonTwitter;
                sqlCommand.Parameters.Add("@DetailsDisplayLikeButtonPinterest", SqlDbType.Bit).Value = ggs.DetailsDisplayLikeButtonPinterest;
                sqlCommand.Parameters.Add("@DetailsDisplayLikeButtonLinkedIn", SqlDbType.Bit).Value = ggs.DetailsDisplayLikeButtonLinkedIn;
                // NumberOfUsersWhoLikedMedia is an Int count stored next to the
                // DisplayUsersWhoLikedMedia toggle. The count is saved even when the toggle is
                // false.
                sqlCommand.Parameters.Add("@NumberOfUsersWhoLikedMedia", SqlDbType.Int).Value = ggs.NumberOfUsersWhoLikedMedia;
                sqlCommand.Parameters.Add("@ItemsListThumbnailWidth", SqlDbType.Int).Value = ggs.ItemsListThumbnailWidth;
                sqlCommand.Parameters.Add("@ItemsListThumbnailHeight", SqlDbType.Int).Value = ggs.ItemsListThumbnailHeight;
                sqlCommand.Parameters.Add("@ItemsListDisplayTitle", SqlDbType.Bit).Value = ggs.ItemsListDisplayTitle;
                sqlCommand.Parameters.Add("@ItemsListDisplayDescription", SqlDbType.Bit).Value = ggs.ItemsListDisplayDescription;
                // Items-per-page and paging-link counts are stored exactly as given, and nothing
                // here rejects a zero or negative value.
                sqlCommand.Parameters.Add("@NumberOfItemsListItemsPerPage", SqlDbType.Int).Value = ggs.NumberOfItemsListItemsPerPage;
                sqlCommand.Parameters.Add("@NumberOfItemsListPagingLinks", SqlDbType.Int).Value = ggs.NumberOfItemsListPagingLinks;
                sqlCommand.Parameters.Add("@ItemsListDisplayUploaderInfo", SqlDbType.Bit).Value = ggs.ItemsListDisplayUploaderInfo;
                sqlCommand.Parameters.Add("@ItemsListDisplayItemNumberOfViews", SqlDbType.Bit).Value = ggs.ItemsListDisplayItemNumberOfViews;
                sqlCommand.Parameters.Add("@ItemsListDisplayNumberOfLikes", SqlDbType.Bit).Value = ggs.ItemsListDisplayNumberOfLikes;
                sqlCommand.Parameters.Add("@ItemsListDisplayNumberOfDownloads", SqlDbType.Bit).Value = ggs.ItemsListDisplayNumberOfDownloads;
                sqlCommand.Parameters.Add("@ItemsListDisplayMediaRatingValue", SqlDbType.Bit).Value = ggs.ItemsListDisplayMediaRatingValue;
                sqlCommand.Parameters.Add("@ItemsListDisplayItemsShareButtons", SqlDbType.Bit).Value = ggs.ItemsListDisplayItemsShareButtons;
                sqlCommand.Parameters.Add("@ItemsListDisplayNumberOfComments", SqlDbType.Bit).Value = ggs.ItemsListDisplayNumberOfComments;
                // ItemsListNumberOfCommentsToDisplay is an Int count, unlike the
                // ItemsListDisplayNumberOfComments flag just above, which is a Bit.
                sqlCommand.Parameters.Add("@ItemsListNumberOfCommentsToDisplay", SqlDbType.Int).Value = ggs.ItemsListNumberOfCommentsToDisplay;
                // ItemListDisplayBreadCrumbs uses the singular "ItemList" prefix in the property,
                // the parameter and the column alike, unlike its neighbours.
                sqlCommand.Parameters.Add("@ItemListDisplayBreadCrumbs", SqlDbType.Bit).Value = ggs.ItemListDisplayBreadCrumbs;
                sqlCommand.Parameters.Add("@ItemsListDisplayMediaType", SqlDbType.Bit).Value = ggs.ItemsListDisplayMediaType;
                sqlCommand.Parameters.Add("@ItemsListDisplayEmailLink", SqlDbType.Bit).Value = ggs.ItemsListDisplayEmailLink;
                sqlCommand.Parameters.Add("@ItemsListDisplayLikeButtons", SqlDbType.Bit).Value = ggs.ItemsListDisplayLikeButtons;
                sqlCommand.Parameters.Add("@ItemsListDisplayLikeButtonFacebook", SqlDbType.Bit).Value = ggs.ItemsListDisplayLikeButtonFacebook;
                sqlCommand.Parameters.Add("@ItemsListDisplayLikeButtonGooglePlus", SqlDbType.Bit).Value = ggs.ItemsListDisplayLikeButtonGooglePlus;
                sqlCommand.Parameters.Add("@ItemsListDisplayLikeButtonTwitter", SqlDbType.Bit).Value = ggs.ItemsListDisplayLikeButtonTwitter;
                sqlCommand.Parameters.Add("@ItemsListDisplayLikeButtonPinterest", SqlDbType.Bit).Value = ggs.ItemsListDisplayLikeButtonPinterest;
                sqlCommand.Parameters.Add("@ItemsListDisplayLikeButtonLinkedIn", SqlDbType.Bit).Value = ggs.ItemsListDisplayLikeButtonLinkedIn;
                sqlCommand.Parameters.Add("@ItemsListDisplayShowRss", SqlDbType.Bit).Value = ggs.ItemsListDisplayShowRss;
                sqlCommand.Parameters.Add("@DisplayGalleries", SqlDbType.Bit).Value = ggs.DisplayGalleries;
                sqlCommand.Parameters.Add("@GalleryThumbnailWidth", SqlDbType.Int).Value = ggs.GalleryThumbnailWidth;
                sqlCommand.Parameters.Add("@GalleryThumbnailHeight", SqlDbType.Int).Value = ggs.GalleryThumbnailHeight;
                // The gallery paging counts follow the same Int pass-through as the item-list
                // ones. They use the lower-case names exactly as they appear in the SET clause.
                sqlCommand.Parameters.Add("@Numberofgalleryitemsperpage", SqlDbType.Int).Value = ggs.Numberofgalleryitemsperpage;
                sqlCommand.Parameters.Add("@Numberofgallerypaginglinks", SqlDbType.Int).Value = ggs.Numberofgallerypaginglinks;
                sqlCommand.Parameters.Add("@GalleryDisplayTitle", SqlDbType.Bit).Value = ggs.GalleryDisplayTitle;
                sqlCommand.Parameters.Add("@GalleryDisplayDescription", SqlDbType.Bit).Value = ggs.GalleryDisplayDescription;
                // Title and description limits are Int counts passed through as they are. The same
                // pattern is used later for categories, items and subtitles.
                sqlCommand.Parameters.Add("@GalleryTitleLimit", SqlDbType.Int).Value = ggs.GalleryTitleLimit;
                sqlCommand.Parameters.Add("@GalleryDescriptionLimit", SqlDbType.Int).Value = ggs.GalleryDescriptionLimit;
                sqlCommand.Parameters.Add("@GalleryDisplayAutorInfo", SqlDbType.Bit).Value = ggs.GalleryDisplayAutorInfo;
                sqlCommand.Parameters.Add("@GalleryDisplaySharingButtons", SqlDbType.Bit).Value = ggs.GalleryDisplaySharingButtons;
                sqlCommand.Parameters.Add("@GalleryDisplayNumberOfGalleryItems", SqlDbType.Bit).Value = ggs.GalleryDisplayNumberOfGalleryItems;
                sqlCommand.Parameters.Add("@GalleryDisplayNumberOfGalleryImages", SqlDbType.Bit).Value = ggs.GalleryDisplayNumberOfGalleryImages;
                sqlCommand.Parameters.Add("@GalleryDisplayNumberOfGalleryAudios", SqlDbType.Bit).Value = ggs.GalleryDisplayNumberOfGalleryAudios;
                sqlCommand.Parameters.Add("@GalleryDisplayNumberOfGalleryVideos", SqlDbType.Bit).Value = ggs.GalleryDisplayNumberOfGalleryVideos;
                sqlCommand.Parameters.Add("@GalleryDisplayNumberOfGalleryViews", SqlDbType.Bit).Value = ggs.GalleryDisplayNumberOfGalleryViews;
                sqlCommand.Parameters.Add("@GalleryDisplayShowRss", SqlDbType.Bit).Value = ggs.GalleryDisplayShowRss;
                sqlCommand.Parameters.Add("@DetailsDisplayExifData", SqlDbType.Bit).Value = ggs.DetailsDisplayExifData;
                // Sorting and sort-direction settings are enum values cast to int, so the table
                // holds each member's numeric value. Renumbering or reordering those enum members
                // would make the numbers already stored map to different members.
                sqlCommand.Parameters.Add("@ListItemsSortingDirection", SqlDbType.Int).Value = (int)ggs.ListItemsSortingDirection;
                sqlCommand.Parameters.Add("@GalleryItemsSortingDirection", SqlDbType.Int).Value = (int)ggs.GalleryItemsSortingDirection;
                sqlCommand.Parameters.Add("@GalleryDisplayBreadCrumbs", SqlDbType.Bit).Value = ggs.GalleryDisplayBreadCrumbs;
                sqlCommand.Parameters.Add("@CategoryItemsSortingDirection", SqlDbType.Int).Value = (int)ggs.CategoryItemsSortingDirection;
                sqlCommand.Parameters.Add("@ListItemsSorting", SqlDbType.Int).Value = (int)ggs.ListItemsSorting;
                sqlCommand.Parameters.Add("@GalleryItemsSorting", SqlDbType.Int).Value = (int)ggs.GalleryItemsSorting;
                sqlCommand.Parameters.Add("@CategoryItemsSorting", SqlDbType.Int).Value = (int)ggs.CategoryItemsSorting;
                sqlCommand.Parameters.Add("@CategoryThumbnailWidth", SqlDbType.Int).Value = ggs.CategoryThumbnailWidth;
                sqlCommand.Parameters.Add("@CategoryThumbnailHeight", SqlDbType.Int).Value = ggs.CategoryThumbnailHeight;
                sqlCommand.Parameters.Add("@Numberofcategoryitemsperpage", SqlDbType.Int).Value = ggs.Numberofcategoryitemsperpage;
                sqlCommand.Parameters.Add("@NumberOfCategoryPagingLinks", SqlDbType.Int).Value = ggs.NumberOfCategoryPagingLinks;
                // LightboxType and Resizing are cast like the sorting enums, while EmbedMedia on
                // the next line is bound without a cast.
                sqlCommand.Parameters.Add("@LightboxType", SqlDbType.Int).Value = (int)ggs.LightboxType;
                sqlCommand.Parameters.Add("@EmbedMedia", SqlDbType.Int).Value = ggs.EmbedMedia;
                sqlCommand.Parameters.Add("@Resizing", SqlDbType.Int).Value = (int)ggs.Resizing;
                sqlCommand.Parameters.Add("@DisplayCategories", SqlDbType.Bit).Value = ggs.DisplayCategories;
                sqlCommand.Parameters.Add("@DisplayItems", SqlDbType.Bit).Value = ggs.DisplayItems;
                sqlCommand.Parameters.Add("@DisplayDetails", SqlDbType.Bit).Value = ggs.DisplayDetails;
                sqlCommand.Parameters.Add("@IncludeImageInRssDescription", SqlDbType.Bit).Value = ggs.IncludeImageInRssDescription;
                sqlCommand.Parameters.Add("@NumberOfRSSLinks", SqlDbType.Int).Value = ggs.NumberOfRSSLinks;
                // AvatarSource is bound as Int without a cast, as are EmbedMedia and, further
                // down, PortalSharing.
                sqlCommand.Parameters.Add("@AvatarSource", SqlDbType.Int).Value = ggs.AvatarSource;
                sqlCommand.Parameters.Add("@CategoryTitleLimit", SqlDbType.Int).Value = ggs.CategoryTitleLimit;
                sqlCommand.Parameters.Add("@CategoryDescriptionLimit", SqlDbType.Int).Value = ggs.CategoryDescriptionLimit;
                sqlCommand.Parameters.Add("@ItemTitleLimit", SqlDbType.Int).Value = ggs.ItemTitleLimit;
                sqlCommand.Parameters.Add("@ItemDescriptionLimit", SqlDbType.Int).Value = ggs.ItemDescriptionLimit;
                sqlCommand.Parameters.Add("@CategoryDisplayTitle", SqlDbType.Bit).Value = ggs.CategoryDisplayTitle;
                sqlCommand.Parameters.Add("@CategoryDisplayDescription", SqlDbType.Bit).Value = ggs.CategoryDisplayDescription;
                sqlCommand.Parameters.Add("@CategoryDisplayAllGalleries", SqlDbType.Bit).Value = ggs.CategoryDisplayAllGalleries;
                sqlCommand.Parameters.Add("@CategoryDisplayNumberOfGalleries", SqlDbType.Bit).Value = ggs.CategoryDisplayNumberOfGalleries;
                sqlCommand.Parameters.Add("@CategoryDisplaySharingButtons", SqlDbType.Bit).Value = ggs.CategoryDisplaySharingButtons;
                sqlCommand.Parameters.Add("@CategoryDisplayShowRss", SqlDbType.Bit).Value = ggs.CategoryDisplayShowRss;
                sqlCommand.Parameters.Add("@EnableGoogleMaps", SqlDbType.Bit).Value = ggs.EnableGoogleMaps;
                // MapsZoom is an Int passed through without a range check, together with the map
                // width and height below.
                sqlCommand.Parameters.Add("@MapsZoom", SqlDbType.Int).Value = ggs.MapsZoom;
                sqlCommand.Parameters.Add("@MapsType", SqlDbType.Int).Value = (int)ggs.MapsType;
                sqlCommand.Parameters.Add("@MapsShowMarkerInfo", SqlDbType.Bit).Value = ggs.MapsShowMarkerInfo;
                sqlCommand.Parameters.Add("@MapWidth", SqlDbType.Int).Value = ggs.MapWidth;
                sqlCommand.Parameters.Add("@MapHeight", SqlDbType.Int).Value = ggs.MapHeight;
                // MapWidthType is stored as a Bit, so it can hold only two values even though its
                // name suggests a type.
                sqlCommand.Parameters.Add("@MapWidthType", SqlDbType.Bit).Value = ggs.MapWidthType;
                // PaginationType is cast to int but bound as TinyInt, so its numeric values must
                // lie between 0 and 255. The same holds for the later TinyInt bindings:
                // UserUploadInterface, both open-URL targets and DisplayMode.
                sqlCommand.Parameters.Add("@PaginationType", SqlDbType.TinyInt).Value = (int)ggs.PaginationType;
                // The @Masonry parameter and the Masonry column take their value from
                // UseMasonryLayout, so the property name and the column name differ here.
                sqlCommand.Parameters.Add("@Masonry", SqlDbType.Bit).Value = ggs.UseMasonryLayout;
                // A null NewsModuleTabId is written as SQL NULL through DBNull.Value. A plain null
                // Value would make SqlClient treat the parameter as not supplied.
                if (ggs.NewsModuleTabId != null)
                    sqlCommand.Parameters.Add("@tabid", SqlDbType.Int).Value = ggs.NewsModuleTabId;
                else
                    sqlCommand.Parameters.Add("@tabid", SqlDbType.Int).Value = DBNull.Value;
                // ModuleId1 depends on NewsModuleTabId, not on NewsModuleModuleId. When the tab id
                // is null, both news columns become NULL; when it is set, NewsModuleModuleId is
                // written as it stands. Example: a null tab id with a module id of 42 stores NULL
                // in both tabid and ModuleId1.
                if (ggs.NewsModuleTabId != null)
                    sqlCommand.Parameters.Add("@ModuleId1", SqlDbType.Int).Value = ggs.NewsModuleModuleId;
                else
                    sqlCommand.Parameters.Add("@ModuleId1", SqlDbType.Int).Value = DBNull.Value;
                // The three news-link toggles are saved on their own, whatever the news tab and
                // module columns above were set to.
                sqlCommand.Parameters.Add("@GalleryDisplayNewsLink", SqlDbType.Bit).Value = ggs.GalleryDisplayNewsLink;
                sqlCommand.Parameters.Add("@ItemsListDisplayNewsLink", SqlDbType.Bit).Value = ggs.ItemsListDisplayNewsLink;
                sqlCommand.Parameters.Add("@DetailsDisplayNewsLink", SqlDbType.Bit).Value = ggs.DetailsDisplayNewsLink;
                sqlCommand.Parameters.Add("@PostCommentNotificationToJournal", SqlDbType.Bit).Value = ggs.PostCommentNotificationToJournal;
                sqlCommand.Parameters.Add("@EnableCommunityMode", SqlDbType.Bit).Value = ggs.EnableCommunityMode;
                // PortalSharing is bound as Int rather than Bit, so it can carry more than two
                // states.
                sqlCommand.Parameters.Add("@PortalSharing", SqlDbType.Int).Value = ggs.PortalSharing;
                // UseCache is only stored here; this method itself reads and writes no cache.
                sqlCommand.Parameters.Add("@UseCache", SqlDbType.Bit).Value = ggs.UseCache;
                sqlCommand.Parameters.Add("@ShowImages", SqlDbType.Bit).Value = ggs.ShowImages;
                sqlCommand.Parameters.Add("@ShowVideos", SqlDbType.Bit).Value = ggs.ShowVideos;
                sqlCommand.Parameters.Add("@ShowAudio", SqlDbType.Bit).Value = ggs.ShowAudio;
                sqlCommand.Parameters.Add("@ImportedModule", SqlDbType.Bit).Value = ggs.ImportedModule;
                sqlCommand.Parameters.Add("@EnableUpload", SqlDbType.Bit).Value = ggs.EnableUpload;
                sqlCommand.Parameters.Add("@ApproveUploadedImages", SqlDbType.Bit).Value = ggs.ApproveUploadedImages;
                // LimitUploadSize is the only BigInt binding, so it can hold values beyond the Int
                // range, such as 3,000,000,000.
                sqlCommand.Parameters.Add("@LimitUploadSize", SqlDbType.BigInt).Value = ggs.LimitUploadSize;
                sqlCommand.Parameters.Add("@ResizeUploadedImages", SqlDbType.Bit).Value = ggs.ResizeUploadedImages;
                // Resize width and height are stored whether or not ResizeUploadedImages is true.
                sqlCommand.Parameters.Add("@UploadResizeWidth", SqlDbType.Int).Value = ggs.UploadResizeWidth;
                sqlCommand.Parameters.Add("@UploadResizeHeight", SqlDbType.Int).Value = ggs.UploadResizeHeight;
                sqlCommand.Parameters.Add("@SendApproveNotification", SqlDbType.Bit).Value = ggs.SendApproveNotification;
                // UserUploadInterface follows the enum-to-TinyInt pattern, so its values must fit
                // in 0 to 255.
                sqlCommand.Parameters.Add("@UserUploadInterface", SqlDbType.TinyInt).Value = (int)ggs.UserUploadInterface;
                sqlCommand.Parameters.Add("@ItemsListEnableUserImageReport", SqlDbType.Bit).Value = ggs.ItemsListEnableUserImageReport;
                sqlCommand.Parameters.Add("@DetailsDisplayEnableUserImageReport", SqlDbType.Bit).Value = ggs.DetailsDisplayEnableUserImageReport;
                sqlCommand.Parameters.Add("@SendNewCommentNotification", SqlDbType.Bit).Value = ggs.SendNewCommentNotification;
                // The comment moderation and notification flags are each saved as a separate Bit,
                // and none of them depends on another within this method.
                sqlCommand.Parameters.Add("@CommentsMustBeApproved", SqlDbType.Bit).Value = ggs.CommentsMustBeApproved;
                sqlCommand.Parameters.Add("@SendNotificationToCommentAuthor", SqlDbType.Bit).Value = ggs.SendNotificationToCommentAuthor;
                sqlCommand.Parameters.Add("@SendCommentNotificationToMediaUploader", SqlDbType.Bit).Value = ggs.SendCommentNotificationToMediaUploader;
                sqlCommand.Parameters.Add("@UseGoogleRecaptchaOnComments", SqlDbType.Bit).Value = ggs.UseGoogleRecaptchaOnComments;
                sqlCommand.Parameters.Add("@DetailsOpenMediaUrl", SqlDbType.Bit).Value = ggs.DetailsOpenMediaUrl;
                sqlCommand.Parameters.Add("@ItemsListOpenMediaUrl", SqlDbType.Bit).Value = ggs.ItemsListOpenMediaUrl;
                // Both open-URL targets are enums sent as TinyInt. Each target is stored even when
                // its matching DetailsOpenMediaUrl or ItemsListOpenMediaUrl flag is false.
                sqlCommand.Parameters.Add("@DetailsOpenMediaUrlTarget", SqlDbType.TinyInt).Value = (int)ggs.DetailsOpenMediaUrlTarget;
                sqlCommand.Parameters.Add("@ItemsListOpenMediaUrlTarget", SqlDbType.TinyInt).Value = (int)ggs.ItemsListOpenMediaUrlTarget;
                sqlCommand.Parameters.Add("@EnableGalleryCreation", SqlDbType.Bit).Value = ggs.EnableGalleryCreation;
                // DisplayMode follows the same enum-to-TinyInt pattern as the targets above.
                sqlCommand.Parameters.Add("@DisplayMode", SqlDbType.TinyInt).Value = (int)ggs.DisplayMode;
                sqlCommand.Parameters.Add("@LoadContentOnHover", SqlDbType.Bit).Value = ggs.LoadContentOnHover;
                sqlCommand.Parameters.Add("@ShowGalleryFilter", SqlDbType.Bit).Value = ggs.ShowGalleryFilter;
                sqlCommand.Parameters.Add("@IsPaginationEnabled", SqlDbType.Bit).Value = ggs.IsPaginationEnabled;
                // Overlay is the only text setting with a null check. Both null and "" become SQL
                // NULL, so an empty overlay is stored as NULL rather than as an empty string. A
                // non-empty value longer than 250 characters is cut to 250 by the parameter size.
                if (!string.IsNullOrEmpty(ggs.Overlay))
                    sqlCommand.Parameters.Add("@Overlay", SqlDbType.NVarChar, 250).Value = ggs.Overlay;
                else
                    sqlCommand.Parameters.Add("@Overlay", SqlDbType.NVarChar, 250).Value = DBNull.Value;
                sqlCommand.Parameters.Add("@LoadMediaByUserId", SqlDbType.Bit).Value = ggs.LoadMediaByUserId;
                // WidgetTargetModuleId turns null into SQL NULL in the same way as the news tab
                // id; a set value is written unchanged.
                if (ggs.WidgetTargetModuleId != null)
                    sqlCommand.Parameters.Add("@WidgetTargetModuleId", SqlDbType.Int).Value = ggs.WidgetTargetModuleId;
                else
                    sqlCommand.Parameters.Add("@WidgetTargetModuleId", SqlDbType.Int).Value = DBNull.Value;
                // The page column is filled from WidgetTargetTabId, so the property says "tab"
                // where the parameter and column say "page". A null becomes SQL NULL.
                if (ggs.WidgetTargetTabId != null)
                    sqlCommand.Parameters.Add("@WidgetTargetPageId", SqlDbType.Int).Value = ggs.WidgetTargetTabId;
                else
                    sqlCommand.Parameters.Add("@WidgetTargetPageId", SqlDbType.Int).Value = DBNull.Value;
                // MaxNumberOfTags is a plain Int count. The two tag sort settings after it are
                // enums cast to int and bound as Int rather than TinyInt.
                sqlCommand.Parameters.Add("@MaxNumberOfTags", SqlDbType.Int).Value = ggs.MaxNumberOfTags;
                sqlCommand.Parameters.Add("@TagsSortOrder", SqlDbType.Int).Value = (int)ggs.TagsSortOrder;
                sqlCommand.Parameters.Add("@TagsSortOrderType", SqlDbType.Int).Value = (int)ggs.TagsSortOrderType;
                sqlCommand.Parameters.Add("@DetailsDisplaySubtitle", SqlDbType.Bit).Value = ggs.DetailsDisplaySubtitle;
                sqlCommand.Parameters.Add("@ItemsListDisplaySubtitle", SqlDbType.Bit).Value = ggs.ItemsListDisplaySubtitle;
                // ItemSubtitleLimit goes with the two subtitle display toggles above and uses the
                // same Int limit pattern as the title and description limits.
                sqlCommand.Parameters.Add("@ItemSubtitleLimit", SqlDbType.Int).Value = ggs.ItemSubtitleLimit;
                sqlCommand.Parameters.Add("@PortfolioItemListDisplayAll", SqlDbType.Bit).Value = ggs.PortfolioItemListDisplayAll;
                // The parameter name keeps the SET clause spelling @UploadEnableMediaManger, while
                // the value comes from UploadEnableMediaManager. Renaming the parameter requires
                // the same change in the statement text.
                sqlCommand.Parameters.Add("@UploadEnableMediaManger", SqlDbType.Bit).Value = ggs.UploadEnableMediaManager;
                sqlCommand.Parameters.Add("@UploadEnableHtmlEditor", SqlDbType.Bit).Value = ggs.UploadEnableHtmlEditor;
                // EnableWebpImages and WebpImageQuality are stored separately, and the quality is
                // passed as an Int with no range check here.
                sqlCommand.Parameters.Add("@EnableWebpImages", SqlDbType.Bit).Value = ggs.EnableWebpImages;
                sqlCommand.Parameters.Add("@WebpImageQuality", SqlDbType.Int).Value = ggs.WebpImageQuality;              
              
                // ExecuteScalar runs the UPDATE. Its return value, the first column of the first
                // result row, is discarded, and an UPDATE yields no result set, so changing the
                // row is the only effect. The affected-row count is never checked, so a call that
                // matches no row returns just like one that updates a row.
                sqlCommand.ExecuteScalar();
                // The command is disposed here, before the using block disposes the connection. If
                // execution throws, this line is skipped and only the connection is disposed.
                sqlCommand.Dispose();
            }
        }

    }
}
