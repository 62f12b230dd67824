/*
 * Data-access helpers for the carousel gallery that run SQL against the gallery's tables. Each
 * method gets the database object qualifier from ConnectionManager and prefixes every table name
 * with it. It then opens a connection through ConnectionManager.GetDBConnection inside a using
 * block and binds its values as typed parameters. One method removes stored thumbnail records for
 * a media item at one size and resize method. The other builds a tag list with per-tag counts for
 * media tied to one module, language and user.
 */
using DotNetNuke.Framework;
using System;
using System.Data;

namespace LanraVex.Modules.LanraVexGallery.CarouselGallery
{
    public partial class CarouselGalleryDataDB : System.Web.SessionState.IRequiresSessionState
    {
        
        #region Carousel_gallery

        /// <summary>
        /// Removes every MediaThumbs row for this item whose width, height and resize method all
        /// match, and leaves rows for other sizes in place. The enum is stored as its integer
        /// value, and zero matching rows is not an error.
        /// </summary>
        public static void DeleteGravityThumbInfo(int PictureID, int Width, int Height, ResizeMethods ResizeMethod)
        {

            // Table names cannot be SQL parameters, so the qualifier is spliced into the bracketed
            // name; for example, qualifier "dnn_" gives [dnn_LanraVexGallery_MediaThumbs].
            string ObjectQualifier = ConnectionManager.GetObjectQualifier();

            using (System.Data.SqlClient.SqlConnection con = ConnectionManager.GetDBConnection())
            {
                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(
                        "DELETE FROM [" + ObjectQualifier + "LanraVexGallery_MediaThumbs] " +
                        "WHERE MediaID = @MediaID AND Width = @Width AND Height = @Height AND ResizeMethodID = @ResizeMethodID",
                        con);

                cmd.Parameters.Add("@MediaID", SqlDbType.Int).Value = PictureID;
                cmd.Parameters.Add("@Width", SqlDbType.Int).Value = Width;
                cmd.Parameters.Add("@Height", SqlDbType.Int).Value = Height;
                cmd.Parameters.Add("@ResizeMethodID", SqlDbType.Int).Value = (int)ResizeMethod;

                // ExecuteNonQuery needs an open connection, so this relies on GetDBConnection
                // returning one that is already open.
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns one TagView per group of tag and display order, with TagCount holding how many
        /// joined media rows fell into that group. An empty list comes back when nothing matches.
        /// </summary>
        public static System.Collections.Generic.List<LanraVex.Modules.LanraVexGallery.Models.TagView> LoadTagsByModuleID(int PortalID, int ModuleID, int UserID, LanraVex.Modules.LanraVexGallery.GravityGallerySettings ggs, string localCode, bool AllGalleries, int userDNNID, bool isAdmin)
        {

            string ObjectQualifier = ConnectionManager.GetObjectQualifier();

            System.Collections.Generic.List<LanraVex.Modules.LanraVexGallery.Models.TagView> returnValue = new System.Collections.Generic.List<LanraVex.Modules.LanraVexGallery.Models.TagView>();

            string secondPart = string.Empty;

            using (System.Data.SqlClient.SqlConnection con = ConnectionManager.GetDBConnection())
            {
                // The ORDER BY column and direction come from the settings and are written into
                // the SQL text. Any direction other than ASC sorts descending.
                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(
                    "SELECT DISTINCT t1.TagID ,t1.PortalID ,t1.Name,t1.DateCreated ,COUNT(*) AS TagCount, t2.DisplayOrder FROM [" + ObjectQualifier + "LanraVexGallery_Tags] t1 " +
                    " INNER JOIN [" + ObjectQualifier + "LanraVexGallery_MediaTag] t2  ON t1.TagID = t2.TagID " +
                    " INNER JOIN [" + ObjectQualifier + "LanraVexGallery_Media] t3 ON t3.ID = t2.MediaID " + secondPart +  
                    " AND (t3.StartDate IS NULL OR t3.StartDate <= @StartDate) " +
                    " AND (t3.EndDate IS NULL OR t3.EndDate >= @StartDate) " +
                    " AND t3.PortalID = @PortalID " +
                    " AND t1.PortalID = @PortalID " +
                    (isAdmin ? "" : " AND t3.IsApproved = 1") +
                    " AND t3.Type <> 3 " +
                    (ggs.MaxNumberOfTags > 0 ? " AND t3.ID <= (SELECT MIN(t.ID) FROM (SELECT TOP (" + ggs.MaxNumberOfTags + ") t6.ID FROM [" + ObjectQualifier + "LanraVexGallery_Media] t6 WHERE t6.PortalID = @PortalID AND t6.IsApproved = 1 AND t6.Type <> 3 ORDER BY t6.ID DESC) t )" : "") +
                    " LEFT OUTER JOIN [" + ObjectQualifier + "LanraVexGallery_Media_tranlations] t7 ON t7.MediaID = t3.ID " +
                    " WHERE t1.PortalID = @PortalID " +
                    " AND t3.ID = t2.MediaID " +
                    " AND t7.LocalCode = @LocalCode " +
                    " AND t7.ModuleID = @ModuleID " +
                    " AND (t3.UserID = @UserID " + (userDNNID > 0 ? "OR t3.UserDNNID = @UserDNNID" : "") + ") " +
                    " AND t3.IsApproved = 1 " +
                    " AND t3.PublishDate <= @StartDate" +
                    " AND (t3.Type = 0 OR (t3.ThumbnailWidth = @Width AND t3.ThumbnailHeight = @Height AND t3.ThumbnailResizeMethodID = @ResizeMethodID))" +
                    " AND t3.Type <> 3" +
                    " GROUP BY t1.TagID ,t1.PortalID , t1.Name,t1.DateCreated, t2.DisplayOrder " +
                    "ORDER BY " + (ggs.TagsSortOrder == LanraVex.Modules.LanraVexGallery.TagsSortOrder.NumberOfTags ? "t2.DisplayOrder" : "t1.Name ") + (ggs.TagsSortOrderType == LanraVex.Modules.LanraVexGallery.SortingDirectionTypes.ASC ? " ASC" : " DESC"), con);

                cmd.Parameters.Add("@LocalCode", SqlDbType.NVarChar, 20).Value = localCode;

                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                // This is bound even when userDNNID is 0 or less. In that case the query text has
                // no OR clause that uses it, so only a UserID match selects media.
                cmd.Parameters.Add("@UserDNNID", SqlDbType.Int).Value = userDNNID;
                cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                cmd.Parameters.Add("@Width", SqlDbType.Int).Value = ggs.ItemsListThumbnailWidth;
                cmd.Parameters.Add("@Height", SqlDbType.Int).Value = ggs.ItemsListThumbnailHeight;
                // Items of type 0 always pass the thumbnail test; other items pass when width,
                // height and resize method all equal these settings.
                cmd.Parameters.Add("@ResizeMethodID", SqlDbType.Int).Value = ggs.Resizing;
                cmd.Parameters.Add("@AllGalleries", SqlDbType.Bit).Value = AllGalleries;
                // One UTC timestamp serves as the current moment for the start, end and publish
                // tests. An item with no StartDate but an EndDate before this moment is excluded,
                // and so is an item whose PublishDate is later than it.
                cmd.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = DateTime.UtcNow;


                System.Data.SqlClient.SqlDataReader rdr = cmd.ExecuteReader();
                if (rdr.HasRows)
                {
                    while (rdr.Read())
                    {
                        // DisplayOrder is selected for grouping and sorting, but it is not copied
                        // into the view.
                        LanraVex.Modules.LanraVexGallery.Models.TagView t = new LanraVex.Modules.LanraVexGallery.Models.TagView
                        {
                            TagId = (int)rdr["TagID"],
                            PortalId = (int)rdr["PortalID"],
                            Name = (string)rdr["Name"],
                            DateAdded = (DateTime)rdr["DateCreated"],
                            TagCount = (int)rdr["TagCount"],
                        };
                        returnValue.Add(t);
                    }
                }
                cmd.Dispose();
            }

            return returnValue;
        }

        #endregion
    }
}
