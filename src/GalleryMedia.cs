/*
 * Builds gallery media objects from database rows. MediaListFromDataTable walks a table in row
 * order, hands each row to MediaFromDataRow, and numbers the results with a 1-based
 * RowLinePosition. MediaFromDataRow reads each required column directly and each optional column
 * only when it exists and is not DBNull. When the row has a journal id, it also reads like counts
 * from the journal item's XML. It checks the session for likes by anonymous users, decides
 * GalleryEdit from the current user and the mode, and parses a tag XML fragment into Tag objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Web.SessionState;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Journal;
using System.Xml;
using DotNetNuke.Framework;
using DotNetNuke.Entities.Portals;
using LanraVex.Modules.LanraVexGallery.Models;

namespace LanraVex.Modules.LanraVexGallery
{
    [Serializable()]
    public class GalleryMedia : IRequiresSessionState
    {
        public int PortalID;
        public int PictureID;
        public int UploaderUserID;
        public string Title = string.Empty;
        public string Subtitle = string.Empty;
        public string Description = string.Empty;
        public string FileName = string.Empty;
        string _ThumbUrl = string.Empty;
        public string ThumbUrl
        {
            get
            {
                return _ThumbUrl;
            }
            set
            {
                _ThumbUrl = value;
            }
        }

        public string MediaType = string.Empty;
        public string ShortEmbedUrl = string.Empty;
        public string ViewerThumb = string.Empty;
        public string Info = string.Empty;
        public string ImageUrl = string.Empty;
        public string StartupImage = string.Empty;
        public string HiResVersion = string.Empty;
        public string MediaLink = string.Empty;
        /// <summary>
        /// Stays null when the row's JournalId is DBNull, and in that case MediaFromDataRow skips
        /// every journal lookup.
        /// </summary>
        public int? JournalId;
        public int RatingCount;
        /// <summary>
        /// Filled by unboxing, so the RatingValue column must hold a decimal; a float or double
        /// column would throw InvalidCastException.
        /// </summary>
        public decimal RatingValue;
        public int CurrentUserRating;
        public int NumberOfViews;
        public int NumberOfLikes;
        public int NumberOfJournalLikes;
        public bool LikedByThisUser;
        public bool LikedByThisUserInJournal;
        public int NumberOfDownloads;
        /// <summary>
        /// Keeps the time of construction when the row's DateUploaded is DBNull; otherwise the
        /// row's value replaces it unchanged, with no time zone conversion.
        /// </summary>
        public DateTime DateUploaded = DateTime.UtcNow;
        public int GalleryID;
        public int Position = 1;
        public int NumberOfComments;
        public int NumberOfJournalComments;
        public int PreviousMediaPictureID;
        public int NextMediaPictureID;
        public int FirstMediaPictureID;
        public int LastMediaPictureID;
        public long FileSize;
        public string ExifMetaData = string.Empty;
        public double GPSLongitude;
        public double GPSLatitude;

        public GalleryAuthorInfo ItemUploader;
        public string ThumbToView = string.Empty;

        public bool ThumbCreated;
        public bool WebpThumbCreated;

        /// <summary>
        /// Holds the 1-based order of the row within the table that MediaListFromDataTable was
        /// given; a single call to MediaFromDataRow leaves it at 1.
        /// </summary>
        public int RowLinePosition = 1;

        public string CommentsXML = string.Empty;
        public string JournalCommentsXML = string.Empty;

        public int? NewsArticleID;
        public string NewsArticleTitle = string.Empty;
        public string NewsArticleTitleLink = string.Empty;

        /// <summary>
        /// MediaFromDataRow leaves this list empty; only the journal like count and the current
        /// user's like flag are derived from rows.
        /// </summary>
        public List<UserData> UsersWhoLikedMedia = new List<UserData>();

        public string DownloadUrl = "";

        public bool GalleryEdit;
        public string GalleryName = string.Empty;
        public string GalleryDescription = string.Empty;

        public CategoryInfo ParentCategory;

        /// <summary>
        /// Stays null unless the row carries a non-null TagsXML column, so readers must check for
        /// null before enumerating.
        /// </summary>
        public List<Models.Tag> Tags;

        /// <summary>
        /// The three user and mode arguments pass unchanged to every MediaFromDataRow call. An
        /// empty table returns an empty list, and any row that fails to convert aborts the whole
        /// call.
        /// </summary>
        static public List<GalleryMedia> MediaListFromDataTable(DataTable table, int currentUserId, int userDNNID,
            int portalId, bool CommunityMode)
        {
            List<GalleryMedia> oMediaList = new List<GalleryMedia>();
            int rowLinePosition = 1;
            GalleryMedia oMedai;
            foreach (DataRow mediaRow in table.Rows)
            {
                oMedai = MediaFromDataRow(mediaRow, currentUserId, userDNNID, portalId,
                    CommunityMode);
                // Post-increment gives the first row 1 and then moves the counter on, so three
                // rows are numbered 1, 2 and 3.
                oMedai.RowLinePosition = rowLinePosition++;
                oMediaList.Add(oMedai);
            }
            return oMediaList;
        }

        /// <summary>
        /// PictureID, UploaderUserID, FileName, ThumbUrl, MediaType and the other columns read
        /// without a Contains check must exist, or the indexer throws ArgumentException. The (int)
        /// and (string) casts are unboxing, so the column types must match exactly. For example, a
        /// bigint PictureID throws InvalidCastException.
        /// </summary>
        static public GalleryMedia MediaFromDataRow(DataRow itemRow, int currentUserId, int userDNNID,
            int portalId, bool CommunityMode)
        {
            GalleryMedia oMedia = new GalleryMedia();
            oMedia.PictureID = (int)itemRow["PictureID"];
            oMedia.UploaderUserID = (int)itemRow["UploaderUserID"];

            // FileName, ThumbUrl and MediaType have no DBNull check, so a null value in any of
            // them makes the cast throw.
            oMedia.FileName = (string)itemRow["FileName"];
            if (itemRow["Title"] != DBNull.Value)
            {
                oMedia.Title = (string)itemRow["Title"];
            }
            if (itemRow["Description"] != DBNull.Value)
            {
                oMedia.Description = (string)itemRow["Description"];
            }
            if (itemRow.Table.Columns.Contains("Subtitle"))
            {
                if (itemRow["Subtitle"] != DBNull.Value)
                {
                    oMedia.Subtitle = (string)itemRow["Subtitle"];
                }
            }
            // The value goes through the ThumbUrl property, which stores it in the backing field
            // without change.
            oMedia.ThumbUrl = (string)itemRow["ThumbUrl"];
            oMedia.MediaType = (string)itemRow["MediaType"];
            if (itemRow["GalleryID"] != DBNull.Value)
            {
                oMedia.GalleryID = (int)itemRow["GalleryID"];
            }
            if (itemRow["ShortEmbedUrl"] != DBNull.Value)
            {
                oMedia.ShortEmbedUrl = (string)itemRow["ShortEmbedUrl"];
            }
            if (itemRow["ViewerThumb"] != DBNull.Value)
            {
                oMedia.ViewerThumb = (string)itemRow["ViewerThumb"];
            }
            if (itemRow["Info"] != DBNull.Value)
            {
                oMedia.Info = (string)itemRow["Info"];
            }
            if (itemRow["StartupImage"] != DBNull.Value)
            {
                oMedia.StartupImage = (string)itemRow["StartupImage"];
            }
            if (itemRow["HiResVersion"] != DBNull.Value)
            {
                oMedia.HiResVersion = (string)itemRow["HiResVersion"];
            }
            if (itemRow["JournalId"] != DBNull.Value)
            {
                oMedia.JournalId = (int)itemRow["JournalId"];
            }
            if (itemRow["RatingCount"] != DBNull.Value)
            {
                oMedia.RatingCount = (int)itemRow["RatingCount"];
            }
            if (itemRow["RatingValue"] != DBNull.Value)
            {
                oMedia.RatingValue = (decimal)itemRow["RatingValue"];
            }
            if (itemRow["DateUploaded"] != DBNull.Value)
            {
                oMedia.DateUploaded = (DateTime)itemRow["DateUploaded"];
            }
            /**
            * Columns that might be not in the SELECT table (and DataTable from SP)
            * */
            if (itemRow.Table.Columns.Contains("ThumbCreated"))
            {
                // Any non-null value counts as created. A stored 0 or false still sets
                // ThumbCreated to true; only DBNull gives false.
                if (itemRow["ThumbCreated"] != DBNull.Value)
                {
                    oMedia.ThumbCreated = true;
                }
                else
                {
                    oMedia.ThumbCreated = false;
                }
            }
            if (itemRow.Table.Columns.Contains("WebpThumbCreated"))
            {
                // Same rule as ThumbCreated: presence of any non-null value means true.
                if (itemRow["WebpThumbCreated"] != DBNull.Value)
                {
                    oMedia.WebpThumbCreated = true;
                }
                else
                {
                    oMedia.WebpThumbCreated = false;
                }
            }
            if (itemRow.Table.Columns.Contains("NumberOfViews"))
            {
                if (itemRow["NumberOfViews"] != DBNull.Value)
                {
                    oMedia.NumberOfViews = (int)itemRow["NumberOfViews"];
                }
            }
            if (itemRow.Table.Columns.Contains("FileSize"))
            {
                if (itemRow["FileSize"] != DBNull.Value)
                {
                    // Unboxed as long, so FileSize must be a bigint column; an int column throws
                    // InvalidCastException.
                    oMedia.FileSize = (long)itemRow["FileSize"];
                }
            }
            if (itemRow.Table.Columns.Contains("NumberOfComments"))
            {
                // When the column is present it must be non-null, since the cast has no DBNull
                // guard.
                oMedia.NumberOfComments = (int)itemRow["NumberOfComments"];
            }
            // The && short-circuits, so the indexer is never reached for a table without an
            // ImageUrl column.
            if (itemRow.Table.Columns.Contains("ImageUrl") && itemRow["ImageUrl"] != DBNull.Value)
            {
                oMedia.ImageUrl = (string)itemRow["ImageUrl"];
            }
            if (itemRow.Table.Columns.Contains("NumberOfLikes"))
            {
                if (itemRow["NumberOfLikes"] != DBNull.Value)
                {
                    oMedia.NumberOfLikes = (int)itemRow["NumberOfLikes"];
                }
            }
            // The NumberOfJournalComments column is read only for rows with a journal id, but for
            // those rows it must exist, or the indexer throws ArgumentException.
            if (oMedia.JournalId.HasValue && itemRow["NumberOfJournalComments"] != DBNull.Value)
            {
                oMedia.NumberOfJournalComments = (int)itemRow["NumberOfJournalComments"];
            }

            if (oMedia.JournalId.HasValue)
            {
                // Runs one journal lookup per row that has a journal id, so a table of N such rows
                // makes N calls. The lookup is scoped by portalId and currentUserId.
                JournalItem oJournalItem =
                    ServiceLocator<IJournalController, JournalController>.Instance.GetJournalItem(portalId, 
                    currentUserId, oMedia.JournalId.Value);
                if (oJournalItem != null && oJournalItem.JournalXML != null)
                {
                    // The XPath is relative to the journal XML's root element, so only Like
                    // elements under a direct Likes child are counted.
                    XmlNodeList likesList = oJournalItem.JournalXML.DocumentElement.SelectNodes("Likes/Like");

                    if (likesList != null)
                    {
                        oMedia.NumberOfJournalLikes = likesList.Count;
                        foreach (XmlNode likeNode in likesList)
                        {
                            // Every Like element needs a UserId attribute holding an integer, or
                            // this line throws. The loop does not stop at the first match, so
                            // every node is still parsed.
                            if (Convert.ToInt32(likeNode.Attributes["UserId"].Value.ToString())
                                == currentUserId)
                            {
                                oMedia.LikedByThisUserInJournal = true;
                            }
                        }
                    }
                }
            }
            
            
            
            if (itemRow.Table.Columns.Contains("NumberOfDownloads"))
            {
                if (itemRow["NumberOfDownloads"] != DBNull.Value)
                {
                    oMedia.NumberOfDownloads = (int)itemRow["NumberOfDownloads"];
                }
            }
            // for anonymous current user
            if (currentUserId == -1)
            {
                // Anonymous likes are kept in session under the prefix plus the picture id, with
                // the value "liked"; PictureID 42 uses the key LanraVexGalleryLikeMedia42.
                // HttpContext.Current is dereferenced before the Session check, so this branch
                // requires a live web request.
                if (System.Web.HttpContext.Current.Session != null &&
                    System.Web.HttpContext.Current.Session["LanraVexGalleryLikeMedia" + oMedia.PictureID] != null &&
                    System.Web.HttpContext.Current.Session["LanraVexGalleryLikeMedia" + oMedia.PictureID].ToString()
                    == "liked")
                {
                    oMedia.LikedByThisUser = true;
                }
            }
            else
            {
                // For signed-in users the query marks a like by returning any non-null
                // LikedByThisUser value; DBNull or a missing column leaves the flag false.
                if (itemRow.Table.Columns.Contains("LikedByThisUser") &&
                    itemRow["LikedByThisUser"] != DBNull.Value)
                {
                    oMedia.LikedByThisUser = true;
                }
            }

            if (itemRow.Table.Columns.Contains("CurrentUserRating"))
            {
                if (itemRow["CurrentUserRating"] != DBNull.Value)
                {
                    // Convert.ToInt32 instead of unboxing lets any numeric column type through,
                    // such as tinyint or decimal.
                    oMedia.CurrentUserRating = Convert.ToInt32(itemRow["CurrentUserRating"]);
                }
            }

            /***********User who uploaded**********/
            GalleryAuthorInfo oAuthor = new GalleryAuthorInfo();
            // Uploader User ID
            if (itemRow["UploaderUserID"] != DBNull.Value)
            {
                oAuthor.UserID = (int)itemRow["UploaderUserID"];
            }
            else
            {
                oAuthor.UserID = -1;
            }
            // Uploader Display Name
            if (itemRow.Table.Columns.Contains("displayname"))
            {
                // DataColumnCollection lookups ignore case when only one column matches, so
                // "displayname" and "DisplayName" name the same column. A missing column leaves
                // the author's DisplayName at its default.
                if (itemRow["displayname"] != DBNull.Value)
                {
                    oAuthor.DisplayName = ((string)itemRow["DisplayName"]);
                }
                else
                {
                    oAuthor.DisplayName = "";
                }
            }
            // Uploader Email 
            if (itemRow.Table.Columns.Contains("Email"))
            {
                if (itemRow["Email"] != DBNull.Value)
                {
                    oAuthor.Email = ((string)itemRow["Email"]);
                }
            }
            /*********************************/

            if (currentUserId != -1 && (CommunityMode ? currentUserId == userDNNID : true) && itemRow.Table.Columns.Contains("GalleryEdit")
                && itemRow["GalleryEdit"] != DBNull.Value)
            {
                // Requires a signed-in user, a non-null GalleryEdit value and, in CommunityMode,
                // currentUserId equal to userDNNID. With CommunityMode on, user 5 viewing user 7's
                // gallery gets false even when the column is set. With it off, userDNNID is
                // ignored.
                oMedia.GalleryEdit = true;
            }
            else
            {
                oMedia.GalleryEdit = false;
            }

            if (itemRow.Table.Columns.Contains("NewsArticleID") && itemRow["NewsArticleID"] != DBNull.Value)
            {
                oMedia.NewsArticleID = (int)itemRow["NewsArticleID"];
            }

            if (itemRow.Table.Columns.Contains("NewsArticleTitle") && itemRow["NewsArticleTitle"] != DBNull.Value)
            {
                oMedia.NewsArticleTitle = (string)itemRow["NewsArticleTitle"];
            }

            if (itemRow.Table.Columns.Contains("NewsArticleTitleLink") && itemRow["NewsArticleTitleLink"] != DBNull.Value)
            {
                oMedia.NewsArticleTitleLink = (string)itemRow["NewsArticleTitleLink"];
            }

            if (itemRow.Table.Columns.Contains("CommentsXML") && itemRow["CommentsXML"] != DBNull.Value)
            {
                oMedia.CommentsXML = (string)itemRow["CommentsXML"];
            }
            if (itemRow.Table.Columns.Contains("JournalCommentsXML") && itemRow["JournalCommentsXML"] != DBNull.Value)
            {
                oMedia.JournalCommentsXML = (string)itemRow["JournalCommentsXML"];
            }
            if (itemRow.Table.Columns.Contains("TagsXML") && itemRow["TagsXML"] != DBNull.Value)
            {
                // A present but empty TagsXML yields an empty list, not null.
                oMedia.Tags = new List<Models.Tag>();
                XmlDocument dom = new XmlDocument();
                // The column holds sibling tag elements without a single root, so they are wrapped
                // in Tags before LoadXml, which accepts only one root. Each child must be an
                // element with TagId, PortalId, Name and DateAdded attributes. DateAdded is parsed
                // with the current culture.
                dom.LoadXml("<Tags>" + (string)itemRow["TagsXML"] + "</Tags>");
                XmlNode tags = dom.DocumentElement;
                foreach (XmlNode tag in tags)
                {
                    Models.Tag oTag = new Models.Tag();
                    oTag.TagId = Convert.ToInt32(tag.Attributes["TagId"].Value);
                    oTag.PortalId = Convert.ToInt32(tag.Attributes["PortalId"].Value);
                    oTag.Name = Convert.ToString(tag.Attributes["Name"].Value);
                    oTag.DateAdded = Convert.ToDateTime(tag.Attributes["DateAdded"].Value);
                    oMedia.Tags.Add(oTag);
                }
            }

            // The author is attached last, after every optional uploader column has been read.
            oMedia.ItemUploader = oAuthor;
            return oMedia;
        }
    }
}
