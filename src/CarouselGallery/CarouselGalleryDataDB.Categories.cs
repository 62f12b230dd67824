/*
 * Reads gallery categories and per-module thumbnail settings from the carousel gallery's SQL
 * Server tables and maps each row into CategoryInfo, GalleryMedia or GravityThumbInfo objects.
 * Each method builds its SQL text by prefixing table names with the object qualifier from
 * ConnectionManager. It then opens its own connection in a using block, binds most inputs as typed
 * parameters and walks a SqlDataReader row by row. The methods share no fields. The only state
 * that lasts across calls is the DataCache entry that LoadCategoryInfo writes, keyed on portal,
 * category and locale. The list-returning methods and the single-category loaders return an empty
 * list or a default object, never null, when nothing matches.
 */
using System;
using System.Collections.Generic;

using System.Data;
using System.Data.SqlClient;
using System.Web.SessionState;
using DotNetNuke.Common.Utilities;

namespace LanraVex.Modules.LanraVexGallery.CarouselGallery
{
    public partial class CarouselGalleryDataDB : IRequiresSessionState
    {
        #region Methods

        /// <summary>
        /// Returns one page of the portal's active categories, highest CategoryID first, each
        /// joined to its localization for localeCode and to its cover picture. ROW_NUMBER starts
        /// counting at 1, so startRowIndex is a 1-based position. For example, startRowIndex 11
        /// with maximumRows 10 selects the eleventh through twentieth categories.
        /// </summary>
        public static List<CategoryInfo> LoadPortalCategorieswithPagging(int PortalID, int startRowIndex, int maximumRows, string localeCode)
        {
            string databaseName = ConnectionManager.GetObjectQualifier();

            List<CategoryInfo> Categories = new List<CategoryInfo>();

            // {0} is the object qualifier and {1} the category table. Numbering happens inside the
            // derived table, so row numbers count only this portal's active categories before any
            // join. Both joins are outer joins, so a category with no translation or no picture
            // still appears on the page.
            const string sqlQuery = "select * from (select * ,ROW_NUMBER() OVER (ORDER BY CategoryID DESC) AS Row from {0}{1} WHERE PortalID = @PortalID AND IsActive=1) AS tbl left outer join {0}[{0}CarouselGalleryCategoryLocalization] on {0}[{0}CarouselGalleryCategoryLocalization].BaseCategoryID = tbl.CategoryID AND CultureCode=@LocaleCode left outer join [{0}CarouselGallery] on tbl.CategoryImageID = [{0}CarouselGallery].PictureID WHERE tbl.Row BETWEEN @PageStart AND @PageTill;";

            var sqlCmdText = string.Format(sqlQuery, databaseName,"[CarouselGalleryCategory]", "[CarouselGallery]");

            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                var command = new SqlCommand(sqlCmdText, myConnection);
                command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                command.Parameters.Add("@PageStart", SqlDbType.Int).Value = startRowIndex;
                // BETWEEN includes both ends, hence the minus one: start 11 with 10 rows gives
                // @PageTill 20, not 21.
                command.Parameters.Add("@PageTill", SqlDbType.Int).Value = startRowIndex + maximumRows - 1;
                command.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = localeCode;

                // ExecuteReader needs an open connection, so the connection from GetDBConnection
                // must already be open here.
                SqlDataReader Reader = command.ExecuteReader();
                if (Reader.HasRows)
                {
                    while (Reader.Read())
                    {
                        var currentCategory = new CategoryInfo();

                        currentCategory.CategoryID = (int)Reader["CategoryID"];

                        // The joined row holds several columns named Title and Description, and
                        // reading by name returns the first match. Here that is the category
                        // table's column, because tbl's columns come first in the select list.
                        currentCategory.Title = (string)Reader["Title"];
                        currentCategory.Description = (string)Reader["Description"];

                        var image = new GalleryMedia();
                        //Check if Image is enabled or not
                        if (Reader["PictureID"] != DBNull.Value)
                        {
                            // A non-null PictureID means the outer join found the category's cover
                            // picture. UploaderUserID, FileName, ThumbUrl and MediaType are cast
                            // without a null check, so those columns must be filled for every
                            // picture row.
                            image.PictureID = (int)Reader["PictureID"];
                            image.UploaderUserID = (int)Reader["UploaderUserID"];
                            image.FileName = (string)Reader["FileName"];
                            if (Reader["Title"] != DBNull.Value)
                            {
                                image.Title = (string)Reader["Title"];
                            }

                            if (Reader["Description"] != DBNull.Value)
                            {
                                image.Description = (string)Reader["Description"];
                            }

                            image.ThumbUrl = (string)Reader["ThumbUrl"];
                            image.MediaType = (string)Reader["MediaType"];
                            if (Reader["ShortEmbedUrl"] != DBNull.Value)
                            {
                                image.ShortEmbedUrl = (string)Reader["ShortEmbedUrl"];
                            }
                            if (Reader["ViewerThumb"] != DBNull.Value)
                            {
                                image.ViewerThumb = (string)Reader["ViewerThumb"];
                            }
                            if (Reader["Info"] != DBNull.Value)
                            {
                                image.Info = (string)Reader["Info"];
                            }

                            if (Reader["StartupImage"] != DBNull.Value)
                            {
                                image.StartupImage = (string)Reader["StartupImage"];
                            }
                            if (Reader["HiResVersion"] != DBNull.Value)
                            {
                                image.HiResVersion = (string)Reader["HiResVersion"];
                            }
                            // Rating and upload fields are optional; when the column is null the
                            // property keeps its default value.
                            if (Reader["RatingCount"] != DBNull.Value)
                            {
                                image.RatingCount = (int)Reader["RatingCount"];
                            }
                            if (Reader["RatingValue"] != DBNull.Value)
                            {
                                image.RatingValue = (decimal)Reader["RatingValue"];
                            }

                            if (Reader["DateUploaded"] != DBNull.Value)
                            {
                                image.DateUploaded = (DateTime)Reader["DateUploaded"];
                            }
                        }
                        else
                        {
                            //If image is disabled for the category
                            image.PictureID = 0;
                            image.FileName = "";
                            image.ThumbUrl = "";
                            image.MediaType = "image";
                        }

                        // Every category gets an image object, either the joined picture or a
                        // placeholder with PictureID 0, empty FileName and ThumbUrl, and MediaType
                        // image. Callers can therefore read CatetoryImage without a null check.
                        currentCategory.CatetoryImage = image;
                        Categories.Add(currentCategory);
                    }
                }

                command.Dispose();
            }

            // When the page is past the last category the reader has no rows and the empty list is
            // returned.
            return Categories;
        }

        /// <summary>
        /// Loads the active categories whose IDs appear in a comma-separated string, localized for
        /// localeCode and joined to their cover pictures. Results come back ordered by CategoryID
        /// descending, not in the order the IDs were given.
        /// </summary>
        public static List<CategoryInfo> GetCategoresbyBycategoryIDList(String categoryIDList, string localeCode)
        {
            string databaseName = ConnectionManager.GetObjectQualifier();

            List<CategoryInfo> Categories = new List<CategoryInfo>();

            var categoryIDs = new List<int>();
            // Each part is trimmed and kept only if it parses as an int. For example, " 3, x ,7"
            // yields 3 and 7, and the x is dropped without error.
            if (!string.IsNullOrEmpty(categoryIDList))
            {
                foreach (string idPart in categoryIDList.Split(','))
                {
                    int parsedID;
                    if (int.TryParse(idPart.Trim(), out parsedID))
                    {
                        categoryIDs.Add(parsedID);
                    }
                }
            }
            // Null, empty or wholly non-numeric input returns the empty list before any connection
            // is opened, so the IN clause is never empty.
            if (categoryIDs.Count == 0)
            {
                return Categories;
            }
            // The IN list is rebuilt from the parsed integers, so only digits, minus signs and
            // commas from the caller reach the SQL text. A repeated ID still matches its category
            // once, because IN tests membership.
            string safeIDList = string.Join(",", categoryIDs);

            // The same three-way outer join as the paged query is used, without row numbering, so
            // the first Title and Description columns again belong to the category table.
            string SqlString = "SELECT " + databaseName + "[CarouselGalleryCategory].*, " + databaseName + "[CarouselGalleryCategoryLocalization].*, " + databaseName + "[CarouselGallery].* FROM " + databaseName + "[CarouselGalleryCategory] LEFT OUTER JOIN " + databaseName + "[CarouselGalleryCategoryLocalization] ON " + databaseName + "[CarouselGalleryCategoryLocalization].BaseCategoryID = " + databaseName + "[CarouselGalleryCategory].CategoryID AND CultureCode=@LocaleCode LEFT OUTER JOIN " + databaseName + "[CarouselGallery] ON " + databaseName + "[CarouselGalleryCategory].CategoryImageID = " + databaseName + "[CarouselGallery].PictureID WHERE [" + databaseName + "CarouselGalleryCategory].[CategoryID] IN (" + safeIDList + ") AND [" + databaseName + "CarouselGalleryCategory].IsActive=1 ORDER BY [" + databaseName + "CarouselGalleryCategory].CategoryID DESC";
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand command = new SqlCommand(SqlString, myConnection);

                SqlDataAdapter adapter = new SqlDataAdapter(command);
                command.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = localeCode;

                // The mapping below mirrors LoadPortalCategorieswithPagging line for line, so a
                // change to the row layout needs the same change in both methods.
                SqlDataReader Reader = command.ExecuteReader();
                if (Reader.HasRows)
                {
                    while (Reader.Read())
                    {
                        var currentCategory = new CategoryInfo();

                        currentCategory.CategoryID = (int)Reader["CategoryID"];

                        currentCategory.Title = (string)Reader["Title"];
                        currentCategory.Description = (string)Reader["Description"];

                        var image = new GalleryMedia();
                        //Check if Image is enabled or not
                        if (Reader["PictureID"] != DBNull.Value)
                        {
                            image.PictureID = (int)Reader["PictureID"];
                            image.UploaderUserID = (int)Reader["UploaderUserID"];
                            image.FileName = (string)Reader["FileName"];
                            if (Reader["Title"] != DBNull.Value)
                            {
                                image.Title = (string)Reader["Title"];
                            }

                            if (Reader["Description"] != DBNull.Value)
                            {
                                image.Description = (string)Reader["Description"];
                            }

                            image.ThumbUrl = (string)Reader["ThumbUrl"];
                            image.MediaType = (string)Reader["MediaType"];
                            if (Reader["ShortEmbedUrl"] != DBNull.Value)
                            {
                                image.ShortEmbedUrl = (string)Reader["ShortEmbedUrl"];
                            }
                            if (Reader["ViewerThumb"] != DBNull.Value)
                            {
                                image.ViewerThumb = (string)Reader["ViewerThumb"];
                            }
                            if (Reader["Info"] != DBNull.Value)
                            {
                                image.Info = (string)Reader["Info"];
                            }

                            if (Reader["StartupImage"] != DBNull.Value)
                            {
                                image.StartupImage = (string)Reader["StartupImage"];
                            }
                            if (Reader["HiResVersion"] != DBNull.Value)
                            {
                                image.HiResVersion = (string)Reader["HiResVersion"];
                            }
                            if (Reader["RatingCount"] != DBNull.Value)
                            {
                                image.RatingCount = (int)Reader["RatingCount"];
                            }
                            if (Reader["RatingValue"] != DBNull.Value)
                            {
                                image.RatingValue = (decimal)Reader["RatingValue"];
                            }

                            if (Reader["DateUploaded"] != DBNull.Value)
                            {
                                image.DateUploaded = (DateTime)Reader["DateUploaded"];
                            }
                        }
                        else
                        {
                            //If image is disabled for the category
                            image.PictureID = 0;
                            image.FileName = "";
                            image.ThumbUrl = "";
                            image.MediaType = "image";
                        }

                        // Unmatched pictures get the same placeholder as in the paged loader:
                        // PictureID 0 and MediaType image.
                        currentCategory.CatetoryImage = image;
                        Categories.Add(currentCategory);
                    }
                }

                command.Dispose();
            }

            return Categories;
        }

        /// <summary>
        /// Returns one category's title, description, view-all flag and gallery count for a locale,
        /// cached per portal, category and locale. PortalID appears only in the cache key; the
        /// query filters by CategoryID alone.
        /// </summary>
        public static CategoryInfo LoadCategoryInfo(int PortalID, int CategoryID,string localeCode)
        {
            // For portal 0, category 5 and locale en-US the key is
            // Carousel_CategoryInfo_0_5_en-US.
            string cacheKey = string.Format("Carousel_CategoryInfo_{0}_{1}_{2}", PortalID, CategoryID,localeCode);
            var catinfo = (CategoryInfo)DataCache.GetCache(cacheKey);

            // A cache hit returns the stored object itself, with no database round trip.
            if (catinfo != null)
                return catinfo;

            string databaseName = ConnectionManager.GetObjectQualifier();

            catinfo = new CategoryInfo();

            // The CultureCode test is in the WHERE clause rather than the join condition. So a
            // category with no localization row for this locale returns no row, and the result
            // keeps its default field values.
            string SqlString = "SELECT " + databaseName + "[CarouselGalleryCategory].*,  " + databaseName + "[CarouselGalleryCategoryLocalization].* FROM " + databaseName + "[CarouselGalleryCategory] LEFT OUTER JOIN " + databaseName + "[CarouselGalleryCategoryLocalization] ON " + databaseName + "[CarouselGalleryCategoryLocalization].BaseCategoryID = " + databaseName + "[CarouselGalleryCategory].CategoryID WHERE " + databaseName + "[CarouselGalleryCategory].CategoryID = @CatagoryID AND " + databaseName + "[CarouselGalleryCategoryLocalization].CultureCode = @LocaleCode;";
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand command = new SqlCommand(SqlString, myConnection);
                command.Parameters.Add("@CatagoryID", SqlDbType.Int).Value = CategoryID;
                command.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = localeCode;

                // SingleRow limits the reader to the first row, so the while loop below runs at
                // most once.
                SqlDataReader Reader = command.ExecuteReader(CommandBehavior.SingleRow);
                if (Reader.HasRows)
                {
                    while (Reader.Read())
                    {
                        catinfo.CategoryID = (int)Reader["CategoryID"];

                        catinfo.Title = (string)Reader["Title"];
                        catinfo.Description = (string)Reader["Description"];
                        // ViewAllEnabled and GalleriesToDisplay are cast directly, so a matched
                        // row must have both filled.
                        catinfo.ViewAll = (bool)Reader["ViewAllEnabled"];
                        catinfo.GalleriesToDisplay = (int)Reader["GalleriesToDisplay"];
                    }
                }

                command.Dispose();

                // The object is cached whether or not a row was found, so a default CategoryInfo
                // for an unknown category is also served from cache on later calls with the same
                // key.
                CacheController.SetCache(cacheKey, catinfo);
            }


            return catinfo;
        }

        /// <summary>
        /// Looks up a category by exact title within a portal and locale, with no caching. As in
        /// LoadCategoryInfo, the locale filter in WHERE drops categories that lack that
        /// translation. A miss returns a new CategoryInfo with default fields rather than null, and
        /// GalleriesToDisplay is not read here.
        /// </summary>
        public static CategoryInfo LoadCategoryInfoByName(string CategoryName, string localeCode,int PortalID)
        {
            string databaseName = ConnectionManager.GetObjectQualifier();

            var catinfo = new CategoryInfo();

            string SqlString = "SELECT " + databaseName + "[CarouselGalleryCategory].*,  " + databaseName + "[CarouselGalleryCategoryLocalization].* FROM " + databaseName + "[CarouselGalleryCategory] LEFT OUTER JOIN " + databaseName + "[CarouselGalleryCategoryLocalization] ON " + databaseName + "[CarouselGalleryCategoryLocalization].BaseCategoryID = " + databaseName + "[CarouselGalleryCategory].CategoryID WHERE PortalID=@PortalID AND " + databaseName + "[CarouselGalleryCategory].Title = @Title AND " + databaseName + "[CarouselGalleryCategoryLocalization].CultureCode=@LocaleCode";
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand command = new SqlCommand(SqlString, myConnection);
                command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                // The title is bound as NVarChar(200), so a longer name is truncated to 200
                // characters before the comparison.
                command.Parameters.Add("@Title", SqlDbType.NVarChar, 200).Value = CategoryName;
                command.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = localeCode;

                // If several categories in the portal share the title, SingleRow keeps only
                // whichever row the server returns first.
                SqlDataReader Reader = command.ExecuteReader(CommandBehavior.SingleRow);
                if (Reader.HasRows)
                {
                    while (Reader.Read())
                    {
                        catinfo.CategoryID = (int)Reader["CategoryID"];

                        catinfo.Title = (string)Reader["Title"];
                        catinfo.Description = (string)Reader["Description"];
                        catinfo.ViewAll = (bool)Reader["ViewAllEnabled"];
                    }
                }

                command.Dispose();
            }


            return catinfo;
        }

        /// <summary>
        /// Returns the portal's categories titled Random Images, Latest Images, Latest Events or
        /// Bottom Random. The four selects are combined with UNION, which removes duplicate rows
        /// and guarantees no order, so callers should match on Title rather than position. IsActive
        /// and localization are not checked, and only CategoryID, Title and Description are filled.
        /// </summary>
        public static List<CategoryInfo> LoadCommunityModeCategories(int PortalID)
        {
            string databaseName = ConnectionManager.GetObjectQualifier();
            var catinfo = new List<CategoryInfo>();
            string SqlString = "SELECT " + databaseName + "CarouselGalleryCategory.* FROM " + databaseName + "[CarouselGalleryCategory] WHERE PortalID=@PortalID and Title='Random Images' " +
                               "Union " +
                               "SELECT " + databaseName + "[CarouselGalleryCategory].* FROM " + databaseName + "[CarouselGalleryCategory] WHERE PortalID=@PortalID and Title='Latest Images' " +
                               "Union " +
                               "SELECT " + databaseName + "[CarouselGalleryCategory].* FROM " + databaseName + "[CarouselGalleryCategory] WHERE PortalID=@PortalID and Title='Latest Events' " +
                               "Union " +
                               "SELECT " + databaseName + "[CarouselGalleryCategory].* FROM " + databaseName + "[CarouselGalleryCategory] WHERE PortalID=@PortalID and Title='Bottom Random'";
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                var command = new SqlCommand(SqlString, myConnection);
                // One parameter serves all four selects, because every @PortalID reference in the
                // text binds to the same value.
                command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                var Reader = command.ExecuteReader();

                if (Reader.HasRows)
                {
                    while (Reader.Read())
                    {
                        var catinfocur = new CategoryInfo();

                        catinfocur.CategoryID = (int)Reader["CategoryID"];

                        catinfocur.Title = (string)Reader["Title"];
                        catinfocur.Description = (string)Reader["Description"];

                        catinfo.Add(catinfocur);
                    }
                }

                command.Dispose();
            }
            return catinfo;
        }

        /// <summary>
        /// Lists the pictures attached to a module, together with that module's Width, Height and
        /// Resize settings for each picture. The query is written as an outer join from the picture
        /// table, but ModuleID is tested in WHERE. So only pictures that have a module row for this
        /// ModuleID are returned.
        /// </summary>
        public static List<GravityThumbInfo> LoadModuleGravityThumbInfo(int ModuleID)
        {
            string databaseName = ConnectionManager.GetObjectQualifier();

            var thumbinfo = new List<GravityThumbInfo>();

            string SqlString = "SELECT " + databaseName + "CarouselGallery.PictureID, " + databaseName + "CarouselGalleryModule.Width, " + databaseName + "CarouselGalleryModule.Height, " + databaseName + "CarouselGalleryModule.Resize, " + databaseName + "CarouselGallery.MediaType, " + databaseName + "CarouselGallery.FileName, " + databaseName + "CarouselGallery.ThumbURL FROM " + databaseName + "CarouselGallery LEFT OUTER JOIN " + databaseName + "CarouselGalleryModule ON " + databaseName + "CarouselGalleryModule.PictureID = " + databaseName + "CarouselGallery.PictureID WHERE ModuleID=@ModuleID";
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand command = new SqlCommand(SqlString, myConnection);
                command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;

                SqlDataReader Reader = command.ExecuteReader();

                if (Reader.HasRows)
                {
                    while (Reader.Read())
                    {
                        // If mapping a row throws, for example on a column of an unexpected type,
                        // that row is skipped and reading continues, so the list can be shorter
                        // than the result set.
                        try
                        {
                            var thumbinfocur = new GravityThumbInfo();

                            // Null numeric columns leave the GravityThumbInfo defaults in place
                            // instead of throwing on the cast.
                            if (Reader["PictureID"] != DBNull.Value)
                            {
                                thumbinfocur.PictureID = (int)Reader["PictureID"];
                            }
                            if (Reader["Width"] != DBNull.Value)
                            {
                                thumbinfocur.Width = (int)Reader["Width"];
                            }
                            if (Reader["Height"] != DBNull.Value)
                            {
                                thumbinfocur.Height = (int)Reader["Height"];
                            }
                            if (Reader["Resize"] != DBNull.Value)
                            {
                                // Resize holds the enum's underlying integer and is unboxed
                                // directly to ResizeMethods.
                                thumbinfocur.Resizing = (ResizeMethods)Reader["Resize"];
                            }

                            // Convert.ToString turns DBNull into an empty string, so these three
                            // fields are never null, even when the picture columns are null.
                            thumbinfocur.MediaType = Convert.ToString(Reader["MediaType"]);
                            thumbinfocur.FileName = Convert.ToString(Reader["FileName"]);
                            thumbinfocur.ThumbUrl = Convert.ToString(Reader["ThumbURL"]);

                            thumbinfo.Add(thumbinfocur);
                        }
                        catch
                        {
                        }
                    }
                }

                command.Dispose();
            }

            return thumbinfo;
        }

        /// <summary>
        /// Uses the same mapping as LoadModuleGravityThumbInfo, but the query starts from the
        /// module table and also filters by PortalID. A module row whose picture is missing from
        /// the gallery table therefore still produces an entry, with empty FileName, MediaType and
        /// ThumbUrl.
        /// </summary>
        public static List<GravityThumbInfo> LoadOtherModuleGravityThumbInfo(int ModuleID, int PortalID)
        {
            string databaseName = ConnectionManager.GetObjectQualifier();

            var thumbinfo = new List<GravityThumbInfo>();

            // CarouselGalleryModule.* supplies PictureID, Width, Height and Resize. Only FileName,
            // MediaType and ThumbURL are taken from the picture table.
            string SqlString = "SELECT " + databaseName + "CarouselGalleryModule.*, " + databaseName + "CarouselGallery.FileName, " + databaseName + "CarouselGallery.MediaType, " + databaseName + "CarouselGallery.ThumbURL FROM " + databaseName + "CarouselGalleryModule LEFT OUTER JOIN " + databaseName + "CarouselGallery ON " + databaseName + "CarouselGalleryModule.PictureID = " + databaseName + "CarouselGallery.PictureID WHERE ModuleID=@ModuleID AND PortalID=@PortalID";
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand command = new SqlCommand(SqlString, myConnection);
                command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;

                SqlDataReader Reader = command.ExecuteReader();

                if (Reader.HasRows)
                {
                    while (Reader.Read())
                    {
                        try
                        {
                            var thumbinfocur = new GravityThumbInfo();

                            if (Reader["PictureID"] != DBNull.Value)
                            {
                                thumbinfocur.PictureID = (int)Reader["PictureID"];
                            }
                            if (Reader["Width"] != DBNull.Value)
                            {
                                thumbinfocur.Width = (int)Reader["Width"];
                            }
                            if (Reader["Height"] != DBNull.Value)
                            {
                                thumbinfocur.Height = (int)Reader["Height"];
                            }
                            if (Reader["Resize"] != DBNull.Value)
                            {
                                thumbinfocur.Resizing = (ResizeMethods)Reader["Resize"];
                            }
                            thumbinfocur.MediaType = Convert.ToString(Reader["MediaType"]);
                            thumbinfocur.FileName = Convert.ToString(Reader["FileName"]);
                            thumbinfocur.ThumbUrl = Convert.ToString(Reader["ThumbURL"]);

                            // Entries keep reader order; the query has no ORDER BY, so that order
                            // is whatever the server returns.
                            thumbinfo.Add(thumbinfocur);
                        }
                        catch
                        {
                        }
                    }
                }

                command.Dispose();
            }

            return thumbinfo;
        }

        #endregion
    }
}
