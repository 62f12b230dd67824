/*
 * Loads one gallery media item for display. It fetches the item's localized text, its thumbnail at
 * a requested size, counters, uploader, category, tags, an optional news link, the current user's
 * rating and the users who rated it 1, all from one SQL batch that returns two result sets.
 * LoadSingleMediaWithInfo builds the SQL text from its flags, binds parameters, and maps the first
 * result set into a GalleryMedia and the second into its UsersWhoLikedMedia list. It then adds
 * like counts read from the DNN journal. Anonymous requests outside community mode go through the
 * DNN data cache. IncreaseMediaNumberOfViews separately bumps a stored view counter.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using DotNetNuke.Services.Journal;
using System.Xml;
using DotNetNuke.Framework;
using System.Web;
using System.Web.SessionState;
using LanraVex.Modules.LanraVexGallery.Models;

namespace LanraVex.Modules.LanraVexGallery.CarouselGallery {
    public partial class CarouselGalleryDataDB : IRequiresSessionState {
        /// <summary>
        /// Returns a new, empty GalleryMedia when no row matches, and a partly filled one when an
        /// exception is caught and logged. UserID -1 selects the cached path unless isCommunityMode
        /// is set. isAdmin drops the portal and active filters and the uploader join. checkNews
        /// adds the news columns and joins. A positive userDNNID adds the caller's own rating.
        /// </summary>
        public static GalleryMedia LoadSingleMediaWithInfo(int PortalID, int ModuleID, int PictureID, int Width, int Height, ResizeMethods ResizeMethod, int UserID, string localCode, int NumberOfUsersWhoLiked, bool checkNews, int userDNNID, bool isAdmin, bool isCommunityMode) {
            // This prefix is put in front of every table name in the generated SQL, so all tables
            // must share it.
            string strObjectQualifier = ConnectionManager.GetObjectQualifier();
            GalleryMedia tmpMedia = new GalleryMedia();
            // The key leaves out ModuleID, UserID, userDNNID and isAdmin, which is why it is only
            // used on the anonymous, non-community path. Example: portal 0, picture 42, "en-US",
            // 200x150, NumberOfUsersWhoLiked 5 and checkNews false give
            // "LoadSingleMediaWithInfo_0_42_en-US_200_150_" plus the ResizeMethod enum name plus
            // "_5_False".
            string cacheKey = "LoadSingleMediaWithInfo_" + PortalID + "_" + PictureID + "_" + localCode + "_" + Width + "_" + Height + "_" + ResizeMethod + "_" + NumberOfUsersWhoLiked + "_" + checkNews;
            if (UserID == -1 && !isCommunityMode) {
                tmpMedia = (GalleryMedia)DotNetNuke.Common.Utilities.DataCache.GetCache(cacheKey);
                if (tmpMedia != null) {
                    return tmpMedia;
                }
                // On a cache miss the cast above left tmpMedia null, so a fresh object is needed
                // before rows are mapped into it.
                tmpMedia = new GalleryMedia();
            }
            try {
                using (SqlConnection objConnection = ConnectionManager.GetDBConnection()) {
                    // Coalesce makes ImageX and ImageY read as 1 when unset. HasThumbImage is
                    // 'Yes' or NULL, and only that NULL test is used later.
                    string strGetMedia = "SELECT [" + strObjectQualifier + "LanraVexGallery_PictureThumbs].[PictureID],[" + strObjectQualifier + "LanraVexGallery_Pictures].[UploaderUserID],[FileName],"
                                       + "[" + strObjectQualifier + "LanraVexGallery_PictureLocales].[Title],[" + strObjectQualifier + "LanraVexGallery_PictureLocales].[Description],[ThumbUrl],"
                                       + "[MediaType],[ShortEmbedUrl], ViewerThumb, Info, StartupImage, HiResVersion, " + strObjectQualifier + "LanraVexGallery_Pictures.JournalId, " + strObjectQualifier + "LanraVexGallery_Pictures.RatingCount, " + strObjectQualifier + "LanraVexGallery_Pictures.RatingValue, " + strObjectQualifier + "LanraVexGallery_Pictures.DateUploaded, "
                                       + " (Case when ThumbIMG is not null then 'Yes' end) HasThumbImage, " + strObjectQualifier + "LanraVexGallery_Pictures.NumberOfViews, " + strObjectQualifier + "LanraVexGallery_Pictures.NumberOfLikes, " + strObjectQualifier + "LanraVexGallery_Pictures.NumberOfDownloads, [" + strObjectQualifier + "LanraVexGallery_Categories].[GalleryID], Coalesce(ImageX, 1) ImageX, Coalesce(ImageY, 1) ImageY, " + strObjectQualifier + "LanraVexGallery_PictureLocales.NumberOfComments, ImageUrl, FileSize, ExifMetaData, GPSLatitude, GPSLongitude";
                    // The correlated subquery yields NULL when the uploader has no gallery user
                    // row; the reader maps that case to "deleted user".
                    strGetMedia += " ,(Select Top 1 DNNDisplayName from " + strObjectQualifier + "LanraVexGallery_Users users where users.DNNUserID = " + strObjectQualifier + "LanraVexGallery_Pictures.UploaderUserID) DNNDisplayName ";
                    // AllowEdit is 1 for admins. Otherwise it is 1 only when the uploader equals
                    // @UserID, and NULL in every other case, so the reader tests it for DBNull
                    // rather than for its value.
                    if (isAdmin) {
                        strGetMedia += " ,1 AllowEdit ";
                    } else {
                        strGetMedia += " ,(case when " + strObjectQualifier + "LanraVexGallery_Pictures.UploaderUserID = @UserID then 1 end) AllowEdit ";
                    }
                    // FOR XML RAW('tag') returns every tag of the picture as sibling <tag/>
                    // elements with attributes and no root element. The reader wraps this text in
                    // a root element before parsing it.
                    strGetMedia += " ,(Select tags.TagId, tags.PortalId, tags.Name, tags.DateAdded from " + strObjectQualifier + "LanraVexGallery_Tags tags join " + strObjectQualifier + "LanraVexGallery_PictureTags pt on pt.TagId = tags.TagId where pt.PictureID = " + strObjectQualifier + "LanraVexGallery_Pictures.PictureID FOR XML RAW('tag')) Tags ";
                    // The category's own id is returned when its files are shown, when isAdmin is
                    // inlined as 1=1, or when @UserID owns the category. Otherwise the id comes
                    // from a PortalUserCategories grant for that user. The result is NULL when
                    // there is no grant, and ParentCategory.CategoryID is then left unset.
                    strGetMedia += " ,(case when " + strObjectQualifier + @"LanraVexGallery_Categories.ShowFiles = 1 or " + (isAdmin ? "1" : "0") + @" = 1 or " + strObjectQualifier + @"LanraVexGallery_Categories.UploaderUserID = @UserID then " + strObjectQualifier + @"LanraVexGallery_Categories.CategoryID else (Select CategoryID from " + strObjectQualifier + @"LanraVexGallery_PortalUserCategories puc where puc.UserID = (Select Top 1 LanraVexGalleryUserID from " + strObjectQualifier + @"LanraVexGallery_Users users where users.DNNUserID =@UserID) and puc.CategoryID = " + strObjectQualifier + @"LanraVexGallery_Categories.CategoryID)  end) as CategoryID ";
                    // The null placeholders keep the same column names in both branches, so the
                    // reader can index NewsTitle, NewsLink and NewsId without knowing checkNews.
                    if (checkNews) {
                        strGetMedia += " , " + strObjectQualifier + "Articles_News.Title NewsTitle, " + strObjectQualifier + "Articles_News.Link NewsLink, " + strObjectQualifier + "Articles_News.Id NewsId";
                    } else {
                        strGetMedia += " , null NewsTitle, null NewsLink, null NewsId";
                    }
                    // The rating subquery runs only for a logged-in DNN user. Otherwise
                    // CustomerRating is NULL and CurrentUserRating stays unset.
                    if (userDNNID > 0) {
                        strGetMedia += " ,(Select rtng.Rate from " + strObjectQualifier + @"LanraVexGallery_PictureRating rtng where rtng.UploaderUserID = (Select LanraVexGalleryUserID from " + strObjectQualifier + @"LanraVexGallery_Users where DNNUserID = @DNNUserID) and rtng.PictureID = " + strObjectQualifier + @"LanraVexGallery_Pictures.PictureID) CustomerRating ";
                    } else {
                        strGetMedia += " ,null CustomerRating ";
                    }
                    // Both inner joins remove the row entirely when no thumbnail exists at exactly
                    // this Width, Height and ResizeMethod, or when no locale row exists for
                    // @Locale. For non-admins, the extra join to the users table requires the
                    // uploader to have a gallery user row. That table is aliased with the
                    // qualifier plus "PictureThumbs_Users".
                    strGetMedia += " FROM " + strObjectQualifier + "LanraVexGallery_Pictures join " + strObjectQualifier + "LanraVexGallery_PictureThumbs ON " + strObjectQualifier + "LanraVexGallery_Pictures.PictureID = " + strObjectQualifier + "LanraVexGallery_PictureThumbs.PictureID "
                                                + "AND Width =@Width AND Height =@Height AND ResizeMethod =@ResizeMethod JOIN " + strObjectQualifier + "LanraVexGallery_PictureLocales"
                                                + " ON " + strObjectQualifier + "LanraVexGallery_PictureLocales.PictureID = " + strObjectQualifier + "LanraVexGallery_PictureThumbs.PictureID"
                                        + " AND " + strObjectQualifier + "LanraVexGallery_PictureLocales.LocaleCode = @Locale LEFT OUTER JOIN " + strObjectQualifier + "LanraVexGallery_Categories ON " + strObjectQualifier + "LanraVexGallery_Pictures.CategoryID = " + strObjectQualifier + "LanraVexGallery_Categories.CategoryId" + (isAdmin ? "" : "  JOIN " + strObjectQualifier + "LanraVexGallery_Users " + strObjectQualifier + "PictureThumbs_Users ON " + strObjectQualifier + "PictureThumbs_Users.DNNUserID = " + strObjectQualifier + "LanraVexGallery_Pictures.UploaderUserID");
                    // The left joins keep the picture row when no article URL matches.
                    // ArticleUrls.UrlParam is compared with PictureID minus 50.
                    if (checkNews) {
                        strGetMedia += " left outer JOIN " + strObjectQualifier + "ArticleUrls ON " + strObjectQualifier + "ArticleUrls.UrlParam = " + strObjectQualifier + "LanraVexGallery_Pictures.PictureID - 50 left outer JOIN " + strObjectQualifier + "Articles_News ON " + strObjectQualifier + "Articles_News.Id = " + strObjectQualifier + "ArticleUrls.ArticleId";
                    }
                    // The condition on Categories.ModuleID means a picture without a category row
                    // never matches, even though that join is a left join.
                    strGetMedia += " WHERE     ( " + strObjectQualifier + "LanraVexGallery_Pictures.PictureID = @PictureID AND " + strObjectQualifier + "LanraVexGallery_Categories.ModuleID = @ModuleID AND Failed = 0 " + (isAdmin ? "" : " AND " + strObjectQualifier + "LanraVexGallery_Categories.PortalID = @PortalID AND " + strObjectQualifier + "LanraVexGallery_Categories.Active = 1 AND " + strObjectQualifier + "LanraVexGallery_Pictures.Active = 1 AND " + strObjectQualifier + "PictureThumbs_Users.Active = 1 ") + " ) ";
                    // This second statement in the same batch becomes the reader's second result
                    // set: users who gave this picture a rating of exactly 1.
                    strGetMedia += " Select users.DNNDisplayName, users.DNNUserID UserID, users.Email from " + strObjectQualifier + "LanraVexGallery_PictureRating rat join " + strObjectQualifier + "LanraVexGallery_Users users on users.LanraVexGalleryUserID = rat.UploaderUserID where rat.PictureID = @PictureID and rat.Rate = 1";

                    SqlCommand objCommand = new SqlCommand(strGetMedia, objConnection);
                    // Locale codes longer than 20 characters are cut to the parameter size.
                    objCommand.Parameters.Add("@Locale", System.Data.SqlDbType.NVarChar, 20).Value = localCode;
                    objCommand.Parameters.Add("@PictureID", System.Data.SqlDbType.Int).Value = PictureID;
                    objCommand.Parameters.Add("@ModuleID", System.Data.SqlDbType.Int).Value = ModuleID;
                    objCommand.Parameters.Add("@Width", System.Data.SqlDbType.Int).Value = Width;
                    objCommand.Parameters.Add("@Height", System.Data.SqlDbType.Int).Value = Height;
                    objCommand.Parameters.Add("@ResizeMethod", System.Data.SqlDbType.Int).Value = ResizeMethod;
                    objCommand.Parameters.Add("@UserID", System.Data.SqlDbType.Int).Value = UserID;
                    objCommand.Parameters.Add("@DNNUserID", System.Data.SqlDbType.Int).Value = userDNNID;
                    objCommand.Parameters.Add("@DateNow", System.Data.SqlDbType.DateTime).Value = DateTime.UtcNow;
                    SqlDataReader objReader = objCommand.ExecuteReader();
                    // HasRows refers only to the first result set. When the picture row is
                    // missing, the liker list is never read and the object stays empty.
                    if (objReader.HasRows) {
                        // Several joined rows, such as more than one matching article URL, are
                        // each mapped in turn. Later rows overwrite earlier values and rebuild
                        // Tags.
                        while (objReader.Read()) {
                            // Columns read without a DBNull check throw InvalidCastException when
                            // NULL. The outer catch then logs the error and returns the partly
                            // filled object.
                            tmpMedia.PictureID = (int)objReader["PictureID"];
                            tmpMedia.UploaderUserID = (int)objReader["UploaderUserID"];
                            tmpMedia.FileName = (string)objReader["FileName"];
                            if (objReader["Title"] != DBNull.Value) {
                                tmpMedia.Title = (string)objReader["Title"];
                            }
                            if (objReader["Description"] != DBNull.Value) {
                                tmpMedia.Description = (string)objReader["Description"];
                            }
                            tmpMedia.ThumbUrl = (string)objReader["ThumbUrl"];
                            tmpMedia.MediaType = (string)objReader["MediaType"];
                            if (objReader["ShortEmbedUrl"] != DBNull.Value) {
                                tmpMedia.ShortEmbedUrl = (string)objReader["ShortEmbedUrl"];
                            }
                            if (objReader["ViewerThumb"] != DBNull.Value) {
                                tmpMedia.ViewerThumb = (string)objReader["ViewerThumb"];
                            }
                            if (objReader["Info"] != DBNull.Value) {
                                tmpMedia.Info = (string)objReader["Info"];
                            }
                            if (objReader["StartupImage"] != DBNull.Value) {
                                tmpMedia.StartupImage = (string)objReader["StartupImage"];
                            }
                            if (objReader["HiResVersion"] != DBNull.Value) {
                                tmpMedia.HiResVersion = (string)objReader["HiResVersion"];
                            }
                            if (objReader["JournalId"] != DBNull.Value) {
                                tmpMedia.JournalId = (int)objReader["JournalId"];
                            }
                            if (objReader["RatingCount"] != DBNull.Value) {
                                tmpMedia.RatingCount = (int)objReader["RatingCount"];
                            }
                            if (objReader["RatingValue"] != DBNull.Value) {
                                // The cast requires RatingValue to be a SQL decimal column; any
                                // other numeric type throws here.
                                tmpMedia.RatingValue = (decimal)objReader["RatingValue"];
                            }
                            if (objReader["DateUploaded"] != DBNull.Value) {
                                tmpMedia.DateUploaded = (DateTime)objReader["DateUploaded"];
                            }
                            if (objReader["ImageUrl"] != DBNull.Value) {
                                tmpMedia.ImageUrl = (string)objReader["ImageUrl"];
                            }
                            // ThumbCreated also decides later whether the result may be cached.
                            if (objReader["HasThumbImage"] != DBNull.Value) {
                                tmpMedia.ThumbCreated = true;
                            } else {
                                tmpMedia.ThumbCreated = false;
                            }
                            if (objReader["NumberOfViews"] != DBNull.Value) {
                                tmpMedia.NumberOfViews = (int)objReader["NumberOfViews"];
                            }
                            if (objReader["NumberOfLikes"] != DBNull.Value) {
                                tmpMedia.NumberOfLikes = (int)objReader["NumberOfLikes"];
                            }
                            // The journal lookup uses the caller's UserID, so the result depends
                            // on the viewer. Its like nodes are counted, and the Creator of each
                            // is compared with UserID.
                            if (tmpMedia.JournalId != null) {
                                JournalItem ji = ServiceLocator<IJournalController, JournalController>.Instance.GetJournalItem(PortalID, UserID, tmpMedia.JournalId.Value);
                                if (ji != null && ji.JournalXML != null) {
                                    // The XPath starts with //, so like nodes are found under any
                                    // sociallikes element in the journal document.
                                    XmlNodeList xml = ji.JournalXML.DocumentElement.SelectNodes("//sociallikes/like");
                                    if (xml != null) {
                                        tmpMedia.NumberOfJournalLikes = xml.Count;
                                        foreach (XmlNode i in xml) {
                                            // A like node without a Creator attribute, or with a
                                            // non-numeric value, throws and ends the mapping
                                            // through the outer catch.
                                            int Creator = Convert.ToInt32(i.Attributes["Creator"].Value.ToString());
                                            if (Creator == UserID) {
                                                tmpMedia.LikedByThisUserInJournal = true;
                                            }
                                        }
                                    }
                                }
                            }
                            if (objReader["NumberOfDownloads"] != DBNull.Value) {
                                tmpMedia.NumberOfDownloads = (int)objReader["NumberOfDownloads"];
                            }
                            tmpMedia.GalleryID = (int)objReader["GalleryID"];

                            if (objReader["CustomerRating"] != DBNull.Value) {
                                // Convert.ToInt32 accepts whatever integer type the Rate column
                                // has, unlike the direct casts used elsewhere.
                                tmpMedia.CurrentUserRating = Convert.ToInt32(objReader["CustomerRating"]);
                            }
                            tmpMedia.NumberOfComments = (int)objReader["NumberOfComments"];

                            if (objReader["FileSize"] != DBNull.Value) {
                                // The cast requires a bigint column. GPSLatitude and GPSLongitude
                                // below must be SQL float columns to unbox as double.
                                tmpMedia.FileSize = (long)objReader["FileSize"];
                            }
                            if (objReader["ExifMetaData"] != DBNull.Value) {
                                tmpMedia.ExifMetaData = (string)objReader["ExifMetaData"];
                            }
                            if (objReader["GPSLatitude"] != DBNull.Value) {
                                tmpMedia.GPSLatitude = (double)objReader["GPSLatitude"];
                            }
                            if (objReader["GPSLongitude"] != DBNull.Value) {
                                tmpMedia.GPSLongitude = (double)objReader["GPSLongitude"];
                            }
                            if (objReader["NewsId"] != DBNull.Value) {
                                tmpMedia.NewsArticleID = (int)objReader["NewsId"];
                            }
                            if (objReader["NewsTitle"] != DBNull.Value) {
                                tmpMedia.NewsArticleTitle = (string)objReader["NewsTitle"];
                            }
                            if (objReader["NewsLink"] != DBNull.Value) {
                                tmpMedia.NewsArticleTitleLink = (string)objReader["NewsLink"];
                            }

                            // The author object is built separately and attached after the edit
                            // check below.
                            GalleryAuthorInfo Author = new GalleryAuthorInfo();
                            if (objReader["UploaderUserID"] != DBNull.Value) {
                                Author.UserID = (int)objReader["UploaderUserID"];
                            } else {
                                Author.UserID = -1;
                            }
                            if (objReader["DNNDisplayName"] != DBNull.Value) {
                                Author.DisplayName = (string)objReader["DNNDisplayName"];
                            } else {
                                Author.DisplayName = "deleted user";
                            }

                            // In community mode, edit rights also require UserID to equal
                            // userDNNID; outside it, a non-NULL AllowEdit is enough.
                            if ((isCommunityMode ? UserID == userDNNID : true) && objReader["AllowEdit"] != DBNull.Value) {
                                tmpMedia.GalleryEdit = true;
                            }

                            tmpMedia.ItemUploader = Author;
                            // Title and Description come from the picture's locale row, so the
                            // parent category carries the picture's own localized text.
                            CategoryInfo ParentCategory = new CategoryInfo();
                            if (objReader["CategoryID"] != DBNull.Value) {
                                ParentCategory.CategoryID = (int)objReader["CategoryID"];
                            }
                            if (objReader["Description"] != DBNull.Value) {
                                ParentCategory.Description = (string)objReader["Description"];
                            }
                            if (objReader["Title"] != DBNull.Value) {
                                ParentCategory.Title = (string)objReader["Title"];
                            }
                            tmpMedia.ParentCategory = ParentCategory;

                            if (objReader["Tags"] != DBNull.Value) {
                                tmpMedia.Tags = new List<LanraVex.Modules.LanraVexGallery.Models.Tag>();
                                XmlDocument docTags = new XmlDocument();
                                // Wrapping in a root element lets LoadXml accept several sibling
                                // tags. For example, '<tag TagId="3" .../><tag TagId="7" .../>'
                                // becomes a <tags> document with two children.
                                docTags.LoadXml("<tags>" + objReader["Tags"].ToString() + "</tags>");
                                foreach (XmlNode tag in docTags.DocumentElement) {
                                    LanraVex.Modules.LanraVexGallery.Models.Tag newTag = new LanraVex.Modules.LanraVexGallery.Models.Tag();
                                    newTag.TagId = Convert.ToInt32(tag.Attributes["TagId"].Value);
                                    newTag.PortalId = Convert.ToInt32(tag.Attributes["PortalId"].Value);
                                    newTag.Name = Convert.ToString(tag.Attributes["Name"].Value);
                                    // The DateAdded text from FOR XML is parsed by
                                    // Convert.ToDateTime under the current culture.
                                    newTag.DateAdded = Convert.ToDateTime(tag.Attributes["DateAdded"].Value);
                                    tmpMedia.Tags.Add(newTag);
                                }
                            }
                        }//while
                        // NextResult moves from the picture row to the liker rows of the second
                        // statement.
                        objReader.NextResult();
                        while (objReader.Read()) {
                            // The liker rows are read even when NumberOfUsersWhoLiked is 0. Any
                            // positive value adds every row, because the value is not used as a
                            // limit here. UsersWhoLikedMedia must already be created by
                            // GalleryMedia.
                            if (NumberOfUsersWhoLiked > 0) {
                                UserData user = new UserData();
                                // UserID is the DNN user id aliased in the SQL. A NULL DisplayName
                                // or Email turns into an empty string through ToString.
                                user.UserID = Convert.ToInt32(objReader["UserID"]);
                                user.DisplayName = objReader["DNNDisplayName"].ToString();
                                user.Email = objReader["Email"].ToString();
                                tmpMedia.UsersWhoLikedMedia.Add(user);
                            }
                        }//while
                    }//if
                    objReader.Close();
                    objCommand.Dispose();

                    // The object is cached only on the anonymous, non-community path and only once
                    // a thumbnail image exists. Until then every request queries the database
                    // again.
                    if (UserID == -1 && !isCommunityMode && tmpMedia.ThumbCreated) {
                        CacheController.SetCache(cacheKey, tmpMedia);
                    }
                }//usingblock
            } catch (Exception exc) {//Module failed to load
                // The log entry combines the inner exception and the message, and is written with
                // a newly created PortalSettings object.
                DataAcess.LogMessage(exc.InnerException + ", " + exc.Message, "Gallery.CarouselGalleryDataDB.LoadSingleMediaWithInfo", 1, 1, new DotNetNuke.Entities.Portals.PortalSettings());
            }
            return tmpMedia;
        }

        /// <summary>
        /// Adds one to the stored view counter in a single UPDATE, so concurrent calls each count.
        /// A PictureID with no row changes nothing and raises no error. This method has no
        /// try/catch, so database errors reach the caller.
        /// </summary>
        public static void IncreaseMediaNumberOfViews(int PictureID) {
            string strObjectQualifier = ConnectionManager.GetObjectQualifier();
            using (SqlConnection objConnection = ConnectionManager.GetDBConnection()) {
                SqlCommand objCommand = new SqlCommand("UPDATE [" + strObjectQualifier + "LanraVexGallery_Items] SET [NumberOfViews] = [NumberOfViews] + 1 WHERE [PictureID] = @PictureID", objConnection);
                objCommand.Parameters.Add("@PictureID", System.Data.SqlDbType.Int).Value = PictureID;
                objCommand.ExecuteNonQuery();
            }
        }
    }
}
