/*
 * Static read methods load gallery media, gallery records and gallery ID lists from SQL Server,
 * turning each row into GalleryMedia, GalleryInfo or plain ints. Each method follows the same
 * path. It gets the object qualifier and a connection from ConnectionManager. It builds command
 * text with the qualifier joined into object names and puts values into SqlParameters. Then it
 * reads rows, copying columns that can be NULL only after a DBNull check.
 * LoadGalleryInfoByGalleryID is the only method that caches through DotNetNuke's DataCache and
 * CacheController; the others query the database on every call.
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using DotNetNuke;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities;
using DotNetNuke.Framework;


namespace LanraVex.Modules.LanraVexGallery
{
    public partial class GravityGalleryDataDB : System.Web.SessionState.IRequiresSessionState
    {
        /// <summary>
        /// Returns one GalleryMedia per row from the module's picture-list function, in the order
        /// the function returns them. No user is passed in, so nothing about the current viewer is
        /// read. Each item gets a 1-based RowLinePosition and a GalleryAuthorInfo filled from the
        /// uploader columns.
        /// </summary>
        public static List<GalleryMedia> LoadMediaByModuleIDWithoutPermissions(int PortalID, int ModuleID, int Width, int Height, ResizeMethods ResizeMethod, string localCode, bool AllGalleries, int NumberOfComments, ListItemsSortingTypes ListItemsSorting, SortingDirectionTypes ListItemsSortingDirection)
        {
            // The qualifier is joined into object names rather than passed as a parameter, because
            // SQL parameters can hold values but not table or function names.
            string ObjectQualifier = ConnectionManager.GetObjectQualifier();

            // The list is created before the query runs, so a query with no rows returns an empty
            // list, not null.
            List<GalleryMedia> lstMedia = new List<GalleryMedia>();
            using (SqlConnection dbConnection = ConnectionManager.GetDBConnection())
            {
                // Sort type and direction go into the text as enum names inside N'' literals.
                // PositionGroupByGallery is sent as Position, so grouping by gallery is not done
                // by this query. For the locale slot near the end, a null or empty localCode
                // becomes the literal N'en-US'. The first slot still receives @LocalCode either
                // way.
                string sCmd = "SELECT * FROM LanraVexGallery_SelectPictureList_National_w_ThumbQuality" + ObjectQualifier + "("
                    + "@LocalCode, @ModuleID, "
                    + "@width, @height, @ResizeMethod, "
                    + "@AllGalleries, N'"
                    + (ListItemsSorting == ListItemsSortingTypes.PositionGroupByGallery ? Enum.GetName(typeof(ListItemsSortingTypes), ListItemsSortingTypes.Position) : Enum.GetName(typeof(ListItemsSortingTypes), ListItemsSorting))
                    + "', N'"
                    + Enum.GetName(typeof(SortingDirectionTypes), ListItemsSortingDirection)
                    + "', N'" + ObjectQualifier + "LanraVexGallery_Pictures', "
                    + "N'" + ObjectQualifier + "LanraVexGallery_Categories', "
                    + "N'" + ObjectQualifier + "LanraVexGallery_CategoryLocalization', "
                    + (string.IsNullOrEmpty(localCode) ? "N'en-US'" : "@LocalCode")
                    + ", @RequestDate, "
                    + "N'" + ObjectQualifier + "LanraVexGallery_Comments', "
                    + "N'" + ObjectQualifier + "LanraVexGallery_Likes', "
                    + "N'" + ObjectQualifier + "LanraVexGallery_Ratings', "
                    + "N'" + ObjectQualifier + "Users'"
                    + ")";

                SqlCommand dbCmd = new SqlCommand(sCmd, dbConnection);

                // A null localCode is sent as DBNull. An empty string is sent as an empty string,
                // while the later slot has already switched to N'en-US'.
                dbCmd.Parameters.Add("@LocalCode", SqlDbType.NVarChar, 20).Value = (object)localCode ?? DBNull.Value;
                dbCmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                dbCmd.Parameters.Add("@width", SqlDbType.Int).Value = Width;
                dbCmd.Parameters.Add("@height", SqlDbType.Int).Value = Height;
                dbCmd.Parameters.Add("@ResizeMethod", SqlDbType.Int).Value = ResizeMethod;
                dbCmd.Parameters.Add("@AllGalleries", SqlDbType.Bit).Value = AllGalleries;
                // The request time is taken in UTC and captured once per call, so every row is
                // judged against the same instant.
                dbCmd.Parameters.Add("@RequestDate", SqlDbType.DateTime).Value = DateTime.UtcNow;

                // Row counter that starts at 1. The third row read gets RowLinePosition 3.
                int iRow = 1;
                SqlDataReader dr;
                // ExecuteReader throws unless the connection is already open, so GetDBConnection
                // has to return an open connection.
                dr = dbCmd.ExecuteReader();
                // With no rows the loop is skipped and the empty list is returned.
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        GalleryMedia oMedia = new GalleryMedia();
                        // Direct casts throw InvalidCastException on a NULL column. PictureID,
                        // UploaderUserID, FileName, ThumbUrl, MediaType and NumberOfComments must
                        // therefore be non-NULL in every row.
                        oMedia.PictureID = (int)dr["PictureID"];

                        oMedia.UploaderUserID = (int)dr["UploaderUserID"];
                        oMedia.FileName = (string)dr["FileName"];
                        if (dr["Title"] != DBNull.Value)
                        {
                            oMedia.Title = (string)dr["Title"];
                        }
                        if (dr["Description"] != DBNull.Value)
                        {
                            oMedia.Description = (string)dr["Description"];
                        }
                        if (dr["Subtitle"] != DBNull.Value)
                        {
                            oMedia.Subtitle = (string)dr["Subtitle"];
                        }
                        oMedia.ThumbUrl = (string)dr["ThumbUrl"];
                        oMedia.MediaType = (string)dr["MediaType"];


                        if (dr["GalleryID"] != DBNull.Value)
                        {
                            oMedia.GalleryID = (int)dr["GalleryID"];
                        }


                        if (dr["ShortEmbedUrl"] != DBNull.Value)
                        {
                            oMedia.ShortEmbedUrl = (string)dr["ShortEmbedUrl"];
                        }

                        if (dr["ViewerThumb"] != DBNull.Value)
                        {
                            oMedia.ViewerThumb = (string)dr["ViewerThumb"];
                        }
                        if (dr["Info"] != DBNull.Value)
                        {
                            oMedia.Info = (string)dr["Info"];
                        }
                        if (dr["StartupImage"] != DBNull.Value)
                        {
                            oMedia.StartupImage = (string)dr["StartupImage"];
                        }
                        if (dr["HiResVersion"] != DBNull.Value)
                        {
                            oMedia.HiResVersion = (string)dr["HiResVersion"];
                        }
                        if (dr["JournalId"] != DBNull.Value)
                        {
                            // Unboxing a boxed int to int? succeeds, so a non-NULL int column maps
                            // straight onto the nullable property.
                            oMedia.JournalId = (int?)dr["JournalId"];
                        }
                        if (dr["RatingCount"] != DBNull.Value)
                        {
                            oMedia.RatingCount = (int)dr["RatingCount"];
                        }
                        if (dr["RatingValue"] != DBNull.Value)
                        {
                            // Unboxing needs the exact stored type, so RatingValue must come back
                            // as SQL decimal. A float column would throw here.
                            oMedia.RatingValue = (decimal)dr["RatingValue"];
                        }
                        if (dr["DateUploaded"] != DBNull.Value)
                        {
                            oMedia.DateUploaded = (DateTime)dr["DateUploaded"];
                        }
                        // Only whether the column is NULL matters. Its value is never read.
                        if (dr["ThumbCreated"] != DBNull.Value)
                        {
                            oMedia.ThumbCreated = true;
                        }
                        else
                        {
                            oMedia.ThumbCreated = false;
                        }
                        if (dr["NumberOfViews"] != DBNull.Value)
                        {
                            oMedia.NumberOfViews = (int)dr["NumberOfViews"];
                        }
                        if (dr["NumberOfLikes"] != DBNull.Value)
                        {
                            oMedia.NumberOfLikes = (int)dr["NumberOfLikes"];
                        }
                        if (dr["NumberOfDownloads"] != DBNull.Value)
                        {
                            oMedia.NumberOfDownloads = (int)dr["NumberOfDownloads"];
                        }
                        // No user identity reaches this query, so the per-user like flag is set to
                        // false on every item.
                        oMedia.LikedByThisUser = false;

                        if (dr["FileSize"] != DBNull.Value)
                        {
                            // The cast needs a bigint column. An int FileSize would fail to unbox
                            // to long.
                            oMedia.FileSize = (long)dr["FileSize"];
                        }

                        oMedia.NumberOfComments = (int)dr["NumberOfComments"];

                        // Position in the returned order, not a database value. It depends on the
                        // sort options sent above.
                        oMedia.RowLinePosition = iRow;

                        if (dr["GalleryName"] != DBNull.Value)
                        {
                            oMedia.GalleryName = (string)dr["GalleryName"];
                        }
                        // A new author object is made per row, so items never share an uploader
                        // instance.
                        GalleryAuthorInfo ai = new GalleryAuthorInfo();
                        if (dr["UploaderUserID"] != DBNull.Value)
                        {
                            ai.UserID = (int)dr["UploaderUserID"];
                        }
                        else
                        {
                            ai.UserID = -1;
                        }
                        if (dr["UploaderEmail"] != DBNull.Value)
                        {
                            ai.Email = (string)dr["UploaderEmail"];
                        }
                        if (dr["UploaderDisplayName"] != DBNull.Value)
                        {
                            ai.DisplayName = (string)dr["UploaderDisplayName"];
                        }
                        else
                        {
                            // A missing display name becomes an empty string rather than null, so
                            // callers can use it without a null check.
                            ai.DisplayName = "";
                        }
                        oMedia.ItemUploader = ai;
                        lstMedia.Add(oMedia);
                        iRow++;
                    }
                }
                // Disposing the command does not close the reader. The connection's using block
                // disposes the connection when the method leaves.
                dbCmd.Dispose();
            }
            return lstMedia;
        }

        /// <summary>
        /// Reads at most one row of module gallery data for the given locale. If nothing matches,
        /// it returns a GalleryInfo holding only default values, never null.
        /// </summary>
        public static GalleryInfo LoadModuleGalleryInfo(int ModuleID, string localeCode)
        {

            string ObjectQualifier = ConnectionManager.GetObjectQualifier();

            GalleryInfo oGallery = new GalleryInfo();

            using (SqlConnection dbConnection = ConnectionManager.GetDBConnection())
            {
                // The object qualifier is joined into the function and table names as literals.
                // ModuleID and the locale are bound as parameters.
                SqlCommand dbCmd = new SqlCommand("LanraVexGallery_SelectCategories_OR_GalleryInfo_of_ModuleByLocale" + ObjectQualifier + "(" +
                                                                    "@GalleryID, " +
                                                                    "@ModuleID, " +
                                                                    "N'" + ObjectQualifier + "LanraVexGallery_Categories', " +
                                                                    "N'" + ObjectQualifier + "LanraVexGallery_CategoryLocalization', " +
                                                                    "@LocaleCode)", dbConnection);

                dbCmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = 3;
                dbCmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                dbCmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = localeCode;
                SqlDataReader dr;
                // SingleRow lets the provider stop after the first row. The while loop therefore
                // runs at most once.
                dr = dbCmd.ExecuteReader(CommandBehavior.SingleRow);
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        // GalleryID, GalleryName, Description, DateCreated and NumberOfViews are
                        // cast directly, so a NULL in any of them throws.
                        oGallery.GalleryID = (int)dr["GalleryID"];

                        oGallery.Title = (string)dr["GalleryName"];
                        oGallery.Description = (string)dr["Description"];
                        oGallery.DateCreated = (DateTime)dr["DateCreated"];

                        if (dr["DateLastModified"] != DBNull.Value)
                        {
                            oGallery.DateLastModified = (DateTime)dr["DateLastModified"];
                        }

                        oGallery.NumberOfViews = (int)dr["NumberOfViews"];


                    }
                }
                dbCmd.Dispose();
            }
            // Without a row, every field keeps its constructor default, such as GalleryID 0.
            return oGallery;
        }

        /// <summary>
        /// Loads one gallery with localized name and description, a media count, its parent
        /// category, owner and, if asked, linked news article fields. Results are cached per
        /// portal, gallery, locale and checkNews. A cache hit returns before any database work.
        /// </summary>
        public static GalleryInfo LoadGalleryInfoByGalleryID(int PortalID, int GalleryID, string localeCode, bool checkNews)
        {
            // The key covers all four inputs, so each locale and checkNews variant is cached on
            // its own. For example, portal 0, gallery 12, "en-US" and true give
            // "OTM=0Gallery12-en-US-True".
            string cacheKey = String.Format("OTM={0}Gallery{1}-{2}-{3}", PortalID, GalleryID, localeCode, checkNews);
            // A null result here means a cache miss, and only then is the database queried.
            GalleryInfo retorno = (GalleryInfo)DotNetNuke.Common.Utilities.DataCache.GetCache(cacheKey);

            if (retorno != null)
                return retorno;

            string ObjectQualifier = ConnectionManager.GetObjectQualifier();

            retorno = new GalleryInfo();
            // A try/finally is used instead of using. The connection is disposed on every path,
            // including when the query or the caching step throws.
            SqlConnection dbConnection = ConnectionManager.GetDBConnection();
            try
            {
                // COALESCE prefers the row from the localization table for @LocaleCode and falls
                // back to the base gallery or category text. If checkNews is false, the news join
                // is left out and three NULL columns stand in, so the reader sees the same column
                // names either way. The INNER JOIN to categories means a gallery with no matching
                // category returns no row.
                SqlCommand dbCmd = new SqlCommand("SELECT g.GalleryID, COALESCE(gl.GalleryName, g.GalleryName) AS GalleryName, COALESCE(gl.Description, g.Description) AS Description, " +
                                                  "g.DateCreated, g.DateLastModified, g.NumberOfViews, g.UserID AS UploaderUserID, (SELECT COUNT(*) FROM dbo." + ObjectQualifier +
                                                  "LanraVexGallery_Pictures AS p WHERE p.GalleryID = g.GalleryID) AS MediaToDisplay, " +
                                                  (checkNews ? "n.ArticleID AS NewsArticleID, n.Title AS NewsArticleTitle, n.TitleLink AS NewsArticleTitleLink, " : "NULL AS NewsArticleID, NULL AS NewsArticleTitle, NULL AS NewsArticleTitleLink, ") +
                                                  "c.CategoryID AS ParentCategoryID, COALESCE(cl.Title, c.Title) AS ParentCategoryTitle, COALESCE(cl.Description, c.Description) AS ParentCategoryDescription FROM dbo." + ObjectQualifier +
                                                  "LanraVexGallery_Galleries AS g LEFT OUTER JOIN dbo." + ObjectQualifier +
                                                  "LanraVexGallery_GalleryLocalization AS gl ON gl.GalleryID = g.GalleryID AND gl.LocaleCode = @LocaleCode INNER JOIN dbo." + ObjectQualifier +
                                                  "LanraVexGallery_Categories AS c ON c.CategoryID = g.CategoryID LEFT OUTER JOIN dbo." + ObjectQualifier +
                                                  "LanraVexGallery_CategoryLocalization AS cl ON cl.CategoryID = c.CategoryID AND cl.LocaleCode = @LocaleCode " +
                                                  (checkNews ? "LEFT OUTER JOIN dbo." + ObjectQualifier + "LanraVexnews AS n ON n.ArticleID = g.NewsArticleID " : "") +
                                                  "WHERE g.GalleryID = @GalleryID", dbConnection);

                dbCmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                dbCmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = localeCode;
                // SingleRow limits the read to one row, and GalleryID is meant to match a single
                // gallery.
                SqlDataReader dr = dbCmd.ExecuteReader(CommandBehavior.SingleRow);
                if (dr.HasRows)
                {
                    // The category object is created once outside the loop and is only attached to
                    // the result if a row was found. Otherwise ParentCategory is left unset.
                    CategoryInfo oCat = new CategoryInfo();
                    while (dr.Read())
                    {
                        retorno.GalleryID = (int)dr["GalleryID"];
                        retorno.Title = (string)dr["GalleryName"];
                        retorno.Description = (string)dr["Description"];
                        retorno.DateCreated = (DateTime)dr["DateCreated"];

                        if (dr["DateLastModified"] != DBNull.Value)
                        {
                            retorno.DateLastModified = (DateTime)dr["DateLastModified"];
                        }

                        retorno.NumberOfViews = (int)dr["NumberOfViews"];

                        if (dr["NewsArticleID"] != DBNull.Value)
                        {
                            retorno.NewsArticleID = (int?)dr["NewsArticleID"];
                        }

                        if (dr["NewsArticleTitle"] != DBNull.Value)
                        {
                            retorno.NewsArticleTitle = (string)dr["NewsArticleTitle"];
                        }

                        if (dr["NewsArticleTitleLink"] != DBNull.Value)
                        {
                            retorno.NewsArticleTitleLink = (string)dr["NewsArticleTitleLink"];
                        }

                        // MediaToDisplay is the COUNT(*) subquery over the pictures table, so a
                        // gallery with no pictures yields 0, not NULL.
                        retorno.MediaToDisplay = (int)dr["MediaToDisplay"];

                        oCat.CategoryID = (int)dr["ParentCategoryID"];
                        oCat.Title = (string)dr["ParentCategoryTitle"];
                        oCat.Description = (string)dr["ParentCategoryDescription"];

                        GalleryAuthorInfo ai = new GalleryAuthorInfo();
                        // GalleryOwner is set for each row read, even when UserID is NULL. In that
                        // case the author keeps its default UserID.
                        if (dr["UploaderUserID"] != DBNull.Value)
                        {
                            ai.UserID = (int)dr["UploaderUserID"];
                        }
                        retorno.GalleryOwner = ai;

                    }
                    // The category is assigned after the loop, so it ends up holding the last
                    // row's values.
                    retorno.ParentCategory = oCat;
                }
                dbCmd.Dispose();
                dr.Close();

                // Caching happens even when no row matched. Later calls with the same key then get
                // the empty GalleryInfo until the entry leaves the cache. If anything above
                // throws, nothing is cached.
                CacheController.SetCache(cacheKey, retorno);
            }
            finally
            {
                // The null check guards against GetDBConnection returning null, so the finally
                // block does not throw over a result that was built.
                if (dbConnection != null)
                    dbConnection.Dispose();
            }

            return retorno;
        }

        /// <summary>
        /// Lists the galleries of one category in the requested locale. It calls the same selection
        /// function as LoadGalleriesByGalleryIDList, with the category filled in and the ID-list
        /// slot set to NULL.
        /// </summary>
        public static List<GalleryInfo> LoadCategryGalleries(int CategoryID, string localeCode)
        {
            string ObjectQualifier = ConnectionManager.GetObjectQualifier();

            List<GalleryInfo> lstGalleries = new List<GalleryInfo>();
            using (SqlConnection dbConnection = ConnectionManager.GetDBConnection())
            {
                // Argument order is the categories table name, then the category ID, then the ID
                // list, then the locale.
                SqlCommand dbCmd = new SqlCommand("LanraVexGallery_SelectGalleries" + ObjectQualifier + "("
                                                    + "N'" + ObjectQualifier + "LanraVexGallery_Categories', "
                                                    + "@CategoryID, NULL, "
                                                    + "@LocaleCode)", dbConnection);
                dbCmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                dbCmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = localeCode;

                SqlDataReader dr;
                // Each row becomes a new GalleryInfo. Only the gallery ID, name, description,
                // dates and view count are filled, and the news, category and owner fields stay
                // unset.
                dr = dbCmd.ExecuteReader();
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        GalleryInfo oGallery = new GalleryInfo();
                        oGallery.GalleryID = (int)dr["GalleryID"];
                        oGallery.Title = (string)dr["GalleryName"];
                        oGallery.Description = (string)dr["Description"];
                        oGallery.DateCreated = (DateTime)dr["DateCreated"];

                        if (dr["DateLastModified"] != DBNull.Value)
                        {
                            oGallery.DateLastModified = (DateTime)dr["DateLastModified"];
                        }

                        oGallery.NumberOfViews = (int)dr["NumberOfViews"];

                        lstGalleries.Add(oGallery);
                    }
                }

                dbCmd.Dispose();
            }

            return lstGalleries;
        }

        /// <summary>
        /// Loads galleries whose IDs appear in IDList, in the requested locale. Mapping matches
        /// LoadCategryGalleries, and no matches give an empty list.
        /// </summary>
        public static List<GalleryInfo> LoadGalleriesByGalleryIDList(string IDList, string localeCode)
        {
            string ObjectQualifier = ConnectionManager.GetObjectQualifier();

            List<GalleryInfo> lstGalleries = new List<GalleryInfo>();
            using (SqlConnection dbConnection = ConnectionManager.GetDBConnection())
            {
                // The ID list string is passed as a parameter and split on the server by
                // LanraVexGallery_SplitIDList. The category slot is NULL.
                SqlCommand dbCmd = new SqlCommand("LanraVexGallery_SelectGalleries" + ObjectQualifier + "("
                                                 + "N'" + ObjectQualifier + "LanraVexGallery_Categories', "
                                                 + "NULL, (SELECT dbo." + ObjectQualifier + "LanraVexGallery_SplitIDList(@IDList)), "
                                                 + "@LocaleCode)", dbConnection);
                // Size -1 maps to nvarchar(max), so an ID list of any length is sent whole without
                // truncation.
                dbCmd.Parameters.Add("@IDList", SqlDbType.NVarChar, -1).Value = IDList;
                dbCmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = localeCode;

                SqlDataReader dr;
                dr = dbCmd.ExecuteReader();
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        GalleryInfo oGallery = new GalleryInfo();
                        oGallery.GalleryID = (int)dr["GalleryID"];
                        oGallery.Title = (string)dr["GalleryName"];
                        oGallery.Description = (string)dr["Description"];
                        oGallery.DateCreated = (DateTime)dr["DateCreated"];

                        if (dr["DateLastModified"] != DBNull.Value)
                        {
                            oGallery.DateLastModified = (DateTime)dr["DateLastModified"];
                        }

                        oGallery.NumberOfViews = (int)dr["NumberOfViews"];

                        lstGalleries.Add(oGallery);
                    }
                }

                dbCmd.Dispose();
            }

            return lstGalleries;
        }

        /// <summary>
        /// Returns only gallery IDs from a stored procedure filtered by category, module, editing
        /// user and the all-galleries flag. The list keeps the procedure's row order and any
        /// repeated IDs.
        /// </summary>
        public static List<int> LoadUserEditGalleriesByModuleByCategoryID(int CategoryID, int ModuleID, bool AllGalleries, int UserId)
        {
            string ObjectQualifier = ConnectionManager.GetObjectQualifier();

            List<int> lstGalleriesIDs = new List<int>();
            using (SqlConnection dbConnection = ConnectionManager.GetDBConnection())
            {
                // Unlike the other methods, this calls a stored procedure by name with
                // CommandType.StoredProcedure. No object qualifier is joined into the name.
                SqlCommand dbCmd = new SqlCommand("LanraVexGallery_SelectAllCategoriesByModuleID", dbConnection);
                dbCmd.CommandType = CommandType.StoredProcedure;
                dbCmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                dbCmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                dbCmd.Parameters.Add("@EditUserId", SqlDbType.Int).Value = UserId;
                dbCmd.Parameters.Add("@AllGalleries", SqlDbType.Bit).Value = AllGalleries;

                SqlDataReader dr;
                dr = dbCmd.ExecuteReader();
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        // GalleryID must be a non-NULL int column, or the cast throws.
                        lstGalleriesIDs.Add((int)dr["GalleryID"]);
                    }
                }

                dbCmd.Dispose();
            }

            // An empty list means the procedure returned no rows.
            return lstGalleriesIDs;
        }

    }


}
