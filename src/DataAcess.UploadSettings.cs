/*
 * Reads and writes the gallery's SQL Server tables through static methods on the partial DataAcess
 * class: a key/value info table, per-module upload and role settings, gallery entries linked to
 * articles, gallery items and per-view thumbnail settings. Each method opens its own connection
 * from ConnectionManager.GetDBConnection inside a using block, puts the
 * ConnectionManager.GetObjectQualifier prefix before every table name and passes caller values
 * only as typed parameters. Writes return ExecuteNonQuery's affected-row count or nothing. Reads
 * return a DataSet with one table named "Gallery", or a bool saying whether that table has rows.
 * GetUploadRoles alone keeps state between calls, in the DNN cache.
 */
using System;
using System.Data;
using System.Xml.Serialization;
using System.Data.SqlClient;
using System.Security.Cryptography;
using DotNetNuke;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;

///
/// The Dataprovider DataAcess class is a
/// Substitute to the actual SQLHelper in order to have
/// more freedom using other data layers
/// 
namespace LanraVex.Modules.LanraVexGallery
{
	public partial class DataAcess
	{
        // Handle with DNN PROVIDER (write infos such as version )
        public static int InsertInfoData(string Info1, string Info2)
        {
            // Returns the affected-row count, so 1 means the pair was stored. An Info1 that
            // already has a row gets another row here unless the table itself refuses it, and
            // GetInfoData then reads only the first value the server returns.
            int result = 0;
            // ExecuteNonQuery and ExecuteScalar do not open a connection themselves, so the
            // methods that call them rely on GetDBConnection returning one that is already open.
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand myCommand = new SqlCommand("INSERT INTO " + ConnectionManager.GetObjectQualifier() + "LanraVex_GallerySettings (Info1, Info2) VALUES (@Info1, @Info2)", myConnection);
                // The size 300 caps what is sent for each string parameter, so a longer Info1 or
                // Info2 reaches the server cut to 300 characters.
                myCommand.Parameters.Add("@Info1", SqlDbType.NVarChar, 300).Value = Info1;
                myCommand.Parameters.Add("@Info2", SqlDbType.NVarChar, 300).Value = Info2;
                result = myCommand.ExecuteNonQuery();
                // The command is not in a using block, so it is disposed here, while the using
                // block disposes the connection.
                myCommand.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Removes every row whose Info1 matches, not just one. A key with no rows is not an error,
        /// and no count is returned.
        /// </summary>
        public static void DeleteInfoData(string Info1)
        {
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand myCommand = new SqlCommand("DELETE FROM " + ConnectionManager.GetObjectQualifier() + "LanraVex_GallerySettings WHERE Info1 = @Info1", myConnection);
                myCommand.Parameters.Add("@Info1", SqlDbType.NVarChar, 300).Value = Info1;
                myCommand.ExecuteNonQuery();
            }
        }

        public static string GetInfoData(string Info1)
        {
            string result = string.Empty;
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                using (SqlCommand myCommand = new SqlCommand("SELECT Info2 FROM " + ConnectionManager.GetObjectQualifier() + "LanraVex_GallerySettings WHERE Info1 = @Info1", myConnection))
                {
                    myCommand.Parameters.Add("@Info1", SqlDbType.NVarChar, 300).Value = Info1;
                    using (new SqlDataAdapter(myCommand))
                    {
                        // ExecuteScalar gives the first column of the first row, or null when no
                        // row matches. Convert.ToString turns both null and DBNull into an empty
                        // string, so a missing key and a NULL Info2 look the same to the caller.
                        result = Convert.ToString(myCommand.ExecuteScalar());
                    }
                }
            }
            return result;
        }
		
		// Handle with Upload Roles and Settings (insert, delete, load)
        public static int InsertUploadSettings(int ModuleID, string UserRole, string TypeToUpload)
        {
            // Adds one role row per call without checking for an existing one.
            // UpdateUploadSettings changes an existing row instead, and TypeToUpload is cut to 20
            // characters when it is sent.
            int result = 0;
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand myCommand = new SqlCommand("INSERT INTO " + ConnectionManager.GetObjectQualifier() + "LanraVex_GalleryUploadSettings (ModuleID, UserRole, TypeToUpload) VALUES (@ModuleID, @UserRole, @TypeToUpload)", myConnection);
                myCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                myCommand.Parameters.Add("@UserRole", SqlDbType.NVarChar, 250).Value = UserRole;
                myCommand.Parameters.Add("@TypeToUpload", SqlDbType.NVarChar, 20).Value = TypeToUpload;

                result = myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Reports whether any role rows exist for the module in LanraVex_GalleryRoles, which is
        /// the table DeleteSettings clears.
        /// </summary>
        public static bool CheckForSettings(int ModuleID)
        {
            // The whole row set is loaded only to learn whether it is empty. Fill creates the
            // "Gallery" table even when no row matches, so Tables[0] below is always present and
            // holds zero rows in that case.
            bool result = false;
            // gets the response from the database in a DataSet
            DataSet myDataSet = new DataSet();

            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                string s = "SELECT * FROM " + ConnectionManager.GetObjectQualifier() + "LanraVex_GalleryRoles WHERE ModuleID = @ModuleID";

                SqlCommand myCommand = new SqlCommand(s, myConnection);
                myCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;

                SqlDataAdapter myAdaptor = new SqlDataAdapter(myCommand);
                myAdaptor.Fill(myDataSet, "Gallery");
            }
            if (myDataSet.Tables[0].Rows.Count > 0)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Deletes all upload-settings rows of the module, whatever their role. Together with
        /// InsertUploadSettings this lets a module's role list be rewritten from scratch.
        /// </summary>
        public static void DeleteUploadSettings(int ModuleID)
        {
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand myCommand = new SqlCommand("DELETE FROM " + ConnectionManager.GetObjectQualifier() + "LanraVex_GalleryUploadSettings WHERE ModuleID = @ModuleID", myConnection);
                myCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                myCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Clears LanraVex_GalleryRoles, the table CheckForSettings and GetUploadRoles read, not
        /// the upload-settings table, and returns how many rows went. It does not touch the
        /// GetUploadRoles cache entry, so a cached result can still list the deleted rows.
        /// </summary>
        public static int DeleteSettings(int ModuleID)
        {
            int result = 0;
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand myCommand = new SqlCommand("DELETE FROM " + ConnectionManager.GetObjectQualifier() + "LanraVex_GalleryRoles WHERE ModuleID = @ModuleID", myConnection);
                myCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;

                result = myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            return result;

        }

        /// <summary>
        /// Matches one role exactly. The table is empty when the role has no row, and it holds
        /// several rows if the role was inserted more than once.
        /// </summary>
        public static DataSet SelectUploadRolePremissions(int ModuleID, string UserRole)
        {
            DataSet myDataSet = new DataSet();

            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand myCommand = new SqlCommand("SELECT TypeToUpload FROM " + ConnectionManager.GetObjectQualifier()
                    + "LanraVex_GalleryUploadSettings WHERE ModuleID = @ModuleID AND UserRole = @UserRole", myConnection);
                myCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                myCommand.Parameters.Add("@UserRole", SqlDbType.NVarChar, 250).Value = UserRole;

                SqlDataAdapter myAdaptor = new SqlDataAdapter(myCommand);
                myAdaptor.Fill(myDataSet, "Gallery");
            }
            return myDataSet;
        }

        /// <summary>
        /// Accepts a comma-separated role list and builds one parameter per entry, so role names
        /// never enter the SQL text.
        /// </summary>
        public static DataSet SelectUploadRolePremissionsWithRoles(int ModuleID, string UserRoles)
        {
            DataSet myDataSet = new DataSet();
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                // A null list becomes a single empty entry. The query then still has one parameter
                // and matches only rows whose UserRole is an empty string.
                string[] roles = (UserRoles ?? string.Empty).Split(',');
                string[] roleParameters = new string[roles.Length];
                for (int i = 0; i < roles.Length; i++)
                {
                    string role = roles[i].Trim();
                    // Entries written as SQL string literals are unwrapped and their doubled
                    // quotes undone. For example, the input "'Admins', 'Reg''d', Editors" yields
                    // Admins, Reg'd and Editors. A lone quote is too short to strip and stays as
                    // is, and a comma inside quotes still splits the entry.
                    if (role.Length >= 2 && role.StartsWith("'") && role.EndsWith("'"))
                    {
                        role = role.Substring(1, role.Length - 2).Replace("''", "'");
                    }
                    roles[i] = role;
                    // Parameter names follow the entry's position, giving @UserRole0, @UserRole1
                    // and so on, so the names in the IN list and the values added below stay
                    // paired by index.
                    roleParameters[i] = "@UserRole" + i;
                }

                string S = "SELECT TypeToUpload FROM " + ConnectionManager.GetObjectQualifier() +
                    "LanraVex_GalleryUploadSettings WHERE ModuleID = @ModuleID AND UserRole IN (" +
                    string.Join(",", roleParameters) + ")";

                SqlCommand myCommand = new SqlCommand(S, myConnection);
                myCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                for (int i = 0; i < roles.Length; i++)
                {
                    myCommand.Parameters.Add(roleParameters[i], SqlDbType.NVarChar, 250).Value = roles[i];
                }

                SqlDataAdapter myAdaptor = new SqlDataAdapter(myCommand);
                myAdaptor.Fill(myDataSet, "Gallery");
            }
            return myDataSet;
        }

        /// <summary>
        /// Changes TypeToUpload only on the row with this module and role, and returns 0 when there
        /// is none. It does not insert a missing row.
        /// </summary>
        public static int UpdateUploadSettings(int ModuleID, string UserRole, string TypeToUpload)
        {
            int result = 0;
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand myCommand = new SqlCommand("UPDATE " + ConnectionManager.GetObjectQualifier() + "LanraVex_GalleryUploadSettings SET TypeToUpload=@TypeToUpload WHERE ModuleID=@ModuleID AND UserRole =@UserRole", myConnection);
                myCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                myCommand.Parameters.Add("@UserRole", SqlDbType.NVarChar, 250).Value = UserRole;
                myCommand.Parameters.Add("@TypeToUpload", SqlDbType.NVarChar, 20).Value = TypeToUpload;

                result = myCommand.ExecuteNonQuery();

            }
            return result;
        }

        public static DataSet GetUploadRoles(int PortalID, int ModuleID)
        {
            // The key comes from formatting glbCacheRoleKey with the portal and module ids, so
            // each pair is cached on its own. Only a cache miss reaches the database.
            string cacheKey = String.Format(Common.Globals.glbCacheRoleKey, PortalID, ModuleID);
            DataSet myDataSet = (DataSet) DataCache.GetCache(cacheKey);
            if (myDataSet == null)
            {
                myDataSet = new DataSet();
                using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
                {
                    string S = "SELECT * FROM " + ConnectionManager.GetObjectQualifier()
                        + "LanraVex_GalleryRoles WHERE ModuleID = @ModuleID AND TypeToUpload = @TypeToUpload";

                    SqlCommand myCommand = new SqlCommand(S, myConnection);
                    myCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                    // Only role rows whose TypeToUpload equals glbDBRoleFiles are read. The
                    // 30-character size caps what is sent for it.
                    myCommand.Parameters.Add("@TypeToUpload", SqlDbType.NVarChar, 30).Value = Common.Globals.glbDBRoleFiles;

                    SqlDataAdapter myAdaptor = new SqlDataAdapter(myCommand);
                    myAdaptor.Fill(myDataSet, "Gallery");
                    // The result is stored even when it has no rows, so an empty answer is also
                    // served from the cache on later calls.
                    CacheController.SetCache(cacheKey, myDataSet);
                }
            }
            return myDataSet;

        }

        /// <summary>
        /// Runs the same query as GetUploadRoles with the same glbDBRoleFiles filter, but reads the
        /// database on every call, never touches the cache and takes no portal id.
        /// </summary>
        public static DataSet GetApproveRoles(int ModuleID)
        {
            DataSet myDataSet = new DataSet();
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                string S = "SELECT * FROM " + ConnectionManager.GetObjectQualifier()
                    + "LanraVex_GalleryRoles WHERE ModuleID = @ModuleID AND TypeToUpload = @TypeToUpload";

                SqlCommand myCommand = new SqlCommand(S, myConnection);
                myCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                myCommand.Parameters.Add("@TypeToUpload", SqlDbType.NVarChar, 30).Value = Common.Globals.glbDBRoleFiles;

                SqlDataAdapter myAdaptor = new SqlDataAdapter(myCommand);
                myAdaptor.Fill(myDataSet, "Gallery");
            }
            return myDataSet;

        }

        /// <summary>
        /// Same existence test as CheckForSettings, but against LanraVex_GalleryUploadSettings, the
        /// table that InsertUploadSettings and DeleteUploadSettings write.
        /// </summary>
        public static bool CheckForUploadSettings(int ModuleID)
        {
            bool result = false;
            // gets the response from the database in a DataSet
            DataSet myDataSet = new DataSet();

            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                string s = "SELECT * FROM " + ConnectionManager.GetObjectQualifier() + "LanraVex_GalleryUploadSettings WHERE ModuleID = @ModuleID";

                SqlCommand myCommand = new SqlCommand(s, myConnection);
                myCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;

                SqlDataAdapter myAdaptor = new SqlDataAdapter(myCommand);
                myAdaptor.Fill(myDataSet, "Gallery");
            }
            if (myDataSet.Tables[0].Rows.Count > 0)
            {
                result = true;
            }
            return result;
        }

        // Handle with Gallery Items existance
        public static bool CheckForGallery(int GalleryID)
        {
            // True when at least one LanraVex_Gallery row carries this GalleryID. Several rows may
            // share it, since InsertIntegration adds rows with any GalleryID given.
            bool result = false;
            DataSet myDataSet = new DataSet();

            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                string s = "SELECT * FROM " + ConnectionManager.GetObjectQualifier() + "LanraVex_Gallery WHERE GalleryID = @GalleryID";

                SqlCommand myCommand = new SqlCommand(s, myConnection);
                myCommand.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;

                SqlDataAdapter myAdaptor = new SqlDataAdapter(myCommand);
                myAdaptor.Fill(myDataSet, "Gallery");
            }
            if (myDataSet.Tables[0].Rows.Count > 0)
            {
                result = true;
            }
            return result;
        }

        
		//For News Integration
        public static int InsertIntegration(int PortalID, int ModuleID, int ArticleID, int GalleryID, string GalleryName)
        {
            // Stores a gallery entry linked to an article. EntryID is not supplied here, yet
            // UpdateIntegration later finds rows by it. GalleryName is cut to 500 characters when
            // sent.
            int result = 0;
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand myCommand = new SqlCommand("INSERT INTO " + ConnectionManager.GetObjectQualifier() + "LanraVex_Gallery (PortalID, ModuleID, ArticleID, GalleryID, GalleryName) VALUES (@PortalID, @ModuleID, @ArticleID, @GalleryID, @GalleryName)", myConnection);
                myCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                myCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                myCommand.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                myCommand.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                myCommand.Parameters.Add("@GalleryName", SqlDbType.NVarChar, 500).Value = GalleryName;

                result = myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Relinks the entry to another article and gallery, and returns 0 when no row has this
        /// EntryID.
        /// </summary>
        public static int UpdateIntegration(int EntryID, int ArticleID, int GalleryID)
        {
            int result = 0;
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand myCommand = new SqlCommand("UPDATE " + ConnectionManager.GetObjectQualifier() + "LanraVex_Gallery SET ArticleID = @ArticleID, GalleryID = @GalleryID WHERE EntryID = @EntryID", myConnection);
                myCommand.Parameters.Add("@EntryID", SqlDbType.Int).Value = EntryID;
                myCommand.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                myCommand.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;

                result = myCommand.ExecuteNonQuery();

            }
            return result;
        }

        // Handle with thumbs
		
		public static DataSet GetThumbsDataForNestedCats(int CategoryID, int AllNested)
        {
            // With AllNested 0, only rows whose CategoryID equals the argument come back. With 1,
            // rows are added from every category whose HierarchyArray contains the given
            // category's HierarchyArray anywhere in its text, as a substring and not a prefix,
            // which includes the category itself.
            DataSet myDataSet = new DataSet();
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                string dbPrefix = ConnectionManager.GetObjectQualifier();
                // If the given category has no row, the subquery yields NULL, so the LIKE pattern
                // is NULL under SQL Server's default NULL concatenation and only direct matches
                // remain. NEWID() is the first sort key, so rows come back in a new random order
                // on each call, ahead of ItemOrder.
                string S = "SELECT * FROM " + dbPrefix + "LanraVex_Gallery WHERE CategoryID = @CategoryID OR (@AllNested = 1 AND CategoryID IN (SELECT Id from " + dbPrefix + "LanraVex_GalleryCategories where HierarchyArray like'%'+(select top 1 HierarchyArray from " + dbPrefix + "LanraVex_GalleryCategories where Id=@CategoryID)+'%')) ORDER BY NEWID() , ItemOrder ASC";

                    SqlCommand myCommand = new SqlCommand(S, myConnection);
                    myCommand.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                    myCommand.Parameters.Add("@AllNested", SqlDbType.Bit).Value = AllNested;

                    SqlDataAdapter myAdaptor = new SqlDataAdapter(myCommand);
                    myAdaptor.Fill(myDataSet, "Gallery");
              
            }
            return myDataSet;
        }
		
		/*<summary>
        Get thumbnails data.
        </summary>
        <param name="GalleryID"></param>
        <returns></returns>
        */
        public static DataSet GetThumbs(int GalleryID)
        {
            // The prefix is read before the connection is opened and used for both tables in the
            // join. Only the item columns (i.*) are returned.
            string dbPrefix = ConnectionManager.GetObjectQualifier();
            DataSet myDataSet = new DataSet();
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                string S;

                // The inner join keeps only items that have a matching EntryID in
                // LanraVex_Gallery; ItemOrder is read from that gallery row, not from the item.
                S = @"SELECT i.* 
                        FROM " + dbPrefix + @"LanraVex_GalleryItems i INNER JOIN " + dbPrefix + @"LanraVex_Gallery g 
                                ON i.EntryID = g.EntryID 
                        WHERE i.GalleryID=@GalleryID 
                        ORDER BY NEWID(), g.ItemOrder ASC";


                // As in GetThumbsDataForNestedCats, NEWID() leads the ORDER BY, so each call
                // returns the gallery's items in a different random order.
                SqlCommand myCommand = new SqlCommand(S, myConnection);
                myCommand.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;

                SqlDataAdapter myAdaptor = new SqlDataAdapter(myCommand);
                myAdaptor.Fill(myDataSet, "Gallery");
            }
            return myDataSet;
        }

        /// <summary>
        /// True when the module has at least one thumbnail-settings row in any gallery or view
        /// type.
        /// </summary>
        public static bool CheckThumbs(int ModuleID)
        {
            DataSet myDataSet = new DataSet();

            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                string s = "SELECT * FROM " + ConnectionManager.GetObjectQualifier() + "LanraVex_GalleryImageThumb WHERE ModuleID=@ModuleID";

                SqlCommand myCommand = new SqlCommand(s, myConnection);
                myCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;

                SqlDataAdapter myAdaptor = new SqlDataAdapter(myCommand);
                myAdaptor.Fill(myDataSet, "Gallery");
            }

            if (myDataSet.Tables[0].Rows.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Removes the thumbnail settings of every gallery in the module at once. The overload
        /// below limits this to one gallery.
        /// </summary>
        public static void DeleteThumbsData(int ModuleID)
        {
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand myCommand = new SqlCommand("DELETE FROM " + ConnectionManager.GetObjectQualifier() + "LanraVex_GalleryImageThumb WHERE ModuleID=@ModuleID", myConnection);
                myCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                myCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes only the module's rows for one gallery, across all of its view types.
        /// </summary>
        public static void DeleteThumbsData(int ModuleID, int GalleryID)
        {
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand myCommand = new SqlCommand("DELETE FROM " + ConnectionManager.GetObjectQualifier() + "LanraVex_GalleryImageThumb WHERE ModuleID=@ModuleID AND GalleryID=@GalleryID", myConnection);
                myCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                myCommand.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                myCommand.ExecuteNonQuery();
            }
        }
		
		/// <summary>
		/// The module, gallery and view type pick the row and are never changed. The dimensions,
		/// mode, crop flags and JPEG quality are overwritten together. The method returns 0 when no
		/// row matches and does not insert one, and the bools are sent as SQL bit values.
		/// </summary>
		public static int UpdateViewerThumbData(int ModuleID, int GalleryID, string ViewType, int Width, int Height, int PictureW, int PictureH, string ViewerMode, bool CropVertical, bool SmartCrop, int JpegQuality)
        {
            int result = 0;
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand myCommand = new SqlCommand("UPDATE " + ConnectionManager.GetObjectQualifier() + "LanraVex_GalleryImageThumb SET Width=@Width,Height=@Height,PictureW=@PictureW,PictureH=@PictureH,ViewerMode=@ViewerMode,CropVertical=@CropVertical,SmartCrop=@SmartCrop,JpegQuality=@JpegQuality WHERE ModuleID=@ModuleID AND GalleryID=@GalleryID AND ViewType =@ViewType", myConnection);
                myCommand.Parameters.Add("@ViewType", SqlDbType.NVarChar, 20).Value = ViewType;
                myCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                myCommand.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                myCommand.Parameters.Add("@Width", SqlDbType.Int).Value = Width;
                myCommand.Parameters.Add("@Height", SqlDbType.Int).Value = Height;
                myCommand.Parameters.Add("@PictureW", SqlDbType.Int).Value = PictureW;
                myCommand.Parameters.Add("@PictureH", SqlDbType.Int).Value = PictureH;
                myCommand.Parameters.Add("@ViewerMode", SqlDbType.NVarChar, 30).Value = ViewerMode;
                myCommand.Parameters.Add("@CropVertical", SqlDbType.Bit).Value = CropVertical;
                myCommand.Parameters.Add("@SmartCrop", SqlDbType.Bit).Value = SmartCrop;
                myCommand.Parameters.Add("@JpegQuality", SqlDbType.Int).Value = JpegQuality;

                result = myCommand.ExecuteNonQuery();

            }
            return result;
        }
    }
}
