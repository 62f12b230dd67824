/*
 * Runs SQL queries that read gallery media rows, images with type "IMG" and videos with type "VID"
 * and subtype "FLV", joined to their file records, and returns each result as a DataSet holding
 * one named table. Each query method gets a connection from ConnectionManager, builds the SQL text
 * from the object qualifier and an ORDER BY clause, binds the filter values as typed parameters,
 * and fills the set through a SqlDataAdapter. When a random order is requested the clause becomes
 * ORDER BY NEWID(). Otherwise several methods first look in the DotNetNuke data cache under a key
 * built from their arguments, and store the filled set there afterwards. Sort text supplied by the
 * caller passes through SafeSortExpression and SafeSortDirection before it is added to the SQL.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Data;
using System.Data.SqlClient;

namespace LanraVex.Modules.LanraVexGallery
{
	public partial class DataAcess
    {
        #region gallery rnadom image from gallery with  #################################
        /// <summary>
        /// Returns every IMG row of one gallery, approved or not and whatever its DatePosted, in a
        /// table named "RandomImages". The rows are sorted by the gallery's stored sort columns, or
        /// shuffled when isRandom is true.
        /// </summary>
        public static DataSet GetOnlyRandomImagesFromGalleryAllUnapproved(int GalleryID, bool isRandom)
        {
            // Compared with column t3 through the @imgsType parameter rather than written into the
            // SQL text.
            string imgsType = "IMG";//getnewimagetype

            // This sorts rows by the values held in the SortMethod and SortDirection columns
            // themselves, not by a column those values name.
            string Order = "ORDER BY ag.SortMethod, ag.SortDirection";//default pagination

            if (isRandom)
            {
                // NEWID() produces a fresh value for each row on every execution, so two calls
                // return the same rows in different orders.
                Order = "ORDER BY NEWID()";//Random!!!
            }

            DataSet ds = new DataSet();
            // The using block disposes the connection once the fill completes or throws, while the
            // DataSet outlives it. SqlDataAdapter.Fill opens a closed connection itself, so no
            // explicit Open is needed.
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                string select = "select ag.t1,ag.t2, ag.t3, ag.t4,ag.t5, af.FileName,af.FileId  ";


                // The inner join drops gallery rows whose t5 has no matching FileID in Files.
                string sqlCmd = select + " from " + ConnectionManager.GetObjectQualifier() + "pvin_articlegallery" + " ag "
                    + " inner join  " + "Files af  on ag.t5 = af.FileID"
                    + " where ag.GalleryID=@GalleryID AND ag.t3=@imgsType " + Order;

                SqlCommand cmd = new SqlCommand(sqlCmd, conn);

                // Add Parameters to SPROC
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                cmd.Parameters.Add("@imgsType", SqlDbType.NVarChar, 30).Value = imgsType;

                SqlDataAdapter da = new SqlDataAdapter(cmd);
                // With no matching rows, the set still gets an empty "RandomImages" table, so
                // callers can read it by name without a null check.
                da.Fill(ds, "RandomImages");

            }
            return ds;
        }

        //used for random images, has validation on dateposted!!!
        public static DataSet GetOnlyRandomImagesFromGallery(int GalleryID, bool isRandom)
        {
            // Runs the same query as the unapproved variant, but adds IsApproved = 1 and a
            // DatePosted no later than the current time. Unapproved and future-dated rows are
            // therefore left out.
            string imgsType = "IMG";//getnewimagetype

            string Order = "ORDER BY ag.SortMethod, ag.SortDirection";//default pagination

            if (isRandom)
            {
                Order = "ORDER BY NEWID()";//Random!!!
            }


            DataSet ds = new DataSet();
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                string select = "select ag.t1,ag.t2, ag.t3, ag.t4,ag.t5, af.FileName,af.FileId  ";


                string sqlCmd = select + " from " + ConnectionManager.GetObjectQualifier() + "pvin_articlegallery" + " ag "
                    + " inner join  " + "Files af  on ag.t5 = af.FileID"
                    + " where ag.GalleryID=@GalleryID AND ag.t3=@imgsType AND ag.IsApproved = 1 AND ag.DatePosted <= @PostedDate " + Order;

                SqlCommand cmd = new SqlCommand(sqlCmd, conn);

                // Add Parameters to SPROC
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                cmd.Parameters.Add("@imgsType", SqlDbType.NVarChar, 30).Value = imgsType;
                // Bound from the web server's local clock at call time. A row posted for 10:00
                // stays hidden from a call made at 09:59 and appears for a call made at 10:00 or
                // later.
                cmd.Parameters.Add("@PostedDate", SqlDbType.DateTime).Value = DateTime.Now;

                SqlDataAdapter da = new SqlDataAdapter(cmd);
                // The table name "RandomImages" is shared with the other image queries, so callers
                // can treat their results alike.
                da.Fill(ds, "RandomImages");

            }
            return ds;
        }

        //sorting
        public static DataSet GetOnlyRandomImagesFromGallerySorting(int GalleryID, bool isRandom, string SortMethod, string SortType)
        {
            string imgsType = "IMG";//getnewimagetype

            // An empty filter result leaves Order empty, so the server chooses the row order. This
            // happens when SortMethod is null or empty, or when no comma-separated part passes the
            // pattern. Example: SortMethod "ag.t1" with SortType " desc " gives "ORDER BY ag.t1
            // desc".
            string sortExpression = SafeSortExpression(SortMethod);
            // SafeSortDirection returns null for null, which concatenates as an empty string, and
            // "" for any word other than ASC or DESC.
            string Order = String.IsNullOrEmpty(sortExpression) ? "" : "ORDER BY " + sortExpression + " " + SafeSortDirection(SortType);//default pagination

            if (isRandom)
            {
                // A random order replaces any sort built from SortMethod and SortType.
                Order = "ORDER BY NEWID()";//Random!!!
            }

            DataSet ds = new DataSet();
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                string select = "select ag.t1,ag.t2, ag.t3, ag.t4,ag.t5, af.FileName,af.FileId  ";

                string sqlCmd = select + " from " + ConnectionManager.GetObjectQualifier() + "pvin_articlegallery" + " ag "
                    + " inner join  " + "Files af  on ag.t5 = af.FileID"
                    + " where ag.GalleryID=@GalleryID AND ag.t3=@imgsType AND ag.IsApproved = 1 AND ag.DatePosted <= @PostedDate " + Order;

                SqlCommand cmd = new SqlCommand(sqlCmd, conn);

                // Add Parameters to SPROC
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                cmd.Parameters.Add("@imgsType", SqlDbType.NVarChar, 30).Value = imgsType;
                cmd.Parameters.Add("@PostedDate", SqlDbType.DateTime).Value = DateTime.Now;
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                da.Fill(ds, "RandomImages");

            }
            return ds;
        }
        
        //sorting localization
        public static DataSet GetOnlyRandomImagesFromGallerySortingLocalized(int PortalID, int GalleryID, bool isRandom, string SortMethod, string SortType, string localCode)
        {
            // Normalising null to "" gives both the cache key and the @localCode parameter a
            // non-null value. The left join on CultureCode then uses that value.
            if (String.IsNullOrEmpty(localCode))
            {
                localCode = "";
            }
            
            string Order = "";//default pagination
            // Random order takes priority. With no SortMethod the newest entries come first;
            // otherwise the filtered sort expression and direction are used.
            if (isRandom)
            {
                Order = "ORDER BY NEWID()";//Random!!!
            }
            else if (String.IsNullOrEmpty(SortMethod))
            {
                Order = "ORDER BY ae.DatePosted desc";
            }
            else
            {
                Order = "ORDER BY " + SafeSortExpression(SortMethod) + " " + SafeSortDirection(SortType);
            }


            DataSet ds = new DataSet();
            // Example: PortalID 0, GalleryID 5, SortMethod "ae.DatePosted", SortType "DESC" and
            // localCode "en-US" give "GalleryImagesLocalized_0_5_ae.DatePosted_DESC_en-US". The
            // key uses the raw sort text, so inputs that filter to the same clause still get
            // separate entries.
            string cacheKey  = string.Format("GalleryImagesLocalized_{0}_{1}_{2}_{3}_{4}", PortalID, GalleryID, SortMethod, SortType, localCode);
            
            // Random results are never read from or written to the cache, so each random call
            // queries the database.
            if (!isRandom)
            {
                // A cache miss yields null, which casts to DataSet without error and is replaced
                // by a new set below.
                ds = (DataSet)DotNetNuke.Common.Utilities.DataCache.GetCache(cacheKey);

                if (ds != null)
                {
                    // A hit returns before any connection is created.
                    return ds;
                }
                else
                {
                    ds = new DataSet();
                }

            }

            // This query reads the entries table rather than the gallery table. It joins the
            // gallery for its Title, exposed as GalleryTitle, and joins Files by ItemUID.
            using(SqlConnection conn = ConnectionManager.GetDBConnection()){

                // Because the caption table is left-joined, entries with no caption row for the
                // culture still appear, with ImageTitle, ImageDescription, SortOrderNmber and
                // OfflineUrlImagePath returned as null.
                string sqlCmd = "select ae.imagePath, f.FileName"
                +", ac.ImageTitle,ac.ImageDescription,ac.ItemUID, ac.SortOrderNmber ,ag.Title as GalleryTitle , ac.OfflineUrlImagePath"
                + " from " + "pvin_articlegalleryentries ae "
                + " inner join  pvin_articlegallery ag  on ae.GalleryID = ag.GalleryID  "

                + " inner join " + ConnectionManager.GetObjectQualifier() + "Files f  ON ae.ItemUID = f.FileId "

                + " left join  " + ConnectionManager.GetObjectQualifier() + "pvin_articlegalleryentriescp ac  on ae.ItemUID = ac.ItemUID  AND ac.CultureCode=@localCode"

                + " where ae.GalleryID=@GalleryID " + Order;

                SqlCommand cmd = new SqlCommand(sqlCmd, conn);

                // Add Parameters to SPROC
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                // Culture codes longer than 20 characters do not fit this parameter size.
                cmd.Parameters.Add("@localCode", SqlDbType.NVarChar, 20).Value = localCode;

                SqlDataAdapter da = new SqlDataAdapter(cmd);
                da.Fill(ds, "RandomImages");

            }

            if (!isRandom)
            {
                // The set is stored only after a successful fill, so a query that throws leaves
                // nothing cached. It is written through CacheController but read through DataCache
                // above, so both must address the same store for later calls to hit.
                CacheController.SetCache(cacheKey, ds);
            }
            
            return ds;
        }

        /// <summary>
        /// Builds the same SQL, parameters and table name as GetOnlyRandomImagesFromGallerySorting.
        /// It returns approved, already-posted IMG rows, ordered by the filtered sort text, by
        /// nothing, or randomly.
        /// </summary>
        public static DataSet GetOnlyRandomImagesFromGallery(int GalleryID, bool isRandom, string SortMethod, string SortType)
        {
            string imgsType = "IMG";//getnewimagetype

            string sortExpression = SafeSortExpression(SortMethod);
            string Order = String.IsNullOrEmpty(sortExpression) ? "" : "ORDER BY " + sortExpression + " " + SafeSortDirection(SortType);//default pagination

            if (isRandom)
            {
                Order = "ORDER BY NEWID()";//Random!!!
            }


            DataSet ds = new DataSet();
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                string select = "select ag.t1,ag.t2, ag.t3, ag.t4,ag.t5, af.FileName,af.FileId  ";

                string sqlCmd = select + " from " + ConnectionManager.GetObjectQualifier() + "pvin_articlegallery" + " ag "
                    + " inner join  " + "Files af  on ag.t5 = af.FileID"
                    + " where ag.GalleryID=@GalleryID AND ag.t3=@imgsType AND ag.IsApproved = 1 AND ag.DatePosted <= @PostedDate " + Order;

                SqlCommand cmd = new SqlCommand(sqlCmd, conn);

                // Add Parameters to SPROC
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                cmd.Parameters.Add("@imgsType", SqlDbType.NVarChar, 30).Value = imgsType;
                cmd.Parameters.Add("@PostedDate", SqlDbType.DateTime).Value = DateTime.Now;

                SqlDataAdapter da = new SqlDataAdapter(cmd);
                da.Fill(ds, "RandomImages");

            }
            return ds;
        }
        #endregion


        #region Full galeery gallery images ################################################
        /// <summary>
        /// Selects only rows whose t3 equals "IMG", with no approval or date filter, and its SQL
        /// text contains no ORDER BY clause.
        /// </summary>
        public static DataSet GetImagesAndFLVFromGallery(int GalleryID)
        {
            string imgsType = "IMG";//getnewimagetype

            DataSet ds = new DataSet();
            string Order = "ORDER BY ag.SortMethod, ag.SortDirection";//default pagination

            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                string select = "select ag.t1,ag.t2, ag.t3, ag.t4,ag.t5, af.FileName,af.FileId  ";

                string sqlCmd = select + " from " + ConnectionManager.GetObjectQualifier() + "pvin_articlegallery" + " ag "
                    + " inner join  " + "Files af  on ag.t5 = af.FileID"
                    + " where ag.GalleryID=@GalleryID AND ag.t3=@imgsType";
                SqlCommand cmd = new SqlCommand(sqlCmd, conn);

                // Add Parameters to SPROC
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                cmd.Parameters.Add("@imgsType", SqlDbType.NVarChar, 30).Value = imgsType;
                cmd.Parameters.Add("@Order", SqlDbType.NVarChar, 5).Value = Order;
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                da.Fill(ds, "RandomImages");

            }
            return ds;
        }

        /// <summary>
        /// Reads the pvin_articlegallery_images table by CategoryID instead of GalleryID. Rows are
        /// sorted by the values of their SortMethod and SortDirection columns.
        /// </summary>
        public static DataSet GetOnlyImagesFromCategory(int CategoryID)
        {
            string imgsType = "IMG";//getnewimagetype

            DataSet ds = new DataSet();


            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                string select = "select ag.t1,ag.t2, ag.t3, ag.t4,ag.t5, af.FileName,af.FileId";

                string sqlCmd = select + " from " + ConnectionManager.GetObjectQualifier() + "pvin_articlegallery_images" + " ag "
                    + " inner join  " + "Files af  on ag.t5 = af.FileID"
                    + " where ag.CategoryID = @CategoryID AND ag.t3=@imgsType ORDER BY ag.SortMethod, ag.SortDirection";
                SqlCommand cmd = new SqlCommand(sqlCmd, conn);

                // Add Parameters to SPROC
                cmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                cmd.Parameters.Add("@imgsType", SqlDbType.NVarChar, 30).Value = imgsType;

                SqlDataAdapter da = new SqlDataAdapter(cmd);
                da.Fill(ds, "RandomImages");

            }
            return ds;
        }
        #endregion


        #region gallery videos only #############################################################################
        /// <summary>
        /// Returns rows where t3 is "VID" and t4 is "FLV", regardless of approval or DatePosted, in
        /// a table named "FLV".
        /// </summary>
        public static DataSet GetVideosFromGallery(int GalleryID)
        {
            DataSet ds = new DataSet();
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                string imgsType = "VID";//getnewimagetype
                string videoType = "FLV";//, getflvvideotype

                string select = "select ag.t1,ag.t2, ag.t3, ag.t4,ag.t5, af.FileName,af.FileId  ";

                string sqlCmd = select + " from " + ConnectionManager.GetObjectQualifier() + "pvin_articlegallery" + " ag "
                    + " inner join  " + "Files af  on ag.t5 = af.FileID"
                    + " where ag.GalleryID=@GalleryID AND ag.t3=@imgsType AND ag.t4=@videoType ORDER BY ag.SortMethod, ag.SortDirection";

                SqlCommand cmd = new SqlCommand(sqlCmd, conn);

                // Add Parameters to SPROC
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                cmd.Parameters.Add("@imgsType", SqlDbType.NVarChar, 30).Value = imgsType;
                cmd.Parameters.Add("@videoType", SqlDbType.NVarChar, 30).Value = videoType;
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                // Video queries name their table "FLV" instead of "RandomImages".
                da.Fill(ds, "FLV");

            }
            return ds;

        }

        /// <summary>
        /// Returns FLV videos and images of one gallery together, with no approval filter.
        /// </summary>
        public static DataSet GetVideosAndImagesFromGallery(int GalleryID)
        {
            DataSet ds = new DataSet();
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                string imgsType = "VID";//getnewimagetype
                string videoType = "FLV";//, getflvvideotype
                string imageType = "IMG";


                string select = "select ag.t1,ag.t2, ag.t3, ag.t4,ag.t5, af.FileName,af.FileId  ";

                // AND binds tighter than OR, so the condition reads as (gallery, VID, FLV) or
                // (gallery, IMG). GalleryID is repeated in both branches so that the OR does not
                // pull in rows from other galleries.
                string sqlCmd = select + " from " + ConnectionManager.GetObjectQualifier() + "pvin_articlegallery" + " ag "
                    + " inner join  " + "Files af  on ag.t5 = af.FileID"
                    + " where ag.GalleryID=@GalleryID AND ag.t3=@imgsType AND ag.t4=@videoType  OR ag.GalleryID=@GalleryID AND ag.t3=@imageType ORDER BY ag.SortMethod, ag.SortDirection";

                SqlCommand cmd = new SqlCommand(sqlCmd, conn);

                // Add Parameters to SPROC
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                cmd.Parameters.Add("@imgsType", SqlDbType.NVarChar, 30).Value = imgsType;
                cmd.Parameters.Add("@videoType", SqlDbType.NVarChar, 30).Value = videoType;
                cmd.Parameters.Add("@imageType", SqlDbType.NVarChar, 30).Value = imageType;
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                // Mixed image and video rows still go into a table named "FLV", as in the
                // video-only methods.
                da.Fill(ds, "FLV");

            }
            return ds;
        }

       
        
        /// <summary>
        /// Returns the FLV video rows of a gallery without approval or date filtering, either
        /// shuffled or in stored sort-column order.
        /// </summary>
        public static DataSet GetRandomVideosFromGalleryAllUnaprooved(int GalleryID, bool isRandom)
        {
            DataSet ds = new DataSet();
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                string imgsType = "VID";//getnewimagetype
                string videoType = "FLV";//, getflvvideotype

                string select = "select ag.t1,ag.t2, ag.t3, ag.t4,ag.t5, af.FileName,af.FileId  ";

                string Order = "ORDER BY ag.SortMethod, ag.SortDirection";//default pagination
                if (isRandom)
                {
                    Order = "ORDER BY NEWID()";//Random!!!
                }

                string sqlCmd = select + " from " + ConnectionManager.GetObjectQualifier() + "pvin_articlegallery" + " ag "
                    + " inner join  " + "Files af  on ag.t5 = af.FileID"
                    + " where ag.GalleryID=@GalleryID AND ag.t3=@imgsType AND ag.t4=@videoType " + Order;

                SqlCommand cmd = new SqlCommand(sqlCmd, conn);

                // Add Parameters to SPROC
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                cmd.Parameters.Add("@imgsType", SqlDbType.NVarChar, 30).Value = imgsType;
                cmd.Parameters.Add("@videoType", SqlDbType.NVarChar, 30).Value = videoType;

                SqlDataAdapter da = new SqlDataAdapter(cmd);
                da.Fill(ds, "FLV");

            }
            return ds;
        }

        /// <summary>
        /// Returns approved, already-posted FLV videos. The non-random result is cached per portal
        /// and gallery.
        /// </summary>
        public static DataSet GetRandomVideosFromGallery(int PortalID, int GalleryID, bool isRandom)
        {
            DataSet ds = new DataSet();
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                string imgsType = "VID";//getnewimagetype
                string videoType = "FLV";//, getflvvideotype

                string select = "select ag.t1,ag.t2, ag.t3, ag.t4,ag.t5, af.FileName,af.FileId  ";
              
                string Order = "ORDER BY ag.SortMethod, ag.SortDirection";//default pagination
                
                if (isRandom)
                {
                    Order = "ORDER BY NEWID()";//Random!!!
                }

                // The key holds only the portal and gallery, so a cached set keeps the rows as
                // they were when filled. A video whose DatePosted passes later shows up only after
                // that entry is replaced.
                string cacheKey = string.Format("GalleryVideos_{0}_{1}", PortalID, GalleryID);

                if (!isRandom)
                {
                    // The lookup runs inside the using block, so a hit still creates and disposes
                    // a connection without querying.
                    ds = (DataSet)DotNetNuke.Common.Utilities.DataCache.GetCache(cacheKey);

                    if (ds != null)
                    {
                        return ds;
                    }
                    else
                    {
                        ds = new DataSet();
                    }

                }

                string sqlCmd = select + " from " + ConnectionManager.GetObjectQualifier() + "pvin_articlegallery" + " ag "
                    + " inner join  " + "Files af  on ag.t5 = af.FileID"
                    + " where ag.GalleryID=@GalleryID AND ag.t3=@imgsType AND ag.t4=@videoType AND ag.IsApproved = 1 AND ag.DatePosted <= @PostedDate " + Order;

                SqlCommand cmd = new SqlCommand(sqlCmd, conn);

                // Add Parameters to SPROC
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                cmd.Parameters.Add("@imgsType", SqlDbType.NVarChar, 30).Value = imgsType;
                cmd.Parameters.Add("@videoType", SqlDbType.NVarChar, 30).Value = videoType;
                cmd.Parameters.Add("@PostedDate", SqlDbType.DateTime).Value = DateTime.Now;
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                da.Fill(ds, "FLV");

                if (!isRandom)
                {
                    // The set is cached after Fill succeeds, still inside the using block; an
                    // exception skips both the caching and the return.
                    CacheController.SetCache(cacheKey, ds);
                }
            }
            return ds;
        }

        /// <summary>
        /// Returns FLV videos and images that are approved, either shuffled or in stored
        /// sort-column order. There is no DatePosted filter here, unlike
        /// GetRandomVideosFromGallery.
        /// </summary>
        public static DataSet GetRandomVideosAndImagesFromGallery(int PortalID, int GalleryID, bool isRandom)
        {
            DataSet ds = new DataSet();
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                string imgsType = "VID";//getnewimagetype
                string videoType = "FLV";//, getflvvideotype
                string imageType = "IMG";
                string select = "select ag.t1,ag.t2, ag.t3, ag.t4,ag.t5, af.FileName,af.FileId  ";

                string Order = "ORDER BY ag.SortMethod, ag.SortDirection";//default pagination

                if (isRandom)
                {
                    Order = "ORDER BY NEWID()";//Random!!!
                }

                // The prefix differs from the video-only key, so the two result shapes for the
                // same gallery never overwrite each other.
                string cacheKey = string.Format("GalleryVideosAndImages_{0}_{1}", PortalID, GalleryID);

                if (!isRandom)
                {
                    ds = (DataSet)DotNetNuke.Common.Utilities.DataCache.GetCache(cacheKey);

                    if (ds != null)
                    {
                        return ds;
                    }
                    else
                    {
                        ds = new DataSet();
                    }

                }

                // The parentheses make IsApproved = 1 apply to both the video branch and the image
                // branch of the OR.
                string sqlCmd = select + " from " + ConnectionManager.GetObjectQualifier() + "pvin_articlegallery" + " ag "
                    + " inner join  " + "Files af  on ag.t5 = af.FileID"
                    + " where (ag.GalleryID=@GalleryID AND ag.t3=@imgsType AND ag.t4=@videoType  OR ag.GalleryID=@GalleryID AND ag.t3=@imageType) AND ag.IsApproved = 1 " + Order;

                SqlCommand cmd = new SqlCommand(sqlCmd, conn);

                // Add Parameters to SPROC
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                cmd.Parameters.Add("@imgsType", SqlDbType.NVarChar, 30).Value = imgsType;
                cmd.Parameters.Add("@videoType", SqlDbType.NVarChar, 30).Value = videoType;
                cmd.Parameters.Add("@imageType", SqlDbType.NVarChar, 30).Value = imageType;
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                // Rows of both types land in the single "FLV" table, distinguishable by t3.
                da.Fill(ds, "FLV");

                if (!isRandom)
                {
                    CacheController.SetCache(cacheKey, ds);
                }
            }
            return ds;
        }

        /// <summary>
        /// Reads approved, already-posted FLV entries from the entries table, filtered by its
        /// imageType and videoType columns. Each row gets culture captions and a TotalRows count of
        /// all matching entries.
        /// </summary>
        public static DataSet GetRandomVideosFromGallerySorting(int PortalID, int GalleryID, bool isRandom, string SortMethod, string SortType, string localCode)
        {
            DataSet ds = new DataSet();

            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                string imgsType = "VID";//getnewimagetype
                string videoType = "FLV";//, getflvvideotype
                string sortExpression = SafeSortExpression(SortMethod);
                // Without a usable sort expression the newest entries come first.
                string Order = String.IsNullOrEmpty(sortExpression) ? "ORDER BY ae.DatePosted desc" : "ORDER BY " + sortExpression + " " + SafeSortDirection(SortType);//default pagination
                string tablePrefix = ConnectionManager.GetObjectQualifier();

                if (isRandom)
                {
                    Order = "ORDER BY NEWID()";//Random!!!
                }

                // A null localCode formats as an empty segment in the key, while the raw
                // SortMethod and SortType keep differently written sorts in separate entries.
                string cacheKey = string.Format("GalleryVideosSorting_{0}_{1}_{2}_{3}_{4}", PortalID, GalleryID, SortMethod, SortType,  localCode);

                if (!isRandom)
                {
                    ds = (DataSet)DotNetNuke.Common.Utilities.DataCache.GetCache(cacheKey);

                    if (ds != null)
                    {
                        return ds;
                    }
                    else
                    {
                        ds = new DataSet();
                    }

                }

                // The derived table t2 yields one row holding the count of matching entries, and
                // ON 1 = 1 attaches it to every matching ItemUID in temp. Joining temp therefore
                // keeps only matching entries and adds the same TotalRows to each. Example: a
                // gallery with three approved, posted FLV videos returns three rows, each with
                // TotalRows 3.
                string sqlCmd = " select ae.imagePath,f.FileName, ac.ImageTitle,ac.ImageDescription,ae.*,"
                + "  temp.TotalRows "
                + " FROM   " + tablePrefix + "pvin_articlegalleryentries ae "
                + " left join  " + tablePrefix + "pvin_articlegalleryentriescp ac  on ae.ItemUID = ac.ItemUID  AND ac.CultureCode=@localCode"

                + " inner join " + "Files f  ON ae.ItemUID = f.FileId "

                + " INNER JOIN (SELECT  " + "pvin_articlegalleryentries.ItemUID , TotalRows "
                + "     FROM    " + "pvin_articlegalleryentries "
                + "    INNER JOIN "
                + "    (SELECT COUNT(ItemUID) AS TotalRows "
                + "      FROM    " + "pvin_articlegalleryentries t1 "

                + "        where t1.GalleryID=@GalleryID AND t1.imageType=@imgsType AND t1.videoType=@videoType AND t1.IsApproved = 1 AND t1.DatePosted <= @PostedDate "
                + "      ) as t2 ON 1 = 1"


                + " where " + "pvin_articlegalleryentries.GalleryID=@GalleryID AND " + "pvin_articlegalleryentries.imageType=@imgsType AND " + "pvin_articlegalleryentries.videoType=@videoType AND IsApproved = 1 AND " + "pvin_articlegalleryentries.DatePosted <= @PostedDate "
                + " ) as temp ON ae.ItemUID = temp.ItemUID "




                + " where ae.GalleryID=@GalleryID AND ae.imageType=@imgsType AND ae.videoType=@videoType AND ae.IsApproved = 1 AND ae.DatePosted <= @PostedDate " + Order;

                SqlCommand cmd = new SqlCommand(sqlCmd, conn);

                // Add Parameters to SPROC
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                cmd.Parameters.Add("@imgsType", SqlDbType.NVarChar, 30).Value = imgsType;
                cmd.Parameters.Add("@videoType", SqlDbType.NVarChar, 30).Value = videoType;
                // A single bound value serves every DatePosted comparison, so the count and the
                // outer filter use the same cut-off moment.
                cmd.Parameters.Add("@PostedDate", SqlDbType.DateTime).Value = DateTime.Now;
                cmd.Parameters.Add("@localCode", SqlDbType.NVarChar, 20).Value = localCode;


                SqlDataAdapter da = new SqlDataAdapter(cmd);
                da.Fill(ds, "FLV");

                if (!isRandom)
                {
                    CacheController.SetCache(cacheKey, ds);
                }
            }
            return ds;
        }
        #endregion

        // keeps only column names (optionally qualified, each optionally followed by ASC or DESC) and lists of them
        private static string SafeSortExpression(string value)
        {
            // Null or empty input is returned unchanged, and callers treat it as "no sort".
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            List<string> columns = new List<string>();
            // Each comma-separated part is trimmed and kept only if it fits the pattern; any other
            // part is dropped without error. The pattern allows one or more dot-separated names,
            // each made of letters, digits and underscores or wrapped in brackets that may also
            // contain spaces. A name may be followed by whitespace and ASC or DESC in any case.
            foreach (string part in value.Split(','))
            {
                string item = part.Trim();
                if (Regex.IsMatch(item, @"^(\[[A-Za-z0-9_ ]+\]|[A-Za-z0-9_]+)(\.(\[[A-Za-z0-9_ ]+\]|[A-Za-z0-9_]+))*(\s+(ASC|DESC))?$", RegexOptions.IgnoreCase))
                {
                    // Collapses the whitespace before the direction to a single space and keeps
                    // the word's case. For example, "ag.[Sort Order]   desc" becomes "ag.[Sort
                    // Order] desc".
                    columns.Add(Regex.Replace(item, @"\s+(ASC|DESC)$", " $1", RegexOptions.IgnoreCase));
                }
            }
            // Kept parts are joined with ", ". For example, "t1, x;y, t2 ASC" becomes "t1, t2
            // ASC". If no part passes, the result is "".
            return string.Join(", ", columns);
        }

        // accepts only ASC or DESC
        private static string SafeSortDirection(string value)
        {
            // Null is passed back as null, which string concatenation in the callers treats as
            // empty.
            if (value == null)
            {
                return value;
            }
            string trimmed = value.Trim();
            // The comparison ignores case, but the trimmed text is returned as typed, so " desc "
            // gives "desc".
            if (trimmed.Equals("ASC", StringComparison.OrdinalIgnoreCase) || trimmed.Equals("DESC", StringComparison.OrdinalIgnoreCase))
            {
                return trimmed;
            }
            // Any other value, including an empty or blank string, yields "", so no direction is
            // added.
            return "";
        }
    }
}
