/*
 * Reads and updates gallery data in SQL Server through static methods on the partial
 * GravityGalleryDataDB class. Each method gets a connection from ConnectionManager, builds table
 * names by prepending the object qualifier, runs one command, and lets the using block dispose the
 * connection. The two loaders map rows into GalleryInfo objects, and the second one also attaches
 * category and media details. Caller-supplied ID lists go through ToSafeIdList before they are
 * pasted into IN clauses. Single values such as locale, gallery ID and module ID are sent as typed
 * parameters. The other methods count pictures for paging, bump a gallery's view counter, and add
 * or clear rows in the module-to-category mapping table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using System.Web.SessionState;


namespace LanraVex.Modules.LanraVexGallery
{
    public partial class GravityGalleryDataDB : IRequiresSessionState
    {
        /// <summary>
        /// Fills the gallery details in the GalleryInfo/List with the matching GalleryID stored in the database
        /// </summary>
        /// <param name="GalleryIDList">A comma-delimited list of GalleryIDs</param>
        public static List<GalleryInfo> LoadGalleriesFromGalleryIDList(string GalleryIDList, string localeCode)
        {
            // The qualifier is placed in front of every table name in the SQL text so the queries
            // can reach prefixed tables.
            string objectQual = ConnectionManager.GetObjectQualifier();
            List<GalleryInfo> colGalleries = new List<GalleryInfo>();
            // The ID list is passed through ToSafeIdList before it goes into the IN clause,
            // because it is joined into the SQL text and not sent as a parameter.
            GalleryIDList = ToSafeIdList(GalleryIDList);
            using (SqlConnection cn = ConnectionManager.GetDBConnection())
            {
                // Title and Description come from the localized table here. The WHERE on locale
                // drops any gallery that has no localized row for the requested locale, even
                // though the join is a LEFT JOIN.
                SqlCommand cmd = new SqlCommand("SELECT " + objectQual + "GravityGalleries.GalleryID, " +
                    "GravityGalleriesLocalized.Title, " +
                    "GravityGalleriesLocalized.Description, " +
                    "DateCreated, " +
                    "DateLastModified, " +
                    "NumberOfViews " +
                    "FROM " + objectQual + "GravityGalleries LEFT JOIN " + objectQual + "GravityGalleriesLocalized ON GravityGalleriesLocalized.GalleryID = GravityGalleries.GalleryID WHERE locale = @locale AND  GravityGalleries.GalleryID IN (" + GalleryIDList + ")", cn);

                // The locale is a parameter of up to 20 characters, so only the ID list is built
                // into the command text.
                cmd.Parameters.Add("@locale", SqlDbType.NVarChar, 20).Value = localeCode;

                SqlDataReader dr = cmd.ExecuteReader();
                // When nothing matches, the loop is skipped and an empty list is returned, not
                // null.
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        GalleryInfo objInfo = new GalleryInfo();
                        objInfo.GalleryID = (int)dr["GalleryID"];
                        // Title and Description are cast straight to string, so a NULL in either
                        // column raises InvalidCastException. DateLastModified is the only column
                        // that is checked for DBNull.
                        objInfo.Title = (string)dr["Title"];
                        objInfo.Description = (string)dr["Description"];
                        objInfo.DateCreated = (DateTime)dr["DateCreated"];
                        // DateLastModified can be NULL, and in that case the property keeps
                        // whatever default GalleryInfo gives it.
                        if (dr["DateLastModified"] != DBNull.Value)
                        {
                            objInfo.DateLastModified = (DateTime)dr["DateLastModified"];
                        }
                        objInfo.NumberOfViews = (int)dr["NumberOfViews"];

                        colGalleries.Add(objInfo);
                    }
                }
                // The command is disposed by hand inside the using. The connection is closed when
                // the using block ends.
                cmd.Dispose();

            }

            return colGalleries;

        }

        /// <summary>
        /// Fills the gallery details in the GalleryInfo/List with the matching GalleryID stored in the database,
        /// in addition, each gallery has the media item and categor associated with it, so the list contains entire
        /// objects of the needed data in the database, this is needed to return a single list object with all need details
        /// </summary>
        /// <param name="GalleryIDList">A comma-delimited list of GalleryIDs</param>
        /// <param name="CategoryIDList">A comma-delimited list of CategoryIDs</param>
        /// <param name="localeCode">The locale code of language</param>
        public static List<GalleryInfo> LoadGalleriesFromGalleryIDAndCategoryIDList(string GalleryIDList, string CategoryIDList, string localeCode)
        {
            // This query returns one row per picture, not one row per gallery. If gallery 7 has
            // three pictures, the list holds three GalleryInfo entries for gallery 7, each with a
            // different GalleryImage.
            string objectQual = ConnectionManager.GetObjectQualifier();
            List<GalleryInfo> colGalleries = new List<GalleryInfo>();
            // An empty or null category list becomes "0" so the IN clause gets a value and not
            // empty parentheses. GalleryIDList gets no such default.
            if (string.IsNullOrEmpty(CategoryIDList))
            {
                CategoryIDList = "0";
            }
            GalleryIDList = ToSafeIdList(GalleryIDList);
            CategoryIDList = ToSafeIdList(CategoryIDList);
            using (SqlConnection cn = ConnectionManager.GetDBConnection())
            {
                // The localized table is joined only so results can be filtered by locale. Title
                // and Description are read from GravityGalleries itself. Category columns are
                // renamed with AS so they don't clash with the gallery's own Title and
                // Description.
                SqlCommand cmd = new SqlCommand("SELECT " + objectQual + "GravityGalleries.GalleryID, " +
                    "GravityGalleries.Title, " +
                    "GravityGalleries.Description, " +
                    "GravityGalleries.DateCreated, " +
                    "GravityGalleries.DateLastModified, " +
                    "GravityGalleries.NumberOfViews, " +
                    "GravityGalleries.CategoryID, " +
                    ConnectionManager.TableCategories + ".Title AS CategoryTitle, " +
                    ConnectionManager.TableCategories + ".Description AS CategoryDescription, " +
                    "GravityPictures.PictureID, " +
                    "GravityPictures.UploaderUserID, " +
                    "GravityPictures.FileName, " +
                    "GravityPictures.Title AS ImageTitle, " +
                    "GravityPictures.Description AS ImageDescription, " +
                    "GravityPictures.ThumbURL, " +
                    "GravityPictures.MediaType, " +
                    "GravityPictures.ShortEmbedUrl, " +
                    "GravityPictures.ViewerThumb, " +
                    "GravityPictures.Info, " +
                    "GravityPictures.StartupImage, " +
                    "GravityPictures.HiResVersion, " +
                    "GravityPictures.JournalId, " +
                    "GravityPictures.RatingCount, " +
                    "GravityPictures.RatingValue, " +
                    "GravityPictures.DateUploaded " +
                    "FROM " + objectQual + "GravityGalleries LEFT JOIN " + objectQual + "GravityGalleriesLocalized ON GravityGalleries.GalleryID = GravityGalleriesLocalized.GalleryID LEFT JOIN " + objectQual + "GravityPictures ON  GravityPictures.GalleryID = GravityGalleries.GalleryID " +
                    "LEFT JOIN " + objectQual + ConnectionManager.TableCategories + " ON " + ConnectionManager.TableCategories + ".CategoryID = GravityGalleries.CategoryID " +
                    "WHERE " + objectQual + "GravityGalleriesLocalized.locale = @locale AND  GravityGalleries.GalleryID IN (" + GalleryIDList + ") " +
                    "AND GravityGalleries.CategoryID IN(" + CategoryIDList + ")", cn);

                // This has the same locale parameter as the single-table loader, so both methods
                // filter language the same way.
                cmd.Parameters.Add("@locale", SqlDbType.NVarChar, 20).Value = localeCode;

                SqlDataReader dr = cmd.ExecuteReader();
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        GalleryInfo objInfo = new GalleryInfo();
                        // The gallery fields are read the same way as in
                        // LoadGalleriesFromGalleryIDList, except that the columns are taken from
                        // GravityGalleries.
                        objInfo.GalleryID = (int)dr["GalleryID"];
                        objInfo.Title = (string)dr["Title"];
                        objInfo.Description = (string)dr["Description"];
                        objInfo.DateCreated = (DateTime)dr["DateCreated"];
                        if (dr["DateLastModified"] != DBNull.Value)
                        {
                            objInfo.DateLastModified = (DateTime)dr["DateLastModified"];
                        }
                        objInfo.NumberOfViews = (int)dr["NumberOfViews"];
                        // A new CategoryInfo is built for every row. Two rows for the same gallery
                        // therefore get separate category objects with the same values.
                        CategoryInfo objCatInfo = new CategoryInfo();
                        objCatInfo.CategoryID = (int)dr["CategoryID"];
                        objCatInfo.Title = (string)dr["CategoryTitle"];
                        // The category title and description are cast without a DBNull check. A
                        // gallery whose category row is missing makes the LEFT JOIN return NULLs
                        // here.
                        objCatInfo.Description = (string)dr["CategoryDescription"];
                        objInfo.ParentCategory = objCatInfo;
                        GalleryMedia objMedia = new GalleryMedia();
                        // A NULL PictureID means the picture LEFT JOIN found nothing, so the
                        // gallery has no media. This branch fills the real media fields, and the
                        // else branch sets placeholders.
                        if (dr["PictureID"] != DBNull.Value)
                        {
                            objMedia.PictureID = (int)dr["PictureID"];
                            if (dr["UploaderUserID"] != DBNull.Value)
                            {
                                objMedia.UploaderUserID = (int)dr["UploaderUserID"];
                            }
                            else
                            {
                                // -1 marks media with no recorded uploader, so callers can tell it
                                // apart from a real user ID.
                                objMedia.UploaderUserID = -1;
                            }
                            // FileName is cast without a DBNull check, so it must be non-null
                            // whenever a picture row exists. The other optional columns after it
                            // keep their defaults when NULL.
                            objMedia.FileName = (string)dr["FileName"];
                            if (dr["ImageTitle"] != DBNull.Value)
                            {
                                objMedia.Title = (string)dr["ImageTitle"];
                            }
                            if (dr["ImageDescription"] != DBNull.Value)
                            {
                                objMedia.Description = (string)dr["ImageDescription"];
                            }
                            if (dr["ThumbURL"] != DBNull.Value)
                            {
                                objMedia.ThumbUrl = (string)dr["ThumbURL"];
                            }
                            if (dr["MediaType"] != DBNull.Value)
                            {
                                objMedia.MediaType = (string)dr["MediaType"];
                            }
                            if (dr["ShortEmbedUrl"] != DBNull.Value)
                            {
                                objMedia.ShortEmbedUrl = (string)dr["ShortEmbedUrl"];
                            }
                            if (dr["ViewerThumb"] != DBNull.Value)
                            {
                                objMedia.ViewerThumb = (string)dr["ViewerThumb"];
                            }
                            if (dr["Info"] != DBNull.Value)
                            {
                                objMedia.Info = (string)dr["Info"];
                            }
                            if (dr["StartupImage"] != DBNull.Value)
                            {
                                objMedia.StartupImage = (string)dr["StartupImage"];
                            }
                            if (dr["HiResVersion"] != DBNull.Value)
                            {
                                objMedia.HiResVersion = (string)dr["HiResVersion"];
                            }
                            if (dr["JournalId"] != DBNull.Value)
                            {
                                objMedia.JournalId = (int)dr["JournalId"];
                            }
                            if (dr["RatingCount"] != DBNull.Value)
                            {
                                objMedia.RatingCount = (int)dr["RatingCount"];
                            }
                            if (dr["RatingValue"] != DBNull.Value)
                            {
                                // RatingValue is cast to decimal, so the column must hold a SQL
                                // decimal or numeric type, or the cast fails.
                                objMedia.RatingValue = (decimal)dr["RatingValue"];
                            }
                            if (dr["DateUploaded"] != DBNull.Value)
                            {
                                objMedia.DateUploaded = (DateTime)dr["DateUploaded"];
                            }
                        }
                        else
                        {
                            // A gallery with no pictures still shows up once, with ID 0, the file
                            // name "Hidden.jpg" and the media type "HIDDEN", so callers always get
                            // a non-null GalleryImage.
                            objMedia.PictureID = 0;
                            objMedia.FileName = "Hidden.jpg";
                            objMedia.ThumbUrl = "Hidden.jpg";
                            objMedia.MediaType = "HIDDEN";
                        }
                        objInfo.GalleryImage = objMedia;
                        colGalleries.Add(objInfo);
                    }
                }
                cmd.Dispose();

            }

            // The list keeps the reader's row order. No ORDER BY is given, so the order is
            // whatever the database returns.
            return colGalleries;
        }

        /// <summary>
        /// Gets the number of gallery items being returned from a list of categoryIDs passed. used for pagination
        /// </summary>
        /// <param name="CategoryIDList">A comma-delimited list of category IDs</param>
        /// <returns>an int value of number of records returned</returns>
        public static int GetCountForGalleriesFromCatIDListCategories(string CategoryIDList)
        {
            // This counts picture rows, not galleries, because the paging it supports works on
            // individual items.
            string objectQual = ConnectionManager.GetObjectQualifier();
            int ReturnVal = 0;
            // The category list is passed through ToSafeIdList for the same reason as in the
            // loaders. Unlike LoadGalleriesFromGalleryIDAndCategoryIDList, an empty list gets no
            // "0" default here.
            CategoryIDList = ToSafeIdList(CategoryIDList);

            using (SqlConnection cn = ConnectionManager.GetDBConnection())
            {
                // The condition PictureID IS NOT NULL removes the rows the RIGHT JOINs add for
                // galleries or categories without pictures. MediaType <> 'Blog' also drops rows
                // whose MediaType is NULL, because that comparison is unknown in SQL. Example: for
                // categories "3,5", where category 3 has four non-Blog pictures and category 5 has
                // two, the result is 6.
                SqlCommand cmd = new SqlCommand("SELECT COUNT(*) FROM " + objectQual + "GravityPictures " +
                                                "RIGHT JOIN " + objectQual + "GravityGalleries ON GravityPictures.GalleryID=GravityGalleries.GalleryID " +
                                                "RIGHT JOIN GravityCategories ON GravityGalleries.CategoryId=GravityCategories.CategoryID " +
                                                "WHERE GravityCategories.CategoryID IN (" + CategoryIDList + ") AND GravityPictures.PictureID IS NOT NULL AND GravityPictures.MediaType <> 'Blog' ", cn);
                object result = cmd.ExecuteScalar();
                // The result is checked for null and DBNull, so a missing scalar gives 0 instead
                // of an exception.
                if (result != null && result != DBNull.Value)
                {
                    // Convert.ToInt32 accepts any numeric type that the scalar comes back as.
                    ReturnVal = Convert.ToInt32(result);
                }
                cmd.Dispose();
            }

            return ReturnVal;
        }

        /// <summary>
        /// Increase the number of views the gallery has received, This is a simple tracker just to let the admin user know
        /// which galleries the public are popularly viewing, and the admin user can then add more picture to the gallery
        /// keeping it ahead of the game!
        /// </summary>
        /// <param name="GalleryID">The id of the galley to view</param>
        public static void IncreaseGalleryNumberOfViews(int GalleryID)
        {
            string objectQual = ConnectionManager.GetObjectQualifier();
            using (SqlConnection cn = ConnectionManager.GetDBConnection())
            {
                // The increment happens inside a single UPDATE statement, so the count is not read
                // into C# and written back. A GalleryID that doesn't exist changes no rows and
                // raises no error.
                SqlCommand cmd = new SqlCommand("UPDATE " + objectQual + "GravityGalleries SET NumberOfViews=NumberOfViews + 1 WHERE GalleryID=@GalleryID", cn);

                // The ID is a typed Int parameter, so no list cleaning is needed here.
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;

                cmd.ExecuteNonQuery();
            }
        }

        // Module Category Mapping

        /// <summary>
        /// Saves a given category to the module category mapping list
        /// </summary>
        /// <param name="ModuleID">The DNN module id</param>
        /// <param name="CategoryID">The category ID</param>
        public static void SaveModuleCategory(int ModuleID, int CategoryID)
        {
            string objectQual = ConnectionManager.GetObjectQualifier();
            using (SqlConnection cn = ConnectionManager.GetDBConnection())
            {
                // The code doesn't check whether the module already has this category, so what a
                // repeated call does depends on the table's constraints.
                SqlCommand cmd = new SqlCommand("INSERT INTO " + objectQual + "GravityModuleCategoryMap(ModuleID, CategoryID) VALUES(@ModuleID, @CategoryID)", cn);

                cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                cmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes all category mappings on a given module id, so the
        /// mappings of a module can be cleared out.
        /// </summary>
        /// <param name="ModuleID">The DNN module id</param>
        public static void DeleteModuleCategories(int ModuleID)
        {
            string objectQual = ConnectionManager.GetObjectQualifier();
            using (SqlConnection cn = ConnectionManager.GetDBConnection())
            {
                // Every mapping row for the module is removed, whatever its category. After this
                // call, SaveModuleCategory can rebuild the module's category set from nothing.
                SqlCommand cmd = new SqlCommand("DELETE FROM " + objectQual + "GravityModuleCategoryMap WHERE ModuleID=@ModuleID", cn);

                cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                // When the module has no mappings, the statement changes no rows and returns
                // normally.
                cmd.ExecuteNonQuery();
            }
        }
    }
}
