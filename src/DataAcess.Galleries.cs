/*
 * Static data-access methods that read and write the gallery module's category and gallery tables.
 * Each method builds SQL text, prefixes every module table name with the object qualifier from
 * ConnectionManager, and binds IDs and text as typed SqlParameters. Every method opens its own
 * connection from ConnectionManager.GetDBConnection inside a using block, so the connection is
 * disposed when the block ends and nothing is shared between calls. Read methods either return a
 * whole DataSet, with its table named "Categories" or "Galleries", or pick single cells from the
 * first row by column position. Write methods return an affected-row count, a new gallery ID or
 * nothing.
 */
using System;
using System.Data;
using System.Data.SqlClient;


namespace LanraVex.Modules.LanraVexGallery
{
    public partial class DataAcess
	{


		/// <summary>
		/// Returns the union of three category sets in the portal: categories stored directly,
		/// categories shared with this user, and categories shared with any role the user holds.
		/// isAdmin false adds CategoryApprove = 1 to the first two sets, and byUser true limits
		/// them to categories the user created; the role set ignores both flags. UNION drops
		/// duplicates, so a category matched by several sets appears once. For example, with
		/// isAdmin false and byUser true, a user's own approved category shows up once even if it
		/// is also shared with them.
		/// </summary>
		public static DataSet GetCategoriesByUser(Int32 PortalID, Int32 UserID, bool byUser, bool isAdmin)
		{
			DataSet ds = new DataSet();
			string oq = ConnectionManager.GetObjectQualifier();
			using (SqlConnection myConnection = ConnectionManager.GetDBConnection()) {
				// The flags only choose fixed text fragments, while PortalID and UserID always
				// travel as parameters; the role lookup reads [dbo].[UserRoles] without the object
				// qualifier.
				string sql = @"SELECT  " + oq + "LanraVexGallery_Category.CategoryID, " + oq + "LanraVexGallery_Category.CategoryName, " + oq + "LanraVexGallery_Category.CategoryPosition FROM " + oq + "LanraVexGallery_Category" +
						  @" WHERE " + oq + "LanraVexGallery_Category.CategoryPortalID = @PortalID" + (isAdmin ? "" : @" AND " + oq + "LanraVexGallery_Category.CategoryApprove = 1") +
						  (byUser ? @" AND " + oq + "LanraVexGallery_Category.CategoryUserID = @UserID" : "") +
						  @" UNION SELECT " + oq + "LanraVexGallery_Category.CategoryID, " + oq + "LanraVexGallery_Category.CategoryName, " + oq + "LanraVexGallery_Category.CategoryPosition FROM " + oq + "LanraVexGallery_SharedCategory, " + oq + "LanraVexGallery_Category" +
						  @" WHERE " + oq + "LanraVexGallery_Category.CategoryPortalID = @PortalID AND " + oq + "LanraVexGallery_SharedCategory.CategoryID = " + oq + "LanraVexGallery_Category.CategoryID AND " + oq + "LanraVexGallery_SharedCategory.SharingUserID=@UserID" + (isAdmin ? "" : @" AND " + oq + "LanraVexGallery_Category.CategoryApprove = 1") + (byUser ? @" AND " + oq + "LanraVexGallery_Category.CategoryUserID=@UserID" : "") +
						  @" UNION  SELECT " + oq + "LanraVexGallery_Category.CategoryID, " + oq + "LanraVexGallery_Category.CategoryName, " + oq + "LanraVexGallery_Category.CategoryPosition FROM " + oq + "LanraVexGallery_SharedCategory, " + oq + "LanraVexGallery_Category" +
						  @" WHERE " + oq + "LanraVexGallery_Category.CategoryPortalID = @PortalID AND " + oq + "LanraVexGallery_SharedCategory.CategoryID = " + oq + "LanraVexGallery_Category.CategoryID AND " + oq + "LanraVexGallery_SharedCategory.SharingRoleID IN (select roleid from[dbo].[UserRoles] where [UserID]=@UserID)" +
							 @" ORDER BY CategoryPosition";
				SqlCommand myCommand = new SqlCommand(sql, myConnection);
				myCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
				// @UserID is bound even when byUser is false, because the sharing branches always
				// compare against it.
				myCommand.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;

				SqlDataAdapter myDataAdapter = new SqlDataAdapter(myCommand);

				// Fill opens the connection if it is closed and restores its state afterwards; the
				// result table is named "Categories".
				myDataAdapter.Fill( ds, "Categories");
			}
			return ds;
		}
		/// <summary>
		/// Same three sets as GetCategoriesByUser, plus a fourth: every portal category holding at
		/// least one gallery with GalleryApprove &gt; 0 owned by the user. This fourth set ignores
		/// CategoryApprove and byUser, so a user sees an unapproved category as long as one of
		/// their approved galleries sits in it. Results come back deduplicated and ordered by
		/// CategoryPosition.
		/// </summary>
		public static DataSet GetCategoriesByUserWithGallery(Int32 PortalID, Int32 UserID, bool byUser, bool isAdmin)
		{
			DataSet ds = new DataSet();
			string oq = ConnectionManager.GetObjectQualifier();
			using (SqlConnection myConnection = ConnectionManager.GetDBConnection()) {
				string sql = @"SELECT  " + oq + "LanraVexGallery_Category.CategoryID, " + oq + "LanraVexGallery_Category.CategoryName, " + oq + "LanraVexGallery_Category.CategoryPosition FROM " + oq + "LanraVexGallery_Category" +
						  @" WHERE " + oq + "LanraVexGallery_Category.CategoryPortalID = @PortalID" + (isAdmin ? "" : @" AND " + oq + "LanraVexGallery_Category.CategoryApprove = 1") +
						  (byUser ? @" AND " + oq + "LanraVexGallery_Category.CategoryUserID = @UserID" : "") +
						  @" UNION SELECT " + oq + "LanraVexGallery_Category.CategoryID, " + oq + "LanraVexGallery_Category.CategoryName, " + oq + "LanraVexGallery_Category.CategoryPosition FROM " + oq + "LanraVexGallery_SharedCategory, " + oq + "LanraVexGallery_Category" +
						  @" WHERE " + oq + "LanraVexGallery_Category.CategoryPortalID = @PortalID AND " + oq + "LanraVexGallery_SharedCategory.CategoryID = " + oq + "LanraVexGallery_Category.CategoryID AND " + oq + "LanraVexGallery_SharedCategory.SharingUserID=@UserID" + (isAdmin ? "" : @" AND " + oq + "LanraVexGallery_Category.CategoryApprove = 1") + (byUser ? @" AND " + oq + "LanraVexGallery_Category.CategoryUserID=@UserID" : "") +
						  @" UNION  SELECT " + oq + "LanraVexGallery_Category.CategoryID, " + oq + "LanraVexGallery_Category.CategoryName, " + oq + "LanraVexGallery_Category.CategoryPosition FROM " + oq + "LanraVexGallery_SharedCategory, " + oq + "LanraVexGallery_Category" +
						  @" WHERE " + oq + "LanraVexGallery_Category.CategoryPortalID = @PortalID AND " + oq + "LanraVexGallery_SharedCategory.CategoryID = " + oq + "LanraVexGallery_Category.CategoryID AND " + oq + "LanraVexGallery_SharedCategory.SharingRoleID IN (select roleid from[dbo].[UserRoles] where [UserID]=@UserID)" +
						  @" UNION  SELECT " + oq + "LanraVexGallery_Category.CategoryID, " + oq + "LanraVexGallery_Category.CategoryName, " + oq + "LanraVexGallery_Category.CategoryPosition FROM " + oq + "LanraVexGallery_Gallery, " + oq + "LanraVexGallery_Category" +
						  @" WHERE " + oq + "LanraVexGallery_Category.CategoryPortalID = @PortalID AND " + oq + "LanraVexGallery_Gallery.CategoryID = " + oq + "LanraVexGallery_Category.CategoryID AND " + oq + "LanraVexGallery_Gallery.GalleryApprove>0 AND " + oq + "LanraVexGallery_Gallery.GalleryUserID=@UserID" +
							 @" ORDER BY CategoryPosition";

				SqlCommand myCommand = new SqlCommand(sql, myConnection);
				myCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
				myCommand.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;

				SqlDataAdapter myDataAdapter = new SqlDataAdapter(myCommand);

				myDataAdapter.Fill( ds, "Categories");
			}
			return ds;
		}
		/// <summary>
		/// Overwrites name, description and position of the category whose ID matches, and returns
		/// the ExecuteNonQuery count: 0 when no category has that ID.
		/// </summary>
		public static Int32 UpdateCategory(Int32 CategoryID, string CategoryName, string CategoryDescription, Int32 Position)
		{
			Int32 results = 0;
			// A null description becomes an empty string, so the parameter always carries a real
			// string value.
			if (CategoryDescription == null) CategoryDescription = "";
			using (SqlConnection myConnection = ConnectionManager.GetDBConnection()) {

				string sql = "UPDATE " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Category SET CategoryName=@CategoryName, CategoryDescription=@CategoryDescription, CategoryPosition=@Position WHERE CategoryID=@CategoryID";
				SqlCommand myCommand = new SqlCommand(sql, myConnection);
				myCommand.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
				// Size 50 limits the name sent to the server to 50 characters.
				myCommand.Parameters.Add("@CategoryName", SqlDbType.NVarChar, 50).Value = CategoryName;
				// Size -1 maps the parameter to nvarchar(max), so the description has no length
				// cap here.
				myCommand.Parameters.Add("@CategoryDescription", SqlDbType.NVarChar, -1).Value = CategoryDescription;

				myCommand.Parameters.Add("@Position", SqlDbType.Int).Value = Position;
				results = myCommand.ExecuteNonQuery();
			}

			return results;
		}
		/// <summary>
		/// Updates only name and description, leaving position untouched, in the table named
		/// LanraVex_Gallery_Categories; the affected-row count is discarded.
		/// </summary>
		public static void UpdateCategoryData(Int32 CategoryID, string CategoryName, string CategoryDescription)
		{
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection()) {

                string sql = "UPDATE " + ConnectionManager.GetObjectQualifier() + "LanraVex_Gallery_Categories SET CategoryName=@CategoryName, CategoryDescription=@CategoryDescription WHERE CategoryID=@CategoryID";
                SqlCommand myCommand = new SqlCommand(sql, myConnection);
                myCommand.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                myCommand.Parameters.Add("@CategoryName", SqlDbType.NVarChar, 50).Value = CategoryName;
                myCommand.Parameters.Add("@CategoryDescription", SqlDbType.NVarChar, -1).Value = CategoryDescription;

                myCommand.ExecuteNonQuery();
            }
		}

		/// <summary>
		/// Returns the single gallery row for the ID, or null when none exists.
		/// </summary>
		public static DataRow GetGallery(Int32 GalleryID)
		{
			DataSet ds = new DataSet();
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection()) {
					string sql = "SELECT TOP 1 * FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Gallery WHERE GalleryID=@GalleryID";
					SqlCommand myCommand = new SqlCommand(sql,myConnection);
					myCommand.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
					SqlDataAdapter myDataAdapter = new SqlDataAdapter(myCommand);
					myDataAdapter.Fill(ds,"Galleries");
			}
			DataRow dr = null;
			// Indexing Rows[0] on an empty table throws, and the empty catch turns that into the
			// null return.
			try { dr = ds.Tables[0].Rows[0]; }
			catch { }
			// Disposing the DataSet here does not detach the row, which still reads from its
			// table.
			ds.Dispose();
			// Return datarow
			return dr;
		}

		/// <summary>
		/// Returns galleries in one category as the union of two sets. The first set is galleries
		/// stored in the category, filtered to GalleryApprove &gt; 0 unless isAdmin and to the
		/// owner when byUser. The second set is galleries in the category shared with the user
		/// directly or through one of their roles, always approved-only and never filtered by
		/// owner. GROUP BY over every selected column collapses rows repeated by the joins, UNION
		/// removes overlap between the sets, and rows are sorted by GalleryName.
		/// </summary>
		public static DataSet GetGaleriesByUserID(Int32 CategoryID, Int32 UserID, bool byUser, bool isAdmin)
		{
			string oq = ConnectionManager.GetObjectQualifier();
			DataSet ds = new DataSet();
			using (SqlConnection myConnection = ConnectionManager.GetDBConnection()) {

				string sql = @"SELECT " + oq + "LanraVexGallery_Category.CategoryID, " + oq + "LanraVexGallery_Gallery.GalleryID, " + oq + "LanraVexGallery_Gallery.GalleryName, " + oq + "LanraVexGallery_Gallery.GalleryUserID, " + oq + "LanraVexGallery_Gallery.CoverImages " +
						   @" FROM " + oq + "LanraVexGallery_Gallery" + @" INNER JOIN " + oq + "LanraVexGallery_Category" + @" ON " + oq + "LanraVexGallery_Gallery.CategoryID = " + oq + "LanraVexGallery_Category.CategoryID" +
						   @" WHERE (" + oq + "LanraVexGallery_Category.CategoryID=@CategoryID " + (CategoryID == -1 ? "" : "or " + oq + "LanraVexGallery_Gallery.CategoryID=@CategoryID") + ")" +
						   (isAdmin ? "" : @" AND " + oq + "LanraVexGallery_Gallery.GalleryApprove > 0") + (byUser ? @" AND " + oq + "LanraVexGallery_Gallery.GalleryUserID=@UserID" : "") +
						   @" GROUP BY " + oq + "LanraVexGallery_Category.CategoryID, " + oq + "LanraVexGallery_Gallery.GalleryID, " + oq + "LanraVexGallery_Gallery.GalleryName, " + oq + "LanraVexGallery_Gallery.GalleryUserID, " + oq + "LanraVexGallery_Gallery.CoverImages " +
						   @" UNION " + @"SELECT " + oq + "LanraVexGallery_Category.CategoryID, " + oq + "LanraVexGallery_SharedGallery.GalleryID, " + oq + "LanraVexGallery_Gallery.GalleryName, " + oq + "LanraVexGallery_Gallery.GalleryUserID, " + oq + "LanraVexGallery_Gallery.CoverImages " +
						   @" FROM " + oq + "LanraVexGallery_Category" + @" INNER JOIN " + oq + "LanraVexGallery_Gallery" + @" ON " + oq + "LanraVexGallery_Gallery.CategoryID = " + oq + "LanraVexGallery_Category.CategoryID" + @" INNER JOIN " + oq + "LanraVexGallery_SharedGallery" + @" ON " + oq + "LanraVexGallery_SharedGallery.GalleryID = " + oq + "LanraVexGallery_Gallery.GalleryID and (" + oq + "LanraVexGallery_SharedGallery.SharingUserID=@UserID or " + oq + "LanraVexGallery_SharedGallery.SharingRoleID IN (select roleid from[dbo].[UserRoles] where [UserID]=@UserID))" +
						   @" WHERE (" + oq + "LanraVexGallery_Category.CategoryID=@CategoryID " + (CategoryID == -1 ? "" : "or " + oq + "LanraVexGallery_Gallery.CategoryID=@CategoryID ") + ") AND " + oq + "LanraVexGallery_Gallery.GalleryApprove > 0" +
						   @" GROUP BY " + oq + "LanraVexGallery_Category.CategoryID, " + oq + "LanraVexGallery_SharedGallery.GalleryID, " + oq + "LanraVexGallery_Gallery.GalleryName, " + oq + "LanraVexGallery_Gallery.GalleryUserID, " + oq + "LanraVexGallery_Gallery.CoverImages " + (byUser ? @"" : "") +
						   @" ORDER BY " + oq + "LanraVexGallery_Gallery.GalleryName";



				SqlCommand myCommand = new SqlCommand(sql, myConnection);
				myCommand.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
				myCommand.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;

				SqlDataAdapter myDataAdapter = new SqlDataAdapter(myCommand);
				myDataAdapter.Fill(ds, "Categories");
			}
			return ds;
		}
		public static DataSet GetAllGaleries(Int32 PortalID)
		{
			DataSet ds = new DataSet();
			using(SqlConnection myConnection = ConnectionManager.GetDBConnection()) {
				string sql = "SELECT * FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Gallery WHERE GalleryPortalID = @PortalID ORDER BY GalleryName";
				SqlCommand myCommand = new SqlCommand(sql, myConnection);
				myCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
				SqlDataAdapter myDataAdapter = new SqlDataAdapter(myCommand);
				myDataAdapter.Fill(ds, "Categories");
			}
			return ds;
		}

		/// <summary>
		/// Returns up to NumberOfGals2 full gallery rows from the portal in random order, since
		/// ORDER BY NEWID() reshuffles on every call. The mode is chosen in order: isAdmin takes
		/// any gallery, otherwise byUserID takes the user's own galleries, otherwise only approved
		/// galleries in approved categories qualify. An admin therefore gets portal-wide results
		/// even when byUserID is true.
		/// </summary>
		public static DataSet GetTop5GaleriesByUserID(Int32 PortalID, Int32 NumberOfGals2, Int32 UserID, Boolean byUserID, bool isAdmin)
		{
			string oq = ConnectionManager.GetObjectQualifier();
			DataSet ds = new DataSet();
			using(SqlConnection myConnection = ConnectionManager.GetDBConnection()) {
				string sql = "";
				if (isAdmin) { 
					// The count is placed into the text, not bound; for NumberOfGals2 = 5 the
					// query starts "SELECT TOP 5 *".
					sql = "SELECT TOP " + NumberOfGals2 + " * FROM " + oq + "LanraVexGallery_Gallery WHERE GalleryPortalID = @PortalID ORDER BY NEWID()";
				} else if  (byUserID) {
					sql = "SELECT TOP " + NumberOfGals2 + " * FROM " + oq + "LanraVexGallery_Gallery WHERE GalleryUserID = @UserID AND GalleryPortalID = @PortalID ORDER BY NEWID()";
				} 
				else
				{
					// The VisibleGalleries CTE collects only gallery IDs from approved categories
					// and approved galleries, listed directly or through a sharing row. The outer
					// query then reads full rows for those IDs and applies TOP and the random
					// order.
					sql = @"WITH VisibleGalleries AS (SELECT " + oq + "LanraVexGallery_Category.CategoryID, " + oq + "LanraVexGallery_Gallery.GalleryID  FROM " + oq + "LanraVexGallery_Category INNER JOIN " + oq + "LanraVexGallery_Gallery" +
					@" ON " + oq + "LanraVexGallery_Gallery.CategoryID = " + oq + "LanraVexGallery_Category.CategoryID" +
					@" WHERE " + oq + "LanraVexGallery_Category.CategoryPortalID=@PortalID AND " + oq + "LanraVexGallery_Category.CategoryApprove > 0 " +
					@" AND " + oq + "LanraVexGallery_Gallery.GalleryApprove > 0" +
					@" GROUP BY " + oq + "LanraVexGallery_Category.CategoryID, " + oq + "LanraVexGallery_Gallery.GalleryID  " +
					@" UNION " + @"SELECT " + oq + "LanraVexGallery_Category.CategoryID, " + oq + "LanraVexGallery_SharedGallery.GalleryID  FROM " + oq + "LanraVexGallery_Category" +
					@" INNER JOIN " + oq + "LanraVexGallery_Gallery ON " + oq + "LanraVexGallery_Gallery.CategoryID = " + oq + "LanraVexGallery_Category.CategoryID" +
					@" INNER JOIN " + oq + "LanraVexGallery_SharedGallery ON " + oq + "LanraVexGallery_SharedGallery.GalleryID = " + oq + "LanraVexGallery_Gallery.GalleryID " +
					@" WHERE " + oq + "LanraVexGallery_Category.CategoryPortalID=@PortalID AND " + oq + "LanraVexGallery_Category.CategoryApprove > 0 " +
					@" AND " + oq + "LanraVexGallery_Gallery.GalleryApprove > 0" +
					@" GROUP BY " + oq + "LanraVexGallery_Category.CategoryID, " + oq + "LanraVexGallery_SharedGallery.GalleryID " +
					@") SELECT TOP " + NumberOfGals2 + " * FROM " + oq + "LanraVexGallery_Gallery WHERE GalleryID IN (SELECT GalleryID FROM VisibleGalleries) ORDER BY NEWID()";

				}

				SqlCommand myCommand = new SqlCommand(sql, myConnection);
				myCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
				// @UserID is bound in every mode; the server accepts a declared parameter that the
				// text does not use.
				myCommand.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;

				SqlDataAdapter myDataAdapter = new SqlDataAdapter(myCommand);
				myDataAdapter.Fill(ds, "Categories");

			}
			return ds;
		}
		/// <summary>
		/// Returns the first ten gallery rows sorted alphabetically by GalleryName.
		/// </summary>
		public static DataSet GetTop10Galeries(Int32 PortalID)
		{
			DataSet ds = new DataSet();
			using(SqlConnection myConnection = ConnectionManager.GetDBConnection()) {
				string sql = "SELECT TOP 10 * FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Gallery ORDER BY GalleryName";
				SqlCommand myCommand = new SqlCommand(sql, myConnection);
				myCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
				SqlDataAdapter myDataAdapter = new SqlDataAdapter(myCommand);
				myDataAdapter.Fill(ds, "Categories");
			}
			return ds;
		}



		/// <summary>
		/// Returns the fourth column (index 3) of the gallery's row, so the result depends on the
		/// table's column order under SELECT *. With no try/catch, an unknown ID throws when
		/// Rows[0] is read.
		/// </summary>
		public static string GetGalleryName(Int32 GalleryID)
		{
			DataSet ds = new DataSet();
			using(SqlConnection myConnection = ConnectionManager.GetDBConnection()) {
				string sql = "SELECT * FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Gallery WHERE GalleryID=@GalleryID";
				SqlCommand myCommand = new SqlCommand(sql, myConnection);
				myCommand.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
				SqlDataAdapter myDataAdapter = new SqlDataAdapter(myCommand);
				myDataAdapter.Fill(ds, "Categories");
			}
			return ds.Tables[0].Rows[0].ItemArray[3].ToString() ;
		}

		/// <summary>
		/// Returns every row of LanraVexGalleryGallerySecurity for the gallery, in a table named
		/// "Galleries"; an unknown ID yields an empty table.
		/// </summary>
		public static DataSet SelectGallerySharing(Int32 GalleryID)
		{
			DataSet ds = new DataSet();
			using(SqlConnection myConnection = ConnectionManager.GetDBConnection()) {
				string sql = "SELECT * FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryGallerySecurity WHERE GalleryID=@GalleryID";
				SqlCommand myCommand = new SqlCommand(sql, myConnection);
				myCommand.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
				SqlDataAdapter myDataAdapter = new SqlDataAdapter(myCommand);
				myDataAdapter.Fill(ds, "Galleries");
			}
			return ds;
		}

		/// <summary>
		/// Returns a two-element array holding name and description. The explicit column list makes
		/// indexes 0 and 1 fixed regardless of table layout.
		/// </summary>
		public static string[] GetGalleryNameAndDescription(Int32 GalleryID)
		{
			string[] s = new string[2];
			DataSet ds = new DataSet();
			using(SqlConnection myConnection = ConnectionManager.GetDBConnection()) {
				string sql = "SELECT GalleryName, GalleryDescription FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Gallery WHERE GalleryID=@GalleryID";
				SqlCommand myCommand = new SqlCommand(sql, myConnection);
				myCommand.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
				SqlDataAdapter myDataAdapter = new SqlDataAdapter(myCommand);
				myDataAdapter.Fill(ds, "Categories");
			}
			// When no row exists, the exception from Rows[0] is swallowed and both entries stay
			// null. A NULL description in the database becomes an empty string, because
			// DBNull.ToString() returns "".
			try 
			{
				s[0] = ds.Tables[0].Rows[0].ItemArray[0].ToString() ;
				s[1] = ds.Tables[0].Rows[0].ItemArray[1].ToString() ;
			} 
			catch (Exception ) {}
			ds.Dispose();

			return s;
		}

		/// <summary>
		/// Returns the fifth column (index 4) of the gallery's row under SELECT *. The "" default
		/// is always overwritten or bypassed by an exception when the ID is unknown.
		/// </summary>
		public static string GetGalleryDescription(Int32 GalleryID)
		{
			string s="";
			DataSet ds = new DataSet();
			using(SqlConnection myConnection = ConnectionManager.GetDBConnection()) {
				string sql = "SELECT * FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Gallery WHERE GalleryID=@GalleryID";
				SqlCommand myCommand = new SqlCommand(sql, myConnection);
				myCommand.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
				SqlDataAdapter myDataAdapter = new SqlDataAdapter(myCommand);
				myDataAdapter.Fill(ds, "Categories");
			}
				s = ds.Tables[0].Rows[0].ItemArray[4].ToString() ;
			return s;
		}

		/// <summary>
		/// Inserts a gallery and returns its new identity value. A null description is stored as an
		/// empty string. Upload, edit and last-view dates all start at the current UTC time.
		/// </summary>
		public static int InsertGallery(Int32 PortalID, Int32 CategoryID, String GalleryName, String GalleryDescription, Int32 UserID)
		{
			Int32 NewGalleryID=0;
			if (GalleryDescription == null) GalleryDescription = "";
			using(SqlConnection myConnection = ConnectionManager.GetDBConnection()) {
				// The batch runs the INSERT and then a SELECT of convert(int, @@Identity), the
				// last identity value generated in this session. That SELECT yields one identical
				// row per gallery in the table, and ExecuteScalar keeps the first column of the
				// first row.
				string sql = "INSERT INTO " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Gallery (GalleryPortalID, CategoryID, GalleryName, GalleryDescription, UploadDate, EditDate, LastViewDate, GalleryUserID) VALUES (@PortalID,@CategoryID,@GalleryName,@GalleryDescription,@UploadDate, @EditDate, @LastViewDate, @UserID); SELECT GalleryID  = convert(int, @@Identity) FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Gallery";
				SqlCommand myCommand = new SqlCommand(sql, myConnection);
				myCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
				myCommand.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
				myCommand.Parameters.Add("@GalleryName", SqlDbType.NVarChar, 500).Value = GalleryName;
				myCommand.Parameters.Add("@GalleryDescription", SqlDbType.NVarChar, -1).Value =GalleryDescription;
				// Each DateTime.UtcNow call reads the clock separately, so the three timestamps
				// can differ by a few ticks.
				myCommand.Parameters.Add("@UploadDate", SqlDbType.DateTime).Value = DateTime.UtcNow;
				myCommand.Parameters.Add("@EditDate", SqlDbType.DateTime).Value = DateTime.UtcNow;
				myCommand.Parameters.Add("@LastViewDate", SqlDbType.DateTime).Value = DateTime.UtcNow;
				myCommand.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;

				object o = myCommand.ExecuteScalar();
				// Convert.ToInt32 turns the boxed identity into the ID; for example, a scalar of
				// 42 returns 42.
				NewGalleryID = System.Convert.ToInt32(o);
				myCommand.Dispose();
			}
			return NewGalleryID;
		}
	}
}
