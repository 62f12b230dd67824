/*
 * Builds lists of galleries for a module or for a set of categories by running SQL Server queries
 * over the gallery, category, user and media tables, then maps each result row onto GalleryInfo
 * objects with owner, category and cover media details. Each public loader takes the same path: it
 * fetches the object qualifier, puts it in front of every table name from ConnectionManager, binds
 * input values as typed parameters, reads rows through a SqlDataReader, and returns what it read,
 * which is an empty collection when nothing matches. The two category-list loaders first pass
 * their comma separated IDs through ToSafeIdList, because that list is joined into an IN clause as
 * text rather than bound as a parameter. The paged loaders turn their paging input into an
 * inclusive ROW_NUMBER range that a BETWEEN filter applies.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using DotNetNuke.Common.Utilities;
using System.Web;
using System.Data.SqlTypes;
#endregion
namespace LanraVex.Modules.LanraVexGallery
{
    public partial class GravityGalleryDataDB : System.Web.SessionState.IRequiresSessionState
    {
        #region Load lists

        /// <summary>
        /// Returns the enabled galleries of one portal and module that this user may view, each
        /// with its owner, category and an edit flag. When AllGalleries is true every enabled
        /// gallery of the module is returned; otherwise visibility depends on the gallery owner,
        /// the category owner and the category group settings matched against UserID and
        /// groupDNNID. For admins CanUserEdit is always true; for others it comes from a per-row
        /// EditUserID subquery.
        /// </summary>
        public static List<GalleryInfo> LoadViewGalleriesbyModule(int PortalID, int ModuleID, GravityGallerySettings ggs, string localeCode, bool AllGalleries, int UserID, int userDNNID, int groupDNNID, bool isAdmin)
        {
            // The qualifier is prefixed to every table name below, so the query hits the same
            // schema as the rest of the module.
            string databaseOwner = ConnectionManager.GetObjectQualifier();
            List<GalleryInfo> galleryInfoList = new List<GalleryInfo>();
            // The using block closes the connection even if the query or a cast throws, so the
            // reader never outlives it.
            using (SqlConnection connection = ConnectionManager.GetDBConnection())
            {
                // The WHERE clause admits a gallery when AllGalleries is set, or when the gallery
                // is owned by the user, by user 1 or by nobody and no enabled category matches it.
                // It also admits a gallery when its category is owned by the user, by user 1 or by
                // nobody (only user 1 or nobody when UserID is 0). Last, with group 0 it admits an
                // ungrouped category with both group flags off; with a positive group it needs a
                // view or upload flag and a matching or null GroupID.
                SqlCommand command = new SqlCommand(
                    @"SELECT
                  1 AS Tag,NULL AS Parent,
                    GalleryID,"
                    + databaseOwner + ConnectionManager.TableGallery + @".PortalID,"
                    + databaseOwner + ConnectionManager.TableGallery + @".ModuleID,"
                    + databaseOwner + ConnectionManager.TableGallery + @".Title,"
                    + databaseOwner + ConnectionManager.TableGallery + @".Description,"
                    + databaseOwner + ConnectionManager.TableGallery + @".DateCreated,"
                    + databaseOwner + ConnectionManager.TableGallery + @".DateLastModified,"
                    + databaseOwner + ConnectionManager.TableGallery + @".NumberOfViews,"
                    + databaseOwner + ConnectionManager.TableGallery + @".UserID,"
                    + @" [DisplayName]
                    ,[Email]
                    ,"
                    + databaseOwner + ConnectionManager.TableCategories + @".CategoryID,"
                    + databaseOwner + ConnectionManager.TableCategories + @".Title AS CategoryTitle,"
                    + databaseOwner + ConnectionManager.TableCategories + @".Description AS CategoryDescription"
                    + (isAdmin ? "" : ",(SELECT TOP 1 [EDITUSERS].[UserID] FROM " + databaseOwner + ConnectionManager.TableEditUsers + @" AS [EDITUSERS] INNER JOIN " + databaseOwner + @"vw_ModulePermissions AS [DNNPERMISSIONS] ON [EDITUSERS].[ModulePermissionID] = [DNNPERMISSIONS].[ModulePermissionID] WHERE [DNNPERMISSIONS].[PermissionKey] = 'EDIT' AND [EDITUSERS].[UserID] = @UserID AND [EDITUSERS].[ModuleID] = @ModuleID) AS EditUserID" ) + @"
                FROM "
                    + databaseOwner + ConnectionManager.TableGallery + @"
                    LEFT JOIN " + databaseOwner + ConnectionManager.TableUsers + @" ON "
                    + databaseOwner + ConnectionManager.TableGallery + @".UserID = "
                    + databaseOwner + ConnectionManager.TableUsers + @".UserID
                    LEFT JOIN " + databaseOwner + ConnectionManager.TableCategories + @" ON "
                    + databaseOwner + ConnectionManager.TableGallery + @".CategoryID = "
                    + databaseOwner + ConnectionManager.TableCategories + @".CategoryID"
                    + @"

WHERE
                    " + databaseOwner + ConnectionManager.TableGallery + @".PortalID=@PortalID AND 
                    " + databaseOwner + ConnectionManager.TableGallery + @".ModuleID=@ModuleID  AND  " + databaseOwner + ConnectionManager.TableGallery + @".isEnabled = 1 AND 
               (@AllGalleries = 1 OR 
                (
                ((@AllGalleries = 0) 
                    AND (" + databaseOwner + ConnectionManager.TableGallery + @".UserID = @UserID OR " + databaseOwner + ConnectionManager.TableGallery + @".UserID = 1 OR " + databaseOwner + ConnectionManager.TableGallery + @".UserID is null " +

                        @")
                    AND NOT EXISTS (SELECT *
                                            FROM " + databaseOwner + ConnectionManager.TableCategories + @"

                                            WHERE " + databaseOwner + ConnectionManager.TableCategories + @".CategoryID=" + databaseOwner + ConnectionManager.TableGallery + @".CategoryID
                                            AND isEnabled = 1)))
                                
                OR ((@AllGalleries = 0) 
                     AND EXISTS ( SELECT *
                        FROM " + databaseOwner + ConnectionManager.TableCategories + @"     
                             WHERE "
                                + databaseOwner + ConnectionManager.TableCategories + @".CategoryID=" + databaseOwner + ConnectionManager.TableGallery + @".CategoryID AND 
                              (((@UserID <> 0)
                                    AND (" + databaseOwner + ConnectionManager.TableCategories + @".UserID = @UserID OR " + databaseOwner + ConnectionManager.TableCategories + @".UserID = 1 OR " + databaseOwner + ConnectionManager.TableCategories + @".UserID is null)
                               )
                               OR ((@UserID = 0)
                                  AND (" + databaseOwner + ConnectionManager.TableCategories + @".UserID = 1 OR " + databaseOwner + ConnectionManager.TableCategories + @".UserID is null)
                             ))))
							 
			   OR ((@AllGalleries = 0) 
                     AND EXISTS ( SELECT *
                        FROM " + databaseOwner + ConnectionManager.TableCategories + @"     
                             WHERE "
                                + databaseOwner + ConnectionManager.TableCategories + @".CategoryID=" + databaseOwner + ConnectionManager.TableGallery + @".CategoryID AND 
                              (
        (@DNNGroupID = 0 AND (	" + databaseOwner + ConnectionManager.TableCategories + @".GroupID = @DNNGroupID OR " + databaseOwner + ConnectionManager.TableCategories + @".GroupID is null) AND " + databaseOwner + ConnectionManager.TableCategories + @".GroupPermissionView = 0 AND " + databaseOwner + ConnectionManager.TableCategories + @".GroupPermissionUpload = 0)
        OR (@DNNGroupID > 0 AND ((isnull(" + databaseOwner + ConnectionManager.TableCategories + @".GroupPermissionView,0) = 1 OR isnull(" + databaseOwner + ConnectionManager.TableCategories + @".GroupPermissionUpload,0) = 1) AND (" + databaseOwner + ConnectionManager.TableCategories + @".GroupID = @DNNGroupID OR " + databaseOwner + ConnectionManager.TableCategories + @".GroupID is null)))
                             ))))
								


                ORDER BY " +
                        databaseOwner + ConnectionManager.TableGallery + @"." +
                        Enum.GetName(typeof(GalleryItemsSortingTypes), ggs.GalleryItemsSorting) + " " +
                        Enum.GetName(typeof(SortingDirectionTypes), ggs.GalleryItemsSortingDirection) + @"

                            ; 

            SELECT [EDITUSERS].[UserID] AS EditUserID, 
                   [PermissionID],
                   [PermissionCode],
                   [ModuleDefID],
                   [PermissionKey],
                   [PermissionName]
              FROM " +
                            databaseOwner + ConnectionManager.TableEditUsers + @" AS [EDITUSERS] INNER JOIN
                   " +
                            databaseOwner + @"vw_ModulePermissions AS [DNNPERMISSIONS] ON ( [EDITUSERS].[ModulePermissionID] = [DNNPERMISSIONS].[ModulePermissionID] ) 
			WHERE [DNNPERMISSIONS].[PermissionKey] = 'EDIT' AND
			      [EDITUSERS].[UserID] = @UserID AND
				  ModuleID=@ModuleID

            SELECT MODULEPERMISSIONID , 
                   USERID,
                   ROLEID,
                   ALLOWACCESS 
            FROM   " + databaseOwner + ConnectionManager.TableEditUsers + @" 
            WHERE  ModuleID = @ModuleID AND ([UserID] = @UserID OR [UserID] = @DNNUserID OR [RoleID] = @DNNGroupID);",
                connection);

                // Every value is bound with an explicit SqlDbType, so only the table names and the
                // sort clause are joined into the SQL text.
                command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                command.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                command.Parameters.Add("@DNNUserID", SqlDbType.Int).Value = userDNNID;
                command.Parameters.Add("@DNNGroupID", SqlDbType.Int).Value = groupDNNID;
                command.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = localeCode;
                // A bool bound to a Bit parameter is sent as 1 or 0, which is what the
                // @AllGalleries = 1 and @AllGalleries = 0 branches test.
                command.Parameters.Add("@AllGalleries", SqlDbType.Bit).Value = AllGalleries;
                command.Parameters.Add("@UtcNow", SqlDbType.DateTime).Value = DateTime.UtcNow;
                // Rows arrive in the ORDER BY order, built from the enum member names of
                // GalleryItemsSorting and GalleryItemsSortingDirection, so those names must match
                // a gallery column and a SQL direction keyword.
                SqlDataReader dr = command.ExecuteReader();
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        GalleryInfo galleryInfo = new GalleryInfo();
                        // GalleryID, Title, Description and DateCreated are cast with no DBNull
                        // check, so a null in any of them throws InvalidCastException and stops
                        // the whole load.
                        galleryInfo.GalleryID = (int)dr[@"GalleryID"];
                        galleryInfo.Title = (string)dr[@"Title"];
                        galleryInfo.Description = (string)dr[@"Description"];
                        galleryInfo.DateCreated = (DateTime)dr[@"DateCreated"];
                        // When the column is null the property keeps its default, so a
                        // never-modified gallery has no last-modified date set.
                        if (dr[@"DateLastModified"] != DBNull.Value)
                        {
                            galleryInfo.DateLastModified = (DateTime)dr[@"DateLastModified"];
                        }

                        // The short-circuit in the next test matters: for admins the query has no
                        // EditUserID column, so reading it would throw, and isAdmin being true
                        // stops that read.
                        galleryInfo.NumberOfViews = (int)dr[@"NumberOfViews"];
                        // Admins, and any non-null EditUserID, mark the gallery as editable by this user.
                        if (isAdmin || dr[@"EditUserID"] != DBNull.Value)
                        {
                            galleryInfo.CanUserEdit = true;
                        }
                        // A gallery with no matching owner row gets UserID -1 and an empty
                        // DisplayName, so callers can tell "no owner" apart from a real user ID.
                        GalleryAuthorInfo author = new GalleryAuthorInfo();
                        if (dr[@"UserID"] != DBNull.Value)
                        {
                            author.UserID = (int)dr[@"UserID"];
                        }
                        else
                        {
                            author.UserID = -1;
                        }
                        if (dr[@"DisplayName"] != DBNull.Value)
                        {
                            author.DisplayName = (string)dr[@"DisplayName"];
                        }
                        else
                        {
                            author.DisplayName = @"";
                        }
                        // Email is only set when present; with no owner row it stays at its
                        // default.
                        if (dr[@"Email"] != DBNull.Value)
                        {
                            author.Email = (string)dr[@"Email"];
                        }
                        galleryInfo.GalleryOwner = author;

                        // CategoryID, CategoryTitle and CategoryDescription are read only when not
                        // null, so a gallery whose category row is missing from the LEFT JOIN keeps
                        // an empty CategoryInfo.
                        CategoryInfo ci = new CategoryInfo();
                        if (dr[@"CategoryID"] != DBNull.Value)
                        {
                            ci.CategoryID = (int)dr[@"CategoryID"];
                        }
                        if (dr[@"CategoryTitle"] != DBNull.Value)
                        {
                            ci.Title = (string)dr[@"CategoryTitle"];
                        }
                        if (dr[@"CategoryDescription"] != DBNull.Value)
                        {
                            ci.Description = (string)dr[@"CategoryDescription"];
                        }
                        galleryInfo.ParentCategory = ci;

                        // Galleries are added in reader order, so the list keeps the ORDER BY
                        // sort.
                        galleryInfoList.Add(galleryInfo);
                    }
                }
                // Only the command is disposed here; the connection is closed by the enclosing
                // using block.
                command.Dispose();
            }
            // Returns an empty list, not null, when no gallery matches.
            return galleryInfoList;
        }

        //Load the Galleries by Module, with Paging
        public static GalleryInfoPaggingResults LoadGalleriesbyModuleWithPagging(int ModuleID, string localeCode, int Page, int PageSize)
        {
            // The qualifier is joined into the CTE text, so it must name the same schema as the
            // other loaders.
            string databaseOwner = ConnectionManager.GetObjectQualifier();

            // The page number is 1-based and becomes an inclusive row range; for example Page 3
            // with PageSize 10 gives start row 21.
            int startRowIndex = ((Page - 1) * PageSize) + 1;
            // The matching end row: Page 3 with PageSize 10 gives 30, so BETWEEN 21 AND 30 returns
            // ten rows. Page 0 gives -9 to 0, which matches no row because ROW_NUMBER starts at 1.
            int maximumRows = Page * PageSize;
            // Stays 0 when the page comes back empty, even if matching galleries exist beyond the
            // last page.
            int totalRows = 0;

            List<GalleryInfo> galleryInfoList = new List<GalleryInfo>();
            using (SqlConnection connection = ConnectionManager.GetDBConnection())
            {
                // The CTE numbers galleries by DisplayOrder and adds COUNT(*) OVER(), the count of
                // every row that passes the filter before paging. The filter needs the module, an
                // enabled gallery and an enabled category, no archive flag and no group. Because
                // the category test sits in the WHERE clause, a gallery with no category row drops
                // out despite the LEFT OUTER JOIN.
                SqlCommand command = new SqlCommand(
                    @"With OrderedGalleries (RowNumber,TotalRows, GalleryID, NumberOfViews,ModuleID,CategoryID,isEnabled,Title,Description,DateCreated,DateLastModified,UserID,DisplayName,Email,CategoryTitle,CategoryDescription,GroupID) as 
            ( Select  ROW_NUMBER() OVER(Order By " + databaseOwner + ConnectionManager.TableGallery + @".DisplayOrder) as RowNumber, COUNT(*) OVER() as TotalRows, GalleryID, " + databaseOwner + ConnectionManager.TableGallery + @".NumberOfViews," + databaseOwner + ConnectionManager.TableGallery + @".ModuleID," + databaseOwner + ConnectionManager.TableGallery + @".CategoryID," + databaseOwner + ConnectionManager.TableCategories + @".isEnabled," + databaseOwner + ConnectionManager.TableGallery + @".Title," + databaseOwner + ConnectionManager.TableGallery + @".Description," + databaseOwner + ConnectionManager.TableGallery + @".DateCreated," + databaseOwner + ConnectionManager.TableGallery + @".DateLastModified," + databaseOwner + ConnectionManager.TableGallery + @".UserID," + databaseOwner + ConnectionManager.TableUsers + @".DisplayName," + databaseOwner + ConnectionManager.TableUsers + @".Email," + databaseOwner + ConnectionManager.TableCategories + @".Title As CategoryTitle," + databaseOwner + ConnectionManager.TableCategories + @".Description As CategoryDescription," + databaseOwner + ConnectionManager.TableGallery + @".GroupID
FROM         " + databaseOwner + ConnectionManager.TableGallery + @" LEFT OUTER JOIN
 " + databaseOwner + ConnectionManager.TableCategories + @" ON " + databaseOwner + ConnectionManager.TableGallery + @".CategoryID = " + databaseOwner + ConnectionManager.TableCategories + @".CategoryID LEFT OUTER JOIN
" + databaseOwner + ConnectionManager.TableUsers + @" ON " + databaseOwner + ConnectionManager.TableGallery + @".UserID = " + databaseOwner + ConnectionManager.TableUsers + @".UserID" + @"
WHERE ( ( ((" + databaseOwner + ConnectionManager.TableGallery + @".ModuleID = @ModuleID) AND (" + databaseOwner + ConnectionManager.TableCategories + @".isEnabled = 1) AND (" + databaseOwner + ConnectionManager.TableGallery + @".isArchived IS NULL) AND (" + databaseOwner + ConnectionManager.TableGallery + @".GroupID IS NULL))
  ) and " + databaseOwner + ConnectionManager.TableGallery + @".isEnabled = 1))
Select  GalleryID, NumberOfViews ,TotalRows,ModuleID,CategoryID,isEnabled,Title,Description,DateCreated,DateLastModified,UserID,DisplayName,Email,CategoryTitle,CategoryDescription, GroupID FROM OrderedGalleries where RowNumber Between @Page and @PageSize; 
             ",
                    connection);

                command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                command.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = localeCode;
                // The parameters named @Page and @PageSize carry the start and end row numbers
                // computed above, not the raw page number and size.
                command.Parameters.Add("@Page", SqlDbType.Int).Value = startRowIndex;
                command.Parameters.Add("@PageSize", SqlDbType.Int).Value = maximumRows;
                // Reads the owner fields as the list loaders do; category columns are selected but
                // are not mapped onto the result here.
                SqlDataReader dr = command.ExecuteReader();
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        GalleryInfo galleryInfo = new GalleryInfo();
                        galleryInfo.GalleryID = (int)dr[@"GalleryID"];
                        galleryInfo.Title = (string)dr[@"Title"];
                        galleryInfo.Description = (string)dr[@"Description"];
                        galleryInfo.DateCreated = (DateTime)dr[@"DateCreated"];
                        if (dr[@"DateLastModified"] != DBNull.Value)
                        {
                            galleryInfo.DateLastModified = (DateTime)dr[@"DateLastModified"];
                        }

                        galleryInfo.NumberOfViews = (int)dr[@"NumberOfViews"];
                        GalleryAuthorInfo author = new GalleryAuthorInfo();
                        // A missing owner row leaves UserID -1 and DisplayName empty, the same
                        // convention as the other loaders.
                        if (dr[@"UserID"] != DBNull.Value)
                        {
                            author.UserID = (int)dr[@"UserID"];
                        }
                        else
                        {
                            author.UserID = -1;
                        }
                        if (dr[@"DisplayName"] != DBNull.Value)
                        {
                            author.DisplayName = (string)dr[@"DisplayName"];
                        }
                        else
                        {
                            author.DisplayName = @"";
                        }
                        if (dr[@"Email"] != DBNull.Value)
                        {
                            author.Email = (string)dr[@"Email"];
                        }
                        galleryInfo.GalleryOwner = author;

                        // Every row carries the same window count, so overwriting it on each row
                        // leaves the total of all matching galleries, for example 47 when the
                        // current page shows rows 21 to 30.
                        totalRows = ((int)dr[@"TotalRows"]);


                        galleryInfoList.Add(galleryInfo);
                    }
                }
                command.Dispose();
            }

            // Bundles the page of galleries with the overall count so the caller can work out how
            // many pages exist.
            GalleryInfoPaggingResults galleryInfoPaggingResults = new GalleryInfoPaggingResults();
            galleryInfoPaggingResults.GalleryInfoList = galleryInfoList;
            galleryInfoPaggingResults.TotalNumberOfGalleriesToDisplay = totalRows;
            return galleryInfoPaggingResults;
        }

        //Load Galleries by Category ID List, with Paging
        public static List<GalleryInfo> LoadGalleriesFromCategoryIDListwithPagging(string CategoryIDList, int startRowIndex, int maximumRows, string localeCode)
        {
            // Returns one page of enabled galleries from the given categories, newest first, each
            // with its category and cover media.
            string databaseOwner = ConnectionManager.GetObjectQualifier();
            List<GalleryInfo> galleryInfoList = new List<GalleryInfo>();

            // An empty or null list becomes "0" so the IN clause still has a value; ToSafeIdList
            // would map it to "0" as well.
            if (string.IsNullOrEmpty(CategoryIDList))
            {
                CategoryIDList = "0";
            }
            // The list is joined into the SQL text as-is, so only parsed integers may reach it;
            // for example "4, 7,x" becomes "4,7".
            CategoryIDList = ToSafeIdList(CategoryIDList);

            using (SqlConnection connection = ConnectionManager.GetDBConnection())
            {
                // The RIGHT OUTER JOIN keeps every gallery even when its GalleryImage matches no
                // media row, in which case all media columns come back null. Rows are numbered by
                // the gallery CreatedOnDate, newest first, before the page range is taken.
                SqlCommand command = new SqlCommand(
                    @"With OrderedGalleries (RowNumber, PictureID, UploaderUserID, FileName, MediaTitle, MediaDescription, MediaType, ThumbUrl, ShortEmbedUrl, ViewerThumb, Info, StartupImage, HiResVersion, LocaleCode, JournalId, RatingCount, RatingValue, DateUploaded, ByteSize, CreatedByUserID, CreatedOnDate, LastModifiedByUserID, LastModifiedOnDate, GalleryID, NumberOfViews,ModuleID,CategoryID,isEnabled,Title,Description,DateCreated,DateLastModified,UserID,DisplayName,Email,CategoryTitle,CategoryDescription, GroupID) as 
            ( Select  ROW_NUMBER() OVER(Order By " + databaseOwner + ConnectionManager.TableGallery + @".CreatedOnDate DESC) as RowNumber, galleryitems.PictureID As PictureID ,galleryitems.UploaderUserID As UploaderUserID,galleryitems.FileName As FileName,galleryitems.Title As MediaTitle,galleryitems.Description As MediaDescription,galleryitems.MediaType As MediaType,galleryitems.ThumbUrl As ThumbUrl,galleryitems.ShortEmbedUrl As ShortEmbedUrl,galleryitems.ViewerThumb As ViewerThumb,galleryitems.Info As Info,galleryitems.StartupImage As StartupImage,galleryitems.HiResVersion As HiResVersion,galleryitems.LocaleCode As LocaleCode,galleryitems.JournalId As JournalId,galleryitems.RatingCount As RatingCount,galleryitems.RatingValue As RatingValue,galleryitems.DateUploaded As DateUploaded,galleryitems.ByteSize As ByteSize,
galleryitems.CreatedByUserID As CreatedByUserID, galleryitems.CreatedOnDate As CreatedOnDate, galleryitems.LastModifiedByUserID As LastModifiedByUserID, galleryitems.LastModifiedOnDate As LastModifiedOnDate,
" + databaseOwner + ConnectionManager.TableGallery + @".GalleryID,
" + databaseOwner + ConnectionManager.TableGallery + @".NumberOfViews," + databaseOwner + ConnectionManager.TableGallery + @".ModuleID," + databaseOwner + ConnectionManager.TableGallery + @".CategoryID," + databaseOwner + ConnectionManager.TableCategories + @".isEnabled," + databaseOwner + ConnectionManager.TableGallery + @".Title," + databaseOwner + ConnectionManager.TableGallery + @".Description," + databaseOwner + ConnectionManager.TableGallery + @".DateCreated," + databaseOwner + ConnectionManager.TableGallery + @".DateLastModified," + databaseOwner + ConnectionManager.TableGallery + @".UserID," + databaseOwner + ConnectionManager.TableUsers + @".DisplayName," + databaseOwner + ConnectionManager.TableUsers + @".Email," + databaseOwner + ConnectionManager.TableCategories + @".Title As CategoryTitle," + databaseOwner + ConnectionManager.TableCategories + @".Description As CategoryDescription," + databaseOwner + ConnectionManager.TableGallery + @".GroupID

FROM            " + databaseOwner + ConnectionManager.TableMedia + @" As galleryitems RIGHT OUTER JOIN
                         " + databaseOwner + ConnectionManager.TableGallery + @" ON galleryitems.PictureID = " + databaseOwner + ConnectionManager.TableGallery + @".GalleryImage LEFT OUTER JOIN
                         " + databaseOwner + ConnectionManager.TableCategories + @" ON " + databaseOwner + ConnectionManager.TableGallery + @".CategoryID = " + databaseOwner + ConnectionManager.TableCategories + @".CategoryID LEFT OUTER JOIN
                         " + databaseOwner + ConnectionManager.TableUsers + @" ON " + databaseOwner + ConnectionManager.TableGallery + @".UserID = " + databaseOwner + ConnectionManager.TableUsers + @".UserID" + @" 
WHERE  (" + databaseOwner + ConnectionManager.TableGallery + @".CategoryID IN (" + CategoryIDList + @"))
  AND  " + databaseOwner + ConnectionManager.TableGallery + @".isEnabled = 1)
Select  GalleryID, NumberOfViews ,ModuleID,CategoryID,isEnabled,Title,Description,DateCreated,DateLastModified,UserID,DisplayName,Email,CategoryTitle,CategoryDescription, GroupID, PictureID, UploaderUserID, FileName, MediaTitle, MediaDescription, MediaType, ThumbUrl, ShortEmbedUrl, ViewerThumb, Info, StartupImage, HiResVersion, LocaleCode, JournalId, RatingCount, RatingValue, DateUploaded, ByteSize,CreatedByUserID, CreatedOnDate, LastModifiedByUserID, LastModifiedOnDate FROM OrderedGalleries where RowNumber Between @startRowIndex and @maximumRows
            ",
                    connection);

                command.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = localeCode;
                // Unlike the module loader, the caller passes a 1-based start row and a row count
                // rather than a page number.
                command.Parameters.Add("@startRowIndex", SqlDbType.Int).Value = startRowIndex;
                // The inclusive end row is start plus count minus one; for example start 11 and
                // count 10 give BETWEEN 11 AND 20, exactly ten rows.
                command.Parameters.Add("@maximumRows", SqlDbType.Int).Value = startRowIndex + maximumRows - 1;
                SqlDataReader dr = command.ExecuteReader();
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        GalleryInfo galleryInfo = new GalleryInfo();
                        // Gallery core columns are cast without DBNull checks, so they must be
                        // non-null in every selected row.
                        galleryInfo.GalleryID = (int)dr[@"GalleryID"];
                        galleryInfo.Title = (string)dr[@"Title"];
                        galleryInfo.Description = (string)dr[@"Description"];
                        galleryInfo.DateCreated = (DateTime)dr[@"DateCreated"];
                        if (dr[@"DateLastModified"] != DBNull.Value)
                        {
                            galleryInfo.DateLastModified = (DateTime)dr[@"DateLastModified"];
                        }

                        galleryInfo.NumberOfViews = (int)dr[@"NumberOfViews"];

                        CategoryInfo ci = new CategoryInfo();
                        // Safe to cast without a null check: the IN filter on the gallery
                        // CategoryID never matches a null, so each returned row has one.
                        ci.CategoryID = (int)dr[@"CategoryID"];
                        if (dr[@"CategoryTitle"] != DBNull.Value)
                        {
                            ci.Title = (string)dr[@"CategoryTitle"];
                        }
                        if (dr[@"CategoryDescription"] != DBNull.Value)
                        {
                            ci.Description = (string)dr[@"CategoryDescription"];
                        }
                        galleryInfo.ParentCategory = ci;

                        // The gallery is added before its GalleryImage is filled in just below.
                        galleryInfoList.Add(galleryInfo);

                        GalleryMedia galleryMedia = new GalleryMedia();
                        // A null PictureID means the join found no cover media, so the placeholder
                        // branch below runs instead.
                        if (dr[@"PictureID"] != DBNull.Value)
                        {
                            galleryMedia.PictureID = (int)dr[@"PictureID"];
                            // The uploader is taken from the UserID column selected for the
                            // gallery row, with -1 when that column is null.
                            if (dr[@"UserID"] != DBNull.Value)
                            {
                                galleryMedia.UploaderUserID = (int)dr[@"UserID"];
                            }
                            else
                            {
                                galleryMedia.UploaderUserID = -1;
                            }
                            // FileName is cast without a DBNull check, so any media row used as a
                            // cover must have a file name.
                            galleryMedia.FileName = (string)dr[@"FileName"];
                            if (dr[@"MediaTitle"] != DBNull.Value)
                            {
                                galleryMedia.Title = (string)dr[@"MediaTitle"];
                            }
                            if (dr[@"MediaDescription"] != DBNull.Value)
                            {
                                galleryMedia.Description = (string)dr[@"MediaDescription"];
                            }
                            if (dr[@"ThumbUrl"] != DBNull.Value)
                            {
                                galleryMedia.ThumbUrl = (string)dr[@"ThumbUrl"];
                            }
                            if (dr[@"MediaType"] != DBNull.Value)
                            {
                                galleryMedia.MediaType = (string)dr[@"MediaType"];
                            }
                            if (dr[@"ShortEmbedUrl"] != DBNull.Value)
                            {
                                galleryMedia.ShortEmbedUrl = (string)dr[@"ShortEmbedUrl"];
                            }
                            if (dr[@"ViewerThumb"] != DBNull.Value)
                            {
                                galleryMedia.ViewerThumb = (string)dr[@"ViewerThumb"];
                            }
                            if (dr[@"Info"] != DBNull.Value)
                            {
                                galleryMedia.Info = (string)dr[@"Info"];
                            }
                            if (dr[@"StartupImage"] != DBNull.Value)
                            {
                                galleryMedia.StartupImage = (string)dr[@"StartupImage"];
                            }
                            if (dr[@"HiResVersion"] != DBNull.Value)
                            {
                                galleryMedia.HiResVersion = (string)dr[@"HiResVersion"];
                            }
                            if (dr[@"JournalId"] != DBNull.Value)
                            {
                                // The boxed int read from the column unboxes to int? directly.
                                galleryMedia.JournalId = (int?)dr[@"JournalId"];
                            }
                            if (dr[@"RatingCount"] != DBNull.Value)
                            {
                                galleryMedia.RatingCount = (int)dr[@"RatingCount"];
                            }
                            if (dr[@"RatingValue"] != DBNull.Value)
                            {
                                // Unboxing needs the exact boxed type, so RatingValue must come
                                // back from SQL as decimal or this cast throws.
                                galleryMedia.RatingValue = (decimal)dr[@"RatingValue"];
                            }
                            if (dr[@"DateUploaded"] != DBNull.Value)
                            {
                                galleryMedia.DateUploaded = (DateTime)dr[@"DateUploaded"];
                            }
                        }
                        else
                        {
                            // Galleries without cover media get a placeholder with PictureID 0,
                            // empty file name and thumbnail URL, and an image/jpg media type, so
                            // callers can render them the same way as galleries with a cover.
                            galleryMedia.PictureID = 0;
                            galleryMedia.FileName = @"";
                            galleryMedia.ThumbUrl = @"";
                            galleryMedia.MediaType = @"image/jpg";
                        }
                        galleryInfo.GalleryImage = galleryMedia;

                    }
                }
                command.Dispose();
            }
            return galleryInfoList;
        }

        //Get all galleries by category ID without paging
        public static List<GalleryInfo> LoadGalleriesFromCategoryIDList(string CategoryIDList, string localeCode)
        {
            string databaseOwner = ConnectionManager.GetObjectQualifier();
            List<GalleryInfo> galleryInfoList = new List<GalleryInfo>();
            // The IDs are joined into the IN clause as text; a null, empty or all-invalid list
            // becomes "0".
            CategoryIDList = ToSafeIdList(CategoryIDList);
            using (SqlConnection connection = ConnectionManager.GetDBConnection())
            {
                // Same joins and filter as the paged category loader but with no cover media, no
                // paging and no ORDER BY, so row order is up to SQL Server.
                SqlCommand command = new SqlCommand(
                    @"SELECT
                    GalleryID, NumberOfViews,"
                        + databaseOwner + ConnectionManager.TableGallery + @".ModuleID,"
                        + databaseOwner + ConnectionManager.TableGallery + @".CategoryID,"
                        + databaseOwner + ConnectionManager.TableCategories + @".isEnabled,"
                        + databaseOwner + ConnectionManager.TableGallery + @".Title,"
                        + databaseOwner + ConnectionManager.TableGallery + @".Description,"
                        + databaseOwner + ConnectionManager.TableGallery + @".DateCreated,"
                        + databaseOwner + ConnectionManager.TableGallery + @".DateLastModified,"
                        + databaseOwner + ConnectionManager.TableGallery + @".UserID,"
                        + databaseOwner + ConnectionManager.TableUsers + @".DisplayName,"
                        + databaseOwner + ConnectionManager.TableUsers + @".Email,"
                        + databaseOwner + ConnectionManager.TableCategories + @".Title As CategoryTitle,"
                        + databaseOwner + ConnectionManager.TableCategories + @".Description As CategoryDescription" + @"

FROM            " + databaseOwner + ConnectionManager.TableGallery + @"
LEFT OUTER JOIN " + databaseOwner + ConnectionManager.TableCategories + @" ON " + databaseOwner + ConnectionManager.TableGallery + @".CategoryID = " + databaseOwner + ConnectionManager.TableCategories + @".CategoryID
LEFT OUTER JOIN " + databaseOwner + ConnectionManager.TableUsers + @" ON " + databaseOwner + ConnectionManager.TableGallery + @".UserID = " + databaseOwner + ConnectionManager.TableUsers + @".UserID" + @" 
WHERE        (" + databaseOwner + ConnectionManager.TableGallery + @".CategoryID IN (" + CategoryIDList + @"))
  AND        " + databaseOwner + ConnectionManager.TableGallery + @".isEnabled = 1

            ",
                    connection);

                command.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = localeCode;
                SqlDataReader dr = command.ExecuteReader();
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        GalleryInfo galleryInfo = new GalleryInfo();
                        // Only the gallery core fields are mapped here; owner and category columns
                        // are selected but left off the result.
                        galleryInfo.GalleryID = (int)dr[@"GalleryID"];
                        galleryInfo.Title = (string)dr[@"Title"];
                        galleryInfo.Description = (string)dr[@"Description"];
                        galleryInfo.DateCreated = (DateTime)dr[@"DateCreated"];
                        if (dr[@"DateLastModified"] != DBNull.Value)
                        {
                            galleryInfo.DateLastModified = (DateTime)dr[@"DateLastModified"];
                        }

                        galleryInfo.NumberOfViews = (int)dr[@"NumberOfViews"];

                        // Returns an empty list, not null, when no enabled gallery belongs to the
                        // listed categories.
                        galleryInfoList.Add(galleryInfo);
                    }
                }
                command.Dispose();
            }
            return galleryInfoList;
        }

        //Keeps only whole numbers from a comma separated ID list
        private static string ToSafeIdList(string idList)
        {
            // Collects the accepted IDs in input order; duplicates are kept.
            List<string> ids = new List<string>();
            if (!string.IsNullOrEmpty(idList))
            {
                // Each comma-separated piece is trimmed before parsing, so " 7" is accepted but
                // "1.5", "abc" or a value past int range is dropped.
                foreach (string part in idList.Split(','))
                {
                    int id;
                    if (int.TryParse(part.Trim(), out id))
                    {
                        // Writes the number back with the invariant culture, so the text put into
                        // SQL is plain digits with an optional minus sign, for example "-3" or
                        // "42".
                        ids.Add(id.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    }
                }
            }
            // Falls back to "0" when nothing parsed, so the caller's IN (...) clause is never
            // empty; for example "x,,y" returns "0" and "5,x,9" returns "5,9".
            return ids.Count > 0 ? string.Join(",", ids) : "0";
        }
        #endregion
    }
}
