/*
 * Loads one page of galleries in a portal category with a single SQL query and maps each returned
 * row to a gallery with one cover media item and an owner. Gallery settings choose which media
 * kinds count, plus the sort column and direction. The flags widen visibility for admins, add blog
 * and news joins, or limit results to a group or an author. The query filters galleries, numbers
 * them, keeps the requested range, then left-joins misc data, a cover item and blog entries. The
 * total comes from a windowed count carried on each row, and journal likes are fetched for each
 * cover item that has a journal ID.
 */
namespace LanraVex.Modules.LanraVexGallery.CarouselGallery
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Web.SessionState;
    public partial class CarouselGalleryDataDB : IRequiresSessionState
    {
        /// <summary>
        /// Builds the query text from the settings and flags, binds the values as parameters, reads
        /// every row into a GalleryInfo with its cover GalleryMedia and GalleryAuthorInfo, and
        /// returns them with the total count of filtered galleries. Page is 1-based: page 1 maps to
        /// row numbers 1 through PageSize.
        /// </summary>
        public static GalleryInfoPaggingResults LoadCategryGalleriesbyModuleWithPageingByCategoryID(
           int PortalID, int CategoryID,
           int ModuleID, GravityGallerySettings ggs,
           string localeCode, int Page, int PageSize, bool AllGalleries, int UserId, bool checkNews, int userDNNID, int groupDNNID,
            bool isAdmin)
        {

            // The qualifier is concatenated in front of the module's table and function names
            // throughout the query text; the tables written with an explicit dbo prefix do not get
            // it.
            var objectQualifier = ConnectionManager.GetObjectQualifier();
            // First row number of the requested page, inclusive: Page 3 with PageSize 10 gives (3
            // - 1) * 10 + 1 = 21.
            int entryStart = (Page - 1) * PageSize + 1;
            // Last row number of the page, inclusive: Page 3 with PageSize 10 gives 30, so the
            // BETWEEN range is 21..30.
            int entryEnd = Page * PageSize;
            // Stays 0 when the query returns no rows.
            int totalNumberOfGalleries = 0;
            string mediaWhereCondition = string.Empty;
            // A media filter is built only when at least one media kind is hidden; with all three
            // shown the string stays empty and items are not limited by media kind.
            if ((!ggs.ShowImages) || (!ggs.ShowVideos) || (!ggs.ShowAudio))
            {
                if (ggs.ShowImages)
                {
                    // Images are first in the chain, so no separator is needed before this term.
                    mediaWhereCondition += "F.ImageUrl <> \'\'";
                }
                if (ggs.ShowVideos)
                {
                    // The OR separator is added only after an earlier term, so the first term
                    // never starts with OR.
                    if (!string.IsNullOrEmpty(mediaWhereCondition))
                    {
                        mediaWhereCondition += " OR ";
                    }
                    mediaWhereCondition += "F.VideoUrl <> \'\'";
                }
                if (ggs.ShowAudio)
                {
                    if (!string.IsNullOrEmpty(mediaWhereCondition))
                    {
                        mediaWhereCondition += " OR ";
                    }
                    mediaWhereCondition += "F.AudioUrl <> \'\'";
                }
                // Wrapping the terms in parentheses keeps the ORs from mixing with the surrounding
                // ANDs. With images and audio shown and videos hidden this yields " AND(
                // F.ImageUrl <> '' OR F.AudioUrl <> '' )".
                mediaWhereCondition = " AND( " + mediaWhereCondition + " )";
            }
            // Filled in reader order, which follows the ROW_NUMBER ordering of the page.
            List<GalleryInfo> results = new List<GalleryInfo>();
            using (SqlConnection connection = ConnectionManager.GetDBConnection())
            {
                // FilteredGalleries unions galleries tied to this module and user, where -1 acts
                // as a wildcard, with galleries linked through the module relation table; UNION
                // drops duplicate rows. Non-admins see only enabled galleries. A gallery is kept
                // only if it has an enabled item matching the media filter. PagedGalleries numbers
                // the rows, using the names of the sorting enum members as the ORDER BY column and
                // direction. COUNT(*) OVER () counts all rows before paging is applied. The outer
                // query keeps the page's range and joins the misc data, the cover item and blog
                // entries.
                SqlCommand SpCommand =
                    new SqlCommand(
                        "WITH FilteredGalleries AS (" +

                        " SELECT C.GalleryID, C.Title, C.Description, C.MediaToDisplay, " +
                        " C.ImagesToDisplay, C.VideosToDisplay, C.AudiosToDisplay, " +
                        " C.Date, C.DateLastModified, C.NumberOfViews  " +
                        " FROM " + objectQualifier + "LanraVexGallery_GalleryList C " +
                        " WHERE C.PortalID = @PortalID AND C.CategoryId = @CategoryId " +

                            (isAdmin ? "" : " AND  C.[Enabled] = 1 ") +
                            " AND (ModuleID = -1 or ModuleID = @ModuleID) " +
                            " AND (UserID = -1 or UserID = @UserID)  " +

                        " UNION " +

                        " SELECT C.GalleryID, C.Title, C.Description, C.MediaToDisplay,  " +
                           " C.ImagesToDisplay, C.VideosToDisplay, C.AudiosToDisplay,  " +
                           " C.Date, C.DateLastModified, C.NumberOfViews " +
                        " FROM " + objectQualifier + "LanraVexGallery_GalleryList C  " +
                        " INNER JOIN " + objectQualifier + "LanraVexGallery_GalleryModuleRelation M ON M.GalleryId = C.GalleryId " +
                        " WHERE C.PortalID = @PortalID AND  C.CategoryId = @CategoryId  " +
                            (isAdmin ? "" : " AND  C.[Enabled] = 1 ") +
                            " AND ((M.EnableOnAllModules = 1 OR M.ModuleId = @ModuleId) OR (UserID = @UserID))  " +

                        " ) , PagedGalleries AS  (SELECT *, ROW_NUMBER() OVER ( Order By " + Enum.GetName(typeof(GalleryItemsSortingTypes), ggs.GalleryItemsSorting) + " " + Enum.GetName(typeof(SortingDirectionTypes), ggs.GalleryItemsSortingDirection) + "  ) AS NumberedGalleries, COUNT(*) OVER () AS FilteredGalleriesCount " +

                        (checkNews ? " FROM FilteredGalleries INNER JOIN dbo.LanraVexGallery_GalleryBlogRelations ON FilteredGalleries.GalleryID = [dbo].LanraVexGallery_GalleryBlogRelations.GalleryID INNER JOIN      [dbo].Blog_Blogs On [dbo].[LanraVexGallery_GalleryBlogRelations].BlogID = [dbo].Blog_Blogs.BlogID       INNER JOIN       [dbo].Blog_Entries ON [dbo].Blog_Blogs.BlogID = [dbo].[Blog_Entries].BlogID       INNER JOIN       [dbo].LanraVexGallery_GalleryItems ON FilteredGalleries.GalleryID = [dbo].LanraVexGallery_GalleryItems.GalleryID " : " FROM FilteredGalleries") +

                        (groupDNNID > 0 ? (@" INNER JOIN  [dbo].UserRoles 
	                            on [dbo].UserRoles.RoleID = @GroupDnnID
	                            INNER JOIN  [dbo].Users 
	                            on [dbo].Users.UserID = [dbo].UserRoles.UserID
	                            INNER JOIN [dbo].Blog_Entries ON [dbo].Users.UserID = [dbo].Blog_Entries.AuthorUserID
		                        INNER JOIN  [dbo].LanraVexGallery_GalleryItems 
	                            ON [dbo].LanraVexGallery_GalleryItems.UploaderUserID = [dbo].Users.UserID
                        "): "" ) +

                        " WHERE (FilteredGalleries.GalleryID   IN (SELECT GalleryId FROM " + objectQualifier + "LanraVexGallery_GalleryItems F  " +
                         " WHERE ((F.PortalId = @" + "PortalID) AND (F.CategoryId = @" + "CategoryId))" +

                      " AND  F.[Enabled] = 1 " +
                        " AND ((F.ModuleId = -1 or F.ModuleId = @ModuleId))  " +
                        " AND (F.UserID = -1 or F.UserID = @UserID)  " +

                        mediaWhereCondition +
                            ")  " +
                          (checkNews ? " AND (Blog_Entries.PublishedOnDate < @publishdate OR [LanraVexGallery_GalleryItems].UploadedDate < @publishdate) " : "") +

                        "  ) " +

                         (userDNNID > 0 ? ((checkNews || groupDNNID > 0) ? " AND Blog_Entries.AuthorUserID = @UserDnnID" : " AND FilteredGalleries.GalleryID IN (SELECT R.GalleryID FROM dbo.LanraVexGallery_GalleryBlogRelations R INNER JOIN [dbo].Blog_Entries E ON R.BlogID = E.BlogID WHERE E.AuthorUserID = @UserDnnID)") : " ") +
                        ") SELECT * FROM (SELECT *,( SELECT COUNT(A.GalleryId) " +
                         " FROM " + objectQualifier + "LanraVexGallery_GalleryItems A  " +

                         " WHERE A.[Enabled] = 1 " +
                         " AND (A.ModuleId = @ModuleId ) AND (A.UserID = @UserID OR (A.PictureID IN (SELECT GalleryImageID " +
                         " FROM " + objectQualifier + "LanraVexGallery_GalleryItems WHERE GalleryID = PagedGalleries.GalleryID)))" +

                         (groupDNNID > 0 ? " AND A.UploaderUserID = [PagedGalleries].UploaderGroupID" : "") +
                         (userDNNID > 0 ? " AND A.UploaderUserID = @UserDnnID" : " ") +
                         " AND A.GalleryID = [PagedGalleries].GalleryID " + mediaWhereCondition + ") AS TotalGalleriesCount FROM PagedGalleries " +
                         " WHERE NumberedGalleries BETWEEN @startindex AND @endindex) Paged " +
                         " LEFT JOIN " + objectQualifier + "LanraVexGallery_GalleryMisc  " +
                         " ON ((" + objectQualifier + "LanraVexGallery_GalleryMisc.PortalID = @" + "PortalID) AND (" + objectQualifier + "LanraVexGallery_GalleryMisc.CategoryId = @" + "CategoryId)" +
                         " AND (" + objectQualifier + "LanraVexGallery_GalleryMisc.GalleryId = [Paged].GalleryId)) LEFT JOIN " + objectQualifier + "LanraVexGallery_GalleryItems NewTable ON [NewTable].PictureID = (Select Top 1 PictureID FROM " + objectQualifier + "LanraVexGallery_GalleryItems AS B WHERE B.GalleryID = [Paged].GalleryID  AND B.UploaderUserID = -1 AND [B].[Enabled] = 1 AND [B].ImageUrl <> '' AND [B].ImageUrl IS NOT NULL AND  " + objectQualifier + "LanraVexGallery_GetServerMediaType(B.ImageServerType) = 1 AND "+
                             "((B.ThumbUrl IS NOT NULL AND B.ThumbUrl !='' AND ( " + objectQualifier + "LanraVexGallery_GetServerMediaType(B.ThumbnailServerType) = 1)) " +
                                " OR ((B.ViewerThumb IS NOT NULL AND B.ViewerThumb !='' AND ( " + objectQualifier + "LanraVexGallery_GetServerMediaType(B.ViewerThumbServerType) = 1)) )) " +

                         " ORDER BY B.SortOrderIndex ASC ) OR NewTable.GalleryImageID = ( [Paged].ThumbnailImageID ) AND ([NewTable].ImageUrl <> '' AND [NewTable].ImageUrl IS NOT NULL)" +

                         " LEFT JOIN " + objectQualifier + "BlogsGalleries ON " + objectQualifier + "BlogsGalleries.GalleryID = [Paged].GalleryID LEFT JOIN " + objectQualifier + "Blog_Entries " + " ON " + objectQualifier + "BlogsGalleries.BlogID = " + objectQualifier + "Blog_Entries.BlogID "+

                    " WHERE NewTable.Enabled = 1 AND " + objectQualifier + "LanraVexGallery_GetServerMediaType(NewTable.ThumbnailServerType) = 1 AND (NewTable.ThumbUrl IS NOT NULL OR NewTable.ThumbUrl != '' )", connection);
                // Each value is bound as a typed parameter instead of being written into the query
                // text; only the object qualifier, the sort names, the media filter and the
                // flag-dependent joins are concatenated.
                SpCommand.Parameters.Add("@PortalID", System.Data.SqlDbType.Int).Value = PortalID;
                SpCommand.Parameters.Add("@CategoryID", System.Data.SqlDbType.Int).Value = CategoryID;
                SpCommand.Parameters.Add("@ModuleID", System.Data.SqlDbType.Int).Value = ModuleID;
                SpCommand.Parameters.Add("@UserID", System.Data.SqlDbType.Int).Value = UserId;
                SpCommand.Parameters.Add("@UserDnnID", System.Data.SqlDbType.Int).Value = userDNNID;
                SpCommand.Parameters.Add("@GroupDNNID", System.Data.SqlDbType.Int).Value = groupDNNID;
                SpCommand.Parameters.Add("@ThumbnailSizeWidth", System.Data.SqlDbType.Int).Value = ggs.GalleryThumbnailWidth;
                SpCommand.Parameters.Add("@ThumbnailSizeHeight", System.Data.SqlDbType.Int).Value = ggs.GalleryThumbnailHeight;
                SpCommand.Parameters.Add("@ThumbnailSizeScalingMode", System.Data.SqlDbType.Int).Value = ggs.Resizing;
                SpCommand.Parameters.Add("@LocaleCode", System.Data.SqlDbType.NVarChar, 20).Value = localeCode;
                // Used with BETWEEN on NumberedGalleries, which is inclusive at both ends.
                SpCommand.Parameters.Add("@startindex", System.Data.SqlDbType.Int).Value = entryStart;
                SpCommand.Parameters.Add("@endindex", System.Data.SqlDbType.Int).Value = entryEnd;
                SpCommand.Parameters.Add("@AllGalleries", System.Data.SqlDbType.Bit).Value = AllGalleries;
                // Current UTC time; it only takes part when checkNews adds the condition keeping
                // rows whose blog entry was published, or whose item was uploaded, before now.
                SpCommand.Parameters.Add("@publishdate", System.Data.SqlDbType.DateTime).Value = DateTime.UtcNow;

                SqlDataReader r = SpCommand.ExecuteReader();
                // With no rows the result holds an empty list and a total of 0.
                if (r.HasRows)
                {
                    while (r.Read())
                    {
                        var data = new GalleryInfo();
                        // These columns are cast directly, so they are expected to be non-null;
                        // the nullable ones below are checked against DBNull before casting.
                        data.GalleryID = (int)r["GalleryID"];
                        data.Title = (string)r["Title"];
                        if (r["Description"] != DBNull.Value)
                        {
                            data.Description = (string)r["Description"];
                        }
                        data.MediaToDisplay = (int)r["MediaToDisplay"];
                        data.ImagesToDisplay = (int)r["ImagesToDisplay"];
                        data.VideosToDisplay = (int)r["VideosToDisplay"];
                        data.AudiosToDisplay = (int)r["AudiosToDisplay"];
                        data.DateCreated = (System.DateTime)r["Date"];
                        if (r["DateLastModified"] != DBNull.Value)
                        {
                            data.DateLastModified = (System.DateTime)r["DateLastModified"];
                        }
                        data.NumberOfViews = (int)r["NumberOfViews"];
                        // News article fields come from the joined columns and stay unset when the
                        // join found nothing.
                        if (r["NewsArticleID"] != DBNull.Value)
                        {
                            data.NewsArticleID =
                                (int?)r["NewsArticleID"];
                        }

                        if (r["NewsArticleTitle"] != DBNull.Value)
                        {
                            data.NewsArticleTitle = (string)r["NewsArticleTitle"];
                        }
                        if (r["NewsArticleTitleLink"] != DBNull.Value)
                        {
                            data.NewsArticleTitleLink =(string)r["NewsArticleTitleLink"];
                        }

                        // A UserId of -1 means no user, so anonymous requests never get edit
                        // rights.
                        if (UserId != -1)
                        {
                            // In community mode the caller must also match userDNNID; outside it
                            // any signed-in user qualifies. In both cases the row must carry an
                            // uploader. For example, with community mode on, UserId 5 and
                            // userDNNID 7 leave CanUserEdit unset.
                            if ((ggs.EnableCommunityMode ? UserId == userDNNID : true) && r["UploaderUserID"] != DBNull.Value)
                            {
                                data.CanUserEdit = true;
                            }
                        }
                        
                        // The cover media is taken from the NewTable join, which picks the first
                        // enabled item in sort order that has an image and a usable thumbnail, or
                        // the item whose GalleryImageID matches the gallery's ThumbnailImageID.
                        var galleryI = new GalleryMedia();
                        if (r["PictureID"] != DBNull.Value)
                        {


                            galleryI.PictureID = (int)r["PictureID"];
                            if (r["UploaderUserID"] != DBNull.Value)
                            {
                                galleryI.UploaderUserID = (int)r["UploaderUserID"];
                            }
                            else {
                                // -1 stands for no uploader, the same convention the SQL uses for
                                // UserID and ModuleID.
                                galleryI.UploaderUserID = -1;
                            }
                            galleryI.FileName = (string)r["ImageUrl"];
                            if (r["Title"] != DBNull.Value)
                            {
                                galleryI.Title = (string)r["Title"];
                            }
                            if (r["ImageDescription"] != DBNull.Value)
                            {
                                galleryI.Description = (string)r["ImageDescription"];
                            }


                            // ThumbUrl and MediaType are cast without a DBNull check, so a null in
                            // either column throws an InvalidCastException.
                            galleryI.ThumbUrl = (string)r["ThumbUrl"];
                            galleryI.MediaType = (string)r["MediaType"];

                            if (r["EmbedUrl"] != DBNull.Value)
                            {
                                galleryI.ShortEmbedUrl = (string)r["EmbedUrl"];
                            }


                            if (r["ViewerThumb"] != DBNull.Value)
                            {
                                galleryI.ViewerThumb = (string)r["ViewerThumb"];
                            }

                            if (r["Info"] != DBNull.Value)
                            {
                                galleryI.Info = (string)r["Info"];
                            }

                            if (r["StartupImage"] != DBNull.Value)
                            {
                                galleryI.StartupImage = (string)r["StartupImage"];
                            }
                            if (r["HiResVersion"] != DBNull.Value)
                            {
                                galleryI.HiResVersion = (string)r["HiResVersion"];
                            }

                            if (r["JournalID"] != DBNull.Value)
                            {
                                galleryI.JournalId =
                                    (int?)r["JournalID"];
                            }

                            if (r["RatingCount"] != DBNull.Value)
                            {
                                galleryI.RatingCount = (int)r["RatingCount"];
                            }

                            if (r["RatingValue"] != DBNull.Value)
                            {
                                galleryI.RatingValue = (decimal)r["RatingValue"];
                            }

                            if (r["UploadedDate"] != DBNull.Value)
                            {
                                galleryI.DateUploaded = (System.DateTime)r["UploadedDate"];
                            }

                            // ThumbCreated only records whether the row has a ThumbnailImageID
                            // value; the value itself is not kept.
                            if (r["ThumbnailImageID"]!=DBNull.Value)
                            {
                                galleryI.ThumbCreated = true;
                            }
                            else {
                                galleryI.ThumbCreated = false;
                            }

                            // This is one journal lookup per row that has a journal ID, done
                            // through the DNN service locator while the reader is still open.
                            if (galleryI.JournalId.HasValue)
                            {

                                var journalItem = DotNetNuke.Framework.ServiceLocator<DotNetNuke.Services.Journal.IJournalController, DotNetNuke.Services.Journal.JournalController>.Instance.GetJournalItem(PortalID, UserId, galleryI.JournalId.Value);

                                if (journalItem != null && journalItem.JournalXML != null)
                                {
                                    // The XPath "//likes/like" matches like elements anywhere in
                                    // the journal XML. Their count becomes the like total, and any
                                    // like whose uid attribute, parsed as an integer, equals
                                    // UserId marks the item as liked by this user.
                                    var likeNode = journalItem.JournalXML.DocumentElement.SelectNodes("//likes/like");

                                    if (likeNode != null)
                                    {
                                        galleryI.NumberOfJournalLikes = likeNode.Count;
                                        foreach (System.Xml.XmlNode node in likeNode)
                                        {
                                            if (System.Convert.ToInt32(node.Attributes["uid"].Value.ToString()) == UserId)
                                            {
                                                galleryI.LikedByThisUserInJournal = true;
                                            }

                                        }
                                    }
                                }
                            }

                        }
                        else {
                            // The placeholder cover uses PictureID 0, a fixed empty image path and
                            // the "image" media type, so a gallery without a usable item still
                            // gets an image.
                            galleryI.PictureID = 0;
                            galleryI.FileName = "/DesktopModules/LanraVexGallery/Images/empty.gif";
                            galleryI.MediaType = "image";
                        }

                        data.GalleryImage = galleryI;


                        // The owner comes from the same row's uploader columns, not from a
                        // separate lookup.
                        var n = new GalleryAuthorInfo();
                        if (r["UploaderUserID"] != DBNull.Value)
                        {
                            n.UserID = (int)r["UploaderUserID"];


                        }
                        else {
                            // -1 again marks a missing uploader.
                            n.UserID = -1;
                        }

                        if (r["FullName"] != DBNull.Value)
                        {
                            n.DisplayName = (string)r["FullName"];

                        }
                        else {
                            // Galleries without a stored full name are shown under this fixed
                            // name.
                            n.DisplayName = "Anonymous";
                        }



                        if (r["Email"] != DBNull.Value)
                        {
                            n.Email = (string)r["Email"];
                        }

                        // The total is overwritten on every row; each row carries the same
                        // count of filtered galleries.
                        totalNumberOfGalleries = (int)r["FilteredGalleriesCount"];
                        data.GalleryOwner = n;
                        results.Add(data);
                    }
                }
                // The command is disposed explicitly, while the using block disposes the
                // connection when it closes.
                SpCommand.Dispose();
            }
            // TotalNumberOfGalleriesToDisplay counts every filtered gallery, not only this page,
            // so 45 galleries at 10 per page come back as 10 items with a total of 45.
            var result = new GalleryInfoPaggingResults();
            result.GalleryInfoList = results;
            result.TotalNumberOfGalleriesToDisplay = totalNumberOfGalleries;
            return result;
        }
    }
}
