/*
 * Runs one T-SQL batch that picks a single page of a module's published galleries, each with its
 * first media item and owner details, and maps each row into a GalleryInfo. The batch collects
 * matching galleries into a table variable. It copies them in the configured sort order into a
 * second table variable whose identity column numbers the rows, then returns only the rows
 * numbered inside the requested window. The read loop turns nullable columns into object fields,
 * decides whether the caller may edit, and puts in a placeholder image for galleries without
 * media. It also reads journal likes for the media item, and returns the list with the total row
 * count reported by the query.
 */
using System;
using System.Data;
using System.Xml;
using System.Data.SqlClient;
using System.Web.SessionState;

namespace LanraVex.Modules.LanraVexGallery {
    public partial class GravityGalleryDataDB : IRequiresSessionState {
        /// <summary>
        /// Page is 1-based, and the window it selects covers rows ((Page - 1) * PageSize) + 1
        /// through Page * PageSize of the sorted result. With no rows, or a page past the end, the
        /// result has an empty list and a total of 0.
        /// </summary>
        public static GalleryInfoPaggingResults LoadCategoryGalleriesbyModuleWithPageing(int PortalID, int ModuleID, GravityGallerySettings ggs, string localeCode, int Page, int PageSize, bool AllGalleries, int UserID, bool checkNews, int userDNNID, int groupDNNID, bool isAdmin, ImageCountInfo imageCountInfo) {
string objectQualifier = ConnectionManager.GetObjectQualifier();
        // Example: Page 3 with PageSize 10 gives pagingStart 21 and pagingEnd 30, compared
        // inclusively against VRowNum in the final SELECT.
        int pagingStart = ((Page - 1) * PageSize) + 1;
        int pagingEnd = (Page * PageSize);
        // Filled only from the Total column of a returned row, so it stays 0 when the page window
        // holds no rows.
        int totalNumberOfGalleriesToDisplay = 0;
        string filters = string.Empty;
            // A media-type filter is built only when at least one type is switched off. With all
            // three shown, filters stays empty and the EXISTS clause in the SQL accepts any media.
            // Example: images and audio shown, videos hidden gives " AND ((GalleryMedia.MediaType
            // LIKE '%image%') OR (GalleryMedia.MediaType = 'AudioURL'))".
            if ((!ggs.ShowImages) || (!ggs.ShowVideos) || (!ggs.ShowAudio)) {
                if (ggs.ShowImages) {
                    filters += "(GalleryMedia.MediaType LIKE '%image%')";
                }
                if (ggs.ShowVideos) {
                    // The " OR " separator is added only when an earlier condition is already
                    // present, so the list never starts with OR.
                    if ((!string.IsNullOrEmpty(filters))) {
                        filters += " OR ";
                    }
                    filters += "(GalleryMedia.MediaType = 'VideoURL')";
                }
                if (ggs.ShowAudio) {
                    if ((!string.IsNullOrEmpty(filters))) {
                        filters += " OR ";
                    }
                    filters += "(GalleryMedia.MediaType = 'AudioURL')";
                }
                // With every type switched off, "1 = 0" makes the second EXISTS always false, so
                // only galleries with no media rows at all still pass.
                filters = string.IsNullOrEmpty(filters) ? " AND (1 = 0)" : " AND (" + filters + ")";
            }

            // Filled in reader order, which the final ORDER BY VRowNum makes the page's sort
            // order.
            var myArrayList = new System.Collections.Generic.List<GalleryInfo>();
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection()) {
                // The batch first inserts every match into @tmpGalleryInfo. Matches are galleries
                // of this module and portal whose localized publish start is before @UTCNow and
                // end is after it. For non-admins, disabled and hidden galleries are left out.
                // Each match must have no media or media passing the type filter. The second
                // INSERT...SELECT numbers rows through VRowNum in the configured order. Total is
                // MAX(VRowNum), the numbered row count before the page window and the superuser
                // condition are applied.
                SqlCommand myCommand = new SqlCommand("DECLARE @tmpGalleryInfo TABLE" +
                "(" +
                    "VRowNum int IDENTITY(1, 1)," +
                    "GalleryID int, " +
                    "Title nvarchar(50)," +
                    "Description nvarchar(400)," +
                    "DateCreated datetime," +
                    "DateLastModified datetime," +
                    "NumberOfViews int," +
                    "ModuleID int," +
                    "CategoryID int," +
                    "Position int," +
                    "NumberOfPictures int, " +
                    "NewsArticleID int," +
                    "NewsArticleTitle nvarchar(60)," +
                    "NewsArticleTitleLink nvarchar(200)," +
                    "ImagesToDisplay int," +
                    "VideosToDisplay int," +
                    "AudiosToDisplay int," +
                    "MediaToDisplay int" +
                ")" +
                "DECLARE @tmpGalleryInfoPaging TABLE" +
                "(" +
                    "VRowNum int IDENTITY(1, 1)," +
                    "GalleryID int, " +
                    "Title nvarchar(50)," +
                    "Description nvarchar(400)," +
                    "DateCreated datetime," +
                    "DateLastModified datetime," +
                    "NumberOfViews int," +
                    "ModuleID int," +
                    "CategoryID int," +
                    "Position int," +
                    "NumberOfPictures int, " +
                    "NewsArticleID int," +
                    "NewsArticleTitle nvarchar(60)," +
                    "NewsArticleTitleLink nvarchar(200)," +
                    "ImagesToDisplay int," +
                    "VideosToDisplay int," +
                    "AudiosToDisplay int," +
                    "MediaToDisplay int" +
                ")" +
                "INSERT INTO @tmpGalleryInfo " +
                "SELECT GalleryInfo.GalleryID, " +
                "GalleryInfo.Title, " +
                "GalleryInfo.Description, " +
                "DateCreated=dbo." + objectQualifier + "FnLocalizedDateTime(GalleryInfo.DateCreated, @LocaleCode), " +
                "DateLastModified=dbo." + objectQualifier + "FnLocalizedDateTime(GalleryInfo.DateLastModified, @LocaleCode), " +
                "GalleryInfo.NumberOfViews, " +
                "GalleryInfo.ModuleID, " +
                "GalleryCategory.CategoryID, " +
                "GalleryInfo.Position, " +
                "(SELECT COUNT(Picture.PictureID) FROM " + objectQualifier + "LanraVexGallery_GalleryInfo AS GalleryInfo3 " + "JOIN " + objectQualifier + "LanraVexGallery_Picture AS Picture ON GalleryInfo3.GalleryID = Picture.GalleryID WHERE (GalleryInfo3.GalleryID = GalleryInfo.GalleryID)) AS NumberOfPictures, " +
                "NewsArticleID," +
                "NewsArticleTitle," +
                "NewsArticleTitleLink," +
                (imageCountInfo.CountImage ? "(SELECT COUNT(Picture.PictureID) FROM " + objectQualifier + "LanraVexGallery_Picture AS Picture WHERE Picture.GalleryID = GalleryInfo.GalleryID AND Picture.MediaType LIKE '%image%') AS ImagesToDisplay, " : "0 AS ImagesToDisplay, ") +
                (imageCountInfo.CountVideo ? "(SELECT COUNT(Picture.PictureID) FROM " + objectQualifier + "LanraVexGallery_Picture AS Picture WHERE Picture.GalleryID = GalleryInfo.GalleryID AND Picture.MediaType LIKE '%VideoURL%') AS VideosToDisplay, " : "0 AS VideosToDisplay, ") +
                (imageCountInfo.CountAudio ? "(SELECT COUNT(Picture.PictureID) FROM " + objectQualifier + "LanraVexGallery_Picture AS Picture WHERE Picture.GalleryID = GalleryInfo.GalleryID AND Picture.MediaType LIKE '%AudioURL%') AS AudiosToDisplay, " : "0 AS AudiosToDisplay, ") +
                (checkNews ? "MediaToDisplay=Case When mediaO.Picture2 = 1 Or mediaO.Picture3 = 1 Or mediaO.Picture4 = 1 Or mediaO.Picture5 = 1 Or mediaO.Picture6 = 1 Then 2 else 1 END " : "MediaToDisplay=1 ") +
                "FROM " + objectQualifier + "LanraVexGallery_GalleryCategory AS GalleryCategory " +
                "JOIN " + objectQualifier + "LanraVexGallery_GalleryInfo AS GalleryInfo ON GalleryCategory.GalleryID = GalleryInfo.GalleryID " +
                "JOIN " + objectQualifier + "LanraVexGallery_CategoryInfo AS CategoryInfo ON GalleryCategory.CategoryID = CategoryInfo.CategoryID " +
                (userDNNID > 0 ? "INNER JOIN Users ON Users.UserId = @UserDNNID " : "") +
                (groupDNNID > 0 ? "INNER JOIN UserRoles ON UserRoles.UserId = @UserDNNID AND UserRoles.RoleID = @GroupDNNID " : "") +
                (checkNews ? "LEFT JOIN " + objectQualifier + "LanraVexGallery_GalleryMedia AS mediaO ON mediaO.GalleryID = GalleryInfo.GalleryID " : "") +
                "WHERE dbo." + objectQualifier + "FnLocalizedDateTime(Publish_Start_Date, @LocaleCode) < @UTCNow AND dbo." + objectQualifier + "FnLocalizedDateTime(Publish_End_Date, @LocaleCode) > @UTCNow " +
                (isAdmin? "" : "AND NOT ABS(Disable) = 1 ") +
                "AND ABS(GalleryInfo.ModuleID) = @ModuleID " +
                "AND ABS(GalleryInfo.PortalID) = @PortalID " +
                (isAdmin? "" : "AND ABS(GalleryInfo.GalleryHidden) = 0 ") +
                "AND (NOT EXISTS (SELECT GalleryMedia.PictureID FROM " + objectQualifier + "LanraVexGallery_Picture AS GalleryMedia WHERE GalleryMedia.GalleryID = GalleryInfo.GalleryID) " +
                "OR EXISTS (SELECT GalleryMedia.PictureID FROM " + objectQualifier + "LanraVexGallery_Picture AS GalleryMedia WHERE GalleryMedia.GalleryID = GalleryInfo.GalleryID" +
                (filters) + ")) " +
                "INSERT INTO @tmpGalleryInfoPaging " +
                "SELECT GalleryID, Title, Description, DateCreated, DateLastModified, NumberOfViews, ModuleID, CategoryID, Position, NumberOfPictures, NewsArticleID, NewsArticleTitle, NewsArticleTitleLink, ImagesToDisplay, VideosToDisplay, AudiosToDisplay, MediaToDisplay FROM @tmpGalleryInfo " +
                "ORDER BY " + Enum.GetName(typeof(GalleryItemsSortingTypes), ggs.GalleryItemsSorting) + " " + Enum.GetName(typeof(SortingDirectionTypes), ggs.GalleryItemsSortingDirection) + " " +
                "SELECT GalleryInfo.*, MediaInfo.*, " +
                (userDNNID > 0 ? "CAST(ISNULL(GalleryAuthor.DisplayName,GalleryAuthor.FirstName+' '+GalleryAuthor.LastName) as NVARCHAR)" : "'N/A'") + " AS DisplayName, " +
                (userDNNID > 0 ? "Users.DisplayName" : "'N/A'") + " AS UserName, " +
                "(SELECT MAX(VRowNum) FROM @tmpGalleryInfoPaging) AS Total " +
                "FROM @tmpGalleryInfoPaging " +
                "AS GalleryInfo " +
                "OUTER APPLY (SELECT TOP 1 PictureID, MediaType, UploaderUserID, FileName, Title AS MediaTitle, Description AS MediaDescription, ThumbUrl, ShortEmbedUrl,ViewerThumb,Info,StartupImage,HiResVersion,JournalId,RatingCount,RatingValue,DateUploaded,ThumbCreated,WebpThumbCreated FROM " + objectQualifier + "LanraVexGallery_Picture WHERE PictureID IN (SELECT PictureId FROM " + objectQualifier + "LanraVexGallery_GalleryMedia WHERE GalleryId = GalleryInfo.GalleryId AND Position=1) ) " + "AS MediaInfo " +
                (userDNNID > 0 ? "LEFT JOIN dbo.Users AS GalleryAuthor ON MediaInfo.UploaderUserID = GalleryAuthor.UserID " : "") +
                "JOIN dbo." + objectQualifier + "LanraVexGallery_GalleryOwner_GetGalleryOwner(@PortalID, @ModuleID, CASE WHEN @UserDNNID > 0 THEN 1 ELSE 0 END) AS GalleryOwner ON GalleryInfo.GalleryID=GalleryOwner.GalleryID " +
                (userDNNID > 0 ? "LEFT JOIN Users ON GalleryOwner.OwnerUserID = Users.UserID " : "") +
                "WHERE VRowNum >= @Start AND VRowNum <= @End " +
                (userDNNID > 0 ? "AND Users.IsSuperUser != 1 " : " ") +
                "ORDER BY VRowNum", myConnection);

                // Parameters are bound by name to the placeholders in the batch. The table and
                // function names are joined from objectQualifier, and the sort column and
                // direction come from enum member names.
                myCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                myCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                myCommand.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                myCommand.Parameters.Add("@UserDNNID", SqlDbType.Int).Value = userDNNID;
                myCommand.Parameters.Add("@GroupDNNID", SqlDbType.Int).Value = groupDNNID;
                myCommand.Parameters.Add("@GalleryThumbnailWidth", SqlDbType.Int).Value = ggs.GalleryThumbnailWidth;
                myCommand.Parameters.Add("@GalleryThumbnailHeight", SqlDbType.Int).Value = ggs.GalleryThumbnailHeight;
                myCommand.Parameters.Add("@Resizing", SqlDbType.Int).Value = ggs.Resizing;
                // The locale is passed to FnLocalizedDateTime both for the returned dates and for
                // the publish-window comparison.
                myCommand.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = localeCode;
                myCommand.Parameters.Add("@Start", SqlDbType.Int).Value = pagingStart;
                myCommand.Parameters.Add("@End", SqlDbType.Int).Value = pagingEnd;
                myCommand.Parameters.Add("@AllGalleries", SqlDbType.Bit).Value = AllGalleries;
                // Captured once per call, so every row in the batch is compared against the same
                // moment.
                myCommand.Parameters.Add("@UTCNow", SqlDbType.DateTime).Value = DateTime.UtcNow;

                // The reader yields only the final SELECT's rows, because the earlier statements
                // are INSERTs into table variables.
                SqlDataReader myReader = myCommand.ExecuteReader();
                if ((myReader.HasRows)) {
                    while ((myReader.Read())) {
                        var galInfo = new GalleryInfo();

                        // The category comes from the GalleryCategory join. Only its ID is filled,
                        // not a loaded category.
                        galInfo.ParentCategory = new CategoryInfo { CategoryID = (int)myReader[("CategoryID")] };
                        galInfo.GalleryID = (int)myReader[("GalleryID")];
                        galInfo.Title = (string)myReader[("Title")];
                        galInfo.Description = (string)myReader[("Description")];
                        // Cast directly, with no DBNull check. The query always produces a value
                        // here, either the CASE result or the literal 1.
                        galInfo.MediaToDisplay = (int)myReader[("MediaToDisplay")];
                        // When counting is off, the SQL yields the literal 0, so this column is
                        // not null in either branch.
                        galInfo.ImagesToDisplay = (int)myReader[("ImagesToDisplay")];
                        // Nullable columns are copied only when present, so the object keeps its
                        // default otherwise.
                        if ((myReader["VideosToDisplay"] != DBNull.Value)) {
                            galInfo.VideosToDisplay = (int)myReader[("VideosToDisplay")];
                        }
                        if ((myReader["AudiosToDisplay"] != DBNull.Value)) {
                            galInfo.AudiosToDisplay = (int)myReader[("AudiosToDisplay")];
                        }
                        galInfo.DateCreated = (DateTime)myReader[("DateCreated")];
                        if ((myReader["DateLastModified"] != DBNull.Value)) {
                            galInfo.DateLastModified = (DateTime)myReader[("DateLastModified")];
                        }
                        galInfo.NumberOfViews = (int)myReader[("NumberOfViews")];
                        //If user is anonymous, UserID is -1
                        if (UserID != -1) {
                            // Editing is granted to a signed-in user when community mode is off,
                            // or when community mode is on and UserID equals userDNNID. Example:
                            // community mode on, UserID 5, userDNNID 7 leaves CanUserEdit false.
                            if ((ggs.EnableCommunityMode && UserID == userDNNID)|| !ggs.EnableCommunityMode) {
                                // ModuleID comes from the gallery row, and only a non-null value
                                // lets the flag be set.
                                if ((myReader["ModuleID"] != DBNull.Value)) {
                                    galInfo.CanUserEdit = true;
                                }
                            }
                        }
                        galInfo.Position = (int)myReader[("Position")];
                        if ((myReader["NewsArticleID"] != DBNull.Value)) {
                            galInfo.NewsArticleID = (int?)myReader[("NewsArticleID")];
                        }
                        if ((myReader["NewsArticleTitle"] != DBNull.Value)) {
                            galInfo.NewsArticleTitle = (string)myReader[("NewsArticleTitle")];
                        }
                        if ((myReader["NewsArticleTitleLink"] != DBNull.Value)) {
                            galInfo.NewsArticleTitleLink = (string)myReader[("NewsArticleTitleLink")];
                        }
                        var galMedia = new GalleryMedia();
                        // PictureID is null when the OUTER APPLY found no picture linked at
                        // Position 1, meaning the gallery has no first media item.
                        if ((myReader["PictureID"] != DBNull.Value)) {
                            galMedia.PictureID = (int)myReader[("PictureID")];
                            if ((myReader["UploaderUserID"] != DBNull.Value)) {
                                galMedia.UploaderUserID = (int)myReader[("UploaderUserID")];
                            } else {
                                // A missing uploader is recorded as -1, the same value the author
                                // block below uses.
                                galMedia.UploaderUserID = -1;
                            }
                            // FileName is cast without a null check, so a DBNull here would throw
                            // an InvalidCastException for the whole call.
                            galMedia.FileName = (string)myReader[("FileName")];
                            if ((myReader["MediaTitle"] != DBNull.Value)) {
                                galMedia.Title = (string)myReader[("MediaTitle")];
                            }
                            if ((myReader["MediaDescription"] != DBNull.Value)) {
                                galMedia.Description = (string)myReader[("MediaDescription")];
                            }
                            if ((myReader["ThumbUrl"] != DBNull.Value)) {
                                galMedia.ThumbUrl = (string)myReader[("ThumbUrl")];
                            }
                            if ((myReader["MediaType"] != DBNull.Value)) {
                                galMedia.MediaType = (string)myReader[("MediaType")];
                            }
                            if ((myReader["ShortEmbedUrl"] != DBNull.Value)) {
                                galMedia.ShortEmbedUrl = (string)myReader[("ShortEmbedUrl")];
                            }
                            if ((myReader["ViewerThumb"] != DBNull.Value)) {
                                galMedia.ViewerThumb = (string)myReader[("ViewerThumb")];
                            }
                            if ((myReader["Info"] != DBNull.Value)) {
                                galMedia.Info = (string)myReader[("Info")];
                            }
                            if ((myReader["StartupImage"] != DBNull.Value)) {
                                galMedia.StartupImage = (string)myReader[("StartupImage")];
                            }
                            if ((myReader["HiResVersion"] != DBNull.Value)) {
                                galMedia.HiResVersion = (string)myReader[("HiResVersion")];
                            }
                            if ((myReader["JournalId"] != DBNull.Value)) {
                                galMedia.JournalId = (int?)myReader[("JournalId")];
                            }
                            if ((myReader["RatingCount"] != DBNull.Value)) {
                                galMedia.RatingCount = (int)myReader[("RatingCount")];
                            }
                            if ((myReader["RatingValue"] != DBNull.Value)) {
                                galMedia.RatingValue = (decimal)myReader[("RatingValue")];
                            }

                            if ((myReader["DateUploaded"] != DBNull.Value)) {
                                galMedia.DateUploaded = (DateTime)myReader[("DateUploaded")];
                            }
                            // Only the presence of a value matters for the two thumbnail flags;
                            // the stored value itself is not read.
                            if ((myReader["ThumbCreated"] != DBNull.Value)) {
                                galMedia.ThumbCreated = true;
                            } else {
                                galMedia.ThumbCreated = false;
                            }
                            if ((myReader["WebpThumbCreated"] != DBNull.Value)) {
                                galMedia.WebpThumbCreated = true;
                            } else {
                                galMedia.WebpThumbCreated = false;
                            }
                        } else {//no media uploaded yet
                            // The placeholder gets PictureID 0 and type "image", so the gallery
                            // still shows a picture. It has no JournalId, so the journal lookup
                            // below is skipped.
                            galMedia.PictureID = 0;
                            galMedia.FileName = "LanraVexGallery/Images/erks.jpg";
                            galMedia.MediaType = "image";
                        }

                        // Journal likes are read only for media linked to a journal entry, with
                        // one journal lookup per such row.
                        if (galMedia.JournalId != null) {
                            try {
                                // The journal item is fetched in the context of the calling user's
                                // UserID and this portal.
                                var journalItem = DotNetNuke.Framework.ServiceLocator<DotNetNuke.Services.Journal.IJournalController, DotNetNuke.Services.Journal.JournalController>.Instance.GetJournalItem(PortalID, UserID, (int)galMedia.JournalId);

                                if (journalItem.JournalXML != null) {

                                    // The XPath is absolute, so it matches like elements under
                                    // root/likes of the journal XML document. Their count becomes
                                    // the like total.
                                    var xnl = journalItem.JournalXML.DocumentElement.SelectNodes("/root/likes/like");
                                    if (xnl != null) {
                                        galMedia.NumberOfJournalLikes = xnl.Count;
                                        foreach (XmlNode eachNode in xnl) {
                                            // A like node without a UserId attribute, or with a
                                            // non-numeric value, throws here. That exception lands
                                            // in the catch below.
                                            int UID = Convert.ToInt32(eachNode.Attributes["UserId"].Value.ToString());
                                            if (UID == UserID) {
                                                // The flag is only ever set true, so it stays false
                                                // unless one like carries the caller's UserID.
                                                galMedia.LikedByThisUserInJournal = true;
                                            }

                                        }
                                    }
                                }
                            } catch (Exception myEx) {
                                // A journal failure is logged and does not abort the page. The
                                // gallery is still added, keeping whatever like values were set
                                // before the exception.
                                DataAcess.LogException(myEx, "GetGalleriesPaggingByCategoryID", UserID, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
                            }
                        }

                        // The placeholder or real media is attached before the author block, so
                        // every gallery in the list has a GalleryImage.
                        galInfo.GalleryImage = galMedia;
                        {
                            {
                                var galAuthor = new GalleryAuthorInfo();

                                // The author ID is taken from the first media item's uploader, not
                                // from GalleryOwner, and is -1 when there is no uploader.
                                if ((myReader["UploaderUserID"] != DBNull.Value)) {
                                    galAuthor.UserID = (int)myReader[("UploaderUserID")];
                                } else {
                                    galAuthor.UserID = -1;
                                }
                                // The query yields 'N/A' itself when userDNNID is not positive.
                                // The fallback here covers a null DisplayName from the LEFT JOINed
                                // author row.
                                if ((myReader["DisplayName"] != DBNull.Value)) {
                                    galAuthor.DisplayName = (string)myReader[("DisplayName")];
                                } else {
                                    galAuthor.DisplayName = "N/A";
                                }
                                if ((myReader["UserName"] != DBNull.Value)) {
                                    // UserName is the owner's Users.DisplayName in the final
                                    // SELECT and is stored in the Email field as it stands.
                                    galAuthor.Email = (string)myReader[("UserName")];
                                }
   
                                // Every row carries the same Total, so overwriting it on each row
                                // leaves the right value after the loop.
                                totalNumberOfGalleriesToDisplay = (int)myReader[("Total")];
                                galInfo.GalleryOwner = galAuthor;
                                // A gallery is added only after all of its fields are read, so a
                                // cast exception above leaves it out and ends the call.
                                myArrayList.Add(galInfo);
                            }
                        }

                    }
                }
                // The command is disposed here, and the connection is disposed when the using
                // block ends.
                myCommand.Dispose();
            }
            // The same result type is built whether or not rows were read, so callers always get a
            // non-null list.
            var returnData = new GalleryInfoPaggingResults();
            returnData.GalleryInfoList = myArrayList;
            returnData.TotalNumberOfGalleriesToDisplay = totalNumberOfGalleriesToDisplay;
            return returnData;
        }
    }
}
