/*
 * Reads gallery categories from SQL Server for display and for module settings. Each method builds
 * its own SQL text, prefixing every table name with the object qualifier, and opens a connection
 * from ConnectionManager inside a using block. It binds values as typed parameters and maps each
 * row into CategoryInfo objects. The paged loader is the most involved: it filters by module,
 * access mode, owner, group and media type, and attaches each category's cover media. It also adds
 * journal like counts for the current user. The other three methods return plain lists of ID,
 * title and description, or a category count.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Xml;
using System.Data.SqlClient;
using System.Data;
using DotNetNuke.Common;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Journal;
using DotNetNuke.Framework;

namespace LanraVex.Modules.LanraVexGallery
{
    public  partial class GravityGalleryDataDB : System.Web.SessionState.IRequiresSessionState
    {
        #region // SESSION //
        #endregion

        #region // VIEW //
        #region // CATEGORIES //
        /// <summary>
        /// Returns one page of categories for a module, plus the total number that match before
        /// paging. Page is 1-based. A UserID of -1 is treated as no signed-in user. A groupDNNID
        /// above zero limits the results to that group, and a userDNNID above zero limits them to
        /// that media owner. allowToUpload also lets the user's own categories through when they
        /// have no cover image.
        /// </summary>
        public static CategoryInfoPaggingResults LoadModuleCategoriesWithInfoAndPaging(int PortalID,int ModuleID ,GravityGallerySettings ggs,string localeCode,int Page, int PageSize, bool AllGalleries, int UserID,int userDNNID,int groupDNNID,bool allowToUpload)
        {
            string strObjectQualifier = ConnectionManager.GetObjectQualifier();
            // The bounds are inclusive and are compared with RowNumber. For example, Page=3 and
            // PageSize=10 give rows 21 to 30, while Page=1 gives rows 1 to PageSize.
            int fromRec = (Page - 1) * PageSize + 1;
            int toRec = Page * PageSize;
            // This stays 0 when the query returns no rows, because the total is only read from row
            // data.
            int totalNumberOfCategoriesToDisplay = 0;

            List<CategoryInfo> myCategoryInfo = new List<CategoryInfo>();

            string whereFilter=string.Empty;
            // A media-type filter is built only when at least one of the three types is hidden.
            // For example, images and audio shown with videos hidden gives " AND (
            // GM.MediaType='image' OR GM.MediaType='audio' )". With all three shown, no filter is
            // added.
            if (!ggs.ShowImages || !ggs.ShowVideos || !ggs.ShowAudio)
            {
                
                if (ggs.ShowImages)
                {
                    whereFilter += "GM.MediaType='image'";
                   
                }
                if (ggs.ShowVideos)
                {
                    // The OR separator is added only after an earlier term, so the first term
                    // never starts with OR.
                    if (!string.IsNullOrEmpty(whereFilter))
                    {
                        whereFilter += " OR ";
                    }
                    whereFilter += "GM.MediaType='video'";
                }
                if (ggs.ShowAudio)
                {
                    if (!string.IsNullOrEmpty(whereFilter))
                    {
                        whereFilter += " OR ";
                    }
                    whereFilter += "GM.MediaType='audio'";
                }
                // The parentheses keep the ORs from binding to the surrounding AND chain once this
                // text is appended to the WHERE clause. Because the filter tests the LEFT JOINed
                // media of the inner query, a category qualifies when any of its media has a shown
                // type. A category with no media fails the test, because its MediaType is NULL.
                whereFilter = " AND ( " + whereFilter + " )";
            }
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                // The CTE counts the linked group rows for each category in this portal and
                // locale. COUNT over the LEFT JOINed column yields 0 for a category with no group
                // links.
                string qry = " WITH CTE_GroupsCount AS ( SELECT CP.PortalID,CP.CategoryID,CP.LocaleCode,COUNT(GP.CategoryID) as NumberOfGroups  ";
                qry += " FROM "+strObjectQualifier+"LanraVexGallery_CategoriesPortals CP ";
                qry += " LEFT JOIN " + strObjectQualifier + "LanraVexGallery_CategoriesGroups GP ";
                qry += " ON CP.PortalID = GP.PortalID and CP.CategoryID=GP.CategoryID ";
                qry += " WHERE CP.PortalID = @PortalID AND CP.LocaleCode=@LocaleCode GROUP BY CP.PortalID,CP.CategoryID,CP.LocaleCode ) ";

                qry += " SELECT [RowNumber] , [TotalCount] ,  C1.PortalID, ";
                qry += " C1.CategoryID,CD.Title,CD.Description, ";
                // The thumbnail key is built as width_height_resizing_filename. For example, 200,
                // 150, 1 and "a.jpg" give "200_150_1_a.jpg".
                qry += " CONVERT(nvarchar(10),@ThumbWidth) + '_' + CONVERT(nvarchar(10),@ThumbHeight) + '_' + CONVERT(nvarchar(10),@Resizing) + '_' + GM.FileName as ThumbUrl, ";
                qry += " GM.Title as MediaTitle, GM.Description as MediaDescription, GM.PictureID, GM.FileName, GM.MediaType, ";
                qry += " GM.UploaderUserID, GM.ShortEmbedUrl, GM.StartupImage, GM.ViewerThumb,GM.Info,GM.HiResVersion,GM.JournalId,GM.RatingCount,GM.RatingValue, ";
                qry += " GM.DateUploaded, ";
                qry += " GM.ThumbCreated, ";
                qry += " GM.WebpThumbCreated, ";
                qry += "  group_count.NumberOfGroups, ";
                // CanUserEdit is 1 when the category's ParentUsername text equals the user ID
                // written as text, otherwise NULL. The reader checks it for DBNull further down.
                qry += " CASE WHEN group_count.ParentUsername=CONVERT(varchar(50),@UserID) THEN 1 ";
                qry += " ELSE NULL END AS CanUserEdit " ;
                // The ORDER BY uses the enum member names of the sorting settings as written in
                // the query, so each name must be a valid column or expression here. ROW_NUMBER
                // and count(*) over() are evaluated after the GROUP BY below, so they number and
                // count categories rather than media rows. That makes TotalCount the number of
                // matching categories before paging, repeated on every row.
                qry += " FROM ( SELECT ROW_NUMBER() OVER (ORDER BY " + System.Enum.GetName(typeof(CategoryItemsSortingTypes), ggs.CategoryItemsSorting) + " " + System.Enum.GetName(typeof(SortingDirectionTypes), ggs.CategoryItemsSortingDirection) + " ) AS RowNumber , ";
                qry += " 	   count(*) over() AS TotalCount,C.PortalID,C.CategoryID,CP.ParentUsername, ";
                qry += " CTE_GroupsCount.NumberOfGroups as NumberOfGroups ";
                qry += " FROM "+strObjectQualifier+"LanraVexGallery_Categories C  ";
                qry += " INNER JOIN " + strObjectQualifier + "LanraVexGallery_CategoriesPortals CP ON C.PortalID=CP.PortalID AND C.CategoryID=CP.CategoryID ";
                qry += " 	INNER JOIN CTE_GroupsCount ON CP.PortalID = CTE_GroupsCount.PortalID and CP.CategoryID = CTE_GroupsCount.CategoryID and CP.LocaleCode = CTE_GroupsCount.LocaleCode " ;
                // This join exists so the media-type filter can test every media item of a
                // category. The GROUP BY further down collapses the resulting multiple rows back
                // to one per category.
                qry += " LEFT JOIN " + strObjectQualifier + "LanraVexGallery_GalleryMedias GM ON C.PortalID=GM.PortalID AND C.CategoryID=GM.CategoryID ";
                // The group tables are joined only when a group filter is requested. As inner
                // joins, they drop categories with no link to a group.
                if (groupDNNID > 0)
                {
                    qry += " INNER JOIN " + strObjectQualifier + "LanraVexGallery_CategoriesGroups CG ON CP.PortalID=CG.PortalID AND CP.CategoryID=CG.CategoryID ";
                    qry += " INNER JOIN " + strObjectQualifier + "LanraVexGallery_Groups G ON CG.GroupId=G.GroupId ";
                    qry += " INNER JOIN " + strObjectQualifier + "LanraVexGallery_GroupsModules GMO ON G.GroupId=GMO.GroupId ";
                }

                // When uploading is allowed, a category without a cover image (ImageID not above
                // 0) still appears if the current user is its ParentUsername.
                qry += " WHERE " + (allowToUpload ? "(C.ImageID>0 OR CP.ParentUsername=CONVERT(varchar(50),@UserID))" : "C.ImageID>0") + " AND CP.LocaleCode=@LocaleCode  AND C.ShowCategory=1 ";
                qry += " AND C.PortalID=@PortalID ";
                // A category must either be visible in this module, or, when all galleries are
                // requested, be marked for multi-import.
                qry += " AND (VisibleInModule=@ModuleID OR (@AllGalleries=1 AND AllowMultiImport=1)) ";
                // When @AllGalleries is 0, the access test passes outright. Otherwise the category
                // must have AccessMode 1, or, for a signed-in user, be owned by that user or have
                // AccessMode 3 without the current-portal limit. This line leaves three
                // parentheses open, and they are closed below.
                qry += " AND (@AllGalleries=0 OR AccessMode=1 OR (@UserID<>-1 AND (C.UserID=@UserID OR (AccessMode=3 AND LimitAccessToCurrentPortalUsers=0) ";
                // When media is loaded by user ID, AccessMode 3 categories limited to portal users
                // also pass if their media owner is a user for whom the ancestors function returns
                // the current user.
                if (ggs.LoadMediaByUserId)
                {
                    qry += " OR (AccessMode=3 AND LimitAccessToCurrentPortalUsers=1 AND C.MediaUserID IN (SELECT DISTINCT A.UserID FROM " + strObjectQualifier + "aspnet_ObviNor_ApplicationUserMembership as A  CROSS APPLY [dbo].[aspnet_ObviNor_GetAncestorsForUser](A.UserID) AS B WHERE A.UserID <>@UserID AND  @UserID IN ( B.UserID))) ";
                }
                // This closes the three parentheses opened above, so the optional ancestor clause
                // stays inside the same OR list.
                qry += " ))) ";
                qry += whereFilter;
                if (groupDNNID > 0)
                {
                    qry += "  AND CG.GroupID=@groupID ";
                }
                if (userDNNID > 0)
                {
                    qry += "  AND C.MediaUserID=@MediaUserID ";
                }
                // AccessMode 3 categories with no linked groups are hidden from everyone except
                // the category's owner.
                qry += " AND NOT(AccessMode=3 AND CTE_GroupsCount.NumberOfGroups=0 AND C.UserID<>@UserID) ";
                // This collapses the media-joined rows to one per category and carries the owner
                // name and group count out to the outer query.
                qry += " GROUP BY C.PortalID,C.CategoryID,CP.ParentUsername,CTE_GroupsCount.NumberOfGroups ) as group_count  ";
                // The outer query re-reads each category, its localized text and its cover media
                // by ImageID. This GM is the cover picture, not the media used for filtering
                // inside.
                qry += " INNER JOIN "+strObjectQualifier+"LanraVexGallery_Categories C1 ON group_count.PortalID=C1.PortalID AND group_count.CategoryID=C1.CategoryID ";
                qry += " INNER JOIN " + strObjectQualifier + "LanraVexGallery_CategoriesLocalized CD ON C1.PortalID=CD.PortalID AND C1.CategoryID=CD.CategoryID ";
                qry += " LEFT JOIN " + strObjectQualifier + "LanraVexGallery_GalleryMedias GM ON C1.ImageID=GM.PictureID ";
                // Only rows inside the requested page are kept, and the localized text is limited
                // to the requested locale.
                qry += " WHERE RowNumber >= @StartRecord and RowNumber <= @EndRecord   AND (CD.LocaleCode=@LocaleCode  OR CD.LocaleCode IS NULL) ";
                qry += " ORDER BY RowNumber";
                // RECOMPILE makes SQL Server build a fresh plan on every run, because the query
                // text and filters vary with the settings and parameters.
                qry += " OPTION (RECOMPILE)";
                SqlCommand myCommand = new SqlCommand(qry, myConnection);
                myCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                myCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;

                myCommand.Parameters.Add("@ThumbWidth", SqlDbType.Int).Value = ggs.CategoryThumbnailWidth;
                myCommand.Parameters.Add("@ThumbHeight", SqlDbType.Int).Value = ggs.CategoryThumbnailHeight;
                myCommand.Parameters.Add("@Resizing", SqlDbType.Int).Value = ggs.Resizing;

                myCommand.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = localeCode;

                myCommand.Parameters.Add("@StartRecord", SqlDbType.Int).Value = fromRec;
                myCommand.Parameters.Add("@EndRecord", SqlDbType.Int).Value = toRec;
                myCommand.Parameters.Add("@AllGalleries", SqlDbType.Bit).Value = AllGalleries;
                myCommand.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                myCommand.Parameters.Add("@MediaUserID", SqlDbType.Int).Value = userDNNID;
                myCommand.Parameters.Add("@groupID", SqlDbType.Int).Value = groupDNNID;
                myCommand.Parameters.Add("@UtcNow", SqlDbType.DateTime).Value = DateTime.UtcNow;
                
                SqlDataReader myReader = myCommand.ExecuteReader();

                if (myReader.HasRows)
                {
                    while (myReader.Read())
                    {
                        CategoryInfo aCategoryInfo = new CategoryInfo();

                        // Title and Description are cast directly, so a DBNull in either would
                        // throw InvalidCastException.
                        aCategoryInfo.CategoryID = (int)myReader["CategoryID"];
                        aCategoryInfo.Title = (string)myReader["Title"];
                        aCategoryInfo.Description = (string)myReader["Description"];
                        // GalleriesToDisplay receives the linked group count from the CTE, which
                        // is 0 when the category has no group links.
                        aCategoryInfo.GalleriesToDisplay = (int)myReader["NumberOfGroups"];
                        // Edit rights are granted only to a signed-in user whose ID matched
                        // ParentUsername in the query.
                        if (UserID != -1 && myReader["CanUserEdit"] != DBNull.Value)
                        {
                            aCategoryInfo.CanUserEdit = true;
                        }

                        //that's the category media info
                        GalleryMedia aMedia = new GalleryMedia();
                        // A DBNull PictureID means the cover LEFT JOIN found no media, so the else
                        // branch substitutes a placeholder.
                        if (myReader["PictureID"] != DBNull.Value)
                        {
                            aMedia.PictureID = (int)myReader["PictureID"];
                            aMedia.UploaderUserID = (int)myReader["UploaderUserID"];
                            aMedia.FileName = (string)myReader["FileName"];
                            if (myReader["MediaTitle"] != DBNull.Value)
                            {
                                aMedia.Title = (string)myReader["MediaTitle"];
                            }
                            if (myReader["MediaDescription"] != DBNull.Value)
                            {
                                aMedia.Description = (string)myReader["MediaDescription"];
                            }
                            
                            aMedia.ThumbUrl = (string)myReader["ThumbUrl"];
                            aMedia.MediaType = (string)myReader["MediaType"];
                            if (myReader["ShortEmbedUrl"] != DBNull.Value)
                            {
                                aMedia.ShortEmbedUrl = (string)myReader["ShortEmbedUrl"];
                            }
                            if (myReader["ViewerThumb"] != DBNull.Value)
                            {
                                aMedia.ViewerThumb = (string)myReader["ViewerThumb"];
                            }
                            if (myReader["Info"] != DBNull.Value)
                            {
                                aMedia.Info = (string)myReader["Info"];
                            }

                            if (myReader["StartupImage"] != DBNull.Value)
                            {
                                aMedia.StartupImage = (string)myReader["StartupImage"];
                            }

                            if (myReader["HiResVersion"] != DBNull.Value)
                            {
                                aMedia.HiResVersion = (string)myReader["HiResVersion"];
                            }

                            if (myReader["JournalId"] != DBNull.Value)
                            {
                                // A boxed int unboxes directly to int?, so JournalId gets a value
                                // only when the column is not DBNull.
                                aMedia.JournalId = (int?)myReader["JournalId"];
                            }
                            if (myReader["RatingCount"] != DBNull.Value)
                            {
                                aMedia.RatingCount = (int)myReader["RatingCount"];
                            }
                            if (myReader["RatingValue"] != DBNull.Value)
                            {
                                aMedia.RatingValue = (decimal)myReader["RatingValue"];
                            }
                            if (myReader["DateUploaded"] != DBNull.Value)
                            {
                                aMedia.DateUploaded = (DateTime)myReader["DateUploaded"];
                            }
                            // Only the nullness of ThumbCreated is tested, so any non-null value
                            // counts as created. The same holds for WebpThumbCreated.
                            if (myReader["ThumbCreated"] != DBNull.Value)
                            {
                                aMedia.ThumbCreated = true;
                            }
                            else
                            {
                                aMedia.ThumbCreated = false;
                            }
                            if (myReader["WebpThumbCreated"] != DBNull.Value)
                            {
                                aMedia.WebpThumbCreated = true;
                            }
                            else
                            {
                                aMedia.WebpThumbCreated = false;
                            }
                            if (aMedia.JournalId.HasValue)
                            {
                                // The journal item is fetched once for each row whose cover has a
                                // JournalId, inside the read loop.
                                JournalItem journal = JournalController.Instance.GetJournalItem(PortalID, UserID, aMedia.JournalId.Value);
                                if (journal != null && journal.JournalXML != null)
                                {
                                    // The absolute XPath selects every like element under
                                    // item/likes that has a username child. Their count becomes
                                    // the like total.
                                    XmlNodeList likesNodes = journal.JournalXML.DocumentElement.SelectNodes("/item/likes/like[username]");

                                    if (likesNodes != null)
                                    {
                                        aMedia.NumberOfJournalLikes = likesNodes.Count;
                                        foreach (XmlNode likeNode in likesNodes)
                                        {
                                            // The userID attribute is parsed for each like. A like
                                            // without that attribute, or with a non-numeric value,
                                            // would throw here and end the load.
                                            if (Convert.ToInt32(likeNode.Attributes["userID"].Value.ToString()) == UserID)
                                            {
                                                aMedia.LikedByThisUserInJournal = true;
                                            }
                                        }
                                    }

                                }
                            }
                        }
                        else
                        {
                            // Categories without a cover get a placeholder image entry with
                            // PictureID 0 and the image media type.
                            aMedia.PictureID = 0;
                            aMedia.FileName = "generic_folder.jpg";
                            aMedia.MediaType = "image";
                        }
                        // Every row carries the same window count, so overwriting the total on
                        // each row leaves the correct value.
                        totalNumberOfCategoriesToDisplay = (int)myReader["TotalCount"];

                        aCategoryInfo.CatetoryImage = aMedia;

                        myCategoryInfo.Add(aCategoryInfo);
                    }
                }


                myCommand.Dispose();
            }
           


            // When no rows match, the result holds an empty list and a total of 0.
            CategoryInfoPaggingResults CategoryInfoPaggingResults = new CategoryInfoPaggingResults();
            CategoryInfoPaggingResults.CategoryInfoList = myCategoryInfo;
            CategoryInfoPaggingResults.TotalNumberOfCategoriesToDisplay = totalNumberOfCategoriesToDisplay;
            return CategoryInfoPaggingResults;
        }
        #endregion
        #endregion

        #region // MODULE SETTINGS //
        #region // sub galleries //

        /// <summary>
        /// Returns the categories linked to a module through the category-module table, in the
        /// given locale, sorted by localized title. Only the ID, title and description are filled
        /// in. The query does not test portal, visibility or access.
        /// </summary>
        public static List<CategoryInfo> LoadModuleCategories(int ModuleID, string localeCode)
        {

            string strObjectQualifier = ConnectionManager.GetObjectQualifier();

            List<CategoryInfo> myCategoryInfo = new List<CategoryInfo>();

            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                string qry = " SELECT C.PortalID,C.CategoryID,CD.Title,CD.Description";
                qry += " FROM "+strObjectQualifier+"LanraVexGallery_Categories C  ";
                qry += " INNER JOIN " + strObjectQualifier + "LanraVexGallery_CategoriesLocalized CD ON C.PortalID=CD.PortalID AND C.CategoryID=CD.CategoryID ";
                qry += " INNER JOIN " + strObjectQualifier + "LanraVexGallery_CategoriesModules CM ON C.PortalID=CM.PortalID AND C.CategoryID=CM.CategoryID ";
                qry += " WHERE CD.LocaleCode=@LocaleCode  AND CM.ModuleID=@ModuleID ";
                qry += " ORDER BY CD.Title";
                SqlCommand myCommand = new SqlCommand(qry, myConnection);
                myCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                myCommand.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = localeCode;

                SqlDataReader myReader = myCommand.ExecuteReader();

                if (myReader.HasRows)
                {
                    while (myReader.Read())
                    {
                        CategoryInfo aCategoryInfo = new CategoryInfo();
                        aCategoryInfo.CategoryID = (int)myReader["CategoryID"];
                        aCategoryInfo.Title = (string)myReader["Title"];
                        // As in the paged loader, a DBNull Description would make this cast throw.
                        aCategoryInfo.Description = (string)myReader["Description"];
                        myCategoryInfo.Add(aCategoryInfo);
                    }
                }


                myCommand.Dispose();
            }
            return myCategoryInfo;
        }

        /// <summary>
        /// Returns every category of a portal that has text in the given locale, sorted by title.
        /// The query does not test ShowCategory, module visibility or access mode.
        /// </summary>
        public static List<CategoryInfo> LoadPortalCategories(int PortalID, string localeCode)
        {

            string strObjectQualifier = ConnectionManager.GetObjectQualifier();
            List<CategoryInfo> myCategoryInfo = new List<CategoryInfo>();
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                string qry = " SELECT C.PortalID,C.CategoryID,CD.Title,CD.Description";
                qry += " FROM " + strObjectQualifier + "LanraVexGallery_Categories C  ";
                qry += " INNER JOIN " + strObjectQualifier + "LanraVexGallery_CategoriesLocalized CD ON C.PortalID=CD.PortalID AND C.CategoryID=CD.CategoryID ";
                qry += " WHERE CD.LocaleCode=@LocaleCode  AND C.PortalID=@PortalID ";
                qry += " ORDER BY CD.Title";
                SqlCommand myCommand = new SqlCommand(qry, myConnection);
                myCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                myCommand.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = localeCode;

                SqlDataReader myReader = myCommand.ExecuteReader();

                if (myReader.HasRows)
                {
                    while (myReader.Read())
                    {
                        CategoryInfo aCategoryInfo = new CategoryInfo();
                        aCategoryInfo.CategoryID = (int)myReader["CategoryID"];
                        aCategoryInfo.Title = (string)myReader["Title"];
                        aCategoryInfo.Description = (string)myReader["Description"];
                        myCategoryInfo.Add(aCategoryInfo);

                    }
                }


                myCommand.Dispose();
            }
            return myCategoryInfo;
        }

        /// <summary>
        /// Counts all categories of a portal regardless of locale or visibility. It returns 0 when
        /// the scalar result is null or DBNull.
        /// </summary>
        public static int GetPortalCategoriesCount(int PortalID)
        {

            string strObjectQualifier = ConnectionManager.GetObjectQualifier();
            int count = 0;
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                string qry = " SELECT count(C.CategoryID)";
                qry += " FROM " + strObjectQualifier + "LanraVexGallery_Categories C  ";
                qry += " WHERE C.PortalID=@PortalID ";
                SqlCommand myCommand = new SqlCommand(qry, myConnection);
                myCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;

                object result = myCommand.ExecuteScalar();
                // ExecuteScalar reads the first column of the first row, which here is the COUNT
                // result. Convert.ToInt32 unboxes it to an int.
                if (result != null && result != DBNull.Value)
                {
                    count = Convert.ToInt32(result);
                }
                myCommand.Dispose();
            }
            return count;
        }
        #endregion
        #endregion
    }
}
