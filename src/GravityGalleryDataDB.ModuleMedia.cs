/*
 * Static helpers that clear a module's settings, link modules to galleries, read one mode value
 * and load the media list a gallery page shows. Every method gets the table-name qualifier and a
 * connection from ConnectionManager, runs one parameterised batch, and lets the using block close
 * the connection. The two loaders build the same wide SELECT, with counts, the caller's own
 * rating, favourite and view data, and best-fit thumbnails in several size boxes. They differ in
 * where media come from: one gallery, or every gallery linked to the module through the table
 * SaveModuleGallery and DeleteModuleGalleries maintain. Both pass the resulting DataTable to
 * GalleryMedia.MediaListFromDataTable.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Web.SessionState;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Common;
using Newtonsoft.Json;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Net.Mime;
using DotNetNuke.Entities.Host;
using ImageProcessor;
using System.Drawing.Drawing2D;

namespace LanraVex.Modules.LanraVexGallery
{
    public partial class GravityGalleryDataDB : IRequiresSessionState
    {
        #region Settings

        /// <summary>
        /// Removes a module's rows from three tables in a single batch sent in one round trip. No
        /// transaction wraps the three statements, so each DELETE commits on its own. A module with
        /// no rows in any of the tables simply affects nothing.
        /// </summary>
        public static void DeleteSettings(int ModuleID)
        {
            // The qualifier sits inside the brackets together with the table name. A qualifier of
            // abc_ therefore yields [abc_LanraVexGallery_Settings], which SQL Server reads as one
            // identifier.
            string dbOwner = ConnectionManager.GetObjectQualifier();
            // Commands here run without calling Open, so the code depends on GetDBConnection
            // returning an open connection. The using block closes it on every exit, including
            // when ExecuteNonQuery throws.
            using (SqlConnection cn = ConnectionManager.GetDBConnection())
            {
                // The object qualifier is concatenated into the table names, while ModuleID stays
                // a parameter. Only the qualifier comes from configuration.
                SqlCommand cm = new SqlCommand("DELETE FROM [" + dbOwner + "LanraVexGallery_Settings] WHERE ModuleID = @ModuleID" +
                    "; DELETE FROM [" + dbOwner + "LanraVexGallery_ModuleSettings] WHERE ModuleID = @ModuleID" +
                    "; DELETE FROM [" + dbOwner + "LanraVexGallery_ModuleGalleries] WHERE ModuleID = @ModuleID", cn);

                // One parameter serves all three statements, because a parameter stays bound for
                // the whole command text.
                cm.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                // The affected-row count is discarded, so callers cannot tell whether anything was
                // deleted.
                cm.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Inserts one module-to-gallery link. Repeated calls with the same pair add rows unless
        /// the table rejects duplicates. DeleteModuleGalleries clears all links for the module.
        /// </summary>
        public static void SaveModuleGallery(int ModuleID, int GalleryID)
        {
            // This follows the same pattern as DeleteSettings: read the qualifier first, then use
            // a connection that is already open and that the using block closes.
            string dbOwner = ConnectionManager.GetObjectQualifier();
            using (SqlConnection cn = ConnectionManager.GetDBConnection())
            {
                // The pair is inserted as given, and nothing here checks that the module or
                // gallery exists. Each row is one link that the INNER JOIN in LoadMediaByModuleID
                // follows from a module to its galleries.
                SqlCommand cm = new SqlCommand("INSERT INTO [" + dbOwner + "LanraVexGallery_ModuleGalleries] (ModuleID, GalleryID) VALUES (@ModuleID, @GalleryID)", cn);
                // Both IDs are typed Int parameters, so only the table name is built by string
                // concatenation.
                cm.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                cm.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                cm.ExecuteNonQuery();

            }

        }

        /// <summary>
        /// Removes every gallery link of the module in one statement. After that,
        /// LoadMediaByModuleID finds no media for the module, because its INNER JOIN on
        /// LanraVexGallery_ModuleGalleries has nothing left to match.
        /// </summary>
        public static void DeleteModuleGalleries(int ModuleID)
        {
            string dbOwner = ConnectionManager.GetObjectQualifier();
            using (SqlConnection cn = ConnectionManager.GetDBConnection())
            {
                // Zero matching rows is not an error. ExecuteNonQuery just reports 0, and that
                // value is discarded.
                SqlCommand cm = new SqlCommand("Delete from [" + dbOwner + "LanraVexGallery_ModuleGalleries] WHERE ModuleID=@ModuleID", cn);
                cm.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                cm.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Returns -1 when the stored GravityMode is NULL. Otherwise it returns the first row's
        /// value converted to int.
        /// </summary>
        public static int SelectGravityMode(int ModuleId)
        {
            // -1 remains the result only when a row exists and its GravityMode is NULL. The case
            // with no row at all is handled differently below.
            int result = -1;
            using (SqlConnection cn = ConnectionManager.GetDBConnection())
            {
                // TOP 1 has no ORDER BY. If a module has more than one settings row, SQL Server
                // may return any of them.
                SqlCommand cm = new SqlCommand("SELECT TOP 1 GravityMode FROM [" + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_ModuleSettings] WHERE ModuleID = @ModuleID", cn);

                cm.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleId;

                // ExecuteScalar gives null, not DBNull, when no row matches. null passes the
                // DBNull check, and Convert.ToInt32(null) yields 0. A module without a settings
                // row therefore reads as 0, while a stored NULL reads as -1.
                object obj = cm.ExecuteScalar();

                // ExecuteScalar returns DBNull for a NULL column. That value is checked here
                // before converting.
                if (obj != DBNull.Value)
                {
                    // Convert.ToInt32 throws OverflowException when a stored numeric value lies
                    // outside the int range, so any numeric column type converts as long as the
                    // value fits.
                    result = Convert.ToInt32(obj);
                }
            }
            // The connection is already closed here, because the using block has ended.
            return result;
        }

        #endregion


        /// <summary>
        /// Loads up to 500 media rows of one gallery with per-user rating, favourite and view data,
        /// five size-bucketed thumbnails and per-locale thumbnails. When checkNews is true the same
        /// batch also returns a second result set of comment notifications. isAdmin drops the
        /// Active = 1 filter from the rate and comment subqueries, so admins see counts and
        /// averages that include inactive entries.
        /// </summary>
        public static List<GalleryMedia> LoadMediaByModuleAndGalleryID(int PortalID, int ModuleID, int UserID, int GalleryID, GravityGallerySettings ggs, string localCode, int NumberOfComments, bool checkNews, int userDNNID, bool isAdmin)
        {
            // Unlike the settings methods, the queries below paste the qualifier in without
            // brackets, so it must work as a plain name prefix.
            string dbOwner = ConnectionManager.GetObjectQualifier();

            // This empty list is replaced inside the using block. Whenever the method returns
            // normally, it returns the list that MediaListFromDataTable built.
            List<GalleryMedia> retVal = new List<GalleryMedia>();

            // Builds an extra WHERE fragment only when at least one media type is hidden. When all
            // three types are shown the fragment stays empty, so every media type is returned. The
            // numbers match MediaType values: 1 is video, 2 is image and 3 is audio.
            string mediaCondition = string.Empty;
            // Example: only videos shown gives the term m.MediaType = 1, and the final line wraps
            // it as AND (m.MediaType = 1). When all three flags are true this block is skipped and
            // no media-type filter is added.
            if (!ggs.ShowImages || !ggs.ShowVideos || !ggs.ShowAudio)
            {
                // Images are tested first, so their term, when present, always leads. Only the
                // later terms need the OR separator.
                if (ggs.ShowImages) mediaCondition += "m.MediaType = 2"; //image
                if (ggs.ShowVideos)
                {
                    // The OR is added only after a previous term, so the fragment reads
                    // "m.MediaType = 2 OR m.MediaType = 3" and never begins with OR.
                    if (!string.IsNullOrEmpty(mediaCondition)) mediaCondition += " OR ";
                    // A hidden type simply adds no term. The order of terms has no effect on which
                    // rows match.
                    mediaCondition += "m.MediaType = 1"; //video
                }
                if (ggs.ShowAudio)
                {
                    if (!string.IsNullOrEmpty(mediaCondition)) mediaCondition += " OR ";
                    mediaCondition += "m.MediaType = 3"; //audio
                }

                // The leading AND lets the fragment be appended right after "m.GalleryID =
                // @GalleryID" in the WHERE clause, and the parentheses keep the ORs from binding
                // to that condition. With all three types hidden it reads "AND (1 = 0)": no item.
                mediaCondition = "AND (" + (string.IsNullOrEmpty(mediaCondition) ? "1 = 0" : mediaCondition) + ")";
            }

            // The first statement of the batch returns one row per media item, with correlated
            // subqueries for counts and for the caller's own rate, favourite and view. The
            // CommentLastDate, FavoriteLastDate and ViewLastDate columns are milliseconds since
            // 1970, so a date of 1970-01-02 00:00 gives 86400 * 1000 = 86400000. RateLastDate is
            // the user's rate times seconds since 1970: a rate of 4 on that date gives 345600.
            // GROUP BY names every plain selected column, so a different localized thumbnail p
            // still produces its own row.
            using (SqlConnection cn = ConnectionManager.GetDBConnection())
            {
                #region SQL
                // Each *Dimension column packs width and height into one int as Width * 10000 +
                // Height. For example, 640 x 480 becomes 6400480. A missing thumbnail gives 0.
                // Heights are only recoverable while they stay under 10000.
                string sql = @"

               SELECT 
				   'md' AS 'Type',
                   m.ID, 
                   m.Title, 
                   m.Description, 
                   m.MediaType, 
                   m.URL, 
                   m.Source, 
                   m.GalleryID, 
                   m.Position, 
                   m.Active, 
                   m.[Views], 
                   m.NewsExpiryDate, 
                   m.CreatedByUserID, 
                   m.CreatedByDNNUserID, 
                   m.CreatedByDate, 
                   m.UpdatedByUserID, 
                   m.UpdatedByDate,
                   m.PictureID, m.UploaderUserID, m.FileName, m.ThumbUrl, m.ShortEmbedUrl, m.ViewerThumb, m.Info, m.StartupImage, m.HiResVersion, m.JournalId, m.RatingCount, m.RatingValue, m.NumberOfLikes, m.DateUploaded,
				   g.Title AS 'GalleryTitle',

				   (SELECT COUNT(*) AS Expr1 FROM " + dbOwner + @"LanraVexGallery_Media_Rates WHERE " + ((!isAdmin) ? "Active = 1 AND" : "") + @" (MediaID = m.ID)) AS NumberOfRates, 
                   (SELECT AVG(Rate) AS Expr1 FROM " + dbOwner + @"LanraVexGallery_Media_Rates WHERE " + ((!isAdmin) ? "Active = 1 AND" : "") + @" (MediaID = m.ID)) AS AverageRate,
                   (SELECT COUNT(*) AS Expr1 FROM " + dbOwner + @"LanraVexGallery_Media_Comments WHERE " + ((!isAdmin) ? "Active = 1 AND" : "") + @" (MediaID = m.ID)) AS NumberOfComments,
                   (SELECT COUNT(*) AS Expr1 FROM " + dbOwner + @"LanraVexGallery_Media_Favorites WHERE (MediaID = m.ID)) AS NumberOfFavorites,
                   (SELECT NotificationViewed FROM " + dbOwner + @"LanraVexGallery_News WHERE (UserID = @UserID) AND (MediaID = m.ID)) AS NotificationViewed,

				   (SELECT TOP 1 Rate FROM " + dbOwner + @"LanraVexGallery_Media_Rates WHERE (" + (!isAdmin ? "Active = 1 AND" : "") + @" MediaID = m.ID) AND (UserID = @UserID)) AS RateValue,
				   (SELECT TOP 1 DATEDIFF_BIG(s, '19700101', ISNULL(CreatedByDate,0))*1000 FROM " + dbOwner + @"LanraVexGallery_Media_Comments WHERE " + (!isAdmin ? "Active = 1 AND" : "") + @" (MediaID = m.ID) order by ID desc) AS CommentLastDate,
				   (SELECT TOP 1 DATEDIFF_BIG(s, '19700101', ISNULL(CreatedByDate,0))*1000 FROM " + dbOwner + @"LanraVexGallery_Media_Favorites WHERE (MediaID = m.ID)  AND (UserID = @UserID) order by ID desc) AS FavoriteLastDate,
				   (SELECT TOP 1 DATEDIFF_BIG(s, '19700101', ISNULL(CreatedByDate,0))*1000 FROM " + dbOwner + @"LanraVexGallery_Media_Views WHERE (MediaID = m.ID) AND (UserID = @UserID) order by ID desc) AS ViewLastDate,

				   ISNULL((SELECT TOP 1 Rate FROM " + dbOwner + @"LanraVexGallery_Media_Rates WHERE (" + (!isAdmin ? "Active = 1 AND" : "") + " MediaID = m.ID) AND (UserID = @UserID)),-1) * DATEDIFF(s, '19700101', ISNULL((SELECT TOP 1 CreatedByDate FROM " + dbOwner + @"LanraVexGallery_Media_Rates WHERE (" + (!isAdmin ? "Active = 1 AND" : "") + @" MediaID = m.ID) AND (UserID = @UserID)),0)) AS RateLastDate,

                   thumb.ID AS MediaThumbnailID, CAST(ISNULL(thumb.Width, 0) * 10000 + ISNULL(thumb.Height,0) AS int) AS MediaThumbnailDimension, thumb.ListItemThumbnail AS MediaThumbnailPath,
                   purl.ID AS MediaPreviewURLID, CAST(ISNULL(purl.Width, 0) * 10000 + ISNULL(purl.Height,0) AS int) AS MediaPreviewURLDimension, purl.ListItemThumbnail AS MediaPreviewURLPath,
                   small.ID AS MediaSmallID, CAST(ISNULL(small.Width, 0) * 10000 + ISNULL(small.Height,0) AS int) AS MediaSmallDimension, small.ListItemThumbnail AS MediaSmallPath,
                   medium.ID AS MediaMediumID, CAST(ISNULL(medium.Width, 0) * 10000 + ISNULL(medium.Height,0) AS int) AS MediaMediumDimension, medium.ListItemThumbnail AS MediaMediumPath,
				   large.ID AS MediaLargeID, CAST(ISNULL(large.Width, 0) * 10000 + ISNULL(large.Height,0) AS int) AS MediaLargeDimension, large.ListItemThumbnail AS MediaLargePath,
                   original.ID AS MediaOriginalID, CAST(ISNULL(original.Width, 0) * 10000 + ISNULL(original.Height,0) AS int) AS MediaOriginalDimension, original.ListItemThumbnail AS MediaOriginalPath,

                   pvo.PortalID AS PreviewURLPortalID, 
                   pvo.ModuleID AS PreviewURLModuleID, 
                   pvo.UserID AS PreviewURLUserID, 
                   pvo.GalleryID AS PreviewURLGalleryID, 
                   pvo.CategoryIDs AS PreviewURLCategoryIDs,
                   pvo.ListItemsThumbnailWidth AS PreviewURLItemsListThumbnailWidth, 
                   pvo.ListItemsThumbnailHeight AS PreviewURLItemsListThumbnailHeight, 
                   pvo.ResizeMode AS PreviewURLResizing,
                   purl.ID AS PreviewURLMediaThumbnailID,
                   purl.ListItemThumbnail AS PreviewURLMediaThumbnailPath,
                   purl.Width AS PreviewURLMediaThumbnailWidth,
                   purl.Height AS PreviewURLMediaThumbnailHeight,

                   p.ID AS MediaThumbnailIDParent,
                   p.ListItemThumbnail AS MediaThumbnailPathParent,
                   p.Width AS MediaThumbnailWidthParent,
                   p.Height AS MediaThumbnailHeightParent

FROM               " + dbOwner + @"LanraVexGallery_Media AS m 
				   INNER JOIN " + dbOwner + @"LanraVexGallery_Galleries AS g ON g.ID = m.GalleryID

                   LEFT OUTER JOIN " + dbOwner + @"LanraVexGallery_Media_Thumbnails AS purl ON purl.ID =
                         (SELECT        TOP (1) ID
                           FROM            " + dbOwner + @"LanraVexGallery_Media_Thumbnails AS mt
                           WHERE        (m.ID = MediaID) AND (Width <= @Resizing) AND (Height <= @Resizing)
						   ORDER BY Width DESC, Height DESC)
                   LEFT OUTER JOIN " + dbOwner + @"LanraVexGallery_Media_Thumbnails AS thumb ON thumb.ID =
                         (SELECT        TOP (1) ID
                           FROM            " + dbOwner + @"LanraVexGallery_Media_Thumbnails AS mt2
                           WHERE        (m.ID = mt2.MediaID) AND (mt2.Width <= @ListItemsThumbnailWidth) AND (mt2.Height <= @ListItemsThumbnailHeight)
						   ORDER BY Width DESC, Height DESC)
                   LEFT OUTER JOIN " + dbOwner + @"LanraVexGallery_Media_Thumbnails AS small ON small.ID =
						(SELECT        TOP (1) ID
							FROM            " + dbOwner + @"LanraVexGallery_Media_Thumbnails AS mt3
							WHERE        (m.ID = mt3.MediaID) AND (mt3.Width <= 320) AND (mt3.Height <= 240)
						   ORDER BY Width desc, Height desc)
					LEFT OUTER JOIN " + dbOwner + @"LanraVexGallery_Media_Thumbnails AS medium ON medium.ID =
						(SELECT        TOP (1) ID
							FROM            " + dbOwner + @"LanraVexGallery_Media_Thumbnails AS mt4
							WHERE        (m.ID = mt4.MediaID) AND (mt4.Width <= 640) AND (mt4.Height <= 480)
						   ORDER BY Width desc, Height desc)
					LEFT OUTER JOIN " + dbOwner + @"LanraVexGallery_Media_Thumbnails AS large ON large.ID =
						(SELECT        TOP (1) ID
							FROM            " + dbOwner + @"LanraVexGallery_Media_Thumbnails AS mt5
							WHERE        (m.ID = mt5.MediaID) AND (mt5.Width <= 1280) AND (mt5.Height <= 960)
						   ORDER BY Width desc, Height desc)
					LEFT OUTER JOIN " + dbOwner + @"LanraVexGallery_Media_Thumbnails AS original ON original.ID =
						(SELECT        TOP (1) ID
							FROM            " + dbOwner + @"LanraVexGallery_Media_Thumbnails AS mt6
							WHERE        (m.ID = mt6.MediaID)
							ORDER BY ID desc)

				   LEFT OUTER JOIN " + dbOwner + @"LanraVexGallery_PreviewURLs_Options pvo ON pvo.ModuleID = @ModuleID AND pvo.UserID = @UserID AND pvo.GalleryID = @GalleryID AND CONVERT(nvarchar(MAX), m.ID)  = pvo.IDs

                   LEFT OUTER JOIN " + dbOwner + @"LanraVexGallery_Media_Thumbnails AS p ON m.ID = p.MediaID AND p.LocalResourceFile = @localCode
				   WHERE    m.GalleryID = @GalleryID " + mediaCondition + @"
                   GROUP BY m.ID, m.Title, m.Description, m.MediaType, m.URL, m.Source, m.GalleryID, m.Position, m.Active, m.[Views], m.NewsExpiryDate, m.CreatedByUserID, m.CreatedByDNNUserID, m.CreatedByDate, 
                   m.PictureID, m.UploaderUserID, m.FileName, m.ThumbUrl, m.ShortEmbedUrl, m.ViewerThumb, m.Info, m.StartupImage, m.HiResVersion, m.JournalId, m.RatingCount, m.RatingValue, m.NumberOfLikes, m.DateUploaded,
                   m.UpdatedByUserID, m.UpdatedByDate, g.Title, thumb.ID, thumb.ListItemThumbnail, purl.ID, purl.ListItemThumbnail, small.ID, small.ListItemThumbnail, medium.ID, medium.ListItemThumbnail, large.ID, large.ListItemThumbnail, original.ID, original.ListItemThumbnail, 
                   thumb.Width, thumb.Height, purl.Width,  purl.Height, small.Width, small.Height, medium.Width, medium.Height, large.Width, large.Height, original.Width, original.Height, 
                   
                   pvo.PortalID, 
                   pvo.ModuleID, 
                   pvo.UserID, 
                   pvo.GalleryID, 
                   pvo.CategoryIDs,
                   pvo.ListItemsThumbnailWidth, 
                   pvo.ListItemsThumbnailHeight, 
                   pvo.ResizeMode,
                   p.ID,
                   p.ListItemThumbnail,
                   p.Width,
                   p.Height

                   ORDER BY " + (ggs.ListItemsSorting == LanraVex.Modules.LanraVexGallery.ListItemsSortingTypes.PositionGroupByGallery ? Enum.GetName(typeof(ListItemsSortingTypes), ListItemsSortingTypes.Position) : Enum.GetName(typeof(ListItemsSortingTypes), ggs.ListItemsSorting)) + " " + Enum.GetName(typeof(SortingDirectionTypes), ggs.ListItemsSortingDirection) +

                   @", m.ID DESC

                   OFFSET 0 ROWS FETCH NEXT 500 ROWS ONLY

                   " + (checkNews ? @";
                       
                       With NEWS(UserID, MediaID, CreatedByUserID)
					        AS 
					        (
					        SELECT	DISTINCT
							        CASE 
							        WHEN (c.CreatedByUserID = @UserID AND (c.ParentCommentID = 0 OR c.ParentCommentID IS NULL)) 
							        THEN (SELECT m.CreatedByUserID FROM " + dbOwner + @"LanraVexGallery_Media_Comments AS m WHERE m.ID = c.MediaID) --#1
							        ELSE
									        CASE
									        WHEN (c.CreatedByUserID <> @UserID AND c.ParentCommentID <> 0 AND c.ParentCommentID IS NOT NULL) 
									        THEN (SELECT m.CreatedByUserID FROM " + dbOwner + @"LanraVexGallery_Media_Comments AS m WHERE m.ID = c.ParentCommentID) --#2
									        ELSE
											        CASE
											            WHEN (c.CreatedByUserID = @UserID AND c.ParentCommentID <> 0 AND c.ParentCommentID IS NOT NULL) 
											            THEN (SELECT m.CreatedByUserID FROM " + dbOwner + @"LanraVexGallery_Media_Comments AS m WHERE m.ID = c.ParentCommentID) --#3
											            ELSE
											            --@UserID = CreatedByUserID
											            --AND ParentCommentID not zero
											             (SELECT m.CreatedByUserID FROM " + dbOwner + @"LanraVexGallery_Media_Comments AS m WHERE m.ID = c.ParentCommentID) --#4
											        END
									        END
							        END AS UserID,
       						        c.MediaID as MediaID,
							
							        CASE 
							        WHEN (c.CreatedByUserID = @userDNNID AND (c.ParentCommentID = 0 OR c.ParentCommentID IS NULL)) 
							        THEN (SELECT m.CreatedByDNNUserID FROM " + dbOwner + @"LanraVexGallery_Media_Comments AS m WHERE m.ID = c.MediaID) --#1
							        ELSE
									        CASE
									        WHEN (c.CreatedByUserID <> @userDNNID AND c.ParentCommentID <> 0 AND c.ParentCommentID IS NOT NULL) 
									        THEN (SELECT m.CreatedByDNNUserID FROM " + dbOwner + @"LanraVexGallery_Media_Comments AS m WHERE m.ID = c.ParentCommentID) --#2
									        ELSE
											        CASE
											            WHEN (c.CreatedByUserID = @userDNNID AND c.ParentCommentID <> 0 AND c.ParentCommentID IS NOT NULL) 
											            THEN (SELECT m.CreatedByDNNUserID FROM " + dbOwner + @"LanraVexGallery_Media_Comments AS m WHERE m.ID = c.ParentCommentID) --#3
											            ELSE
											            --@UserID = CreatedByUserID
											            --AND ParentCommentID not zero
											             (SELECT m.CreatedByDNNUserID FROM " + dbOwner + @"LanraVexGallery_Media_Comments AS m WHERE m.ID = c.ParentCommentID) --#4
											        END
									        END
							        END AS CreatedByDNNUserID   
        						        
						        FROM	" + dbOwner + @"LanraVexGallery_Media_Comments AS c 
								        INNER JOIN (SELECT TOP (" + NumberOfComments + @") * 
											        FROM	" + dbOwner + @"LanraVexGallery_Media_Comments AS m 
											        WHERE	m.Reported = 0
											        ORDER BY m.ID DESC
									        ) AS m ON m.ID = c.MediaID OR m.ID = c.ParentCommentID
						        WHERE	c.Reported = 0 
								        AND c.MediaID IN (SELECT ID FROM " + dbOwner + @"LanraVexGallery_Media WHERE GalleryID = @GalleryID)
						        )
					 SELECT * FROM NEWS WHERE UserID <> @userDNNID
					 ORDER BY CreatedByUserID" : "") + @"
";
                #endregion

                // Every @name used in the SQL text must be added here. @CurrentDateTime is added
                // in UTC even though this query text does not reference it.
                SqlCommand cmd = new SqlCommand(sql, cn);

                // localCode is limited to 20 characters, matching the NVarChar size. A longer
                // value is truncated by the provider before comparison.
                cmd.Parameters.Add("@localCode", System.Data.SqlDbType.NVarChar, 20).Value = localCode;
                // @UserID feeds the per-user subqueries, the preview-options join and the first
                // CASE of NEWS. That CASE resolves a top-level comment by this user through
                // c.MediaID, while branches 2 to 4 all run the same lookup of the parent comment's
                // creator. A top-level comment by someone else with a NULL ParentCommentID falls
                // to branch 4, finds no row and yields NULL. The NEWS part starts with a semicolon
                // because a WITH clause must follow a terminated statement.
                cmd.Parameters.Add("@UserID", System.Data.SqlDbType.Int).Value = UserID;
                // @userDNNID is compared with c.CreatedByUserID in the second CASE and with the
                // resolved UserID in the final filter. A row whose UserID is NULL also fails
                // UserID <> @userDNNID, because a comparison with NULL is never true. The CTE
                // column list renames the CreatedByDNNUserID column to CreatedByUserID, and the
                // final ORDER BY sorts on that name.
                cmd.Parameters.Add("@userDNNID", System.Data.SqlDbType.Int).Value = userDNNID;
                // In this query @ModuleID appears only in the preview-options join. That join also
                // requires the user and gallery to match, and pvo.IDs to equal the media ID as
                // text. For media ID 42, an IDs value of 42 matches but 42,43 does not.
                cmd.Parameters.Add("@ModuleID", System.Data.SqlDbType.Int).Value = ModuleID;
                // @GalleryID limits the main rows, the preview-options join and, when checkNews is
                // true, the comments NEWS scans. NumberOfComments is an int pasted into TOP (...):
                // 20 keeps the 20 newest unreported comments, and 0 leaves NEWS empty. A comment
                // is kept when its MediaID or ParentCommentID equals one of those IDs.
                cmd.Parameters.Add("@GalleryID", System.Data.SqlDbType.Int).Value = GalleryID;
                // Width and height bound the list thumbnail separately, and the thumb join takes
                // the widest thumbnail that fits, then the tallest. With a 300 x 300 box and
                // thumbnails of 320x240, 300x200 and 150x300, 320x240 is too wide, and 300x200
                // beats 150x300 on width.
                cmd.Parameters.Add("@ListItemsThumbnailWidth", System.Data.SqlDbType.Int).Value = ggs.ItemsListThumbnailWidth;
                // A thumbnail that exceeds either bound is skipped. If none fits, thumb.ID and
                // thumb.ListItemThumbnail come back NULL.
                cmd.Parameters.Add("@ListItemsThumbnailHeight", System.Data.SqlDbType.Int).Value = ggs.ItemsListThumbnailHeight;
                // @Resizing caps both the width and the height of the preview thumbnail purl, so
                // its box is square. With 800, an 800x600 thumbnail fits and a 1024x768 one does
                // not. small, medium and large use fixed boxes of 320x240, 640x480 and 1280x960.
                // original takes the thumbnail with the highest ID, whatever its size.
                cmd.Parameters.Add("@Resizing", System.Data.SqlDbType.Int).Value = ggs.Resizing;
                
                cmd.Parameters.Add("@CurrentDateTime", System.Data.SqlDbType.DateTime).Value = DateTime.UtcNow;
                
                // Load reads the first result set, and rows arrive in ORDER BY order. The sort
                // clause is built from enum names: ListItemsSorting names a column, with
                // PositionGroupByGallery mapped to Position, and the direction name follows it.
                // Both names must therefore be valid SQL text. m.ID DESC breaks ties before OFFSET
                // 0 ROWS FETCH NEXT 500 keeps the first 500 rows.
                DataTable dt = new DataTable();
                // Load consumes the reader into the table, and the reader is not wrapped in using.
                // Disposing the connection at the end of the using block is what releases it.
                dt.Load(cmd.ExecuteReader());

                // The DataTable keeps its rows after the command is disposed. The connection
                // itself closes when the using block ends.
                cmd.Dispose();

                // The community-mode flag and both user IDs are passed on so the row mapping can
                // apply per-user state.
                retVal = GalleryMedia.MediaListFromDataTable(dt, UserID, userDNNID, PortalID, ggs.EnableCommunityMode);
            }
            // With a gallery ID that has no media, or all media types hidden, the table is empty
            // and the mapper receives no rows.
            return retVal;
        }


        /// <summary>
        /// This works like the gallery version, but it covers every gallery linked to the module
        /// through LanraVexGallery_ModuleGalleries. The preview-options join is not narrowed by
        /// gallery. Paging is driven by etag as the row offset.
        /// </summary>
        public static List<GalleryMedia> LoadMediaByModuleID(int PortalID, int ModuleID, int UserID, GravityGallerySettings ggs, string localCode, bool AllGalleries, int NumberOfComments, bool checkNews, int userDNNID, bool isAdmin, int etag)
        {
            // The qualifier is used unbracketed here as well, matching the gallery version's SQL.
            string dbOwner = ConnectionManager.GetObjectQualifier();

            // As in the gallery version, this list is replaced by the mapper's result inside the
            // using block.
            List<GalleryMedia> retVal = new List<GalleryMedia>();
            // The same media-type filter is built as in LoadMediaByModuleAndGalleryID. Keep both
            // copies in step, since the MediaType numbers must match the stored values.
            string mediaCondition = string.Empty;
            // Example: only images shown gives AND (m.MediaType = 2). With every type hidden the
            // fragment becomes AND (1 = 0), and the page comes back empty.
            if (!ggs.ShowImages || !ggs.ShowVideos || !ggs.ShowAudio)
            {
                if (ggs.ShowImages) mediaCondition += "m.MediaType = 2"; //image
                if (ggs.ShowVideos)
                {
                    if (!string.IsNullOrEmpty(mediaCondition)) mediaCondition += " OR ";
                    mediaCondition += "m.MediaType = 1"; //video
                }
                if (ggs.ShowAudio)
                {
                    if (!string.IsNullOrEmpty(mediaCondition)) mediaCondition += " OR ";
                    mediaCondition += "m.MediaType = 3"; //audio
                }

                // Here the fragment is appended after mg.ModuleID = @ModuleID, so the same leading
                // AND and parentheses apply.
                mediaCondition = "AND (" + (string.IsNullOrEmpty(mediaCondition) ? "1 = 0" : mediaCondition) + ")";
            }

            // Media reach this query through INNER JOINs from each media row to its gallery and on
            // to the module's links, so a gallery without a link contributes nothing. g.Position
            // is grouped so the PositionGroupByGallery sort can use it. That sort key mixes
            // gallery positions and gallery IDs on one scale: a gallery with Position 2 and an
            // unpositioned gallery with ID 1 sort as 2 and 1.
            using (SqlConnection cn = ConnectionManager.GetDBConnection())
            {
                #region SQL
                // Here, PositionGroupByGallery sorts first by gallery position, using GalleryID
                // when g.Position is null, and then by media Position in the same direction. That
                // branch has no m.ID tiebreak, while the other sort modes end with m.ID DESC.
                string sql = @"

                SELECT 
					'md' AS 'Type',
                   m.ID, 
                   m.Title, 
                   m.Description, 
                   m.MediaType, 
                   m.URL, 
                   m.Source, 
                   m.GalleryID, 
                   m.Position, 
                   m.Active, 
                   m.[Views], 
                   m.NewsExpiryDate, 
                   m.CreatedByUserID, 
                   m.CreatedByDNNUserID, 
                   m.CreatedByDate, 
                   m.UpdatedByUserID, 
                   m.UpdatedByDate,
                   m.PictureID, m.UploaderUserID, m.FileName, m.ThumbUrl, m.ShortEmbedUrl, m.ViewerThumb, m.Info, m.StartupImage, m.HiResVersion, m.JournalId, m.RatingCount, m.RatingValue, m.NumberOfLikes, m.DateUploaded,
	               g.Title AS 'GalleryTitle', 

                   (SELECT COUNT(*) AS Expr1 FROM " + dbOwner + @"LanraVexGallery_Media_Rates WHERE " + (!isAdmin ? "Active = 1 AND" : "") + @" (MediaID = m.ID)) AS NumberOfRates, 
                   (SELECT AVG(Rate) AS Expr1 FROM " + dbOwner + @"LanraVexGallery_Media_Rates WHERE " + (!isAdmin ? "Active = 1 AND" : "") + @" (MediaID = m.ID)) AS AverageRate, 
                   (SELECT COUNT(*) AS Expr1 FROM " + dbOwner + @"LanraVexGallery_Media_Comments WHERE " + (!isAdmin ? "Active = 1 AND" : "") + @" (MediaID = m.ID)) AS NumberOfComments, 
                   (SELECT COUNT(*) AS Expr1 FROM " + dbOwner + @"LanraVexGallery_Media_Favorites WHERE (MediaID = m.ID)) AS NumberOfFavorites, 
                   (SELECT NotificationViewed FROM " + dbOwner + @"LanraVexGallery_News WHERE (UserID = @UserID) AND (MediaID = m.ID)) AS NotificationViewed,
                   
				   (SELECT TOP 1 Rate FROM " + dbOwner + @"LanraVexGallery_Media_Rates WHERE (" + (!isAdmin ? "Active = 1 AND" : "") + @" MediaID = m.ID) AND (UserID = @UserID)) AS RateValue,
				   (SELECT TOP 1 DATEDIFF_BIG(s, '19700101', ISNULL(CreatedByDate,0))*1000 FROM " + dbOwner + @"LanraVexGallery_Media_Comments WHERE " + (!isAdmin ? "Active = 1 AND" : "") + @" (MediaID = m.ID) order by ID desc) AS CommentLastDate,
				   (SELECT TOP 1 DATEDIFF_BIG(s, '19700101', ISNULL(CreatedByDate,0))*1000 FROM " + dbOwner + @"LanraVexGallery_Media_Favorites WHERE (MediaID = m.ID)  AND (UserID = @UserID) order by ID desc) AS FavoriteLastDate,
				   (SELECT TOP 1 DATEDIFF_BIG(s, '19700101', ISNULL(CreatedByDate,0))*1000 FROM " + dbOwner + @"LanraVexGallery_Media_Views WHERE (MediaID = m.ID) AND (UserID = @UserID) order by ID desc) AS ViewLastDate,
				   ISNULL((SELECT TOP 1 Rate FROM " + dbOwner + @"LanraVexGallery_Media_Rates WHERE (" + (!isAdmin ? "Active = 1 AND" : "") + " MediaID = m.ID) AND (UserID = @UserID)),-1) * DATEDIFF_BIG(s, '19700101', ISNULL((SELECT TOP 1 CreatedByDate FROM " + dbOwner + @"LanraVexGallery_Media_Rates WHERE (" + (!isAdmin ? "Active = 1 AND" : "") + @" MediaID = m.ID) AND (UserID = @UserID)),0)) AS RateLastDate,

                   thumb.ID AS MediaThumbnailID, CAST(ISNULL(thumb.Width, 0) * 10000 + ISNULL(thumb.Height,0) AS int) AS MediaThumbnailDimension, thumb.ListItemThumbnail AS MediaThumbnailPath,
                   purl.ID AS MediaPreviewURLID, CAST(ISNULL(purl.Width, 0) * 10000 + ISNULL(purl.Height,0) AS int) AS MediaPreviewURLDimension, purl.ListItemThumbnail AS MediaPreviewURLPath,
                   small.ID AS MediaSmallID, CAST(ISNULL(small.Width, 0) * 10000 + ISNULL(small.Height,0) AS int) AS MediaSmallDimension, small.ListItemThumbnail AS MediaSmallPath,
                   medium.ID AS MediaMediumID, CAST(ISNULL(medium.Width, 0) * 10000 + ISNULL(medium.Height,0) AS int) AS MediaMediumDimension, medium.ListItemThumbnail AS MediaMediumPath,
				   large.ID AS MediaLargeID, CAST(ISNULL(large.Width, 0) * 10000 + ISNULL(large.Height,0) AS int) AS MediaLargeDimension, large.ListItemThumbnail AS MediaLargePath,
                   original.ID AS MediaOriginalID, CAST(ISNULL(original.Width, 0) * 10000 + ISNULL(original.Height,0) AS int) AS MediaOriginalDimension, original.ListItemThumbnail AS MediaOriginalPath,

                   pvo.PortalID AS PreviewURLPortalID, 
                   pvo.ModuleID AS PreviewURLModuleID, 
                   pvo.UserID AS PreviewURLUserID, 
                   pvo.GalleryID AS PreviewURLGalleryID, 
                   pvo.CategoryIDs AS PreviewURLCategoryIDs,
                   pvo.ListItemsThumbnailWidth AS PreviewURLItemsListThumbnailWidth, 
                   pvo.ListItemsThumbnailHeight AS PreviewURLItemsListThumbnailHeight, 
                   pvo.ResizeMode AS PreviewURLResizing,
                   purl.ID AS PreviewURLMediaThumbnailID,
                   purl.ListItemThumbnail AS PreviewURLMediaThumbnailPath,
                   purl.Width AS PreviewURLMediaThumbnailWidth,
                   purl.Height AS PreviewURLMediaThumbnailHeight,

                   p.ID AS MediaThumbnailIDParent,
                   p.ListItemThumbnail AS MediaThumbnailPathParent,
                   p.Width AS MediaThumbnailWidthParent,
                   p.Height AS MediaThumbnailHeightParent

FROM               " + dbOwner + @"LanraVexGallery_Media AS m 
				   INNER JOIN " + dbOwner + @"LanraVexGallery_Galleries AS g ON g.ID = m.GalleryID
				   
				   INNER JOIN " + dbOwner + @"LanraVexGallery_ModuleGalleries AS mg ON g.ID = mg.GalleryID

                   LEFT OUTER JOIN " + dbOwner + @"LanraVexGallery_Media_Thumbnails AS purl ON purl.ID =
                         (SELECT        TOP (1) ID
                           FROM            " + dbOwner + @"LanraVexGallery_Media_Thumbnails AS mt
                           WHERE        (m.ID = MediaID) AND (Width <= @Resizing) AND (Height <= @Resizing)
						   ORDER BY Width DESC, Height DESC)
                   LEFT OUTER JOIN " + dbOwner + @"LanraVexGallery_Media_Thumbnails AS thumb ON thumb.ID =
                         (SELECT        TOP (1) ID
                           FROM            " + dbOwner + @"LanraVexGallery_Media_Thumbnails AS mt2
                           WHERE        (m.ID = mt2.MediaID) AND (mt2.Width <= @ListItemsThumbnailWidth) AND (mt2.Height <= @ListItemsThumbnailHeight)
						   ORDER BY Width DESC, Height DESC)
                   LEFT OUTER JOIN " + dbOwner + @"LanraVexGallery_Media_Thumbnails AS small ON small.ID =
						(SELECT        TOP (1) ID
							FROM            " + dbOwner + @"LanraVexGallery_Media_Thumbnails AS mt3
							WHERE        (m.ID = mt3.MediaID) AND (mt3.Width <= 320) AND (mt3.Height <= 240)
						   ORDER BY Width desc, Height desc)
					LEFT OUTER JOIN " + dbOwner + @"LanraVexGallery_Media_Thumbnails AS medium ON medium.ID =
						(SELECT        TOP (1) ID
							FROM            " + dbOwner + @"LanraVexGallery_Media_Thumbnails AS mt4
							WHERE        (m.ID = mt4.MediaID) AND (mt4.Width <= 640) AND (mt4.Height <= 480)
						   ORDER BY Width desc, Height desc)
					LEFT OUTER JOIN " + dbOwner + @"LanraVexGallery_Media_Thumbnails AS large ON large.ID =
						(SELECT        TOP (1) ID
							FROM            " + dbOwner + @"LanraVexGallery_Media_Thumbnails AS mt5
							WHERE        (m.ID = mt5.MediaID) AND (mt5.Width <= 1280) AND (mt5.Height <= 960)
						   ORDER BY Width desc, Height desc)
					LEFT OUTER JOIN " + dbOwner + @"LanraVexGallery_Media_Thumbnails AS original ON original.ID =
						(SELECT        TOP (1) ID
							FROM            " + dbOwner + @"LanraVexGallery_Media_Thumbnails AS mt6
							WHERE        (m.ID = mt6.MediaID)
							ORDER BY ID desc)

				   LEFT OUTER JOIN " + dbOwner + @"LanraVexGallery_PreviewURLs_Options pvo ON pvo.ModuleID = @ModuleID AND pvo.UserID = @UserID AND CONVERT(nvarchar(MAX), m.ID) = pvo.IDs

                   LEFT OUTER JOIN " + dbOwner + @"LanraVexGallery_Media_Thumbnails AS p ON m.ID = p.MediaID AND p.LocalResourceFile = @localCode
				   WHERE    mg.ModuleID = @ModuleID " + mediaCondition + @"
                   GROUP BY m.ID, m.Title, m.Description, m.MediaType, m.URL, m.Source, m.GalleryID, m.Position, m.Active, m.[Views], m.NewsExpiryDate, m.CreatedByUserID, m.CreatedByDNNUserID, m.CreatedByDate, 
                   m.PictureID, m.UploaderUserID, m.FileName, m.ThumbUrl, m.ShortEmbedUrl, m.ViewerThumb, m.Info, m.StartupImage, m.HiResVersion, m.JournalId, m.RatingCount, m.RatingValue, m.NumberOfLikes, m.DateUploaded,
                   m.UpdatedByUserID, m.UpdatedByDate, g.Title, g.Position, thumb.ID, thumb.ListItemThumbnail, purl.ID, purl.ListItemThumbnail, small.ID, small.ListItemThumbnail, medium.ID, medium.ListItemThumbnail, large.ID, large.ListItemThumbnail, original.ID, original.ListItemThumbnail, 
                   thumb.Width, thumb.Height, purl.Width,  purl.Height, small.Width, small.Height, medium.Width, medium.Height, large.Width, large.Height, original.Width, original.Height, 
                   
                   pvo.PortalID, 
                   pvo.ModuleID, 
                   pvo.UserID, 
                   pvo.GalleryID, 
                   pvo.CategoryIDs,
                   pvo.ListItemsThumbnailWidth, 
                   pvo.ListItemsThumbnailHeight, 
                   pvo.ResizeMode,
                   p.ID,
                   p.ListItemThumbnail,
                   p.Width,
                   p.Height

                   ORDER BY " + (ggs.ListItemsSorting == LanraVex.Modules.LanraVexGallery.ListItemsSortingTypes.PositionGroupByGallery ? "CASE WHEN g.Position IS NULL THEN m.GalleryID ELSE g.Position END " + Enum.GetName(typeof(SortingDirectionTypes), ggs.ListItemsSortingDirection) + @", " +
                                       Enum.GetName(typeof(ListItemsSortingTypes), ListItemsSortingTypes.Position) + " " + Enum.GetName(typeof(SortingDirectionTypes), ggs.ListItemsSortingDirection) + " "
                  : Enum.GetName(typeof(ListItemsSortingTypes), ggs.ListItemsSorting) + " " + Enum.GetName(typeof(SortingDirectionTypes), ggs.ListItemsSortingDirection) + @", m.ID DESC") + @"

                   OFFSET @ETag ROWS FETCH NEXT 500 ROWS ONLY                   
                   

                   " + (checkNews ? @";
                       
                       With NEWS(UserID, MediaID, CreatedByUserID)
					        AS 
					        (
					        SELECT	DISTINCT
							        CASE 
							        WHEN (c.CreatedByUserID = @UserID AND (c.ParentCommentID = 0 OR c.ParentCommentID IS NULL)) 
							        THEN (SELECT m.CreatedByUserID FROM " + dbOwner + @"LanraVexGallery_Media_Comments AS m WHERE m.ID = c.MediaID) --#1
							        ELSE
									        CASE
									        WHEN (c.CreatedByUserID <> @UserID AND c.ParentCommentID <> 0 AND c.ParentCommentID IS NOT NULL) 
									        THEN (SELECT m.CreatedByUserID FROM " + dbOwner + @"LanraVexGallery_Media_Comments AS m WHERE m.ID = c.ParentCommentID) --#2
									        ELSE
											        CASE
											            WHEN (c.CreatedByUserID = @UserID AND c.ParentCommentID <> 0 AND c.ParentCommentID IS NOT NULL) 
											            THEN (SELECT m.CreatedByUserID FROM " + dbOwner + @"LanraVexGallery_Media_Comments AS m WHERE m.ID = c.ParentCommentID) --#3
											            ELSE
											            --@UserID = CreatedByUserID
											            --AND ParentCommentID not zero
											             (SELECT m.CreatedByUserID FROM " + dbOwner + @"LanraVexGallery_Media_Comments AS m WHERE m.ID = c.ParentCommentID) --#4
											        END
									        END
							        END AS UserID,
       						        c.MediaID as MediaID,
							
							        CASE 
							        WHEN (c.CreatedByUserID = @userDNNID AND (c.ParentCommentID = 0 OR c.ParentCommentID IS NULL)) 
							        THEN (SELECT m.CreatedByDNNUserID FROM " + dbOwner + @"LanraVexGallery_Media_Comments AS m WHERE m.ID = c.MediaID) --#1
							        ELSE
									        CASE
									        WHEN (c.CreatedByUserID <> @userDNNID AND c.ParentCommentID <> 0 AND c.ParentCommentID IS NOT NULL) 
									        THEN (SELECT m.CreatedByDNNUserID FROM " + dbOwner + @"LanraVexGallery_Media_Comments AS m WHERE m.ID = c.ParentCommentID) --#2
									        ELSE
											        CASE
											            WHEN (c.CreatedByUserID = @userDNNID AND c.ParentCommentID <> 0 AND c.ParentCommentID IS NOT NULL) 
											            THEN (SELECT m.CreatedByDNNUserID FROM " + dbOwner + @"LanraVexGallery_Media_Comments AS m WHERE m.ID = c.ParentCommentID) --#3
											            ELSE
											            --@UserID = CreatedByUserID
											            --AND ParentCommentID not zero
											             (SELECT m.CreatedByDNNUserID FROM " + dbOwner + @"LanraVexGallery_Media_Comments AS m WHERE m.ID = c.ParentCommentID) --#4
											        END
									        END
							        END AS CreatedByDNNUserID   
        						        
						        FROM	" + dbOwner + @"LanraVexGallery_Media_Comments AS c 
								        INNER JOIN (SELECT TOP (" + NumberOfComments + @") * 
											        FROM	" + dbOwner + @"LanraVexGallery_Media_Comments AS m 
											        WHERE	m.Reported = 0
											        ORDER BY m.ID DESC
									        ) AS m ON m.ID = c.MediaID OR m.ID = c.ParentCommentID
						        WHERE	c.Reported = 0 
								        AND c.MediaID IN (SELECT med.ID FROM " + dbOwner + @"LanraVexGallery_Media med INNER JOIN " + dbOwner + @"LanraVexGallery_ModuleGalleries AS mg ON med.GalleryID = mg.GalleryID WHERE mg.ModuleID = @ModuleID)
						        )
					 SELECT * FROM NEWS WHERE UserID <> @userDNNID 
					 ORDER BY CreatedByUserID" : "") + @"
";
                #endregion

                // Here the NEWS part limits comments to media in any gallery linked to @ModuleID,
                // through the same ModuleGalleries table the main rows use. Its CASE logic matches
                // the gallery version.
                SqlCommand cmd = new SqlCommand(sql, cn);

                // The parameters mirror the gallery version, minus @GalleryID, which this query
                // does not use. @ETag feeds OFFSET.
                cmd.Parameters.Add("@localCode", System.Data.SqlDbType.NVarChar, 20).Value = localCode;
                // @UserID plays the same roles as in the gallery version: per-user subqueries, the
                // preview-options join and the NEWS CASE.
                cmd.Parameters.Add("@UserID", System.Data.SqlDbType.Int).Value = UserID;
                // @userDNNID again drives the second NEWS CASE and the final UserID filter.
                cmd.Parameters.Add("@userDNNID", System.Data.SqlDbType.Int).Value = userDNNID;
                // @ModuleID drives the WHERE clause, the preview-options join and the NEWS media
                // filter.
                cmd.Parameters.Add("@ModuleID", System.Data.SqlDbType.Int).Value = ModuleID;
                cmd.Parameters.Add("@ListItemsThumbnailWidth", System.Data.SqlDbType.Int).Value = ggs.ItemsListThumbnailWidth;
                cmd.Parameters.Add("@ListItemsThumbnailHeight", System.Data.SqlDbType.Int).Value = ggs.ItemsListThumbnailHeight;
                // The same thumbnail bounds apply, and each bucket still takes the widest
                // thumbnail that fits, then the tallest.
                cmd.Parameters.Add("@Resizing", System.Data.SqlDbType.Int).Value = ggs.Resizing;
                cmd.Parameters.Add("@AllGalleries", System.Data.SqlDbType.Bit).Value = AllGalleries;
                cmd.Parameters.Add("@CurrentDateTime", System.Data.SqlDbType.DateTime).Value = DateTime.UtcNow;
                // etag is the number of rows skipped before fetching. For example, 0 starts at the
                // first sorted row.
                cmd.Parameters.Add("@ETag", System.Data.SqlDbType.Int).Value = etag;

                // Rows arrive already paged: OFFSET @ETag skips that many sorted rows and FETCH
                // keeps up to 500. An etag of 500 returns sorted rows 501 to 1000, and an etag
                // past the end returns an empty table.
                DataTable dt = new DataTable();
                // Load takes the first result set, the media page. Its column aliases are the same
                // as in the gallery version.
                dt.Load(cmd.ExecuteReader());
                cmd.Dispose();
                // UserID, userDNNID, PortalID and the community-mode flag go to the mapper exactly
                // as in the gallery version.
                retVal = GalleryMedia.MediaListFromDataTable(dt, UserID, userDNNID, PortalID, ggs.EnableCommunityMode);

            }
            // Returns one page of at most 500 items. The caller advances etag to fetch the next
            // page.
            return retVal;
        }        

    }
}
