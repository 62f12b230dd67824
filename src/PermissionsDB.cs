/*
 * Reads and writes the gallery's per-module permission flags in a SQL Server table, where each row
 * is keyed by a role, by a user, or by a NULL role and NULL user for a module-wide entry.
 * GetPermissions resolves the ten flags for one user into a UserPremissionClass: a super admin
 * gets all of them, and only the UserID -1 result is cached. The other methods list role and user
 * rows, upsert them, or delete them by module. Table and procedure names carry the prefix from
 * ConnectionManager.GetObjectQualifier, and every method takes its connection from
 * ConnectionManager.GetDBConnection inside a using block.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Common.Utilities;

namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// Plain holder for one user's resolved flags. A new instance has UserID 0 and every flag
    /// false, which is what GetPermissions returns when its query finds no row.
    /// </summary>
    public class UserPremissionClass
    {
        private int _UserID;
        private bool _ShowComments;
        private bool _AllowToComment;
        private bool _CommentEditing;
        private bool _CommentDeleting;
        private bool _ShowRating;
        private bool _AllowToRate;
        private bool _AllowToDownload;
        private bool _AllowToLike;
        private bool _AllowToUpload;
        private bool _Approve;

        public UserPremissionClass(){

        }

        /// <summary>
        /// GetPermissions sets this to the requested ID, including -1, except on the super admin
        /// path.
        /// </summary>
        public int UserID
        {
            get { return _UserID; }
            set { _UserID = value; }
            
        }

        public bool ShowComments
        {
            get { return _ShowComments; }
            set { _ShowComments = value; }
        }


        public bool AllowToComment
        {
            get { return _AllowToComment; }
            set { _AllowToComment = value; }
        }


        public bool CommentEditing
        {
            get { return _CommentEditing; }
            set { _CommentEditing = value; }
        }


        public bool CommentDeleting
        {
            get { return _CommentDeleting; }
            set { _CommentDeleting = value; }
        }


        public bool ShowRating
        {
            get { return _ShowRating; }
            set { _ShowRating = value; }
        }


        public bool AllowToRate
        {
            get { return _AllowToRate; }
            set { _AllowToRate = value; }
        }


        public bool AllowToDownload
        {
            get { return _AllowToDownload; }
            set { _AllowToDownload = value; }
        }


        public bool AllowToLike
        {
            get { return _AllowToLike; }
            set { _AllowToLike = value; }
        }


        public bool AllowToUpload
        {
            get { return _AllowToUpload; }
            set { _AllowToUpload = value; }
        }


        public bool Approve
        {
            get { return _Approve; }
            set { _Approve = value; }
        
        }
    }

    public class PermissionsDB{

        /// <summary>
        /// Super admins get every flag set to true at once, with no query and no cache access, and
        /// UserID then stays 0 on the returned object.
        /// </summary>
        public static UserPremissionClass GetPermissions(int PortalID, int ModuleID,int UserID,bool isSuperAdmin)
        {
            UserPremissionClass UserPremissionSettings = new UserPremissionClass();
            if (isSuperAdmin)
            {
                UserPremissionSettings.ShowComments = true;
                UserPremissionSettings.AllowToComment = true;
                UserPremissionSettings.CommentEditing = true;
                UserPremissionSettings.CommentDeleting = true;

                UserPremissionSettings.ShowRating = true;
                UserPremissionSettings.AllowToRate = true;

                UserPremissionSettings.AllowToDownload = true;
                UserPremissionSettings.AllowToLike = true;
                UserPremissionSettings.AllowToUpload = true;
                UserPremissionSettings.Approve = true;
                return UserPremissionSettings;
            }

            // The key combines portal, module and user: portal 0, module 412 and user -1 give
            // DNNGalleryPermissionsPortal0Module412User-1. Only UserID -1 is looked up in and
            // stored to the cache, so any other user queries the database on every call.
            string CacheKey = string.Format("DNNGalleryPermissionsPortal{0}Module{1}User{2}", PortalID, ModuleID, UserID);
            if (UserID == -1)
            {
                // A cache miss returns null, and a fresh object then takes its place so the flags
                // can be filled from the database.
                UserPremissionSettings = (UserPremissionClass)DataCache.GetCache(CacheKey);
                if (UserPremissionSettings != null)
                {
                    return UserPremissionSettings;
                }
                else
                {
                    UserPremissionSettings = new UserPremissionClass();
                }
                
            }
            UserPremissionSettings.UserID = UserID;
            
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                // Calls the qualifier-prefixed stored procedure with portal, module and user as
                // its three parameters.
                SqlCommand cmd = new SqlCommand(ConnectionManager.GetObjectQualifier() + "DNNGallery_GetPermissionSettingsForUser", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                  
             // SingleRow reads at most the first row. With no row every flag stays false, so the
             // caller gets a deny-all object that carries the requested UserID.
             SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.SingleRow);
             if (reader.HasRows)
             {

                     reader.Read();
                     // Each column is unboxed straight to bool, so the procedure must return
                     // non-null bit values; a DBNull here throws InvalidCastException.
                     UserPremissionSettings.ShowComments = (bool)reader["ShowComments"];
                     UserPremissionSettings.AllowToComment = (bool)reader["AllowToComment"];
                     UserPremissionSettings.CommentEditing = (bool)reader["CommentEditing"];
                     UserPremissionSettings.CommentDeleting = (bool)reader["CommentDeleting"];
                     UserPremissionSettings.ShowRating = (bool)reader["ShowRating"];
                     UserPremissionSettings.AllowToRate = (bool)reader["AllowToRate"];
                     UserPremissionSettings.AllowToDownload = (bool)reader["AllowToDownload"];
                     UserPremissionSettings.AllowToLike = (bool)reader["AllowToLike"];
                     UserPremissionSettings.AllowToUpload = (bool)reader["AllowToUpload"];
                     UserPremissionSettings.Approve = (bool)reader["Approve"];
                     reader.Close();
             }
                cmd.Dispose();

                // The result for UserID -1 is stored even when no row was found, so a deny-all
                // answer is then also served from the cache on later calls while the entry stays
                // there.
                if (UserID == -1)
                {
                    CacheController.SetCache(CacheKey, UserPremissionSettings);
                }
            }
            return UserPremissionSettings;
        }

        /// <summary>
        /// Lists every role of the portal together with its flags for the module, filling a table
        /// named RolePermission.
        /// </summary>
        public static DataSet GetRolePermissionsSettings(int PortalID, int ModuleID)
        {
            DataSet ResultSet = new DataSet();
            string qualifier = ConnectionManager.GetObjectQualifier(); 
            try
            {
                using (SqlConnection conn = ConnectionManager.GetDBConnection())
                {
                    // The ModuleID test sits in the ON clause of the LEFT OUTER JOIN, so roles
                    // with no row for this module still appear, with DBNull in every flag column.
                    // Moving that test into WHERE would drop those roles.
                    SqlCommand cmd = new SqlCommand("SELECT [" + qualifier + "Roles].RoleName, " +
                "[" + qualifier + "Roles].RoleID, " +
                "[" + qualifier + "DNNGalleryPermissions].ShowComments," +
                "[" + qualifier + "DNNGalleryPermissions].AllowToComment," +
                "[" + qualifier + "DNNGalleryPermissions].CommentEditing," +
                "[" + qualifier + "DNNGalleryPermissions].CommentDeleting," +
                "[" + qualifier + "DNNGalleryPermissions].ShowRating," +
                "[" + qualifier + "DNNGalleryPermissions].AllowToRate," +
                "[" + qualifier + "DNNGalleryPermissions].AllowToDownload," +
                "[" + qualifier + "DNNGalleryPermissions].AllowToLike," +
                "[" + qualifier + "DNNGalleryPermissions].AllowToUpload," +
                "[" + qualifier + "DNNGalleryPermissions].Approve " +
                "FROM [" + qualifier + "Roles] " +
                "LEFT OUTER JOIN [" + qualifier + "DNNGalleryPermissions] ON [" + qualifier + "DNNGalleryPermissions].RoleID = [" + qualifier + "Roles].RoleID and [" + qualifier + "DNNGalleryPermissions].ModuleID = @ModuleID " +
                "WHERE [" + qualifier + "Roles].PortalID = @PortalID", conn);

                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;

                    SqlDataAdapter ResultAdapter = new SqlDataAdapter(cmd);
                    ResultAdapter.Fill(ResultSet, "RolePermission");
                }
            }
            catch (Exception ex)
            {
                // A failure is logged and swallowed, and the DataSet is returned as it stands,
                // which may hold no RolePermission table; callers must check Tables before reading
                // it.
                DataAcess.LogException(ex, "DNNGallery", 1, PortalController.GetCurrentPortalSettings());
            }

            return ResultSet;
        }

        /// <summary>
        /// Upserts the flags for one role, or for the module-wide entry when RoleID is -1, in a
        /// single batch of two statements.
        /// </summary>
        public static void InsertUpdateRolesPermisionSettings(int RoleID, int ModuleID, bool ShowComments, bool AllowToComment, bool CommentEditing, bool CommentDeleting, bool ShowRating, bool AllowToRate, bool AllowToDownload, bool AllowToLike, bool AllowToUpload, bool Approve)
        {
            string qualifier = ConnectionManager.GetObjectQualifier();
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                // The INSERT selects from Modules filtered by ModuleID, so nothing is inserted for
                // a module that does not exist, and NOT EXISTS blocks a second row for the same
                // key. The UPDATE then always runs: right after an insert it rewrites the same
                // values, and otherwise it applies the new ones. For example, role 5 on module 412
                // with no row gets one inserted, and a second call inserts nothing and updates
                // that row.
                SqlCommand cmd = new SqlCommand("INSERT INTO " + qualifier + "DNNGalleryPermissions (RoleID,IsUserTable,ModuleID,ShowComments,AllowToComment,CommentEditing,CommentDeleting,ShowRating,AllowToRate,AllowToDownload,AllowToLike,AllowToUpload,Approve) " +
                    "SELECT  @RoleID,@IsUserTable , @ModuleID, @ShowComments, @AllowToComment, @CommentEditing, @CommentDeleting, @ShowRating, @AllowToRate, @AllowToDownload, @AllowToLike, @AllowToUpload, @Approve " +
                    "FROM " + qualifier + "Modules " +
                    "WHERE ModuleID = @ModuleID and " +
                    "NOT EXISTS(SELECT NULL FROM " + qualifier + "DNNGalleryPermissions WHERE (RoleID = @RoleID or (@RoleID IS NULL and RoleID IS NULL and UserID IS NULL)) and ModuleID = @ModuleID) ; " +
                    "UPDATE " + qualifier + "DNNGalleryPermissions SET ShowComments = @ShowComments,IsUserTable = @IsUserTable,AllowToComment = @AllowToComment,CommentEditing = @CommentEditing,CommentDeleting = @CommentDeleting ,ShowRating = @ShowRating,AllowToRate = @AllowToRate,AllowToDownload = @AllowToDownload,AllowToLike = @AllowToLike,AllowToUpload = @AllowToUpload,Approve = @Approve WHERE (RoleID = @RoleID or (@RoleID IS NULL and RoleID IS NULL and UserID IS NULL)) and ModuleID = @ModuleID;", conn);
                // -1 maps to a NULL RoleID stored with IsUserTable 1, while a real role is stored
                // with IsUserTable 0.
                if (RoleID == -1)
                {
                    // With RoleID null, the existing row is matched by its null RoleID and null
                    // UserID, so NOT EXISTS and the update find it.
                    cmd.Parameters.Add("@RoleID", SqlDbType.Int).Value = DBNull.Value;
                    cmd.Parameters.Add("@IsUserTable", SqlDbType.Int).Value = 1;
                }
                else
                {
                    cmd.Parameters.Add("@RoleID", SqlDbType.Int).Value = RoleID;
                    cmd.Parameters.Add("@IsUserTable", SqlDbType.Int).Value = 0;
                }
                
                cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                cmd.Parameters.Add("@ShowComments", SqlDbType.Bit).Value = ShowComments;
                cmd.Parameters.Add("@AllowToComment", SqlDbType.Bit).Value = AllowToComment;
                cmd.Parameters.Add("@CommentEditing", SqlDbType.Bit).Value = CommentEditing;
                cmd.Parameters.Add("@CommentDeleting", SqlDbType.Bit).Value = CommentDeleting;
                cmd.Parameters.Add("@ShowRating", SqlDbType.Bit).Value = ShowRating;
                cmd.Parameters.Add("@AllowToRate", SqlDbType.Bit).Value = AllowToRate;
                cmd.Parameters.Add("@AllowToDownload", SqlDbType.Bit).Value = AllowToDownload;
                cmd.Parameters.Add("@AllowToLike", SqlDbType.Bit).Value = AllowToLike;
                cmd.Parameters.Add("@AllowToUpload", SqlDbType.Bit).Value = AllowToUpload;
                cmd.Parameters.Add("@Approve", SqlDbType.Bit).Value = Approve;
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Returns the user-specific rows for the module, each with the user's name, in a table
        /// named UsersPermissions.
        /// </summary>
        public static DataSet GetUserPermissionsByMdule(int ModuleID)
        {
            DataSet results = new DataSet();
            string qualifier = ConnectionManager.GetObjectQualifier(); 
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                // The INNER JOIN on UserID keeps only rows whose UserID matches a user, so role
                // rows and the module-wide entry, whose UserID is NULL, are left out. CONCAT turns
                // a NULL name part into an empty string, and DISTINCT folds identical result rows
                // into one.
                SqlCommand cmd = new SqlCommand(
                            "SELECT DISTINCT CONCAT([" + qualifier + "Users].FirstName,' ',[" + qualifier + "Users].LastName) as Name,[" + qualifier + "DNNGalleryPermissions].UserID,[" + qualifier + "DNNGalleryPermissions].ShowComments,[" + qualifier + "DNNGalleryPermissions].AllowToComment,[" + qualifier + "DNNGalleryPermissions].CommentEditing,[" + qualifier + "DNNGalleryPermissions].CommentDeleting,[" + qualifier + "DNNGalleryPermissions].ShowRating,[" + qualifier + "DNNGalleryPermissions].AllowToRate,[" + qualifier + "DNNGalleryPermissions].AllowToDownload,[" + qualifier + "DNNGalleryPermissions].AllowToLike,[" + qualifier + "DNNGalleryPermissions].AllowToUpload,[" + qualifier + "DNNGalleryPermissions].Approve " +
	                        "FROM [" + qualifier + "DNNGalleryPermissions] " +
	                        "INNER JOIN [" + qualifier + "Users] ON [" + qualifier + "Users].UserID = [" + qualifier + "DNNGalleryPermissions].UserID " +
	                        "WHERE ModuleID = @ModuleID"
                            , conn);
                cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                SqlDataAdapter adapter = new SqlDataAdapter(cmd);

                adapter.Fill(results, "UsersPermissions");
            }
            return results;
        }

        /// <summary>
        /// Deletes every permission row of the module, because the only filter is ModuleID: role
        /// rows and the module-wide entry go as well as user rows.
        /// </summary>
        public static void RemoveAllUserPermisisonsByModule(int ModuleID)
        {
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("DELETE FROM " + ConnectionManager.GetObjectQualifier() + "DNNGalleryPermissions WHERE ModuleID=@ModuleID", conn);
                cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Upserts one user's flags for the module with the same insert-then-update batch as the
        /// role method, keyed by UserID and ModuleID.
        /// </summary>
        public static void InsertUpdateUserPermissions(int UserID, int ModuleID, bool ShowComments, bool AllowToComment, bool CommentEditing, bool CommentDeleting, bool ShowRating, bool AllowToRate, bool AllowToDownload, bool AllowToLike, bool AllowToUpload, bool Approve)
        {
            string qualifier = ConnectionManager.GetObjectQualifier();
            using(SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                // New rows are written with IsUserTable 1 and no RoleID value, and the UPDATE
                // leaves IsUserTable untouched. The Modules filter again prevents an insert for an
                // unknown module.
                SqlCommand cmd = new SqlCommand("INSERT INTO " + qualifier + "DNNGalleryPermissions (UserID,IsUserTable,ModuleID,ShowComments,AllowToComment,CommentEditing,CommentDeleting,ShowRating,AllowToRate,AllowToDownload,AllowToLike,AllowToUpload,Approve) " +
                    "SELECT  @UserID,1 , @ModuleID, @ShowComments, @AllowToComment, @CommentEditing, @CommentDeleting, @ShowRating, @AllowToRate, @AllowToDownload, @AllowToLike, @AllowToUpload, @Approve " +
                    "FROM " + qualifier + "Modules " +
                    "WHERE ModuleID = @ModuleID and " +
                    "NOT EXISTS(SELECT NULL FROM " + qualifier + "DNNGalleryPermissions WHERE UserID = @UserID and ModuleID = @ModuleID) ; " +
                    "UPDATE " + qualifier + "DNNGalleryPermissions SET ShowComments = @ShowComments,AllowToComment = @AllowToComment,CommentEditing = @CommentEditing,CommentDeleting = @CommentDeleting ,ShowRating = @ShowRating,AllowToRate = @AllowToRate,AllowToDownload = @AllowToDownload,AllowToLike = @AllowToLike,AllowToUpload = @AllowToUpload,Approve = @Approve WHERE UserID = @UserID and ModuleID = @ModuleID;", conn);

                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                cmd.Parameters.Add("@ShowComments", SqlDbType.Bit).Value = ShowComments;
                cmd.Parameters.Add("@AllowToComment", SqlDbType.Bit).Value = AllowToComment;
                cmd.Parameters.Add("@CommentEditing", SqlDbType.Bit).Value = CommentEditing;
                cmd.Parameters.Add("@CommentDeleting", SqlDbType.Bit).Value = CommentDeleting;
                cmd.Parameters.Add("@ShowRating", SqlDbType.Bit).Value = ShowRating;
                cmd.Parameters.Add("@AllowToRate", SqlDbType.Bit).Value = AllowToRate;
                cmd.Parameters.Add("@AllowToDownload", SqlDbType.Bit).Value = AllowToDownload;
                cmd.Parameters.Add("@AllowToLike", SqlDbType.Bit).Value = AllowToLike;
                cmd.Parameters.Add("@AllowToUpload", SqlDbType.Bit).Value = AllowToUpload;
                cmd.Parameters.Add("@Approve", SqlDbType.Bit).Value = Approve;
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }

        }
    }
}
