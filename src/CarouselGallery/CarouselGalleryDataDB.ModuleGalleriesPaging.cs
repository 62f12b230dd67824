/*
 * Loads one page of galleries for a gallery module, each with its cover media item, owner details
 * and journal likes, plus the total number of matching galleries. A single SQL query is built from
 * the module settings and the caller's identity. It filters by portal, module, locale, publish
 * window, role and user permissions and enabled media types, and is paged with OFFSET/FETCH. Each
 * row is mapped into a GalleryInfo holding a GalleryMedia and a GalleryAuthorInfo, with defaults
 * for empty nullable columns. For media linked to a journal item, likes are read from the journal
 * XML through the DNN journal controller.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualBasic;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data;
using System.Xml;
using Newtonsoft.Json;
using System.Drawing;

namespace LanraVex.Modules.LanraVexGallery.CarouselGallery
{
    public partial class CarouselGalleryDataDB : System.Web.SessionState.IRequiresSessionState
    {
        #region Gallery methods

        /// <summary>
        /// Loads the category galleries by module with pageing.
        /// </summary>
        /// <param name="PortalID">The portal ID.</param>
        /// <param name="ModuleID">The module ID.</param>
        /// <param name="ggs">The GGS.</param>
        /// <param name="localeCode">The locale code.</param>
        /// <param name="Page">The Page.</param>
        /// <param name="PageSize">Size of the page.</param>
        /// <param name="AllGalleries">if set to <c>true</c> [all galleries].</param>
        /// <param name="UserID">The user ID.</param>
        /// <param name="checkNews">if set to <c>true</c> [check news].</param>
        /// <param name="userDNNID">The user DNNID.</param>
        /// <param name="groupDNNID">The group DNNID.</param>
        /// <param name="isAdmin">if set to <c>true</c> [is admin].</param>
        /// <returns></returns>
        public static GalleryInfoPaggingResults LoadCategoryGalleriesbyModuleWithPageing(int PortalID, int ModuleID, GravityGallerySettings ggs, string localeCode, int Page, int PageSize, bool AllGalleries, int UserID, bool checkNews,
           int userDNNID, int groupDNNID, bool isAdmin)
        {
            // Object qualifier prepended to every table and function name in the query, so it
            // finds the module's tables when the installation uses prefixed table names.
            string ss = ConnectionManager.GetObjectQualifier();
            // First and last 1-based row numbers of the requested page. For example, Page=3 and
            // PageSize=10 give 21 and 30, which the query turns into OFFSET 20 and FETCH NEXT 10.
            int num1 = ((Page-1) * PageSize) + 1;
            int num2 = (Page * PageSize);
            // Stays 0 when the page returns no rows, including a page past the end, because it is
            // only set inside the read loop.
            int TotalNumberOfGalleriesToDisplay = 0;

            // Extra WHERE clause restricting media types. It stays empty, adding no restriction,
            // when images, videos and audio are all enabled.
            string mediaFilterType = string.Empty;

            // Each enabled media type adds its own condition, joined with OR, and the result is
            // wrapped as "AND (...)". For example, with only videos enabled the filter keeps
            // galleries that have a cover item and ImagesToDisplay=0.
            if (!ggs.ShowImages || !ggs.ShowVideos || !ggs.ShowAudio)
            {
                // prepare media filter
                if (ggs.ShowImages)
                {
                    mediaFilterType += "(PictureID IS NOT NULL)";
                }

                if (ggs.ShowVideos)
                {
                    if (!string.IsNullOrEmpty(mediaFilterType))
                    {
                        mediaFilterType += " OR ";
                    }

                    // Placed after the image clause, so the OR separator is only added when the
                    // image condition already exists.
                    mediaFilterType += "((PictureID IS NOT NULL) AND (ImagesToDisplay=0)) ";
                }

                if (ggs.ShowAudio)
                {
                    if (!string.IsNullOrEmpty(mediaFilterType))
                    {
                        mediaFilterType += " OR ";
                    }

                    // Audio galleries are those with a cover item that show neither images nor
                    // videos.
                    mediaFilterType += "((PictureID IS NOT NULL) AND (ImagesToDisplay=0) AND (VideosToDisplay=0))";
                }

                // wrap
                mediaFilterType = "AND (" + mediaFilterType + ") ";
            }

            // Collects the mapped galleries in the order the query returns them, which is the
            // page's sort order.
            List<GalleryInfo> gillist = new List<GalleryInfo>();
            // The using block disposes the connection after the reader loop, whether or not rows
            // were found.
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                    // COUNT(GalleryID) OVER () is computed before OFFSET/FETCH, so every row on
                    // the page carries the total count of matching rows. The RolePermissions join
                    // only filters on Published=1 for non-admins. Locale matching also accepts
                    // categories with a blank or null locale. A PublishStartDate or PublishEndDate
                    // of 1.1.1900 means that bound is not applied. The optional user and group
                    // clauses are only added when their IDs are positive, and the group clause
                    // includes the group's sub-users. The sort column and direction are the enum
                    // member names from the settings, with DateAdded DESC added so galleries with
                    // equal sort values still page in a stable order.
                    SqlCommand cmd = new SqlCommand("SELECT " + ss+ "LanraVexGallery.GalleryID,GCM.CategoryID," + ss + "LanraVexGallery.GalleryImageID, " + ss + "LanraVexGallery.Title, " +
                    ss + "LanraVexGallery.Description, " + ss + "LanraVexGallery.MediaToDisplay, " + ss +"LanraVexGallery.ImagesToDisplay, " + ss + "LanraVexGallery.VideosToDisplay, " + ss + "LanraVexGallery.AudiosToDisplay, " +
                    ss + "LanraVexGallery.DateCreated, " + ss + "LanraVexGallery.DateLastModified, " + ss + "LanraVexGallery.DateLastModified , " + ss + "LanraVexGallery.NumberOfViews, " +
                    ss + "LanraVexGallery.UserID,  " + ss + "LanraVexGallery.Position, " + ss + "LanraVexGallery.NewsArticleID, " + ss + "LanraVexGallery.NewsArticleTitle, " + ss + "LanraVexGallery.NewsArticleTitleLink, " +
                    ss + "LanraVexGallery.DNNUserID, " + ss + "LanraVexGallery.DNNRoleID, " + ss + "GI.GalleryImagePath, " + ss + "GI.UploaderUserID, " + ss + "GI.ImageFileName, " + ss + "GI.ImageTitle, " + ss + "GI.ImageDescription, " +
                    ss + "GI.ImageThumbUrl, " + ss + "GI.ImageMediaType ,GI.EmbedShortUrl, GI.EmbedVideoThumb, GI.VideoInfo, GI.VideoStartupImage,GI.HiResVersion, GI.JournalId, " +
                    ss + "GI.RatingCount, GI.RatingValue, GI.DateUploaded,GI.ThumbCreated,U.DisplayName, U.Email, COUNT (GalleryID) OVER () AS TotalNumberOfGalleriesToDisplay FROM " + ss + "LanraVexGallery " +
                    "INNER JOIN " + ss + "LanraVexGallerySettings " +
                    "ON " + ss + "LanraVexGalleryHomeModuleID = @HomeModuleID " +
                    "INNER JOIN " + ss + "LanraVexGalleryCategoryMapping GCM " +
                    "ON " + ss + "LanraVexGallery.GalleryID=GCM.GalleryID " +
                    "LEFT JOIN " + ss + "LanraVexGalleryCategories " +
                    "ON " + ss + "LanraVexGalleryCategories.CategoryID=GCM.CategoryID " +
                    "LEFT JOIN " + ss + "LanraVexGalleryImages GI " +
                    "ON " + ss + "LanraVexGallery.GalleryImageID = GI.GalleryImageID " +
                    "LEFT JOIN " + ss + "Users U " +
                    "ON " + ss + "LanraVexGallery.UserID = U.UserID " +
                    "LEFT JOIN " + ss + "LanraVexGalleryRolePermissions RP " +
                    "ON " + ss + "LanraVexGallery.GalleryID = RP.GalleryID " + (isAdmin ? "" : "AND RP.Published=1 ") +
                    "LEFT JOIN " + ss + "UserRoles  " +
                    "ON " + ss + "UserRoles.UserID = @UserDNNId  " +
                    "WHERE " + ss + "LanraVexGallerySettings.PortalID = @PortalID  " +
                    "AND " + ss + "LanraVexGallerySettings.HomeModuleID = @HomeModuleID " +
                    "AND (" + ss + "GalleryCategories.LocaleCode = @LocaleCode or (isnull(" +
                    ss + "GalleryCategories.LocaleCode,'1') = '1' or " + ss +"GalleryCategories.LocaleCode = '' or " + ss + "GalleryCategories.LocaleCode is null)) " +
                    (checkNews ? "AND (GCM.CategoryID=(SELECT TOP 1 GC.CategoryID FROM " +
                    ss + "LanraVexGalleryCategories GC WHERE GC.NewsModuleId=" + ss + "LanraVexGalleryCategories.NewsModuleID " +
                    "AND GC.SecureGalleryInCategory=0  " +
                    ")) " : "") +
                    "AND (" + ss + "LanraVexGalleryImageID IS NOT NULL) " +
                    "AND " + ss + "GalleryCategories.SecureGalleryInCategory=0 " +
                    "AND (" + ss + "LanraVexGallerySettings.PublishStartDate = '1.1.1900 0:00:00' OR " +
                    ss + "LanraVexGallerySettings.PublishStartDate<= @UTCDATE)  " +
    
                    "AND (" + ss + "LanraVexGallerySettings.PublishEndDate = '1.1.1900 0:00:00' OR " +
                    ss + "LanraVexGallerySettings.PublishEndDate>= @UTCDATE) " +

                        // secured role filter
                        "AND ((" + ss + "LanraVexGallery.UserID=@UserID) OR " +
                    ss + "LanraVexGallery.AllUsers = 1	OR " +
                    ss + "LanraVexGallery.DNNRoleID IN(-1, -2, " +
                    ss + "UserRoles.RoleId, (CASE WHEN isnull(" +
                    ss + "GalleryCategories.SecureGalleryInCategory,0)=1 " +
                    "THEN (-1) ELSE ISNULL(" +
                    ss + "UserRoles.RoleID,-1) END)) " +
                    "OR (" +
                    "RP.DNNRoleID IS NOT NULL AND " +
                    ss + "UserRoles.RoleId = " +
                    "RP.DNNRoleId))  " +
                    (userDNNID > 0 ? "AND ( " + ss + "LanraVexGalleryUsers.DNNUserId=-1 OR " +
                    ss + "LanraVexGalleryUsers.DNNUserId=@UserDNNId)" : "") +
                    (groupDNNID > 0 ? "AND ( " + ss + "LanraVexGalleryUsers.DNNUserId=-1 OR " +
                    ss + "LanraVexGalleryUsers.DNNUserId=@GroupDNNId  " +
                    " OR " + ss + "LanraVexGalleryUsers.DNNUserId IN " +
                    "(SELECT * FROM " + ss + "FN_LanraVexGalleryGetAllGroupSubUsers(@GroupDNNId) " +
                    ")) " : "") +
                    "AND (" + (!AllGalleries ? "(GI.JournalId IS NOT NULL) AND " : "") + ss + "LanraVexGallery.DateAdded <= @UTCDATE) " +
                    mediaFilterType +
                    " ORDER BY " +ss + "LanraVexGallery."+ System.Enum.GetName(typeof(GalleryItemsSortingTypes), ggs.GalleryItemsSorting)+" " + System.Enum.GetName(typeof(SortingDirectionTypes), ggs.GalleryItemsSortingDirection) + ", " + ss + "LanraVexGallery.DateAdded DESC  " +
                    "OFFSET (@RowNumber-1) ROW FETCH NEXT (@PageNumber-@RowNumber+1) ROW ONLY", conn);

                // Values are passed as typed parameters, while the qualifier, enum names and
                // optional clauses above are concatenated into the SQL text.
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                cmd.Parameters.Add("@HomeModuleID", SqlDbType.Int).Value = ModuleID;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                cmd.Parameters.Add("@UserDNNId", SqlDbType.Int).Value = userDNNID;
                cmd.Parameters.Add("@GroupDNNId", SqlDbType.Int).Value = groupDNNID;
                cmd.Parameters.Add("@MediaTypeResize", SqlDbType.Int).Value = ggs.GalleryThumbnailWidth;
                cmd.Parameters.Add("@MediaTypeResizeW", SqlDbType.Int).Value = ggs.GalleryThumbnailHeight;
                cmd.Parameters.Add("@BigImageResize", SqlDbType.Int).Value = ggs.Resizing;
                // The locale parameter is declared as NVarChar of length 20.
                cmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar,20).Value = localeCode;
                // @RowNumber and @PageNumber hold the first and last row numbers from above. The
                // query derives the offset (RowNumber-1) and the fetch count
                // (PageNumber-RowNumber+1) from them.
                cmd.Parameters.Add("@RowNumber", SqlDbType.Int).Value = num1;
                cmd.Parameters.Add("@PageNumber", SqlDbType.Int).Value = num2;
                cmd.Parameters.Add("@AllGalleries", SqlDbType.Bit).Value = AllGalleries;
                // One UTC timestamp is used for the publish start, publish end and DateAdded
                // checks, so all three compare against the same instant.
                cmd.Parameters.Add("@UTCDATE", SqlDbType.DateTime).Value = DateTime.UtcNow;

                // The reader is read forward only, and each row becomes one GalleryInfo.
                SqlDataReader rdr = cmd.ExecuteReader();

                if (rdr.HasRows)
                {
                    while (rdr.Read())
                    {
                        // These columns are cast directly with no DBNull check, so a null in any
                        // of them throws an InvalidCastException during the read.
                        GalleryInfo gi = new GalleryInfo()
                        {
                            ParentCategory = new CategoryInfo()
                            {
                                CategoryID = (int)rdr["CategoryID"]
                            },
                            GalleryID = (int)rdr["GalleryID"],
                            Title = (string)rdr["Title"],
                            Description = (string)rdr["Description"],
                            MediaToDisplay = (int)rdr["MediaToDisplay"],
                            ImagesToDisplay = (int)rdr["ImagesToDisplay"],
                            DateCreated = (DateTime)rdr["DateCreated"],
                            NumberOfViews = (int)rdr["NumberOfViews"],
                            Position = (int)rdr["Position"]
                        };

                        // Nullable columns are only copied when present. Otherwise the property
                        // keeps its default from the GalleryInfo constructor.
                        if (rdr["VideosToDisplay"] != DBNull.Value)
                            gi.VideosToDisplay = (int)rdr["VideosToDisplay"];

                        if (rdr["AudiosToDisplay"] != DBNull.Value)
                            gi.AudiosToDisplay = (int)rdr["AudiosToDisplay"];

                        if (rdr["DateLastModified"] != DBNull.Value)
                            gi.DateLastModified = (DateTime)rdr["DateLastModified"];


                        // A UserID of -1 never gets edit rights.
                        if (UserID != -1)
                        {
                            // In community mode the caller must also match userDNNID. In every
                            // mode the row's DNNUserId must be non-null. For example, UserID=5 and
                            // userDNNID=7 with community mode on leaves CanUserEdit unset.
                            if ((ggs.EnableCommunityMode ? UserID == userDNNID : true) &&
                                rdr["DNNUserId"] != DBNull.Value) { gi.CanUserEdit = true; }
                        }

                        if (rdr["NewsArticleID"] != DBNull.Value)
                            gi.NewsArticleID = (int)rdr["NewsArticleID"];

                        if (rdr["NewsArticleTitle"] != DBNull.Value)
                            gi.NewsArticleTitle = (string)rdr["NewsArticleTitle"];

                        if (rdr["NewsArticleTitleLink"] != DBNull.Value)
                            gi.NewsArticleTitleLink = (string)rdr["NewsArticleTitleLink"];

                        // The cover media item is built from the joined GalleryImages columns,
                        // which are null when the gallery's cover image row is missing.
                        GalleryMedia gm = new GalleryMedia();

                        // GalleryImageID comes from the gallery table, so a present ID selects the
                        // branch that reads the joined image columns.
                        if (rdr["GalleryImageID"] != DBNull.Value)
                        {
                            gm.PictureID = (int)rdr["GalleryImageID"];

                            if (rdr["UploaderUserID"] != DBNull.Value)
                                gm.UploaderUserID = (int)rdr["UploaderUserID"];
                            else
                                gm.UploaderUserID = -1;


                            // ImageFileName is cast without a null check, unlike the other image
                            // columns.
                            gm.FileName = (string)rdr["ImageFileName"];

                            if (rdr["ImageTitle"] != DBNull.Value)
                                gm.Title = (string)rdr["ImageTitle"];

                            if (rdr["ImageDescription"] != DBNull.Value)
                                gm.Description = (string)rdr["ImageDescription"];

                            if (rdr["ImageThumbUrl"] != DBNull.Value)
                                gm.ThumbUrl = (string)rdr["ImageThumbUrl"];

                            if (rdr["ImageMediaType"] != DBNull.Value)
                                gm.MediaType = (string)rdr["ImageMediaType"];

                            if (rdr["EmbedShortUrl"] != DBNull.Value)
                                gm.ShortEmbedUrl = (string)rdr["EmbedShortUrl"];

                            if (rdr["EmbedVideoThumb"] != DBNull.Value)
                                gm.ViewerThumb = (string)rdr["EmbedVideoThumb"];

                            if (rdr["VideoInfo"] != DBNull.Value)
                                gm.Info = (string)rdr["VideoInfo"];

                            if (rdr["VideoStartupImage"] != DBNull.Value)
                                gm.StartupImage = (string)rdr["VideoStartupImage"];

                            if (rdr["HiResVersion"] != DBNull.Value)
                                gm.HiResVersion = (string)rdr["HiResVersion"];

                            if (rdr["JournalId"] != DBNull.Value)
                                gm.JournalId = (int)rdr["JournalId"];

                            if (rdr["RatingCount"] != DBNull.Value)
                                gm.RatingCount = (int)rdr["RatingCount"];

                            if (rdr["RatingValue"] != DBNull.Value)
                                gm.RatingValue = (decimal)rdr["RatingValue"];

                            if (rdr["DateUploaded"] != DBNull.Value)
                                gm.DateUploaded = (DateTime)rdr["DateUploaded"];

                            // ThumbCreated only records whether the column has a value, not what
                            // the value is.
                            if (rdr["ThumbCreated"] != DBNull.Value)
                                gm.ThumbCreated = true;
                            else
                                gm.ThumbCreated = false;
                        }
                        else
                        {
                            // With no cover image, the item falls back to a fixed placeholder file
                            // with picture ID 0 and media type "image".
                            gm.PictureID = 0;
                            gm.FileName = "dnngallerynopicture.png";
                            gm.MediaType = "image";
                        }

                        // Journal data is fetched once per row that has a JournalId, each through
                        // its own controller call.
                        if (gm.JournalId != null)
                        {
                            try
                            {
                                // The journal item is requested for the portal and the calling
                                // UserID.
                                var journalItem = DotNetNuke.Framework.ServiceLocator<DotNetNuke.Services.Journal.IJournalController, DotNetNuke.Services.Journal.JournalController>.Instance.GetJournalItem(PortalID, UserID, gm.JournalId.Value);
                                if (journalItem.JournalXML != null)
                                {
                                    // Counts the "like" children of the journal XML root element.
                                    // A null result leaves NumberOfJournalLikes and
                                    // LikedByThisUserInJournal unchanged.
                                    var likes = journalItem.JournalXML.DocumentElement.SelectNodes("like");
                                    if (likes != null)
                                    {
                                        gm.NumberOfJournalLikes = likes.Count;
                                        foreach (XmlNode like in likes)
                                        {
                                            // Marks the item as liked when any like's userId
                                            // attribute matches the caller. For example, likes
                                            // from users 3 and 5 with UserID=5 give
                                            // NumberOfJournalLikes=2 and
                                            // LikedByThisUserInJournal=true.
                                            if (Convert.ToInt32(like.Attributes["userId"].Value.ToString()) == UserID)
                                            {
                                                gm.LikedByThisUserInJournal = true;
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any failure while reading the journal is logged and swallowed,
                                // so the gallery is still added, just without like data.
                                DataAcess.LogException(ex, "Error loading Journal", UserID, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
                            }
                        }

                        // The media item is attached after the journal step, so it carries any
                        // like data read above.
                        gi.GalleryImage = gm;

                        // The owner is built from the cover image's uploader ID and the display
                        // name and email of the user joined on the gallery's UserID.
                        GalleryAuthorInfo gai = new GalleryAuthorInfo();
                        // -1 marks an owner with no known uploader.
                        if (rdr["UploaderUserID"] != DBNull.Value)
                            gai.UserID = (int)rdr["UploaderUserID"];
                        else
                            gai.UserID = -1;

                        // Galleries whose UserID has no matching Users row get the display name
                        // "Anonymous".
                        if (rdr["DisplayName"] != DBNull.Value)
                            gai.DisplayName = (string)rdr["DisplayName"];
                        else
                            gai.DisplayName = "Anonymous";

                        if (rdr["Email"] != DBNull.Value)
                            gai.Email = (string)rdr["Email"];

                        // Every row carries the same windowed total, so overwriting it on each
                        // iteration leaves the total count of matches, not the page size.
                        TotalNumberOfGalleriesToDisplay = (int)rdr["TotalNumberOfGalleriesToDisplay"];

                        gi.GalleryOwner = gai;

                        gillist.Add(gi);
                    }
                }

                // Disposes the command explicitly, before the using block disposes the connection.
                cmd.Dispose();
            }

            // The page of galleries and the overall total are returned together, so callers can
            // render the current page and compute the page count from one query.
            GalleryInfoPaggingResults results = new GalleryInfoPaggingResults();
            results.GalleryInfoList = gillist;
            results.TotalNumberOfGalleriesToDisplay = TotalNumberOfGalleriesToDisplay;


            return results;
        }

        #endregion 
    }

}
