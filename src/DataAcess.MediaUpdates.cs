/*
 * Reads and writes gallery, category and media item rows in SQL Server through ADO.NET. Every
 * public method gets its own connection from ConnectionManager inside a using block and prefixes
 * each table name with the object qualifier. Reads fill a DataSet table named "TEMP" or return a
 * count. Most writes run one parameterised statement and return the number of rows affected. Two
 * reads check the DataCache first and return a hit without querying the database; on a miss they
 * store their result through CacheController. SelectGalleryListWithPermissions passes caller text
 * through three private character filters before putting it into SQL, because that text can't be
 * bound as parameters.
 */
#region Using Directives

	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.Text;
    using DotNetNuke.Common.Utilities;

#endregion

namespace LanraVex.Modules.LanraVexGallery
{
    public partial class DataAcess
    {
        /// <summary>
        /// Fetches every column of the gallery with this id into the table "TEMP". An unknown id
        /// gives an empty table, not null. The adapter fills inside the using block, so the data is
        /// read before the connection is disposed.
        /// </summary>
        public static DataSet GetOneGallery(int GalleryID)
        {
            DataSet TempDataSet = new DataSet();
            using (SqlConnection TheCon = ConnectionManager.GetDBConnection())
            {
                string sqlcmdstr = "SELECT * FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Gallery WHERE (GalleryID = @GalleryID)";
                SqlCommand theQueryCmd = new SqlCommand(sqlcmdstr, TheCon);
				theQueryCmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;				
				SqlDataAdapter theAdapter = new SqlDataAdapter(theQueryCmd);
                theAdapter.Fill(TempDataSet, "TEMP");   		
            }    
            return TempDataSet;
        }
        
        
        /// <summary>
        /// Returns the galleries in galList that are approved and match localeCode, joined to their
        /// settings row. Each row carries correlated counts: NumberOfImages, CanView, CanAdd,
        /// CanEdit and InDateRange. A Can column above zero means at least one matching permission
        /// row exists for this module, gallery and user. The cache key is formatted from PortalID,
        /// ModuleID and localeCode only.
        /// </summary>
        public static DataSet SelectGalleryListWithPermissions(Int32 PortalID, int ModuleID, string galList, string sortBY, string AscDesc, int UserID, string localeCode)
        {
            string key = string.Format(CachingKeys.GALLERYLISTING, PortalID, ModuleID, localeCode);
            // Only anonymous callers (UserID -1) read the cache. Signed-in users always query, so
            // their permission counts are computed for their own UserID.
            if (UserID == -1)
            {
                DataSet myCachedDataSet = (DataSet)DataCache.GetCache(key);
                if (myCachedDataSet != null)
                {
                    return myCachedDataSet;
                }
            }
            // These three values are joined into the SQL text rather than bound, so they are
            // filtered first. A null or empty galList or sortBY passes through unchanged, so both
            // must be non-empty for the statement to parse. For example, "(3, 7)x" becomes "(3,
            // 7)", and the direction "descending" becomes "ASC".
            galList = SanitizeIdList(galList);
            sortBY = SanitizeSortColumns(sortBY);
            AscDesc = SanitizeSortDirection(AscDesc);
            DataSet TempDataSet = new DataSet();
            using (SqlConnection TheCon = ConnectionManager.GetDBConnection())
            {
				// The qualifier is read once and reused for every table name in the long statement
				// below.
				string qualifier = ConnectionManager.GetObjectQualifier();
				
                // galList must already be a parenthesised list such as "(3,7,12)", since it
                // follows IN. InDateRange counts date rows for the current gallery only.
                string sqlcmdstr = "SELECT DISTINCT " + qualifier + "LanraVexGallery_Gallery.*, (SELECT COUNT(*) FROM " + qualifier + "LanraVexGallery_Items WHERE " 
					+ qualifier + "LanraVexGallery_Items.GalleryID= " + qualifier + "LanraVexGallery_Gallery.GalleryID) as NumberOfImages, "
					+ "(SELECT count(*) FROM " + qualifier + "LanraVex_Gallery_PermissionsView where ModuleID = @ModuleID and GalleryID = " + qualifier + "LanraVexGallery_Gallery.GalleryID and View = 1 and UserID = @UserID) as CanView" 
					+ ", (SELECT count(*) FROM " + qualifier + "LanraVex_Gallery_PermissionsAdd where ModuleID = @ModuleID and GalleryID = " + qualifier + "LanraVexGallery_Gallery.GalleryID and [Add] = 1 and UserID = @UserID) as CanAdd" 
					+ ", (SELECT count(*) FROM " + qualifier + "LanraVex_Gallery_PermissionsEdit where ModuleID = @ModuleID and GalleryID = " + qualifier + "LanraVexGallery_Gallery.GalleryID and Edit = 1 and [UserID] = @UserID) as CanEdit" 
					+ ", (SELECT count(*) FROM " + qualifier +"LanraVex_Gallery_GalleriesDates where GalleryID = " + qualifier + "LanraVexGallery_Gallery.GalleryID and EffectiveDate <= @currentDate and ((ExpirationDate >= @currentDate) or ( ExpirationDate IS NULL))) as InDateRange"
					+ " FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Gallery INNER JOIN " 
					+ qualifier + "LanraVex_Gallery_Settings ON " + qualifier + "LanraVexGallery_Gallery.ModuleID = " + qualifier + "LanraVex_Gallery_Settings.SettingID" 
					+ " WHERE (" + qualifier + "LanraVexGallery_Gallery.GalleryID IN " + galList + ") AND (Approved = 1) AND LocaleCode = @localeCode ORDER BY " + sortBY + " " + AscDesc;
				
                // The four parameters below are the only bound values. ModuleID and UserID are
                // each used by three subqueries.
                SqlCommand theQueryCmd = new SqlCommand(sqlcmdstr, TheCon);
				theQueryCmd.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
				theQueryCmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
				// InDateRange compares EffectiveDate and ExpirationDate against the current UTC
				// time. A null ExpirationDate counts as open-ended.
				theQueryCmd.Parameters.Add("@currentDate", SqlDbType.DateTime).Value = System.DateTime.UtcNow;
				theQueryCmd.Parameters.Add("@localeCode", SqlDbType.NVarChar, 20).Value = localeCode;
				
				SqlDataAdapter theAdapter = new SqlDataAdapter(theQueryCmd);
                // Fill opens the connection if it is closed and returns it to its earlier state
                // afterwards.
                theAdapter.Fill(TempDataSet, "TEMP");
                
                // Only anonymous results (UserID -1) are written to the key, so cached permission
                // columns always belong to an anonymous caller.
                if (UserID == -1)
                {
                    CacheController.SetCache(key, TempDataSet);
                }
            }    
            return TempDataSet;
        }

        /// <summary>
        /// Keeps only digits, commas, parentheses, spaces and minus signs, and drops every other
        /// character; null or empty is returned as is. Example: "(3, 7; x)" keeps '(', '3', ',', '
        /// ', '7', ' ' and ')', giving "(3, 7 )". char.IsDigit also accepts decimal digits from
        /// non-Latin scripts.
        /// </summary>
        private static string SanitizeIdList(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            StringBuilder builder = new StringBuilder(value.Length);
            foreach (char ch in value)
            {
                if (char.IsDigit(ch) || ch == ',' || ch == '(' || ch == ')' || ch == ' ' || ch == '-')
                {
                    builder.Append(ch);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Keeps letters, digits, underscore, dot, square brackets, comma and space. That lets
        /// names such as "LanraVexGallery_Gallery.Position, [Title]" through, while quotes,
        /// semicolons, parentheses and hyphens are removed. Example: "Title; --" becomes "Title ".
        /// A value like "Title DESC" also survives intact, because it holds only letters and a
        /// space.
        /// </summary>
        private static string SanitizeSortColumns(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            StringBuilder builder = new StringBuilder(value.Length);
            foreach (char ch in value)
            {
                if (char.IsLetterOrDigit(ch) || ch == '_' || ch == '.' || ch == '[' || ch == ']' || ch == ',' || ch == ' ')
                {
                    builder.Append(ch);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Returns "DESC" only when the value, trimmed, equals desc ignoring case. Null, empty and
        /// any other text, including "descending", give "ASC". The result is therefore always one
        /// of two fixed keywords.
        /// </summary>
        private static string SanitizeSortDirection(string value)
        {
            if (value != null && value.Trim().Equals("DESC", StringComparison.OrdinalIgnoreCase))
            {
                return "DESC";
            }
            return "ASC";
        }

        /// <summary>
        /// Fetches every column of the category with this id into "TEMP". An unknown id gives an
        /// empty table.
        /// </summary>
        public static DataSet GetOneCategory(int CategoryID)
        {
            DataSet TempDataSet = new DataSet();
            using (SqlConnection TheCon = ConnectionManager.GetDBConnection())
            {
                string sqlcmdstr = "SELECT * FROM " + ConnectionManager.GetObjectQualifier() + "LanraVex_Gallery_Categories WHERE (CategoryID = @CategoryID)";
                SqlCommand theQueryCmd = new SqlCommand(sqlcmdstr, TheCon);
				theQueryCmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;				
				SqlDataAdapter theAdapter = new SqlDataAdapter(theQueryCmd);
				theAdapter.Fill(TempDataSet, "TEMP");        		
            }    
            return TempDataSet;
        }
             

        /// <summary>
        /// Updates category, title, description and position for one item and returns the rows
        /// affected, which is 0 for an unknown PictureID. Category is sent as NVarChar(50) text.
        /// Description uses size -1, which is nvarchar(max). A string longer than a declared size
        /// is cut to that size by SqlClient before it is sent.
        /// </summary>
        public static int UpdateImage(int PictureID, string Category, string Title, string Description, string FileName, int Position)
        {
            int Result = 0;
            using (SqlConnection TheCon = ConnectionManager.GetDBConnection())
            {
                SqlCommand TheCmd = new SqlCommand("UPDATE " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Items SET CategoryID = @CategoryID, Title= @Title, "  
					+ "Description= @Description, Position= @Position WHERE (PictureID = @PictureID)", TheCon);
                TheCmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                TheCmd.Parameters.Add("@CategoryID", SqlDbType.NVarChar, 50).Value = Category;
                TheCmd.Parameters.Add("@Title", SqlDbType.NVarChar, 250).Value = Title;
				TheCmd.Parameters.Add("@Description", SqlDbType.NVarChar, -1).Value = Description;
				TheCmd.Parameters.Add("@Position", SqlDbType.Int).Value = Position;
				
                Result = TheCmd.ExecuteNonQuery();                
            } 
            return Result; 
        }
        
        
        /// <summary>
        /// Rewrites the file name and thumbnail URL of one item. FileName may hold up to 2500
        /// characters but ThumbUrl only 250.
        /// </summary>
        public static int UpdateImageCopyData(int PictureID, string FileName, string ThumbUrl)
        {
            int Result = 0;
            using (SqlConnection TheCon = ConnectionManager.GetDBConnection())
            {
                SqlCommand TheCmd = new SqlCommand("UPDATE " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Items SET ThumbUrl = @ThumbUrl, "  
					+ "FileName= @FileName WHERE (PictureID = @PictureID)", TheCon);
                TheCmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                TheCmd.Parameters.Add("@FileName", SqlDbType.NVarChar, 2500).Value = FileName;
				TheCmd.Parameters.Add("@ThumbUrl", SqlDbType.NVarChar, 250).Value = ThumbUrl;
				
                Result = TheCmd.ExecuteNonQuery();                
            } 
            return Result; 
        }

        /// <summary>
        /// Sets title and description and marks the item approved by writing the literal 'YES' to
        /// MediaApproved, in one statement.
        /// </summary>
        public static int UpdateImageApprove(int PictureID, string Category, string Title, string Description, string FileName, int Position, string ImageUrl)
        {
            int Result = 0;
			
			// In SqlClient, a parameter whose Value is null (rather than DBNull) counts as not
			// supplied, which makes the command fail. Swapping in empty strings avoids that and
			// stores "" in these columns.
			if (Description == null) { Description = ""; }
			if (Title == null) { Title = ""; }
			
            using (SqlConnection TheCon = ConnectionManager.GetDBConnection())
            {
                SqlCommand TheCmd = new SqlCommand("UPDATE " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Items SET Title= @Title, "  
					+ "Description= @Description, MediaApproved = 'YES' WHERE (PictureID = @PictureID)", TheCon);
                TheCmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;                
                TheCmd.Parameters.Add("@Title", SqlDbType.NVarChar, 250).Value = Title;
				TheCmd.Parameters.Add("@Description", SqlDbType.NVarChar, -1).Value = Description;                
                Result = TheCmd.ExecuteNonQuery();                
            } 
            return Result; 
        }
        
        /// <summary>
        /// Sets only the Position of one item and returns the rows affected.
        /// </summary>
        public static int UpdateImagePosition(int PictureID, int Position)
        {
            int Result = 0;
            using (SqlConnection TheCon = ConnectionManager.GetDBConnection())
            {
                SqlCommand TheCmd = new SqlCommand("UPDATE " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Items SET " 
					+ "Position= @Position WHERE (PictureID = @PictureID)", TheCon);
                TheCmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;                
				TheCmd.Parameters.Add("@Position", SqlDbType.Int).Value = Position;
				
                Result = TheCmd.ExecuteNonQuery();                
            } 
            return Result; 
        }

        /// <summary>
        /// Writes any approval text up to 5 characters. UpdateImageApprove uses 'YES' for the same
        /// column.
        /// </summary>
        public static int UpdateApproveImage(int PictureID, string MediaApproved)
        {
            int Result = 0;
            using (SqlConnection TheCon = ConnectionManager.GetDBConnection())
            {
                SqlCommand TheCmd = new SqlCommand("UPDATE " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Items SET MediaApproved= @MediaApproved WHERE (PictureID = @PictureID)", TheCon);
                TheCmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;                
				TheCmd.Parameters.Add("@MediaApproved", SqlDbType.NVarChar, 5).Value = MediaApproved;
				
                Result = TheCmd.ExecuteNonQuery();                
            } 
            return Result; 
        }

        /// <summary>
        /// Sets a gallery's Position. Nothing here renumbers other galleries, so duplicate
        /// positions are possible if callers allow them.
        /// </summary>
        public static int UpdateGalleryPosition(int GalleryID, int Position)
        {
            int Result = 0;
            using (SqlConnection TheCon = ConnectionManager.GetDBConnection())
            {
                SqlCommand TheCmd = new SqlCommand("UPDATE " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Gallery SET " 
					+ "Position= @Position WHERE (GalleryID = @GalleryID)", TheCon);
                TheCmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;                
				TheCmd.Parameters.Add("@Position", SqlDbType.Int).Value = Position;
				
                Result = TheCmd.ExecuteNonQuery();                
            } 
            return Result; 
        }

        /// <summary>
        /// Sets a category's Position, in the same way as UpdateGalleryPosition does for galleries.
        /// </summary>
        public static int UpdateCategoryPosition(int CategoryID, int Position)
        {
            int Result = 0;
            using (SqlConnection TheCon = ConnectionManager.GetDBConnection())
            {
                SqlCommand TheCmd = new SqlCommand("UPDATE " + ConnectionManager.GetObjectQualifier() + "LanraVex_Gallery_Categories SET " 
					+ "Position= @Position WHERE (CategoryID = @CategoryID)", TheCon);
                TheCmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;                
				TheCmd.Parameters.Add("@Position", SqlDbType.Int).Value = Position;
				
                Result = TheCmd.ExecuteNonQuery();                
            } 
            return Result; 
        }

        /// <summary>
        /// Points one item at a new set of files by replacing five columns at once. FileName and
        /// HiResVersion are bound at up to 2500 characters; the URLs and thumbnails at 250.
        /// </summary>
        public static int ReplaceImage(int PictureID, string FileName, string ThumbUrl, string ViewerThumb, string ShortEmbedUrl, string HiResVersion)
        {
            int Result = 0;
            using (SqlConnection TheCon = ConnectionManager.GetDBConnection())
            {
                SqlCommand TheCmd = new SqlCommand("UPDATE " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Items SET ThumbUrl = @ThumbUrl, "  
					+ "FileName= @FileName, ViewerThumb = @ViewerThumb, ShortEmbedUrl = @ShortEmbedUrl, HiResVersion = @HiResVersion WHERE (PictureID = @PictureID)", TheCon);
                TheCmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
				TheCmd.Parameters.Add("@ThumbUrl", SqlDbType.NVarChar, 250).Value = ThumbUrl;
                TheCmd.Parameters.Add("@FileName", SqlDbType.NVarChar, 2500).Value = FileName;
                TheCmd.Parameters.Add("@ViewerThumb", SqlDbType.NVarChar, 250).Value = ViewerThumb;
				TheCmd.Parameters.Add("@ShortEmbedUrl", SqlDbType.NVarChar, 250).Value = ShortEmbedUrl;
				TheCmd.Parameters.Add("@HiResVersion", SqlDbType.NVarChar, 2500).Value = HiResVersion;
				
                Result = TheCmd.ExecuteNonQuery();                
            } 
            return Result; 
        }

        /// <summary>
        /// Same as ReplaceImage, with one extra column, GallerificThumb, written in the same
        /// statement.
        /// </summary>
        public static int ReplaceImageNew(int PictureID, string FileName, string ThumbUrl, string ViewerThumb, string ShortEmbedUrl, string HiResVersion, string GallerificThumb)
        {
            int Result = 0;
            using (SqlConnection TheCon = ConnectionManager.GetDBConnection())
            {
                SqlCommand TheCmd = new SqlCommand("UPDATE " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Items SET ThumbUrl = @ThumbUrl, "  
					+ "FileName= @FileName, ViewerThumb = @ViewerThumb, ShortEmbedUrl = @ShortEmbedUrl, HiResVersion = @HiResVersion, GallerificThumb = @GallerificThumb WHERE (PictureID = @PictureID)", TheCon);
                TheCmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
				TheCmd.Parameters.Add("@ThumbUrl", SqlDbType.NVarChar, 250).Value = ThumbUrl;
                TheCmd.Parameters.Add("@FileName", SqlDbType.NVarChar, 2500).Value = FileName;
                TheCmd.Parameters.Add("@ViewerThumb", SqlDbType.NVarChar, 250).Value = ViewerThumb;
				TheCmd.Parameters.Add("@ShortEmbedUrl", SqlDbType.NVarChar, 250).Value = ShortEmbedUrl;
				TheCmd.Parameters.Add("@HiResVersion", SqlDbType.NVarChar, 2500).Value = HiResVersion;
				TheCmd.Parameters.Add("@GallerificThumb", SqlDbType.NVarChar, 250).Value = GallerificThumb;
				
                Result = TheCmd.ExecuteNonQuery();                
            } 
            return Result; 
        }
		
		/// <summary>
		/// Writes the high-resolution path and its byte size. HiResVersion is declared at 250
		/// characters here, against 2500 in ReplaceImage, so a longer path is cut to 250 by this
		/// call. FileSize is bound as BigInt, so sizes above the int range fit.
		/// </summary>
		public static int UpdateHiResVersion(int PictureID, string HiResVersion, long FileSize)
        {
            int Result = 0;
            using (SqlConnection TheCon = ConnectionManager.GetDBConnection())
            {
                SqlCommand TheCmd = new SqlCommand("UPDATE " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Items SET" 
					+ " HiResVersion = @HiResVersion, FileSize = @FileSize WHERE (PictureID = @PictureID)", TheCon);
                TheCmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;								
				TheCmd.Parameters.Add("@HiResVersion", SqlDbType.NVarChar, 250).Value = HiResVersion;
				TheCmd.Parameters.Add("@FileSize", SqlDbType.BigInt).Value = FileSize;
				
                Result = TheCmd.ExecuteNonQuery();                
            } 
            return Result; 
        }
		
        /// <summary>
        /// Deletes one item row. TagController.DeleteUnsuedTags runs only after the delete has
        /// executed and the connection is disposed. If ExecuteNonQuery throws, the tag call is
        /// skipped.
        /// </summary>
        public static void DeleteImage(int PictureID)
        {           
            using (SqlConnection TheCon = ConnectionManager.GetDBConnection())
            {
                SqlCommand TheCmd = new SqlCommand("DELETE FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Items WHERE (PictureID = @PictureID)", TheCon);
                TheCmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                
                TheCmd.ExecuteNonQuery();                
            } 
            TagController.DeleteUnsuedTags();
        }

        /// <summary>
        /// Counts the items in one gallery. COUNT(*) always yields one row, so a gallery with no
        /// items, or an unknown id, returns 0.
        /// </summary>
        public static int GetNumberOfImages(int GalleryID)
        {
            int TotalImages = 0;
            using (SqlConnection TheCon = ConnectionManager.GetDBConnection())
            {
                SqlCommand TheCmd = new SqlCommand("SELECT Count(*) FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Items Where GalleryID = @GalleryID", TheCon);
				TheCmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                object result = TheCmd.ExecuteScalar();  
                
                if (result != null)  
                {
                    TotalImages = System.Convert.ToInt32(result);
                }              
            }            
            return TotalImages;
        }

		/// <summary>
		/// Returns per-type counts for one gallery, cached under a key built from PortalID and
		/// GalleryID. On a miss, a single query computes four subquery counts. Items whose
		/// MediaType is none of 'Image', 'Video', 'Audio' or 'Embeded_Video' are in no count. The
		/// result is cached even when every count is zero.
		/// </summary>
		public static GalleryMediaCount GetNumberOfMediaInGallery(int PortalID, int GalleryID)
        {
            string key = string.Format(CachingKeys.MEDIACOUNT, PortalID, GalleryID);
            GalleryMediaCount myCachedCount = (GalleryMediaCount)DataCache.GetCache(key);
            if (myCachedCount != null)
            {
                return myCachedCount;
            }
            GalleryMediaCount TotalMedia = new GalleryMediaCount();
            using (SqlConnection TheCon = ConnectionManager.GetDBConnection())
            {
				string qualifier = ConnectionManager.GetObjectQualifier();
                SqlCommand TheCmd = new SqlCommand("SELECT (SELECT count(*) FROM " + qualifier + "LanraVexGallery_Items Where GalleryID = @GalleryID and MediaType = 'Image') AS ImageCount, " 
					+ "(SELECT count(*) FROM " + qualifier + "LanraVexGallery_Items Where GalleryID = @GalleryID and MediaType = 'Video') AS VideoCount, "
					+ "(SELECT count(*) FROM " + qualifier + "LanraVexGallery_Items Where GalleryID = @GalleryID and MediaType = 'Audio') AS AudioCount, "
					+ "(SELECT count(*) FROM " + qualifier + "LanraVexGallery_Items Where GalleryID = @GalleryID and MediaType = 'Embeded_Video') AS EmbededVideoCount", TheCon);
				TheCmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                // A SELECT made only of subqueries returns exactly one row, so the loop body runs
                // once. The (int) casts hold because SQL Server's COUNT(*) returns int.
                SqlDataReader TheReader = TheCmd.ExecuteReader(CommandBehavior.SingleRow);
				
                if (TheReader.HasRows)  
                {
                    while (TheReader.Read())
					{
						TotalMedia.ImageCount = (int)TheReader["ImageCount"];
						TotalMedia.VideoCount = (int)TheReader["VideoCount"];
						TotalMedia.AudioCount = (int)TheReader["AudioCount"];
						TotalMedia.EmbededVideoCount = (int)TheReader["EmbededVideoCount"];
					}
                }
                CacheController.SetCache(key, TotalMedia);
            }            
            return TotalMedia;
        }
		
		/// <summary>
		/// Counts the items of one media type in one gallery. Here the type is a bound NVarChar(30)
		/// parameter rather than a literal, and the result is not cached.
		/// </summary>
		public static int GetNumberOfMediaInGallery(int GalleryID, string MediaType)
        {
            int TotalMedia = 0;
            using (SqlConnection TheCon = ConnectionManager.GetDBConnection())
            {
                SqlCommand TheCmd = new SqlCommand("SELECT Count(*) FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Items Where GalleryID = @GalleryID and MediaType = @MediaType", TheCon);
				TheCmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
				TheCmd.Parameters.Add("@MediaType", SqlDbType.NVarChar, 30).Value = MediaType;
                object result = TheCmd.ExecuteScalar();  
                
                if (result != null)  
                {
                    TotalMedia = System.Convert.ToInt32(result);
                }              
            }            
            return TotalMedia;
        }

        /// <summary>
        /// Returns the highest item Position across the whole items table, not per gallery or
        /// portal. MAX over an empty table yields one row holding NULL, which arrives as DBNull, so
        /// the result is 0 in that case.
        /// </summary>
        public static int GetMaxPosition()
        {
            int MaxPosition = 0;
            using (SqlConnection TheCon = ConnectionManager.GetDBConnection())
            {
                SqlCommand TheCmd = new SqlCommand("SELECT MAX(Position) AS Expr1 FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Items", TheCon);
                object result = TheCmd.ExecuteScalar();  
                
                if (result != System.DBNull.Value)  
                {
                    MaxPosition = System.Convert.ToInt32(result);
                }              
            }            
            return MaxPosition;
        }
                
        /// <summary>
        /// Inserts a category whose Position is one past the portal's current maximum. With no
        /// categories, ISNULL gives 0 and the position is 1; with a maximum of 4 it is 5. The
        /// trailing SELECT SCOPE_IDENTITY() returns the new row's identity, which is converted to
        /// int.
        /// </summary>
        public static int InsertCategory(int PortalID, string CategoryName, string CategoryDescription, int UserID) 
        { 
			int Result = 0;
			string qualifier = ConnectionManager.GetObjectQualifier();
            using (SqlConnection TheCon = ConnectionManager.GetDBConnection())
            {
				SqlCommand TheCmd = new SqlCommand("INSERT INTO " + qualifier + "LanraVex_Gallery_Categories (PortalID, CategoryName, CategoryDescription, Position) VALUES (@PortalID, @CategoryName, @CategoryDescription, "
					+ "(SELECT ISNULL((SELECT MAX(Position) FROM " + qualifier + "LanraVex_Gallery_Categories WHERE (PortalID = @PortalID)), 0) + 1)) SELECT SCOPE_IDENTITY()", TheCon);
				TheCmd.Parameters.Add("@PortalID", SqlDbType.BigInt).Value = PortalID;
				TheCmd.Parameters.Add("@CategoryName", SqlDbType.NVarChar, 500).Value = CategoryName;
				TheCmd.Parameters.Add("@CategoryDescription", SqlDbType.NVarChar, -1).Value = CategoryDescription;
				TheCmd.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                Result = System.Convert.ToInt32(TheCmd.ExecuteScalar());   
                TheCmd.Dispose();
            }  
            return Result; 
        }

        /// <summary>
        /// Lists a portal's categories in Position order, smallest first. That is the order
        /// InsertCategory builds up by appending at max + 1.
        /// </summary>
        public static DataSet GetCategories(int PortalID)
        {
            DataSet TempDataSet = new DataSet();
            using (SqlConnection TheCon = ConnectionManager.GetDBConnection())
            {
                string sqlcmdstr = "SELECT * FROM " + ConnectionManager.GetObjectQualifier() + "LanraVex_Gallery_Categories WHERE (PortalID = @PortalID) ORDER BY Position ASC";
                SqlCommand theQueryCmd = new SqlCommand(sqlcmdstr, TheCon);
				theQueryCmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;				
				SqlDataAdapter theAdapter = new SqlDataAdapter(theQueryCmd);
				theAdapter.Fill(TempDataSet, "TEMP");      		
            }    
            return TempDataSet;
        }
        
    }
}
