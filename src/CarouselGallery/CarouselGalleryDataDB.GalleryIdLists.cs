/*
 * Reads and updates gallery rows in SQL Server through plain ADO.NET. It loads visible galleries
 * picked by comma-separated ID text, counts visible galleries in a set of categories, bumps a
 * gallery's view counter and writes module-to-category link rows. Every method takes a connection
 * from ConnectionManager inside a using block and prefixes each table name with the object
 * qualifier. Single values are bound as typed parameters. ID lists are instead passed through
 * SanitizeIDList and spliced into IN clauses as text, so that helper must run on any list before
 * it reaches SQL.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Globalization;
using System.Linq;

namespace LanraVex.Modules.LanraVexGallery.CarouselGallery
{
    public partial class CarouselGalleryDataDB : System.Web.SessionState.IRequiresSessionState
    {
        #region GalleryInfo

        /// <summary>
        /// Returns visible galleries (HideGallery = 0) whose IDs appear in GalleryIDList, ordered
        /// by NumberOfViews from most to fewest. IDs with no matching row are simply absent. An
        /// empty or wholly unparsable list becomes "-1", so only a gallery with ID -1 could match.
        /// Only basic gallery fields are filled; ParentCategory and GalleryImage keep their
        /// GalleryInfo defaults.
        /// </summary>
        public static List<GalleryInfo> LoadGalleriesFromGalleryIDList(string GalleryIDList, string localeCode)
        {
            // The qualifier is used both as the table prefix and inside the LocalResourceFile
            // string literals, so localized-text rows are keyed by the prefixed table name.
            string strObjectQualifier = ConnectionManager.GetObjectQualifier();
            List<GalleryInfo> results = new List<GalleryInfo>();

            using (SqlConnection cn = ConnectionManager.GetDBConnection())
            {
                // The LEFT OUTER JOINs keep a gallery even when its category, media, uploader or
                // localized text is missing. The four LocalizedText aliases each fetch one field
                // for the requested culture by matching LocalResourceFile and ItemID. Category and
                // media Title/Description are aliased, so dr["Title"] and dr["Description"] below
                // are the gallery's own columns from Gallery.*.
                SqlCommand cmd = new SqlCommand("SELECT " + strObjectQualifier + "lanravexgallery_Gallery.*, " + strObjectQualifier + "users.DisplayName, " + strObjectQualifier + "lanravexgallery_Category.CategoryID AS Expr4, " + strObjectQualifier + "lanravexgallery_Category.Title AS Expr5, " + strObjectQualifier + "lanravexgallery_Category.Description AS Expr6, " + strObjectQualifier + "lanravexgallery_Media.MediaID, " + strObjectQualifier + "lanravexgallery_Media.UploaderUserID, " + strObjectQualifier + "lanravexgallery_Media.FileName, " + strObjectQualifier + "lanravexgallery_Media.Title AS MediaTitle, " + strObjectQualifier + "lanravexgallery_Media.Description AS MediaDescription, " + strObjectQualifier + "lanravexgallery_Media.ThumbUrl, " + strObjectQualifier + "lanravexgallery_Media.MediaType, " + strObjectQualifier + "lanravexgallery_Media.ShortEmbedUrl, " + strObjectQualifier + "lanravexgallery_Media.ViewerThumb, " + strObjectQualifier + "lanravexgallery_Media.Info, " + strObjectQualifier + "lanravexgallery_Media.StartupImage, " + strObjectQualifier + "lanravexgallery_Media.HiResVersion, " + strObjectQualifier + "lanravexgallery_Media.JournalId, " + strObjectQualifier + "lanravexgallery_Media.RatingCount, " + strObjectQualifier + "lanravexgallery_Media.RatingValue, " + strObjectQualifier + "lanravexgallery_Media.DateUploaded, culture.Text AS CatTitle, culture1.Text AS CatDescription, culture2.Text AS GalleryTitle, culture3.Text AS GalleryDesription FROM " + strObjectQualifier + "lanravexgallery_Gallery LEFT OUTER JOIN " + strObjectQualifier + "lanravexgallery_Category ON " + strObjectQualifier + "lanravexgallery_Gallery.ParentCategoryID = " + strObjectQualifier + "lanravexgallery_Category.CategoryID LEFT OUTER JOIN " + strObjectQualifier + "lanravexgallery_Media ON " + strObjectQualifier + "lanravexgallery_Gallery.MediaID = " + strObjectQualifier + "lanravexgallery_Media.MediaID LEFT OUTER JOIN " + strObjectQualifier + "users ON " + strObjectQualifier + "lanravexgallery_Media.UploaderUserID = " + strObjectQualifier + "users.UserID LEFT OUTER JOIN [" + strObjectQualifier + "LanraVexGallery_LocalizedText] as [culture] ON culture.[CultureCode] = @CultureCode AND culture.[LocalResourceFile] = '" + strObjectQualifier + "lanravexgallery_Category: Title' AND " + strObjectQualifier + "lanravexgallery_Category.[CategoryID] = culture.[ItemID] LEFT OUTER JOIN [" + strObjectQualifier + "LanraVexGallery_LocalizedText] as [culture1] ON culture1.[CultureCode] = @CultureCode AND culture1.[LocalResourceFile] = '" + strObjectQualifier + "lanravexgallery_Category: Description' AND " + strObjectQualifier + "lanravexgallery_Category.[CategoryID] = culture1.[ItemID] LEFT OUTER JOIN [" + strObjectQualifier + "LanraVexGallery_LocalizedText] as [culture2] ON culture2.[CultureCode] = @CultureCode AND culture2.[LocalResourceFile] = '" + strObjectQualifier + "lanravexgallery_Gallery: Title' AND " + strObjectQualifier + "lanravexgallery_Gallery.[GalleryID] = culture2.[ItemID] LEFT OUTER JOIN [" + strObjectQualifier + "LanraVexGallery_LocalizedText] as [culture3] ON culture3.[CultureCode] = @CultureCode AND culture3.[LocalResourceFile] = '" + strObjectQualifier + "lanravexgallery_Gallery: Description' AND " + strObjectQualifier + "lanravexgallery_Gallery.[GalleryID] = culture3.[ItemID] WHERE (" + strObjectQualifier + "lanravexgallery_Gallery.HideGallery = 0) AND (" + strObjectQualifier + "lanravexgallery_Gallery.[GalleryID] IN (" + SanitizeIDList(GalleryIDList) + ")) ORDER BY " + strObjectQualifier + "lanravexgallery_Gallery.NumberOfViews DESC", cn);
                // This single parameter serves all four culture joins.
                cmd.Parameters.Add("@CultureCode", System.Data.SqlDbType.NVarChar, 20).Value = localeCode;

                // No Open call appears before ExecuteReader, so GetDBConnection must hand back a
                // connection that is already open; otherwise ADO.NET throws here.
                SqlDataReader dr = cmd.ExecuteReader();
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        GalleryInfo o = new GalleryInfo();

                        // These direct casts throw InvalidCastException on NULL, so GalleryID,
                        // Title, Description, DateCreated and NumberOfViews must be non-null in
                        // every matched row.
                        o.GalleryID = (int)dr["GalleryID"];
                        o.Title = (string)dr["Title"];
                        o.Description = (string)dr["Description"];
                        o.DateCreated = (DateTime)dr["DateCreated"];
                        // Only DateLastModified may be NULL; in that case it keeps whatever
                        // default GalleryInfo gives it.
                        if (dr["DateLastModified"] != System.DBNull.Value)
                        {
                            o.DateLastModified = (DateTime)dr["DateLastModified"];
                        }
                        o.NumberOfViews = (int)dr["NumberOfViews"];
                        results.Add(o);
                    }
                }
                cmd.Dispose();
            }
            return results;
        }


        /// <summary>
        /// Works like LoadGalleriesFromGalleryIDList but also requires ParentCategoryID to be in
        /// CategoryIDList. It fills each gallery's parent category and cover media from the joined
        /// columns. The query has no ORDER BY, so the order of the results is whatever SQL Server
        /// returns.
        /// </summary>
        public static List<GalleryInfo> LoadGalleriesFromGalleryIDAndCategoryIDList(string GalleryIDList, string CategoryIDList, string localeCode)
        {
            string strObjectQualifier = ConnectionManager.GetObjectQualifier();
            List<GalleryInfo> results = new List<GalleryInfo>();

            // A null or empty category list is turned into "-1", so the category condition stays
            // in the query and matches only ParentCategoryID -1.
            if (String.IsNullOrEmpty(CategoryIDList))
            {
                CategoryIDList = "-1";
            }

            using (SqlConnection cn = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("SELECT " + strObjectQualifier + "lanravexgallery_Gallery.*, " + strObjectQualifier + "users.DisplayName, " + strObjectQualifier + "lanravexgallery_Category.CategoryID AS Expr4, " + strObjectQualifier + "lanravexgallery_Category.Title AS Expr5, " + strObjectQualifier + "lanravexgallery_Category.Description AS Expr6, " + strObjectQualifier + "lanravexgallery_Media.MediaID, " + strObjectQualifier + "lanravexgallery_Media.UploaderUserID, " + strObjectQualifier + "lanravexgallery_Media.FileName, " + strObjectQualifier + "lanravexgallery_Media.Title AS MediaTitle, " + strObjectQualifier + "lanravexgallery_Media.Description AS MediaDescription, " + strObjectQualifier + "lanravexgallery_Media.ThumbUrl, " + strObjectQualifier + "lanravexgallery_Media.MediaType, " + strObjectQualifier + "lanravexgallery_Media.ShortEmbedUrl, " + strObjectQualifier + "lanravexgallery_Media.ViewerThumb, " + strObjectQualifier + "lanravexgallery_Media.Info, " + strObjectQualifier + "lanravexgallery_Media.StartupImage, " + strObjectQualifier + "lanravexgallery_Media.HiResVersion, " + strObjectQualifier + "lanravexgallery_Media.JournalId, " + strObjectQualifier + "lanravexgallery_Media.RatingCount, " + strObjectQualifier + "lanravexgallery_Media.RatingValue, " + strObjectQualifier + "lanravexgallery_Media.DateUploaded, culture.Text AS CatTitle, culture1.Text AS CatDescription, culture2.Text AS GalleryTitle, culture3.Text AS GalleryDesription FROM " + strObjectQualifier + "lanravexgallery_Gallery LEFT OUTER JOIN " + strObjectQualifier + "lanravexgallery_Category ON " + strObjectQualifier + "lanravexgallery_Gallery.ParentCategoryID = " + strObjectQualifier + "lanravexgallery_Category.CategoryID LEFT OUTER JOIN " + strObjectQualifier + "lanravexgallery_Media ON " + strObjectQualifier + "lanravexgallery_Gallery.MediaID = " + strObjectQualifier + "lanravexgallery_Media.MediaID LEFT OUTER JOIN " + strObjectQualifier + "users ON " + strObjectQualifier + "lanravexgallery_Media.UploaderUserID = " + strObjectQualifier + "users.UserID LEFT OUTER JOIN [" + strObjectQualifier + "LanraVexGallery_LocalizedText] as [culture] ON culture.[CultureCode] = @CultureCode AND culture.[LocalResourceFile] = '" + strObjectQualifier + "lanravexgallery_Category: Title' AND " + strObjectQualifier + "lanravexgallery_Category.[CategoryID] = culture.[ItemID] LEFT OUTER JOIN [" + strObjectQualifier + "LanraVexGallery_LocalizedText] as [culture1] ON culture1.[CultureCode] = @CultureCode AND culture1.[LocalResourceFile] = '" + strObjectQualifier + "lanravexgallery_Category: Description' AND " + strObjectQualifier + "lanravexgallery_Category.[CategoryID] = culture1.[ItemID] LEFT OUTER JOIN [" + strObjectQualifier + "LanraVexGallery_LocalizedText] as [culture2] ON culture2.[CultureCode] = @CultureCode AND culture2.[LocalResourceFile] = '" + strObjectQualifier + "lanravexgallery_Gallery: Title' AND " + strObjectQualifier + "lanravexgallery_Gallery.[GalleryID] = culture2.[ItemID] LEFT OUTER JOIN [" + strObjectQualifier + "LanraVexGallery_LocalizedText] as [culture3] ON culture3.[CultureCode] = @CultureCode AND culture3.[LocalResourceFile] = '" + strObjectQualifier + "lanravexgallery_Gallery: Description' AND " + strObjectQualifier + "lanravexgallery_Gallery.[GalleryID] = culture3.[ItemID] WHERE (" + strObjectQualifier + "lanravexgallery_Gallery.HideGallery = 0) AND (" + strObjectQualifier + "lanravexgallery_Gallery.[GalleryID] IN (" + SanitizeIDList(GalleryIDList) + ")) AND (" + strObjectQualifier + "lanravexgallery_Gallery.ParentCategoryID IN (" + SanitizeIDList(CategoryIDList) + "))", cn);
                cmd.Parameters.Add("@CultureCode", System.Data.SqlDbType.NVarChar, 20).Value = localeCode;

                SqlDataReader dr = cmd.ExecuteReader();
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        // Gallery fields are mapped exactly as in LoadGalleriesFromGalleryIDList,
                        // with the same non-null requirements.
                        GalleryInfo g = new GalleryInfo();

                        g.GalleryID = (int)dr["GalleryID"];
                        g.Title = (string)dr["Title"];
                        g.Description = (string)dr["Description"];
                        g.DateCreated = (DateTime)dr["DateCreated"];
                        if (dr["DateLastModified"] != System.DBNull.Value)
                        {
                            g.DateLastModified = (DateTime)dr["DateLastModified"];
                        }
                        g.NumberOfViews = (int)dr["NumberOfViews"];

                        CategoryInfo cat = new CategoryInfo();
                        // Expr4, Expr5 and Expr6 come from a LEFT JOIN but are cast without a
                        // DBNull check. A gallery whose ParentCategoryID has no Category row
                        // therefore throws here instead of being skipped.
                        cat.CategoryID = (int)dr["Expr4"];
                        cat.Title = (string)dr["Expr5"];
                        cat.Description = (string)dr["Expr6"];

                        g.ParentCategory = cat;

                        GalleryMedia media = new GalleryMedia();

                        // MediaID is NULL when the gallery has no MediaID or its media row is
                        // missing. That case takes the else branch below.
                        if (dr["MediaID"] != System.DBNull.Value)
                        {
                            media.PictureID = (int)dr["MediaID"];
                            if (dr["UploaderUserID"] != System.DBNull.Value)
                            {
                                media.UploaderUserID = (int)dr["UploaderUserID"];
                            }
                            else
                            {
                                // -1 stands for "no uploader" when the media row has a NULL
                                // UploaderUserID or no users row was joined.
                                media.UploaderUserID = -1;
                            }
                            // FileName is cast unchecked, so it must be non-null whenever a media
                            // row exists.
                            media.FileName = (string)dr["FileName"];
                            if (dr["MediaTitle"] != System.DBNull.Value)
                            {
                                media.Title = (string)dr["MediaTitle"];
                            }
                            if (dr["MediaDescription"] != System.DBNull.Value)
                            {
                                media.Description = (string)dr["MediaDescription"];
                            }
                            if (dr["ThumbUrl"] != System.DBNull.Value)
                            {
                                media.ThumbUrl = (string)dr["ThumbUrl"];
                            }
                            if (dr["MediaType"] != System.DBNull.Value)
                            {
                                media.MediaType = (string)dr["MediaType"];
                            }
                            if (dr["ShortEmbedUrl"] != System.DBNull.Value)
                            {
                                media.ShortEmbedUrl = (string)dr["ShortEmbedUrl"];
                            }
                            if (dr["ViewerThumb"] != System.DBNull.Value)
                            {
                                media.ViewerThumb = (string)dr["ViewerThumb"];
                            }
                            if (dr["Info"] != System.DBNull.Value)
                            {
                                media.Info = (string)dr["Info"];
                            }
                            if (dr["StartupImage"] != System.DBNull.Value)
                            {
                                media.StartupImage = (string)dr["StartupImage"];
                            }
                            if (dr["HiResVersion"] != System.DBNull.Value)
                            {
                                media.HiResVersion = (string)dr["HiResVersion"];
                            }
                            if (dr["JournalId"] != System.DBNull.Value)
                            {
                                // JournalId is unboxed through int?, which works because the
                                // DBNull case has already been excluded.
                                media.JournalId = (int?)dr["JournalId"];
                            }
                            if (dr["RatingCount"] != System.DBNull.Value)
                            {
                                media.RatingCount = (int)dr["RatingCount"];
                            }
                            if (dr["RatingValue"] != System.DBNull.Value)
                            {
                                // Unboxing to decimal needs the column to arrive as System.Decimal
                                // (SQL decimal, numeric or money); any other numeric type throws
                                // InvalidCastException.
                                media.RatingValue = (decimal)dr["RatingValue"];
                            }
                            if (dr["DateUploaded"] != System.DBNull.Value)
                            {
                                media.DateUploaded = (DateTime)dr["DateUploaded"];
                            }
                        }
                        else
                        {
                            // With no media, callers get these fixed values instead of nulls:
                            // PictureID 0, FileName and ThumbUrl "0", MediaType "i". Code that
                            // tests for a missing image should compare against these values.
                            media.PictureID = 0;
                            media.FileName = "0";
                            media.ThumbUrl = "0";
                            media.MediaType = "i";
                        }
                        g.GalleryImage = media;
                        results.Add(g);
                    }
                }
                cmd.Dispose();
            }
            return results;
        }

        /// <summary>
        /// Counts visible galleries whose ParentCategoryID is in CategoryIDList. An empty or
        /// unparsable list becomes "-1" and counts only galleries in category -1.
        /// </summary>
        public static int GetCountForGalleriesFromCatIDListCategories(string CategoryIDList)
        {
            string strObjectQualifier = ConnectionManager.GetObjectQualifier();
            int count = 0;

            using (SqlConnection cn = ConnectionManager.GetDBConnection())
            {
                // The category IDs are spliced in only after SanitizeIDList has reduced them to
                // integers; no other parameters are used.
                SqlCommand cmd = new SqlCommand("SELECT     COUNT(*) AS Expr1 FROM  " + strObjectQualifier + "lanravexgallery_Gallery WHERE      (HideGallery = 0) AND (ParentCategoryID IN (" + SanitizeIDList(CategoryIDList) + "))", cn);

                // COUNT(*) returns one row even when nothing matches, so the result is normally 0
                // or more. The null/DBNull check keeps count at 0 if no value comes back.
                object countValue = cmd.ExecuteScalar();
                if (countValue != null && countValue != System.DBNull.Value)
                {
                    count = System.Convert.ToInt32(countValue);
                }
                cmd.Dispose();
            }
            return count;
        }

        /// <summary>
        /// Turns free comma-separated text into a list that contains only integers, for splicing
        /// into IN (...). Each part is trimmed and parsed with invariant culture, a leading sign is
        /// allowed, and parts that do not parse or overflow Int32 are dropped. Duplicates are kept.
        /// Example: " 3, 007,x,,-2,99999999999" gives "3,7,-2". If nothing survives, including for
        /// null or empty input, the result is "-1" so the IN list is never empty.
        /// </summary>
        private static string SanitizeIDList(string IDList)
        {
            List<string> ids = new List<string>();
            if (!String.IsNullOrEmpty(IDList))
            {
                foreach (string part in IDList.Split(','))
                {
                    int id;
                    if (int.TryParse(part.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
                    {
                        // Re-formatting the parsed int, rather than reusing the input text, means
                        // the output holds only digits and an optional minus sign; for example
                        // "+5" becomes "5".
                        ids.Add(id.ToString(CultureInfo.InvariantCulture));
                    }
                }
            }
            if (ids.Count == 0)
            {
                return "-1";
            }
            return String.Join(",", ids);
        }
        #endregion

        #region GalleryMisc
        /// <summary>
        /// Adds one to NumberOfViews in a single UPDATE, so the database applies the increment
        /// atomically and concurrent calls do not lose counts. An unknown GalleryID updates nothing
        /// and raises no error. Hidden galleries are counted too.
        /// </summary>
        public static void IncreaseGalleryNumberOfViews(int GalleryID)
        {
            string strObjectQualifier = ConnectionManager.GetObjectQualifier();

            using (SqlConnection cn = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("UPDATE " + strObjectQualifier + "lanravexgallery_Gallery SET NumberOfViews = NumberOfViews + 1 WHERE GalleryID = @GalleryID", cn);
                cmd.Parameters.Add("@GalleryID", System.Data.SqlDbType.Int).Value = GalleryID;
                cmd.ExecuteNonQuery();
            }
        }
        #endregion

        #region ModuleCategory
        /// <summary>
        /// Inserts one ModuleID/CategoryID link row. Nothing here checks for an existing identical
        /// row, so replacing a module's categories means calling DeleteModuleCategories first and
        /// then this once per category.
        /// </summary>
        public static void SaveModuleCategory(int ModuleID, int CategoryID)
        {
            string strObjectQualifier = ConnectionManager.GetObjectQualifier();

            using (SqlConnection cn = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("INSERT INTO " + strObjectQualifier + "lanravexgallery_ModuleCategories (ModuleID, CategoryID) VALUES (@ModuleID, @CategoryID)", cn);
                cmd.Parameters.Add("@ModuleID", System.Data.SqlDbType.Int).Value = ModuleID;
                cmd.Parameters.Add("@CategoryID", System.Data.SqlDbType.Int).Value = CategoryID;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Removes every category link for the module. Run it before saving a new set, because
        /// SaveModuleCategory only adds rows.
        /// </summary>
        public static void DeleteModuleCategories(int ModuleID)
        {
            string strObjectQualifier = ConnectionManager.GetObjectQualifier();

            using (SqlConnection cn = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("DELETE FROM " + strObjectQualifier + "lanravexgallery_ModuleCategories WHERE ModuleID = @ModuleID", cn);
                cmd.Parameters.Add("@ModuleID", System.Data.SqlDbType.Int).Value = ModuleID;
                cmd.ExecuteNonQuery();
            }
        }
        #endregion
    }
}
