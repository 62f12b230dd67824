/*
 * Reads single fields and small result sets from the gallery tables and from the host's Modules
 * and TabModules tables, and runs a few deletes and inserts. Each query gets its own connection
 * from ConnectionManager.GetDBConnection inside a using block, prefixes
 * ConnectionManager.GetObjectQualifier() to every table name, and passes caller-supplied values as
 * typed SqlParameters. The scalar lookups start from 0 or an empty string and keep that default
 * when ExecuteScalar finds no row, so a caller cannot tell a missing row from a stored zero or
 * empty value. The DataSet readers each fill one named table. SelectPortalIDForModule and
 * SelectModuleTitleForModule first call SelectModDefIDForModule, and DeleteCategory calls
 * GetCatGalleries before it decides whether to delete.
 */
#region Using Statements

using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;

#endregion

namespace LanraVex.Modules.LanraVexGallery
{
 public partial class DataAcess
    {

        #region Public Methods


        /// <summary>
        /// Returns the VideoGalleryId of the picture row, the same column
        /// GetModuleThumbyByGalleryID filters on to list a gallery's pictures, or 0 when no row has
        /// this PictureID. The query is identical to SelectGallery's, so both give the same answer
        /// for any id.
        /// </summary>
        public static Int32 SelectImageGallery(Int32 PictureID) {
           Int32 tempReturnValue = 0;

            // ExecuteScalar needs an open connection, so this relies on GetDBConnection returning
            // one that is already opened. The using block closes and disposes it even when the
            // query throws.
            using (SqlConnection dbConnection = ConnectionManager.GetDBConnection()) {
                SqlCommand dbCommand = new SqlCommand("select VideoGalleryId from " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPictures where PictureID = @PictureID", dbConnection);
                dbCommand.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                // ExecuteScalar yields the first column of the first row, or null when the query
                // returns no row at all.
                object obj = dbCommand.ExecuteScalar();
                if (obj != null) {
                    tempReturnValue = Convert.ToInt32(obj);
                }
            }
            return tempReturnValue;
        }


        /// <summary>
        /// Returns the Approved column in its string form without parsing it, so callers compare
        /// text. An unknown PictureID gives "".
        /// </summary>
        public static String SelectMediaApproved(Int32 PictureID) {
            String tempReturnValue = "";

            using (SqlConnection dbConnection = ConnectionManager.GetDBConnection()) {
                SqlCommand dbCommand = new SqlCommand("select Approved from " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPictures where PictureID = @PictureID", dbConnection);
                dbCommand.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                object obj = dbCommand.ExecuteScalar();
                if (obj != null) {
                    // A NULL column comes back from ExecuteScalar as DBNull rather than null, and
                    // Convert.ToString turns DBNull into "". A NULL value and a missing row
                    // therefore both end as "".
                    tempReturnValue = Convert.ToString(obj);
                }
            }
            return tempReturnValue;
        }

        /// <summary>
        /// Returns the picture's ImagePath column as text, or "" when the PictureID has no row or
        /// the column is NULL.
        /// </summary>
        public static String SelectImagePath(Int32 PictureID) {
            String tempReturnValue = "";

            using (SqlConnection dbConnection = ConnectionManager.GetDBConnection()) {
                SqlCommand dbCommand = new SqlCommand("select ImagePath from " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPictures where PictureID = @PictureID", dbConnection);
                dbCommand.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                object obj = dbCommand.ExecuteScalar();
                if (obj != null) {
                    tempReturnValue = Convert.ToString(obj);
                }
            }
            return tempReturnValue;
        }

        /// <summary>
        /// Returns the ThumbPath column for the picture. This is the same column
        /// GetModuleThumbyByGalleryID lists for a whole gallery.
        /// </summary>
        public static String SelectThumbPath(Int32 PictureID) {
            String tempReturnValue = "";

            using (SqlConnection dbConnection = ConnectionManager.GetDBConnection()) {
                SqlCommand dbCommand = new SqlCommand("select ThumbPath from " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPictures where PictureID = @PictureID", dbConnection);
                dbCommand.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                object obj = dbCommand.ExecuteScalar();
                if (obj != null) {
                    tempReturnValue = Convert.ToString(obj);
                }
            }
            return tempReturnValue;
        }

        /// <summary>
        /// Returns the ViewerThumb column, a separate column from ThumbPath. Unknown ids give "".
        /// </summary>
        public static String SelectViewerThumb(Int32 PictureID) {
            String tempReturnValue = "";

            using (SqlConnection dbConnection = ConnectionManager.GetDBConnection()) {
                SqlCommand dbCommand = new SqlCommand("select ViewerThumb from " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPictures where PictureID = @PictureID", dbConnection);
                dbCommand.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                object obj = dbCommand.ExecuteScalar();
                if (obj != null) {
                    tempReturnValue = Convert.ToString(obj);
                }
            }
            return tempReturnValue;
        }

        /// <summary>
        /// Returns MediaType as stored. GetModuleThumbyByGalleryID keeps only rows where this
        /// column equals 'normal'.
        /// </summary>
        public static String SelectMediaType(Int32 PictureID) {
            String tempReturnValue = "";

            using (SqlConnection dbConnection = ConnectionManager.GetDBConnection()) {
                SqlCommand dbCommand = new SqlCommand("select MediaType from " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPictures where PictureID = @PictureID", dbConnection);
                dbCommand.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                object obj = dbCommand.ExecuteScalar();
                if (obj != null) {
                    tempReturnValue = Convert.ToString(obj);
                }
            }
            return tempReturnValue;
        }

        /// <summary>
        /// Returns the picture's Title from the pictures table. It is unrelated to
        /// SelectGalleryName, which reads the gallery table.
        /// </summary>
        public static String SelectTitle(Int32 PictureID) {
            String tempReturnValue = "";

            using (SqlConnection dbConnection = ConnectionManager.GetDBConnection()) {
                SqlCommand dbCommand = new SqlCommand("select Title from " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPictures where PictureID = @PictureID", dbConnection);
                dbCommand.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                object obj = dbCommand.ExecuteScalar();
                if (obj != null) {
                    tempReturnValue = Convert.ToString(obj);
                }
            }
            return tempReturnValue;
        }

        /// <summary>
        /// Returns the ShortEmbedUrl column unchanged, or "" for an unknown id.
        /// </summary>
        public static String SelectShortEmbedUrl(Int32 PictureID) {
            String tempReturnValue = "";

            using (SqlConnection dbConnection = ConnectionManager.GetDBConnection()) {
                SqlCommand dbCommand = new SqlCommand("select ShortEmbedUrl from " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPictures where PictureID = @PictureID", dbConnection);
                dbCommand.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                object obj = dbCommand.ExecuteScalar();
                if (obj != null) {
                    tempReturnValue = Convert.ToString(obj);
                }
            }
            return tempReturnValue;
        }

        /// <summary>
        /// Reads Description from the pictures table. SelectGalleryDescription reads the column of
        /// the same name from LanraVexGallery instead.
        /// </summary>
        public static String SelectDescription(Int32 PictureID) {
            String tempReturnValue = "";

            using (SqlConnection dbConnection = ConnectionManager.GetDBConnection()) {
                SqlCommand dbCommand = new SqlCommand("select Description from " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPictures where PictureID = @PictureID", dbConnection);
                dbCommand.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                object obj = dbCommand.ExecuteScalar();
                if (obj != null) {
                    tempReturnValue = Convert.ToString(obj);
                }
            }
            return tempReturnValue;
        }

        /// <summary>
        /// Reads the ImagePath column, the same field SelectImagePath returns, so both give the
        /// same string for the same id.
        /// </summary>
        public static String SelectFileName(Int32 PictureID) {
            String tempReturnValue = "";

            using (SqlConnection dbConnection = ConnectionManager.GetDBConnection()) {
                SqlCommand dbCommand = new SqlCommand("select ImagePath from " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPictures where PictureID = @PictureID", dbConnection);
                dbCommand.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                object obj = dbCommand.ExecuteScalar();
                if (obj != null) {
                    tempReturnValue = Convert.ToString(obj);
                }
            }
            return tempReturnValue;
        }

        /// <summary>
        /// Returns the OriginalFile column, which is kept apart from ImagePath and ThumbPath.
        /// </summary>
        public static String SelectDownloadImage(Int32 PictureID) {
            String tempReturnValue = "";

            using (SqlConnection dbConnection = ConnectionManager.GetDBConnection()) {
                SqlCommand dbCommand = new SqlCommand("select OriginalFile from " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPictures where PictureID = @PictureID", dbConnection);
                dbCommand.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                object obj = dbCommand.ExecuteScalar();
                if (obj != null) {
                    tempReturnValue = Convert.ToString(obj); ;
                }
            }
            return tempReturnValue;
        }

        /// <summary>
        /// Returns the Info column as text, with "" for a missing row or a NULL value.
        /// </summary>
        public static String SelectInfo(Int32 PictureID) {
            String tempReturnValue = "";

            using (SqlConnection dbConnection = ConnectionManager.GetDBConnection()) {
                SqlCommand dbCommand = new SqlCommand("select Info from " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPictures where PictureID = @PictureID", dbConnection);
                dbCommand.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                object obj = dbCommand.ExecuteScalar();
                if (obj != null) {
                    tempReturnValue = Convert.ToString(obj); ;
                }
            }
            return tempReturnValue;
        }

        /// <summary>
        /// Same query and result as SelectImageGallery: the VideoGalleryId of the picture, or 0.
        /// </summary>
        public static Int32 SelectGallery(Int32 PictureID) {
            Int32 tempReturnValue = 0;

            using (SqlConnection dbConnection = ConnectionManager.GetDBConnection()) {
                SqlCommand dbCommand = new SqlCommand("select VideoGalleryId from " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPictures where PictureID = @PictureID", dbConnection);
                dbCommand.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                object obj = dbCommand.ExecuteScalar();
                if (obj != null) {
                    tempReturnValue = Convert.ToInt32(obj);
                }
            }
            return tempReturnValue;
        }

        /// <summary>
        /// Looks up the gallery row in LanraVexGallery and returns its SubjectId. This is the
        /// category key that the search readers join to LanraVexGalleryCat. Returns 0 when the
        /// gallery id is unknown.
        /// </summary>
        public static Int32 SelectGalleryCategory(Int32 GalleryId) {
            Int32 tempReturnValue = 0;

            using (SqlConnection dbConnection = ConnectionManager.GetDBConnection()) {
                SqlCommand dbCommand = new SqlCommand("select SubjectId from " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery where GalleryId = @GalleryId", dbConnection);
                dbCommand.Parameters.Add("@GalleryId", SqlDbType.Int).Value = GalleryId;
                object obj = dbCommand.ExecuteScalar();
                if (obj != null) {
                    tempReturnValue = Convert.ToInt32(obj);
                }
            }
            return tempReturnValue;
        }
        /// <summary>
        /// Takes no argument. It finds the ModuleDefID of the first Modules row whose FriendlyName
        /// is "ImageGallery" and returns 0 when none exists. The local named ModuleID holds that
        /// definition id. Without ORDER BY, TOP 1 takes whichever matching row the server returns
        /// first.
        /// </summary>
        public static Int32 SelectModDefIDForModule()
        {
            Int32 ModuleID=0;
            string friendlyname = "ImageGallery";
            using (SqlConnection dbConnection = ConnectionManager.GetDBConnection()) {
                SqlCommand dbCommand = new SqlCommand("SELECT top 1 ModuleDefID FROM " + ConnectionManager.GetObjectQualifier() + "Modules WHERE FriendlyName=@FriendlyName", dbConnection);               
                // The name is sent as NVarChar(128) rather than built into the SQL text.
                dbCommand.Parameters.Add("@FriendlyName", SqlDbType.NVarChar, 128).Value = friendlyname;             
                object obj = dbCommand.ExecuteScalar();
                if (obj != null) {
                    ModuleID= Convert.ToInt32(obj);
                }
            }
            return ModuleID;           
        }

        /// <summary>
        /// The module definition id is looked up first, so only Modules rows of that definition
        /// can match. If no row matches, 0 is returned.
        /// </summary>
        public static Int32 SelectPortalIDForModule(Int32 ModuleID)
        {
            Int32 portalID = 0;
            // This extra lookup runs on its own connection before the main query. If it returns 0,
            // the query below filters on ModuleDefID 0.
            Int32 modDefID = SelectModDefIDForModule();
            using (SqlConnection dbConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand dbCommand = new SqlCommand("SELECT top 1 PortalID FROM " + ConnectionManager.GetObjectQualifier() + "Modules WHERE ModuleID=@ModuleID AND ModuleDefID=@ModuleDefID", dbConnection);
                dbCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                dbCommand.Parameters.Add("@ModuleDefID", SqlDbType.Int).Value = modDefID;
                object obj = dbCommand.ExecuteScalar();
                if (obj != null)
                {
                    portalID = Convert.ToInt32(obj);
                }
            }
            return portalID;
        }

        /// <summary>
        /// Reads ModuleTitle from TabModules, restricted to the gallery definition id in the same
        /// way as SelectPortalIDForModule. A module placed on several tabs has several TabModules
        /// rows, and TOP 1 takes one of them. Returns "" when nothing matches.
        /// </summary>
        public static string SelectModuleTitleForModule(Int32 ModuleID)
        {
            string title = "";
            Int32 modDefID = SelectModDefIDForModule();
            using (SqlConnection dbConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand dbCommand = new SqlCommand("SELECT top 1 ModuleTitle FROM " + ConnectionManager.GetObjectQualifier() + "TabModules WHERE ModuleID=@ModuleID AND ModuleDefID=@ModuleDefID", dbConnection);
                dbCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                dbCommand.Parameters.Add("@ModuleDefID", SqlDbType.Int).Value = modDefID;
                object obj = dbCommand.ExecuteScalar();
                if (obj != null)
                {
                    title = Convert.ToString(obj);
                }
            }
            return title;
        }

        /// <summary>
        /// Finds a gallery by its exact name inside one category and returns its GalleryId, or 0 if
        /// none exists. Whether the name comparison ignores case depends on the Gallery column's
        /// collation. With duplicate names, the first row returned wins.
        /// </summary>
        public static Int32 SelectGalleryByNameAndCat(Int32 CategoryID, String GalleryName) {
            Int32 tempReturnValue = 0;

            using (SqlConnection dbConnection = ConnectionManager.GetDBConnection()) {
                SqlCommand dbCommand = new SqlCommand("select GalleryId from " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery where SubjectId = @SubjectId and Gallery = @Gallery", dbConnection);
                dbCommand.Parameters.Add("@SubjectId", SqlDbType.Int).Value = CategoryID;
                // Because the parameter size is 500, a longer GalleryName is cut to 500 characters
                // before it is compared.
                dbCommand.Parameters.Add("@Gallery", SqlDbType.NVarChar, 500).Value = GalleryName;
                object obj = dbCommand.ExecuteScalar();
                if (obj != null) {
                    tempReturnValue = Convert.ToInt32(obj);
                }
            }
            return tempReturnValue;
        }

        /// <summary>
        /// Returns the Gallery name column for the id. obj.ToString() on DBNull gives "", so a NULL
        /// name also ends as "".
        /// </summary>
        public static String SelectGalleryName(Int32 GalleryID) {
            String gal = "";

            using (SqlConnection dbConnection = ConnectionManager.GetDBConnection()) {
                SqlCommand dbCommand = new SqlCommand("select Gallery from " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery where GalleryId = @GalleryId", dbConnection);
                dbCommand.Parameters.Add("@GalleryId", SqlDbType.Int).Value = GalleryID;
                object obj = dbCommand.ExecuteScalar();
                if (obj != null) {
                    gal=obj.ToString();
                }
            }
            return gal;
        }


        /// <summary>
        /// Same pattern as SelectGalleryName, reading the gallery's Description column instead.
        /// </summary>
        public static String SelectGalleryDescription(Int32 GalleryID) {
            String gal = "";

            using (SqlConnection dbConnection = ConnectionManager.GetDBConnection()) {
                SqlCommand dbCommand = new SqlCommand("select Description from " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery where GalleryId = @GalleryId", dbConnection);
                dbCommand.Parameters.Add("@GalleryId", SqlDbType.Int).Value = GalleryID;
                object obj = dbCommand.ExecuteScalar();
                if (obj != null) {
                    gal = obj.ToString();
                }
            }
            return gal;
        }

        /// <summary>
        /// Returns the ImageType column as the extension string, stored however the row holds it.
        /// No dot is added or removed here.
        /// </summary>
        public static String SelectFileExtension(Int32 PictureID) {
            String tempReturnValue = "";

            using (SqlConnection dbConnection = ConnectionManager.GetDBConnection()) {
                SqlCommand dbCommand = new SqlCommand("select ImageType from " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPictures where PictureID = @PictureID", dbConnection);
                dbCommand.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                object obj = dbCommand.ExecuteScalar();
                if (obj != null) {
                    tempReturnValue = Convert.ToString(obj);
                }
            }
            return tempReturnValue;
        }

        /// <summary>
        /// Returns the ComponentType setting of a module, using the DotNetNuke data cache to avoid
        /// repeated queries. The result is "" when the module has no such setting row.
        /// </summary>
        public static string SelectSettingViewerControl(int portalId, int ModuleId)
        {
           
            // The key includes both ids, for example portalId 0 and ModuleId 412 give
            // "GalleryViewerControl_0_412". The query below uses only ModuleId, so two portals
            // passing the same ModuleId hit the database separately but read the same row.
            string cacheKey = string.Format("GalleryViewerControl_{0}_{1}", portalId, ModuleId);
            string controlKey = (string)DataCache.GetCache(cacheKey);
            // A cache miss and a cached empty string are treated alike. Both fall through to the
            // query.
            if (String.IsNullOrEmpty(controlKey))
            {
                controlKey = string.Empty;
                using (SqlConnection dbConnection = ConnectionManager.GetDBConnection()) {
                    // The setting name is a literal in the SQL; only ModuleId is a parameter. With
                    // no ORDER BY, TOP 1 picks one row if several ComponentType settings exist.
                    SqlCommand dbCommand = new SqlCommand("select top 1 SettingValue from " + ConnectionManager.GetObjectQualifier() + "LanraVexGallerySettings where ModuleId = @ModuleId and SettingName = 'ComponentType'", dbConnection);
                    dbCommand.Parameters.Add("@ModuleId", SqlDbType.Int).Value = ModuleId;
                    object obj = dbCommand.ExecuteScalar();
                    if (obj != null)
                    {
                        controlKey = Convert.ToString(obj);
                        // The value is cached only when a row was found. A module without the
                        // setting therefore queries the database on every call.
                        CacheController.SetCache(cacheKey, controlKey);
                    }
                }
            }
            return controlKey;
        }

        /// <summary>
        /// Deletes the rows of LanraVexGallery_Gallery with this GalleryId and returns how many
        /// were removed, 0 when none matched. No other table is touched here.
        /// </summary>
        public static Int32 DeleteGallery(Int32 GalleryID) {
            Int32 tempReturnValue = 0;

            using (SqlConnection dbConnection = ConnectionManager.GetDBConnection()) {
                SqlCommand dbCommand = new SqlCommand("delete from " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Gallery where GalleryId = @GalleryId", dbConnection);
                dbCommand.Parameters.Add("@GalleryId", SqlDbType.Int).Value = GalleryID;
                tempReturnValue = dbCommand.ExecuteNonQuery();
            }
            return tempReturnValue;
        }

        /// <summary>
        /// Deletes the category only when GetCatGalleries reports no galleries for it. Otherwise
        /// nothing is deleted and 0 is returned. A successful delete returns the affected row
        /// count.
        /// </summary>
        public static Int32 DeleteCategory(Int32 CategoryID) {
            Int32 tempReturnValue = 0;
            DataSet dscat = new DataSet();
            dscat = GetCatGalleries(CategoryID);
            // Assumes GetCatGalleries returns a DataSet holding at least one table. Tables[0] on
            // an empty DataSet would throw before anything is deleted.
            if (dscat.Tables[0].Rows.Count < 1)
            {
                using (SqlConnection dbConnection = ConnectionManager.GetDBConnection())
                {
                    // The category key is sent under the parameter name @SubjectId but compared
                    // against the CategoryID column of LanraVex_Gallery_Categories.
                    SqlCommand dbCommand = new SqlCommand("delete from " + ConnectionManager.GetObjectQualifier() + "LanraVex_Gallery_Categories where CategoryID = @SubjectId", dbConnection);
                    dbCommand.Parameters.Add("@SubjectId", SqlDbType.Int).Value = CategoryID;
                    tempReturnValue = dbCommand.ExecuteNonQuery();
                }
            }
            // The DataSet is disposed on both paths, since this line runs whether or not the
            // delete happened.
            dscat.Dispose();
            return tempReturnValue;
        }

        /// <summary>
        /// Counts LanraVexGallery rows whose GalleryId equals the given string, which
        /// SaveFinisheadUpdate stores as a marker. The value is sent as NVarChar(20), so SQL Server
        /// converts it for the comparison.
        /// </summary>
        public static Boolean RunUpdateCheck(string UpdateVersion)
        {
            Boolean proform = false;
            using (SqlConnection dbConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand dbCommand = new SqlCommand("SELECT count(GalleryId) FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery WHERE GalleryId=@UpdateVersion", dbConnection);
                dbCommand.Parameters.Add("@UpdateVersion", SqlDbType.NVarChar, 20).Value = UpdateVersion;
                // COUNT always returns exactly one row, so the int cast receives a value. The
                // result is true only for a count of exactly 1: a count of 0 gives false, and so
                // does a count of 2.
                proform = ((int)dbCommand.ExecuteScalar() == 1);
                dbCommand.Dispose();
            }
            return proform;

        }

        /// <summary>
        /// Records a marker by inserting a LanraVexGallery row whose GalleryId is the given value.
        /// RunUpdateCheck later looks for this row.
        /// </summary>
        public static void SaveFinisheadUpdate(String UpdateVersion)
        {

            using (SqlConnection dbConnection = ConnectionManager.GetDBConnection())
            {
                // Only GalleryId is supplied, so every other column of the new row takes its
                // default or NULL. Any failure, such as a key clash, surfaces as a SqlException to
                // the caller.
                SqlCommand dbCommand = new SqlCommand("insert into " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery (GalleryId) values (@UpdateVersion)", dbConnection);
                dbCommand.Parameters.Add("@UpdateVersion", SqlDbType.NVarChar, 20).Value = UpdateVersion;
                dbCommand.ExecuteNonQuery();
                dbCommand.Dispose();
            }
        }
        
		#endregion
        #region dataset request

        /// <summary>
        /// Fills at most one module row into a table named "LanraVexGalleryModules". With no match
        /// the table is empty but still present.
        /// </summary>
        public static DataSet GetModuleGalleryInfo(Int32 ModuleID)
        {
            // The DataSet is created before the connection, so the caller receives it even when
            // the module has no row.
            DataSet dsmod = new DataSet();
            using (SqlConnection dbConnection = ConnectionManager.GetDBConnection())
            {
                string sqlcmd = "SELECT top 1 * FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryModules WHERE ModuleID = @ModuleID";
                SqlCommand dbCommand = new SqlCommand(sqlcmd, dbConnection);
                dbCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                SqlDataAdapter da = new SqlDataAdapter(dbCommand);
                // SqlDataAdapter.Fill uses the command's connection and returns it to the state it
                // found it in. Callers index the result by the table name given here.
                da.Fill(dsmod, "LanraVexGalleryModules");
            }
            return dsmod;

        }

       

        /// <summary>
        /// Returns at most one row combining the gallery's text and meta fields with its category
        /// name, in a table named "LanraVexGallery".
        /// </summary>
        public static DataSet GetGallerySerchDataByGalleryID(Int32 GalleryID)
        {
            DataSet dsGallery = new DataSet();
            using (SqlConnection dbConnection = ConnectionManager.GetDBConnection())
            {
                // The comma join with the SubjectId equality acts as an inner join. A gallery
                // whose SubjectId has no LanraVexGalleryCat row yields an empty table, not a row
                // with a missing category.
                string sqlcmd = "SELECT Top 1 " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery.Description," + ConnectionManager.GetObjectQualifier() + "LanraVexGallery.Gallery,"
                                + ConnectionManager.GetObjectQualifier() + "LanraVexGallery.GalleryId," + ConnectionManager.GetObjectQualifier() + "LanraVexGallery.Meta_Description,"
                                + ConnectionManager.GetObjectQualifier() + "LanraVexGallery.Meta_Keywords," + ConnectionManager.GetObjectQualifier() + "LanraVexGallery.SubjectId"
                                + "," + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryCat.Category from " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery,"
                                + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryCat where " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery.SubjectId="
                                + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryCat.SubjectId and " + ConnectionManager.GetObjectQualifier()
                                + "LanraVexGallery.GalleryId = @GalleryId";


                SqlCommand dbCommand = new SqlCommand(sqlcmd, dbConnection);
                dbCommand.Parameters.Add("@GalleryId", SqlDbType.Int).Value = GalleryID;
                SqlDataAdapter da = new SqlDataAdapter(dbCommand);
                // With no match, the table still exists in the DataSet but has zero rows.
                da.Fill(dsGallery, "LanraVexGallery");
            }
            return dsGallery;
        }

        /// <summary>
        /// Like GetGallerySerchDataByGalleryID, but it adds the localized gallery and category
        /// columns. It also keeps only a category row whose LocaleCode equals localCode.
        /// </summary>
        public static DataSet GetGallerySerchDataByGalleryIDAndLanguage(Int32 GalleryID, String localCode)
        {
            DataSet dsGallery = new DataSet();
            // The qualifier is read once into a local and reused throughout the long SQL string
            // below.
            string ObjectQualifier = ConnectionManager.GetObjectQualifier();
            using (SqlConnection dbConnection = ConnectionManager.GetDBConnection())
            {
                string sqlcmd = "SELECT Top 1 " + ObjectQualifier + "LanraVexGallery.Description," + ObjectQualifier + "LanraVexGallery.Gallery,"
                                + ObjectQualifier + "LanraVexGallery.GalleryId," + ObjectQualifier + "LanraVexGallery.Meta_Description,"
                                + ObjectQualifier + "LanraVexGallery.Meta_Keywords," + ObjectQualifier + "LanraVexGallery.SubjectId"
                                + "," + ObjectQualifier + "LanraVexGalleryCat.Category , " + ObjectQualifier + "LanraVexGallery.Meta_KeywordsLocalize, "
                                + ObjectQualifier + "LanraVexGallery.Meta_DescriptionLocalize, " + ObjectQualifier + "LanraVexGallery.DescriptionLocalize, " + ObjectQualifier + "LanraVexGallery.GalleryLocalize," + ObjectQualifier + "LanraVexGalleryCat.CategoryLocalize from " + ObjectQualifier + "LanraVexGallery,"
                                + ObjectQualifier + "LanraVexGalleryCat where " + ObjectQualifier + "LanraVexGallery.SubjectId="
                                + ObjectQualifier + "LanraVexGalleryCat.SubjectId and " + ObjectQualifier
                                + "LanraVexGallery.GalleryId = @GalleryId and " + ObjectQualifier + "LanraVexGalleryCat.LocaleCode = @LocaleCode";

                SqlCommand dbCommand = new SqlCommand(sqlcmd, dbConnection);
                dbCommand.Parameters.Add("@GalleryId", SqlDbType.Int).Value = GalleryID;
                // The locale filter applies to the category table only. A gallery whose category
                // has no row for this locale yields an empty table even though the gallery exists.
                dbCommand.Parameters.Add("@LocaleCode", SqlDbType.NVarChar,20).Value = localCode;
                SqlDataAdapter da = new SqlDataAdapter(dbCommand);
                da.Fill(dsGallery, "LanraVexGallery");
            }
            return dsGallery;
        }

        /// <summary>
        /// Only items whose MediaType is 'normal' are listed, in ascending SortOrder. The table is
        /// named "LanraVexGalleryModules" even though the rows come from the pictures table.
        /// </summary>
        public static DataSet GetModuleThumbyByGalleryID(Int32 GalleryID)
        {
            DataSet ModThumb = new DataSet();
            using (SqlConnection dbConnection = ConnectionManager.GetDBConnection())
            {
                // Pictures belong to a gallery through VideoGalleryId. The 'normal' filter is a
                // literal, so pictures with other MediaType values are never listed here.
                string sqlcmd = "SELECT ThumbPath FROM " + ConnectionManager.GetObjectQualifier()
                                + "LanraVexGalleryPictures WHERE VideoGalleryId = @GalleryId AND MediaType = 'normal' order by SortOrder ASC";

                SqlCommand dbCommand = new SqlCommand(sqlcmd, dbConnection);
                dbCommand.Parameters.Add("@GalleryId", SqlDbType.Int).Value = GalleryID;
                SqlDataAdapter da = new SqlDataAdapter(dbCommand);
                // Each row holds only ThumbPath. An unknown gallery, or one with no normal
                // pictures, gives an empty table.
                da.Fill(ModThumb, "LanraVexGalleryModules");
            }
            return ModThumb;
        }



        #endregion

        #region upgrade

        /// <summary>
        /// Adds one portal-sharing pair. It returns the affected row count (1) on success and 2627
        /// when the pair already exists. Any other SqlException is caught as well and leaves the
        /// result at 0.
        /// </summary>
        public static Int32 InsertPortalSharing(Int32 PortalIDFrom, Int32 PortalIDTo)
        {
            Int32 res = 0;
            // Only SqlException is caught here, so any other exception type reaches the caller.
            try
            {
                using (SqlConnection dbConnection = ConnectionManager.GetDBConnection())
                {
                    SqlCommand dbCommand = new SqlCommand("insert into " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPortalSharingInfo(PortalIDFrom, PortalIDTo) values(@PortalIDFrom, @PortalIDTo)", dbConnection);
                    dbCommand.Parameters.Add("@PortalIDFrom", SqlDbType.Int).Value = PortalIDFrom;
                    dbCommand.Parameters.Add("@PortalIDTo", SqlDbType.Int).Value = PortalIDTo;
                    // ExecuteNonQuery returns the number of inserted rows, so a successful insert
                    // makes res 1.
                    res = dbCommand.ExecuteNonQuery();
                    dbCommand.Dispose();
                }
            }
            catch (SqlException ex)
            {
                if (ex.Number == 2627)//UNIQUE constraint violation
                {
                    res = 2627;//it means record exists
                }
            }
            // Callers can tell the three outcomes apart by value: 1 means inserted, 2627 means
            // already present, and 0 means some other database error.
            return res;
        }

        #endregion
    }
}
