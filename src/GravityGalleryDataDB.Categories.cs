/*
 * Reads gallery categories and their pictures from SQL Server for the LanraVexGallery module and
 * maps each result row onto CategoryInfo, GalleryMedia or GravityThumbInfo objects. Whenever a
 * method goes to the database, it gets the object qualifier and prefixes it to each cg_ table name
 * while building the SQL text. It then takes a connection from ConnectionManager inside a using
 * block, binds typed parameters for the values, and copies columns from a SqlDataReader onto new
 * objects. The two category listings that join pictures pair each category with one cover picture,
 * the row with the highest PictureID in that category. Only LoadCategoryInfo keeps state between
 * calls, through the DotNetNuke data cache keyed by portal, category and locale; the other methods
 * query the database on every call.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using DotNetNuke.Entities.Users;


using DotNetNuke.Common.Utilities;
using DotNetNuke.Security.Roles;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Data;
using DotNetNuke.Framework;
using ImageProcessor;
using System.ComponentModel;
using DotNetNuke.Framework.Providers;
using DotNetNuke.Entities.Modules;

namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// This Data Access Base Class holds all generic database methods. Put all generic database methods here
    /// </summary>
    public
    partial class GravityGalleryDataDB : System.Web.SessionState.IRequiresSessionState
    {
        //Begin getters-------------
        public static List<CategoryInfo> LoadPortalCategorieswithPagging(int PortalID, int startRowIndex, int maximumRows, string localeCode)
        {
            // Returns one page of the portal's categories in the given locale, each with its cover
            // picture. An inner query numbers the portal's categories that have a description in
            // localeCode with ROW_NUMBER ordered by CategoryID, and the outer query keeps the
            // numbers from startRowIndex to stopRowIndex. Numbering starts at 1, so startRowIndex
            // 11 with maximumRows 10 selects numbers 11 to 20, the second page of ten.
            string ObjectQualifier = ConnectionManager.GetObjectQualifier();
            List<CategoryInfo> categories = new List<CategoryInfo>();
            // The connection is disposed when the using block ends, even if reading throws; the
            // command's explicit Dispose further down runs only on the normal path.
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                // ObjectQualifier is pasted into the SQL text because SQL Server cannot take table
                // names as parameters. T2 holds, for each CategoryID in cg_Pictures, the one row
                // whose PictureID is the largest in that category. The picture filter runs after
                // the numbering, so a category without pictures still uses a row number and is
                // then dropped, and a page can hold fewer than maximumRows categories.
                SqlCommand myCommand = new SqlCommand("SELECT Categories.CategoryID, " +
                                                         ObjectQualifier + "cg_CategoryDescs.[Title] AS categoryTitle, " +
                                                         ObjectQualifier + "cg_CategoryDescs.[Description], " +
                                                         ObjectQualifier + "cg_Categories.PortalID, " +
                                                         "T2.PictureID, T2.FileName, T2.Title, T2.Description AS PictureDescription, T2.ThumbUrl, T2.MediaType, T2.UploaderUserID, T2.DateUploaded, T2.ShortEmbedUrl, T2.ViewerThumb, T2.Info, T2.StartupImage, T2.HiResVersion, T2.RatingCount, T2.RatingValue " +
                                                     "FROM " +
                                                         "(SELECT Categories.CategoryID, ROW_NUMBER() OVER(ORDER BY Categories.CategoryID ASC) AS Num, " + ObjectQualifier + "cg_CategoryDescs.[Title] AS CategoryTitle " +
                                                         "FROM " + ObjectQualifier + "cg_Categories AS Categories " +
                                                         "INNER JOIN " + ObjectQualifier + "cg_CategoryDescs ON Categories.CategoryID = " + ObjectQualifier + "cg_CategoryDescs.CategoryID " +
                                                         "WHERE " + ObjectQualifier + "cg_CategoryDescs.Locale = @localeCode AND Categories.PortalID = @PortalID )Categories " +
                                                     "INNER JOIN " + ObjectQualifier + "cg_Categories ON Categories.CategoryID = " + ObjectQualifier + "cg_Categories.CategoryID " +
                                                     "INNER JOIN " + ObjectQualifier + "cg_CategoryDescs ON " + ObjectQualifier + "cg_CategoryDescs.CategoryID = " + ObjectQualifier + "cg_Categories.CategoryID " +
                                                     "LEFT OUTER JOIN " + ObjectQualifier + "cg_Locales ON " + ObjectQualifier + "cg_Locales.LocaleID = " + ObjectQualifier + "cg_CategoryDescs.Locale " +
                                                     "LEFT OUTER JOIN (SELECT * FROM " + ObjectQualifier + "cg_Pictures WHERE PictureID IN (SELECT max(pictureID) FROM " + ObjectQualifier + "cg_Pictures GROUP BY CategoryID))T2 ON T2.CategoryID = " + ObjectQualifier + "cg_Categories.CategoryID " +
                                                     "WHERE " + ObjectQualifier + "cg_CategoryDescs.Locale = @localeCode AND " + ObjectQualifier + "cg_Categories.PortalID = @PortalID AND  T2.PictureID is not null AND num>=@startRowIndex AND num<=@stopRowIndex " +
                                                     "ORDER BY Categories.CategoryID", myConnection);
                myCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                myCommand.Parameters.Add("@startRowIndex", SqlDbType.Int).Value = startRowIndex;
                // Inclusive upper bound: startRowIndex 1 with maximumRows 25 gives 25, so the
                // range 1 to 25 holds exactly 25 numbers. A maximumRows of 0 makes the bound
                // smaller than the start, and no row matches.
                myCommand.Parameters.Add("@stopRowIndex", SqlDbType.Int).Value = (startRowIndex + maximumRows - 1);
                // The same locale value is matched in both the inner numbering query and the outer
                // query.
                myCommand.Parameters.Add("@localeCode", SqlDbType.NVarChar, 20).Value = localeCode;

                // Rows come back ordered by CategoryID, and the list keeps that order.
                SqlDataReader myReader = myCommand.ExecuteReader();

                // With no matching rows the loop is skipped and an empty list is returned, not
                // null.
                if (myReader.HasRows)
                {
                    while (myReader.Read())
                    {
                        CategoryInfo Item = new CategoryInfo();
                        // CategoryID, categoryTitle and Description are cast without a DBNull
                        // check, so a NULL in any of them throws InvalidCastException and the
                        // whole call fails.
                        Item.CategoryID = (int)myReader["CategoryID"];
                        Item.Title = (string)myReader["categoryTitle"];
                        // A lookup by name returns the first column with that name. Here that is
                        // the category's Description, as T2.Description is aliased PictureDescription.
                        Item.Description = (string)myReader["Description"];
                        GalleryMedia GalleryImage = new GalleryMedia();
                        // Each category gets its own GalleryMedia. When the row carries a picture
                        // its columns are copied, and optional columns left NULL keep the
                        // GalleryMedia defaults.
                        if (myReader["PictureID"] != System.DBNull.Value)
                        {
                            GalleryImage.PictureID = (int)myReader["PictureID"];
                            // UploaderUserID, FileName, ThumbUrl and MediaType are read without a
                            // DBNull check and must be non-null for every cover picture.
                            GalleryImage.UploaderUserID = (int)myReader["UploaderUserID"];
                            GalleryImage.FileName = (string)myReader["FileName"];
                            if (myReader["Title"] != System.DBNull.Value)
                            {
                                GalleryImage.Title = (string)myReader["Title"];
                            }
                            if (myReader["PictureDescription"] != System.DBNull.Value)
                            {
                                GalleryImage.Description = (string)myReader["PictureDescription"];
                            }
                            GalleryImage.ThumbUrl = (string)myReader["ThumbUrl"];
                            GalleryImage.MediaType = (string)myReader["MediaType"];
                            // The reader's indexer falls back to a case-insensitive match when no
                            // exact name exists, so shortEmbedURL, viewerThumb, info and
                            // startupImage find the differently cased columns selected from T2.
                            if (myReader["shortEmbedURL"] != System.DBNull.Value)
                            {
                                GalleryImage.ShortEmbedUrl = (string)myReader["shortEmbedURL"];
                            }

                            if (myReader["viewerThumb"] != System.DBNull.Value)
                            {
                                GalleryImage.ViewerThumb = (string)myReader["viewerThumb"];
                            }
                            if (myReader["info"] != System.DBNull.Value)
                            {
                                GalleryImage.Info = (string)myReader["info"];
                            }
                            if (myReader["startupImage"] != System.DBNull.Value)
                            {
                                GalleryImage.StartupImage = (string)myReader["startupImage"];
                            }
                            if (myReader["HiResVersion"] != System.DBNull.Value)
                            {
                                GalleryImage.HiResVersion = (string)myReader["HiResVersion"];
                            }
                            if (myReader["RatingCount"] != System.DBNull.Value)
                            {
                                GalleryImage.RatingCount = (int)myReader["RatingCount"];
                            }
                            if (myReader["RatingValue"] != System.DBNull.Value)
                            {
                                // RatingValue is unboxed as decimal, so the column must be a SQL
                                // decimal or numeric type; a float column would throw here.
                                GalleryImage.RatingValue = (decimal)myReader["RatingValue"];
                            }
                            if (myReader["DateUploaded"] != System.DBNull.Value)
                            {
                                GalleryImage.DateUploaded = (DateTime)myReader["DateUploaded"];
                            }

                        }
                        else
                        {
                            // Placeholder for a category with no picture: PictureID 0, with
                            // nophotos.gif as both file name and thumbnail.
                            GalleryImage.PictureID = 0;
                            GalleryImage.FileName = "nophotos.gif";
                            GalleryImage.ThumbUrl = "nophotos.gif";
                            GalleryImage.MediaType = "jpg";
                        }
                        Item.CatetoryImage = GalleryImage;
                        categories.Add(Item);
                    }
                }
                myCommand.Dispose();

            }
            return categories;
        }

        public static List<CategoryInfo> GetCategoresbyBycategoryIDList(string categoryIDList, string localeCode)
        {
            // Returns the categories whose IDs appear in a comma-separated list, in the given
            // locale, each with its cover picture. The result is ordered by CategoryID, not by the
            // order of the list.
            string ObjectQualifier = ConnectionManager.GetObjectQualifier();
            List<CategoryInfo> categories = new List<CategoryInfo>();
            List<string> safeCategoryIDs = new List<string>();
            // A null list is treated as empty. Each piece goes through int.TryParse and is written
            // back in invariant form, so only digits and an optional minus sign reach the SQL
            // text. For example "3, 7,x,12" becomes "3,7,12": the default integer style allows the
            // space before 7, and x is dropped.
            foreach (string categoryID in (categoryIDList ?? string.Empty).Split(','))
            {
                int parsedCategoryID;
                if (int.TryParse(categoryID, out parsedCategoryID))
                {
                    safeCategoryIDs.Add(parsedCategoryID.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            // Duplicates are kept, so "5,5" gives IN (5,5), which matches category 5 the same way
            // a single 5 does.
            string safeCategoryIDList = string.Join(",", safeCategoryIDs);
            // When nothing parses, the method returns the empty list before getting a connection,
            // since an empty IN () would be invalid SQL.
            if (safeCategoryIDs.Count == 0)
            {
                return categories;
            }
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                // The ID list is concatenated into the IN clause because one parameter cannot
                // stand for a list; it holds only the reformatted integers built above. As in the
                // paged query, T2 is each category's highest-numbered picture, and categories
                // without a picture are filtered out.
                SqlCommand myCommand = new SqlCommand("SELECT " +
                                                         ObjectQualifier + "cg_Categories.CategoryID, " +
                                                         ObjectQualifier + "cg_CategoryDescs.[Title] AS Title, " +
                                                         ObjectQualifier + "cg_CategoryDescs.[Description], " +
                                                         ObjectQualifier + "cg_Categories.PortalID, " +
                                                         "T2.PictureID, T2.FileName, T2.Title AS PictureTitle, T2.Description AS PictureDescription, T2.ThumbUrl, T2.MediaType, T2.UploaderUserID, T2.DateUploaded, T2.ShortEmbedUrl, T2.ViewerThumb, T2.Info, T2.StartupImage, T2.HiResVersion, T2.RatingCount, T2.RatingValue " +
                                                     "FROM " +
                                                         ObjectQualifier + "cg_Categories " +
                                                     "INNER JOIN " + ObjectQualifier + "cg_CategoryDescs ON " + ObjectQualifier + "cg_Categories.CategoryID = " + ObjectQualifier + "cg_CategoryDescs.CategoryID " +
                                                     "LEFT OUTER JOIN " + ObjectQualifier + "cg_Locales ON " + ObjectQualifier + "cg_Locales.LocaleID = " + ObjectQualifier + "cg_CategoryDescs.Locale " +
                                                     "LEFT OUTER JOIN (SELECT * FROM " + ObjectQualifier + "cg_Pictures WHERE PictureID IN (SELECT max(pictureID) FROM " + ObjectQualifier + "cg_Pictures GROUP BY CategoryID))T2 ON T2.CategoryID = " + ObjectQualifier + "cg_Categories.CategoryID " +
                                                     "WHERE " + ObjectQualifier + "cg_Categories.CategoryID IN (" + safeCategoryIDList + ") AND  " + ObjectQualifier + "cg_CategoryDescs.Locale = @localeCode AND T2.PictureID is not null " +
                                                     "ORDER BY " + ObjectQualifier + "cg_Categories.CategoryID", myConnection);
                SqlDataAdapter myAdapter = new SqlDataAdapter(myCommand);
                // Only the locale is passed as a parameter; the IDs are already part of the
                // command text.
                myCommand.Parameters.Add("@localeCode", SqlDbType.NVarChar, 20).Value = localeCode;

                // The ORDER BY decides the output order: a list of "12,3" yields category 3 before
                // category 12.
                SqlDataReader myReader = myCommand.ExecuteReader();

                if (myReader.HasRows)
                {
                    while (myReader.Read())
                    {
                        CategoryInfo Item = new CategoryInfo();
                        Item.CategoryID = (int)myReader["CategoryID"];
                        // The picture's Title and Description are aliased as PictureTitle and
                        // PictureDescription, so Title here is the category description's
                        // title.
                        Item.Title = (string)myReader["Title"];
                        Item.Description = (string)myReader["Description"];
                        GalleryMedia GalleryImage = new GalleryMedia();
                        if (myReader["PictureID"] != System.DBNull.Value)
                        {
                            GalleryImage.PictureID = (int)myReader["PictureID"];
                            GalleryImage.UploaderUserID = (int)myReader["UploaderUserID"];
                            GalleryImage.FileName = (string)myReader["FileName"];
                            // This query aliases the picture title as PictureTitle. The paged
                            // query instead reads the picture title through the bare Title column.
                            if (myReader["PictureTitle"] != System.DBNull.Value)
                            {
                                GalleryImage.Title = (string)myReader["PictureTitle"];
                            }
                            if (myReader["PictureDescription"] != System.DBNull.Value)
                            {
                                GalleryImage.Description = (string)myReader["PictureDescription"];
                            }
                            GalleryImage.ThumbUrl = (string)myReader["ThumbUrl"];
                            GalleryImage.MediaType = (string)myReader["MediaType"];
                            if (myReader["shortEmbedURL"] != System.DBNull.Value)
                            {
                                GalleryImage.ShortEmbedUrl = (string)myReader["shortEmbedURL"];
                            }

                            if (myReader["viewerThumb"] != System.DBNull.Value)
                            {
                                GalleryImage.ViewerThumb = (string)myReader["viewerThumb"];
                            }
                            if (myReader["info"] != System.DBNull.Value)
                            {
                                GalleryImage.Info = (string)myReader["info"];
                            }
                            if (myReader["startupImage"] != System.DBNull.Value)
                            {
                                GalleryImage.StartupImage = (string)myReader["startupImage"];
                            }
                            if (myReader["HiResVersion"] != System.DBNull.Value)
                            {
                                GalleryImage.HiResVersion = (string)myReader["HiResVersion"];
                            }
                            if (myReader["RatingCount"] != System.DBNull.Value)
                            {
                                GalleryImage.RatingCount = (int)myReader["RatingCount"];
                            }
                            if (myReader["RatingValue"] != System.DBNull.Value)
                            {
                                GalleryImage.RatingValue = (decimal)myReader["RatingValue"];
                            }
                            if (myReader["DateUploaded"] != System.DBNull.Value)
                            {
                                GalleryImage.DateUploaded = (DateTime)myReader["DateUploaded"];
                            }

                        }
                        else
                        {
                            GalleryImage.PictureID = 0;
                            GalleryImage.FileName = "nophotos.gif";
                            GalleryImage.ThumbUrl = "nophotos.gif";
                            GalleryImage.MediaType = "jpg";
                        }
                        Item.CatetoryImage = GalleryImage;
                        categories.Add(Item);
                    }
                }
                myCommand.Dispose();

            }
            return categories;
        }

        public static CategoryInfo LoadCategoryInfo(int PortalID, int CategoryID, string localeCode)
        {
            // Returns one category's title, description, ViewAll flag and GalleriesToDisplay in
            // the given locale, trying the DotNetNuke data cache first. The key joins portal,
            // category and locale: portal 0, category 12 and locale en-US give
            // OTM=0LanraVexGallery_Categories_12_en-US.
            string cacheKey = string.Format("OTM={0}LanraVexGallery_Categories_{1}_{2}", PortalID, CategoryID, localeCode);
            // The as-cast of a missing entry yields null; on a hit the cached object is returned
            // at once, without touching the database.
            CategoryInfo c = (LanraVex.Modules.LanraVexGallery.CategoryInfo)DotNetNuke.Common.Utilities.DataCache.GetCache(cacheKey);
            if (c != null)
            {
                return c;
            }
            string ObjectQualifier = ConnectionManager.GetObjectQualifier();
            c = new CategoryInfo();
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                // The query filters by CategoryID and locale only; PortalID takes part in the
                // cache key but not in the SQL.
                SqlCommand myCommand = new SqlCommand("SELECT c.CategoryID, " +
                                                            "d.Title AS Title, " +
                                                            "d.[Description], " +
                                                            "l.Locale, " +
                                                            "c.ViewAll, " +
                                                            "c.GalleriesToDisplay " +
                                                            "FROM " + ObjectQualifier + "cg_Categories as c " +
                                                            "INNER JOIN " + ObjectQualifier + "cg_CategoryDescs as d ON c.CategoryID = d.CategoryID " +
                                                            "LEFT OUTER JOIN " + ObjectQualifier + "cg_Locales as l ON l.LocaleID=d.Locale " +
                                                        "WHERE c.CategoryID = @CategoryID AND   d.Locale = @localeCode ", myConnection);
                myCommand.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                myCommand.Parameters.Add("@localeCode", SqlDbType.NVarChar, 20).Value = localeCode;

                // SingleRow limits the reader to at most one row, so the loop below runs once or
                // not at all.
                SqlDataReader myReader = myCommand.ExecuteReader(CommandBehavior.SingleRow);


                // With no match, c keeps CategoryInfo's default values and is still returned.
                if (myReader.HasRows)
                {
                    while (myReader.Read())
                    {
                        c.CategoryID = (int)myReader["CategoryID"];
                        c.Title = (string)myReader["Title"];
                        c.Description = (string)myReader["Description"];
                        // ViewAll is unboxed as bool and GalleriesToDisplay as int, so these must
                        // be bit and int columns without NULLs.
                        c.ViewAll = (bool)myReader["ViewAll"];
                        c.GalleriesToDisplay = (int)myReader["GalleriesToDisplay"];
                    }
                }
                myCommand.Dispose();
                // The object is passed to CacheController.SetCache under the same key whether or
                // not a row was found.
                CacheController.SetCache(cacheKey, c);
            }
            return c;
        }

        public static CategoryInfo LoadCategoryInfoByName(string CategoryName, string localeCode, int PortalID)
        {
            // Looks a category up by its exact title within a portal and locale. It reads the same
            // fields as LoadCategoryInfo except GalleriesToDisplay, and uses no cache.
            string ObjectQualifier = ConnectionManager.GetObjectQualifier();
            CategoryInfo c = new CategoryInfo();
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand myCommand = new SqlCommand("SELECT " + ObjectQualifier + "cg_Categories.CategoryID, " +
                                                            ObjectQualifier + "cg_CategoryDescs.[Title] AS Title, " +
                                                            ObjectQualifier + "cg_CategoryDescs.[Description], " +
                                                            ObjectQualifier + "cg_Locales.Locale, " +
                                                            ObjectQualifier + "cg_Categories.ViewAll " +
                                                        "FROM " +
                                                            ObjectQualifier + "cg_Categories " +
                                                        "INNER JOIN " + ObjectQualifier + "cg_CategoryDescs ON " + ObjectQualifier + "cg_Categories.CategoryID = " + ObjectQualifier + "cg_CategoryDescs.CategoryID " +
                                                        "LEFT OUTER JOIN " + ObjectQualifier + "cg_Locales ON " + ObjectQualifier + "cg_Locales.LocaleID = " + ObjectQualifier + "cg_CategoryDescs.Locale " +
                                                        "WHERE " + ObjectQualifier + "cg_Categories.PortalID = @PortalID AND  " + ObjectQualifier + "cg_CategoryDescs.Title = @CategoryName AND " + ObjectQualifier + "cg_CategoryDescs.Locale = @localeCode", myConnection);
                myCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                // The name is bound as NVarChar(200) and compared with = against
                // cg_CategoryDescs.Title.
                myCommand.Parameters.Add("@CategoryName", SqlDbType.NVarChar, 200).Value = CategoryName;
                myCommand.Parameters.Add("@localeCode", SqlDbType.NVarChar, 20).Value = localeCode;
                // SingleRow keeps only the first matching row. The query has no ORDER BY, so when
                // two categories share a title in one portal and locale, the server decides which
                // one is returned.
                SqlDataReader myReader = myCommand.ExecuteReader(CommandBehavior.SingleRow);


                // No match returns a CategoryInfo with default fields, not null, so a miss shows
                // only through those default values.
                if (myReader.HasRows)
                {
                    while (myReader.Read())
                    {
                        c.CategoryID = (int)myReader["CategoryID"];
                        c.Title = (string)myReader["Title"];
                        c.Description = (string)myReader["Description"];
                        c.ViewAll = (bool)myReader["ViewAll"];
                    }
                }
                myCommand.Dispose();
            }
            return c;
        }

        public static List<CategoryInfo> LoadCommunityModeCategories(int PortalID)
        {
            // Lists the portal's community-mode categories, those with CommunityMode = 1 and
            // GravityCategory = 0, ordered by CategoryID.
            string ObjectQualifier = ConnectionManager.GetObjectQualifier();
            List<CategoryInfo> categories = new List<CategoryInfo>();
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                // There is no locale filter, so a category with descriptions in three locales
                // yields three entries with the same CategoryID and different titles.
                SqlCommand myCommand = new SqlCommand("SELECT "
                                                            + ObjectQualifier + "cg_Categories.CategoryID, "
                                                            + ObjectQualifier + "cg_CategoryDescs.Title, "
                                                            + ObjectQualifier + "cg_CategoryDescs.[Description] "
                                                        + "FROM "
                                                            + ObjectQualifier + "cg_Categories "
                                                            + "INNER JOIN " + ObjectQualifier + "cg_CategoryDescs "
                                                            + "ON " + ObjectQualifier + "cg_Categories.CategoryID = " + ObjectQualifier + "cg_CategoryDescs.CategoryID "
                                                            + "LEFT OUTER JOIN " + ObjectQualifier + "cg_Locales "
                                                            + "ON " + ObjectQualifier + "cg_Locales.LocaleID = " + ObjectQualifier + "cg_CategoryDescs.Locale "
                                                            + "WHERE " + ObjectQualifier + "cg_Categories.GravityCategory = 0 "
                                                            + "AND " + ObjectQualifier + "cg_Categories.CommunityMode = 1 AND " + ObjectQualifier + "cg_Categories.PortalID = @PortalID "
                                                        + "ORDER BY " + ObjectQualifier + "cg_Categories.CategoryID", myConnection);
                myCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                // With no matching rows an empty list is returned.
                SqlDataReader myReader = myCommand.ExecuteReader();
                if (myReader.HasRows)
                {
                    while (myReader.Read())
                    {
                        // Only ID, title and description are set; the cover image and other fields
                        // keep their defaults.
                        CategoryInfo c = new CategoryInfo();
                        c.CategoryID = (int)myReader["CategoryID"];
                        c.Title = (string)myReader["Title"];
                        c.Description = (string)myReader["Description"];
                        categories.Add(c);
                    }
                }
                myCommand.Dispose();
            }
            return categories;
        }

        public static List<GravityThumbInfo> LoadModuleGravityThumbInfo(int ModuleID)
        {
            // Returns the pictures of the gravity categories (GravityCategory = 1) owned by one
            // module, as GravityThumbInfo objects ordered by PictureID.
            string ObjectQualifier = ConnectionManager.GetObjectQualifier();
            List<GravityThumbInfo> Thumbs = new List<GravityThumbInfo>();
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand myCommand = new SqlCommand("SELECT "
                                                            + ObjectQualifier + "cg_Pictures.PictureID, "
                                                            + ObjectQualifier + "cg_Pictures.Width, "
                                                            + ObjectQualifier + "cg_Pictures.Height, "
                                                            + ObjectQualifier + "cg_Pictures.Resizing, " + ObjectQualifier + "cg_Pictures.MediaType, "
                                                            + ObjectQualifier + "cg_Pictures.FileName, " + ObjectQualifier + "cg_Pictures.ThumbUrl "
                                                        + "FROM "
                                                            + ObjectQualifier + "cg_Categories "
                                                            + "INNER JOIN " + ObjectQualifier + "cg_Pictures "
                                                            + "ON " + ObjectQualifier + "cg_Categories.CategoryID = " + ObjectQualifier + "cg_Pictures.CategoryID "
                                                            + "WHERE " + ObjectQualifier + "cg_Categories.ModuleID = @ModuleID and " + ObjectQualifier + "cg_Categories.GravityCategory = 1 "
                                                        + "ORDER BY " + ObjectQualifier + "cg_Pictures.PictureID", myConnection);
                // ModuleID is the only parameter; the module's categories are not filtered by
                // portal.
                myCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                SqlDataReader myReader = myCommand.ExecuteReader();

                if (myReader.HasRows)
                {
                    while (myReader.Read())
                    {
                        // Each row is mapped inside its own try block. A row that throws, such as
                        // one whose Resizing value cannot be unboxed to ResizeMethods, is left
                        // out, and reading continues with the next row.
                        try
                        {
                            GravityThumbInfo Item = new GravityThumbInfo();

                            // PictureID, Width and Height are set only when not NULL; otherwise
                            // they keep GravityThumbInfo's defaults.
                            if (myReader["PictureID"] != System.DBNull.Value)
                            {
                                Item.PictureID = (int)myReader["PictureID"];
                            }

                            if (myReader["Width"] != System.DBNull.Value)
                            {
                                Item.Width = (int)myReader["Width"];
                            }

                            if (myReader["Height"] != System.DBNull.Value)
                            {
                                Item.Height = (int)myReader["Height"];
                            }

                            if (myReader["Resizing"] != System.DBNull.Value)
                            {
                                // The unboxing cast succeeds only when the column's .NET type
                                // matches the enum's underlying type; any other type throws and
                                // drops the row.
                                Item.Resizing = (ResizeMethods)myReader["Resizing"];
                            }
                            // Convert.ToString turns DBNull into an empty string, so these three
                            // fields are never null after this step.
                            Item.MediaType = System.Convert.ToString(myReader["MediaType"]);
                            Item.FileName = System.Convert.ToString(myReader["FileName"]);
                            Item.ThumbUrl = System.Convert.ToString(myReader["ThumbUrl"]);


                            Thumbs.Add(Item);
                        }
                        catch { }

                    }
                }
                myCommand.Dispose();
            }
            return Thumbs;
        }

        public static List<GravityThumbInfo> LoadOtherModuleGravityThumbInfo(int ModuleID, int PortalID)
        {
            // Same mapping as LoadModuleGravityThumbInfo, but for gravity categories in the same
            // portal that belong to any module other than ModuleID.
            string ObjectQualifier = ConnectionManager.GetObjectQualifier();
            List<GravityThumbInfo> Thumbs = new List<GravityThumbInfo>();
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                // ModuleID != @ModuleID also excludes categories whose ModuleID is NULL, because a
                // comparison with NULL is not true in SQL.
                SqlCommand myCommand = new SqlCommand("SELECT "
                                                            + ObjectQualifier + "cg_Pictures.PictureID, "
                                                            + ObjectQualifier + "cg_Pictures.Width, "
                                                            + ObjectQualifier + "cg_Pictures.Height, "
                                                            + ObjectQualifier + "cg_Pictures.Resizing, " + ObjectQualifier + "cg_Pictures.MediaType, "
                                                            + ObjectQualifier + "cg_Pictures.FileName, " + ObjectQualifier + "cg_Pictures.ThumbUrl "
                                                        + "FROM "
                                                            + ObjectQualifier + "cg_Categories "
                                                            + "INNER JOIN " + ObjectQualifier + "cg_Pictures "
                                                            + "ON " + ObjectQualifier + "cg_Categories.CategoryID = " + ObjectQualifier + "cg_Pictures.CategoryID "
                                                            + "WHERE " + ObjectQualifier + "cg_Categories.ModuleID != @ModuleID AND " + ObjectQualifier + "cg_Categories.PortalID=@PortalID and " + ObjectQualifier + "cg_Categories.GravityCategory = 1 "
                                                        + "ORDER BY " + ObjectQualifier + "cg_Pictures.PictureID", myConnection);
                myCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                myCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                SqlDataReader myReader = myCommand.ExecuteReader();

                if (myReader.HasRows)
                {
                    while (myReader.Read())
                    {
                        // As in LoadModuleGravityThumbInfo, a row that throws during mapping is
                        // skipped, so the list can be shorter than the query result.
                        try
                        {
                            GravityThumbInfo Item = new GravityThumbInfo();

                            if (myReader["PictureID"] != System.DBNull.Value)
                            {
                                Item.PictureID = (int)myReader["PictureID"];
                            }

                            if (myReader["Width"] != System.DBNull.Value)
                            {
                                Item.Width = (int)myReader["Width"];
                            }

                            if (myReader["Height"] != System.DBNull.Value)
                            {
                                Item.Height = (int)myReader["Height"];
                            }

                            if (myReader["Resizing"] != System.DBNull.Value)
                            {
                                Item.Resizing = (ResizeMethods)myReader["Resizing"];
                            }
                            Item.MediaType = System.Convert.ToString(myReader["MediaType"]);
                            Item.FileName = System.Convert.ToString(myReader["FileName"]);
                            Item.ThumbUrl = System.Convert.ToString(myReader["ThumbUrl"]);


                            Thumbs.Add(Item);
                        }
                        catch { }

                    }
                }
                myCommand.Dispose();
            }
            return Thumbs;
        }
    }
}
