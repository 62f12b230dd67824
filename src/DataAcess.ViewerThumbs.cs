/*
 * Reads and writes two tables through ADO.NET: the viewer thumbnail settings table and the table
 * linking galleries to articles. Every method gets a connection from ConnectionManager inside a
 * using block, builds the table name by putting the object qualifier in front of it, and passes
 * each caller value as a typed parameter rather than as text in the SQL. The insert variants
 * differ only in which optional columns they fill. The update methods each set one column, keyed
 * by module, gallery or picture, and the integration methods read, list and delete gallery-article
 * links. No method keeps state between calls, so they need no particular call order.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web.Security;
using System.Web;
using System.Web.Caching;
using DotNetNuke;
using DotNetNuke.Security;
using DotNetNuke.Services.Localization;

namespace LanraVex.Modules.LanraVexGallery {
    public partial class DataAcess {

        /// <summary>
        /// Inserts one settings row with the eleven base columns and returns the count from
        /// ExecuteNonQuery, which is 1 when the row goes in. CategoryID, AllNested and GrayScale
        /// are left out of the column list, so this statement does not set them.
        /// </summary>
        public static int InsertViewerThumbData(int ModuleID, int GalleryID, string ViewType, int Width, int Height, int PictureW, int PictureH, string ViewerMode, bool CropVertical, bool SmartCrop, int JpegQuality) {
            int results = 0;
            // ExecuteNonQuery needs a connection that is already open, so the connection handed
            // back here must be open before the command runs. The using block closes it when the
            // method ends, even if the insert throws.
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection()) {
                // Only the object qualifier is joined into the SQL text. Every value goes through
                // the parameters added below, so a quote inside ViewType or ViewerMode cannot
                // change the statement.
                SqlCommand myCommand = new SqlCommand("INSERT INTO " + ConnectionManager.GetObjectQualifier() + "ed_lanraVexgallery_viewerthumbs (ModuleID, GalleryID, ViewType, Width, Height, PictureW, PictureH, ViewerMode, CropVertical, SmartCrop, JpegQuality) VALUES (@ModuleID, @GalleryID, @ViewType, @Width, @Height, @PictureW, @PictureH, @ViewerMode, @CropVertical, @SmartCrop, @JpegQuality)", myConnection);
                myCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                myCommand.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                // The size on a string parameter caps what is sent. For example, a 25-character
                // ViewType reaches the server as its first 20 characters, and the same holds for
                // ViewerMode, which is capped at 30.
                myCommand.Parameters.Add("@ViewType", SqlDbType.NVarChar, 20).Value = ViewType;
                myCommand.Parameters.Add("@Width", SqlDbType.Int).Value = Width;
                myCommand.Parameters.Add("@Height", SqlDbType.Int).Value = Height;
                myCommand.Parameters.Add("@PictureW", SqlDbType.Int).Value = PictureW;
                myCommand.Parameters.Add("@PictureH", SqlDbType.Int).Value = PictureH;
                myCommand.Parameters.Add("@ViewerMode", SqlDbType.NVarChar, 30).Value = ViewerMode;
                myCommand.Parameters.Add("@CropVertical", SqlDbType.Bit).Value = CropVertical;
                myCommand.Parameters.Add("@SmartCrop", SqlDbType.Bit).Value = SmartCrop;
                myCommand.Parameters.Add("@JpegQuality", SqlDbType.Int).Value = JpegQuality;
                // A failed insert, such as a constraint violation, throws here instead of
                // returning 0, so callers see 0 only if the statement does not throw.
                results = myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            return results;
        }



        /// <summary>
        /// Uses the same eleven columns as InsertViewerThumbData and adds CategoryID and AllNested.
        /// GrayScale is still not set.
        /// </summary>
        public static void InsertViewerThumbDataPortfolioPro(int ModuleID, int GalleryID, string ViewType, int Width, int Height, int PictureW, int PictureH, string ViewerMode, bool CropVertical, bool SmartCrop, int JpegQuality, int CategoryID, bool AllNested) {
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection()) {
                SqlCommand myCommand = new SqlCommand("INSERT INTO " + ConnectionManager.GetObjectQualifier() + "ed_lanraVexgallery_viewerthumbs (ModuleID, GalleryID, ViewType, Width, Height, PictureW, PictureH, ViewerMode, CropVertical, SmartCrop, JpegQuality, CategoryID, AllNested) VALUES (@ModuleID, @GalleryID, @ViewType, @Width, @Height, @PictureW, @PictureH, @ViewerMode, @CropVertical, @SmartCrop, @JpegQuality, @CategoryID, @AllNested)", myConnection);
                myCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                myCommand.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                myCommand.Parameters.Add("@ViewType", SqlDbType.NVarChar, 20).Value = ViewType;
                myCommand.Parameters.Add("@Width", SqlDbType.Int).Value = Width;
                myCommand.Parameters.Add("@Height", SqlDbType.Int).Value = Height;
                myCommand.Parameters.Add("@PictureW", SqlDbType.Int).Value = PictureW;
                myCommand.Parameters.Add("@PictureH", SqlDbType.Int).Value = PictureH;
                myCommand.Parameters.Add("@ViewerMode", SqlDbType.NVarChar, 30).Value = ViewerMode;
                myCommand.Parameters.Add("@CropVertical", SqlDbType.Bit).Value = CropVertical;
                myCommand.Parameters.Add("@SmartCrop", SqlDbType.Bit).Value = SmartCrop;
                myCommand.Parameters.Add("@JpegQuality", SqlDbType.Int).Value = JpegQuality;
                myCommand.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                myCommand.Parameters.Add("@AllNested", SqlDbType.Bit).Value = AllNested;
                // The affected-row count is thrown away, so callers of this variant cannot check
                // whether the row went in. A failure still reaches them as an exception.
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
        }

        /// <summary>
        /// Fills the eleven base columns plus GrayScale. CategoryID and AllNested are not in the
        /// column list.
        /// </summary>
        public static int InsertViewerThumbDataGrayScale(int ModuleID, int GalleryID, string ViewType, int Width, int Height, int PictureW, int PictureH, string ViewerMode, bool CropVertical, bool SmartCrop, int GrayScale, int JpegQuality) {
            int results = 0;
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection()) {
                SqlCommand myCommand = new SqlCommand("INSERT INTO " + ConnectionManager.GetObjectQualifier() + "ed_lanraVexgallery_viewerthumbs (ModuleID, GalleryID, ViewType, Width, Height, PictureW, PictureH, ViewerMode, CropVertical, SmartCrop, GrayScale, JpegQuality) VALUES (@ModuleID, @GalleryID, @ViewType, @Width, @Height, @PictureW, @PictureH, @ViewerMode, @CropVertical, @SmartCrop, @GrayScale, @JpegQuality)", myConnection);
                myCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                myCommand.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                myCommand.Parameters.Add("@ViewType", SqlDbType.NVarChar, 20).Value = ViewType;
                myCommand.Parameters.Add("@Width", SqlDbType.Int).Value = Width;
                myCommand.Parameters.Add("@Height", SqlDbType.Int).Value = Height;
                myCommand.Parameters.Add("@PictureW", SqlDbType.Int).Value = PictureW;
                myCommand.Parameters.Add("@PictureH", SqlDbType.Int).Value = PictureH;
                myCommand.Parameters.Add("@ViewerMode", SqlDbType.NVarChar, 30).Value = ViewerMode;
                myCommand.Parameters.Add("@CropVertical", SqlDbType.Bit).Value = CropVertical;
                myCommand.Parameters.Add("@SmartCrop", SqlDbType.Bit).Value = SmartCrop;
                myCommand.Parameters.Add("@GrayScale", SqlDbType.Bit).Value = GrayScale;
                myCommand.Parameters.Add("@JpegQuality", SqlDbType.Int).Value = JpegQuality;
                results = myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            return results;
        }

        /// <summary>
        /// Fills the base columns plus CategoryID and AllNested, but leaves out JpegQuality. That
        /// makes it the only insert variant here that does not set JpegQuality.
        /// </summary>
        public static int InsertViewerThumbDataWithCatInfo(int ModuleID, int GalleryID, string ViewType, int Width, int Height, int PictureW, int PictureH, string ViewerMode, bool CropVertical, bool SmartCrop, int CategoryID, int AllNested) {
            int results = 0;
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection()) {
                SqlCommand myCommand = new SqlCommand("INSERT INTO " + ConnectionManager.GetObjectQualifier() + "ed_lanraVexgallery_viewerthumbs (ModuleID, GalleryID, ViewType, Width, Height, PictureW, PictureH, ViewerMode, CropVertical, SmartCrop, CategoryID, AllNested) VALUES (@ModuleID, @GalleryID, @ViewType, @Width, @Height, @PictureW, @PictureH, @ViewerMode, @CropVertical, @SmartCrop, @CategoryID, @AllNested)", myConnection);
                myCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                myCommand.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                myCommand.Parameters.Add("@ViewType", SqlDbType.NVarChar, 20).Value = ViewType;
                myCommand.Parameters.Add("@Width", SqlDbType.Int).Value = Width;
                myCommand.Parameters.Add("@Height", SqlDbType.Int).Value = Height;
                myCommand.Parameters.Add("@PictureW", SqlDbType.Int).Value = PictureW;
                myCommand.Parameters.Add("@PictureH", SqlDbType.Int).Value = PictureH;
                myCommand.Parameters.Add("@ViewerMode", SqlDbType.NVarChar, 30).Value = ViewerMode;
                myCommand.Parameters.Add("@CropVertical", SqlDbType.Bit).Value = CropVertical;
                myCommand.Parameters.Add("@SmartCrop", SqlDbType.Bit).Value = SmartCrop;
                myCommand.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                myCommand.Parameters.Add("@AllNested", SqlDbType.Bit).Value = AllNested;
                results = myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            return results;
        }

        /// <summary>
        /// Fills all fourteen columns the insert variants use, so it is a superset of every other
        /// insert in this class.
        /// </summary>
        public static int InsertViewerThumbDataWithCatInfoGrayScale(int ModuleID, int GalleryID, string ViewType, int Width, int Height, int PictureW, int PictureH, string ViewerMode, bool CropVertical, bool SmartCrop, int CategoryID, int AllNested, int GrayScale, int JpegQuality) {
            int results = 0;
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection()) {
                SqlCommand myCommand = new SqlCommand("INSERT INTO " + ConnectionManager.GetObjectQualifier() + "ed_lanraVexgallery_viewerthumbs (ModuleID, GalleryID, ViewType, Width, Height, PictureW, PictureH, ViewerMode, CropVertical, SmartCrop, CategoryID, AllNested, GrayScale, JpegQuality) VALUES (@ModuleID, @GalleryID, @ViewType, @Width, @Height, @PictureW, @PictureH, @ViewerMode, @CropVertical, @SmartCrop, @CategoryID, @AllNested, @GrayScale, @JpegQuality)", myConnection);
                myCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                myCommand.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                myCommand.Parameters.Add("@ViewType", SqlDbType.NVarChar, 20).Value = ViewType;
                myCommand.Parameters.Add("@Width", SqlDbType.Int).Value = Width;
                myCommand.Parameters.Add("@Height", SqlDbType.Int).Value = Height;
                myCommand.Parameters.Add("@PictureW", SqlDbType.Int).Value = PictureW;
                myCommand.Parameters.Add("@PictureH", SqlDbType.Int).Value = PictureH;
                myCommand.Parameters.Add("@ViewerMode", SqlDbType.NVarChar, 30).Value = ViewerMode;
                myCommand.Parameters.Add("@CropVertical", SqlDbType.Bit).Value = CropVertical;
                myCommand.Parameters.Add("@SmartCrop", SqlDbType.Bit).Value = SmartCrop;
                myCommand.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                myCommand.Parameters.Add("@AllNested", SqlDbType.Bit).Value = AllNested;
                myCommand.Parameters.Add("@GrayScale", SqlDbType.Bit).Value = GrayScale;
                myCommand.Parameters.Add("@JpegQuality", SqlDbType.Int).Value = JpegQuality;
                results = myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            return results;
        }

        /// <summary>
        /// Sets GallerificRandom on every fullscreen row of the module and returns how many rows
        /// changed. Rows of other view types keep their value, and the count is 0 when the module
        /// has no fullscreen row.
        /// </summary>
        public static int UpdateGallerificViewerThumbData(int ModuleID, string GallerificRandom) {
            int results = 0;
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection()) {
                // The view type is written into the SQL as a literal, not a parameter, so this
                // statement can only ever touch fullscreen rows.
                SqlCommand myCommand = new SqlCommand("UPDATE " + ConnectionManager.GetObjectQualifier() + "ed_lanraVexgallery_viewerthumbs SET GallerificRandom=@GallerificRandom WHERE ModuleID=@ModuleID AND ViewType='fullscreen'", myConnection);
                myCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                myCommand.Parameters.Add("@GallerificRandom", SqlDbType.NVarChar, 30).Value = GallerificRandom;
                results = myCommand.ExecuteNonQuery();
            }
            return results;
        }

        /// <summary>
        /// Moves every settings row of the gallery to the new category, whatever its module or view
        /// type. For example, if a gallery has three rows spread over two modules, it returns 3 and
        /// all three rows now carry the new CategoryID.
        /// </summary>
        public static int UpdateViewerThumbDataCategoryID(int GalleryID, int CategoryID) {
            int results = 0;
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection()) {
                SqlCommand myCommand = new SqlCommand("UPDATE " + ConnectionManager.GetObjectQualifier() + "ed_lanraVexgallery_viewerthumbs SET CategoryID=@CategoryID WHERE GalleryID=@GalleryID", myConnection);
                myCommand.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                myCommand.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                results = myCommand.ExecuteNonQuery();
            }
            return results;
        }

        /// <summary>
        /// Stores the thumbnail path only on the picture's fullscreen row. Rows of other view types
        /// for the same PictureID stay as they are, and the method returns 0 if the picture has no
        /// fullscreen row.
        /// </summary>
        public static int UpdateViewerThumb(int PictureID, string ViewerThumb) {
            int results = 0;
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection()) {
                SqlCommand myCommand = new SqlCommand("UPDATE " + ConnectionManager.GetObjectQualifier() + "ed_lanraVexgallery_viewerthumbs SET ViewerThumb=@ViewerThumb WHERE ViewType='fullscreen' AND PictureID=@PictureID", myConnection);
                // Paths longer than 250 characters are cut to 250 before they reach the server.
                myCommand.Parameters.Add("@ViewerThumb", SqlDbType.NVarChar, 250).Value = ViewerThumb;
                myCommand.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                results = myCommand.ExecuteNonQuery();
            }
            return results;
        }

        /// <summary>
        /// Unlike UpdateViewerThumb, this has no ViewType filter, so it writes ShortEmbedUrl into
        /// SSTBMainImage on every row carrying this PictureID and returns how many there were.
        /// </summary>
        public static int UpdateSSTBMainImage(int PictureID, string ShortEmbedUrl) {
            int results = 0;
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection()) {
                SqlCommand myCommand = new SqlCommand("UPDATE " + ConnectionManager.GetObjectQualifier() + "ed_lanraVexgallery_viewerthumbs SET SSTBMainImage=@SSTBMainImage WHERE PictureID=@PictureID", myConnection);
                myCommand.Parameters.Add("@SSTBMainImage", SqlDbType.NVarChar, 250).Value = ShortEmbedUrl;
                myCommand.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                results = myCommand.ExecuteNonQuery();
            }
            return results;
        }

        public static int UpdateSSTBMainImageChameleonGallery(int PictureID, string ShortEmbedUrl) {
            int results = 0;
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection()) {
                SqlCommand myCommand = new SqlCommand("UPDATE " + ConnectionManager.GetObjectQualifier() + "ed_lanraVexgallery_viewerthumbs SET SSTBMainImageChameleonGallery=@SSTBMainImage WHERE PictureID=@PictureID", myConnection);
                myCommand.Parameters.Add("@SSTBMainImage", SqlDbType.NVarChar, 250).Value = ShortEmbedUrl;
                myCommand.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                results = myCommand.ExecuteNonQuery();
            }
            return results;
        }

        /// <summary>
        /// Writes GallerificThumb into GallerificMainImage on every row for the picture, of any
        /// view type, and returns the number of rows changed.
        /// </summary>
        public static int UpdateGallerificMainImage(int PictureID, string GallerificThumb) {
            int results = 0;
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection()) {
                SqlCommand myCommand = new SqlCommand("UPDATE " + ConnectionManager.GetObjectQualifier() + "ed_lanraVexgallery_viewerthumbs SET GallerificMainImage=@GallerificMainImage WHERE PictureID=@PictureID", myConnection);
                myCommand.Parameters.Add("@GallerificMainImage", SqlDbType.NVarChar, 250).Value = GallerificThumb;
                myCommand.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                results = myCommand.ExecuteNonQuery();
            }
            return results;
        }

        /// <summary>
        /// Returns the GalleryID of every link matching the portal, module and article. The DataSet
        /// always holds a table named ed_lanraVexgallery_galleryarticles, and that table is empty
        /// when nothing matches. Callers look the table up by that name, so the name passed to Fill
        /// must stay as it is.
        /// </summary>
        public static DataSet GetIntegration(int PortalID, int ModuleID, int ArticleID) {
            DataSet ds = new DataSet();
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection()) {
                // The same article can be linked more than once under a portal and module, so the
                // table may hold several GalleryID rows. They are in no particular order because
                // the query has no ORDER BY.
                string strSQL = "SELECT GalleryID FROM " + ConnectionManager.GetObjectQualifier() + "ed_lanraVexgallery_galleryarticles WHERE PortalID=@PortalID AND ModuleID=@ModuleID AND ArticleID=@ArticleID";
                SqlCommand myCommand = new SqlCommand(strSQL, myConnection);
                myCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                myCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                myCommand.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                SqlDataAdapter myAdapter = new SqlDataAdapter(myCommand);
                myAdapter.Fill(ds, "ed_lanraVexgallery_galleryarticles");
            }
            return ds;
        }

        /// <summary>
        /// Returns the GalleryID of the article's earliest link as text. Unlike GetIntegration, it
        /// does not filter by PortalID. It returns an empty string when there is no link.
        /// </summary>
        public static string SelectArticleIntegrationGallery(int ArticleID, int ModuleID) {
            string returnValue = "";
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection()) {
                // ExecuteScalar reads only the first column of the first row, and ORDER BY EntryID
                // picks that row. For example, with links EntryID 4 to GalleryID 9 and EntryID 7
                // to GalleryID 2, the method returns "9".
                SqlCommand myCommand = new SqlCommand("SELECT GalleryID FROM " + ConnectionManager.GetObjectQualifier() + "ed_lanraVexgallery_galleryarticles WHERE ArticleID=@ArticleID AND ModuleID=@ModuleID ORDER BY EntryID", myConnection);
                myCommand.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                myCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                object obj = myCommand.ExecuteScalar();
                // ExecuteScalar gives null when no row matches, which leaves returnValue at its
                // empty default. A NULL GalleryID comes back as DBNull, and Convert.ToString turns
                // that into an empty string as well, so callers cannot tell the two cases apart.
                if (obj != null) {
                    returnValue = Convert.ToString(obj);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Lists every link for the portal and module across all articles, with all columns,
        /// including EntryID, the key DeleteIntegration expects. The table gets the same name as in
        /// GetIntegration and is empty when nothing matches.
        /// </summary>
        public static DataSet GetAllIntegration(int PortalID, int ModuleID) {
            DataSet ds = new DataSet();
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection()) {
                string strSQL = "SELECT * FROM " + ConnectionManager.GetObjectQualifier() + "ed_lanraVexgallery_galleryarticles WHERE PortalID=@PortalID AND ModuleID=@ModuleID";
                SqlCommand myCommand = new SqlCommand(strSQL, myConnection);
                myCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                myCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                SqlDataAdapter myAdapter = new SqlDataAdapter(myCommand);
                myAdapter.Fill(ds, "ed_lanraVexgallery_galleryarticles");
            }
            return ds;
        }

        /// <summary>
        /// Removes the one link with this EntryID and reports nothing back. An EntryID that matches
        /// no row deletes nothing and raises no error.
        /// </summary>
        public static void DeleteIntegration(int EntryID) {
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection()) {
                SqlCommand myCommand = new SqlCommand("DELETE FROM " + ConnectionManager.GetObjectQualifier() + "ed_lanraVexgallery_galleryarticles WHERE EntryID=@EntryID", myConnection);
                myCommand.Parameters.Add("@EntryID", SqlDbType.Int).Value = EntryID;
                myCommand.ExecuteNonQuery();
            }
        }

    }

}
