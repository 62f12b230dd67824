/*
 * Reads one module's gallery settings row from the database and copies its columns into a
 * GravityGallerySettings object, which is returned to the caller. The single static method works
 * in a fixed order. It builds the table name from the connection manager's object qualifier, then
 * runs a parameterised SELECT by module ID over a connection from the same manager. It then maps
 * columns to properties by name with direct casts. Nothing is cached or shared between calls, and
 * each call creates its own command and reader. When no row matches, the caller gets a settings
 * object that holds only the values its constructor set.
 */
using System;
using System.Data;
using System.Data.SqlClient;
namespace LanraVex.Modules.LanraVexGallery
{
    public partial class GravityGalleryDataDB : System.Web.SessionState.IRequiresSessionState
    {
        #region Gallery Settings

        /// <summary>
        /// The settings object is created before the query runs, so a module without a settings row
        /// gets that fresh instance back rather than null. Any failure inside, such as a missing
        /// column or a NULL in a cast column, propagates as an exception, and the partly filled
        /// object is never returned.
        /// </summary>
        public static GravityGallerySettings LoadSettings(int ModuleID)
        {
            // The qualifier is joined to the table name in the query below by plain concatenation,
            // so the statement targets qualifier + "LanraVexGallery_Settings". It is fetched once
            // per call, before the connection is taken.
            string objectQualifier = ConnectionManager.GetObjectQualifier();

            // Created up front so that the same instance is filled when a row exists and returned
            // unchanged when none does. Properties whose columns are checked for DBNull below also
            // keep whatever this constructor assigns when the column is NULL.
            GravityGallerySettings galSettings = new GravityGallerySettings();

            // The using block disposes the connection when control leaves it, whether through the
            // normal path or through an exception thrown by any of the casts below.
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                // SELECT * combined with name-based reads means the column order in the table does
                // not matter. However, every name read below must exist in the result, or the
                // reader's indexer throws IndexOutOfRangeException. Only the module ID is passed
                // as a parameter; the qualifier becomes part of the command text.
                SqlCommand myCommand = new SqlCommand("SELECT * FROM " + objectQualifier + "LanraVexGallery_Settings WHERE ModuleID = @ModuleId", myConnection);
                // Typed as SqlDbType.Int to match the int argument, which is compared against the
                // ModuleID column.
                myCommand.Parameters.Add("@ModuleId", SqlDbType.Int).Value = ModuleID;

                // SingleRow tells the provider that one row is expected for the module. The loop
                // below still copies from each row it reads, so if several rows were returned, the
                // last one read would supply the values.
                SqlDataReader myReader = myCommand.ExecuteReader(CommandBehavior.SingleRow);

                // With no matching row the whole block is skipped, and the caller receives the
                // constructor's defaults.
                if (myReader.HasRows)
                {
                    // Each pass overwrites every property from the current row; reading stops when
                    // Read returns false.
                    while (myReader.Read())
                    {
                        // Each assignment unboxes the column value with a direct cast, so the
                        // stored type must match exactly. An int property needs an int column (not
                        // smallint or bigint), and a bool property needs a bit column. A NULL in
                        // any of these columns throws InvalidCastException instead of leaving the
                        // default.
                        galSettings.PortalID = (int)myReader["PortalID"];
                        galSettings.ModuleID = (int)myReader["ModuleID"];
                        galSettings.ThemeName = (string)myReader["ThemeName"];
                        galSettings.ThemeFolder = (string)myReader["ThemeFolder"];
                        galSettings.ThemeCssFile = (string)myReader["ThemeCssFile"];
                        galSettings.ThemeCssStlyeClass = (string)myReader["ThemeCssStlyeClass"];
                        galSettings.CategoryTemplate = (string)myReader["CategoryTemplate"];
                        galSettings.GalleryTemplate = (string)myReader["GalleryTemplate"];
                        galSettings.ItemTemplate = (string)myReader["ItemTemplate"];
                        galSettings.DetailsTemplate = (string)myReader["DetailsTemplate"];
                        // Thumbnail sizes are copied exactly as stored; no check for zero or
                        // negative values is made here, and the same holds for the counts and
                        // limits further down.
                        galSettings.DetailsThumbnailWidth = (int)myReader["DetailsThumbnailWidth"];
                        galSettings.DetailsThumbnailHeight = (int)myReader["DetailsThumbnailHeight"];
                        galSettings.DetailsDisplayTitle = (bool)myReader["DetailsDisplayTitle"];
                        galSettings.DetailsDisplayDescription = (bool)myReader["DetailsDisplayDescription"];
                        galSettings.DetailsDisplayUploaderInfo = (bool)myReader["DetailsDisplayUploaderInfo"];
                        galSettings.DetailsDisplayItemNumberOfViews = (bool)myReader["DetailsDisplayItemNumberOfViews"];
                        galSettings.DetailsDisplayNumberOfLikes = (bool)myReader["DetailsDisplayNumberOfLikes"];
                        galSettings.DetailsDisplayNumberOfDownloads = (bool)myReader["DetailsDisplayNumberOfDownloads"];
                        galSettings.DetailsDisplayMediaRatingValue = (bool)myReader["DetailsDisplayMediaRatingValue"];
                        galSettings.DetailsDisplayItemsShareButtons = (bool)myReader["DetailsDisplayItemsShareButtons"];
                        galSettings.DetailsDisplayNumberOfComments = (bool)myReader["DetailsDisplayNumberOfComments"];
                        galSettings.DetailsDisplayMediaType = (bool)myReader["DetailsDisplayMediaType"];
                        galSettings.DetailsDisplayBreadCrumbs = (bool)myReader["DetailsDisplayBreadCrumbs"];
                        galSettings.DetailsDisplayEmailLink = (bool)myReader["DetailsDisplayEmailLink"];
                        galSettings.DetailsDisplayLikeButtons = (bool)myReader["DetailsDisplayLikeButtons"];
                        galSettings.DetailsDisplayLikeButtonFacebook = (bool)myReader["DetailsDisplayLikeButtonFacebook"];
                        galSettings.DetailsDisplayLikeButtonGooglePlus = (bool)myReader["DetailsDisplayLikeButtonGooglePlus"];
                        galSettings.DetailsDisplayLikeButtonTwitter = (bool)myReader["DetailsDisplayLikeButtonTwitter"];
                        galSettings.DetailsDisplayLikeButtonPinterest = (bool)myReader["DetailsDisplayLikeButtonPinterest"];
                        galSettings.DetailsDisplayLikeButtonLinkedIn = (bool)myReader["DetailsDisplayLikeButtonLinkedIn"];
                        galSettings.ItemsListDisplayLikeButtons = (bool)myReader["ItemsListDisplayLikeButtons"];
                        galSettings.ItemsListDisplayLikeButtonFacebook = (bool)myReader["ItemsListDisplayLikeButtonFacebook"];
                        galSettings.ItemsListDisplayLikeButtonGooglePlus = (bool)myReader["ItemsListDisplayLikeButtonGooglePlus"];
                        galSettings.ItemsListDisplayLikeButtonTwitter = (bool)myReader["ItemsListDisplayLikeButtonTwitter"];
                        galSettings.ItemsListDisplayLikeButtonPinterest = (bool)myReader["ItemsListDisplayLikeButtonPinterest"];
                        galSettings.ItemsListDisplayLikeButtonLinkedIn = (bool)myReader["ItemsListDisplayLikeButtonLinkedIn"];
                        galSettings.DisplayUsersWhoLikedMedia = (bool)myReader["DisplayUsersWhoLikedMedia"];
                        galSettings.NumberOfUsersWhoLikedMedia = (int)myReader["NumberOfUsersWhoLikedMedia"];
                        galSettings.ItemsListThumbnailWidth = (int)myReader["ItemsListThumbnailWidth"];
                        galSettings.ItemsListThumbnailHeight = (int)myReader["ItemsListThumbnailHeight"];
                        galSettings.ItemsListDisplayTitle = (bool)myReader["ItemsListDisplayTitle"];
                        galSettings.ItemsListDisplayDescription = (bool)myReader["ItemsListDisplayDescription"];
                        galSettings.ItemsListDisplayUploaderInfo = (bool)myReader["ItemsListDisplayUploaderInfo"];
                        galSettings.NumberOfItemsListPagingLinks = (int)myReader["NumberOfItemsListPagingLinks"];
                        galSettings.NumberOfItemsListItemsPerPage = (int)myReader["NumberOfItemsListItemsPerPage"];
                        galSettings.ItemsListDisplayItemNumberOfViews = (bool)myReader["ItemsListDisplayItemNumberOfViews"];
                        galSettings.ItemsListDisplayNumberOfLikes = (bool)myReader["ItemsListDisplayNumberOfLikes"];
                        galSettings.ItemsListDisplayNumberOfDownloads = (bool)myReader["ItemsListDisplayNumberOfDownloads"];
                        galSettings.ItemsListDisplayMediaRatingValue = (bool)myReader["ItemsListDisplayMediaRatingValue"];
                        galSettings.ItemsListDisplayItemsShareButtons = (bool)myReader["ItemsListDisplayItemsShareButtons"];
                        galSettings.ItemsListDisplayNumberOfComments = (bool)myReader["ItemsListDisplayNumberOfComments"];
                        galSettings.ItemsListNumberOfCommentsToDisplay = (int)myReader["ItemsListNumberOfCommentsToDisplay"];
                        galSettings.ItemsListDisplayMediaType = (bool)myReader["ItemsListDisplayMediaType"];
                        galSettings.ItemListDisplayBreadCrumbs = (bool)myReader["ItemListDisplayBreadCrumbs"];
                        galSettings.ItemsListDisplayShowRss = (bool)myReader["ItemsListDisplayShowRss"];
                        galSettings.ItemsListDisplayEmailLink = (bool)myReader["ItemsListDisplayEmailLink"];
                        // Enum properties are set by unboxing the column straight to the enum
                        // type. This works only when the column's stored type matches the enum's
                        // underlying type. No range check is made, so a stored number with no
                        // named member still becomes an enum value. LightboxType, Resizing and
                        // MapsType are read the same way.
                        galSettings.ListItemsSorting = (ListItemsSortingTypes)myReader["ListItemsSorting"];
                        galSettings.GalleryItemsSorting = (GalleryItemsSortingTypes)myReader["GalleryItemsSorting"];
                        galSettings.CategoryItemsSorting = (CategoryItemsSortingTypes)myReader["CategoryItemsSorting"];
                        galSettings.ListItemsSortingDirection = (SortingDirectionTypes)myReader["ListItemsSortingDirection"];
                        galSettings.GalleryItemsSortingDirection = (SortingDirectionTypes)myReader["GalleryItemsSortingDirection"];
                        galSettings.CategoryItemsSortingDirection = (SortingDirectionTypes)myReader["CategoryItemsSortingDirection"];
                        galSettings.GalleryThumbnailWidth = (int)myReader["GalleryThumbnailWidth"];
                        galSettings.GalleryThumbnailHeight = (int)myReader["GalleryThumbnailHeight"];
                        galSettings.GalleryDisplayTitle = (bool)myReader["GalleryDisplayTitle"];
                        galSettings.GalleryDisplayDescription = (bool)myReader["GalleryDisplayDescription"];
                        galSettings.GalleryDisplayAutorInfo = (bool)myReader["GalleryDisplayAutorInfo"];
                        galSettings.GalleryDisplayNumberOfGalleryItems = (bool)myReader["GalleryDisplayNumberOfGalleryItems"];
                        galSettings.GalleryDisplaySharingButtons = (bool)myReader["GalleryDisplaySharingButtons"];
                        galSettings.GalleryDisplayNumberOfGalleryVideos = (bool)myReader["GalleryDisplayNumberOfGalleryVideos"];
                        galSettings.GalleryDisplayNumberOfGalleryImages = (bool)myReader["GalleryDisplayNumberOfGalleryImages"];
                        galSettings.GalleryDisplayNumberOfGalleryAudios = (bool)myReader["GalleryDisplayNumberOfGalleryAudios"];
                        galSettings.GalleryDisplayNumberOfGalleryViews = (bool)myReader["GalleryDisplayNumberOfGalleryViews"];
                        galSettings.GalleryDisplayShowRss = (bool)myReader["GalleryDisplayShowRss"];
                        galSettings.GalleryDisplayBreadCrumbs = (bool)myReader["GalleryDisplayBreadCrumbs"];
                        galSettings.DetailsDisplayExifData = (bool)myReader["DetailsDisplayExifData"];
                        // Property and column names differ for the gallery and category paging
                        // values: Numberofgallerypaginglinks reads Gallery_NumberOfPagingLinks and
                        // Numberofcategoryitemsperpage reads Category_NumberOfItemsPerPage. A
                        // rename on either side must update this mapping by hand.
                        galSettings.Numberofgallerypaginglinks = (int)myReader["Gallery_NumberOfPagingLinks"];
                        galSettings.Numberofgalleryitemsperpage = (int)myReader["Gallery_NumberOfItemsPerPage"];
                        galSettings.CategoryThumbnailWidth = (int)myReader["CategoryThumbnailWidth"];
                        galSettings.CategoryThumbnailHeight = (int)myReader["CategoryThumbnailHeight"];
                        galSettings.Numberofcategoryitemsperpage = (int)myReader["Category_NumberOfItemsPerPage"];
                        galSettings.NumberOfCategoryPagingLinks = (int)myReader["CategoryNumberOfPagingLinks"];
                        galSettings.LightboxType = (LightBoxType)myReader["LightboxType"];
                        galSettings.EmbedMedia = (bool)myReader["EmbedMedia"];
                        galSettings.Resizing = (ResizeMethods)myReader["Resizing"];
                        galSettings.DisplayCategories = (bool)myReader["DisplayCategories"];
                        galSettings.DisplayGalleries = (bool)myReader["DisplayGalleries"];
                        galSettings.DisplayItems = (bool)myReader["DisplayItems"];
                        galSettings.DisplayDetails = (bool)myReader["DisplayDetails"];
                        galSettings.NumberOfRSSLinks = (int)myReader["NumberOfRSSLinks"];
                        galSettings.IncludeImageInRssDescription = (bool)myReader["IncludeImageInRssDescription"];
                        // AvatarSource is read as a plain int, not converted to an enum, so its
                        // meaning is left to the code that consumes the settings.
                        galSettings.AvatarSource = (int)myReader["AvatarSource"];
                        galSettings.CategoryTitleLimit = (int)myReader["CategoryTitleLimit"];
                        galSettings.CategoryDescriptionLimit = (int)myReader["CategoryDescriptionLimit"];
                        galSettings.GalleryTitleLimit = (int)myReader["GalleryTitleLimit"];
                        galSettings.GalleryDescriptionLimit = (int)myReader["GalleryDescriptionLimit"];
                        galSettings.ItemTitleLimit = (int)myReader["ItemTitleLimit"];
                        galSettings.ItemDescriptionLimit = (int)myReader["ItemDescriptionLimit"];
                        galSettings.CategoryDisplayAllGalleries = (bool)myReader["CategoryDisplayAllGalleries"];
                        galSettings.CategoryDisplaySharingButtons = (bool)myReader["CategoryDisplaySharingButtons"];
                        galSettings.CategoryDisplayNumberOfGalleries = (bool)myReader["CategoryDisplayNumberOfGalleries"];
                        galSettings.CategoryDisplayShowRss = (bool)myReader["CategoryDisplayShowRss"];
                        galSettings.CategoryDisplayTitle = (bool)myReader["CategoryDisplayTitle"];
                        galSettings.CategoryDisplayDescription = (bool)myReader["CategoryDisplayDescription"];
                        galSettings.EnableGoogleMaps = (bool)myReader["EnableGoogleMaps"];
                        galSettings.MapsZoom = (int)myReader["MapsZoom"];
                        galSettings.MapsType = (GoogleMapTypes)myReader["MapsType"];
                        galSettings.MapsShowMarkerInfo = (bool)myReader["MapsShowMarkerInfo"];
                        galSettings.MapHeight = (int)myReader["MapHeight"];
                        galSettings.MapWidth = (int)myReader["MapWidth"];
                        galSettings.MapWidthType = (bool)myReader["MapWidthType"];
                        galSettings.UseMasonryLayout = (bool)myReader["UseMasonryLayout"];
                        // Here the column is first unboxed as byte and then converted to the enum,
                        // so PaginationType must be stored as tinyint. UserUploadInterface, both
                        // open-media-URL targets and DisplayMode use the same two-step cast.
                        galSettings.PaginationType = (GalleryPaginationType)(byte)myReader["PaginationType"];
                        // These two columns are compared with DBNull.Value before casting. When
                        // either is NULL, its property keeps the constructor's value instead of
                        // the read throwing.
                        if (myReader["NewsModuleTabId"] != DBNull.Value)
                            galSettings.NewsModuleTabId = (int)myReader["NewsModuleTabId"];
                        if (myReader["NewsModuleModuleId"] != DBNull.Value)
                            galSettings.NewsModuleModuleId = (int)myReader["NewsModuleModuleId"];

                        galSettings.GalleryDisplayNewsLink = (bool)myReader["GalleryDisplayNewsLink"];
                        galSettings.ItemsListDisplayNewsLink = (bool)myReader["ItemsListDisplayNewsLink"];
                        galSettings.DetailsDisplayNewsLink = (bool)myReader["DetailsDisplayNewsLink"];
                        galSettings.PostCommentNotificationToJournal = (bool)myReader["PostCommentNotificationToJournal"];
                        galSettings.EnableCommunityMode = (bool)myReader["EnableCommunityMode"];
                        galSettings.PortalSharing = (int)myReader["PortalSharing"];
                        galSettings.UseCache = (bool)myReader["UseCache"];
                        galSettings.ShowImages = (bool)myReader["ShowImages"];
                        galSettings.ShowVideos = (bool)myReader["ShowVideos"];
                        galSettings.ShowAudio = (bool)myReader["ShowAudio"];
                        galSettings.ImportedModule = (bool)myReader["ImportedModule"];
                        galSettings.EnableUpload = (bool)myReader["EnableUpload"];
                        galSettings.ApproveUploadedImages = (bool)myReader["ApproveUploadedImages"];
                        // Read as long, so LimitUploadSize must be a bigint column; an int column
                        // here would fail the unboxing.
                        galSettings.LimitUploadSize = (long)myReader["LimitUploadSize"];
                        galSettings.ResizeUploadedImages = (bool)myReader["ResizeUploadedImages"];
                        galSettings.UploadResizeWidth = (int)myReader["UploadResizeWidth"];
                        galSettings.UploadResizeHeight = (int)myReader["UploadResizeHeight"];
                        galSettings.SendApproveNotification = (bool)myReader["SendApproveNotification"];
                        galSettings.DetailsDisplayEnableUserImageReport = (bool)myReader["DetailsDisplayEnableUserImageReport"];
                        galSettings.ItemsListEnableUserImageReport = (bool)myReader["ItemsListEnableUserImageReport"];
                        galSettings.SendNewCommentNotification = (bool)myReader["SendNewCommentNotification"];
                        galSettings.CommentsMustBeApproved = (bool)myReader["CommentsMustBeApproved"];
                        galSettings.SendNotificationToCommentAuthor = (bool)myReader["SendNotificationToCommentAuthor"];
                        galSettings.SendCommentNotificationToMediaUploader = (bool)myReader["SendCommentNotificationToMediaUploader"];
                        galSettings.UseGoogleRecaptchaOnComments = (bool)myReader["UseGoogleRecaptchaOnComments"];
                        galSettings.UserUploadInterface = (UserAdminInterface)(byte)myReader["UserUploadInterface"];
                        galSettings.PortfolioItemListDisplayAll = (bool)myReader["PortfolioItemListDisplayAll"];
                        galSettings.DetailsOpenMediaUrl = (bool)myReader["DetailsOpenMediaUrl"];
                        galSettings.ItemsListOpenMediaUrl = (bool)myReader["ItemsListOpenMediaUrl"];
                        galSettings.DetailsOpenMediaUrlTarget = (LinkTarget)(byte)myReader["DetailsOpenMediaUrlTarget"];
                        galSettings.ItemsListOpenMediaUrlTarget = (LinkTarget)(byte)myReader["ItemsListOpenMediaUrlTarget"];
                        galSettings.EnableGalleryCreation = (bool)myReader["EnableGalleryCreation"];
                        galSettings.DisplayMode = (GravityDisplayMode)(byte)myReader["DisplayMode"];
                        galSettings.LoadContentOnHover = (bool)myReader["LoadContentOnHover"];
                        galSettings.ShowGalleryFilter = (bool)myReader["ShowGalleryFilter"];
                        galSettings.IsPaginationEnabled = (bool)myReader["IsPaginationEnabled"];
                        // Overlay is converted with ToString instead of a cast, so a NULL or
                        // non-string column does not throw here as it would for the cast columns.
                        galSettings.Overlay = myReader["Overlay"].ToString();
                        galSettings.LoadMediaByUserId = (bool)myReader["LoadMediaByUserId"];
                        // Widget target IDs get the same NULL handling as the news-module IDs: a
                        // NULL value leaves the constructor's value in place.
                        if (myReader["WidgetTargetModuleId"] != DBNull.Value)
                            galSettings.WidgetTargetModuleId = (int)myReader["WidgetTargetModuleId"];
                        if (myReader["WidgetTargetTabId"] != DBNull.Value)
                            galSettings.WidgetTargetTabId = (int)myReader["WidgetTargetTabId"];
                        galSettings.MaxNumberOfTags = (int)myReader["MaxNumberOfTags"];
                        // Both tag ordering columns are unboxed as int and then converted, so both
                        // must be int columns. TagsSortOrderType reuses SortingDirectionTypes, the
                        // same enum used for the list, gallery and category sort directions.
                        galSettings.TagsSortOrder = (TagsSortOrder)(int)myReader["TagsSortOrder"];
                        galSettings.TagsSortOrderType = (SortingDirectionTypes)(int)myReader["TagsSortOrderType"];
                        galSettings.ItemsListDisplaySubtitle = (bool)myReader["ItemsListDisplaySubtitle"];
                        galSettings.DetailsDisplaySubtitle = (bool)myReader["DetailsDisplaySubtitle"];
                        galSettings.ItemSubtitleLimit = (int)myReader["ItemSubtitleLimit"];
                        galSettings.UploadEnableHtmlEditor = (bool)myReader["UploadEnableHtmlEditor"];
                        galSettings.UploadEnableMediaManager = (bool)myReader["UploadEnableMediaManager"];
                        galSettings.EnableWebpImages = (bool)myReader["EnableWebpImages"];
                        // Last value read from the row. A new settings column is only picked up if
                        // an assignment is added inside this loop with a cast matching the
                        // column's SQL type; otherwise it stays at the constructor value.
                        galSettings.WebpImageQuality = (int)myReader["WebpImageQuality"];
                    }
                }

                // Disposes the command while still inside the using block; the connection itself
                // is disposed when that block ends.
                myCommand.Dispose();
            }

            // Returned whether or not a row was found. A caller that needs to know which case
            // occurred must compare against constructor values, for example ModuleID, which this
            // method sets only from a row.
            return galSettings;
        }

        #endregion
    }
}
