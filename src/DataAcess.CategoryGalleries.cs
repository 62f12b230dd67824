/*
 * Reads and writes gallery media and gallery rows in SQL Server for the module. Each method takes
 * a connection from ConnectionManager, prefixes every table, procedure and function name with the
 * object qualifier, binds typed parameters, and either returns the new identity (the insert) or
 * fills a DataSet whose single table always carries the same name, whichever query ran. Sort
 * column and direction cannot be passed as parameters, so the gallery queries first run them
 * through SanitizeSortColumn and SanitizeSortOrder and then concatenate them into ORDER BY. Only
 * the category gallery query uses the cache, and only for anonymous users. Errors propagate to the
 * caller from every method except the insert, which logs them and returns 0.
 */
using DotNetNuke.Common.Utilities;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace LanraVex.Modules.LanraVexGallery
{
    public partial class DataAcess
    {
        #region Media
        
        /// <summary>
        /// Inserts one media row and returns its identity, or 0 when anything throws. A null Title
        /// or Description throws on Trim, and the catch turns that into a return of 0 as well.
        /// </summary>
        public static int InsertMediaData(MediaData mediaData)
        {
            // Starts at 0 so that the catch path returns 0, which callers read as "not inserted".
            int newMediaID = 0;
            try
            {


                // No Open call comes before ExecuteScalar, which needs an open connection, so
                // GetDBConnection must hand back a connection that is already open; the using
                // block closes it on both the success and the exception paths.
                using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
                {
                    GetMaxPositionInGallery(mediaData.GalleryID);

                    // The INSERT and the SELECT run as one batch on the same command. Columns pair
                    // with VALUES by position, so any column added to one list must go in the same
                    // place in the other. Parameters are matched by name, so the order of the Add
                    // calls below does not matter.
                    SqlCommand myCommand = new SqlCommand(
                        "INSERT INTO [" +
                        ConnectionManager.GetObjectQualifier() +
                        "LanraVexGallery_Media]" +
                        "([PortalID] " +
                        ",[ModuleID] " +
                        ",[UserID] " +
                        ",[GalleryID] " +
                        ",[CategoryID] " +
                        ",[Title] " +
                        ",[Description] " +
                        ",[FileName] " +
                        ",[ThumbUrl] " +
                        ",[Position] " +
                        ",[MediaType] " +
                        ",[ShortEmbedUrl] " +
                        ",[ViewerThumb] " +
                        ",[Info] " +
                        ",[FileExtension] " +
                        ",[ImageUrl] " +
                        ",[ShowMedia] " +
                        ",[GallerificThumb] " +
                        ",[MediaApproved] " +
                        ",[DateUploaded] " +
                        ",[StartupImage] " +
                        ", [HiResVersion] " +
                        ",[RatingCount] " +
                        ",[RatingValue] " +
                        ",[Views] " +
                        ",[Likes] " +
                        ",[Downloads] " +
                        ",[FileSize] " +
                        ",[ExifData] " +
                        ",[GPSLatitude]" +
                        ",[GPSLongitude]" +
                        ",[VideoDuration]" +
                        ",[Subtitle]) " +
                        "VALUES " +
                        "(@PortalID " +
                        ", @ModuleID " +
                        ", @UserID " +
                        ", @GalleryID " +
                        ", @CategoryID " +
                        ", @Title " +
                        ", @Description " +
                        ", @FileName " +
                        ", @ThumbUrl " +
                        ", @Position " +
                        ", @MediaType " +
                        ", @ShortEmbedUrl " +
                        ", @ViewerThumb " +
                        ", @Info " +
                        ", @FileExtension " +
                        ", @ImageUrl " +
                        ", @ShowMedia " +
                        ", @GallerificThumb " +
                        ", @MediaApproved " +
                        ", @DateUploaded " +
                        ", @StartupImage " +
                        ", @HiResVersion " +
                        ", @RatingCount " +
                        ", @RatingValue " +
                        ", @Views " +
                        ", @Likes " +
                        ", @Downloads " +
                        ", @FileSize " +
                        ", @ExifData " +
                        ", @GPSLatitude " +
                        ", @GPSLongitude " +
                        ", @VideoDuration " +
                        ", @Subtitle); " +
                        "SELECT scope_identity();", myConnection);


                    // Ids are bound as given; nothing here checks that the gallery, category or
                    // module exists.
                    myCommand.Parameters.Add("PortalID", SqlDbType.Int).Value = mediaData.PortalID;
                    myCommand.Parameters.Add("ModuleID", SqlDbType.Int).Value = mediaData.ModuleID;
                    myCommand.Parameters.Add("UserID", SqlDbType.Int).Value = mediaData.UserID;
                    myCommand.Parameters.Add("GalleryID", SqlDbType.Int).Value = mediaData.GalleryID;
                    myCommand.Parameters.Add("CategoryID", SqlDbType.Int).Value = mediaData.CategoryID;
                    // A title that is empty or only whitespace is stored as NULL rather than as an
                    // empty string; other titles are stored trimmed.
                    myCommand.Parameters.Add("Title", SqlDbType.NVarChar, 250).Value = !string.IsNullOrEmpty(mediaData.Title.Trim()) ? mediaData.Title.Trim(): (object)DBNull.Value;
                    // Size -1 maps to NVARCHAR(MAX). The description is stored trimmed, and an
                    // empty description stays an empty string, not NULL.
                    myCommand.Parameters.Add("Description", SqlDbType.NVarChar, -1).Value = mediaData.Description.Trim();
                    // FileName, ThumbUrl and MediaType have no ?? DBNull fallback, unlike the
                    // optional fields below. A parameter whose Value is null counts as not
                    // supplied, so these three must be non-null or the insert fails and the method
                    // returns 0.
                    myCommand.Parameters.Add("FileName", SqlDbType.NVarChar, 2500).Value = mediaData.FileName;
                    myCommand.Parameters.Add("ThumbUrl", SqlDbType.NVarChar, 250).Value = mediaData.ThumbUrl;
                    // Position is taken from mediaData as it is; the method does not work out a
                    // position itself.
                    myCommand.Parameters.Add("Position", SqlDbType.Int).Value = mediaData.Position;
                    // MediaType is stored as the text given, such as the image, external or video
                    // values used elsewhere in the module.
                    myCommand.Parameters.Add("MediaType", SqlDbType.NVarChar, 30).Value = mediaData.MediaType;
                    // From here on, each optional text field uses ?? DBNull.Value, so a null
                    // property becomes SQL NULL instead of counting as a missing parameter.
                    myCommand.Parameters.Add("ShortEmbedUrl", SqlDbType.NVarChar, 250).Value = mediaData.ShortEmbedUrl ?? (object)DBNull.Value;
                    myCommand.Parameters.Add("ViewerThumb", SqlDbType.NVarChar, 250).Value = mediaData.ViewerThumb ?? (object)DBNull.Value;
                    myCommand.Parameters.Add("Info", SqlDbType.NVarChar, 250).Value = mediaData.Info ?? (object)DBNull.Value;
                    myCommand.Parameters.Add("FileExtension", SqlDbType.NVarChar, 5).Value = mediaData.FileExtension ?? (object)DBNull.Value;
                    myCommand.Parameters.Add("ImageUrl", SqlDbType.NVarChar, 1500).Value = mediaData.ImageUrl ?? (object)DBNull.Value;
                    // ShowMedia and MediaApproved are stored as short text flags, which other
                    // queries compare against the literal 'true'.
                    myCommand.Parameters.Add("ShowMedia", SqlDbType.NVarChar, 5).Value = mediaData.ShowMedia;
                    myCommand.Parameters.Add("GallerificThumb", SqlDbType.NVarChar, 250).Value = mediaData.GallerificThumb ?? (object)DBNull.Value;
                    // Size 5 fits "false", the longest of the two flag words.
                    myCommand.Parameters.Add("MediaApproved", SqlDbType.NVarChar, 5).Value = mediaData.MediaApproved;
                    // SqlDbType.DateTime only covers dates from the year 1753, so a DateUploaded
                    // left at default(DateTime) is out of range and makes the insert fail.
                    myCommand.Parameters.Add("DateUploaded", SqlDbType.DateTime).Value = mediaData.DateUploaded;
                    myCommand.Parameters.Add("StartupImage", SqlDbType.NVarChar, 500).Value = mediaData.StartupImage ?? (object)DBNull.Value;
                    myCommand.Parameters.Add("HiResVersion", SqlDbType.NVarChar, 2500).Value = mediaData.HiResVersion ?? (object)DBNull.Value;
                    myCommand.Parameters.Add("RatingCount", SqlDbType.Int).Value = mediaData.RatingCount;
                    myCommand.Parameters.Add("RatingValue", SqlDbType.Decimal).Value = mediaData.RatingValue;
                    // The property names differ from the column names: NumberOfViews goes to
                    // Views, NumberOfLikes to Likes and NumberOfDownloads to Downloads.
                    myCommand.Parameters.Add("Views", SqlDbType.Int).Value = mediaData.NumberOfViews;
                    myCommand.Parameters.Add("Likes", SqlDbType.Int).Value = mediaData.NumberOfLikes;
                    myCommand.Parameters.Add("Downloads", SqlDbType.Int).Value = mediaData.NumberOfDownloads;
                    // BigInt, so file sizes above the 32-bit range are stored without truncation.
                    myCommand.Parameters.Add("FileSize", SqlDbType.BigInt).Value = mediaData.FileSize;
                    // Size -1 maps to NVARCHAR(MAX), so EXIF text of any length fits.
                    myCommand.Parameters.Add("ExifData", SqlDbType.NVarChar, -1).Value = mediaData.ExifData ?? (object)DBNull.Value;
                    // A coordinate of exactly 0 is treated as "no GPS data" and stored as NULL, so
                    // a real latitude of 0 cannot be told apart from a missing one.
                    myCommand.Parameters.Add("GPSLatitude", SqlDbType.Float).Value = mediaData.GPSLatitude != 0 ? mediaData.GPSLatitude : (object)DBNull.Value;
                    myCommand.Parameters.Add("GPSLongitude", SqlDbType.Float).Value = mediaData.GPSLongitude != 0 ? mediaData.GPSLongitude : (object)DBNull.Value;
                    // VideoDuration is bound as given, so 0 is stored as 0 and never converted to
                    // NULL as the GPS values are.
                    myCommand.Parameters.Add("VideoDuration", SqlDbType.Int).Value = mediaData.VideoDuration;
                    myCommand.Parameters.Add("Subtitle", SqlDbType.NVarChar, 2000).Value = mediaData.Subtitle ?? (object)DBNull.Value;

                    // The batch ends with SELECT scope_identity(), so the scalar is the identity
                    // of the row inserted by this command, not one added by another session or
                    // trigger.
                    newMediaID = Convert.ToInt32(myCommand.ExecuteScalar());
                    // Frees the command; the connection is closed by the enclosing using.
                    myCommand.Dispose();

                }
            }
            catch (Exception ex1)
            {
                // Failures are logged and swallowed, so callers see 0 as the returned ID when the
                // insert did not happen.
                LogException(ex1, "DataProvider-InportDatabase-Error!!!", 1, new DotNetNuke.Entities.Portals.PortalSettings());

            }
            // The value is the new identity after a successful insert, and otherwise the initial
            // 0.
            return newMediaID;
        }

        /// <summary>
        /// Returns media rows for a module and category name. Every loader in this class fills a
        /// table with the same name, so callers can read the result by that name whatever the
        /// query.
        /// </summary>
        public static DataSet GetImagesFromCat(int ModuleID, string Category)
        {
            // Returns the rows of the GetMedia procedure for a module and a category name, which
            // is passed as text of up to 50 characters.
            DataSet results = new DataSet();
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                string myProcedure = "[" + ConnectionManager.GetObjectQualifier() +
                    "LanraVexGallery_GetMedia]";
  
                SqlCommand myCommand = new SqlCommand(myProcedure, myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;
                
                myCommand.Parameters.Add("ModuleID", SqlDbType.Int).Value = ModuleID;
                myCommand.Parameters.Add("Category", SqlDbType.NVarChar, 50).Value = Category;

                // Fill opens the connection when it is closed and puts it back into the state it
                // found it in, so the loaders work whether or not GetDBConnection opens it.
                SqlDataAdapter myAdapter = new SqlDataAdapter(myCommand);
                myAdapter.Fill(results, "MyObjectQualifierLanraVexGallery_GetMedia");
                        
            }

            // When the procedure returns a result set with no rows, the named table still exists
            // with its columns and is simply empty.
            return results;
        }

        /// <summary>
        /// Same table name as GetImagesFromCat, so both results can be read the same way.
        /// </summary>
        public static DataSet GetCatImages(int CategoryID)
        {
            // Filters by category id only and passes no module id, unlike GetImagesFromCat.
            DataSet results = new DataSet();
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                string myProcedure = "[" + ConnectionManager.GetObjectQualifier() +
                    "LanraVexGallery_GetCatMedia]";

                SqlCommand myCommand = new SqlCommand(myProcedure, myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;

                myCommand.Parameters.Add("CategoryID", SqlDbType.Int).Value = CategoryID;

                SqlDataAdapter myAdapter = new SqlDataAdapter(myCommand);
                myAdapter.Fill(results, "MyObjectQualifierLanraVexGallery_GetMedia");

            }

            return results;
        }
        #endregion

        #region Galleries  
        /// <summary>
        /// Returns the galleries of a category, unsorted by this code.
        /// </summary>
        public static DataSet GetCatGalleries(int CategoryID)
        {
            // The returned rows are galleries, even though the table carries the media table name
            // shared by all the loaders here.
            DataSet results = new DataSet();
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                string myProcedure = "[" + ConnectionManager.GetObjectQualifier() +
                    "LanraVexGallery_GetGalleries]";

                SqlCommand myCommand = new SqlCommand(myProcedure, myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;

                myCommand.Parameters.Add("CategoryID", SqlDbType.Int).Value = CategoryID;

                SqlDataAdapter myAdapter = new SqlDataAdapter(myCommand);
                myAdapter.Fill(results, "MyObjectQualifierLanraVexGallery_GetMedia");

            }

            return results;
        }

        /// <summary>
        /// Returns the galleries of a category in the procedure's order, as GetCatGalleries does;
        /// sortBY and AscDesc are not used (the caller's item query orders what it shows).
        /// </summary>
        public static DataSet GetCatGalleriesWithSorting(int CategoryID, string sortBY, string AscDesc)
        {
            // Runs the same procedure with the same single parameter as GetCatGalleries, so its
            // result matches that method for every sortBY and AscDesc.
            DataSet results = new DataSet();
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                string myProcedure = "[" + ConnectionManager.GetObjectQualifier() +
                    "LanraVexGallery_GetGalleries]";

                SqlCommand myCommand = new SqlCommand(myProcedure, myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;

                myCommand.Parameters.Add("CategoryID", SqlDbType.Int).Value = CategoryID;

                SqlDataAdapter myAdapter = new SqlDataAdapter(myCommand);
                myAdapter.Fill(results, "MyObjectQualifierLanraVexGallery_GetMedia");


            }

            return results;
        }

        /// <summary>
        /// Like GetCatGalleriesWithSorting, but it also passes a locale code of up to 20 characters
        /// for localized results.
        /// </summary>
        public static DataSet GetCatGalleriesWithSortingAndImage
            (int CategoryID, string sortBY, string AscDesc, string localeCode)
        {
            // Both sort values are cleaned before any text is built from them.
            sortBY = SanitizeSortColumn(sortBY);
            AscDesc = SanitizeSortOrder(AscDesc);
            string strQualifier = ConnectionManager.GetObjectQualifier();
            DataSet results = new DataSet();
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                string myProcedure = "[" + strQualifier +
                    "LanraVexGallery_GetMediaWithLocale_" + strQualifier +
                    "GetGalleriesWithSort" + sortBY + " " + AscDesc;

                // No CommandType is set, so the command runs as text and not as a stored
                // procedure.
                SqlCommand myCommand = new SqlCommand(myProcedure, myConnection);

                myCommand.Parameters.Add("CategoryID", SqlDbType.Int).Value = CategoryID;
                // The locale code is bound as NVARCHAR of up to 20 characters.
                myCommand.Parameters.Add("LocaleCode", SqlDbType.NVarChar, 20).Value = localeCode;

                SqlDataAdapter myAdapter = new SqlDataAdapter(myCommand);
                myAdapter.Fill(results, "MyObjectQualifierLanraVexGallery_GetMedia");


            }

            return results;
        }

        /// <summary>
        /// Returns the approved, active and already published galleries of a category, each with a
        /// HasPermission flag for the given user.
        /// </summary>
        public static DataSet SelectCategoryGalleriesWithPermissions
           (int PortalID, int CategoryID, string sortBY, string AscDesc, int UserID)
        {
            // Cleaning happens before the cache key is built, so "Position; --" and "Position"
            // share the key LanraVexGallery_CategoryGalleries_0_5_Position_DESC for portal 0,
            // category 5 and DESC.
            sortBY = SanitizeSortColumn(sortBY);
            AscDesc = SanitizeSortOrder(AscDesc);
            // The key holds everything that shapes the result for an anonymous user. For example,
            // portal 0, category 5, "Position", "DESC" gives
            // LanraVexGallery_CategoryGalleries_0_5_Position_DESC.
            var cacheKey = String.Format("LanraVexGallery_CategoryGalleries_{0}_{1}_{2}_{3}", PortalID, CategoryID, sortBY, AscDesc);
            // Only anonymous requests (UserID -1) read the cache. HasPermission depends on the
            // user, so results for signed-in users are always queried fresh.
            if (UserID == -1) {
                // DataCache.GetCache returns null on a miss, which falls through to the query
                // below.
                var cachedCategoryGalleries = (DataSet)DataCache.GetCache(cacheKey);
                if (cachedCategoryGalleries != null) return cachedCategoryGalleries;
            }

            DataSet results = new DataSet();
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                string strQualifier = ConnectionManager.GetObjectQualifier();

                // A gallery with no PublishingDate counts as published at once. Otherwise it shows
                // only after that date, compared with the database server's local clock.
                string myProcedure = "SELECT dbo." + strQualifier +
                    "LanraVexGallery_HasPermission(G.GalleryID, @UserId) AS HasPermission, G.* FROM " +
                    strQualifier + "LanraVexGallery_Galleries AS G WHERE G.CategoryID = @CategoryID AND G.GalleryApproved = 'true' AND G.IsActive = 1 AND (G.PublishingDate IS NULL OR GETDATE() > PublishingDate) ORDER BY G." + sortBY + " " + AscDesc;

         
                SqlCommand myCommand = new SqlCommand(myProcedure, myConnection);

                // CategoryID filters the galleries and UserID feeds the permission function; both
                // are bound as integers, never concatenated.
                myCommand.Parameters.Add("CategoryID", SqlDbType.Int).Value = CategoryID;
                myCommand.Parameters.Add("UserID", SqlDbType.Int).Value = UserID;
                myCommand.Parameters.Add("PublishingDate", SqlDbType.DateTime).Value = DateTime.UtcNow;

                SqlDataAdapter myAdapter = new SqlDataAdapter(myCommand);
                // The table keeps the shared name, so cached and fresh results are read the same
                // way.
                myAdapter.Fill(results, "MyObjectQualifierLanraVexGallery_GetMedia");
                // Only anonymous results are stored, matching the read above, so no per-user
                // permission flags ever end up in the shared cache entry.
                if (UserID == -1)
                    CacheController.SetCache(cacheKey, results);
                
            }

            return results;
        }

        /// <summary>
        /// Returns the active galleries owned by UserID in the portal, limited to this module or
        /// marked global. The media type must match exactly or be 'ANY'. HasPermission is worked
        /// out for CurrentUserId, which may differ from the owner.
        /// </summary>
        public static DataSet GetAllGalleriesWithSortingAndImageByUserID
            (int PortalID, int UserID, string sortBY, string AscDesc, int CurrentUserId, int ModuleID, string MediaType)
        {
            // Both sort values are cleaned first, as in every method that builds an ORDER BY.
            sortBY = SanitizeSortColumn(sortBY);
            AscDesc = SanitizeSortOrder(AscDesc);
            DataSet results = new DataSet();
            string strQualifier = ConnectionManager.GetObjectQualifier();
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                // NumberOfItems uses COUNT on MediaApproved, so media rows whose MediaApproved is
                // NULL are not counted.
                string myProcedure = "SELECT dbo." + strQualifier + "LanraVexGallery_HasPermission([" + strQualifier + "LanraVexGallery_Galleries].GalleryID, @CurrentUserId) AS HasPermission, [" +
                        strQualifier + "LanraVexGallery_Galleries].[GalleryName], [" +
                        strQualifier + "LanraVexGallery_Galleries].[GalleryDescription], [" +
                        strQualifier + "LanraVexGallery_Galleries].[CategoryID], [" +
                        strQualifier + "LanraVexGallery_Galleries].[GalleryID], [" +
                        strQualifier + "LanraVexGallery_Galleries].[GalleryImageName], [" +
                        strQualifier + "LanraVexGallery_Galleries].[GalleryAlbumImage], [" +
                        strQualifier + "LanraVexGallery_Galleries].[Position], [" +
                        strQualifier + "LanraVexGallery_Galleries].[IsActive], [" +
                        strQualifier + "LanraVexGallery_Galleries].[Level], [" +
                        strQualifier + "LanraVexGallery_Galleries].[HasChildren], [" +
                        strQualifier + "LanraVexGallery_Galleries].[ParentGalleryID], [" +
                        strQualifier + "LanraVexGallery_Galleries].[CreatedOnDate], [" +
                        strQualifier + "LanraVexGallery_Galleries].[CreatedByUserID], [" +
                        strQualifier + "LanraVexGallery_Galleries].[LastModifiedOnDate], [" +
                        strQualifier + "LanraVexGallery_Galleries].[LastModifiedByUserID], [" +
                        strQualifier + "LanraVexGallery_Galleries].[Views], [" +
                        strQualifier + "LanraVexGallery_Galleries].[Likes], [" +
                        strQualifier + "LanraVexGallery_Galleries].[PublishingDate], [" +
                        strQualifier + "LanraVexGallery_Galleries].[ExpiringDate], [" +
                        strQualifier + "LanraVexGallery_Galleries].[LanraVexGalleryGUID], (SELECT COUNT([" +
                        strQualifier + "LanraVexGallery_Media].MediaApproved) FROM [" +
                        strQualifier + "LanraVexGallery_Media]   WHERE [" + strQualifier +
                        "LanraVexGallery_Media].GalleryID = [" + strQualifier +
                        "LanraVexGallery_Galleries].GalleryID ) AS NumberOfItems FROM [" +
                        strQualifier + "LanraVexGallery_Galleries]  WHERE [" +
                        strQualifier + "LanraVexGallery_Galleries].PortalID = @PortalID AND " +
                        "[" + strQualifier + "LanraVexGallery_Galleries].UserID = @UserID AND " +
                        "([" + strQualifier + "LanraVexGallery_Galleries].ModuleID = @ModuleID OR [" +
                        strQualifier + "LanraVexGallery_Galleries].GAllowGlobal = 'true' ) AND " +
                        "[" + strQualifier + "LanraVexGallery_Galleries].[IsActive] = 1 AND ([" +
                        strQualifier + "LanraVexGallery_Galleries].[MediaType] = @MediaType " +
                        "OR [" + strQualifier + "LanraVexGallery_Galleries].[MediaType] = 'ANY' ) ORDER BY [" +
                        strQualifier + "LanraVexGallery_Galleries]." + sortBY + " " + AscDesc;

                SqlCommand myCommand = new SqlCommand(myProcedure, myConnection);
                // Each value in the text is a bound parameter; only the qualifier and the cleaned
                // sort values are concatenated.
                myCommand.Parameters.Add("PortalID", SqlDbType.Int).Value = PortalID;
                myCommand.Parameters.Add("UserID", SqlDbType.Int).Value = UserID;
                myCommand.Parameters.Add("ModuleID", SqlDbType.Int).Value = ModuleID;
                myCommand.Parameters.Add("CurrentUserId", SqlDbType.Int).Value = CurrentUserId;
                // Galleries whose MediaType is 'ANY' are returned for every requested type.
                myCommand.Parameters.Add("MediaType", SqlDbType.NVarChar, 35).Value = MediaType;
                SqlDataAdapter myAdapter = new SqlDataAdapter(myCommand);
                myAdapter.Fill(results, "MyObjectQualifierLanraVexGallery_GetMedia");



            }

            return results;
        }

        /// <summary>
        /// Same as GetAllGalleriesWithSortingAndImageByUserID, with the extra rule that the
        /// gallery's GROUPID must equal GroupID.
        /// </summary>
        public static DataSet GetAllGalleriesWithSortingAndImageByGroupID
            (int PortalID, int UserID, string sortBY, string AscDesc, int CurrentUserId, int ModuleID, int GroupID, string MediaType)
        {
            // Both sort values are cleaned first, as in the method above.
            sortBY = SanitizeSortColumn(sortBY);
            AscDesc = SanitizeSortOrder(AscDesc);
            DataSet results = new DataSet();
            string strQualifier = ConnectionManager.GetObjectQualifier();

            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {       
                // This text matches the one in GetAllGalleriesWithSortingAndImageByUserID except
                // for the GROUPID condition, so a change to either query's columns or filters
                // usually belongs in both.
                string myProcedure = "SELECT dbo." + strQualifier + "LanraVexGallery_HasPermission([" + strQualifier + "LanraVexGallery_Galleries].GalleryID, @CurrentUserId) AS HasPermission, [" +
                        strQualifier + "LanraVexGallery_Galleries].[GalleryName], [" +
                        strQualifier + "LanraVexGallery_Galleries].[GalleryDescription], [" +
                        strQualifier + "LanraVexGallery_Galleries].[CategoryID], [" +
                        strQualifier + "LanraVexGallery_Galleries].[GalleryID], [" +
                        strQualifier + "LanraVexGallery_Galleries].[GalleryImageName], [" +
                        strQualifier + "LanraVexGallery_Galleries].[GalleryAlbumImage], [" +
                        strQualifier + "LanraVexGallery_Galleries].[Position], [" +
                        strQualifier + "LanraVexGallery_Galleries].[IsActive], [" +
                        strQualifier + "LanraVexGallery_Galleries].[Level], [" +
                        strQualifier + "LanraVexGallery_Galleries].[HasChildren], [" +
                        strQualifier + "LanraVexGallery_Galleries].[ParentGalleryID], [" +
                        strQualifier + "LanraVexGallery_Galleries].[CreatedOnDate], [" +
                        strQualifier + "LanraVexGallery_Galleries].[CreatedByUserID], [" +
                        strQualifier + "LanraVexGallery_Galleries].[LastModifiedOnDate], [" +
                        strQualifier + "LanraVexGallery_Galleries].[LastModifiedByUserID], [" +
                        strQualifier + "LanraVexGallery_Galleries].[Views], [" +
                        strQualifier + "LanraVexGallery_Galleries].[Likes], [" +
                        strQualifier + "LanraVexGallery_Galleries].[PublishingDate], [" +
                        strQualifier + "LanraVexGallery_Galleries].[ExpiringDate], [" +
                        strQualifier + "LanraVexGallery_Galleries].[LanraVexGalleryGUID], (SELECT COUNT([" +
                        strQualifier + "LanraVexGallery_Media].MediaApproved) FROM [" +
                        strQualifier + "LanraVexGallery_Media]   WHERE [" + strQualifier +
                        "LanraVexGallery_Media].GalleryID = [" + strQualifier +
                        "LanraVexGallery_Galleries].GalleryID ) AS NumberOfItems FROM [" +
                        strQualifier + "LanraVexGallery_Galleries]  WHERE [" +
                        strQualifier + "LanraVexGallery_Galleries].PortalID = @PortalID AND " +
                        "[" + strQualifier + "LanraVexGallery_Galleries].UserID = @UserID AND " +
                        "([" + strQualifier + "LanraVexGallery_Galleries].ModuleID = @ModuleID OR [" +
                        strQualifier + "LanraVexGallery_Galleries].GAllowGlobal = 'true' ) AND " +
                        "[" + strQualifier + "LanraVexGallery_Galleries].[IsActive] = 1 AND [" +
                        strQualifier + "LanraVexGallery_Galleries].[GROUPID] = @GroupID AND ([" +
                        strQualifier + "LanraVexGallery_Galleries].[MediaType] = @MediaType " +
                        "OR [" + strQualifier + "LanraVexGallery_Galleries].[MediaType] = 'ANY' ) ORDER BY [" +
                        strQualifier + "LanraVexGallery_Galleries]." + sortBY + " " + AscDesc;

                SqlCommand myCommand = new SqlCommand(myProcedure, myConnection);
                myCommand.Parameters.Add("PortalID", SqlDbType.Int).Value = PortalID;
                myCommand.Parameters.Add("UserID", SqlDbType.Int).Value = UserID;
                myCommand.Parameters.Add("ModuleID", SqlDbType.Int).Value = ModuleID;
                myCommand.Parameters.Add("CurrentUserId", SqlDbType.Int).Value = CurrentUserId;
                // GroupID is matched exactly, so galleries with a different group are left out
                // even when their owner, module and media type match.
                myCommand.Parameters.Add("GroupID", SqlDbType.Int).Value = GroupID;
                myCommand.Parameters.Add("MediaType", SqlDbType.NVarChar, 35).Value = MediaType;
                SqlDataAdapter myAdapter = new SqlDataAdapter(myCommand);
                myAdapter.Fill(results, "MyObjectQualifierLanraVexGallery_GetMedia");


            }

            return results;
        }

        /// <summary>
        /// Unlike the two methods above, this keeps only galleries of this module, with no global
        /// ones. It also returns only top-level galleries, those with ParentGalleryID -1, and
        /// applies no media type filter.
        /// </summary>
        public static DataSet GetModuleGalleriesWithSortingAndImageByUserID
            (int PortalID, int UserID, string sortBY, string AscDesc, int ModuleID, int CurrentUserId)
        {
            // Both sort values are cleaned first, as in the methods above.
            sortBY = SanitizeSortColumn(sortBY);
            AscDesc = SanitizeSortOrder(AscDesc);
            DataSet results = new DataSet();
            string strQualifier = ConnectionManager.GetObjectQualifier();
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {

                // This selects the same columns as the two methods above, so rows from all three
                // can be read the same way. Only galleries of ModuleID with ParentGalleryID -1 are
                // returned, so child galleries never appear here, even when they belong to the
                // user.
                string myProcedure = "SELECT dbo." + strQualifier + "LanraVexGallery_HasPermission([" + strQualifier + "LanraVexGallery_Galleries].GalleryID, @CurrentUserId) AS HasPermission ,[" +
                    strQualifier + "LanraVexGallery_Galleries].[GalleryName], [" +
                    strQualifier + "LanraVexGallery_Galleries].[GalleryDescription], [" +
                    strQualifier + "LanraVexGallery_Galleries].[CategoryID], [" +
                    strQualifier + "LanraVexGallery_Galleries].[GalleryID], [" +
                    strQualifier + "LanraVexGallery_Galleries].[GalleryImageName], [" +
                    strQualifier + "LanraVexGallery_Galleries].[GalleryAlbumImage], [" +
                    strQualifier + "LanraVexGallery_Galleries].[Position], [" +
                    strQualifier + "LanraVexGallery_Galleries].[IsActive], [" +
                    strQualifier + "LanraVexGallery_Galleries].[Level], [" +
                    strQualifier + "LanraVexGallery_Galleries].[HasChildren], [" +
                    strQualifier + "LanraVexGallery_Galleries].[ParentGalleryID], [" +
                    strQualifier + "LanraVexGallery_Galleries].[CreatedOnDate], [" +
                    strQualifier + "LanraVexGallery_Galleries].[CreatedByUserID], [" +
                    strQualifier + "LanraVexGallery_Galleries].[LastModifiedOnDate], [" +
                    strQualifier + "LanraVexGallery_Galleries].[LastModifiedByUserID], [" +
                    strQualifier + "LanraVexGallery_Galleries].[Views], [" +
                    strQualifier + "LanraVexGallery_Galleries].[Likes], [" +
                    strQualifier + "LanraVexGallery_Galleries].[PublishingDate], [" +
                    strQualifier + "LanraVexGallery_Galleries].[ExpiringDate], [" +
                    strQualifier + "LanraVexGallery_Galleries].[LanraVexGalleryGUID], (SELECT COUNT([" +
                    strQualifier + "LanraVexGallery_Media].MediaApproved) FROM [" +
                    strQualifier + "LanraVexGallery_Media]   WHERE [" + strQualifier +
                    "LanraVexGallery_Media].GalleryID = [" + strQualifier +
                    "LanraVexGallery_Galleries].GalleryID ) AS NumberOfItems FROM [" +
                    strQualifier + "LanraVexGallery_Galleries] WHERE [" +
                    strQualifier + "LanraVexGallery_Galleries].PortalID = @PortalID AND [" +
                    strQualifier + "LanraVexGallery_Galleries].UserID = @UserID AND [" +
                    strQualifier + "LanraVexGallery_Galleries].ModuleID = @ModuleID AND [" +
                    strQualifier + "LanraVexGallery_Galleries].IsActive = 1  AND [" +
                    strQualifier +
                    "LanraVexGallery_Galleries].ParentGalleryID = -1 ORDER BY [" +
                    strQualifier + "LanraVexGallery_Galleries]." + sortBY + " " + AscDesc;

                SqlCommand myCommand = new SqlCommand(myProcedure, myConnection);
                myCommand.Parameters.Add("PortalID", SqlDbType.Int).Value = PortalID;
                myCommand.Parameters.Add("UserID", SqlDbType.Int).Value = UserID;
                myCommand.Parameters.Add("ModuleID", SqlDbType.Int).Value = ModuleID;
                myCommand.Parameters.Add("CurrentUserId", SqlDbType.Int).Value = CurrentUserId;
                // No MediaType parameter is bound, because this query has no media type condition.
                SqlDataAdapter myAdapter = new SqlDataAdapter(myCommand);
                myAdapter.Fill(results, "MyObjectQualifierLanraVexGallery_GetMedia");


            }

            return results;
        }
        #endregion

        /// <summary>
        /// Keeps only letters, digits and underscores, so the result can be placed in ORDER BY
        /// without quoting. For example, "Position; --" becomes "Position". Null or empty input
        /// gives an empty string.
        /// </summary>
        private static string SanitizeSortColumn(string sortColumn)
        {
            // An empty result leaves ORDER BY with no column, which makes the query fail, so
            // callers must pass a real column name.
            if (string.IsNullOrEmpty(sortColumn))
                return string.Empty;
            StringBuilder cleaned = new StringBuilder();
            // Spaces and brackets are dropped as well, so "Gallery Name" becomes "GalleryName" and
            // "[Position]" becomes "Position".
            foreach (char character in sortColumn)
            {
                // char.IsLetterOrDigit also accepts non-ASCII letters and digits, so such
                // characters pass through unchanged.
                if (char.IsLetterOrDigit(character) || character == '_')
                    cleaned.Append(character);
            }
            return cleaned.ToString();
        }

        /// <summary>
        /// Accepts only ASC or DESC, in any case and with surrounding spaces; " desc " becomes
        /// "DESC". Anything else gives an empty string, which leaves ORDER BY with no direction, so
        /// SQL Server sorts ascending.
        /// </summary>
        private static string SanitizeSortOrder(string sortOrder)
        {
            // Null and empty input both give an empty string, so the sort direction is left out.
            if (string.IsNullOrEmpty(sortOrder))
                return string.Empty;
            // ToUpperInvariant keeps the result the same under any thread culture, so "asc" always
            // becomes "ASC".
            string normalized = sortOrder.Trim().ToUpperInvariant();
            // Only the exact words count after trimming: "Asc " gives "ASC", but "ascending" or
            // "DESC;" gives an empty string.
            return normalized == "ASC" || normalized == "DESC" ? normalized : string.Empty;
        }
    }
}
