/*
 * Reads a module's carousel media in one SQL query that joins the localized additional data, the
 * gallery and the artist, then turns the rows into GalleryMedia objects. The settings choose the
 * scope: with DisplayAllGalleries the rows are filtered by the gallery's portal, otherwise by the
 * module's links in the module-gallery table. Users who are not admins see approved items plus
 * their own items with ModerationStatus 0, and checkNews keeps only items whose EventEndDate has
 * passed. Rows come featured first, then by the configured sort column and direction, then newest
 * added.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using LanraVex.Modules.LanraVexGallery.CarouselGallery.Models;
using System.Collections.Generic;

namespace LanraVex.Modules.LanraVexGallery.CarouselGallery
{
    public partial class CarouselGalleryDataDB : System.Web.SessionState.IRequiresSessionState
    {
        // Load Media by ModuleID
        /// <summary>
        /// The module-wide form of LoadMediaByModuleAndGalleryID: the same columns, moderation
        /// filter and order, over every gallery linked to the module, or over every gallery of the
        /// portal when the settings display all galleries. etag is the number of leading rows to
        /// skip (0 returns all).
        /// </summary>
        public static List<GalleryMedia> LoadMediaByModuleID(int PortalID, int ModuleID, int UserID, CarouselGallerySettings carouselGallerySettings, string localCode, int NumberOfComments, bool checkNews, int userDNNID, bool isAdmin, int etag)
        {
            //context params
            string Qualifier = ConnectionManager.GetObjectQualifier();
            List<GalleryMedia> mlist = new List<GalleryMedia>();
            // This flag switches the link-table JOIN and the matching WHERE clause together,
            // because the ModuleID filter names a table that only that JOIN brings in.
            bool allGalleries = carouselGallerySettings.DisplayAllGalleries;

            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                //init Command object
                SqlCommand cmd = new SqlCommand("SELECT GalleryMedia.*, " +
                                                            $"(SELECT COUNT(Id) FROM {Qualifier}LanraVexGallery_GalleryMedia WHERE Id = GalleryMedia.ParentMediaID {(isAdmin ? "" : "AND (ModerationStatus = 1 OR (ModerationStatus = 0 AND OwnerID = @UserDNNID))")}) As ChildrenCount, " +
                                                            $"ArtistName, ArtistUrl, ArtistIsBandLeader, ArtistBandName, ArtistEmail, GalleryName " +

                                                $"FROM {Qualifier}LanraVexGallery_GalleryMedia AS GalleryMedia " +
                                                            $"LEFT OUTER JOIN {Qualifier}LanraVexGallery_GalleryMediaAdditionalData GMAD ON GalleryMedia.Id = GMAD.MediaID AND GMAD.CultureCode = @LocaleCode " +
                                                            (allGalleries ? "" : $"JOIN {Qualifier}LanraVexGallery_CarouselGalleryModuleGallery ON GalleryMedia.GalleryID = {Qualifier}LanraVexGallery_CarouselGalleryModuleGallery.GalleryID ") +
                                                            $"LEFT OUTER JOIN {Qualifier}LanraVexGallery_Gallery Gallery ON GalleryMedia.GalleryID = Gallery.Id " +

                                                            //artist fields
                                                            $"LEFT OUTER JOIN {Qualifier}LanraVexGallery_Artist Artist ON Artist.id = GalleryMedia.ArtistID " +
                                                            (allGalleries ? "WHERE Gallery.GalleryPortalID=@PortalID " : $"WHERE {Qualifier}LanraVexGallery_CarouselGalleryModuleGallery.ModuleID=@ModuleID ") +
                                                            $"{(isAdmin ? "" : "AND (GalleryMedia.ModerationStatus = 1 OR (GalleryMedia.ModerationStatus = 0 AND GalleryMedia.OwnerID = @UserDNNID))")} {(checkNews ? $" AND GalleryMedia.EventEndDate <= @PublishDate " : "")} " +
                                                            $"ORDER BY GalleryMedia.HomePageFeatured DESC, {(carouselGallerySettings.ItemsSorting == ListItemsSortingTypes.PositionGroupByGallery ? System.Enum.GetName(typeof(ListItemsSortingTypes), ListItemsSortingTypes.Position) : System.Enum.GetName(typeof(ListItemsSortingTypes), carouselGallerySettings.ItemsSorting))} {System.Enum.GetName(typeof(SortingDirectionTypes), carouselGallerySettings.ItemsSortingDirection)}, GalleryMedia.DateAdded DESC ", conn);

                //specify params
                cmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = localCode;
                // Every parameter is bound even when the built text does not use it, for example
                // @ModuleID when all galleries are shown or @UserDNNID for admins. SQL Server
                // ignores declared parameters that the text never mentions.
                cmd.Parameters.Add("@UserDNNID", SqlDbType.Int).Value = userDNNID;
                cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                // EventEndDate is compared with the current UTC time, taken once when the command
                // is built.
                cmd.Parameters.Add("@PublishDate", SqlDbType.DateTime).Value = DateTime.UtcNow;

                //execute command
                DataTable dt = new DataTable();
                // The whole result is read into memory before any row is converted to
                // GalleryMedia.
                dt.Load(cmd.ExecuteReader());

                cmd.Dispose();

                mlist = GalleryMedia.MediaListFromDataTable(dt, UserID, userDNNID, PortalID, false);
            }

            // etag works as a row offset, as in the Gravity loader of the same name.
            if (etag > 0)
            {
                // Offsetting happens in memory after the full query. For example, with 30 rows and
                // etag 10, items 11 to 30 are returned. An etag of 30 or more gives an empty list,
                // and zero or a negative etag keeps every row.
                mlist = mlist.Skip(etag).ToList();
            }

            return mlist;
        }
    }
}
