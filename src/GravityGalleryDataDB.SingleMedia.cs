/*
 * Loads one gallery media item, with its display data and the current user's state, into a
 * GalleryMedia, and separately adds one to a picture's view counter. LoadSingleMediaWithInfo
 * builds a single SELECT whose optional joins, columns and filters depend on its flags. It binds
 * the request values as parameters and copies the returned row into the model, along with an
 * uploader, a category, parsed tags and like counts from the journal. Anonymous calls outside
 * community mode first try a cache under a key built from the request values, and the result is
 * stored there only once the requested thumbnail exists. Errors raised while querying and reading
 * are logged and swallowed, so the caller then still gets an object, possibly empty or partly
 * filled, while IncreaseMediaNumberOfViews lets its errors reach the caller.
 */
using System.Data.SqlClient;
using System.Xml;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Journal;
using System;
using System.Web;
using System.Web.SessionState;
using Newtonsoft.Json;
using System.Collections.Generic;
using LanraVex.Modules.LanraVexGallery.Models;

namespace LanraVex.Modules.LanraVexGallery
{
    public partial class GravityGalleryDataDB : IRequiresSessionState
    {
        #region Public Methods
        
        ///////////////////////////////////////////////////////////////
        // Loads a single media with the checksum indicated
        ///////////////////////////////////////////////////////////////
        public static GalleryMedia LoadSingleMediaWithInfo(int PortalID, int ModuleID, int PictureID, int Width, int Height, ResizeMethods ResizeMethod,
                                                        int UserID, string localCode, int NumberOfUsersWhoLiked, bool checkNews, int userDNNID, bool isAdmin,
                                                        bool isCommunityMode, bool webpSupport = false)
        {
            // Declare vars
            string objectQualifier = ConnectionManager.GetObjectQualifier();
            // Starts as an empty model; when no row matches, this instance is returned with every
            // field left at its default.
            GalleryMedia image = new GalleryMedia();
            // Check viewcache
            string cacheKey = string.Format("GravitySingleMediaWithInfo_{0}_{1}_{2}_{3}_{4}_{5}_{6}_{7}_{8}", PortalID, PictureID, localCode, Width, Height, ResizeMethod, NumberOfUsersWhoLiked,
                                            checkNews, webpSupport);
            // The cache is used only when UserID is -1 and community mode is off, because the
            // like, rating, download and edit joins below depend on @UserID and @UserDNNID. The
            // key joins portal, picture, check code, size, resize method, liker count and both
            // flags. For example, portal 0, picture 42, code "abc" and 200x150 give
            // "GravitySingleMediaWithInfo_0_42_abc_200_150_" followed by the resize method name,
            // the liker count and the two flags.
            if (UserID == -1 && !isCommunityMode)
            {
                // A missing entry comes back as null, which the cast lets through, so the next
                // check treats it as a miss.
                image = (GalleryMedia)DotNetNuke.Common.Utilities.DataCache.GetCache(cacheKey);
                // A hit returns straight away, without touching the database or the session.
                if (image != null)
                {
                    return image;
                }
                else
                {
                    // Replaces the null left by a cache miss, so the assignments below have an
                    // object to fill.
                    image = new GalleryMedia();
                }
            }
            // Retrieve Media
            try
            {
                // The query starts from the media row and inner-joins the thumbnail row matching
                // the requested width, height, resize method, user and check code, plus the owning
                // gallery, so nothing returns unless both exist. Left joins add the uploader, the
                // uploader's content-owner level, the caller's role at that level, and the
                // caller's like, rating and download rows, as well as workflow, category and tags.
                // Only items dated before the current UTC time qualify, and community mode also
                // filters on the uploader's UserDNNID.
                using (SqlConnection connection = ConnectionManager.GetDBConnection())
                {
                    // Create SQLCommand
                    string cmdText = "SELECT " + objectQualifier + "LanraVexGallery_Media.PictureID" + "," +
                                                    objectQualifier + "LanraVexGallery_Media.UploaderUserID" + "," +
                                                    objectQualifier + "LanraVexGallery_Media.FileName" + "," +
                                                    objectQualifier + "LanraVexGallery_Media.Title" + "," +
                                                    objectQualifier + "LanraVexGallery_Media.Description" + "," +
                                                    objectQualifier + "LanraVexGallery_Media.Subtitle" + "," +
                                                    objectQualifier + "LanraVexGallery_Media.ThumbUrl" + "," +
                                                    objectQualifier + "LanraVexGallery_Media.MediaType" + "," +
                                                    objectQualifier + "LanraVexGallery_Media.ShortEmbedUrl" + "," +
                                                    objectQualifier + "LanraVexGallery_Media.ViewerThumb" + "," +
                                                    objectQualifier + "LanraVexGallery_Media.Info" + "," +
                                                    objectQualifier + "LanraVexGallery_Media.StartupImage" + "," +
                                                    objectQualifier + "LanraVexGallery_Media.HiResVersion" + "," +
                                                    objectQualifier + "LanraVexGallery_Media.JournalId" + "," +
                                                    objectQualifier + "LanraVexGallery_Media.RatingCount" + "," +
                                                    objectQualifier + "LanraVexGallery_Media.RatingValue" + "," +
                                                    objectQualifier + "LanraVexGallery_Media.DateUploaded" + "," +
                                                    objectQualifier + "LanraVexGallery_Media.ImageUrl" + "," +
                                                    objectQualifier + "LanraVexGallery_Media_Thumbs.ThumbCreated" + "," +
                                                    objectQualifier + "LanraVexGallery_Media_Thumbs.WebpThumbCreated" + "," +
                                                    objectQualifier + "LanraVexGallery_Media.NumberOfViews" + "," +
                                                    objectQualifier + "LanraVexGallery_Media.NumberOfLikes" + "," +
                                                    objectQualifier + "LanraVexGallery_Media.ExifMetaData" + "," +
                                                    objectQualifier + "LanraVexGallery_Media.GPSLatitude" + "," +
                                                    objectQualifier + "LanraVexGallery_Media.GPSLongitude" + "," +
                                                    objectQualifier + "LanraVexGallery_Media.NumberOfDownloads" + "," +
                                                    objectQualifier + "LanraVexGallery_Media.FileSize" + "," +

                                                    objectQualifier + "LanraVexGallery_GalleryModulesInfo.GalleryID" + "," +
                                                    objectQualifier + "LanraVexGallery_GalleryModulesInfo.Name" + ", " +
                                                    objectQualifier + "LanraVexGallery_GalleryModulesInfo.Description" + ", " +

                                                    objectQualifier + "LanraVexGallery_MediasWorkflowInfo.NewsArticleID" + "," +
                                                    objectQualifier + "LanraVexGallery_MediasWorkflowInfo.NewsArticleTitle" + "," +
                                                    objectQualifier + "LanraVexGallery_MediasWorkflowInfo.NewsArticleTitleLink" + "," +
                                                    objectQualifier + "LanraVexGallery_MediasWorkflowInfo.NumberOfComments" + "," +

                                                    objectQualifier + "LanraVexGallery_Categories.CategoryID" + "," +
                                                    objectQualifier + "LanraVexGallery_Categories.Title" + "," +
                                                    objectQualifier + "LanraVexGallery_Categories.Description" + "," +

                                                    objectQualifier + "LanraVexGallery_Tags.Tags" + "," +

                                                    objectQualifier + "Users.FirstName" + ", " + objectQualifier + "Users.LastName" + ", " + objectQualifier + "Users.UserID" + ", " + objectQualifier + "Users.DisplayName" + ", " +

                                                    objectQualifier + "vw_UsersSecurityRolesInfoList.RoleID" + "," +
                                                    objectQualifier + "LanraVexGallery_Likes.LikedMediaID" + "," +
                                                    objectQualifier + "LanraVexGallery_Ratings.Vote" + "," +
                                                    objectQualifier + "LanraVexGallery_DownloadsIndex.MediaID" + "," +

                                                   (isAdmin ? "" : objectQualifier + "LanraVexGallery_Media.UserDNNID" + ",") +

                                                     "(SELECT COUNT(" + objectQualifier + "LanraVexGallery_Likes.LikedMediaID) FROM " +
                                                      objectQualifier + "LanraVexGallery_Likes WHERE " +
                                                      objectQualifier + "LanraVexGallery_Likes.LikedMediaID = @PictureID ) AS NumberOfLikes," +

                                                     "(SELECT COUNT(COMMENTID) FROM " +
                                                      objectQualifier + "LanraVexGallery_Comments WHERE " +
                                                      objectQualifier + "LanraVexGallery_Comments.MEDIAID = @PictureID ) AS TOTALCOMMENTS" +

                                                     (checkNews ? ",(SELECT COUNT(" + objectQualifier + "LanraVexGallery_Likes.LikedMediaID) FROM " +
                                                      objectQualifier + "LanraVexGallery_Likes WHERE " +
                                                      objectQualifier + "LanraVexGallery_Likes.LikedMediaID = " + objectQualifier + "LanraVexGallery_MediasWorkflowInfo.NewsArticleID) AS NumberOfLikesNews" : "") +

                                                     (userDNNID > 0 ? ",(SELECT COUNT(" + objectQualifier + "LanraVexGallery_Likes.LikedMediaID) FROM " +
                                                             objectQualifier + "LanraVexGallery_Likes WHERE " +
                                                             objectQualifier + "LanraVexGallery_Likes.LikedMediaID =" + objectQualifier + "LanraVexGallery_Media.UserDNNID + 100000 ) AS NumberOfLikesProfile" : "") +

                                                  " FROM " + objectQualifier + "LanraVexGallery_Media" +

                                                  " INNER JOIN " + objectQualifier + "LanraVexGallery_Media_Thumbs" +
                                                  " ON  " + objectQualifier + "LanraVexGallery_Media.PictureID = " + objectQualifier + "LanraVexGallery_Media_Thumbs.PictureID " +
                                                      " AND " + objectQualifier + "LanraVexGallery_Media_Thumbs.Width = @Width" +
                                                      " AND " + objectQualifier + "LanraVexGallery_Media_Thumbs.Height = @Height" +
                                                      " AND " + objectQualifier + "LanraVexGallery_Media_Thumbs.ResizeMethod = @ResizeMethod" +
                                                      " AND " + objectQualifier + "LanraVexGallery_Media_Thumbs.UserID = @UserID" + "" +
                                                      " AND " + objectQualifier + "LanraVexGallery_Media_Thumbs.CheckSum = @localCode " +
                                                    ((isCommunityMode)? " AND " + objectQualifier + "LanraVexGallery_Media.UserDNNID=@UserDNNID" : "") +

                                                  " INNER JOIN " + objectQualifier + "LanraVexGallery_GalleryModulesInfo" +
                                                  " ON  " + objectQualifier + "LanraVexGallery_Media.GalleryID = " + objectQualifier + "LanraVexGallery_GalleryModulesInfo.GalleryID " +

                                                   " LEFT JOIN " + objectQualifier + "Users" +
                                                  " ON  " + objectQualifier + "LanraVexGallery_Media.UploaderUserID = " + objectQualifier + "Users.UserID " +

                                                  " LEFT JOIN " + objectQualifier + "LanraVexGallery_Level_ContentOwner" +
                                                  " ON  " + objectQualifier + "LanraVexGallery_Level_ContentOwner.UserID = " + objectQualifier + "LanraVexGallery_Media.UploaderUserID " +

                                                  " LEFT JOIN " + objectQualifier + "vw_UsersSecurityRolesInfoList" +
                                                  " ON  " + objectQualifier + "LanraVexGallery_Level_ContentOwner.ContentRetentionLevelID = " + objectQualifier + "vw_UsersSecurityRolesInfoList.RoleID " +
                                                  " AND " + objectQualifier + "vw_UsersSecurityRolesInfoList.userID = @UserID" +

                                                  " LEFT JOIN " + objectQualifier + "LanraVexGallery_Likes" +
                                                  " ON  " + objectQualifier + "LanraVexGallery_Likes.UserID = @UserID " +
                                                  " AND " + objectQualifier + "LanraVexGallery_Likes.LikedMediaID = @PictureID " +

                                                  " LEFT JOIN " + objectQualifier + "LanraVexGallery_Ratings" +
                                                  " ON  " + objectQualifier + "LanraVexGallery_Ratings.UserID = @UserID " +
                                                  " AND " + objectQualifier + "LanraVexGallery_Ratings.MediaID = @PictureID " +

                                                  " LEFT JOIN " + objectQualifier + "LanraVexGallery_DownloadsIndex" +
                                                  " ON  " + objectQualifier + "LanraVexGallery_DownloadsIndex.UserID = @UserID " +
                                                  " AND " + objectQualifier + "LanraVexGallery_DownloadsIndex.MediaID = @PictureID " +

                                                  " LEFT JOIN " + objectQualifier + "LanraVexGallery_MediasWorkflowInfo" +
                                                  " ON  " + objectQualifier + "LanraVexGallery_MediasWorkflowInfo.PictureID = @PictureID " +

                                                  " LEFT JOIN " + objectQualifier + "LanraVexGallery_Categories" +
                                                  " ON  " + objectQualifier + "LanraVexGallery_Categories.CategoryID = " + objectQualifier + "LanraVexGallery_Media.Category" +

                                                  " LEFT JOIN " + objectQualifier + "LanraVexGallery_Tags" +
                                                  " ON  " + objectQualifier + "LanraVexGallery_Tags.PictureID = " + objectQualifier + "LanraVexGallery_Media.PictureID" +

                                                  " WHERE " + objectQualifier + "LanraVexGallery_Media_Thumbs.CheckSum = @localCode " +
                                                 ((isCommunityMode) ? "AND " + objectQualifier + "LanraVexGallery_Media.UserDNNID=@UserDNNID" : "") +
                                         " AND " + objectQualifier + "LanraVexGallery_Media.PictureID = @PictureID " +
                                         " AND " + objectQualifier + "LanraVexGallery_Media.DateUploaded < @TODAY ";

                    // Create SqlCommand
                    SqlCommand sqlCommand = new SqlCommand(cmdText, connection);

                    // Every request value reaches the SQL as a parameter; only the object
                    // qualifier and the fragments chosen by the flags are concatenated into the
                    // text. @localCode is declared with size 20, so a longer string is cut to 20
                    // characters when sent.
                    sqlCommand.Parameters.Add("@localCode", System.Data.SqlDbType.NVarChar, 20).Value = localCode;
                    sqlCommand.Parameters.Add("@PictureID", System.Data.SqlDbType.Int).Value = PictureID;
                    sqlCommand.Parameters.Add("@ModuleID", System.Data.SqlDbType.Int).Value = ModuleID;
                    sqlCommand.Parameters.Add("@Width", System.Data.SqlDbType.Int).Value = Width;
                    sqlCommand.Parameters.Add("@Height", System.Data.SqlDbType.Int).Value = Height;
                    sqlCommand.Parameters.Add("@ResizeMethod", System.Data.SqlDbType.Int).Value = ResizeMethod;
                    // @UserID is -1 for anonymous callers; it selects the thumbnail row as well as
                    // the role, like, rating and download rows that belong to the caller.
                    sqlCommand.Parameters.Add("@UserID", System.Data.SqlDbType.Int).Value = UserID;
                    // Bound on every call, but the text refers to @UserDNNID only in community
                    // mode, where it limits results to media whose UserDNNID equals it.
                    sqlCommand.Parameters.Add("@UserDNNID", System.Data.SqlDbType.Int).Value = userDNNID;
                    // An item whose DateUploaded is later than this UTC moment is excluded, so
                    // scheduled items stay hidden until then.
                    sqlCommand.Parameters.Add("@TODAY", System.Data.SqlDbType.DateTime).Value = DateTime.UtcNow;

                    // Get DataReader
                    SqlDataReader reader = sqlCommand.ExecuteReader();

                    // read reader
                    if (reader.HasRows)
                    {
                        // Each row rewrites the same image object. If the joins ever produce
                        // several rows, the last row's values remain, and the journal lookup runs
                        // once per row.
                        while (reader.Read())
                        {
                            // Get image data 
                            image.PictureID = (int)reader["PictureID"];
                            // UploaderUserID, FileName, ThumbUrl, MediaType and later GalleryID
                            // are cast without a DBNull check; a NULL in any of them throws
                            // InvalidCastException, which the catch below logs, leaving the object
                            // partly filled.
                            image.UploaderUserID = (int)reader["UploaderUserID"];
                            image.FileName = (string)reader["FileName"];
                            if (reader["Title"] != System.DBNull.Value)
                            {
                                image.Title = (string)reader["Title"];
                            }
                            if (reader["Description"] != System.DBNull.Value)
                            {
                                image.Description = (string)reader["Description"];
                            }
                            if (reader["Subtitle"] != System.DBNull.Value)
                            {
                                image.Subtitle = (string)reader["Subtitle"];
                            }
                            image.ThumbUrl = (string)reader["ThumbUrl"];
                            image.MediaType = (string)reader["MediaType"];
                            if (reader["ShortEmbedUrl"] != System.DBNull.Value)
                            {
                                image.ShortEmbedUrl = (string)reader["ShortEmbedUrl"];
                            }
                            if (reader["ViewerThumb"] != System.DBNull.Value)
                            {
                                image.ViewerThumb = (string)reader["ViewerThumb"];
                            }
                            if (reader["Info"] != System.DBNull.Value)
                            {
                                image.Info = (string)reader["Info"];
                            }
                            if (reader["StartupImage"] != System.DBNull.Value)
                            {
                                image.StartupImage = (string)reader["StartupImage"];
                            }
                            if (reader["HiResVersion"] != System.DBNull.Value)
                            {
                                image.HiResVersion = (string)reader["HiResVersion"];
                            }
                            if (reader["JournalId"] != System.DBNull.Value)
                            {
                                // The boxed int from the reader unboxes into int?, so HasValue
                                // below is true whenever the column was not NULL.
                                image.JournalId = (int?)reader["JournalId"];
                            }
                            if (reader["RatingCount"] != System.DBNull.Value)
                            {
                                image.RatingCount = (int)reader["RatingCount"];
                            }
                            if (reader["RatingValue"] != System.DBNull.Value)
                            {
                                image.RatingValue = (decimal)reader["RatingValue"];
                            }
                            if (reader["DateUploaded"] != System.DBNull.Value)
                            {
                                image.DateUploaded = (DateTime)reader["DateUploaded"];
                            }
                            if (reader["ImageUrl"] != System.DBNull.Value)
                            {
                                image.ImageUrl = (string)reader["ImageUrl"];
                            }
                            // Only whether the column is NULL matters; its value is never read.
                            // This flag also decides, at the end, whether an anonymous result is
                            // cached.
                            if (reader["ThumbCreated"] != System.DBNull.Value)
                            {
                                image.ThumbCreated = true;
                            }
                            else
                            {
                                image.ThumbCreated = false;
                            }
                            // Same rule for the WebP thumbnail: any non-NULL value counts as
                            // created.
                            if (reader["WebpThumbCreated"] != System.DBNull.Value)
                            {
                                image.WebpThumbCreated = true;
                            }
                            else
                            {
                                image.WebpThumbCreated = false;
                            }
                            if (reader["NumberOfViews"] != System.DBNull.Value)
                            {
                                image.NumberOfViews = (int)reader["NumberOfViews"];
                            }
                            if (reader["NumberOfLikes"] != System.DBNull.Value)
                            {
                                image.NumberOfLikes = (int)reader["NumberOfLikes"];
                            }
                            // GalleryName comes from the Name column, which only the gallery table
                            // supplies in this select.
                            if (reader["Name"] != System.DBNull.Value)
                            {
                                image.GalleryName = (string)reader["Name"];
                            }
                            if (reader["Description"] != System.DBNull.Value)
                            {
                                image.GalleryDescription = (string)reader["Description"];
                            }

                            // Journal data is read only for items linked to a journal entry; it is
                            // fetched through DotNetNuke's JournalController for this portal and
                            // the calling user.
                            if (image.JournalId.HasValue)
                            {
                                JournalItem item = JournalController.Instance.GetJournalItem(PortalID, UserID, image.JournalId.Value);
                                if (item != null && item.JournalXML != null)
                                {
                                    // Every comment element directly under the journal XML root is
                                    // counted as a journal like. With no such elements the count
                                    // becomes zero, and with no journal XML at all it keeps its
                                    // default.
                                    XmlNodeList likes = item.JournalXML.DocumentElement.SelectNodes("comment");
                                    if (likes != null)
                                    {
                                        image.NumberOfJournalLikes = likes.Count;
                                        foreach (XmlNode like in likes)
                                        {
                                            // The userid attribute is parsed as an integer; a
                                            // missing attribute or a non-numeric value throws and
                                            // ends the load through the catch. For an anonymous
                                            // caller (UserID -1), a match needs an entry whose
                                            // userid is -1.
                                            if (Convert.ToInt32(like.Attributes["userid"].Value.ToString()) == UserID)
                                            {
                                                image.LikedByThisUserInJournal = true;
                                            }
                                        }
                                    }
                                }
                            }

                            if (reader["NumberOfDownloads"] != System.DBNull.Value)
                            {
                                image.NumberOfDownloads = (int)reader["NumberOfDownloads"];
                            }

                            // GalleryID comes from the inner join on GalleryID equality, so it is
                            // not NULL whenever a row exists.
                            image.GalleryID = (int)reader["GalleryID"];
                            // Anonymous callers have no like row of their own, so their like state
                            // is read from the session entry named "LikedNoAjax_" plus the picture
                            // id, e.g. "LikedNoAjax_42".
                            if (UserID == -1)
                            {
                                // The left side is of type object and the right is cast to object,
                                // so == compares references. The test holds only when the stored
                                // value is the same string instance as the literal "1", not merely
                                // equal text.
                                image.LikedByThisUser = ((HttpContext.Current.Session["LikedNoAjax_" + image.PictureID.ToString()] != null) && (HttpContext.Current.Session["LikedNoAjax_" + image.PictureID.ToString()] == (object)"1"));
                            }
                            else
                            {
                                // For signed-in callers the like join matches both user and
                                // picture, so a non-NULL LikedMediaID means this user has a like
                                // row; otherwise the flag keeps its default.
                                if ((reader["LikedMediaID"] != System.DBNull.Value))
                                {
                                    image.LikedByThisUser = true;
                                }
                            }
                            // Vote comes from the caller's own rating row; Convert.ToInt32 accepts
                            // whichever numeric type the column returns.
                            if ((reader["Vote"] != System.DBNull.Value))
                            {
                                image.CurrentUserRating = Convert.ToInt32(reader["Vote"]);
                            }

                            // COUNT never yields NULL, so this cast needs no DBNull check; the
                            // value is the number of comment rows whose MEDIAID equals @PictureID.
                            image.NumberOfComments = (int)reader["TOTALCOMMENTS"];

                            if (reader["FileSize"] != System.DBNull.Value)
                            {
                                // These direct casts need matching SQL types: FileSize must arrive
                                // as bigint (Int64), and GPSLatitude and GPSLongitude as float
                                // (double). Any other type throws into the catch.
                                image.FileSize = (long)reader["FileSize"];
                            }
                            if (reader["ExifMetaData"] != DBNull.Value)
                            {
                                image.ExifMetaData = (string)reader["ExifMetaData"];
                            }
                            if (reader["GPSLatitude"] != DBNull.Value)
                            {
                                image.GPSLatitude = (double)reader["GPSLatitude"];
                            }
                            if (reader["GPSLongitude"] != DBNull.Value)
                            {
                                image.GPSLongitude = (double)reader["GPSLongitude"];
                            }

                            // the workflow info
                            if (reader["NewsArticleID"] != System.DBNull.Value)
                            {
                                // Workflow fields come from a left join on PictureID, so they stay
                                // at their defaults when the item has no workflow row.
                                image.NewsArticleID = (int?)reader["NewsArticleID"];
                            }
                            if (reader["NewsArticleTitle"] != System.DBNull.Value)
                            {
                                image.NewsArticleTitle = (string)reader["NewsArticleTitle"];
                            }
                            if (reader["NewsArticleTitleLink"] != System.DBNull.Value)
                            {
                                image.NewsArticleTitleLink = (string)reader["NewsArticleTitleLink"];
                            }

                            // the author data
                            GalleryAuthorInfo author = new GalleryAuthorInfo();
                            // The author record is always created. UserID -1 stands for a missing
                            // uploader id, and DisplayName falls back to an empty string when the
                            // left join finds no user row.
                            if (reader["UploaderUserID"] != System.DBNull.Value)
                            {
                                author.UserID = (int)reader["UploaderUserID"];
                            }
                            else
                            {
                                author.UserID = -1;
                            }
                            if (reader["DisplayName"] != System.DBNull.Value)
                            {
                                author.DisplayName = (string)reader["DisplayName"];
                            }
                            else
                            {
                                author.DisplayName = "";
                            }
                            // The role view joins only when the caller holds the role equal to the
                            // uploader's content retention level, so a non-NULL RoleID grants
                            // edit. In community mode the caller must also equal userDNNID; for
                            // example, UserID 5 with userDNNID 7 gets no edit even when RoleID is
                            // present.
                            if ((isCommunityMode ? UserID == userDNNID : true) && (reader["RoleID"] != System.DBNull.Value))
                            {
                                image.GalleryEdit = true;
                            }
                            image.ItemUploader = author;

                            //the category
                            CategoryInfo imageCategory = new CategoryInfo();
                            // The category join is a left join on Media.Category, so an item
                            // without a category still receives a CategoryInfo, with default
                            // fields.
                            if (reader["CategoryID"] != System.DBNull.Value)
                            {
                                imageCategory.CategoryID = (int)reader["CategoryID"];
                            }
                            if (reader["Description"] != System.DBNull.Value)
                            {
                                imageCategory.Description = (string)reader["Description"];
                            }
                            if (reader["Title"] != System.DBNull.Value)
                            {
                                imageCategory.Title = (string)reader["Title"];
                            }
                            image.ParentCategory = imageCategory;

                            //the tags
                            if (reader["Tags"] != System.DBNull.Value)
                            {
                                // The Tags column holds a run of sibling XML elements; wrapping it
                                // in an objs root lets LoadXml accept several top-level elements
                                // as children of one document.
                                image.Tags = new List<Models.Tag>();
                                XmlDocument doc = new XmlDocument();
                                doc.LoadXml("<objs>" + reader["Tags"].ToString() + "</objs>");
                                XmlElement root = doc.DocumentElement;
                                foreach (XmlNode tagNode in root)
                                {
                                    Models.Tag tagItem = new Models.Tag();
                                    // Each tag element needs id, portalId, name and dateAdded
                                    // attributes. A missing one throws NullReferenceException, and
                                    // dateAdded is parsed with the current culture, so a format
                                    // that culture rejects also throws into the catch.
                                    tagItem.TagId = Convert.ToInt32(tagNode.Attributes["id"].Value);
                                    tagItem.PortalId = Convert.ToInt32(tagNode.Attributes["portalId"].Value);
                                    tagItem.Name = Convert.ToString(tagNode.Attributes["name"].Value);
                                    tagItem.DateAdded = Convert.ToDateTime(tagNode.Attributes["dateAdded"].Value);
                                    image.Tags.Add(tagItem);
                                }
                            }

                        }
                        // Moves to the next result set; when there is none, the following Read
                        // returns false and the loop adds nothing.
                        reader.NextResult();
                        while (reader.Read())
                        {
                            // The liker count acts only as an on/off switch here, though its value
                            // also becomes part of the cache key. Each row must supply UserID,
                            // DisplayName and Email columns.
                            if (NumberOfUsersWhoLiked > 0)
                            {
                                Models.UserData user = new Models.UserData();
                                user.UserID = Convert.ToInt32(reader["UserID"]);
                                user.DisplayName = reader["DisplayName"].ToString();
                                user.Email = reader["Email"].ToString();
                                image.UsersWhoLikedMedia.Add(user);
                            }
                        }
                    }

                    // close reader
                    reader.Close();
                    // The reader is closed and the command disposed only on the success path; if
                    // anything throws, the using block still disposes the connection.
                    sqlCommand.Dispose();

                    // Set cache
                    if (UserID == -1 && !isCommunityMode && image.ThumbCreated)
                    {
                        // Caching waits for ThumbCreated, so a result whose thumbnail is not yet
                        // made is queried again on the next request instead of being stored in
                        // that state.
                        CacheController.SetCache(cacheKey, image);
                    }
                }
            }
            catch (Exception ex)
            {
                // Concatenating a null InnerException yields an empty string, so the log line then
                // starts with "->". The method goes on to return whatever was filled before the
                // failure.
                DataAcess.LogMessage(ex.InnerException + "->" + ex.Message, "LoadSingleMediaWithInfo", 1, 1, new PortalSettings());
            }

            // Returns the filled object, or the empty one when no row matched or the load failed
            // before any field was set.
            return image;
        }

        /// <summary>
        /// Adds one to NumberOfViews in LanraVexGallery_Items for the given picture within a single
        /// UPDATE, so concurrent calls each add one inside the database. An id with no row changes
        /// nothing, and exceptions propagate because there is no catch.
        /// </summary>
        public static void IncreaseMediaNumberOfViews(int PictureID)
        {
            using (SqlConnection connection = ConnectionManager.GetDBConnection())
            {
                // Create SQLCommand
                string cmdText = "UPDATE " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Items SET NumberOfViews=NumberOfViews+1 " +
                                        " WHERE PictureID= @PictureID";

                // Create SqlCommand
                SqlCommand sqlCommand = new SqlCommand(cmdText, connection);

                // PictureID is the only parameter; the table prefix comes from the object
                // qualifier, concatenated into the text.
                sqlCommand.Parameters.Add("@PictureID", System.Data.SqlDbType.Int).Value = PictureID;

                // Execute update
                sqlCommand.ExecuteNonQuery();
            }
        }
        #endregion
    }
}
