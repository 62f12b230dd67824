/*
 * Loads one page of the galleries mapped under a category for a module, portal and locale,
 * returning each as a GalleryInfo with a cover media and an owner, plus the total count needed for
 * paging. The method builds a single SQL statement by joining strings, and that text changes with
 * the media-type settings, admin status, news joining and group membership. All user-supplied
 * values are bound as parameters. It then reads the rows in order, and for each cover media that
 * has a journal id it asks the journal service for likes. The returned wrapper holds the list and
 * the TotalRows value from the rows read.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;
using System.Data.SqlClient;
using System.Data;
using System.Web.Script.Serialization;
using DotNetNuke.Entities.Users;
using System.Xml;
using DotNetNuke.Services.Journal;
using DotNetNuke.Common.Utilities;
using System.Web.UI;
using Newtonsoft.Json;
using DotNetNuke.Framework;

namespace LanraVex.Modules.LanraVexGallery
{
    public partial class GravityGalleryDataDB : IRequiresSessionState
    {
        /// <summary>
        /// Page is 1-based and PageSize is rows per page. AllGalleries ignores both and returns
        /// every matching row. isAdmin removes the expiration condition from the DefaultMediaID and
        /// mediasCount subqueries. checkNews switches the news columns from constants to a required
        /// join. groupDNNID above zero adds the group-ownership join. When the query returns no
        /// rows, the result has an empty list and a total of 0.
        /// </summary>
        public static GalleryInfoPaggingResults LoadCategryGalleriesbyModuleWithPageingByCategoryID(int PortalID, int CategoryID, int ModuleID, GravityGallerySettings ggs, string localeCode, int Page, int PageSize, bool AllGalleries, int UserId, bool checkNews, int userDNNID, int groupDNNID, bool isAdmin)
        {
            string ObjectQualifier = ConnectionManager.GetObjectQualifier();
            // The bounds are inclusive, because the query compares them with BETWEEN on RowNum.
            // For example, Page 3 with PageSize 10 gives StartRecord 21 and EndRecord 30. Page 0
            // gives -9..0, which no RowNum (starting at 1) can fall in, so nothing is returned
            // unless AllGalleries is true.
            int StartRecord = ((Page - 1) * PageSize) + 1;
            int EndRecord = (Page * PageSize);
            int TotalNumberOfGalleriesToDisplay = 0;
            string strMediaTypeWhere = string.Empty;
            // The media-type condition is built only when at least one type is hidden. When all
            // three are shown it stays empty, and no type condition is appended to the subqueries.
            if (!ggs.ShowImages || !ggs.ShowVideos || !ggs.ShowAudio)
            {
                if (ggs.ShowImages)
                {
                    strMediaTypeWhere += "md.MediaType='Image'";
                }
                if (ggs.ShowVideos)
                {
                    if (!string.IsNullOrEmpty(strMediaTypeWhere))
                    {
                        strMediaTypeWhere += " OR ";
                    }
                    strMediaTypeWhere += "md.MediaType='Video'";
                }
                if (ggs.ShowAudio)
                {
                    if (!string.IsNullOrEmpty(strMediaTypeWhere))
                    {
                        strMediaTypeWhere += " OR ";
                    }
                    strMediaTypeWhere += "md.MediaType='Audio'";
                }
                // The leading AND lets the fragment be spliced straight after the other conditions
                // in each subquery. For example, showing only images and audio gives "AND
                // (md.MediaType='Image' OR md.MediaType='Audio')".
                strMediaTypeWhere = "AND (" + strMediaTypeWhere + ")";
            }
            List<GalleryInfo> GalleryItems = new List<GalleryInfo>();
            // ExecuteReader needs the connection in an open state, and nothing in this method
            // opens it, so GetDBConnection is expected to return it ready. Leaving the using block
            // disposes the connection, which also closes the reader.
            using (SqlConnection connection = ConnectionManager.GetDBConnection())
            {
                // The inner SELECT computes per-gallery columns, and the outer SELECT over alias Z
                // applies paging. ROW_NUMBER orders rows by the names of the configured sorting
                // enum members, inserted as raw text, so those names must form a valid ORDER BY.
                // NoEmptyOrderby is 1 when the gallery or its child galleries have media in the
                // locale, 2 when it only has child galleries, and 3 otherwise. The final ORDER BY
                // sorts by that value first, but paging still uses RowNum, so this grouping only
                // reorders rows within one page. The WHERE keeps galleries with a qualifying media
                // directly, in their child or grandchild galleries, or through group ownership.
                SqlCommand command = new SqlCommand("SELECT * FROM (SELECT g.*, " +
                                                    " gmd.UploaderUserId, gmd.FileName, gmd.Title as MediaTitle,gmd.Description as MediaDescription, gmd.ThumbURL, gmd.MediaType,gmd.ShortEmbedUrl, gmd.ViewerThumb, gmd.Info as MediaInfo, " +
                                                    " gmd.StartupImage, gmd.HiResVersion, gmd.JournalId, gmd.RatingCount,gmd.RatingValue, gmd.DateUploaded, gmd.ThumbCreated,gmd.WebpThumbCreated, " +
                                                    " u.DisplayName, u.Email, COUNT(*) OVER () AS TotalRows, " +
                                                    "(SELECT Count(*) FROM " + ObjectQualifier +
                                                    "LanraVexGallery_Medias emall INNER JOIN " + ObjectQualifier +
                                                    "LanraVexGallery_GalleryMapping egallm ON emall.GalleryID = egallm.GalleryID INNER JOIN " + ObjectQualifier +
                                                    "LanraVexGallery_Galleries egall ON egallm.GalleryID = egall.GalleryID WHERE (egallm.ParentGalleryID = g.GalleryID) AND (emall.LocaleCode = @localeCode)) AS subgallerymediascount, " +
                                                    "(SELECT Count(*) FROM " + ObjectQualifier +
                                                    "LanraVexGallery_GalleryMapping gallmappingc WHERE (gallmappingc.ParentGalleryID = g.GalleryID)) AS subgallerycount, " +
                                                    "(SELECT Top 1 emall.FileID FROM " + ObjectQualifier +
                                                    "LanraVexGallery_Medias emall INNER JOIN " + ObjectQualifier +
                                                    "LanraVexGallery_GalleryMapping egallm ON emall.GalleryID = egallm.GalleryID INNER JOIN " + ObjectQualifier +
                                                    "LanraVexGallery_Galleries egall ON egallm.GalleryID = egall.GalleryID WHERE (egallm.ParentGalleryID = g.GalleryID) AND (emall.LocaleCode = @localeCode) ORDER BY " +
                                                    "CASE WHEN emall.SortOrder = 0 THEN 666666 ELSE emall.SortOrder END) AS SubGalleryMediaID, " +
                                                    "(SELECT Top 1 emall.FileID FROM " + ObjectQualifier +
                                                    "LanraVexGallery_Medias emall INNER JOIN " + ObjectQualifier +
                                                    "LanraVexGallery_Galleries egall ON emall.GalleryID = egall.GalleryID WHERE (emall.GalleryID = g.GalleryID) AND (emall.LocaleCode = @localeCode)" +
                                                    (isAdmin ? "" : " AND (@userDNNID=-1 OR emall.ExpirationDate = '1/1/1900' OR emall.ExpirationDate >= @Now)") +
                                                    " ORDER BY CASE WHEN emall.SortOrder = 0 THEN 666666 ELSE emall.SortOrder END) AS DefaultMediaID, " +
                                                    "CASE " +
                                                        "WHEN (SELECT Count(*) FROM " + ObjectQualifier +
                                                        "LanraVexGallery_Medias emall INNER JOIN " + ObjectQualifier +
                                                        "LanraVexGallery_GalleryMapping egallm ON emall.GalleryID = egallm.GalleryID INNER JOIN " + ObjectQualifier +
                                                        "LanraVexGallery_Galleries egall ON egallm.GalleryID = egall.GalleryID WHERE (egallm.GalleryID = g.GalleryID OR egallm.ParentGalleryID = g.GalleryID) AND (emall.LocaleCode = @localeCode)) > 0 THEN 1 " +
                                                        "WHEN (SELECT COUNT(*) FROM " + ObjectQualifier +
                                                        "LanraVexGallery_GalleryMapping gallmappingc WHERE (gallmappingc.ParentGalleryID = g.GalleryID)) > 0 THEN 2 " +
                                                        "ELSE 3 " +
                                                    "END AS NoEmptyOrderby, " +
                                                    "(SELECT Top 1 egall.Title FROM " + ObjectQualifier +
                                                    "LanraVexGallery_Medias emall INNER JOIN " + ObjectQualifier +
                                                    "LanraVexGallery_GalleryMapping egallm ON emall.GalleryID = egallm.GalleryID INNER JOIN " + ObjectQualifier +
                                                    "LanraVexGallery_Galleries egall ON egallm.ParentGalleryID = egall.GalleryID WHERE (emall.GalleryID = g.GalleryID)) AS MainGalleryName, " +
                                                    "(SELECT Count(*) FROM " + ObjectQualifier +
                                                    "LanraVexGallery_Medias emall INNER JOIN " + ObjectQualifier +
                                                    "LanraVexGallery_Galleries egall ON emall.GalleryID = egall.GalleryID WHERE (emall.GalleryID = g.GalleryID) AND (emall.LocaleCode = @localeCode)" +
                                                    (isAdmin ? "" : " AND (@userDNNID=-1 OR emall.ExpirationDate = '1/1/1900' OR emall.ExpirationDate >= @Now)") +
                                                    ") AS mediasCount, " +
                                                    " ROW_NUMBER() OVER (ORDER BY " + Enum.GetName(typeof(GalleryItemsSortingTypes), ggs.GalleryItemsSorting) + " " + Enum.GetName(typeof(SortingDirectionTypes), ggs.GalleryItemsSortingDirection) + ") as RowNum" +
                                                    (checkNews ? ", na.Id as NewsArticleID, na.Title as NewsArticleTitle, na.TitleLink as NewsArticleTitleLink" : ", 0 as NewsArticleID, '' as NewsArticleTitle, '' as NewsArticleTitleLink") +
                                                    ", (SELECT Top 1 own.LockId FROM " + ObjectQualifier +
                                                    "LanraVexGallery_Object_Ownership own WHERE (own.GalleryID = g.GalleryID) AND (own.OwnerRoleId = -1 OR own.OwnerUserId = @userDNNID OR own.OwnerRoleId IN (SELECT ur.RoleID FROM " + ObjectQualifier +
                                                    "UserRoles ur WHERE ur.UserID = @userDNNID))) as CanUserEdit " +
                                                    " FROM " + ObjectQualifier +
                                                    "LanraVexGallery_Galleries g" +
                                                    (groupDNNID > 0 ? " LEFT JOIN (SELECT DISTINCT own.GalleryID FROM " + ObjectQualifier +
                                                        "LanraVexGallery_Object_Ownership own INNER JOIN " + ObjectQualifier +
                                                        "RoleGroups rg ON own.OwnerRoleId = rg.RoleGroupID INNER JOIN " + ObjectQualifier +
                                                        "Roles r ON rg.RoleGroupID = r.RoleGroupID INNER JOIN " + ObjectQualifier +
                                                        "UserRoles ur ON r.RoleID = ur.RoleID INNER JOIN " + ObjectQualifier +
                                                        "Users gu ON ur.UserID = gu.UserID INNER JOIN " + ObjectQualifier +
                                                        "LanraVexGallery_Galleries og ON own.GalleryID = og.GalleryID WHERE (og.PortalID = @PortalID) AND (gu.UserID = @userDNNID) AND (r.RoleID = @groupDNNID)) grp ON g.GalleryID = grp.GalleryID" : "") +
                                                    " INNER JOIN " + ObjectQualifier + "LanraVexGallery_GalleryMapping gm ON g.GalleryID = gm.GalleryID" +
                                                    (checkNews ? " INNER JOIN " + ObjectQualifier + "LanraVexnews na ON g.GalleryID = na.GalleryID" : "") +
                                                    " LEFT JOIN " + ObjectQualifier +
                                                    "LanraVexGallery_Medias gmd ON g.FileID = gmd.FileID AND g.LocaleCode = gmd.LocaleCode LEFT JOIN " + ObjectQualifier +
                                                    "Users u ON gmd.UploaderUserId=u.UserID" +
                                                    " WHERE (gm.ParentGalleryID = @CategoryID) AND (g.PortalID = @PortalID) AND (gm.ModuleId = @ModuleID) AND (g.LocaleCode = @localeCode) " +
                                                    "AND ((SELECT Count(*) FROM " + ObjectQualifier +
                                                        "LanraVexGallery_Medias md WHERE (md.GalleryID = g.GalleryID) AND (md.LocaleCode = @localeCode) " + strMediaTypeWhere +
                                                        " AND (md.ExpirationDate = '1/1/1900'" +
                                                        (userDNNID > 0 ? " OR md.ExpirationDate IS NULL OR md.ExpirationDate >= @Now" : " ") +
                                                    ")) > 0 OR (SELECT Count(*) FROM " + ObjectQualifier +
                                                        "LanraVexGallery_Medias md WHERE (md.LocaleCode = @localeCode) " + strMediaTypeWhere +
                                                        " AND md.GalleryID IN (SELECT sgm.GalleryID FROM " + ObjectQualifier +
                                                        "LanraVexGallery_GalleryMapping sgm WHERE (sgm.ParentGalleryID = g.GalleryID) " + strMediaTypeWhere +
                                                        " OR sgm.ParentGalleryID IN (SELECT sgm.GalleryID FROM " + ObjectQualifier +
                                                        "LanraVexGallery_GalleryMapping sgm WHERE (sgm.ParentGalleryID = g.GalleryID) " + strMediaTypeWhere +
                                                    "))) > 0 OR (SELECT Count(*) FROM " + ObjectQualifier +
                                                        "LanraVexGallery_Medias md WHERE (md.LocaleCode = @localeCode) " + strMediaTypeWhere +
                                                        " AND (md.GalleryID = g.GalleryID) AND (md.ExpirationDate = '1/1/1900'" +
                                                        (groupDNNID > 0 ? " OR grp.GalleryID IS NOT NULL" : "") +
                                                        (userDNNID > 0 ? " OR md.ExpirationDate >= @Now" : " ") +
                                                    ")) > 0)) Z WHERE (@ShowAll = 1 OR Z.RowNum BETWEEN @StartRecord AND @EndRecord) ORDER BY Z.NoEmptyOrderby, Z.RowNum", connection);
                // Every value that varies per call is bound here rather than concatenated into the
                // text. The parameter names must match the placeholders in the SQL string exactly.
                command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                command.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                command.Parameters.Add("@UserId", SqlDbType.Int).Value = UserId;
                command.Parameters.Add("@userDNNID", SqlDbType.Int).Value = userDNNID;
                command.Parameters.Add("@groupDNNID", SqlDbType.Int).Value = groupDNNID;
                command.Parameters.Add("@thumbWidth", SqlDbType.Int).Value = ggs.GalleryThumbnailWidth;
                command.Parameters.Add("@thumbHeight", SqlDbType.Int).Value = ggs.GalleryThumbnailHeight;
                command.Parameters.Add("@resizing", SqlDbType.Int).Value = ggs.Resizing;
                // The locale is sent as NVarChar with size 20. The same @localeCode placeholder
                // filters both the galleries and their media.
                command.Parameters.Add("@localeCode", SqlDbType.NVarChar, 20).Value = localeCode;
                command.Parameters.Add("@StartRecord", SqlDbType.Int).Value = StartRecord;
                command.Parameters.Add("@EndRecord", SqlDbType.Int).Value = EndRecord;
                // With @ShowAll set to 1, the outer filter keeps every row, and @StartRecord and
                // @EndRecord have no effect.
                command.Parameters.Add("@ShowAll", SqlDbType.Bit).Value = AllGalleries;
                // @Now is taken in UTC. Media pass the expiration checks when ExpirationDate is at
                // or after this moment, or equals the literal 1/1/1900.
                command.Parameters.Add("@Now", SqlDbType.DateTime).Value = DateTime.UtcNow;
                SqlDataReader reader = command.ExecuteReader();
                // Without rows, the loop never runs, and the result keeps an empty list with a
                // total of 0.
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        GalleryInfo gi = new GalleryInfo();
                        // These columns come from g.* and are cast directly, so a DBNull in any of
                        // them throws. Only Description and DateLastModified are checked for
                        // DBNull first.
                        gi.GalleryID = (int)reader["GalleryID"];
                        gi.Title = (string)reader["Title"];
                        if (reader["Description"] != DBNull.Value)
                            gi.Description = (string)reader["Description"];
                        gi.MediaToDisplay = (int)reader["MediasToDisplay"];
                        gi.ImagesToDisplay = (int)reader["ImagesToDisplay"];
                        gi.VideosToDisplay = (int)reader["VideosToDisplay"];
                        gi.AudiosToDisplay = (int)reader["AudiosToDisplay"];
                        gi.DateCreated = (DateTime)reader["DateCreated"];
                        if (reader["DateLastModified"] != DBNull.Value)
                            gi.DateLastModified = (DateTime)reader["DateLastModified"];
                        gi.NumberOfViews = (int)reader["NumberOfViews"];
                        // When checkNews is false, the SQL supplies 0 and empty strings for these
                        // three columns, so the fields receive those constants rather than staying
                        // unset.
                        if (reader["NewsArticleID"] != DBNull.Value)
                        {
                            gi.NewsArticleID = (int)reader["NewsArticleID"];
                        }
                        if (reader["NewsArticleTitle"] != DBNull.Value)
                        {
                            gi.NewsArticleTitle = (string)reader["NewsArticleTitle"];
                        }
                        if (reader["NewsArticleTitleLink"] != DBNull.Value)
                        {
                            gi.NewsArticleTitleLink = (string)reader["NewsArticleTitleLink"];
                        }
                        // The edit flag needs a UserId other than -1. With community mode on,
                        // UserId must also equal userDNNID, while without it any such UserId
                        // qualifies. In both cases the CanUserEdit column must be non-null,
                        // meaning some ownership row matched. For example, community mode with
                        // UserId 5 and userDNNID 7 never sets the flag.
                        if (UserId != -1)
                        {
                            if (ggs.EnableCommunityMode ? UserId == userDNNID : true)
                            {
                                if (reader["CanUserEdit"] != DBNull.Value)
                                {
                                    gi.CanUserEdit = true;
                                }
                            }
                        }

                        GalleryMedia media = new GalleryMedia();
                        // DefaultMediaID is the gallery's own first media by SortOrder. Entries
                        // with SortOrder 0 are ordered as if it were 666666, so any smaller
                        // nonzero order wins. PictureID takes that id, while the other fields
                        // below come from gmd, the media joined on g.FileID; the two are read
                        // independently.
                        if (reader["DefaultMediaID"] != DBNull.Value)
                        {
                            media.PictureID = (int)reader["DefaultMediaID"];
                            // A missing uploader is recorded as -1 rather than left at its
                            // default.
                            if (reader["UploaderUserID"] != DBNull.Value)
                            {
                                media.UploaderUserID = (int)reader["UploaderUserID"];
                            }
                            else
                            {
                                media.UploaderUserID = -1;
                            }
                            // Using as string turns a DBNull into null instead of throwing, unlike
                            // the direct casts used for the other text columns.
                            media.FileName = reader["FileName"] as string;
                            if (reader["MediaTitle"] != DBNull.Value)
                                media.Title = (string)reader["MediaTitle"];
                            if (reader["MediaDescription"] != DBNull.Value)
                                media.Description = (string)reader["MediaDescription"];
                            media.ThumbUrl = reader["ThumbURL"] as string;
                            media.MediaType = reader["MediaType"] as string;
                            if (reader["ShortEmbedUrl"] != DBNull.Value)
                                media.ShortEmbedUrl = (string)reader["ShortEmbedUrl"];
                            if (reader["ViewerThumb"] != DBNull.Value)
                                media.ViewerThumb = (string)reader["ViewerThumb"];
                            if (reader["MediaInfo"] != DBNull.Value)
                                media.Info = (string)reader["MediaInfo"];
                            if (reader["StartupImage"] != DBNull.Value)
                                media.StartupImage = (string)reader["StartupImage"];
                            if (reader["HiResVersion"] != DBNull.Value)
                                media.HiResVersion = (string)reader["HiResVersion"];
                            if (reader["JournalId"] != DBNull.Value)
                                media.JournalId = (int)reader["JournalId"];
                            if (reader["RatingCount"] != DBNull.Value)
                                media.RatingCount = (int)reader["RatingCount"];
                            if (reader["RatingValue"] != DBNull.Value)
                                media.RatingValue = (decimal)reader["RatingValue"];
                            if (reader["DateUploaded"] != DBNull.Value)
                                media.DateUploaded = (DateTime)reader["DateUploaded"];
                            // Only the presence of a value counts here; any non-null ThumbCreated
                            // or WebpThumbCreated sets the flag true, whatever the stored value
                            // is.
                            if (reader["ThumbCreated"] != DBNull.Value)
                            {
                                media.ThumbCreated = true;
                            }
                            else
                            {
                                media.ThumbCreated = false;
                            }
                            if (reader["WebpThumbCreated"] != DBNull.Value)
                            {
                                media.WebpThumbCreated = true;
                            }
                            else
                            {
                                media.WebpThumbCreated = false;
                            }
                            // The journal lookup runs once per row that has a journal id, so a
                            // page of N such galleries makes N service calls.
                            if (media.JournalId != null)
                            {
                                DotNetNuke.Services.Journal.JournalItem journalInfo = DotNetNuke.Framework.ServiceLocator<IJournalController, JournalController>.Instance.GetJournalItem(PortalID, UserId, (int)media.JournalId);
                                if (journalInfo != null && journalInfo.JournalXML != null)
                                {
                                    // The like count is the number of likeitem elements under
                                    // likes in the journal XML's root element. When the node list
                                    // is null, the like fields are left as they were.
                                    XmlNodeList likeNodes = journalInfo.JournalXML.DocumentElement.SelectNodes("likes/likeitem");
                                    if (likeNodes != null)
                                    {
                                        media.NumberOfJournalLikes = likeNodes.Count;
                                        foreach (XmlNode xmlNode in likeNodes)
                                        {
                                            // Each like's userid attribute is parsed as an integer
                                            // and compared with UserId. A missing attribute or a
                                            // non-numeric value throws and stops the whole load.
                                            // The loop does not break after a match, so every node
                                            // is parsed.
                                            if (Convert.ToInt32(xmlNode.Attributes["userid"].Value.ToString()) == UserId)
                                            {
                                                media.LikedByThisUserInJournal = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Galleries without a default media get a placeholder: PictureID 0,
                            // the fixed image path below, and MediaType "image" in lower case,
                            // unlike the capitalised values used in the SQL.
                            media.PictureID = 0;
                            media.FileName = "images/nopicture112.gif";
                            media.MediaType = "image";
                        }
                        gi.GalleryImage = media;
                        // The owner is the uploader of the gmd media joined on g.FileID, not the
                        // gallery's creator. When no uploader or display name is found, the owner
                        // gets the fallbacks -1 and "---", while Email is simply left unset.
                        GalleryAuthorInfo galleryOwner = new GalleryAuthorInfo();
                        if (reader["UploaderUserID"] != DBNull.Value)
                            galleryOwner.UserID = (int)reader["UploaderUserID"];
                        else
                            galleryOwner.UserID = -1;
                        if (reader["DisplayName"] != DBNull.Value)
                            galleryOwner.DisplayName = (string)reader["DisplayName"];
                        else
                            galleryOwner.DisplayName = "---";
                        if (reader["Email"] != DBNull.Value)
                            galleryOwner.Email = (string)reader["Email"];
                        // TotalRows comes from COUNT(*) OVER () in the inner query, which is
                        // computed before the outer RowNum filter. It therefore holds the full
                        // match count and has the same value on every row. For example, with 45
                        // matching galleries and PageSize 10, page 2 returns 10 items with a total
                        // of 45. Each row overwrites the total with the same value.
                        TotalNumberOfGalleriesToDisplay = (int)reader["TotalRows"];
                        gi.GalleryOwner = galleryOwner;
                        GalleryItems.Add(gi);
                    }
                }
                // The command is disposed here explicitly, while the reader is left to close with
                // the connection when the using block ends.
                command.Dispose();
            }
            // When no rows were read, the wrapper carries an empty list and a total of 0, which
            // callers can use to detect an empty page.
            GalleryInfoPaggingResults ggipr = new GalleryInfoPaggingResults();
            ggipr.GalleryInfoList = GalleryItems;
            ggipr.TotalNumberOfGalleriesToDisplay = TotalNumberOfGalleriesToDisplay;
            return ggipr;
        }
    }
}
