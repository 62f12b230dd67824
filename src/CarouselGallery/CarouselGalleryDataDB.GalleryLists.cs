/*
 * Reads gallery rows from SQL Server views into GalleryInfo objects for four listings: a module's
 * galleries filtered by the viewer's group membership, one page of a module's galleries with a
 * total count, one page of galleries for a list of category IDs with a cover picture, and an
 * unpaged category-list lookup. Each method builds table names by prefixing the object qualifier
 * from ConnectionManager, gets a connection from the same manager, binds caller values as typed
 * parameters, and maps each reader row into new GalleryInfo, GalleryAuthorInfo, CategoryInfo or
 * GalleryMedia objects. Every method is static and shares no state with the others, returning a
 * fresh list or result object per call. Nullable columns are tested against DBNull before casting;
 * columns cast without a test must be non-null or the cast throws.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.SessionState;

namespace LanraVex.Modules.LanraVexGallery.CarouselGallery
{
    public partial class CarouselGalleryDataDB: System.Web.SessionState.IRequiresSessionState
    {

        /// <summary>
        /// Returns the galleries of one module and portal, newest first and then by title, each
        /// with its owner and category; isAdmin drops the group-membership filter, and a positive
        /// groupDNNID adds a second filter on group, owner or the AllGalleries flag.
        /// </summary>
        public static List<GalleryInfo> LoadViewGalleriesbyModule(int PortalID, int ModuleID, string localeCode, bool AllGalleries, int UserID, int userDNNID, int groupDNNID, bool isAdmin)
        {
            // The qualifier is joined directly to each view and table name inside square brackets,
            // so every query in this class depends on it to reach the right objects.
            string databaseOwner = ConnectionManager.GetObjectQualifier();

            List<GalleryInfo> GalleryInfoList = new List<GalleryInfo>();

            // Disposing the connection at the end of this block also ends the reader opened on it,
            // which is never closed on its own.
            using (SqlConnection dbconnection = ConnectionManager.GetDBConnection())
            {
                // For non-admins the derived table t1 keeps a gallery only when it has a group
                // mapping whose group the user with @userDNNID belongs to. GallerysA inner-joins
                // the mapping table, so a gallery with no mapping never enters t1. The WHERE
                // clause then requires t1.GalleryID, turning the left join into a filter. The left
                // joins to authorization and Users can repeat a gallery once per authorization
                // row.
                SqlCommand command = new SqlCommand(
                    "SELECT t.GalleryID, t.Title, t.Description, t.DateCreated, t.DateLastModified,t.NumberOfViews, isnull(a.UserID, convert(Int,-1)) as UserID, " +
                    " u.DisplayName, u.Email, c.CategoryID, c.Title as CategoryTitle, c.Description as CategoryDescription " +
                     "FROM [" + databaseOwner + "vw_Gallery_UserGalleryinGroups] t INNER JOIN " +
                        "[" + databaseOwner + "vw_Gallery_Categories] c ON c.CategoryID=t.CategoryID LEFT OUTER JOIN " +
                        "[" + databaseOwner + "vw_Gallery_Authorization] a ON t.GalleryID=a.GalleryID LEFT OUTER JOIN " +
                        "[" + databaseOwner + "Users] u ON a.UserID=u.UserID " +
                    (isAdmin ? "" : "LEFT OUTER JOIN ( SELECT DISTINCT GallerysA.GalleryID " +
                        "  FROM [" + databaseOwner + "vw_Gallery_UserGalleryinGroups] GallerysA INNER JOIN " +
                        "[" + databaseOwner + "Gallery_GalleryGallery_Groups_Mapping] GGGP1 ON GallerysA.GalleryID = GGGP1.GalleryID INNER JOIN " +
                        "(SELECT t.GalleryID, isnull(uu.GroupID, - 1) as GroupID " +
                        " FROM [" + databaseOwner + "vw_Gallery_UserGalleryinGroups] t LEFT OUTER JOIN " +
                            "[" + databaseOwner + "Gallery_GalleryGallery_Groups_Mapping] GGG2 ON GGG2.GalleryID=t.GalleryID LEFT OUTER JOIN " +
                            "[" + databaseOwner + "vw_Gallery_UserGroup] uu on uu.GroupID=GGG2.GroupID and uu.UserDNNID=@userDNNID LEFT OUTER JOIN " +  // If the gallery doesn't have any groups then give that gallery a groupID of -1
                    "[" + databaseOwner + "vw_Gallery_Authorization] a ON t.GalleryID=a.GalleryID LEFT OUTER JOIN " +
                       "[" + databaseOwner + "Users] u ON a.UserID=u.UserID ) " +
                       "AS tempUGIG on tempUGIG.GalleryID = GallerysA.GalleryID and tempUGIG.GroupID = GGGP1.GroupID ) " +
                      " AS t1 on t1.GalleryID = t.GalleryID ") +

                            "WHERE t.ModuleID=@ModuleID " + (isAdmin ? "" : "and t1.GalleryID = t.GalleryID ") + (groupDNNID > 0 ? "and (t.GroupID is Null OR t.GroupID = @groupDNNID or u.UserID=@UserID or @AllGalleries = 1 )" : "") + " and t.PortalID=@PortalID " +
                            "ORDER BY t.DateCreated DESC, t.Title",
                    dbconnection);

                // Parameters are bound by name, so their order here does not matter; each
                // placeholder used in the SQL text must have a matching Add call.
                command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                command.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                command.Parameters.Add("@userDNNID", SqlDbType.Int).Value = userDNNID;
                command.Parameters.Add("@groupDNNID", SqlDbType.Int).Value = groupDNNID;
                command.Parameters.Add("@localeCode", SqlDbType.NVarChar, 20).Value = localeCode;
                command.Parameters.Add("@AllGalleries", SqlDbType.Bit).Value = AllGalleries;
                command.Parameters.Add("@Today", SqlDbType.DateTime).Value = DateTime.UtcNow;


                // HasRows is checked first, so an empty result simply returns the empty list
                // created above.
                SqlDataReader reader = command.ExecuteReader();
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        GalleryInfo GI = new GalleryInfo();
                        // GalleryID, Title, Description, DateCreated and NumberOfViews are cast
                        // directly and must never be NULL in the view.
                        GI.GalleryID = (int)reader["GalleryID"];
                        GI.Title = (String)reader["Title"];
                        GI.Description = (String)reader["Description"];
                        GI.DateCreated = (DateTime)reader["DateCreated"];
                        // DateLastModified is left at its default when the column is NULL.
                        if (reader["DateLastModified"] != DBNull.Value)
                        {
                            GI.DateLastModified = (DateTime)reader["DateLastModified"];
                        }
                        GI.NumberOfViews = (int)reader["NumberOfViews"];

                        // The query maps a missing authorization row to -1 with isnull, so
                        // CanUserEdit is set exactly when the row came with a real authorization
                        // UserID.
                        if (reader["UserID"] != DBNull.Value && (int)reader["UserID"] != -1)
                        {
                            GI.CanUserEdit = true;
                        }
                        // Each row gets its own author object; UserID falls back to -1 and
                        // DisplayName to an empty string, while Email stays unset when NULL.
                        GalleryAuthorInfo GAI = new GalleryAuthorInfo();

                        if (reader["UserID"] != DBNull.Value)
                        {
                            GAI.UserID = (int)reader["UserID"];
                        }
                        else
                        {
                            GAI.UserID = -1;
                        }

                        if (reader["DisplayName"] != DBNull.Value)
                        {
                            GAI.DisplayName = (String)reader["DisplayName"];
                        }
                        else
                        {
                            GAI.DisplayName = "";
                        }

                        if (reader["Email"] != DBNull.Value)
                        {
                            GAI.Email = (String)reader["Email"];
                        }
                        GI.GalleryOwner = GAI;

                        // Category columns come from the inner join with vw_Gallery_Categories, so
                        // every row returned has them.
                        CategoryInfo CI = new CategoryInfo();
                        CI.CategoryID = (int)reader["CategoryID"];
                        CI.Title = (String)reader["CategoryTitle"];
                        CI.Description = (String)reader["CategoryDescription"];

                        GI.ParentCategory = CI;


                        GalleryInfoList.Add(GI);
                    }
                }
                command.Dispose();

            }
            return GalleryInfoList;
        }

        /// <summary>
        /// Returns one page of a module's galleries plus the module's total gallery count. Page is
        /// 1-based: Page 3 with PageSize 10 gives RowStartNumber 21 and RowEndNumber 30, and
        /// BETWEEN includes both ends.
        /// </summary>
        public static GalleryInfoPaggingResults  LoadGalleriesbyModuleWithPagging(int ModuleID, string localeCode, int Page, int PageSize)
        {
            string databaseOwner = ConnectionManager.GetObjectQualifier();

            // Page 1 gives a start of 1; Page 0 or lower gives a start at or below zero, selecting
            // no rows whose numbering begins at 1.
            int currentPage = ((Page - 1) * PageSize) + 1;
            int endPage = Page * PageSize;
            int NumberOfGalleriesToDisplay = 0;

            List<GalleryInfo> GalleryInfoList = new List<GalleryInfo>();


            using (SqlConnection dbconnection = ConnectionManager.GetDBConnection())
            {

                // The total is the highest RowNum the view gives for the module, repeated on every
                // row. The inner join to vw_Gallery_Authorization means a gallery without an
                // authorization row is not returned on the page.
                SqlCommand command = new SqlCommand(
                    "SELECT RowNum, t.GalleryID, t.Title, t.Description, t.DateCreated, t.DateLastModified,t.NumberOfViews, a.UserID, u.DisplayName, u.Email, " +
                    "total_NumberOfGalleries= (SELECT max(RowNum) FROM [" + databaseOwner + "vw_Gallery_GalleryRowNumber] WHERE ModuleID=@ModuleID) FROM [" + databaseOwner + "vw_Gallery_GalleryRowNumber] t INNER JOIN " +
                    "[" + databaseOwner + "vw_Gallery_Authorization] a ON t.GalleryID=a.GalleryID LEFT OUTER JOIN "+
                    "[" + databaseOwner + "Users] u ON a.UserID=u.UserID "+
                    "WHERE ModuleID=@ModuleID AND RowNum Between @RowStartNumber AND @RowEndNumber",
                    dbconnection);

                command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;

                command.Parameters.Add("@localeCode", SqlDbType.NVarChar, 20).Value = localeCode;
                command.Parameters.Add("@RowStartNumber", SqlDbType.Int).Value = currentPage;
                command.Parameters.Add("@RowEndNumber", SqlDbType.Int).Value = endPage;

                SqlDataReader reader = command.ExecuteReader();
                // With no rows the loop never runs, so the total stays 0 even when other pages
                // have galleries.
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        GalleryInfo GI = new GalleryInfo();
                        GI.GalleryID = (int)reader["GalleryID"];
                        GI.Title = (String)reader["Title"];
                        GI.Description = (String)reader["Description"];
                        GI.DateCreated = (DateTime)reader["DateCreated"];
                        if (reader["DateLastModified"] != DBNull.Value)
                        {
                            GI.DateLastModified = (DateTime)reader["DateLastModified"];
                        }
                        GI.NumberOfViews = (int)reader["NumberOfViews"];

                        // Owner defaults match the unpaged loader: UserID -1 and DisplayName empty
                        // when NULL, Email unset.
                        GalleryAuthorInfo GAI = new GalleryAuthorInfo();

                        if (reader["UserID"] != DBNull.Value)
                        {
                            GAI.UserID = (int)reader["UserID"];
                        }
                        else
                        {
                            GAI.UserID = -1;
                        }

                        if (reader["DisplayName"] != DBNull.Value)
                        {
                            GAI.DisplayName = (String)reader["DisplayName"];
                        }
                        else
                        {
                            GAI.DisplayName = "";
                        }

                        if (reader["Email"] != DBNull.Value)
                        {
                            GAI.Email = (String)reader["Email"];
                        }
                        GI.GalleryOwner = GAI;

                        // Every row carries the same total, so overwriting it on each iteration
                        // keeps the single value.
                        NumberOfGalleriesToDisplay = (int)reader["total_NumberOfGalleries"];
                        GalleryInfoList.Add(GI);
                    }
                }
                command.Dispose();
            }

            // The paged list and count travel together so a caller can compute the number of
            // pages, for example 45 galleries at 10 per page giving 5 pages.
            GalleryInfoPaggingResults GIR = new GalleryInfoPaggingResults();
            GIR.GalleryInfoList = GalleryInfoList;
            GIR.TotalNumberOfGalleriesToDisplay = NumberOfGalleriesToDisplay;

            return GIR;
        }

        /// <summary>
        /// Returns one window of galleries from the categories in CategoryIDList, each with a
        /// GalleryImage built from the gallery's lowest PictureID. startRowIndex is the first row
        /// number and maximumRows the window size, both compared with rowNum.
        /// </summary>
        public static List<GalleryInfo> LoadGalleriesFromCategoryIDListwithPagging( String CategoryIDList, int startRowIndex, int maximumRows, string localeCode)
        {
            string databaseOwner = ConnectionManager.GetObjectQualifier();

            List<GalleryInfo> GalleryList = new List<GalleryInfo>();
            // A null or empty list is replaced with "-1" so the split function receives a single
            // numeric entry instead of no text.
            if (string.IsNullOrEmpty(CategoryIDList))
            {
                CategoryIDList = "-1";
            }

            using (SqlConnection dbconnection = ConnectionManager.GetDBConnection())
            {
                // The subquery T picks MIN(PictureID) per gallery, and the second left join
                // fetches that picture's columns. A gallery with no pictures still appears, with
                // NULL picture columns. CROSS APPLY pairs each gallery with every split category
                // value, and the WHERE clause keeps only the pairs whose value equals the
                // gallery's CategoryID.
                SqlCommand command = new SqlCommand("SELECT m.Val AS rowNum, Gallerys.*, Pictures.PictureID, Pictures.TenantID, Pictures.FileName, Pictures.Title AS PictureTitle, Pictures.Description AS PictureDescription, Pictures.ThumbUrl, Pictures.MediaType, Pictures.ShortEmbedUrl, " +
                    "Pictures.ViewerThumb, Pictures.Info, Pictures.StartupImage, Pictures.HiResVersion, Pictures.JournalId, Pictures.RatingCount, Pictures.RatingValue, Pictures.DateUploaded FROM " + databaseOwner + "vw_Gallery_Galleries " +
                    "as Gallerys LEFT JOIN ( " +
                    "SELECT MIN(PictureID) as PictureID, GalleryID FROM " + databaseOwner + "vw_Gallery_PicturesWithID as temp GROUP BY GalleryID) As T " +
                    "ON T.GalleryID = Gallerys.GalleryID LEFT JOIN " + databaseOwner + "vw_Gallery_PicturesWithID as Pictures ON T.PictureID = Pictures.PictureID " +
                    "CROSS APPLY (SELECT * FROM dbo.SplitToVal(@CategoryIDList))m WHERE LocaleId = @localeCode AND Gallerys.CategoryID = m.Val AND rowNum between @startRowIndex and @maximumRows", dbconnection);

                // Size -1 declares NVARCHAR(MAX), so a long category list is not truncated.
                command.Parameters.Add("@CategoryIDList", SqlDbType.NVarChar, -1).Value = CategoryIDList;
                command.Parameters.Add("@localeCode", SqlDbType.NVarChar, 20).Value = localeCode;
                command.Parameters.Add("@startRowIndex", SqlDbType.Int).Value = startRowIndex;
                // Converts the window size into an inclusive last row number: startRowIndex 11
                // with maximumRows 10 gives 20, so rows 11 through 20 are returned.
                command.Parameters.Add("@maximumRows", SqlDbType.Int).Value = (startRowIndex + maximumRows - 1);


                SqlDataReader reader = command.ExecuteReader();
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        GalleryInfo GI = new GalleryInfo();
                        GI.GalleryID = (int)reader["GalleryID"];
                        GI.Title = (String)reader["Title"];
                        GI.Description = (String)reader["Description"];
                        GI.DateCreated = (DateTime)reader["DateCreated"];
                        if (reader["DateLastModified"] != DBNull.Value)
                        {
                            GI.DateLastModified = (DateTime)reader["DateLastModified"];
                        }
                        GI.NumberOfViews = (int)reader["NumberOfViews"];

                        // Category title and description are read under the aliases CategoryTitle
                        // and CategoryDescription, which must be columns of vw_Gallery_Galleries
                        // because this query does not alias them itself.
                        CategoryInfo CI = new CategoryInfo();
                        CI.CategoryID = (int)reader["CategoryID"];
                        CI.Title = (String)reader["CategoryTitle"];
                        CI.Description = (String)reader["CategoryDescription"];

                        GI.ParentCategory = CI;

                        // The gallery is added before GalleryImage is assigned; because the list
                        // holds a reference, the assignment below is still seen through the list.
                        GalleryList.Add(GI);

                        GalleryMedia GM = new GalleryMedia();

                        // A NULL PictureID means the left joins found no picture, which selects
                        // the placeholder branch below.
                        if (reader["PictureID"] != DBNull.Value)
                        {
                            GM.PictureID = (int)reader["PictureID"];
                            if (reader["UserID"] != DBNull.Value)
                            {
                                // UploaderUserID falls back to -1 when the UserID column is NULL.
                                GM.UploaderUserID = (int)reader["UserID"];
                            }
                            else
                            {
                                GM.UploaderUserID = -1;
                            }

                            // FileName is cast without a DBNull test, so any picture that is found
                            // must have a file name.
                            GM.FileName = (String)reader["FileName"];

                            if (reader["PictureTitle"] != DBNull.Value)
                            {
                                GM.Title = (String)reader["PictureTitle"];
                            }

                            if (reader["PictureDescription"] != DBNull.Value)
                            {
                                GM.Description = (String)reader["PictureDescription"];
                            }

                            if (reader["ThumbUrl"] != DBNull.Value)
                            {
                                GM.ThumbUrl = (String)reader["ThumbUrl"];
                            }


                            if (reader["MediaType"] != DBNull.Value)
                            {
                                GM.MediaType = (String)reader["MediaType"];
                            }

                            if (reader["ShortEmbedUrl"] != DBNull.Value)
                            {
                                GM.ShortEmbedUrl = (String)reader["ShortEmbedUrl"];
                            }


                            if (reader["ViewerThumb"] != DBNull.Value)
                            {
                                GM.ViewerThumb = (String)reader["ViewerThumb"];
                            }

                            if (reader["Info"] != DBNull.Value)
                            {
                                GM.Info = (String)reader["Info"];
                            }

                            if (reader["StartupImage"] != DBNull.Value)
                            {
                                GM.StartupImage = (String)reader["StartupImage"];
                            }

                            if (reader["HiResVersion"] != DBNull.Value)
                            {
                                GM.HiResVersion = (String)reader["HiResVersion"];
                            }

                            if (reader["JournalId"] != DBNull.Value)
                            {
                                GM.JournalId = (int)reader["JournalId"];
                            }

                            if (reader["RatingCount"] != DBNull.Value)
                            {
                                GM.RatingCount = (int)reader["RatingCount"];
                            }

                            if (reader["RatingValue"] != DBNull.Value)
                            {
                                // RatingValue is unboxed as decimal, so the column must be a SQL
                                // decimal or numeric type; another numeric type would throw an
                                // InvalidCastException.
                                GM.RatingValue = (decimal)reader["RatingValue"];
                            }

                            if (reader["DateUploaded"] != DBNull.Value)
                            {
                                GM.DateUploaded = (DateTime)reader["DateUploaded"];
                            }
                        }
                        else
                        {
                            // Placeholder for a gallery without pictures: PictureID 0, empty file
                            // name and thumbnail, and MediaType "none" for callers to test.
                            GM.PictureID = 0;
                            GM.FileName = "";
                            GM.ThumbUrl = "";
                            GM.MediaType = "none";
                        }

                        // Every gallery from this method gets a GalleryImage, either filled from
                        // the picture row or the placeholder.
                        GI.GalleryImage = GM;
                    }
                }
                command.Dispose();
            }
            return GalleryList;
        }

        /// <summary>
        /// Loads the galleries from category identifier list.
        /// </summary>
        /// <param name="CategoryIDList">The category identifier list.</param>
        public static List<GalleryInfo> LoadGalleriesFromCategoryIDList( String CategoryIDList, string localeCode)
        {
            string databaseOwner = ConnectionManager.GetObjectQualifier();

            List<GalleryInfo> GalleryList = new List<GalleryInfo>();

            // Unlike the paged variant, this query joins no picture or category data, and only the
            // core gallery fields are mapped, so ParentCategory, GalleryOwner and GalleryImage
            // stay unset.
            using (SqlConnection dbconnection = ConnectionManager.GetDBConnection())
            {
                // Loads Galleries Based on CategoryID List
                SqlCommand command = new SqlCommand("SELECT m.Val AS rowNum, * FROM " + databaseOwner + "vw_Gallery_galleries CROSS APPLY (SELECT *" +
                    "FROM Util.SplitToVal(@CategoryIDList)) m WHERE LocaleId = @localeCode AND CategoryID = m.Val", dbconnection);

                // A null list is sent as an empty string rather than the "-1" used by the paged
                // variant.
                command.Parameters.Add("@CategoryIDList", SqlDbType.NVarChar, -1).Value = CategoryIDList ?? "";
                command.Parameters.Add("@localeCode", SqlDbType.NVarChar, 20).Value = localeCode;

                SqlDataReader reader = command.ExecuteReader();

                // Duplicate IDs in CategoryIDList yield one CROSS APPLY value each, so the same
                // gallery can be returned once per repeat.
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        GalleryInfo GI = new GalleryInfo();
                        GI.GalleryID = (int)reader["GalleryID"];
                        GI.Title = (String)reader["Title"];
                        GI.Description = (String)reader["Description"];
                        GI.DateCreated = (DateTime)reader["DateCreated"];
                        if (reader["DateLastModified"] != DBNull.Value)
                        {
                            GI.DateLastModified = (DateTime)reader["DateLastModified"];
                        }
                        GI.NumberOfViews = (int)reader["NumberOfViews"];
                        GalleryList.Add(GI);
                    }
                }
                command.Dispose();
            }
            return GalleryList;
        }
    }
}
