/*
 * Reads gallery media rows from SQL Server into DataSets, and returns counts used for paging and
 * for comment moderation. All members are static methods of a partial data-access class. The
 * inline queries build their ORDER BY from NEWID() when a random order is asked for, and otherwise
 * from BuildSortExpression, which bracket-quotes the column and accepts only ASC or DESC. Filter
 * values are sent as typed SqlParameters, except a gallery id list, which is reduced to integers
 * and written into the query. Each query method takes its own connection from ConnectionManager in
 * a using block and prefixes every table or procedure name with the portal's object qualifier. Two
 * readers keep non-random results in the DotNetNuke data cache under keys built from their
 * arguments, and the paged readers pass sort and paging values to stored procedures that have
 * matching count procedures.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using DotNetNuke.Common.Utilities;

namespace LanraVex.Modules.LanraVexGallery
{
    public partial class DataAcess
    {
        #region " Get Image from Gallery"
        /// <summary>
        /// Returns only NameParagraph, sortindex and xFile for the gallery's Image rows, ordered by
        /// sortindex, or by NEWID() when isRandom is true. SQL Server evaluates NEWID() once per
        /// row, so each random call gives a fresh shuffle.
        /// </summary>
        public static DataSet GetRandomImagesFromGalleryOnlyIdFile(int GalleryID, bool isRandom)
        {
            var m_mi_dataset = new DataSet();
           
           
            
            // This literal is used as the ORDER BY column as it stands. It is fixed text, not
            // caller input, so it does not pass through BuildSortExpression.
            var SortMethod ="Sortindex";
            var MediaType = "Image";
            if (isRandom)
            {
                SortMethod = "NEWID()";
            }
            // The using block disposes the connection once Fill has copied the rows. The returned
            // DataSet is disconnected, so it stays usable afterwards.
            using (var dbConnection = ConnectionManager.GetDBConnection())
            {
                var cmdText = "SELECT NameParagraph, " +
                    "sortindex, " +
                    "xFile.ToString() as xFile " +
                    "FROM " + ConnectionManager.GetObjectQualifier() +
                    "LanraVex_Gallery_MediaItems WHERE ([GalleryID] = @GalleryID and MediaType = @MediaType)  ORDER BY " + SortMethod;
                var cmd = new SqlCommand(cmdText, dbConnection);
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                 // A size of 5 holds "Image" exactly.
                 cmd.Parameters.Add("@MediaType", SqlDbType.NVarChar, 5).Value = MediaType;
                var da = new SqlDataAdapter(cmd);
                // Every reader in this file fills a table with this same name, so a caller can
                // read any of their results the same way.
                da.Fill(m_mi_dataset, "LanraVex_Gallery_MediaItems");
            }
             return  m_mi_dataset;
        }
        #endregion
        #region " Get Image from Gallery"
        /// <summary>
        /// Returns the display columns of a gallery's Image rows in an order the caller chooses.
        /// When isRandom is true, SortMethod and SortType are ignored and NEWID() decides the
        /// order. Otherwise they go through BuildSortExpression, so a direction other than ASC or
        /// DESC throws ArgumentException before a connection is requested.
        /// </summary>
        public static DataSet GetRandomImagesFromGallerySorting(int GalleryID, bool isRandom, string SortMethod,string SortType)
        {
            
            var m_mi_dataset = new DataSet();
         
            // Example: SortMethod "RecordDate" with SortType "desc" gives "[RecordDate] DESC". A
            // null or empty SortMethod throws when isRandom is false, because BuildSortExpression
            // rejects an empty column name.
            var SortMethodString = isRandom ? "NEWID()" : BuildSortExpression(SortMethod, SortType);
            var MediaType = "Image";
            
            if (isRandom)
            {
                SortMethodString = "NEWID()";
            }
             using (var dbConnection = ConnectionManager.GetDBConnection())
            {
                var cmdText = "SELECT Description, "
                    + "ImageTitle, "
                    + "NameParagraph, "
                    + "GiveUrl, "
                    + "sortindex, "
                    + "xFile.ToString() as xFile, "
                    + "Visits, "
                    + "ID, "
                    + "CloudsySignature, "
                    + "RecordDate, "
                    + "sortindex, NameParagraph FROM "
                    + ConnectionManager.GetObjectQualifier() + "LanraVex_Gallery_MediaItems WHERE ([GalleryID] = @GalleryID and MediaType = @MediaType)  ORDER BY " + SortMethodString;
                var cmd = new SqlCommand(cmdText, dbConnection);
                // GalleryID and the media type go in as typed parameters; only the ORDER BY text
                // is joined into the string.
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                 cmd.Parameters.Add("@MediaType", SqlDbType.NVarChar, 5).Value = MediaType;
                var da = new SqlDataAdapter(cmd);
                da.Fill(m_mi_dataset, "LanraVex_Gallery_MediaItems");
            }
            return  m_mi_dataset;
        }

        /// <summary>
        /// Returns every media row of the gallery, of any MediaType, with the row's translated
        /// description for localeCode joined in where one exists. Empty inputs fall back to en-US,
        /// [XFile] and desc. Non-random results are read from, and stored in, the DotNetNuke data
        /// cache.
        /// </summary>
        public static DataSet GetRandomImagesFromGallerySortingLocalized(
            int PortalID, 
            int GalleryID, 
            bool isRandom, 
            string SortMethod, 
            string SortType, 
            string localeCode)
        {
            //handle empty locale
            if (String.IsNullOrEmpty(localeCode))
            {
                localeCode = "en-US";
            }
            var objectQualifier = ConnectionManager.GetObjectQualifier();
            var m_mi_dataset = new DataSet();
            //handle emptyValues
            if (string.IsNullOrEmpty(SortMethod))
            {
                // With both defaults in place, BuildSortExpression turns "[XFile]" and "desc" into
                // "[XFile] DESC".
                SortMethod = "[XFile]";
            }
            if (string.IsNullOrEmpty(SortType))
            {
                SortType = "desc";
            }
                
            // The defaults above run first, so when isRandom is false BuildSortExpression never
            // sees an empty column here.
            var SortMethodString = isRandom ? "NEWID()" : BuildSortExpression(SortMethod, SortType);
            
            if (isRandom)
            {
                SortMethodString = "NEWID()";
            }
            //build cachekey
            var cachekey = string.Format("OTM={0}-{1}-{2}-{3}-{4}", PortalID, GalleryID, SortMethod, SortType, localeCode);
            //not random: get it from cache, set cache after query
            if (!isRandom)
            {
                // Example key: PortalID 0 and GalleryID 5 with the defaults give
                // "OTM=0-5-[XFile]-desc-en-US". The key holds the raw SortMethod and SortType, so
                // "desc" and "DESC" get separate entries even though both build the same ORDER BY.
                // A hit returns without touching the database.
                m_mi_dataset = (DataSet)global::DotNetNuke.Common.Utilities.DataCache.GetCache(cachekey);
                if (m_mi_dataset != null)
                {
                    return m_mi_dataset;
                }
                // A cache miss leaves m_mi_dataset null, so a new DataSet is needed before Fill.
                m_mi_dataset = new DataSet();
            }

            using (var dbConnection = ConnectionManager.GetDBConnection())
            {
                // The LEFT OUTER JOIN keeps every media row even when no translation exists for
                // the locale. In that case DescriptionWithReturn is an empty string: ISNULL turns
                // the missing text into '' before each CR LF pair is replaced with a <br /> tag.
                // The Description column is always the base table's text.
                var cmdText =
                    "SELECT MI.ID, " +
                    "MI.ImageTitle, " +
                    "MI.NameParagraph, " +
                    "MI.Description as Description," +
                    //beautify desc of image in db
                    "replace(ISNULL(TL.Description,''),'\r\n','<br />') as DescriptionWithReturn," +
                    "MI.GiveUrl, " +
                    "MI.sortindex, " +
                    "MI.TargetModuleID, " +
                    "MI.MediaType, " +
                    "MI.xFile as xFile, " +
                    "MI.Visits, " +
                    "MI.CloudsySignature, " +
                    "MI.RecordDate, " +
                    "MI.ImageUrl, " +
                    "MI.MediaSource, " +
                    "MI.GalleryID " +
                    "FROM " + objectQualifier + "LanraVex_Gallery_MediaItems MI" +
                    " LEFT OUTER JOIN " + objectQualifier + "LanraVex_Gallery_MediaItemsLocalized TL" +
                    " ON MI.ID = TL.MediaID and TL.LocaleCode = @localeCode" +
                    " WHERE (MI.[GalleryID] = @GalleryID)" +
                    " ORDER BY " + SortMethodString;
                var cmd = new SqlCommand(cmdText, dbConnection);
                // GalleryID is the only WHERE filter, so rows of every MediaType come back.
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                //default locale
                cmd.Parameters.Add("@localeCode", SqlDbType.NVarChar, 20).Value = localeCode;

                var da = new SqlDataAdapter(cmd);
                da.Fill(m_mi_dataset, "LanraVex_Gallery_MediaItems");

                if (!isRandom)
                {
                    // Only a non-random result is stored, under the same key read above. Later
                    // calls with identical arguments therefore skip the database.
                    CacheController.SetCache(cachekey, m_mi_dataset);
                }
            }
            return m_mi_dataset;
        }
        #endregion
        /*returns standard images and galleries not localized*/
        public static DataSet GetModuleGalleries(int ModuleId)
        {
              // Returns the gallery rows linked to ModuleId (ID, GalleryID, ModuleID,
              // GalleryHeadline), with no ordering and no localization.
              var m_mi_dataset = new DataSet();
           
           
            
            
            var MediaType = "Image";
            using (var dbConnection = ConnectionManager.GetDBConnection())
            {
                // The ID column is qualified with the table name, while the other columns are left
                // unqualified against the single table read.
                var cmdText = "SELECT " + ConnectionManager.GetObjectQualifier() + "LanraVex_Gallery.ID, " +
                              "GalleryID, " +
                              "ModuleID, " +
                              "GalleryHeadline FROM " +
                              ConnectionManager.GetObjectQualifier() + "LanraVex_Gallery WHERE  ModuleID = @ModuleID";
                var cmd = new SqlCommand(cmdText, dbConnection);
                cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleId;
                cmd.Parameters.Add("@MediaType", SqlDbType.NVarChar, 5).Value = MediaType;
                var da = new SqlDataAdapter(cmd);
                // The gallery rows are stored under the media-items table name that every reader
                // here uses.
                da.Fill(m_mi_dataset, "LanraVex_Gallery_MediaItems");

                
            }
            return m_mi_dataset;
        }
        
        /// <summary>
        /// Returns a gallery's media rows of any MediaType, with the translation for localCode and
        /// the given user's rating joined in. ImageTitle, Description, Visits and CloudsySignature
        /// come from the translation table and are null where no translation exists.
        /// StandardImageTitle and StandardDescription carry the base table's values, and UserRating
        /// is null where the user has not rated.
        /// </summary>
        public static DataSet GetLocalizedRandomImagesFromGallerySorting(int GalleryID, bool isRandom, string SortMethod,string SortType, String localCode, int UserID)
        {
            
            var objectQualifier = ConnectionManager.GetObjectQualifier();
            var m_mi_dataset = new DataSet();
         
            // When isRandom is false, an empty SortMethod or an invalid SortType throws from
            // BuildSortExpression before any connection is taken.
            var SortMethodString = isRandom ? "NEWID()" : BuildSortExpression(SortMethod, SortType);
           
            if (isRandom)
            {
                SortMethodString = "NEWID()";
            }
             using (var dbConnection = ConnectionManager.GetDBConnection())
            {
                // Both joins are LEFT OUTER and keep their conditions in ON. A missing translation
                // or rating therefore gives nulls in those columns instead of dropping the media
                // row. Nothing is cached, so every call queries the database.
                var cmdText = ""+
                    " SELECT " + objectQualifier + "LanraVex_Gallery_MediaItemsLocalized." +
                    "ImageTitle, " + objectQualifier + "LanraVex_Gallery_MediaItems." +
                    "ImageTitle as StandardImageTitle, " + objectQualifier + "LanraVex_Gallery_MediaItemsLocalized." +
                    "Description, " + objectQualifier + "LanraVex_Gallery_MediaItems." +
                    "Description as StandardDescription, " + objectQualifier + "LanraVex_Gallery_MediaItems." +
                    "NameParagraph, " + objectQualifier + "LanraVex_Gallery_MediaItems." +
                    "GiveUrl, " + objectQualifier + "LanraVex_Gallery_MediaItemsLocalized." +
                    "GiveUrl as StandardGiveUrl, " + objectQualifier + "LanraVex_Gallery_MediaItems." +
                    "sortindex, " + objectQualifier + "LanraVex_Gallery_MediaItems." +
                    "xFile.ToString() as xFile, " + objectQualifier + "LanraVex_Gallery_MediaItemsLocalized." +
                    "Visits, " + objectQualifier + "LanraVex_Gallery_MediaItems." +
                    "ID, " + objectQualifier + "LanraVex_Gallery_MediaItemsLocalized." +
                    "CloudsySignature, " + objectQualifier + "LanraVex_Gallery_MediaItems." +
                    "RecordDate, " + objectQualifier + "LanraVex_Gallery_MediaItems." +
                    "TargetModuleID, " + objectQualifier + "LanraVex_Gallery_MediaItems." +
                    "MediaType, " + objectQualifier + "LanraVex_Gallery_MediaItemsLocalized." +
                    "MediaType, " + objectQualifier + "LanraVex_Gallery_MediaItemsUserRating." +
                    "Rating as UserRating FROM " + objectQualifier + "LanraVex_Gallery_MediaItems " +
                    "Left OUTER JOIN " + objectQualifier + "LanraVex_Gallery_MediaItemsLocalized ON " +
                    "" + objectQualifier + "LanraVex_Gallery_MediaItems.ID = " + objectQualifier + "LanraVex_Gallery_MediaItemsLocalized." +
                    "MediaID AND " + objectQualifier + "LanraVex_Gallery_MediaItemsLocalized." +
                    "LocaleCode = @LocaleCode " +

                    //MediaItmesUserRating
                    "Left OUTER JOIN " + objectQualifier + "LanraVex_Gallery_MediaItemsUserRating ON  "+
                    objectQualifier + "LanraVex_Gallery_MediaItems.ID = "+
                    objectQualifier + "LanraVex_Gallery_MediaItemsUserRating.MediaID AND "+
                    objectQualifier + "LanraVex_Gallery_MediaItemsUserRating.UserID = @UserID"+

                    " WHERE([GalleryID] = @GalleryID)"+
                    " ORDER BY " + SortMethodString;
                var cmd = new SqlCommand(cmdText, dbConnection);
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;

                 // localCode is passed as given, with no en-US fallback as in
                 // GetRandomImagesFromGallerySortingLocalized.
                 cmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = localCode;

                 // @UserID only picks which rating row is joined, so any user id, including one
                 // with no ratings, still returns all of the gallery's rows.
                 cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;

                var da = new SqlDataAdapter(cmd);
                da.Fill(m_mi_dataset, "LanraVex_Gallery_MediaItems");
            }
            return  m_mi_dataset;
        }

        
        
        /// <summary>
        /// Returns the visible, unexpired media of a gallery as seen by UserID, together with that
        /// user's rating. A row appears only when GalleryUsers links the gallery to UserID. Results
        /// are cached only when UserID is -1 and the order is not random.
        /// </summary>
        public static DataSet GetLocalizedMediaWithPermissions(
            int PortalID, 
            int GalleryID, 
            bool isRandom, 
            string SortMethod,
            string SortType, 
            string localCode, 
            int UserID)
        {
         
            var objectQualifier = ConnectionManager.GetObjectQualifier();
            var m_mi_dataset = new DataSet();
            
            // Sort handling matches the other readers: NEWID() when random, otherwise
            // BuildSortExpression, which throws on an empty column or a direction other than ASC
            // or DESC.
            var SortMethodString = isRandom ? "NEWID()" : BuildSortExpression(SortMethod, SortType);
           
            if (isRandom)
            {
                SortMethodString = "NEWID()";
            }
            
            // The key has a word of its own after the portal's prefix, so it is not the entry of
            // GetRandomImagesFromGallerySortingLocalized, whose query returns other columns and rows.
            var cachekey = string.Format("OTM={0}-Permissions-{1}-{2}-{3}-{4}", PortalID, GalleryID, SortMethod, SortType, localCode);

            // The key contains no UserID, so the cache is read and written only for UserID -1;
            // every other user always gets a fresh query. Example: PortalID 0, GalleryID 5,
            // "RecordDate", "desc", "en-US" gives "OTM=0-Permissions-5-RecordDate-desc-en-US".
            if (UserID == -1 && !isRandom)
            {
                m_mi_dataset = (DataSet)global::DotNetNuke.Common.Utilities.DataCache.GetCache(cachekey);
                if (m_mi_dataset != null)
                {
                    return m_mi_dataset;
                }
                 // A cache miss leaves m_mi_dataset null, so a new DataSet is created before Fill.
                 m_mi_dataset = new DataSet();
            }
            using (var dbConnection = ConnectionManager.GetDBConnection())
            {
                // The GalleryUsers join is LEFT OUTER, but the WHERE test on GalleryUsers.UserID
                // drops every row without a matching membership. A gallery with no entry for
                // UserID therefore returns nothing. The role subquery uses DISTINCT, so each media
                // item matches at most one row of it however many roles it has. A null ExpireDate
                // fails the >= comparison and hides the row.
                var commandText = "" +
                    
                    //image
                    "SELECT "+
                    objectQualifier + "LanraVex_Gallery_MediaItems.ImageTitle, "+
                    objectQualifier + "LanraVex_Gallery_MediaItems.ImageTitle as StandardImageTitle, "+
                    objectQualifier + "LanraVex_Gallery_MediaItems.Description, "+
                    objectQualifier + "LanraVex_Gallery_MediaItems.Description as StandardDescription, "+
                    
                    objectQualifier + "LanraVex_Gallery_MediaItems.NameParagraph, "+
                    objectQualifier + "LanraVex_Gallery_MediaItems.GiveUrl, "+
                    objectQualifier + "LanraVex_Gallery_MediaItems.GiveUrl as StandardGiveUrl, "+
                    
                    objectQualifier + "LanraVex_Gallery_MediaItems.sortindex, "+
                    objectQualifier + "LanraVex_Gallery_MediaItems.xFile as xFile, "+
                    objectQualifier + "LanraVex_Gallery_MediaItems.Visits, "+
                    objectQualifier + "LanraVex_Gallery_MediaItems.SubDir, "+
                    objectQualifier + "LanraVex_Gallery_MediaItems.Thumb, "+
                    objectQualifier + "LanraVex_Gallery_MediaItems.ThumbSm, "+
                    objectQualifier + "LanraVex_Gallery_MediaItems.Caption, "+
                    
                    objectQualifier + "LanraVex_Gallery_MediaItems.ID, "+
                    objectQualifier + "LanraVex_Gallery_MediaItems.CloudsySignature, "+
                    objectQualifier + "LanraVex_Gallery_MediaItems.RecordDate, "+
                    objectQualifier + "LanraVex_Gallery_MediaItems.TargetModuleID, "+
                    objectQualifier + "LanraVex_Gallery_MediaItems.MediaType, " +
                    objectQualifier + "LanraVex_Gallery_MediaItems.MediaID, " +
                    objectQualifier + "LanraVex_Gallery_MediaItems.UserId, " +
                    objectQualifier + "LanraVex_Gallery_MediaItems.ThumbnailUrl, " +
                    objectQualifier + "LanraVex_Gallery_MediaItems.Title, " +
                    objectQualifier + "LanraVex_Gallery_MediaItems.FileName, " +
                    objectQualifier + "LanraVex_Gallery_MediaItems.UploadDT, " +
                    objectQualifier + "LanraVex_Gallery_MediaItems.HiresUrl, " +
                    objectQualifier + "LanraVex_Gallery_MediaItems.MediaVendor, " +
                    objectQualifier + "LanraVex_Gallery_MediaItems.Rating, " +
                    objectQualifier + "LanraVex_Gallery_MediaItems.JournalId, " +
                    objectQualifier + "LanraVex_Gallery_MediaItemsUserRating.Rating as UserRatingID " +
                    
                    "FROM "+
                    "" + objectQualifier + "LanraVex_Gallery_MediaItems " +

                    //userRating
                    "Left OUTER JOIN " + objectQualifier + "LanraVex_Gallery_MediaItemsUserRating ON  " +
                    objectQualifier + "LanraVex_Gallery_MediaItems.ID = " +
                    objectQualifier + "LanraVex_Gallery_MediaItemsUserRating.MediaID AND " +
                    objectQualifier + "LanraVex_Gallery_MediaItemsUserRating.UserID = @UserID" +

                    //media with permission
                    "	LEFT OUTER JOIN " + objectQualifier + "LanraVex_GalleryUsers ON " +
                    "	" + objectQualifier + "LanraVex_Gallery_MediaItems.GalleryID = " + objectQualifier + "LanraVex_GalleryUsers.GalleryID" +
                    "	LEFT OUTER JOIN (SELECT DISTINCT IDMediaItem FROM " + objectQualifier + "LanraVex_GalleryMediaPermissionRoles) AS " + objectQualifier + "LanraVex_GalleryMediaPermissionRoles ON " +
                    "	" + objectQualifier + "LanraVex_Gallery_MediaItems.ID = " + objectQualifier + "LanraVex_GalleryMediaPermissionRoles.IDMediaItem" +
                    
                    " WHERE "+
                    "(" + objectQualifier + "LanraVex_Gallery_MediaItems.[GalleryID] = @GalleryID) " +
                    "AND " + objectQualifier + "LanraVex_GalleryUsers.UserID =@UserID " +

                    "AND ([visible] = 1) AND " + objectQualifier + "LanraVex_Gallery_MediaItems.[ExpireDate] >=  @ExpireDate " +
                    
                    "ORDER BY " + SortMethodString;
                var cmd = new SqlCommand(commandText, dbConnection);
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;

                 cmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = localCode;
                 // The cut-off is the current UTC time at the moment of the call, so a cached
                 // DataSet reflects expiry as it was when it was filled.
                 cmd.Parameters.Add("@ExpireDate", SqlDbType.DateTime).Value = DateTime.UtcNow;
                 cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                var da = new SqlDataAdapter(cmd);
                // The cache write below happens only after Fill, so a query that throws leaves the
                // cache untouched.
                da.Fill(m_mi_dataset, "LanraVex_Gallery_MediaItems");
            }
            if (UserID == -1 && !isRandom)
            {
                //no update or user info 
                CacheController.SetCache(cachekey, m_mi_dataset);
            }
           
            return m_mi_dataset;
        }

        /// <summary>
        /// Check if the GalleryList Contains Unapproved Comments 
        /// </summary>
        /// <param name="GalleryList"></param>
        /// <returns></returns>
        public static bool CheckForUnapprovedCommentsFromGalleryList(string GalleryList)
        {
            // A null or empty list means no galleries, so the method returns false without
            // querying.
            if (string.IsNullOrEmpty(GalleryList))
            {
                return false;
            }
            // Each comma-separated entry is trimmed and kept only if it parses as an int, then the
            // entries are joined again. For example, " 3, x ,7" becomes "3,7". Only these
            // re-printed integers reach the IN list that is written into the query.
            var safeGalleryList = string.Join(",", GalleryList.Split(',')
                .Select(id => { int parsed; return int.TryParse(id.Trim(), out parsed) ? parsed.ToString() : null; })
                .Where(id => id != null));
            // If no entry parsed, as with "a,b", the IN list would be empty, so false is returned
            // before any query.
            if (safeGalleryList.Length == 0)
            {
                return false;
            }
            var count = 0;
            using (var dbConnection = ConnectionManager.GetDBConnection())
            {
                var objectQualifier = ConnectionManager.GetObjectQualifier();
                //standard or localized do not care about that !
                var commandText = ""+
                    "SELECT count(*) as UnapprovedCommentsCount " +
                    "FROM "+ objectQualifier +"LanraVex_Gallery_MediaItems "+
                    "inner join "+ objectQualifier +"LanraVex_Gallery_MediaItemsComments "+
                    "on "+ objectQualifier +"LanraVex_Gallery_MediaItemsComments.MediaId = "+ objectQualifier +"LanraVex_Gallery_MediaItems.ID "+
                    "where GalleryID in " +
                    "("+safeGalleryList+") " +
                    "and IsApproved = 'false'";

                var cmd = new SqlCommand(commandText, dbConnection);
                // SingleRow is enough because count(*) without GROUP BY returns exactly one row.
                // The value is read through its column alias.
                var sqlDataReader = cmd.ExecuteReader(CommandBehavior.SingleRow);
                if (sqlDataReader.HasRows)
                {
                    sqlDataReader.Read();
                    count = Convert.ToInt32(sqlDataReader["UnapprovedCommentsCount"]);
                }
            }
            // Any positive count means at least one comment on the listed galleries is not
            // approved.
            return count > 0;
        }

        /// <summary>
        /// Returns one page of media through the stored procedure named
        /// LanraVex_Gallery_MediaItemssSelALL. It receives the owner user, module, gallery, viewing
        /// user, page bounds, media type and a sort string. SortType must not be null, because
        /// ToUpper is called on it. The sort text goes to the procedure as a parameter and does not
        /// pass through BuildSortExpression.
        /// </summary>
        public static DataSet GetRandomAllUserImagesSortingByUserIDProc(
            int PortalID, 
            int UserID,
            int ModuleID, 
            int GalleryID, 
            int CurrentUserID, 
            bool isRandom, 
            string SortMethod,
            string SortType,
            int ItemsFrom,
            int ItemsTo,
            string MediaType
            )
        {
            var m_mi_dataset = new DataSet();
            // Example: SortMethod "RecordDate" with SortType "desc" gives "RecordDate DESC".
            var SortMethodString = SortMethod + " " + SortType.ToUpper() ;

            
            using (var dbConnection = ConnectionManager.GetDBConnection())
            {
                var cmd = new SqlCommand(ConnectionManager.GetObjectQualifier() + "LanraVex_Gallery_MediaItemssSelALL", dbConnection);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                cmd.Parameters.Add("@CurrentUserID", SqlDbType.Int).Value = CurrentUserID;
                cmd.Parameters.Add("@ItemsFrom", SqlDbType.Int).Value = ItemsFrom;
                cmd.Parameters.Add("@ItemsTo", SqlDbType.Int).Value = ItemsTo;
                // The parameter is sized 20, so ADO.NET sends at most 20 characters of the sort
                // string.
                cmd.Parameters.Add("@SortMethodString", SqlDbType.NVarChar, 20).Value = SortMethodString;
                cmd.Parameters.Add("@MediaType", SqlDbType.NVarChar, 40).Value = MediaType;

                var da = new SqlDataAdapter(cmd);
                da.Fill(m_mi_dataset, "LanraVex_Gallery_MediaItems");
            }
            return  m_mi_dataset;
        }

        /// <summary>
        /// Get the Count of all UserMedia ( LanraVex_Gallery_MediaItemsSelALLCount )
        /// done because NVARCHAR is not supported returning output of dataset with dynamically loaded lists
        /// </summary>
        /// <returns></returns>
        public static int GetRandomAllUserImagesSortingByUserIDProcCount(
            int PortalID,
            int UserID,
            int ModuleID,
            int GalleryID,
            int CurrentUserID,
            string MediaType
            )
        {
            // Runs the matching count procedure with the same filters as
            // GetRandomAllUserImagesSortingByUserIDProc, without the paging and sort values, and
            // returns its scalar as an int.
            var count = 0;
            
            using (var dbConnection = ConnectionManager.GetDBConnection())
            {
                var cmd = new SqlCommand(ConnectionManager.GetObjectQualifier() + "LanraVex_Gallery_MediaItemsSelALLCount", dbConnection);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                cmd.Parameters.Add("@CurrentUserID", SqlDbType.Int).Value = CurrentUserID;
                cmd.Parameters.Add("@MediaType", SqlDbType.NVarChar, 40).Value = MediaType;

                // ExecuteScalar yields the first column of the first row that the procedure
                // returns.
                var o = cmd.ExecuteScalar();
                if (o != null || o!= DBNull.Value)
                {
                    count =  Convert.ToInt32(o);
                }
            }
            return count;
        }

        /// <summary>
        /// Role-based counterpart of GetRandomAllUserImagesSortingByUserIDProc: RoleID replaces
        /// UserID, and the rest of the parameters go unchanged to the procedure ending in
        /// SelALLByRoleID. SortType must not be null, because ToUpper is called on it.
        /// </summary>
        public static DataSet GetImagesByGroupIDProc(
            int PortalID, 
            int RoleID, 
            int ModuleID,
            int GalleryID, 
            int CurrentUserID, 
            bool isRandom, 
            string SortMethod,
            string SortType,
            int ItemsFrom,
            int ItemsTo,
            string MediaType
            )
        {
            var m_mi_dataset = new DataSet();
          
            // Example: "sortindex" with "asc" gives "sortindex ASC". It is sent in a parameter
            // sized 20.
            var SortMethodString = SortMethod + " " + SortType.ToUpper() ;

            using (var dbConnection = ConnectionManager.GetDBConnection())
            {
                var cmd = new SqlCommand(ConnectionManager.GetObjectQualifier() + "LanraVex_Gallery_MediaItemssSelALLByRoleID", dbConnection);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                cmd.Parameters.Add("@RoleID", SqlDbType.Int).Value = RoleID;
                cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                cmd.Parameters.Add("@CurrentUserID", SqlDbType.Int).Value = CurrentUserID;
                cmd.Parameters.Add("@ItemsFrom", SqlDbType.Int).Value = ItemsFrom;
                cmd.Parameters.Add("@ItemsTo", SqlDbType.Int).Value = ItemsTo;
                cmd.Parameters.Add("@SortMethodString", SqlDbType.NVarChar, 20).Value = SortMethodString;
                cmd.Parameters.Add("@MediaType", SqlDbType.NVarChar, 40).Value = MediaType;

                var da = new SqlDataAdapter(cmd);
                da.Fill(m_mi_dataset, "LanraVex_Gallery_MediaItems");
            }
            return  m_mi_dataset;
        }
        
        /// <summary>
        /// Get Count of Images By a RoleID ( done because NVARCHAR is not supported returning output)
        /// </summary>
        /// <param name="PortalID"></param>
        /// <param name="RoleID"></param>
        /// <param name="ModuleID"></param>
        /// <param name="GalleryID"></param>
        /// <param name="CurrentUserID"></param>
        /// <param name="MediaType"></param>
        /// <returns></returns>
        public static int GetCountImagesByGroupIDProc(
            int PortalID,
            int RoleID,
            int ModuleID,
            int GalleryID,
            int CurrentUserID,
            string MediaType
            )
        {
            // Pairs with GetImagesByGroupIDProc: the same role filters go to the ByRoleIDCount
            // procedure, and its scalar becomes the returned count.
            var count = 0;
            using (var dbConnection = ConnectionManager.GetDBConnection())
            {
                var cmd = new SqlCommand(ConnectionManager.GetObjectQualifier() + "LanraVex_Gallery_MediaItemssSelALLByRoleIDCount", dbConnection);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                cmd.Parameters.Add("@RoleID", SqlDbType.Int).Value = RoleID;
                cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                cmd.Parameters.Add("@CurrentUserID", SqlDbType.Int).Value = CurrentUserID;
                cmd.Parameters.Add("@MediaType", SqlDbType.NVarChar, 40).Value = MediaType;

                var o = cmd.ExecuteScalar();
                if (o != null || o != DBNull.Value)
                {
                    count = Convert.ToInt32(o);
                }

            }
            return count;
        }

        
        /// <summary>
        /// Uses the same columns and ordering rules as GetRandomImagesFromGallerySorting, but
        /// selects Image rows by CategoryID instead of GalleryID.
        /// </summary>
        public static DataSet GetRandomImagesFromCategorySorting(
            int CategoryID,
            bool isRandom,
            string SortMethod,
            string SortType
            )
        {
            var m_mi_dataset = new DataSet();
           
            // When isRandom is true, BuildSortExpression is skipped, so SortMethod and SortType
            // may then be null or empty.
            var SortMethodString = isRandom ? "NEWID()" : BuildSortExpression(SortMethod, SortType);
            var MediaType = "Image";
            if (isRandom)
            {
                SortMethodString = "NEWID()";
            }
            using (var dbConnection = ConnectionManager.GetDBConnection())
            {
                var cmdText = "SELECT Description, "
                    + "ImageTitle, "
                    + "NameParagraph, "
                    + "GiveUrl, "
                    + "sortindex, "
                    + "xFile.ToString() as xFile, "
                    + "Visits, "
                    + "ID, "
                    + "CloudsySignature, "
                    + "RecordDate, "
                    + "sortindex, NameParagraph FROM "
                    + ConnectionManager.GetObjectQualifier() + "LanraVex_Gallery_MediaItems WHERE ([CategoryID] = @CategoryID"
                    + " and MediaType = @MediaType)  ORDER BY " + SortMethodString;
                var cmd = new SqlCommand(cmdText, dbConnection);
                cmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                 cmd.Parameters.Add("@MediaType", SqlDbType.NVarChar, 5).Value = MediaType;
                var da = new SqlDataAdapter(cmd);
                da.Fill(m_mi_dataset, "LanraVex_Gallery_MediaItems");
            }
            return m_mi_dataset;
        }

        /// <summary>
        /// Returns a gallery's Image rows with the display columns and no ORDER BY, so the row
        /// order is whatever SQL Server produces.
        /// </summary>
        public static DataSet GetOnlyImagesFromGallery(
            int GalleryID
            )
        {
            var MediaType = "Image";
            var m_mi_dataset = new DataSet();
            using (var dbConnection = ConnectionManager.GetDBConnection())
            {
                var cmdText = "SELECT Description, " +
                    "ImageTitle, " +
                    "NameParagraph, " +
                    "GiveUrl, " +
                    "sortindex, " +
                    "xFile.ToString() as xFile, " +
                    "Visits, " +
                    "ID, " +
                    "CloudsySignature, " +
                    "RecordDate, " +
                    "sortindex, NameParagraph FROM " +
                    ConnectionManager.GetObjectQualifier() + "LanraVex_Gallery_MediaItems " +
                    "WHERE ([GalleryID] = @GalleryID " +
                    "AND MediaType = @MediaType)";
                var cmd = new SqlCommand(cmdText, dbConnection);
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                 cmd.Parameters.Add("@MediaType", SqlDbType.NVarChar, 30).Value = MediaType;
                var da = new SqlDataAdapter(cmd);
                da.Fill(m_mi_dataset, "LanraVex_Gallery_MediaItems");
            }
            return  m_mi_dataset;
        }

        /// <summary>
        /// Builds an ORDER BY fragment with bracket-quoted names. sortMethod is split on dots, and
        /// each part is trimmed, loses one enclosing pair of brackets, has any ] inside doubled,
        /// and is wrapped in brackets again. sortType may be empty, which gives the column alone,
        /// or ASC or DESC in any letter case. Anything else throws ArgumentException.
        /// </summary>
        private static string BuildSortExpression(string sortMethod, string sortType)
        {
            // Examples: " MI.[sortindex] " becomes "[MI].[sortindex]", and "a]b" becomes "[a]]b]".
            // A null or empty sortMethod, or an empty part as in "MI..x", throws.
            var column = string.Join(".", (sortMethod ?? string.Empty).Split('.').Select(part =>
            {
                var name = part.Trim();
                // Requiring a length of at least 2 means a lone "[" is not stripped and becomes
                // "[[]". "[]" strips to empty and is rejected below.
                if (name.Length >= 2 && name.StartsWith("[") && name.EndsWith("]"))
                {
                    name = name.Substring(1, name.Length - 2);
                }
                if (name.Length == 0)
                {
                    throw new ArgumentException("Invalid sort column.", "sortMethod");
                }
                // In T-SQL, doubling ] escapes it inside a bracketed identifier, so text within a
                // part cannot end the brackets early.
                return "[" + name.Replace("]", "]]") + "]";
            }));
            var direction = (sortType ?? string.Empty).Trim();
            if (direction.Length == 0)
            {
                // With no direction, SQL Server's default ascending order applies.
                return column;
            }
            if (!direction.Equals("ASC", StringComparison.OrdinalIgnoreCase) &&
                !direction.Equals("DESC", StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Invalid sort direction.", "sortType");
            }
            // Example: "[XFile]" with " desc " gives "[XFile] DESC".
            return column + " " + direction.ToUpperInvariant();
        }
    }
}
