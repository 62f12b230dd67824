/*
 * Reads carousel gallery data from SQL Server through ADO.NET, with each public static method
 * opening its own connection from ConnectionManager, running one parameterized query and mapping
 * the rows by column name onto GalleryMedia, GalleryInfo or plain ID lists. Table names are built
 * by prefixing the object qualifier, and the methods share no state apart from the DotNetNuke data
 * cache used by LoadGalleryInfoByGalleryID. Media loading returns one entry per media-to-gallery
 * link, in the order produced by a ROW_NUMBER window. Gallery lookups filter on a locale code and
 * join through the category link table, so only galleries attached to a category are found.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Data.OleDb;



using DotNetNuke;

namespace LanraVex.Modules.LanraVexGallery.CarouselGallery
{
    /// <summary>
	/// Data access for the carousel gallery: loads media items and gallery
	/// information from the database.
	/// </summary>
    public partial class CarouselGalleryDataDB : System.Web.SessionState.IRequiresSessionState
    {
        /// <summary>
        /// Loads the media items belonging to a module's galleries, without checking view permissions.
        /// </summary>
        public static List<GalleryMedia> LoadMediaByModuleIDWithoutPermissions(int PortalID, int ModuleID, bool allgGlerries, ListItemsSortingTypes ListItemsSorting, SortingDirectionTypes ListItemsSortingDirection)
        {
            string ObjectQualifier = ConnectionManager.GetObjectQualifier();

            // Stays empty when the query finds no rows, so callers get an empty list rather than
            // null.
            List<GalleryMedia> MyPictures = new List<GalleryMedia>();

            // create and open our connection
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                // The window order uses the column named after the sorting enum value, except
                // PositionGroupByGallery, which sorts on the Position column. The direction enum
                // name follows it, and upload time descending breaks ties. Because the media table
                // is joined to the link and gallery tables, a media item linked to two galleries
                // yields two rows with different GalleryID values. The outer ORDER BY on RowNumber
                // keeps the returned rows in the same order as the numbering.
                string SQLString = "SELECT ROW_NUMBER() OVER (ORDER BY M.["
                    + (ListItemsSorting == ListItemsSortingTypes.PositionGroupByGallery ? 
                        System.Enum.GetName(typeof(ListItemsSortingTypes), ListItemsSortingTypes.Position)
                        : System.Enum.GetName(typeof(ListItemsSortingTypes), ListItemsSorting) )
                    + "] " + System.Enum.GetName(typeof(SortingDirectionTypes), ListItemsSortingDirection)
                    + ", M.[UploadDateAndTime] DESC) AS [RowNumber], M.*, GML.[GalleryID], GLR.[GalleryName] FROM [" + ObjectQualifier + "LanraVexGallery_Media] M "
                    + "INNER JOIN [" + ObjectQualifier + "LanraVexGallery_GalleryMediaLink] GML ON GML.[MediaID]=M.[MediaID] "
                    + "INNER JOIN [" + ObjectQualifier + "LanraVexGallery_Gallery] GLR ON GLR.[GalleryID]=GML.[GalleryID] "
                    + "WHERE (M.[DateUploaded] <= @todayDate) AND (M.[ModuleID]=@ModuleID)"
                    + (allgGlerries ? " ORDER BY [RowNumber]" : " AND (GLR.[IsModuleRoot]=@IsModuleRoot) ORDER BY [RowNumber]");

                // instantiate our SqlCommand
                SqlCommand myCommand = new SqlCommand(SQLString, myConnection);

                myCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                // The cutoff is the current UTC time, so items whose DateUploaded is later than
                // that are left out until that time passes.
                myCommand.Parameters.Add("@todayDate", SqlDbType.DateTime).Value = DateTime.UtcNow;
                // This parameter is always bound, but the query text uses it only when
                // allgGlerries is false. In that case the bound value is false, so only galleries
                // whose IsModuleRoot is 0 are returned. When allgGlerries is true, the gallery
                // table is not filtered at all.
                myCommand.Parameters.Add("@IsModuleRoot", SqlDbType.Bit).Value = allgGlerries;
                
                // A 1-based counter that runs alongside the reader. Since rows arrive ordered by
                // RowNumber, the third row read gets position 3, matching its RowNumber.
                int position = 1;
                // return our data
                SqlDataReader MyReader = myCommand.ExecuteReader();
                // With no rows the loop is skipped and the empty list is returned.
                if (MyReader.HasRows)
                {
                    // while there is data to be read...
                    while (MyReader.Read())
                    {
                        GalleryMedia picture = new GalleryMedia();

                        // MediaID, UserID, Url, ThumbUrl and MediaType are cast without a DBNull
                        // check, so a NULL in any of them throws InvalidCastException and ends the
                        // whole load. The other columns below are checked and keep the object's
                        // defaults when NULL.
                        picture.PictureID = (int)MyReader["MediaID"];
                        picture.UploaderUserID = (int)MyReader["UserID"];
                        picture.FileName = (string)MyReader["Url"];

                        if (MyReader["Title"] != System.DBNull.Value)
                        {
                            picture.Title = (string)MyReader["Title"];
                        }

                        if (MyReader["Description"] != System.DBNull.Value)
                        {
                            picture.Description = (string)MyReader["Description"];
                        }
                        picture.ThumbUrl = (string)MyReader["ThumbUrl"];
                        picture.MediaType = (string)MyReader["MediaType"];
                        
                        if (MyReader["GalleryID"] != System.DBNull.Value)
                        {
                            picture.GalleryID = (int)MyReader["GalleryID"];
                        }

                        if (MyReader["ShortEmbedUrl"] != System.DBNull.Value)
                        {
                            picture.ShortEmbedUrl = (string)MyReader["ShortEmbedUrl"];
                        }

                        if (MyReader["ViewerThumb"] != System.DBNull.Value)
                        {
                            picture.ViewerThumb = (string)MyReader["ViewerThumb"];
                        }

                        if (MyReader["Info"] != System.DBNull.Value)
                        {
                            picture.Info = (string)MyReader["Info"];
                        }

                        if (MyReader["StartupImage"] != System.DBNull.Value)
                        {
                            picture.StartupImage = (string)MyReader["StartupImage"];
                        }
                        
                        if (MyReader["HiResVersion"] != System.DBNull.Value)
                        {
                            picture.HiResVersion = (string)MyReader["HiResVersion"];
                        }

                        if (MyReader["JournalId"] != System.DBNull.Value)
                        {
                            picture.JournalId = (int)MyReader["JournalId"];
                        }

                        if (MyReader["RatingCount"] != System.DBNull.Value)
                        {
                            picture.RatingCount = (int)MyReader["RatingCount"];
                        }

                        if (MyReader["RatingValue"] != System.DBNull.Value)
                        {
                            // The direct cast needs the column to come back as a SQL decimal or
                            // numeric type; a float column would fail the unboxing cast.
                            picture.RatingValue = (decimal)MyReader["RatingValue"];
                        }

                        if (MyReader["DateUploaded"] != System.DBNull.Value)
                        {
                            picture.DateUploaded = (DateTime)MyReader["DateUploaded"];
                        }
                        // Only the presence of a value matters here: any non-NULL ThumbCreated
                        // value, whatever it is, marks the thumbnail as created.
                        if (MyReader["ThumbCreated"] != System.DBNull.Value)
                        {
                            picture.ThumbCreated = true;
                        }
                        else
                        {
                            picture.ThumbCreated = false;
                        }
                        if (MyReader["NumberOfViews"] != System.DBNull.Value)
                        {
                            picture.NumberOfViews = (int)MyReader["NumberOfViews"];
                        }

                        if (MyReader["NumberOfLikes"] != System.DBNull.Value)
                        {
                            picture.NumberOfLikes = (int)MyReader["NumberOfLikes"];
                        }

                        if (MyReader["NumberOfDownloads"] != System.DBNull.Value)
                        {
                            picture.NumberOfDownloads = (int)MyReader["NumberOfDownloads"];
                        }

                        // No user is known to this query, so every item is reported as not liked.
                        picture.LikedByThisUser = false;

                        if (MyReader["FileSize"] != System.DBNull.Value)
                        {
                            // The unboxing cast to long needs a bigint column; an int column would
                            // throw here.
                            picture.FileSize = (long)MyReader["FileSize"];
                        }
                        // Gives the item its place in the sorted result, e.g. 1, 2, 3 for the
                        // first three rows.
                        picture.RowLinePosition = position;

                        if (MyReader["GalleryName"] != System.DBNull.Value)
                        {
                            picture.GalleryName = (string)MyReader["GalleryName"];
                        }
                        
                        // finally add our media item to the return list
                        MyPictures.Add(picture);
                        position++;
                    }
                }

                myCommand.Dispose();
            }
            return MyPictures;
        }

        /// <summary>
        /// Loads the Module wide properties.
        /// </summary>
        public static GalleryInfo LoadModuleGalleryInfo(int ModuleID, string localeCode)
        {
            
            string ObjectQualifier = ConnectionManager.GetObjectQualifier();

            // If no row matches, this object is returned with its default field values rather than
            // null.
            GalleryInfo _galleryInfo = new GalleryInfo();
            // create and open our connection
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                // instantiate our SqlCommand
                SqlCommand myCommand = new SqlCommand("SELECT GLR.[GalleryID], C.[DisplayName] AS [CategoryName], C.[Path] AS [ParentPath], "
                    + "GLR.[GalleryName], GLR.[Description], GLR.[DateCreated], GLR.[DateLastModified], GLR.[NumberOfViews] "
                    + "FROM [" + ObjectQualifier + "LanraVexGallery_Gallery] GLR INNER JOIN [" + ObjectQualifier + "LanraVexGallery_CategoryGalleryLink] CATGLLNK "
                    + "ON CATGLLNK.[GalleryID]=GLR.[GalleryID] INNER JOIN [" + ObjectQualifier + "LanraVexGallery_Category] C ON CATGLLNK.[CategoryID]=C.[CategoryID] "
                    + "WHERE (GLR.[ModuleID] = @ModuleID) AND (LocaleCode = @LocaleCode)", myConnection);

                myCommand.Parameters.Add("@GalleryID", SqlDbType.Int).Value = 3;
                myCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                myCommand.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = localeCode;

                // return our data
                SqlDataReader MyReader = myCommand.ExecuteReader(CommandBehavior.SingleRow);
                // The reader was opened with CommandBehavior.SingleRow and the query has no ORDER
                // BY, so when a module has several matching galleries, which row fills the object
                // is not fixed.
                if (MyReader.HasRows)
                {
                    // while there is data to be read...
                    while (MyReader.Read())
                    {
                        _galleryInfo.GalleryID = (int)MyReader["GalleryID"];
                        _galleryInfo.Title = (string)MyReader["GalleryName"];
                        // Description is cast without a DBNull check, so a gallery with a NULL
                        // description throws here; only DateLastModified is allowed to be NULL.
                        _galleryInfo.Description = (string)MyReader["Description"];
                        _galleryInfo.DateCreated = (DateTime)MyReader["DateCreated"];
                        if (MyReader["DateLastModified"] != System.DBNull.Value)
                        {
                            _galleryInfo.DateLastModified = (DateTime)MyReader["DateLastModified"];
                        }
                        _galleryInfo.NumberOfViews = (int)MyReader["NumberOfViews"];
                    }
                }

                myCommand.Dispose();
            }
            // The connection is closed by the using block before this return; the caller gets a
            // detached object.
            return _galleryInfo;
        }


        /// <summary>
        /// Loads the properties of a gallery by its ID, using the cache when possible.
        /// </summary>
        public static GalleryInfo LoadGalleryInfoByGalleryID(int PortalID, int GalleryID, string localeCode, Boolean checkNews)
        {
            // The key includes the portal, gallery, locale and checkNews flag, so the variants
            // with and without news details are cached separately. For example, portal 0, gallery
            // 12, "en-US" and true gives LanraVexGallery_GalleryInfo_0_12_en-US_True.
            string cacheKey = String.Format("LanraVexGallery_GalleryInfo_{0}_{1}_{2}_{3}", PortalID, GalleryID, localeCode, checkNews);
            // A hit returns the stored object at once, with no database access. A miss returns
            // null and falls through to the query.
            GalleryInfo _galleryInfo = (GalleryInfo)DotNetNuke.Common.Utilities.DataCache.GetCache(cacheKey);

            if (_galleryInfo != null)
                return _galleryInfo;

            // The connection is not in a using block; the finally below disposes it whether the
            // query succeeds or throws.
            string ObjectQualifier = ConnectionManager.GetObjectQualifier();
            _galleryInfo = new GalleryInfo();

            // create and open our connection
            SqlConnection myConnection = ConnectionManager.GetDBConnection();

            try {
                // instantiate our SqlCommand
                SqlCommand myCommand = new SqlCommand("SELECT GLR.[GalleryID], GLR.[GalleryName], GLR.[Description], GLR.[DateCreated], GLR.[DateLastModified], GLR.[NumberOfViews], "
                + (checkNews ? "GLR.[NewsArticleID], NWS.[ArticleTitle], CAST(NWS.[TabID] AS nvarchar(20)) AS [TabId], " : "NULL AS [NewsArticleID], NULL AS [ArticleTitle], NULL AS [TabId], ")
                + "CATGLLNK.[CategoryID], GLRCAT.[DisplayName] AS [CategoryName], GLRCAT.[Description] AS [CategoryDescription], "
                + "GLR.[MediaToDisplay], "
                + "GLR.[UserID]"
                + " FROM [" + ObjectQualifier + "LanraVexGallery_Gallery] GLR "
                + "INNER JOIN [" + ObjectQualifier + "LanraVexGallery_CategoryGalleryLink] CATGLLNK"
                + " ON CATGLLNK.[GalleryID]=GLR.[GalleryID]"
                + " INNER JOIN [" + ObjectQualifier + "LanraVexGallery_Category] GLRCAT"
                + " ON CATGLLNK.[CategoryID]=GLRCAT.CategoryID"
                + (checkNews ? " LEFT JOIN [" + ObjectQualifier + "Articles] NWS ON NWS.[ArticleID]=GLR.[NewsArticleID]" : "")
                + " WHERE        (GLR.[GalleryID] = @GalleryID) AND (LocaleCode = @LocaleCode)", myConnection);
                

                myCommand.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                myCommand.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = localeCode;

                // return our data
                SqlDataReader MyReader = myCommand.ExecuteReader(CommandBehavior.SingleRow);
                // With no rows, ParentCategory and GalleryOwner are never assigned and keep their
                // defaults.
                if (MyReader.HasRows)
                {
                    // Created once outside the loop and attached after it, so with SingleRow the
                    // category of the row read is what the gallery gets.
                    CategoryInfo _parentCategory = new CategoryInfo();
                    // while there is data to be read...
                    while (MyReader.Read())
                    {
                        _galleryInfo.GalleryID = (int)MyReader["GalleryID"];
                        _galleryInfo.Title = (string)MyReader["GalleryName"];
                        _galleryInfo.Description = (string)MyReader["Description"];
                        _galleryInfo.DateCreated = (DateTime)MyReader["DateCreated"];
                        if (MyReader["DateLastModified"] != System.DBNull.Value)
                        {
                            _galleryInfo.DateLastModified = (DateTime)MyReader["DateLastModified"];
                        }
                        _galleryInfo.NumberOfViews = (int)MyReader["NumberOfViews"];

                        if (MyReader["NewsArticleID"] != System.DBNull.Value)
                        {
                            _galleryInfo.NewsArticleID = (int)MyReader["NewsArticleID"];
                        }

                        if (MyReader["ArticleTitle"] != System.DBNull.Value)
                        {
                            _galleryInfo.NewsArticleTitle = (string)MyReader["ArticleTitle"];
                        }

                        if (MyReader["TabId"] != System.DBNull.Value)
                        {
                            // Holds the article's TabID as text, e.g. a TabID of 57 is stored as
                            // "57".
                            _galleryInfo.NewsArticleTitleLink = (string)MyReader["TabId"];
                        }

                        _galleryInfo.MediaToDisplay = (int)MyReader["MediaToDisplay"];

                        _parentCategory.CategoryID = (int)MyReader["CategoryID"];
                        _parentCategory.Title = (string)MyReader["CategoryName"];
                        _parentCategory.Description = (string)MyReader["CategoryDescription"];

                        // A new author object is built for each row; its UserID stays at the
                        // default when the gallery's UserID is NULL.
                        GalleryAuthorInfo _galleryAuthor = new GalleryAuthorInfo();

                        if (MyReader["UserID"] != System.DBNull.Value)
                        {
                            _galleryAuthor.UserID = (int)MyReader["UserID"];
                        }

                        _galleryInfo.GalleryOwner = _galleryAuthor;
                    }
                    _galleryInfo.ParentCategory = _parentCategory;
                }

                myCommand.Dispose();
                // The command is disposed before the reader is closed; the finally then disposes
                // the connection.
                MyReader.Close();

                // Reached whether or not a row was found, so a gallery ID with no match also
                // caches an empty GalleryInfo. Later calls with the same key return that empty
                // object from the cache. If any step above throws, nothing is cached and the
                // exception propagates after the finally runs.
                CacheController.SetCache(cacheKey, _galleryInfo);
            }
            finally
            {
                if (myConnection != null)
                {
                    myConnection.Dispose();
                }
            }
            // Returned both for a cache miss that was just loaded and, via the early return, for a
            // cache hit.
            return _galleryInfo;
        }

        /// <summary>
        /// Loads the galleries for a specifc category.
        /// </summary>
        public static List<GalleryInfo> LoadCategryGalleries(int CategoryID, string localeCode)
        {
            string ObjectQualifier = ConnectionManager.GetObjectQualifier();

            // One GalleryInfo is added per matching row; with no matches the list is returned
            // empty.
            List<GalleryInfo> _galleryList = new List<GalleryInfo>();
            // create and open our connection
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                // instantiate our SqlCommand
                SqlCommand myCommand = new SqlCommand("SELECT GLR.[GalleryID], GLR.[GalleryName], GLR.[Description], GLR.[DateCreated], GLR.[DateLastModified], GLR.[NumberOfViews] " +
                "FROM [" + ObjectQualifier + "LanraVexGallery_Gallery] GLR " +
                "INNER JOIN [" + ObjectQualifier + "LanraVexGallery_CategoryGalleryLink] CATGLLNK " +
                "ON CATGLLNK.[GalleryID] = GLR.[GalleryID] " +
                "WHERE (CATGLLNK.[CategoryID] = @CategoryID) AND (LocaleCode = @LocaleCode)", myConnection);

                myCommand.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                // Galleries whose LocaleCode differs from this value are excluded even if they are
                // linked to the category.
                myCommand.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = localeCode;

                // return our data
                SqlDataReader MyReader = myCommand.ExecuteReader();
                if (MyReader.HasRows)
                {
                    // while there is data to be read...
                    while (MyReader.Read())
                    {
                        GalleryInfo _galleryInfo = new GalleryInfo();
                        _galleryInfo.GalleryID = (int)MyReader["GalleryID"];
                        _galleryInfo.Title = (string)MyReader["GalleryName"];
                        // As in the other gallery loaders, a NULL Description throws here; only
                        // DateLastModified is null-checked.
                        _galleryInfo.Description = (string)MyReader["Description"];
                        _galleryInfo.DateCreated = (DateTime)MyReader["DateCreated"];
                        if (MyReader["DateLastModified"] != System.DBNull.Value)
                        {
                            _galleryInfo.DateLastModified = (DateTime)MyReader["DateLastModified"];
                        }
                        _galleryInfo.NumberOfViews = (int)MyReader["NumberOfViews"];

                        _galleryList.Add(_galleryInfo);
                    }
                }

                myCommand.Dispose();
            }
            return _galleryList;
        }

        /// <summary>
        /// Loads the galleries whose IDs are in a comma separated list.
        /// </summary>
        public static List<GalleryInfo> LoadGalleriesByGalleryIDList(string IDList, string localeCode)
        {
            string ObjectQualifier = ConnectionManager.GetObjectQualifier();

            // Stays empty when no ID in the list matches a gallery with the requested locale.
            List<GalleryInfo> _galleryList = new List<GalleryInfo>();
            // create and open our connection
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                // instantiate our SqlCommand
                SqlCommand myCommand = new SqlCommand("SELECT GLR.[GalleryID], GLR.[GalleryName], GLR.[Description], GLR.[DateCreated], GLR.[DateLastModified], GLR.[NumberOfViews] " +
                "FROM [" + ObjectQualifier + "LanraVexGallery_Gallery] GLR " +
                "INNER JOIN [" + ObjectQualifier + "LanraVexGallery_CategoryGalleryLink] CATGLLNK " +
                "ON CATGLLNK.[GalleryID] = GLR.[GalleryID] " +
                "WHERE (GLR.[GalleryID] IN (SELECT Val from dbo.ParseString(@IDList,','))) AND (LocaleCode = @LocaleCode)", myConnection);

                // A size of -1 maps to nvarchar(max), so the length of the ID list is not limited
                // by the parameter.
                myCommand.Parameters.Add("@IDList", SqlDbType.NVarChar, -1).Value = IDList;
                myCommand.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = localeCode;

                // return our data
                SqlDataReader MyReader = myCommand.ExecuteReader();
                if (MyReader.HasRows)
                {
                    // while there is data to be read...
                    while (MyReader.Read())
                    {
                        // A new object per row, so duplicate rows from the join become separate
                        // list entries.
                        GalleryInfo _galleryInfo = new GalleryInfo();
                        _galleryInfo.GalleryID = (int)MyReader["GalleryID"];
                        _galleryInfo.Title = (string)MyReader["GalleryName"];
                        _galleryInfo.Description = (string)MyReader["Description"];
                        _galleryInfo.DateCreated = (DateTime)MyReader["DateCreated"];
                        if (MyReader["DateLastModified"] != System.DBNull.Value)
                        {
                            _galleryInfo.DateLastModified = (DateTime)MyReader["DateLastModified"];
                        }
                        _galleryInfo.NumberOfViews = (int)MyReader["NumberOfViews"];

                        _galleryList.Add(_galleryInfo);
                    }
                }

                myCommand.Dispose();
            }
            return _galleryList;
        }

        /// <summary>
        /// Loads the galleries that the logged in user can edit use by id
        /// </summary>
        public static List<int> LoadUserEditGalleriesByModuleByCategoryID(int CategoryID, int ModuleID, Boolean AllGalleries, int UserId)
        {
            // The qualifier is prefixed to the table names, as in the other queries in this class.
            string ObjectQualifier = ConnectionManager.GetObjectQualifier();

            // Holds only gallery IDs; empty when the user owns no matching gallery.
            List<int> GalleryList = new List<int>();
            // create and open our connection
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                // A gallery is returned only when it is linked to the category, belongs to the
                // module, is owned by the given user and has an IsModuleRoot value equal to the
                // AllGalleries flag.
                SqlCommand myCommand = new SqlCommand("SELECT GLR.GalleryID "
                    + "FROM [" + ObjectQualifier + "LanraVexGallery_Gallery] GLR INNER JOIN [" + ObjectQualifier + "LanraVexGallery_CategoryGalleryLink] CATGLLNK "
                    + "ON GLR.GalleryID=CATGLLNK.GalleryID where (CATGLLNK.CategoryID=@CategoryID)"
                    + "AND (GLR.ModuleID=@ModuleID) AND (GLR.UserID=@UserID) AND (IsModuleRoot=@IsModuleRoot)", myConnection);

                myCommand.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                myCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                myCommand.Parameters.Add("@UserID", SqlDbType.Int).Value = UserId;
                // The flag is compared directly with IsModuleRoot: true selects only root
                // galleries and false only non-root ones, never both.
                myCommand.Parameters.Add("@IsModuleRoot", SqlDbType.Bit).Value = AllGalleries;

                // return our data
                SqlDataReader MyReader = myCommand.ExecuteReader();
                if (MyReader.HasRows)
                {
                    // while there is data to be read...
                    while (MyReader.Read())
                    {

                        // GalleryID is read as a non-null int; each linked category row for the
                        // same gallery adds its ID once more.
                        GalleryList.Add((int)MyReader["GalleryID"]);
                    }
                }
                // Only the command is disposed explicitly; the reader and connection are released
                // when the using block disposes the connection.
                myCommand.Dispose();
            }
            return GalleryList;
        }


    }

}
