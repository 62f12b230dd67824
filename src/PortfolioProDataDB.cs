/*
 * Reads and writes the gallery module's settings, module-to-gallery links, paged media lists,
 * media counts and gallery details in SQL Server through ADO.NET. Each command puts the table-name
 * prefix from ConnectionManager.GetObjectQualifier in front of every table name and binds its
 * values as typed parameters. The list and count reads first build a key from one of the cache-key
 * formats below and return a DotNetNuke DataCache hit directly; on a miss they query, map the rows
 * into GalleryMedia, GalleryInfo or settings objects, and store the result through
 * CacheController.SetCache. The paged media reads turn a 1-based page number and a page size into
 * a ROW_NUMBER range, and each has a count method that applies the same filters. Sort and filter
 * text that is spliced into SQL passes through CheckOrderType first, and the write methods never
 * touch the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
using System.Data;
using System.Web;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Modules;


namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// schema responsible for database management
    /// </summary>
    public partial class PortfolioProDataDB
    {
        // Cache key formats, from Common.CacheKeys.
        private const string CacheKeyP = Common.CacheKeys.PortfolioProSettings;
        /// <summary>
        /// Formatted by LoadMediaByGalleryID with six arguments (PortalID, GalleryID, localCode,
        /// OrderType, Page, PageSize), so each page, sort and locale gets its own entry; a
        /// placeholder index above 5 in the format would make String.Format throw FormatException.
        /// </summary>
        private const string CacheKeyCT = Common.CacheKeys.PortfolioProMediaByGalleryID;
        /// <summary>
        /// Formatted with three arguments (PortalID, GalleryID, localCode); the count is cached per
        /// gallery and locale and does not depend on sort or page.
        /// </summary>
        private const string CacheKeyMBGIDC = Common.CacheKeys.PortfolioProGalleryMediaCount;
        /// <summary>
        /// Formatted with eight arguments, ending with allNested and NestedCategory, so the bool's
        /// text ("True" or "False") becomes part of the key.
        /// </summary>
        private const string CacheKeyNG = Common.CacheKeys.PortfolioProNestedMedia;
        /// <summary>
        /// Formatted with five arguments (PortalID, ModuleID, localCode, allNested, CategoryID),
        /// matching the filters of LoadMediaByNestedGaleriesGetCount.
        /// </summary>
        private const string CacheKeyMBNGC = Common.CacheKeys.PortfolioProNestedMediaCount;
        /// <summary>
        /// Formatted with PortalID, ModuleID and localeCode only; the mediaTypeFilter argument of
        /// LoadModuleGalleryInfo is not part of the key.
        /// </summary>
        private const string CacheKeyMGI = Common.CacheKeys.PortfolioProModuleGalleryInfo;
        /// <summary>
        /// Formatted with PortalId, CategoryID and localeCode only; the mediaTypeFilter argument of
        /// LoadCategryGalleries is not part of the key.
        /// </summary>
        private const string CacheKeyCGL = Common.CacheKeys.PortfolioProCategoryGalleryInfo;

        /// <summary>
        /// Save module settings
        /// </summary>
        /// <param name="pps"></param>
        public static void SaveSettings(PortfolioProSettings pps)
        {
            // The qualifier is joined straight into the table name, so whatever prefix it returns
            // becomes part of the SQL text rather than a parameter.
            string ObjQualifier = ConnectionManager.GetObjectQualifier();
            // No Open call is made anywhere in this class, so the connection must come back from
            // GetDBConnection ready to run commands; the using block disposes it when the update
            // ends or throws.
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                // Only an UPDATE keyed on ModuleID is issued; if the table has no row for this
                // module, zero rows change and no error is raised, so a settings row must already
                // exist. PortalID is also overwritten from the object.
                SqlCommand command = new SqlCommand(@"UPDATE " + ObjQualifier + "PortfolioProSettings SET PortalID = @PortalID, CategoryID = @CategoryID, GalleryID = @GalleryID,"
                        + " ThumbWidth = @ThumbWidth, ThumbHeight = @ThumbHeight, ShowTitle = @ShowTitle, ShowDescription = @ShowDescription,"
                        + " ItemsPerPage = @ItemsPerPage, DisplayNestedGalleries = @DisplayNestedGalleries, DisplayAllNestedGalleries = @DisplayAllNestedGalleries, "
                        + " NestedAnimationType = @NestedAnimationType, CaptionAnimationType = @CaptionAnimationType, GridAdjustment = @GridAdjustment, " 
                        + " ItemsGapVertical = @ItemsGapVertical, ItemsGapHorizontal = @ItemsGapHorizontal, ImagesDisplayType = @ImagesDisplayType, "
                        + " DisplayTypeSpeed = @DisplayTypeSpeed, LightboxType = @LightboxType, ShowImageCounter = @ShowImageCounter, "
                        + " ShowTitleInLightbox = @ShowTitleInLightbox, NestedNavigationType = @NestedNavigationType, ShowSubtitle = @ShowSubtitle,"
                        + " TemplateName = @TemplateName, GridClass = @GridClass, LiClass = @LiClass,"
                        + " InlinePosition = @InlinePosition,"
                        + " CssTheme = @CssTheme, MediaSorting = @MediaSorting, MediaSortingAscType = @MediaSortingAscType,"
                        + " ImportedModule = @ImportedModule, ShowGalleryMediaCounter = @ShowGalleryMediaCounter,PortalSharing = @PortalSharing,"
                        + " JpegQuality = @JpegQuality, WebpImageQuality = @WebpImageQuality, ShowAllButton = @ShowAllButton, ShowDescriptionInLightbox = @ShowDescriptionInLightbox,"
                        + " EnableWebpImages = @EnableWebpImages, MediaUrlTarget=@MediaUrlTarget, AllButtonPosition = @AllButtonPosition WHERE ModuleID = @ModuleID", conn);
                // Parameter order does not matter here because SqlCommand matches parameters to
                // the SQL text by name.
                command.Parameters.Add("@PortalID", SqlDbType.Int).Value = pps.PortalID;
                command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = pps.ModuleID;
                command.Parameters.Add("@CategoryID", SqlDbType.Int).Value = pps.CategoryID;
                command.Parameters.Add("@GalleryID", SqlDbType.Int).Value = pps.GalleryID;
                command.Parameters.Add("@ThumbWidth", SqlDbType.Int).Value = pps.ThumbnailWidth;
                command.Parameters.Add("@ThumbHeight", SqlDbType.Int).Value = pps.ThumbnailHeight;
                command.Parameters.Add("@ShowTitle", SqlDbType.Bit).Value = pps.ShowTitle;
                command.Parameters.Add("@ShowDescription", SqlDbType.Bit).Value = pps.ShowDescription;
                command.Parameters.Add("@ItemsPerPage", SqlDbType.Int).Value = pps.ItemsPerPage;
                command.Parameters.Add("@DisplayNestedGalleries", SqlDbType.Bit).Value = pps.DisplayNestedGalleries;
                command.Parameters.Add("@DisplayAllNestedGalleries", SqlDbType.Bit).Value = pps.DisplayAllNestedGalleries;
                // Enum settings are stored as their underlying int values; LoadSettings casts the
                // same columns back to these enum types, so renumbering an enum changes what
                // stored rows mean.
                command.Parameters.Add("@NestedAnimationType", SqlDbType.Int).Value = (int)pps.NestedGalleriesAnimationType;
                command.Parameters.Add("@CaptionAnimationType", SqlDbType.Int).Value = (int)pps.CaptionAnimation;
                command.Parameters.Add("@GridAdjustment", SqlDbType.Int).Value = (int)pps.GridAdjustment;
                command.Parameters.Add("@ItemsGapVertical", SqlDbType.Int).Value = pps.ItemsGapVertical;
                command.Parameters.Add("@ItemsGapHorizontal", SqlDbType.Int).Value = pps.ItemsGapHorizontal;
                command.Parameters.Add("@ImagesDisplayType", SqlDbType.Int).Value = (int)pps.ImagesDisplayType;
                command.Parameters.Add("@DisplayTypeSpeed", SqlDbType.Int).Value = pps.DisplayTypeSpeed;
                command.Parameters.Add("@LightboxType", SqlDbType.Int).Value = (int)pps.LightboxType;
                command.Parameters.Add("@ShowImageCounter", SqlDbType.Bit).Value = pps.ShowImageCounter;
                command.Parameters.Add("@ShowTitleInLightbox", SqlDbType.Bit).Value = pps.ShowTitleInLightbox;
                command.Parameters.Add("@NestedNavigationType", SqlDbType.Int).Value = (int)pps.NestedNavigationType;
                command.Parameters.Add("@ShowSubtitle", SqlDbType.Bit).Value = pps.ShowSubtitle;
                // For the sized NVarChar parameters a longer string is cut to the given length
                // when sent. A null string here would leave the parameter without a value, which
                // SqlClient reports as a missing parameter; only DBNull.Value sends SQL NULL, as
                // done for PortalSharing below.
                command.Parameters.Add("@TemplateName", SqlDbType.NVarChar,255).Value = pps.TempalteName;
                command.Parameters.Add("@GridClass", SqlDbType.NVarChar, 20).Value = pps.GridClass;
                command.Parameters.Add("@LiClass", SqlDbType.NVarChar, 20).Value = pps.LiClass;
                command.Parameters.Add("@InlinePosition", SqlDbType.Int).Value = (int)pps.InlinePosition;
                command.Parameters.Add("@CssTheme", SqlDbType.NVarChar, 255).Value = pps.CssTheme;
                command.Parameters.Add("@MediaSorting", SqlDbType.NVarChar, 15).Value = pps.MediaSorting;
                command.Parameters.Add("@MediaSortingAscType", SqlDbType.NVarChar, 4).Value = pps.MediaSortingAscType;
                command.Parameters.Add("@ImportedModule", SqlDbType.Bit).Value = pps.ImportedModule;
                command.Parameters.Add("@ShowGalleryMediaCounter", SqlDbType.Bit).Value = pps.ShowGalleryMediaCounter;
                // A null PortalSharing is written as SQL NULL; LoadSettings leaves the property
                // null when it reads that NULL back, so the round trip keeps the missing value.
                if (pps.PortalSharing.HasValue == false)
                    command.Parameters.Add("@PortalSharing", SqlDbType.Int).Value = DBNull.Value;
                else
                    command.Parameters.Add("@PortalSharing", SqlDbType.Int).Value = pps.PortalSharing;
                command.Parameters.Add("@JpegQuality", SqlDbType.Int).Value = pps.JpegQuality;
                command.Parameters.Add("@ShowAllButton", SqlDbType.Bit).Value = pps.ShowAllButton;
                command.Parameters.Add("@ShowDescriptionInLightbox", SqlDbType.Bit).Value = pps.ShowDescriptionInLightbox;
                // NChar is fixed length, so a shorter target such as a 6-character value comes
                // back from the column padded with a space to 7 characters.
                command.Parameters.Add("@MediaUrlTarget", SqlDbType.NChar,7).Value = pps.MediaUrlTarget;
                // TinyInt holds 0 to 255, so AllButtonPositions values must stay in that range;
                // LoadSettings reads the column back as Byte before casting to the enum.
                command.Parameters.Add("@AllButtonPosition", SqlDbType.TinyInt).Value = (int)pps.AllButtonPosition;
                command.Parameters.Add("@WebpImageQuality", SqlDbType.Int).Value = pps.WebpImageQuality;
                command.Parameters.Add("@EnableWebpImages", SqlDbType.Bit).Value = pps.EnableWebpImages;
                
                // ExecuteScalar on an UPDATE returns null, and the result is ignored; any
                // SqlException from the statement propagates to the caller with the connection
                // still disposed by the using block.
                command.ExecuteScalar();
                command.Dispose();

            }
        }

        /// <summary>
        /// Loads settings from database.
        /// </summary>
        /// <param name="ModuleID">The module ID.</param>
        public static PortfolioProSettings LoadSettings(int PortalID, int ModuleID, bool noCache)
        {
            // When noCache is true this fresh instance is the one filled from the database and
            // returned.
            var pps = new PortfolioProSettings();
            // Create a cache key
            var cacheKey = String.Format(CacheKeyP, PortalID, ModuleID);
            // noCache true skips both the cache lookup and the later SetCache, so a forced reload
            // never refreshes the cached copy either.
            if (noCache == false) 
            {
                // Check to see if the item exists in the cache
                pps = (PortfolioProSettings)DataCache.GetCache(cacheKey);

	            // If the item exists return it
                if (pps != null)
                    return pps;

	            // Create empty PortfolioProSettings object
                pps = new PortfolioProSettings();
            }

            // Settings are loaded here both on a cache miss and when noCache is true.
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                string ObjQualifier = ConnectionManager.GetObjectQualifier();
                // The query filters on ModuleID alone; PortalID takes part only in the cache key,
                // not in the selection.
                SqlCommand command = new SqlCommand("SELECT TOP 1 * FROM " + ObjQualifier + "PortfolioProSettings WHERE ModuleID = @ModuleID", conn);
                 command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;

                // SingleRow lets the provider stop after the first row, matching TOP 1, so the
                // while loop runs at most once.
                var dr = command.ExecuteReader(CommandBehavior.SingleRow);
                // With no row for the module, every property keeps its PortfolioProSettings
                // default and that default object is still returned.
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        // These casts unbox the column values directly, so each column must hold
                        // exactly the matching .NET type (int, bool) and must not be NULL, or an
                        // InvalidCastException ends the load.
                        pps.PortalID = (int)dr["PortalID"];
                        pps.ModuleID = (int)dr["ModuleID"];
                        pps.CategoryID = (int)dr["CategoryID"];
                        pps.GalleryID = (int)dr["GalleryID"];
                        pps.ThumbnailHeight = (int)dr["ThumbHeight"];
                        pps.ThumbnailWidth = (int)dr["ThumbWidth"];
                        pps.ShowTitle = (bool) dr["ShowTitle"];
                        pps.ShowDescription = (bool) dr["ShowDescription"];
                        pps.ItemsPerPage = (int) dr["ItemsPerPage"];
                        pps.DisplayNestedGalleries = (bool) dr["DisplayNestedGalleries"];
                        pps.DisplayAllNestedGalleries = (bool) dr["DisplayAllNestedGalleries"];
                        // Unboxing an int column value straight to an int-based enum works, so
                        // NestedAnimationType and the other enum columns must be SQL int, not
                        // smallint or tinyint.
                        pps.NestedGalleriesAnimationType = (NestedAnimationType)dr["NestedAnimationType"];
                        pps.CaptionAnimation = (CaptionAnimationType) dr["CaptionAnimationType"];
                        pps.GridAdjustment = (GridAdjustmentType)dr["GridAdjustment"];
                        pps.ItemsGapHorizontal = (int) dr["ItemsGapHorizontal"];
                        pps.ItemsGapVertical = (int) dr["ItemsGapVertical"];
                        pps.DisplayTypeSpeed = (int) dr["DisplayTypeSpeed"];
                        pps.ImagesDisplayType = (ImageDisplayTypes) dr["ImagesDisplayType"];
                        pps.LightboxType = (LightboxTypes) dr["LightboxType"];
                        pps.ShowImageCounter = (bool) dr["ShowImageCounter"];
                        pps.ShowTitleInLightbox = (bool) dr["ShowTitleInLightbox"];
                        pps.NestedNavigationType = (NestedNavigationTypes) dr["NestedNavigationType"];
                        pps.ShowSubtitle = (bool)dr["ShowSubtitle"];
                        // ToString on DBNull returns an empty string, so NULL text columns such as
                        // TemplateName become "" instead of throwing.
                        pps.TempalteName = dr["TemplateName"].ToString();
                        pps.GridClass = dr["GridClass"].ToString();
                        pps.LiClass = dr["LiClass"].ToString();
                        pps.CssTheme = dr["CssTheme"].ToString();
                        pps.InlinePosition = (InlinePositionTypes) dr["InlinePosition"];
                        pps.MediaSortingAscType = dr["MediaSortingAscType"].ToString();
                        pps.MediaSorting = dr["MediaSorting"].ToString();
                        pps.ImportedModule = (bool)dr["ImportedModule"];
                        pps.ShowGalleryMediaCounter = (bool)dr["ShowGalleryMediaCounter"];
                        // PortalSharing is the only setting checked for NULL; when the column is
                        // NULL the property keeps its default of null.
                        if(dr["PortalSharing"] != DBNull.Value)
                            pps.PortalSharing = (int)dr["PortalSharing"];
                        pps.JpegQuality = (int)dr["JpegQuality"];
                        pps.ShowAllButton = (bool)dr["ShowAllButton"];
                        pps.ShowDescriptionInLightbox = (bool)dr["ShowDescriptionInLightbox"];
                        pps.MediaUrlTarget = dr["MediaUrlTarget"].ToString();
                        // The column is a TinyInt, which ADO.NET returns as Byte, so it is unboxed
                        // as Byte first and then converted to the enum; a direct enum cast from
                        // the boxed Byte would throw.
                        pps.AllButtonPosition = (AllButtonPositions)((Byte)dr["AllButtonPosition"]);
                        pps.WebpImageQuality = (int)dr["WebpImageQuality"];
                        pps.EnableWebpImages = (bool)dr["EnableWebpImages"];
                    }
                }
                // The reader is never closed explicitly; it is released when the using block
                // disposes the connection right after this.
                command.Dispose();

                // A default object built when no row was found is cached as well, so later cached
                // reads return it until the entry is removed.
                if (noCache == false)
                {
                    // Cache PortfolioProSettings object
                    CacheController.SetCache(cacheKey, pps);
                }
            }
            // Nothing in this class clears the settings entry, so after SaveSettings a cached read
            // keeps returning the old object until the cache drops it.
            return pps; 
        }
        

        /// <summary>
        /// Save module galleries with option for multiple galleries
        /// </summary>
        /// <param name="ModuleID">The module ID.</param>
        /// <param name="GalleryID">The gallery ID.</param>
        public static void SaveModuleGallery(int ModuleID, int GalleryID)
        {
            // Each call inserts one link row; no check for an existing ModuleID and GalleryID pair
            // is made here, so repeating a call may create a duplicate pair unless the table
            // itself prevents it.
            string ObjQualifier = ConnectionManager.GetObjectQualifier();
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                // Together with DeleteModuleGalleries this lets a module's gallery list be
                // rewritten: delete every row for the module, then insert each chosen gallery.
                SqlCommand command = new SqlCommand(@"INSERT INTO " + ObjQualifier + "PortfolioProModuleGalleries"
                    + " (ModuleID, GalleryID)"
                    + " VALUES (@ModuleID, @GalleryID)", conn);
                command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                command.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                // Nothing here updates the cache entry built from CacheKeyMGI, so
                // LoadModuleGalleryInfo can keep returning the earlier list for this module.
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes module galleries
        /// </summary>
        /// <param name="ModuleID"></param>
        public static void DeleteModuleGalleries(int ModuleID)
        {
            // Deletes every gallery link for the module in one statement; a module with no links
            // simply affects zero rows.
            string ObjQualifier = ConnectionManager.GetObjectQualifier();
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                // Unlike the settings methods, the command is not disposed here; its connection is
                // released by the using block.
                SqlCommand command = new SqlCommand(@"DELETE FROM " + ObjQualifier + "PortfolioProModuleGalleries WHERE ModuleID = @ModuleID ", conn);
                command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                command.ExecuteNonQuery();
            }

        }

        /// <summary>
        /// Rejects sort expressions holding characters that do not belong in a column list.
        /// </summary>
        /// <param name="OrderType">The Order By type.</param>
        /// <returns>The unchanged sort expression.</returns>
        private static string CheckOrderType(string OrderType)
        {
            // Null or empty input is returned as is, so callers must handle an empty expression
            // themselves; the media queries need a non-empty value because it forms the whole
            // ORDER BY list.
            if (string.IsNullOrEmpty(OrderType))
                return OrderType;
            // Allows only word characters, whitespace, dots, commas, parentheses and square
            // brackets. "Title ASC, DateUploaded DESC" and "[Title] DESC" pass; "Title'" fails
            // because of the quote, and "Title; x" fails because of the semicolon, raising
            // ArgumentException before any SQL runs.
            if (!Regex.IsMatch(OrderType, @"^[\w\s\.,\(\)\[\]]+$"))
                throw new ArgumentException("Invalid sort expression.", "OrderType");
            return OrderType;
        }

        /// <summary>
        /// Loads single gallery.
        /// </summary>
        /// <param name="PortalID">The portal ID.</param>
        /// <param name="GalleryID">Gallery.ID</param>
        /// <returns>List<GalleryMedia></returns>
        public static List<GalleryMedia> LoadMediaByGalleryID(int PortalID, int GalleryID, string localCode, string OrderType, int Page, int PageSize)
        {
            // Cache
            var cacheKey=String.Format(CacheKeyCT,
                PortalID,
                GalleryID,
                localCode,
                OrderType,
                Page,
                PageSize);
            // The cache returns null on a miss, so the cast gives null and the query path runs; a
            // cached empty list is not null and is returned without querying.
            var lgm = (List<GalleryMedia>)DataCache.GetCache(cacheKey);
            if (lgm != null)
                return lgm;
            //Create empty list.
            lgm = new List<GalleryMedia>();
            // The connection is disposed in the finally block rather than a using block, which
            // also covers the ArgumentException thrown by CheckOrderType.
            SqlConnection conn = ConnectionManager.GetDBConnection();
            try
            {
                // The raw OrderType has already gone into the cache key; here it is validated
                // before being spliced into the ROW_NUMBER ordering.
                OrderType = CheckOrderType(OrderType);
                // Page is 1-based. For Page 3 and PageSize 10, StartRowNumber is 21 and
                // EndRowNumber is 30; for Page 1 the range is 1 to 10. Page 0 gives -9 to 0, which
                // matches no row because ROW_NUMBER starts at 1.
                int StartRowNumber = ((Page-1) * PageSize) + 1;
                int EndRowNumber = Page * PageSize;
                string ObjQualifier = ConnectionManager.GetObjectQualifier();

                // The inner query numbers every localized media row of the gallery in OrderType
                // order, and the outer query keeps the rows in the page range. OrderType must name
                // columns that exist in the joined media and localized tables.
                string cString = @"SELECT * FROM ( SELECT ROW_NUMBER() OVER ( ORDER BY " + OrderType + @" ) AS RowNumber, " + ObjQualifier + @"PortfolioProModuleMedia.PictureID, " + ObjQualifier + @"PortfolioProModuleMedia.UploaderUserID, FileName, " + ObjQualifier + @"PortfolioProModuleMedia.GalleryID, " + ObjQualifier + @"PortfolioProMediaLocalized.Title, " + ObjQualifier + @"PortfolioProMediaLocalized.Subtitle, Description, ThumbUrl, MediaType, ShortEmbedUrl, ViewerThumb, Info, StartupImage, HiResVersion,
						JournalId, MediaLink, DisplayName
						FROM " + ObjQualifier + @"PortfolioProModuleMedia INNER JOIN
							" + ObjQualifier + @"PortfolioProMediaLocalized ON " + ObjQualifier + @"PortfolioProModuleMedia.PictureID = " + ObjQualifier + @"PortfolioProMediaLocalized.PictureID
							WHERE " + ObjQualifier + @"PortfolioProMediaLocalized.Locale = @Locale and GalleryID = @GalleryID ) AS Paging WHERE RowNumber BETWEEN @StartRowNumber AND @EndRowNumber";

                // Locale and GalleryID are bound as parameters, while OrderType, the only caller
                // text in the SQL, goes in as text after the regex check.
                SqlCommand command = new SqlCommand(cString, conn);
                    command.Parameters.Add("@Locale", SqlDbType.NVarChar, 20).Value = localCode;
                    command.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                    command.Parameters.Add("@StartRowNumber", SqlDbType.Int).Value = StartRowNumber;
                    command.Parameters.Add("@EndRowNumber", SqlDbType.Int).Value = EndRowNumber;

                // No outer ORDER BY is given, so the page rows are not guaranteed to come back in
                // RowNumber order.
                var dr = command.ExecuteReader();
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        var gm = new GalleryMedia();
                        //Required
                        gm.PictureID = (int)dr["PictureID"];
                        // UploaderUserID is unboxed before its NULL check further down, so a NULL
                        // uploader throws here.
                        gm.UploaderUserID = (int)dr["UploaderUserID"];
                        // FileName, ThumbUrl and MediaType are cast without NULL checks, so rows
                        // with NULL in them throw InvalidCastException.
                        gm.FileName = (string)dr["FileName"];

                        // The optional text columns are copied only when not NULL, so an absent
                        // Title, Subtitle or Description leaves the GalleryMedia default in place.
                        if (dr["Title"] != System.DBNull.Value)
                            gm.Title = (string)dr["Title"];
                        if (dr["Subtitle"] != System.DBNull.Value)
                            gm.Subtitle = (string)dr["Subtitle"];
                        if (dr["Description"] != System.DBNull.Value)
                            gm.Description = (string)dr["Description"];

                        // These two columns are treated as required, like FileName above.
                        gm.ThumbUrl = (string)dr["ThumbUrl"];
                        gm.MediaType = (string)dr["MediaType"];
                        if (dr["ShortEmbedUrl"] != System.DBNull.Value)
                            gm.ShortEmbedUrl = (string)dr["ShortEmbedUrl"];
                        if (dr["ViewerThumb"] != System.DBNull.Value)
                            gm.ViewerThumb = (string)dr["ViewerThumb"];
                        if (dr["Info"] != System.DBNull.Value)
                            gm.Info = (string)dr["Info"];
                        if(dr["StartupImage"] != System.DBNull.Value)
                            gm.StartupImage = (string)dr["StartupImage"];
                        if (dr["HiResVersion"] != System.DBNull.Value)
                            gm.HiResVersion = (string)dr["HiResVersion"];
                        // JournalId is read as int when present; the nested-gallery load below
                        // does not read it.
                        if(dr["JournalId"] != System.DBNull.Value)
                            gm.JournalId = (int)dr["JournalId"];
                        if (dr["MediaLink"] != System.DBNull.Value)
                        gm.MediaLink = (string)dr["MediaLink"];

                        // Each media item gets its own author object built from the same row.
                        var gai = new GalleryAuthorInfo();
                        if (dr["UploaderUserID"] != System.DBNull.Value)
                            gai.UserID = (int)dr["UploaderUserID"];
                        else
                            gai.UserID = -1;
                        // A NULL DisplayName from the join is shown as "Anonymous".
                        if (dr["DisplayName"] != System.DBNull.Value)
                            gai.DisplayName = (string)dr["DisplayName"];
                        else
                            gai.DisplayName = "Anonymous";

                        gm.ItemUploader = gai;

                        lgm.Add(gm);

                    }
                }
                command.Dispose();
                // The list is cached even when empty, so a gallery page with no rows stays empty
                // from the cache until the entry expires.
                CacheController.SetCache(cacheKey, lgm);
            
            }
            finally
            {
                // The null check guards the finally block if GetDBConnection returned null.
                if (conn != null)
                    conn.Dispose();
            }
            return lgm;
            

        }

        /// <summary>
        /// Get the Count for LoadMediaByGalleryID
        /// </summary>
        /// <param name="PortalID"></param>
        /// <param name="GalleryID"></param>
        /// <param name="localCode"></param>
        /// <returns></returns>
        public static int LoadMediaByGalleryIDGetCount(int PortalID, int GalleryID, string localCode)
        {

            // Cache
            var cachKey = String.Format(CacheKeyMBGIDC, PortalID, GalleryID, localCode);
            // The cached value is a boxed int, so the nullable cast gives null only on a miss; a
            // cached count of 0 is non-null and is returned without a query.
            var Count = (Int32?)DataCache.GetCache(cachKey);
            if (Count != null)
                return (int)Count;

            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                string ObjQualifier = ConnectionManager.GetObjectQualifier();

                // Counts the joined media and localized rows with the same Locale and GalleryID
                // filters as LoadMediaByGalleryID, giving the total behind its pages. For 23 items
                // and PageSize 10 there are three pages, the last holding 3 items.
                string cString = @"SELECT COUNT(" + ObjQualifier + @"PortfolioProModuleMedia.GalleryID) FROM " + ObjQualifier + @"PortfolioProModuleMedia
                                                INNER JOIN " + ObjQualifier + @"PortfolioProMediaLocalized ON " + ObjQualifier + @"PortfolioProModuleMedia.PictureID = " + ObjQualifier + @"PortfolioProMediaLocalized.PictureID
                                                WHERE Locale = @locale AND " + ObjQualifier + @"PortfolioProModuleMedia.GalleryID = @GalleryID";

                SqlCommand command = new SqlCommand(cString, conn);
                command.Parameters.Add("@locale", SqlDbType.NVarChar, 20).Value = localCode;
                command.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                
                // COUNT returns a SQL int, so ExecuteScalar yields a boxed int and the cast is
                // exact.
                Count = (int)command.ExecuteScalar();
                command.Dispose();
                // The count is cached, including 0, under a key without sort or page parts, so one
                // count serves every page.
                CacheController.SetCache(cachKey, Count);
            }
            return (int)Count;
            

        }

        /// <summary>
        /// Loads media items from a nested gallery.
        /// </summary>
        /// <param name="PortalID">The portal ID.</param>
        /// <param name="ModuleID">The module ID.</param>
        /// <param name="OrderType">The Order By type.</param>
        /// <param name="Page">The records between start and end.</param>
        /// <param name="PageSize">Page Size.</param>
        /// <param name="allNested"></param>
        /// <param name="NestedCategory"></param>
        /// <returns>List<GalleryMedia></returns>
        public static List<GalleryMedia> LoadMediaByNestedGaleries(int PortalID, int ModuleID, string localCode, string OrderType, int Page, int PageSize, bool allNested, int NestedCategory)
        {
            // Cache
            var cacheKey=String.Format(CacheKeyNG,
                PortalID,
                ModuleID,
                localCode,
                OrderType,
                Page,
                PageSize,
                allNested,
                NestedCategory);
            // A miss gives null; a cached empty list counts as a hit.
            var lgm = (List<GalleryMedia>)DataCache.GetCache(cacheKey);
            if (lgm != null)
                return lgm;

	        // Create empty list.
            lgm = new List<GalleryMedia>();
            SqlConnection conn = ConnectionManager.GetDBConnection();
            try
            {
                // Validation happens inside the try so the connection is still disposed when the
                // expression is rejected.
                OrderType = CheckOrderType(OrderType);
                // Same 1-based paging as LoadMediaByGalleryID: Page 2 and PageSize 12 give rows 13
                // to 24.
                int StartRowNumber = ((Page - 1) * PageSize) + 1;
                int EndRowNumber = Page * PageSize;
                string ObjQualifier = ConnectionManager.GetObjectQualifier();
                string cString = string.Empty;
                // allNested chooses between every media row whose CategoryID is above
                // NestedCategory (no module filter) and only the media of categories linked to
                // this module whose ParentCategory equals NestedCategory.
                if (allNested == true)
                {
                    // The batch holds two SELECTs. The first returns at most one CategoryID, and
                    // its LIKE '%_%' matches any Title with at least one character because "_"
                    // stands for one character; its row is skipped by NextResult and never read.
                    cString = @"SELECT TOP 1 CategoryID FROM " + ObjQualifier + @"PortfolioProModuleMedia INNER JOIN 
							  " + ObjQualifier + @"PortfolioProMediaLocalized ON " + ObjQualifier + @"PortfolioProModuleMedia.PictureID = " + ObjQualifier + @"PortfolioProMediaLocalized.PictureID WHERE Locale = @Locale 
							  and CategoryID > @CategoryID AND " + ObjQualifier + @"PortfolioProMediaLocalized.Title LIKE '%_%' ORDER BY " + OrderType + @"
							  SELECT * FROM ( SELECT ROW_NUMBER() OVER ( ORDER BY " + OrderType + @" ) AS RowNumber, " + ObjQualifier + @"PortfolioProModuleMedia.PictureID, " + ObjQualifier + @"PortfolioProModuleMedia.UploaderUserID, FileName,
							  " + ObjQualifier + @"PortfolioProModuleMedia.GalleryID, " + ObjQualifier + @"PortfolioProMediaLocalized.Title, " + ObjQualifier + @"PortfolioProMediaLocalized.Subtitle, Description, ThumbUrl, MediaType, ShortEmbedUrl, ViewerThumb, Info, StartupImage, HiResVersion,
						      JournalId, MediaLink, DisplayName
							  FROM " + ObjQualifier + @"PortfolioProModuleMedia INNER JOIN
							  " + ObjQualifier + @"PortfolioProMediaLocalized ON " + ObjQualifier + @"PortfolioProModuleMedia.PictureID = " + ObjQualifier + @"PortfolioProMediaLocalized.PictureID
							  WHERE " + ObjQualifier + @"PortfolioProMediaLocalized.Locale = @Locale and " + ObjQualifier + @"PortfolioProModuleMedia.CategoryID > @CategoryID ) AS Paging WHERE RowNumber 
							  BETWEEN @StartRowNumber AND @EndRowNumber ORDER BY RowNumber";
                }
                else
                {
                    // The category table joins media by CategoryID, and the ModuleID and
                    // ParentCategory filters limit the items to sub-categories of NestedCategory
                    // within this module. Both statements use the same joins, so OrderType must
                    // name columns that exist there.
                    cString = @"SELECT TOP 1 CategoryID FROM " + ObjQualifier + @"PortfolioProModulePagesCategory INNER JOIN 
							  " + ObjQualifier + @"PortfolioProModuleMedia ON " + ObjQualifier + @"PortfolioProModulePagesCategory.CategoryID = " + ObjQualifier + @"PortfolioProModuleMedia.CategoryID INNER JOIN
							  " + ObjQualifier + @"PortfolioProMediaLocalized ON " + ObjQualifier + @"PortfolioProModuleMedia.PictureID = " + ObjQualifier + @"PortfolioProMediaLocalized.PictureID WHERE ModuleID = @ModuleID 
							  AND Locale = @Locale AND " + ObjQualifier + @"PortfolioProModulePagesCategory.ParentCategory = @CategoryID AND " + ObjQualifier + @"PortfolioProMediaLocalized.Title LIKE '%_%' ORDER BY " + OrderType + @"
							  SELECT * FROM ( SELECT ROW_NUMBER() OVER ( ORDER BY " + OrderType + @" ) AS RowNumber, " + ObjQualifier + @"PortfolioProModulePagesCategory.ParentCategory, " + ObjQualifier + @"PortfolioProModuleMedia.PictureID, " + ObjQualifier + @"PortfolioProModuleMedia.UploaderUserID, FileName,
							  " + ObjQualifier + @"PortfolioProModuleMedia.GalleryID, " + ObjQualifier + @"PortfolioProMediaLocalized.Title, " + ObjQualifier + @"PortfolioProMediaLocalized.Subtitle, Description, ThumbUrl, MediaType, ShortEmbedUrl, ViewerThumb, Info, StartupImage, HiResVersion, JournalId, MediaLink, DisplayName
							  FROM " + ObjQualifier + @"PortfolioProModulePagesCategory INNER JOIN
							  " + ObjQualifier + @"PortfolioProModuleMedia ON " + ObjQualifier + @"PortfolioProModulePagesCategory.CategoryID = " + ObjQualifier + @"PortfolioProModuleMedia.CategoryID INNER JOIN
							  " + ObjQualifier + @"PortfolioProMediaLocalized ON " + ObjQualifier + @"PortfolioProModuleMedia.PictureID = " + ObjQualifier + @"PortfolioProMediaLocalized.PictureID
							  WHERE " + ObjQualifier + @"PortfolioProModulePagesCategory.ModuleID = @ModuleID and " + ObjQualifier + @"PortfolioProMediaLocalized.Locale = @Locale and " + ObjQualifier + @"PortfolioProModulePagesCategory.ParentCategory = @CategoryID ) 
							  AS Paging WHERE RowNumber BETWEEN @StartRowNumber AND @EndRowNumber ORDER BY RowNumber";
                }
                SqlCommand command = new SqlCommand(cString, conn);
                command.Parameters.Add("@Locale", SqlDbType.NVarChar, 20).Value = localCode;
                // All five parameters are bound for both batches; the allNested text does not use
                // @ModuleID, and unused parameters are allowed by SqlClient.
                command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                command.Parameters.Add("@CategoryID", SqlDbType.Int).Value = NestedCategory;
                command.Parameters.Add("@StartRowNumber", SqlDbType.Int).Value = StartRowNumber;
                command.Parameters.Add("@EndRowNumber", SqlDbType.Int).Value = EndRowNumber;

                // The reader starts on the first result set of the batch.
                var dr = command.ExecuteReader();
                // The first result set is the TOP 1 CategoryID lookup; the items are in the second.
                dr.NextResult();
                // After NextResult, HasRows and Read refer to the paged item set.
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        
                        var gm = new GalleryMedia();
                        //Required
                        gm.PictureID = (int)dr["PictureID"];
                        gm.UploaderUserID = (int)dr["UploaderUserID"];
                        gm.FileName = (string)dr["FileName"];
                        // Unlike LoadMediaByGalleryID, this load also fills GalleryID, since items
                        // here can come from several galleries.
                        gm.GalleryID = (int)dr["GalleryID"];
                        if (dr["Title"] != System.DBNull.Value)
                            gm.Title = (string)dr["Title"];
                        if (dr["Subtitle"] != System.DBNull.Value)
                            gm.Subtitle = (string)dr["Subtitle"];
                         if (dr["Description"] != System.DBNull.Value)
                             gm.Description = (string)dr["Description"];
                         gm.ThumbUrl = (string)dr["ThumbUrl"];
                         gm.MediaType = (string)dr["MediaType"];
                         if (dr["ShortEmbedUrl"] != System.DBNull.Value)
                             gm.ShortEmbedUrl = (string)dr["ShortEmbedUrl"];
                         if (dr["ViewerThumb"] != System.DBNull.Value)
                             gm.ViewerThumb = (string)dr["ViewerThumb"];
                         if (dr["Info"] != System.DBNull.Value)
                             gm.Info = (string)dr["Info"];
                         if (dr["StartupImage"] != System.DBNull.Value)
                             gm.StartupImage = (string)dr["StartupImage"];
                         if (dr["HiResVersion"] != System.DBNull.Value)
                             gm.HiResVersion = (string)dr["HiResVersion"];
                         if (dr["MediaLink"] != System.DBNull.Value)
                             gm.MediaLink = (string)dr["MediaLink"];

                        var gai = new GalleryAuthorInfo();
                        if (dr["UploaderUserID"] != System.DBNull.Value)
                            gai.UserID = (int)dr["UploaderUserID"];
                        else
                            gai.UserID = -1;
                        if (dr["DisplayName"] != System.DBNull.Value)
                            gai.DisplayName = (string)dr["DisplayName"];
                        else
                            gai.DisplayName = "Anonymous";

                        // The author fallbacks match the other media loads.
                        gm.ItemUploader = gai;

                        lgm.Add(gm);
                    }
                }
                command.Dispose();
                // The list is cached with allNested and NestedCategory in the key, so the two
                // branches never share an entry.
                CacheController.SetCache(cacheKey, lgm);
            
            }
            finally
            {
                if (conn != null)
                    conn.Dispose();
            }
            return lgm;
            

        }

        /// <summary>
        /// Gets the Count for LoadMediaByNestedGaleries
        /// </summary>
        /// <param name="PortalID"></param>
        /// <param name="ModuleID"></param>
        /// <param name="localCode"></param>
        /// <param name="allNested"></param>
        /// <param name="CategoryID"></param>
        /// <returns></returns>
        public static int LoadMediaByNestedGaleriesGetCount(int PortalID, int ModuleID, string localCode, bool allNested, int CategoryID)
        {
            // Cache
            var cacheKey=String.Format(CacheKeyMBNGC, PortalID, ModuleID, localCode, allNested, CategoryID);

            // Cached counts, including 0, are returned as hits.
            var Count = (Int32?)DataCache.GetCache(cacheKey);
            if (Count != null)
                return (int)Count;
            // The qualifier is fetched before the try, so a failure there happens before any
            // connection is opened.
            string ObjQualifier = ConnectionManager.GetObjectQualifier();
            SqlConnection conn = ConnectionManager.GetDBConnection();
            
            try
            {
                string cString = string.Empty;

                if (allNested == true)
                {
                    // Counts media above the given CategoryID in every locale-matching row, the
                    // same filter as the allNested item query, so the count matches its total.
                    cString = @"SELECT COUNT(" + ObjQualifier + @"PortfolioProModuleMedia.PictureID) FROM " + ObjQualifier + @"PortfolioProModuleMedia INNER JOIN 
							  " + ObjQualifier + @"PortfolioProMediaLocalized ON " + ObjQualifier + @"PortfolioProModuleMedia.PictureID =
							  " + ObjQualifier + @"PortfolioProMediaLocalized.PictureID WHERE Locale = @Locale and CategoryID > @CategoryID";
                }
                else
                {
                    // Same joins and filters as the non-allNested item query, giving the total for
                    // its pages.
                    cString = @"SELECT COUNT(" + ObjQualifier + @"PortfolioProModuleMedia.PictureID) FROM " + ObjQualifier + @"PortfolioProModulePagesCategory INNER JOIN 
							  " + ObjQualifier + @"PortfolioProModuleMedia ON " + ObjQualifier + @"PortfolioProModulePagesCategory.CategoryID = " + ObjQualifier + @"PortfolioProModuleMedia.CategoryID INNER JOIN
							  " + ObjQualifier + @"PortfolioProMediaLocalized ON " + ObjQualifier + @"PortfolioProModuleMedia.PictureID = " + ObjQualifier + @"PortfolioProMediaLocalized.PictureID WHERE ModuleID = @ModuleID 
							  AND Locale = @Locale AND " + ObjQualifier + @"PortfolioProModulePagesCategory.ParentCategory=@CategoryID";
                }

                // @ModuleID is bound for both texts even though the allNested text does not use
                // it.
                SqlCommand command = new SqlCommand(cString,conn);
                    command.Parameters.Add("@Locale", SqlDbType.NVarChar, 20).Value = localCode;
                    command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                    command.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;

                // ExecuteScalar on COUNT yields a boxed int; the cached entry then serves later
                // calls with the same key.
                Count = (int)command.ExecuteScalar();
                command.Dispose();
                CacheController.SetCache(cacheKey, Count);
            
            }
            finally
            {
                if (conn != null)
                    conn.Dispose();
            }
            return (int)Count;
            

        }

        /// <summary>
        /// Loads single media for full display in modal window.
        /// </summary>
        /// <param name="PictureID">The artwork ID.</param>
        /// <returns>list</returns>
        public static GalleryMedia LoadSingleMediaWithInfo(int PictureID, string localCode)
        {
            // This load never caches, so each call runs the query.
            string ObjQualifier = ConnectionManager.GetObjectQualifier();
            // The object is created before the try, so a missing row or a caught error both return
            // it with its defaults or with whatever fields were set before the failure.
            GalleryMedia gm = new GalleryMedia();
            // Any exception in the query or the mapping is logged in the catch below rather than
            // thrown to the caller.
            try
            {
                

                using (SqlConnection conn = ConnectionManager.GetDBConnection())
                {

                    // The left join keeps the media row when no user matches the uploader, leaving
                    // the user columns NULL; the inner join with the localized table means the
                    // item must exist in the requested locale to be found.
                    string cString = @"SELECT top 1 " + ObjQualifier + @"PortfolioProModuleMedia.*, " + ObjQualifier + @"users.* FROM " + ObjQualifier + @"PortfolioProModuleMedia 
                                    INNER JOIN " + ObjQualifier + @"PortfolioProMediaLocalized ON " + ObjQualifier + @"PortfolioProModuleMedia.PictureID = " + ObjQualifier + @"PortfolioProMediaLocalized.PictureID
									LEFT JOIN " + ObjQualifier + @"users ON " + ObjQualifier + @"PortfolioProModuleMedia.UploaderUserID = " + ObjQualifier + @"users.UserID WHERE Locale = @Locale and " + ObjQualifier + @"PortfolioProModuleMedia.PictureID = @PictureID";
                    SqlCommand command = new SqlCommand(cString, conn);
                    command.Parameters.Add("@Locale", SqlDbType.NVarChar, 20).Value = localCode;
                    command.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;

                    // SingleRow plus TOP 1 gives at most one row, so the loop fills gm once.
                    var dr = command.ExecuteReader(CommandBehavior.SingleRow);
                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            //Required
                            gm.PictureID = (int)dr["PictureID"];
                            // As in the list loads, UploaderUserID is unboxed before its NULL
                            // check below.
                            gm.UploaderUserID = (int)dr["UploaderUserID"];
                            gm.FileName = (string)dr["FileName"];
                            if (dr["Title"] != System.DBNull.Value)
                                gm.Title = (string)dr["Title"];
                            if (dr["Subtitle"] != System.DBNull.Value)
                                gm.Subtitle = (string)dr["Subtitle"];
                            if (dr["Description"] != System.DBNull.Value)
                                gm.Description = (string)dr["Description"];

                            gm.ThumbUrl = (string)dr["ThumbUrl"];
                            gm.MediaType = (string)dr["MediaType"];
                            if (dr["ShortEmbedUrl"] != System.DBNull.Value)
                                gm.ShortEmbedUrl = (string)dr["ShortEmbedUrl"];
                            if (dr["ViewerThumb"] != System.DBNull.Value)
                                gm.ViewerThumb = (string)dr["ViewerThumb"];
                            if (dr["Info"] != System.DBNull.Value)
                                gm.Info = (string)dr["Info"];

                            if (dr["StartupImage"] != System.DBNull.Value)
                                gm.StartupImage = (string)dr["StartupImage"];
                            if (dr["HiResVersion"] != System.DBNull.Value)
                                gm.HiResVersion = (string)dr["HiResVersion"];

                            if (dr["JournalId"] != System.DBNull.Value)
                                gm.JournalId = (int)dr["JournalId"];

                            // Rating, upload date and size columns are read only here, where the
                            // full item is shown.
                            if(dr["RatingCount"] != System.DBNull.Value)
                                gm.RatingCount = (int)dr["RatingCount"];
                            // RatingValue must be a SQL decimal or numeric column, since the value
                            // is unboxed straight to decimal.
                            if (dr["RatingValue"] != System.DBNull.Value)
                                gm.RatingValue= (decimal)dr["RatingValue"];
                            if (dr["DateUploaded"] != System.DBNull.Value)
                                gm.DateUploaded = (DateTime)dr["DateUploaded"];

                            // FileSize must be a bigint column; unboxing an int value to long
                            // throws.
                            if (dr["FileSize"] != System.DBNull.Value)
                                gm.FileSize = (long)dr["FileSize"];

                            if(dr["ExifMetaData"] != System.DBNull.Value)
                                gm.ExifMetaData = (string)dr["ExifMetaData"];
                            // GPS values are unboxed to double, so the columns must be SQL float;
                            // a real column comes back as Single and throws.
                            if(dr["GPSLatitude"] != System.DBNull.Value)
                                gm.GPSLatitude = (double)dr["GPSLatitude"];
                            if (dr["GPSLongitude"] != System.DBNull.Value)
                                gm.GPSLongitude = (double)dr["GPSLongitude"];

                            // The author info uses the joined user row, so DisplayName is NULL
                            // whenever the left join found no user.
                            var gai = new GalleryAuthorInfo();
                            if (dr["UploaderUserID"] != System.DBNull.Value)
                                gai.UserID = (int)dr["UploaderUserID"];
                            else
                                gai.UserID = -1;
                            if (dr["DisplayName"] != System.DBNull.Value)
                                gai.DisplayName = (string)dr["DisplayName"];
                            else
                                gai.DisplayName = "Anonymous";

                            gm.ItemUploader = gai;

                        }
                        // The command has a single SELECT, so this move returns false and has no
                        // effect on the result.
                        dr.NextResult();
                    }
                    // The reader is closed before the command is disposed; both run only when no
                    // exception occurred, otherwise the using block still disposes the connection.
                    dr.Close();
                    command.Dispose();
                }
            }
            catch (Exception e)
            {
                // Concatenating a null InnerException gives an empty string, so the log text is
                // then " - " plus the message; a fresh PortalSettings is passed to the logger.
                DataAcess.LogMessage(e.InnerException + " - " + e.Message, "PortfolioProSQL.cs - LoadSingleMedia - ", (int)LanraVex.Logging.LanraVexLogController.LogType.ERROR, (int)LanraVex.Logging.LanraVexLogController.LogLevel.HIGH, new PortalSettings());
            }
            // Callers cannot tell a missing item from a failure by the result alone; both give an
            // object whose unset fields keep their defaults.
            return gm;
            

        }

        /// <summary>
        /// Gets the module galleries info.
        /// </summary>
        /// <param name="PortalID">The portal ID.</param>
        /// <param name="ModuleID">The module ID.</param>
        /// <param name="localeCode"></param>
        /// <param name="mediaTypeFilter"></param>
        /// <returns></returns>
        public static List<GalleryInfo> LoadModuleGalleryInfo(int PortalID, int ModuleID, string localeCode, string mediaTypeFilter = "")
        {
            // Cache
            var cacheKey=String.Format(CacheKeyMGI,
                                       PortalID,
                                       ModuleID,
                                       localeCode);


            // A miss gives null; a cached empty list is returned as is.
            var galInfo = (List<GalleryInfo>)DataCache.GetCache(cacheKey);
            if (galInfo != null)
                return galInfo;

            //Create empty list.
            galInfo = new List<GalleryInfo>();

            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                string ObjQualifier = ConnectionManager.GetObjectQualifier();
                // The filter is validated before being appended straight after "ORDER BY
                // GalleryID". An empty filter leaves the clause ending at GalleryID; a value such
                // as ", Title" passes the regex and extends it to "ORDER BY GalleryID, Title".
                mediaTypeFilter = CheckOrderType(mediaTypeFilter);
                // The first SELECT lists the module's linked galleries with their localized text
                // for the locale. The second picks one random media per gallery through New_id()
                // and counts each gallery's media, but its result set is never read here.
                SqlCommand command = new SqlCommand(@"SELECT * FROM " + ObjQualifier + @"PortfolioProModuleGalleries INNER JOIN 
													  " + ObjQualifier + @"PortfolioProCategoryLocalized ON " + ObjQualifier + @"PortfolioProModuleGalleries.GalleryID = " + ObjQualifier + @"PortfolioProCategoryLocalized.CategoryID 
													  WHERE " + ObjQualifier + @"PortfolioProModuleGalleries.ModuleID = @ModuleID AND " + ObjQualifier + @"PortfolioProCategoryLocalized.Locale = @Locale ORDER BY GalleryID" + (string.IsNullOrEmpty(mediaTypeFilter) ? "" : mediaTypeFilter) + @" SELECT MAX(Media) As MaxPictureID, 
													  	(SELECT COUNT(*) FROM PortfolioProModuleMedia M2 WHERE M2.GalleryID = M1.GalleryID) AS MediaCount, GalleryID FROM (SELECT ROW_NUMBER() OVER 
														(PARTITION BY " + ObjQualifier + @"PortfolioProModuleMedia.GalleryID ORDER BY New_id()) myrow, " + ObjQualifier + @"PortfolioProModuleMedia.PictureID AS Media, GalleryID 
														FROM " + ObjQualifier + @"PortfolioProModuleMedia) AS M1 WHERE myrow = 1 GROUP BY GalleryID", conn);
                command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                command.Parameters.Add("@Locale", SqlDbType.NVarChar, 20).Value = localeCode;

                // Only the first result set is read; no NextResult call is made.
                var drcombo = command.ExecuteReader();
                if (drcombo.HasRows)
                {
                    while (drcombo.Read())
                    {
                        var gi = new GalleryInfo();
                        // Every mapped column is unboxed without a NULL check, so NULL
                        // Description, dates, NumberOfViews or MediaToDisplay make the load throw
                        // InvalidCastException.
                        gi.GalleryID = (int)drcombo["GalleryID"];
                        gi.Title = (string)drcombo["Title"];
                        gi.Description = (string)drcombo["Description"];
                        gi.DateCreated = (DateTime)drcombo["DateCreated"];
                        gi.DateLastModified = (DateTime)drcombo["DateLastModified"];
                        gi.NumberOfViews = (int)drcombo["NumberOfViews"];
                        gi.MediaToDisplay = (int)drcombo["MediaToDisplay"];

                        galInfo.Add(gi);
                    }
                }


                command.Dispose();
                // Because the filter is not in the key, the first list cached for this portal,
                // module and locale is returned to later calls whatever filter they pass, until
                // the entry leaves the cache.
                CacheController.SetCache(cacheKey, galInfo);
            }
            return galInfo;

        }

        /// <summary>
        /// Loads the category galleries.
        /// </summary>
        /// <param name="PortalId">The portal ID.</param>
        /// <param name="CategoryID">The category ID.</param>
        /// <param name="localeCode"></param>
        /// <param name="mediaTypeFilter"></param>
        /// <returns>List<GalleryInfo></returns>

        public static List<GalleryInfo> LoadCategryGalleries(int PortalId, int CategoryID, string localeCode, string mediaTypeFilter = "")
        {
            // The filter is validated before the cache lookup, so an invalid filter throws even
            // when a cached list exists.
            string ObjQualifier = ConnectionManager.GetObjectQualifier();
            mediaTypeFilter = CheckOrderType(mediaTypeFilter);

            // Cache
            var cacheKey=String.Format(CacheKeyCGL,
                PortalId,
                CategoryID,
                localeCode);

            var galInfo = (List<GalleryInfo>)DataCache.GetCache(cacheKey);
            if (galInfo != null)
                return galInfo;

            //Create empty list.
            galInfo = new List<GalleryInfo>();


            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {

                // The first SELECT lists the localized sub-categories whose ParentCategory is
                // CategoryID, ordered by PagesCategoryID plus the optional filter text. The second
                // picks one random media per category and counts each category's media, but only
                // the first result set is read.
                SqlCommand command = new SqlCommand(@"SELECT * FROM " + ObjQualifier + @"PortfolioProCategoryLocalized INNER JOIN 
													  " + ObjQualifier + @"PortfolioProModulePagesCategory ON " + ObjQualifier + @"PortfolioProCategoryLocalized.CategoryID = " + ObjQualifier + @"PortfolioProModulePagesCategory.CategoryID 
													  WHERE " + ObjQualifier + @"PortfolioProModulePagesCategory.ParentCategory = @CategoryID AND Locale = @Locale ORDER BY PagesCategoryID" + (string.IsNullOrEmpty(mediaTypeFilter) ? "" : mediaTypeFilter) + @" 
                            SELECT MAX(Media) As MaxPictureID, 
													  	(SELECT COUNT(*) FROM " + ObjQualifier + @"PortfolioProModuleMedia M2 WHERE M2.CategoryID = M1.CategoryID) AS MediaCount, CategoryID FROM (SELECT ROW_NUMBER() OVER 
														(PARTITION BY " + ObjQualifier + @"PortfolioProModuleMedia.CategoryID ORDER BY New_id()) myrow, " + ObjQualifier + @"PortfolioProModuleMedia.PictureID AS Media, CategoryID 
														FROM " + ObjQualifier + @"PortfolioProModuleMedia) AS M1 WHERE myrow = 1 GROUP BY CategoryID", conn);
                // Only these two values are bound; the filter is text in the SQL after the
                // CheckOrderType pass.
                command.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                command.Parameters.Add("@Locale", SqlDbType.NVarChar, 20).Value = localeCode;

                // The reader stays on the first result set for the whole loop.
                var drcombo = command.ExecuteReader();
                if (drcombo.HasRows)
                {
                    while (drcombo.Read())
                    {
                        var gi = new GalleryInfo();
                        // Each row must carry non-NULL values for all seven mapped columns, as in
                        // LoadModuleGalleryInfo.
                        gi.GalleryID = (int)drcombo["GalleryID"];
                        gi.Title = (string)drcombo["Title"];
                        gi.Description = (string)drcombo["Description"];
                        gi.DateCreated = (DateTime)drcombo["DateCreated"];
                        gi.DateLastModified = (DateTime)drcombo["DateLastModified"];
                        gi.NumberOfViews = (int)drcombo["NumberOfViews"];
                        gi.MediaToDisplay = (int)drcombo["MediaToDisplay"];

                        galInfo.Add(gi);
                    }
                }
                command.Dispose();
                // The cached list is keyed by portal, parent category and locale only, so
                // different filters share one entry.
                CacheController.SetCache(cacheKey, galInfo);
            }
            return galInfo;
        }

        /// <summary>
        /// Loads single gallery information.
        /// </summary>
        /// <param name="GalleryID">The gallery ID.</param>
        /// <param name="localeCode"></param>
        /// <returns>GalleryInfo which has an object of type CategoryInfo</returns>
        public static GalleryInfo LoadGalleryInfoByGalleryID(int GalleryID, string localeCode)
        {
            // This single-gallery load never caches.
            string ObjQualifier = ConnectionManager.GetObjectQualifier();
            // If no row matches, this empty GalleryInfo is returned with ParentCategory left at
            // its default.
            var gi = new GalleryInfo();
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {

                // The gallery ID is matched against CategoryID in the category table, so the
                // "gallery" here is a category row with its localized text.
                SqlCommand command = new SqlCommand(@"SELECT * FROM " + ObjQualifier + @"PortfolioProCategoryLocalized INNER JOIN 
													  " + ObjQualifier + @"PortfolioProModulePagesCategory ON " + ObjQualifier + @"PortfolioProCategoryLocalized.CategoryID = " + ObjQualifier + @"PortfolioProModulePagesCategory.CategoryID  
                                                      WHERE " + ObjQualifier + @"PortfolioProModulePagesCategory.CategoryID = @GalleryID AND Locale = @Locale", conn);
                command.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                command.Parameters.Add("@Locale", SqlDbType.NVarChar, 20).Value = localeCode;

                // SingleRow stops after the first row, so gi and cati are filled once.
                var drcombo = command.ExecuteReader(CommandBehavior.SingleRow);
                if (drcombo.HasRows)
                {
                    // The CategoryInfo is created only when a row exists and is attached after the
                    // loop.
                    var cati = new CategoryInfo();
                    while (drcombo.Read())
                    {
                        gi.GalleryID = (int)drcombo["GalleryID"];
                        gi.Title = (string)drcombo["Title"];
                        gi.Description = (string)drcombo["Description"];
                        gi.DateCreated = (DateTime)drcombo["DateCreated"];
                        gi.DateLastModified = (DateTime)drcombo["DateLastModified"];
                        gi.NumberOfViews = (int)drcombo["NumberOfViews"];
                        // The category copy takes the same Title as the gallery, and its
                        // description comes from the CategoryDescription column rather than
                        // Description.
                        cati.CategoryID = (int)drcombo["CategoryID"];
                        cati.Title = (string)drcombo["Title"];
                        cati.Description = (string)drcombo["CategoryDescription"];
                    }
                    // ParentCategory is set only on the found-row path; callers on the empty path
                    // must expect it unset.
                    gi.ParentCategory = cati;
                }
                command.Dispose();
                // The reader is closed after the command is disposed; the using block then
                // disposes the connection.
                drcombo.Close();
            }
            // Casts above are unboxing, so NULL in any mapped column throws out of this method
            // instead of returning a partial object.
            return gi;
        }
    }    
}
