/*
 * Data-access helpers for galleries, categories and their pictures on SQL Server. Every query
 * method gets its own connection from ConnectionManager inside a using block and prefixes each
 * table name with the object qualifier. Each one runs a single command or batch. Non-query and
 * scalar methods return an affected-row count, a maximum or a flag. Query methods fill a DataSet
 * whose table is always named "Gallery". Single IDs travel as typed parameters, while
 * comma-separated gallery lists pass through ToSafeIdList and are pasted into IN clauses.
 * MoveGalley changes a gallery's category, and UpdateMovedGalleyMediaPaths rewrites the stored
 * picture paths that embed the category and gallery IDs.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;

using DotNetNuke;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;

namespace LanraVex.Modules.LanraVexGallery
{
    public partial class DataAcess
    {
        /// <summary>
        /// Adds one row linking a gallery to a security key. The INSERT returns no result set, so
        /// ExecuteScalar yields null and Convert.ToInt32 turns that into 0. The returned value is
        /// therefore 0 when the insert succeeds, and a failing insert throws instead of returning.
        /// </summary>
        public static int InsertGallerySecurity(int GalleryID, string SecurityKey)
        {
            int result = 0;

            using (SqlConnection con = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("INSERT INTO " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryGallerySecurity(GalleryID, SecurityKey) VALUES (@GalleryID, @SecurityKey)", con);
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                // The key is sent as NVarChar(50), so a longer string is cut to 50 characters by
                // the parameter size before it reaches the server.
                cmd.Parameters.Add("@SecurityKey", SqlDbType.NVarChar, 50).Value = SecurityKey;

                var res = cmd.ExecuteScalar();

                result = Convert.ToInt32(res);

                cmd.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Stamps a gallery's DateLastModified and returns ExecuteNonQuery's affected-row count,
        /// which is 0 when no row has that GalleryID.
        /// </summary>
        public static int UpdateGalleryLastModified(int GalleryID, DateTime DateLastModified)
        {
            int result = 0;

            using (SqlConnection con = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("UPDATE " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Gallery SET DateLastModified = @DateLastModified WHERE GalleryID=@GalleryID", con);
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                cmd.Parameters.Add("@DateLastModified", SqlDbType.DateTime).Value = DateLastModified;

                result = cmd.ExecuteNonQuery();

                cmd.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Writes the publishing window and the Active and Approved flags in one statement and
        /// returns nothing. DateTime.MinValue means "no date" and is stored as NULL. It also lies
        /// before the earliest value SQL Server's datetime type accepts, so sending it unchanged
        /// would fail.
        /// </summary>
        public static void UpdateGalleryPublishExpireDateActive(int GalleryID, DateTime PublishDate, DateTime ExpireDate, bool Active, bool Approved)
        {
            using (SqlConnection con = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("UPDATE " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Gallery SET PublishDate = @PublishDate, ExpireDate = @ExpireDate, Active = @Active, Approved = @Approved WHERE GalleryID=@GalleryID", con);
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                cmd.Parameters.Add("@PublishDate", SqlDbType.DateTime).Value = PublishDate==DateTime.MinValue?DBNull.Value:(object)PublishDate;
                cmd.Parameters.Add("@ExpireDate", SqlDbType.DateTime).Value = ExpireDate == DateTime.MinValue ? DBNull.Value : (object)ExpireDate;
                cmd.Parameters.Add("@Active", SqlDbType.Bit).Value = Active;
                cmd.Parameters.Add("@Approved", SqlDbType.Bit).Value = Approved;
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Removes every security-key row for the gallery, the rows InsertGallerySecurity adds, and
        /// returns how many went; that is 0 when there were none.
        /// </summary>
        public static int DeleteGallerySharing(int GalleryID)
        {
            int result = 0;

            using (SqlConnection con = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("DELETE FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryGallerySecurity WHERE GalleryID=@GalleryID", con);
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;

                result = cmd.ExecuteNonQuery();
            }

            return result;
        }

        /// <summary>
        /// Returns the highest Position among the category's galleries, e.g. positions 10, 20 and
        /// 30 give 30. MAX over no rows gives one NULL, read back as DBNull, so an empty category
        /// leaves result at 0.
        /// </summary>
        public static int GetMaxGalleryPosition(int CategoryID)
        {
            int result = 0;

            using (SqlConnection con = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("SELECT MAX(Position) FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Gallery WHERE CategoryID=@CategoryID", con);
                cmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                var res = cmd.ExecuteScalar();

                if (res != DBNull.Value)
                {
                    result = Convert.ToInt32(res);
                }
            }

            return result;
        }

        /// <summary>
        /// Same pattern as GetMaxGalleryPosition, over the category table scoped to a portal: a
        /// portal with no categories gives 0.
        /// </summary>
        public static int GetMaxCategoryPosition(int PortalID)
        {
            int result = 0;

            using (SqlConnection con = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("SELECT MAX(Position) FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryCategory WHERE PortalID=@PortalID", con);
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                var res = cmd.ExecuteScalar();

                if (res != DBNull.Value)
                {
                    result = Convert.ToInt32(res);
                }
            }

            return result;
        }

        /// <summary>
        /// Highest existing GalleryID within the category, or 0 when the category holds no gallery,
        /// by the same DBNull check.
        /// </summary>
        public static int GetMaxGalleryID(int CategoryID)
        {
            int result = 0;

            using (SqlConnection con = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("SELECT MAX(GalleryID) FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Gallery WHERE CategoryID=@CategoryID", con);
                cmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                var res = cmd.ExecuteScalar();

                if (res != DBNull.Value)
                {
                    result = Convert.ToInt32(res);
                }
            }

            return result;
        }

        /// <summary>
        /// Renames a gallery, sets its description and Position, and returns the affected-row
        /// count. A null description becomes an empty string first, so the column receives ''
        /// rather than the parameter being sent with no value.
        /// </summary>
        public static int UpdateGalley(int GalleryID, string GalleryName, string GalleryDescription, int Position)
        {
            int result = 0;

            if (GalleryDescription == null)
            {
                GalleryDescription = "";
            }

            using (SqlConnection con = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("UPDATE " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Gallery SET GalleryName=@GalleryName, Position=@Position, GalleryDescription=@GalleryDescription WHERE GalleryID=@GalleryID", con);
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                cmd.Parameters.Add("@GalleryName", SqlDbType.NVarChar, 500).Value = GalleryName;
                cmd.Parameters.Add("@Position", SqlDbType.Int).Value = Position;
                // Size -1 maps to NVARCHAR(MAX), so the description is not cut by the parameter
                // size, unlike the 500-character name.
                cmd.Parameters.Add("@GalleryDescription", SqlDbType.NVarChar, -1).Value = GalleryDescription;
                result = cmd.ExecuteNonQuery();
            }

            return result;
        }

        /// <summary>
        /// Like UpdateGalley but leaves Position untouched and returns nothing. The description is
        /// passed as given, with no null replacement.
        /// </summary>
        public static void UpdateGalleryData(int GalleryID, string GalleryName, string GalleryDescription)
        {
            using (SqlConnection con = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("UPDATE " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Gallery SET GalleryName=@GalleryName,  GalleryDescription=@GalleryDescription WHERE GalleryID=@GalleryID", con);
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                cmd.Parameters.Add("@GalleryName", SqlDbType.NVarChar, 500).Value = GalleryName;
                cmd.Parameters.Add("@GalleryDescription", SqlDbType.NVarChar, -1).Value = GalleryDescription;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Moves a gallery to another category and, in the same batch and ExecuteNonQuery call,
        /// sets Position to 10 for every item in that gallery. Picture paths are not touched here;
        /// UpdateMovedGalleyMediaPaths rewrites them.
        /// </summary>
        public static void MoveGalley(int GalleryID, int CategoryID)
        {
            string objectQualifier = ConnectionManager.GetObjectQualifier();
            using (SqlConnection con = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("UPDATE " + objectQualifier + "LanraVexGallery_Gallery SET CategoryID=@CategoryID WHERE GalleryID=@GalleryID; " +
                                                "UPDATE " + objectQualifier + "LanraVexGallery_Items SET Position=10 WHERE GalleryID=@GalleryID;", con);
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                cmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Rewrites the three stored paths of every picture in the gallery by replacing the text
        /// "old/gallery" with "new/gallery". For old category 3, new category 5 and gallery 12,
        /// every "3/12" in MediaPath, ThumbPath and WebPMediaPath becomes "5/12".
        /// </summary>
        public static void UpdateMovedGalleyMediaPaths(int GalleryID, int newCategoryID, int oldCategoryID)
        {
            string objectQualifier = ConnectionManager.GetObjectQualifier();

            using (SqlConnection con = ConnectionManager.GetDBConnection())
            {
                // The IDs are ints formatted with ToString, so the text inlined between the quotes
                // holds only digits and an optional minus sign.
                SqlCommand cmd = new SqlCommand(
                    "UPDATE " + objectQualifier + "LanraVexGalleryPictures SET " +
                                            "MediaPath = REPLACE (MediaPath, '" + oldCategoryID.ToString() + "/" + GalleryID.ToString() + "', '" + newCategoryID.ToString() + "/" + GalleryID.ToString() + "' ), " +
                                            "ThumbPath = REPLACE (ThumbPath, '" + oldCategoryID.ToString() + "/" + GalleryID.ToString() + "', '" + newCategoryID.ToString() + "/" + GalleryID.ToString() + "' ), " +
                                            "WebPMediaPath = REPLACE (WebPMediaPath, '" + oldCategoryID.ToString() + "/" + GalleryID.ToString() + "', '" + newCategoryID.ToString() + "/" + GalleryID.ToString() + "' ) " +
                                                "WHERE GalleryID=@GalleryID", con);

                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                cmd.Parameters.Add("@newCategoryID", SqlDbType.Int).Value = newCategoryID;
                cmd.Parameters.Add("@oldCategoryID", SqlDbType.Int).Value = oldCategoryID;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Moves one picture into a gallery and places it after that gallery's current last item.
        /// The Position is GetMaxPositionInGallery's value plus 10, so 40 becomes 50. That lookup
        /// runs as a separate call before this method gets its own connection.
        /// </summary>
        public static int MoveMedia(int PictureID, int GalleryID)
        {
            int result = 0;
            int MaxPositionInGallery = GetMaxPositionInGallery(GalleryID);
            using (SqlConnection con = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("UPDATE " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Items SET Position=@Position, GalleryID=@GalleryID WHERE PictureID=@PictureID", con);
                cmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                cmd.Parameters.Add("@Position", SqlDbType.Int).Value = MaxPositionInGallery+10;
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                // Affected-row count, 0 when no item has that PictureID.
                result = cmd.ExecuteNonQuery();
            }

            return result;
        }

        /// <summary>
        /// Returns every picture row of the gallery, approved or not, ordered by Position, in a
        /// table named "Gallery".
        /// </summary>
        public static DataSet GetImagesFromGallery(int GalleryID)
        {
            DataSet Ds = new DataSet();

            using (SqlConnection con = ConnectionManager.GetDBConnection())
            {
                string sql =                    "SELECT " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPictures.* " +
                                                    "FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPictures " +
                                                    "WHERE " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPictures.GalleryID=@GalleryID ORDER BY " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPictures.Position";

                SqlCommand cmd = new SqlCommand(sql, con);

                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                SqlDataAdapter adp = new SqlDataAdapter(cmd);

                adp.Fill(Ds, "Gallery");
            }

            return Ds;
        }

        /// <summary>
        /// Returns the first approved picture of the gallery by Position, at most one row. A cache
        /// hit returns the stored DataSet without touching the database.
        /// </summary>
        public static DataSet GetImagesFromGalleryTop1(int PortalID, int GalleryID)
        {
            // Portal and gallery IDs are appended with no separator, so portal 0 and gallery 42
            // give "LanraVexGallery_GetImagesFromGalleryTop1042".
            string cacheKey = string.Format("LanraVexGallery_GetImagesFromGalleryTop1{0}{1}", PortalID, GalleryID);

            // DataCache.GetCache returns null on a miss, which falls through to the query below.
            DataSet Ds = (DataSet)DotNetNuke.Common.Utilities.DataCache.GetCache(cacheKey);
            if(Ds!=null)
            {
                return Ds;
            }

            Ds = new DataSet();
            using (SqlConnection con = ConnectionManager.GetDBConnection())
            {
                string sql = "SELECT TOP(1) * " +
                                "FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPictures " +
                                "WHERE " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPictures.GalleryID=@GalleryID AND Approved=1 ORDER BY " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPictures.Position";

                SqlCommand cmd = new SqlCommand(sql, con);

                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                SqlDataAdapter adp = new SqlDataAdapter(cmd);

                adp.Fill(Ds, "Gallery");

                // The DataSet is cached even when it holds no row. It is non-null, so the check
                // above treats it as a hit, and a gallery with no approved picture keeps getting
                // the empty result from cache while the entry stays.
                CacheController.SetCache(cacheKey, Ds);
            }

            return Ds;
        }

        /// <summary>
        /// Lists the gallery's pictures whose Approved column equals 0, with no ORDER BY, so row
        /// order is not defined. The value goes over as the NVarChar string "0" rather than as a
        /// bit.
        /// </summary>
        public static DataSet GetAllUnapprovedImagesFromGallery(int GalleryID)
        {
            DataSet Ds = new DataSet();

            string BoolValFalse = "0";

            using (SqlConnection con = ConnectionManager.GetDBConnection())
            {
                string sql = "SELECT " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPictures.* " +
                                "FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPictures " +
                                "WHERE " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPictures.GalleryID=@GalleryID " +
                                    "AND " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPictures.Approved=@Approved";

                SqlCommand cmd = new SqlCommand(sql, con);

                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                cmd.Parameters.Add("@Approved", SqlDbType.NVarChar, 5).Value = BoolValFalse;

                SqlDataAdapter adp = new SqlDataAdapter(cmd);

                adp.Fill(Ds, "Gallery");
            }

            return Ds;
        }

        /// <summary>
        /// Lists abuse-reported pictures in any of the given galleries, returning only the named
        /// picture columns. The inner join with the gallery table drops pictures whose GalleryID
        /// has no gallery row. An empty or invalid list yields no rows.
        /// </summary>
        public static DataSet GetAllReportedImagesFromGalleryList(string GalleryList)
        {
            DataSet Ds = new DataSet();
            // This must run before the list is pasted into the IN clause below, since the SQL
            // carries no parameter for it.
            GalleryList = ToSafeIdList(GalleryList);

            using (SqlConnection con = ConnectionManager.GetDBConnection())
            {
                string objectQualifier = ConnectionManager.GetObjectQualifier();
                string sql = "SELECT " + objectQualifier + "LanraVexGalleryPictures.DateAdded, " + objectQualifier + "LanraVexGalleryPictures.UploaderUserID, " +
                                " " + objectQualifier + "LanraVexGalleryPictures.PictureID, " + objectQualifier + "LanraVexGalleryPictures.CRC32, " + objectQualifier + "LanraVexGalleryPictures.MediaPath, " +
                                " " + objectQualifier + "LanraVexGalleryPictures.ThumbPath, " + objectQualifier + "LanraVexGalleryPictures.Title, " + objectQualifier + "LanraVexGalleryPictures.Position, " +
                                " " + objectQualifier + "LanraVexGalleryPictures.Description, " + objectQualifier + "LanraVexGalleryPictures.GalleryID," +
                                objectQualifier + "LanraVexGalleryPictures.IsAnimatedGif " +
                               "FROM " + objectQualifier + "LanraVexGalleryPictures INNER JOIN " + objectQualifier + "LanraVexGallery_Gallery ON " +
                               objectQualifier + "LanraVexGalleryPictures.GalleryID = " + objectQualifier + "LanraVexGallery_Gallery.GalleryID " +
                                    "WHERE " + objectQualifier + "LanraVexGallery_Gallery.GalleryID IN ( " + GalleryList + ")" + "AND " + objectQualifier + "LanraVexGalleryPictures.ReportedAsAbuse=1";

                SqlCommand cmd = new SqlCommand(sql, con);

                SqlDataAdapter adp = new SqlDataAdapter(cmd);

                adp.Fill(Ds, "Gallery");
            }

            return Ds;
        }

        /// <summary>
        /// Unapproved pictures across the given galleries, all columns and no ordering. The list is
        /// filtered by ToSafeIdList the same way as above.
        /// </summary>
        public static DataSet GetAllUnapprovedImagesFromGalleryList(string GalleryList)
        {
            DataSet Ds = new DataSet();
            GalleryList = ToSafeIdList(GalleryList);

            using (SqlConnection con = ConnectionManager.GetDBConnection())
            {
                string sql = "SELECT " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPictures.* " +
                                "FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPictures " +
                                    "WHERE " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPictures.GalleryID IN (" + GalleryList +") " +
                                    "AND " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPictures.Approved=0";

                SqlCommand cmd = new SqlCommand(sql, con);

                SqlDataAdapter adp = new SqlDataAdapter(cmd);

                adp.Fill(Ds, "Gallery");
            }

            return Ds;
        }

        /// <summary>
        /// Returns true when any gallery in the list holds at least one reported or unapproved
        /// picture. One round trip runs two scalar COUNT subqueries in a SELECT with no FROM, so
        /// exactly one row comes back. For list "4,7" with 2 reported and 0 unapproved pictures, it
        /// returns true. A list of only invalid entries gives both counts 0 and returns false.
        /// </summary>
        public static bool CheckForReportedOrUnapprovedImagesFromGalleryList(string GalleryList)
        {
            // A null or empty list skips the database entirely.
            if(String.IsNullOrEmpty(GalleryList))
            {
                return false;
            }

            GalleryList = ToSafeIdList(GalleryList);

            int UnapprovedItemsCount = 0;
            int ReportedItemsCount = 0;

            using (SqlConnection con = ConnectionManager.GetDBConnection())
            {
                string objectQualifier = ConnectionManager.GetObjectQualifier();

                string sql = "SELECT " +
                             "( " +
                                "SELECT COUNT(2) FROM " + objectQualifier + "LanraVexGalleryPictures " +
                                "WHERE " + objectQualifier + "LanraVexGalleryPictures.GalleryID IN (" + GalleryList + ") " +
                                "AND " + objectQualifier + "LanraVexGalleryPictures.ReportedAsAbuse=1 " +
                              " ) AS ReportedItemsCount, " +
                             "( " +
                                "SELECT COUNT(2) FROM " + objectQualifier + "LanraVexGalleryPictures " +
                                "WHERE " + objectQualifier + "LanraVexGalleryPictures.GalleryID IN (" + GalleryList + ") " +
                                "AND " + objectQualifier + "LanraVexGalleryPictures.Approved=0) AS UnapprovedItemsCount; ";

                SqlCommand cmd = new SqlCommand(sql, con);

                // The row is read once, and both counts come from it; the column names match the
                // AS aliases in the SQL above.
                SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleRow);
                if (dr.HasRows)
                {
                    dr.Read();
                    UnapprovedItemsCount = Convert.ToInt32(dr["UnapprovedItemsCount"]);
                    ReportedItemsCount = Convert.ToInt32(dr["ReportedItemsCount"]);
                }
            }

            return UnapprovedItemsCount > 0 || ReportedItemsCount > 0;
        }

        /// <summary>
        /// Unapproved pictures for the whole portal, filtered by the pictures' own PortalID with no
        /// gallery join.
        /// </summary>
        public static DataSet GetAllUnapprovedImagesFromPortal(int PortalID)
        {
            DataSet Ds = new DataSet();

            using (SqlConnection con = ConnectionManager.GetDBConnection())
            {
                string sql = "SELECT " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPictures.* " +
                                "FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPictures " +
                                "WHERE " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPictures.PortalID=@PortalID " +
                                    "AND " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPictures.Approved=0";

                SqlCommand cmd = new SqlCommand(sql, con);

                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;

                SqlDataAdapter adp = new SqlDataAdapter(cmd);

                adp.Fill(Ds, "Gallery");
            }

            return Ds;
        }

        /// <summary>
        /// Returns one row per uploader who has unapproved pictures in the portal, with their email
        /// and names. The inner join drops pictures whose UploaderUserID matches no user row. GROUP
        /// BY over every selected column collapses many pictures from one uploader into a single
        /// row, so 5 pending pictures from two users give 2 rows.
        /// </summary>
        public static DataSet GetUsersForAllUnapprovedImagesFromPortal(int PortalID)
        {
            DataSet Ds = new DataSet();
            string BoolValFalse = "0";
            string objectQualifier = ConnectionManager.GetObjectQualifier();

            using (SqlConnection con = ConnectionManager.GetDBConnection())
            {
                string sql = "SELECT " + objectQualifier + "LanraVexGalleryPictures.UploaderUserID, " +
                                            objectQualifier + "LanraVexGalleryPictures.PortalID, " +
                                            objectQualifier + "Users.Email, " +
                                           objectQualifier + "Users.UserName, " +
                                           objectQualifier + "Users.FirstName, " +
                                           objectQualifier + "Users.LastName, " +
                                           objectQualifier + "Users.DisplayName " +
                                "FROM " + objectQualifier + "LanraVexGalleryPictures " +
                                "INNER JOIN " + objectQualifier + "Users ON " + objectQualifier + "LanraVexGalleryPictures.UploaderUserID = " + objectQualifier + "Users.UserID " +
                                "WHERE " + objectQualifier + "LanraVexGalleryPictures.PortalID=@PortalID " +
                                    "AND " + objectQualifier + "LanraVexGalleryPictures.Approved=@Approved GROUP BY " + objectQualifier + "LanraVexGalleryPictures.UploaderUserID, " +
                                            objectQualifier + "LanraVexGalleryPictures.PortalID, " + objectQualifier+"Users.Email, " +
                                                objectQualifier + "Users.UserName, " + objectQualifier + "Users.FirstName, " + objectQualifier + "Users.LastName, " + objectQualifier + "Users.DisplayName";

                SqlCommand cmd = new SqlCommand(sql, con);

                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                cmd.Parameters.Add("@Approved", SqlDbType.NVarChar, 5).Value = BoolValFalse;

                SqlDataAdapter adp = new SqlDataAdapter(cmd);

                adp.Fill(Ds, "Gallery");
            }

            return Ds;
        }

        /// <summary>
        /// Returns at most one approved picture of the gallery. With isRandom, the row is picked by
        /// ORDER BY NEWID(), a fresh random order on each call. Otherwise it is the lowest
        /// Position, the same row GetImagesFromGalleryTop1 finds, but uncached.
        /// </summary>
        public static DataSet GetRandomImagesFromGallery(int GalleryID, bool isRandom)
        {
            DataSet Ds = new DataSet();
            string orderby = "ORDER BY " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPictures.Position";
            string BoolValFalse = "0";

            if (isRandom)
            {
                orderby = "ORDER BY NEWID()";
            }

            using (SqlConnection con = ConnectionManager.GetDBConnection())
            {
                string sql = "SELECT TOP(1) * " +
                                "FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPictures " +
                                "WHERE " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPictures.GalleryID=@GalleryID AND Approved=1 " +
                                "" + orderby + "";

                SqlCommand cmd = new SqlCommand(sql, con);

                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                cmd.Parameters.Add("@Approved", SqlDbType.NVarChar, 5).Value = BoolValFalse;
                SqlDataAdapter adp = new SqlDataAdapter(cmd);


                adp.Fill(Ds, "Gallery");
            }

            return Ds;
        }

        /// <summary>
        /// Keeps only the comma-separated entries that parse as int, after trimming. For example
        /// "4, x,7 " gives "4,7". A null, empty or wholly invalid list gives "NULL", so "IN (NULL)"
        /// matches no row. The result is pasted straight into SQL IN lists, so every caller must
        /// pass its list through here first.
        /// </summary>
        private static string ToSafeIdList(string idList)
        {
            if (string.IsNullOrEmpty(idList))
            {
                return "NULL";
            }

            // Entries that fail int.TryParse are dropped silently.
            string safeList = string.Join(",", idList.Split(',')
                .Select(id => id.Trim())
                .Where(id => { int value; return int.TryParse(id, out value); })
                .ToArray());
            // Kept entries stay as their trimmed text rather than being reformatted: " -3, 08"
            // gives "-3,08", which SQL still reads as the numbers -3 and 8.
            return safeList.Length > 0 ? safeList : "NULL";
        }
    }
}
