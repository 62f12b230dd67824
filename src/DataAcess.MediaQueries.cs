/*
 * Reads and updates gallery media rows in SQL Server through ADO.NET. Each statement is built by
 * concatenating shared SQL fragments around the object qualifier from ConnectionManager, and each
 * caller value except the sort tokens is passed as a typed parameter. Most read methods fill a
 * DataSet under a fixed table name. For non-random requests they first try the DotNetNuke
 * DataCache with a formatted key, and they store a newly filled set through CacheController.
 * Random ordering skips the cache for both reading and writing, so each such call queries the
 * database. The report methods count, page and add media reports.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using DotNetNuke.Common.Utilities;
namespace LanraVex.Modules.LanraVexGallery
{
    #region "DataAcess Class"

    public partial class DataAcess
    {
        /// <summary>
        /// Strips every character that is not a word character, dot, square bracket, comma or
        /// space, because the sort tokens are the only caller text spliced directly into the ORDER
        /// BY clause rather than bound as parameters.
        /// </summary>
        private static string CleanSortToken(string value)
        {
            // Null or empty input is returned unchanged. When the result is concatenated into the
            // order-by string, C# treats a null operand as an empty string.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            // Example: "Title;--" becomes "Title", while "[Title], Position" passes through
            // untouched because brackets, commas and spaces are kept.
            return Regex.Replace(value, @"[^\w\.\[\], ]", "");
        }

        /// <summary>
        /// Returns the gallery's media joined with localized text for one locale, ordered by a
        /// caller-chosen column and direction or randomly. Non-random results are cached per
        /// portal, gallery, sort and locale.
        /// </summary>
        public static DataSet GetRandomVideosAndImagesFromGallerySortingLocalized(int PortalID, int GalleryID, bool isRandom, string SortMethod, string SortType, string localCode)
        {
            DataSet dsMyDataSet = new DataSet();

            using (SqlConnection cn = ConnectionManager.GetDBConnection())
            {
                string Status1 = DataAcess.pendingStatus;
                string Status2 = DataAcess.approvedStatus;
                string Status3 = DataAcess.adminApprovedStatus;
                // The order-by text is cleaned sort method, then the shared keyword fragment, then
                // cleaned sort type. For example, inputs "Title" and "ASC" give "Title" + keyword
                // + "ASC".
                string xOrderBy = CleanSortToken(SortMethod) + DataAcess.orderByKeyword + CleanSortToken(SortType);
                string MediaType = DataAcess.imageMediaType;
                string objqual = ConnectionManager.GetObjectQualifier();
                // A random request discards the computed sort entirely and orders by the random
                // fragment instead.
                if(isRandom)
                {
                    xOrderBy = DataAcess.orderByRandom;
                }

                // The key is formatted from the raw, uncleaned sort strings. Two inputs that
                // differ only in stripped characters therefore get separate cache entries holding
                // the same rows.
                string cacheKey = String.Format(DataAcess.galleriesWithLocalCachingKey, PortalID, GalleryID, SortMethod, SortType, localCode);
                
                if (!isRandom)
                {
                    // DataCache returns null on a miss, so the cast yields null rather than
                    // throwing when nothing is stored.
                    dsMyDataSet = (DataSet)DataCache.GetCache(cacheKey);

                    if (dsMyDataSet != null)
                    {
                        return dsMyDataSet;
                    }
                    else
                    {
                        // On a miss, the null from the cache is replaced with an empty set so that
                        // Fill below has a target.
                        dsMyDataSet = new DataSet();
                    }
                }
                
                // The qualifier is inserted twice because the select and the localization join
                // each name a qualified table.
                string sql = DataAcess.selectAllMediaFromGalleryWithLocalization + objqual + DataAcess.selectAllMediaFromGalleryWithLocalizationJoin + objqual + DataAcess.selectAllMediaFromGalleryWithLocalizationOrderBy + xOrderBy;

                SqlCommand SqlSelectCommand = new SqlCommand(sql, cn);
                SqlSelectCommand.Parameters.Add(DataAcess.galleryIdParameter, SqlDbType.Int).Value = GalleryID;
                SqlSelectCommand.Parameters.Add(DataAcess.approvedStatusParameter, SqlDbType.NVarChar, 30).Value = Status1;
                SqlSelectCommand.Parameters.Add(DataAcess.pendingStatusParameter, SqlDbType.NVarChar, 30).Value = Status2;
                SqlSelectCommand.Parameters.Add(DataAcess.adminApprovedStatusParameter, SqlDbType.NVarChar, 30).Value = Status3;
                // The media type is bound as NVarChar of length 5.
                SqlSelectCommand.Parameters.Add(DataAcess.mediaTypeParameter, SqlDbType.NVarChar, 5).Value = MediaType;
                SqlSelectCommand.Parameters.Add(DataAcess.localeCodeParameter, SqlDbType.NVarChar, 20).Value = localCode;
                SqlDataAdapter SqlDA = new SqlDataAdapter(SqlSelectCommand);
                // Rows land in the table named by mediaTableName, and callers read them back by
                // that name.
                SqlDA.Fill(dsMyDataSet, DataAcess.mediaTableName);

                // Only the deterministic ordering is cached. A cached random order would repeat
                // the same shuffle on every request.
                if (!isRandom)
                {
                    CacheController.SetCache(cacheKey, dsMyDataSet);
                }
            }
            return dsMyDataSet;
        }


        /// <summary>
        /// Returns the gallery's media without localization, ordered by the cleaned sort tokens or
        /// randomly. Non-random results are cached under a key without a locale.
        /// </summary>
        public static DataSet GetRandomVideosAndImagesFromGallerySorting(int PortalID, int GalleryID, bool isRandom, string SortMethod, string SortType)
        {
            DataSet dsMyDataSet = new DataSet();
            using (SqlConnection cn = ConnectionManager.GetDBConnection())
            {
                string Status1 = DataAcess.pendingStatus;
                string Status2 = DataAcess.approvedStatus;
                string Status3 = DataAcess.adminApprovedStatus;
                string xOrderBy = CleanSortToken(SortMethod) + DataAcess.orderByKeyword + CleanSortToken(SortType);
                if (isRandom)
                {
                    xOrderBy = DataAcess.orderByRandom;
                }


                // This key has no locale part and uses galleriesCachingKey, so it is kept apart
                // from the localized variant's entries.
                string cacheKey = String.Format(DataAcess.galleriesCachingKey, PortalID, GalleryID, SortMethod, SortType);
                
                if (!isRandom)
                {
                    dsMyDataSet = (DataSet)DataCache.GetCache(cacheKey);

                    if (dsMyDataSet != null)
                    {
                        return dsMyDataSet;
                    }
                    else
                    {
                        dsMyDataSet = new DataSet();
                    }
                }


                // Only one qualifier is needed here because the statement reads from a single
                // qualified table with no localization join.
                string sql = DataAcess.selectAllMediaFromGallery + ConnectionManager.GetObjectQualifier() + DataAcess.selectAllMediaFromGalleryOrderBy + xOrderBy;

                SqlCommand SqlSelectCommand = new SqlCommand(sql, cn);
                SqlSelectCommand.Parameters.Add(DataAcess.galleryIdParameter, SqlDbType.Int).Value = GalleryID;
                SqlSelectCommand.Parameters.Add(DataAcess.approvedStatusParameter, SqlDbType.NVarChar, 30).Value = Status1;
                SqlSelectCommand.Parameters.Add(DataAcess.pendingStatusParameter, SqlDbType.NVarChar, 30).Value = Status2;
                SqlSelectCommand.Parameters.Add(DataAcess.adminApprovedStatusParameter, SqlDbType.NVarChar, 30).Value = Status3;
                SqlDataAdapter SqlDA = new SqlDataAdapter(SqlSelectCommand);
                SqlDA.Fill(dsMyDataSet, DataAcess.mediaTableName);

                if (!isRandom)
                {
                    CacheController.SetCache(cacheKey, dsMyDataSet);
                }

            }
            return dsMyDataSet;
        }
        /// <summary>
        /// Loads one media row by id, filtered by two status values. The result is never cached, so
        /// every call reaches the database.
        /// </summary>
        public static DataSet GetSingleVideoFromGallery(int PictureID)
        {
            DataSet dsMyDataSet = new DataSet();
            using (SqlConnection cn = ConnectionManager.GetDBConnection())
            {
                string Status1 = DataAcess.pendingStatus;
                string Status2 = DataAcess.approvedStatus;

                // Reuses the gallery-wide select fragment and swaps in a single-item WHERE
                // fragment keyed on the picture id.
                string sql = DataAcess.selectAllMediaFromGallery + ConnectionManager.GetObjectQualifier() + DataAcess.selectSingleMediaFromGalleryWhere;

                SqlCommand SqlSelectCommand = new SqlCommand(sql, cn);
                SqlSelectCommand.Parameters.Add(DataAcess.pictureIdParameter, SqlDbType.Int).Value = PictureID;
                SqlSelectCommand.Parameters.Add(DataAcess.approvedStatusParameter, SqlDbType.NVarChar, 30).Value = Status1;
                SqlSelectCommand.Parameters.Add(DataAcess.pendingStatusParameter, SqlDbType.NVarChar, 30).Value = Status2;
                SqlDataAdapter SqlDA = new SqlDataAdapter(SqlSelectCommand);
                SqlDA.Fill(dsMyDataSet, DataAcess.mediaTableName);

            }
            return dsMyDataSet;
        }

        /// <summary>
        /// Loads one media item with its localized text for the given locale. Because there is no
        /// random mode, every successful load is cached per portal, picture and locale.
        /// </summary>
        public static DataSet GetSingleVideoOrImageFromGallery(int PortalID, int PictureID, string localCode)
        {
            DataSet dsMyDataSet = new DataSet();
            using (SqlConnection cn = ConnectionManager.GetDBConnection())
            {
                string Status1 = DataAcess.pendingStatus;
                string Status2 = DataAcess.approvedStatus;
                string Status3 = DataAcess.adminApprovedStatus;

                // The portal id takes part only in the cache key and is not bound into the query.
                string cacheKey = string.Format(DataAcess.singleMediaLocalCachingKey, PortalID, PictureID, localCode);

                dsMyDataSet = (DataSet)DataCache.GetCache(cacheKey);
                
                if (dsMyDataSet != null)
                {
                    return dsMyDataSet;
                }
                else
                    dsMyDataSet = new DataSet();

                // As in the gallery variant, the qualifier precedes both the main table and the
                // localization join.
                string objqual = ConnectionManager.GetObjectQualifier();
                string sql = DataAcess.selectSingleMediaFromGalleryWithLocalization + objqual + DataAcess.selectSingleMediaFromGalleryWithLocalizationJoin + objqual + DataAcess.selectSingleMediaFromGalleryWithLocalizationWhere;

                SqlCommand SqlSelectCommand = new SqlCommand(sql, cn);
                SqlSelectCommand.Parameters.Add(DataAcess.pictureIdParameter, SqlDbType.Int).Value = PictureID;
                SqlSelectCommand.Parameters.Add(DataAcess.approvedStatusParameter, SqlDbType.NVarChar, 30).Value = Status1;
                SqlSelectCommand.Parameters.Add(DataAcess.pendingStatusParameter, SqlDbType.NVarChar, 30).Value = Status2;
                SqlSelectCommand.Parameters.Add(DataAcess.adminApprovedStatusParameter, SqlDbType.NVarChar, 30).Value = Status3;
                SqlSelectCommand.Parameters.Add(DataAcess.localeCodeParameter, SqlDbType.NVarChar, 20).Value = localCode;
                SqlDataAdapter SqlDA = new SqlDataAdapter(SqlSelectCommand);
                SqlDA.Fill(dsMyDataSet, DataAcess.mediaTableName);


                CacheController.SetCache(cacheKey, dsMyDataSet);

            }
            return dsMyDataSet;
        }

        /// <summary>
        /// Loads one media row by id without any status filter or cache. The result goes into
        /// singleMediaTableName, unlike the other single-item readers.
        /// </summary>
        public static DataSet GetSinglemedia(int PictureID)
        {
            DataSet dsMyDataSet = new DataSet();
            using (SqlConnection cn = ConnectionManager.GetDBConnection())
            {
                string sql = DataAcess.selectAllMediaFromGallery + ConnectionManager.GetObjectQualifier() + DataAcess.selectSingleMedia;

                SqlCommand SqlSelectCommand = new SqlCommand(sql, cn);
                SqlSelectCommand.Parameters.Add(DataAcess.pictureIdParameter, SqlDbType.Int).Value = PictureID;
                SqlDataAdapter SqlDA = new SqlDataAdapter(SqlSelectCommand);
                SqlDA.Fill(dsMyDataSet, DataAcess.singleMediaTableName);

            }
            return dsMyDataSet;
        }

        /// <summary>
        /// Loads the first media row of a gallery under a single status filter, with no caching.
        /// </summary>
        public static DataSet GetFirstSingleImageFromGallery(int GalleryID)
        {
            DataSet dsMyDataSet = new DataSet();
            using (SqlConnection cn = ConnectionManager.GetDBConnection())
            {
                string Status1 = DataAcess.adminApprovedStatus;

                string sql = DataAcess.selectFirstSingleMediaFromGallery + ConnectionManager.GetObjectQualifier() + DataAcess.selectFirstSingleMediaFromGalleryWhere;

                SqlCommand SqlSelectCommand = new SqlCommand(sql, cn);
                SqlSelectCommand.Parameters.Add(DataAcess.galleryIdParameter, SqlDbType.Int).Value = GalleryID;
                // Only the admin-approved status value is bound, and it is passed under the
                // approved-status parameter name.
                SqlSelectCommand.Parameters.Add(DataAcess.approvedStatusParameter, SqlDbType.NVarChar, 30).Value = Status1;
                SqlDataAdapter SqlDA = new SqlDataAdapter(SqlSelectCommand);
                SqlDA.Fill(dsMyDataSet, DataAcess.mediaTableName);

            }
            return dsMyDataSet;
        }
        /// <summary>
        /// Loads a gallery's audio rows through the unapproved WHERE fragment, with no caching. The
        /// audio media-type string is bound under the approved-status parameter name.
        /// </summary>
        public static DataSet GetAudioFromGalleryAllUnapproved(int GalleryID)
        {
            DataSet dsMyDataSet = new DataSet();
            using (SqlConnection cn = ConnectionManager.GetDBConnection())
            {


                string Status1 = DataAcess.audioMediaType;

                string sql = DataAcess.selectAllMediaFromGallery + ConnectionManager.GetObjectQualifier() + DataAcess.selectAllMediaFromGalleryUnapprovedWhere;

                SqlCommand SqlSelectCommand = new SqlCommand(sql, cn);
                SqlSelectCommand.Parameters.Add(DataAcess.galleryIdParameter, SqlDbType.Int).Value = GalleryID;
                SqlSelectCommand.Parameters.Add(DataAcess.approvedStatusParameter, SqlDbType.NVarChar, 30).Value = Status1;
                SqlDataAdapter SqlDA = new SqlDataAdapter(SqlSelectCommand);
                // The audio readers name their result table with the audio media-type string, so
                // consumers look the table up by that value.
                SqlDA.Fill(dsMyDataSet, DataAcess.audioMediaType);

            }
            return dsMyDataSet;
        }
        /// <summary>
        /// Loads all audio in a gallery and caches it per portal and gallery. The cache is checked
        /// before any connection is requested, so a hit never touches the database.
        /// </summary>
        public static DataSet GetAudioFromGallery(int PortalID, int GalleryID)
        {
            // The key is formatted from defimageCachingKey with portal and gallery id. The portal
            // id is used only here and not in the query.
            string cacheKey = string.Format(DataAcess.defimageCachingKey, PortalID, GalleryID);

            DataSet dsMyDataSet = (DataSet)DataCache.GetCache(cacheKey);

            if (dsMyDataSet != null)
            {
                return dsMyDataSet;
            }
            dsMyDataSet = new DataSet();

            using (SqlConnection cn = ConnectionManager.GetDBConnection())
            {


                string sql = DataAcess.selectAllMediaFromGallery + ConnectionManager.GetObjectQualifier() + DataAcess.selectAllAudioFromGalleryWhere;

                SqlCommand SqlSelectCommand = new SqlCommand(sql, cn);
                SqlSelectCommand.Parameters.Add(DataAcess.galleryIdParameter, SqlDbType.Int).Value = GalleryID;
                SqlDataAdapter SqlDA = new SqlDataAdapter(SqlSelectCommand);
                SqlDA.Fill(dsMyDataSet, DataAcess.audioMediaType);

                CacheController.SetCache(cacheKey, dsMyDataSet);


            }
            return dsMyDataSet;
        }
        /// <summary>
        /// Loads one audio item by id, caching it per portal and picture. It returns early on a
        /// cache hit, before a connection is opened.
        /// </summary>
        public static DataSet GetSingleAudioFromGallery(int PortalID, int PictureID)
        {
            string cacheKey = string.Format(DataAcess.singleAudioCachingKey, PortalID, PictureID);

            DataSet dsMyDataSet = (DataSet)DataCache.GetCache(cacheKey);

            if (dsMyDataSet != null)
            {
                return dsMyDataSet;
            }

            dsMyDataSet = new DataSet();

            using (SqlConnection cn = ConnectionManager.GetDBConnection())
            {


                string sql = DataAcess.selectAllMediaFromGallery + ConnectionManager.GetObjectQualifier() + DataAcess.selectSingleAudioFromGalleryWhere;

                SqlCommand SqlSelectCommand = new SqlCommand(sql, cn);
                SqlSelectCommand.Parameters.Add(DataAcess.pictureIdParameter, SqlDbType.Int).Value = PictureID;
                SqlDataAdapter SqlDA = new SqlDataAdapter(SqlSelectCommand);
                SqlDA.Fill(dsMyDataSet, DataAcess.audioMediaType);

                CacheController.SetCache(cacheKey, dsMyDataSet);


            }
            return dsMyDataSet;

        }

        /// <summary>
        /// Loads a gallery's audio in either a fixed descending order or a random order. Only the
        /// fixed order is cached.
        /// </summary>
        public static DataSet GetRandomAudioFromGallery(int PortalID, int GalleryID, bool isRandom)
        {
            // The descending fragment is the default and is replaced only when randomness is
            // requested.
            string xOrderBy = DataAcess.orderByDescending;

            if (isRandom)
            {
                xOrderBy = DataAcess.orderByRandom;
            }

            // The key holds just portal and gallery, which is enough because the non-random order
            // is always the same.
            string cacheKey = String.Format(DataAcess.audioPortalGalleryCachingKey, PortalID, GalleryID);

            DataSet dsMyDataSet = new DataSet();

            if (!isRandom)
            {
                dsMyDataSet = (DataSet)DataCache.GetCache(cacheKey);

                if (dsMyDataSet != null)
                {
                    return dsMyDataSet;
                }
                dsMyDataSet = new DataSet();
            }

            using (SqlConnection cn = ConnectionManager.GetDBConnection())
            {
                // The order-by fragment is appended last, so the WHERE fragment must end where an
                // ORDER BY can follow.
                string sql = DataAcess.selectAllMediaFromGallery + ConnectionManager.GetObjectQualifier() + DataAcess.selectRandomAudioFromGalleryWhere + xOrderBy;

                SqlCommand SqlSelectCommand = new SqlCommand(sql, cn);
                SqlSelectCommand.Parameters.Add(DataAcess.galleryIdParameter, SqlDbType.Int).Value = GalleryID;

                SqlDataAdapter SqlDA = new SqlDataAdapter(SqlSelectCommand);
                SqlDA.Fill(dsMyDataSet, DataAcess.audioMediaType);

                if (!isRandom)
                {
                    CacheController.SetCache(cacheKey, dsMyDataSet);
                }
            }

            return dsMyDataSet;

        }

        /// <summary>
        /// Loads a gallery's audio with localized text for one locale, ordered by cleaned sort
        /// tokens or randomly. It checks the cache before a connection is obtained, unlike the
        /// image variants, which acquire the connection first.
        /// </summary>
        public static DataSet GetRandomAudioFromGallerySorting(int PortalID, int GalleryID, bool isRandom, string SortMethod, string SortType, string localCode)
        {
            string xOrderBy = CleanSortToken(SortMethod) + DataAcess.orderByKeyword + CleanSortToken(SortType);

            if (isRandom)
            {
                xOrderBy = DataAcess.orderByRandom;
            }

            string cacheKey = String.Format(DataAcess.audioGalleriesWithLocalCachingKey, PortalID, GalleryID, SortMethod, SortType, localCode);
            
            DataSet dsMyDataSet = new DataSet();

            if (!isRandom)
            {
                dsMyDataSet = (DataSet)DataCache.GetCache(cacheKey);

                if (dsMyDataSet != null)
                {
                    return dsMyDataSet;
                }
                else
                {
                    dsMyDataSet = new DataSet();
                }
            }

            // The connection is released in the finally block, which matches what a using block
            // does, including when Fill throws.
            SqlConnection cn = ConnectionManager.GetDBConnection();
            try
            {
                string MediaType = DataAcess.imageMediaType;
                string objqual = ConnectionManager.GetObjectQualifier();
                // The qualifier is spliced before both the audio source table and the localization
                // table.
                string sql = DataAcess.selectAllAudioFromGalleriesWithLocalizationFromGallery + objqual +  DataAcess.selectAllAudioFromGalleryWithLocalization+ objqual + DataAcess.selectAllAudioFromGalleriesWithLocalizationOrderBy+ xOrderBy;

                SqlCommand SqlSelectCommand = new SqlCommand(sql, cn);
                SqlSelectCommand.Parameters.Add(DataAcess.galleryIdParameter, SqlDbType.Int).Value = GalleryID;
                SqlSelectCommand.Parameters.Add(DataAcess.approvedStatusParameter, SqlDbType.NVarChar, 30).Value = DataAcess.audioMediaType;
                SqlSelectCommand.Parameters.Add(DataAcess.mediaTypeParameter, SqlDbType.NVarChar, 5).Value = MediaType;
                SqlSelectCommand.Parameters.Add(DataAcess.localeCodeParameter, SqlDbType.NVarChar, 20).Value = localCode;
                SqlDataAdapter SqlDA = new SqlDataAdapter(SqlSelectCommand);
                SqlDA.Fill(dsMyDataSet, DataAcess.audioMediaType);

                if (!isRandom)
                {
                    CacheController.SetCache(cacheKey, dsMyDataSet);
                }

            }
            finally
            {
                // The null check lets the finally block run safely even if no connection object
                // was returned.
                if (cn != null) cn.Dispose();
            }

            return dsMyDataSet;
        }


        /// <summary>
        /// Runs the update command for a media item's title, description and position, and returns
        /// the affected-row count from ExecuteNonQuery.
        /// </summary>
        public static int UpdateGalleryImage(string Title, string Description, string ThumbUrl, int Position, string MediaType, int PictureID)
        {
            int row = 0;
            using (SqlConnection cn = ConnectionManager.GetDBConnection())
            {
                SqlCommand SqlInsertCommand = new SqlCommand(DataAcess.updateStoredProcedureCommand + ConnectionManager.GetObjectQualifier() + DataAcess.updateMediaItemData, cn);

                // Null description and title are turned into empty strings before binding, so the
                // update always receives a string value.
                if (Description == null)
                {
                    Description = "";
                }

                if (Title == null)
                {
                    Title = "";
                }

                SqlInsertCommand.Parameters.Add(DataAcess.pictureIdParameter, SqlDbType.Int).Value = PictureID;
                SqlInsertCommand.Parameters.Add(DataAcess.titleParameter, SqlDbType.NVarChar, 250).Value = Title;
                // A size of -1 binds the description as NVarChar(max), so long text is not
                // truncated on the client side.
                SqlInsertCommand.Parameters.Add(DataAcess.descriptionParameter, SqlDbType.NVarChar, -1).Value = Description;
                SqlInsertCommand.Parameters.Add(DataAcess.positionParameter, SqlDbType.Int).Value = Position;
                row = SqlInsertCommand.ExecuteNonQuery();
            }
            return row;
        }
        /// <summary>
        /// Updates only the title and description of one media item and discards the affected-row
        /// count.
        /// </summary>
        public static void UpdateMediaData(int PictureID, string Title, string Description)
        {
            using (SqlConnection cn = ConnectionManager.GetDBConnection())
            {
                SqlCommand SqlInsertCommand = new SqlCommand(DataAcess.updateStoredProcedureCommand + ConnectionManager.GetObjectQualifier() + DataAcess.updateMediaData, cn);
                SqlInsertCommand.Parameters.Add(DataAcess.pictureIdParameter, SqlDbType.Int).Value = PictureID;
                SqlInsertCommand.Parameters.Add(DataAcess.titleParameter, SqlDbType.NVarChar, 250).Value = Title;
                SqlInsertCommand.Parameters.Add(DataAcess.descriptionParameter, SqlDbType.NVarChar, -1).Value = Description;
                SqlInsertCommand.ExecuteNonQuery();


            }
        }
        /// <summary>
        /// Returns the number of reports filed against one media item by executing a scalar count
        /// over the reports joined to the second qualified table.
        /// </summary>
        public static int SelectNumberOfMediaReports(int PictureID, int maximumRows, int startRowIndex)
        {
            int totalRowCount = 0;
            string objQual = ConnectionManager.GetObjectQualifier();
            using (SqlConnection cn = ConnectionManager.GetDBConnection())
            {
                string sql = DataAcess.getNumberOfMediaReports + objQual + DataAcess.mediaReportsJoin + objQual + DataAcess.getNumberOfMediaReportsWhere;

                SqlCommand SqlSelectCommand = new SqlCommand(sql, cn);
                SqlSelectCommand.Parameters.Add(DataAcess.pictureIdParameter, SqlDbType.Int).Value = PictureID;
                // The scalar is unboxed straight to int, so the query must return a non-null int
                // value.
                totalRowCount = (int)SqlSelectCommand.ExecuteScalar();
                SqlSelectCommand.Dispose();

            }
            return totalRowCount;
        }

        /// <summary>
        /// Returns one page of reports for a media item. It turns the zero-based start index and
        /// page size into the inclusive row bounds the SQL expects.
        /// </summary>
        public static DataSet GetMediaReports(int PictureID, int maximumRows, int startRowIndex)
        {
            DataSet dsMyDataSet = new DataSet();
            string objQual = ConnectionManager.GetObjectQualifier();
            using (SqlConnection cn = ConnectionManager.GetDBConnection())
            {
                string sql = DataAcess.selectMediaReports + objQual + DataAcess.mediaReportsJoin + objQual + DataAcess.selectMediaReportsWhere;

                SqlCommand SqlSelectCommand = new SqlCommand(sql, cn);
                SqlSelectCommand.Parameters.Add(DataAcess.pictureIdParameter, SqlDbType.Int).Value = PictureID;
                // The upper bound is the start plus the page size. For example, startRowIndex 20
                // with maximumRows 10 gives an upper bound of 30.
                SqlSelectCommand.Parameters.Add(DataAcess.maximumRowsParameter, SqlDbType.Int).Value = startRowIndex + maximumRows;
                // The lower bound is shifted to one-based, so the same example starts at row 21
                // and returns rows 21 to 30.
                SqlSelectCommand.Parameters.Add(DataAcess.startRowIndexParameter, SqlDbType.Int).Value = startRowIndex + 1;
                SqlDataAdapter SqlDA = new SqlDataAdapter(SqlSelectCommand);
                SqlDA.Fill(dsMyDataSet, DataAcess.mediaReportsTableName);

            }
            return dsMyDataSet;
        }


        /// <summary>
        /// Records a report by a user against a media item for a given reason, and returns the
        /// integer the command yields as its scalar result.
        /// </summary>
        public static int ReportMedia(int PictureID, int UserID, int reasonId)
        {
            string objQual = ConnectionManager.GetObjectQualifier();

            int retValue = 0;

            using (SqlConnection cn = ConnectionManager.GetDBConnection())
            {

                // The command text splices the qualifier before two tables, around the join
                // fragment.
                SqlCommand SqlSelectCommand = new SqlCommand(DataAcess.reportMediaItem + objQual + DataAcess.reportMediaItemJoin + objQual + DataAcess.reportMediaItemEnd, cn);

                SqlSelectCommand.Parameters.Add(DataAcess.pictureIdParameter, SqlDbType.Int).Value = PictureID;
                SqlSelectCommand.Parameters.Add(DataAcess.userIdParameter, SqlDbType.Int).Value = UserID;
                // The reason id is narrowed to a byte for the TinyInt parameter. In the default
                // unchecked context, values outside 0 to 255 wrap, so 256 becomes 0.
                SqlSelectCommand.Parameters.Add(DataAcess.reportReasonIdParameter, SqlDbType.TinyInt).Value = (byte)reasonId;

                // The scalar result is unboxed directly to int, so the command must yield an int.
                retValue = (int)SqlSelectCommand.ExecuteScalar();
                SqlSelectCommand.Dispose();
            }

            return retValue;
        }

    }
    #endregion
}
