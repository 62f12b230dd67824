/*
 * Static methods that read and write rows of one roles-permissions table, whose name is built from
 * the object qualifier that ConnectionManager returns. Each row holds RoleID, GalleryID, View and
 * Edit bits and UserID. Per-user rows use RoleID 1. Role rows carry the role's ID, or NULL, with
 * UserID 0 or 1. Every method takes its own connection from ConnectionManager.GetDBConnection
 * inside a using block, so calls share no state and can run in any order. The readers return a
 * DataSet, the two upserts run a single IF EXISTS/UPDATE/ELSE INSERT batch, and the two edit
 * checks read one scalar.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace LanraVex.Modules.LanraVexGallery
{
    public class GalleryPermissionsDataDB
    {
        /// <summary>
        /// Returns the gallery's role rows for one portal in a table named "Results". The rows are
        /// sorted by RoleID descending, so in SQL Server a row whose RoleID is NULL (the one
        /// written for RoleID -1) comes last.
        /// </summary>
        public static DataSet GetRolePermissionsSettingsByGalleryID(int PortalID, int GalleryID)
        {
            var returningDataSet = new DataSet();

            // The qualifier is pasted into the SQL text because it is part of a table name, while
            // the IDs go in as typed parameters.
            var objectQualifier = ConnectionManager.GetObjectQualifier();

            using (var conn = ConnectionManager.GetDBConnection())
            {
                var cmd = new SqlCommand(@"SELECT [RolePermID],[RoleID],[GalleryID],[ViewPermission],[EditPermission]
                                        FROM [" + objectQualifier + @"lanravexgalleries_RolesPermissions]
                                        WHERE [GalleryID] = " + objectQualifier + @"lanravexgalleries_RolesPermissions.GalleryID 
                                        AND " + objectQualifier + @"lanravexgalleries_RolesPermissions.PortalID=@PortalID AND GalleryID=@GalleryID  ORDER BY RoleID DESC", conn);

                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;

                var da = new SqlDataAdapter(cmd);
                // Callers must read the table by the name "Results". When no rows match, that
                // table holds no rows.
                da.Fill(returningDataSet, "Results");
            }

            return returningDataSet;
        }

        /// <summary>
        /// Upsert keyed by role, gallery and UserID. A RoleID of -1 is stored as NULL with UserID
        /// 1, and any other RoleID is stored as given with UserID 0. For example, RoleID -1 on
        /// gallery 5 updates or inserts the row (NULL, 5, UserID 1), and RoleID 7 on gallery 5 uses
        /// the row (7, 5, UserID 0).
        /// </summary>
        public static void InsertUpdateRolesPermisionSettings(int RoleID, int GalleryID, bool View, bool Edit)
        { 
            var objectQualifier = ConnectionManager.GetObjectQualifier();

            using (var conn = ConnectionManager.GetDBConnection())
            {
                var cmd = new SqlCommand("IF EXISTS (SELECT * FROM [" + objectQualifier + "lanravexgalleries_RolesPermissions]"
                                + " WHERE   ([RoleID] = @RoleID OR ([RoleID] IS NULL AND @RoleID IS NULL)) AND [GalleryID] = @GalleryID AND UserID=@UserID)"
                                + "	 UPDATE  [" + objectQualifier + "lanravexgalleries_RolesPermissions] "
                                + "	     SET     [ViewPermission] = @View, "
                                + "	             [EditPermission] = @Edit "
                                + "	     WHERE   ([RoleID] = @RoleID OR ([RoleID] IS NULL AND @RoleID IS NULL)) AND [GalleryID] = @GalleryID AND UserID=@UserID "
                                + " ELSE"
                                + " INSERT INTO " + objectQualifier + "lanravexgalleries_RolesPermissions (RoleID, GalleryID, ViewPermission, EditPermission, UserID)"
                                + "	        VALUES (@RoleID, @GalleryID, @View, @Edit, @UserID)", conn);

                // The UserID chosen here is part of the match key. Passing RoleID -1 and then a
                // real role therefore writes two separate rows for the same gallery.
                if (RoleID == -1)
                {
                    // "[RoleID] = @RoleID" never matches NULL in SQL, so a NULL @RoleID is
                    // matched with IS NULL instead.
                    cmd.Parameters.Add("@RoleID", SqlDbType.Int).Value = DBNull.Value;
                    cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = 1;
                }
                else
                {
                    cmd.Parameters.Add("@RoleID", SqlDbType.Int).Value = RoleID;
                    cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = 0;
                }

                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                // Bit parameters store the bools as 1 and 0, which the edit checks compare against
                // with EditPermission=1.
                cmd.Parameters.Add("@View", SqlDbType.Bit).Value = View;
                cmd.Parameters.Add("@Edit", SqlDbType.Bit).Value = Edit;
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Returns every RoleID-1 row for the gallery, including UserID, in a table named
        /// "UsersResults". This also picks up a row written by InsertUpdateRolesPermisionSettings
        /// with RoleID 1, which has UserID 0 and which the remove method leaves in place.
        /// </summary>
        public static DataSet GetUserPermissionsByGalleryID(int GalleryID)
        {
            var returningDataSet = new DataSet();

            var objectQualifier = ConnectionManager.GetObjectQualifier();

            using (var conn = ConnectionManager.GetDBConnection())
            {
                var cmd = new SqlCommand(@"SELECT [RolePermID],[RoleID],[GalleryID],[ViewPermission],[EditPermission],[UserID]
                                        FROM [" + objectQualifier + @"lanravexgalleries_RolesPermissions]
                                        WHERE [GalleryID] = " + objectQualifier + @"lanravexgalleries_RolesPermissions.GalleryID 
                                        AND GalleryID=@GalleryID AND RoleID=1 ORDER BY RoleID DESC", conn);

                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;

                var da = new SqlDataAdapter(cmd);
                da.Fill(returningDataSet, "UsersResults");
            }

            return returningDataSet;
        }

        /// <summary>
        /// Deletes the gallery's per-user rows (RoleID 1) but keeps any row with UserID 1 or 0.
        /// </summary>
        public static void RemoveAllUserPermisisonsByGalleryID(int GalleryID)
        {
            using (var conn = ConnectionManager.GetDBConnection())
            {
                // The delete is not filtered by portal. Calling this and then
                // InsertUpdateGalleryUserPermissions for each user rebuilds the gallery's user
                // list, and any user who is not re-added loses their row.
                var cmd = new SqlCommand("DELETE FROM " + ConnectionManager.GetObjectQualifier() + "lanravexgalleries_RolesPermissions" 
                       + " WHERE RoleID = 1 AND GalleryID =  @GalleryID AND UserID!=1 AND UserID!=0", conn);

                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Per-user rows match on user, gallery and RoleID 1, and new ones are written with RoleID 1.
        /// That is the same RoleID that the user read and delete methods filter on.
        /// </summary>
        public static void InsertUpdateGalleryUserPermissions(int UserID, int GalleryID, bool View, bool Edit)
        {
            var objectQualifier = ConnectionManager.GetObjectQualifier();

            using (var conn = ConnectionManager.GetDBConnection())
            {
                // The insert branch hard-codes RoleID 1 to match the EXISTS and UPDATE filters.
                // Without it a second call would add a duplicate row instead of updating the
                // first.
                var cmd = new SqlCommand("IF EXISTS (SELECT * FROM [" + objectQualifier + @"lanravexgalleries_RolesPermissions]
                                        WHERE   [UserID] = @UserID AND [GalleryID] = @GalleryID AND [RoleID] = 1)
                                        	-- Then update it
                                        	UPDATE  [" + objectQualifier + @"lanravexgalleries_RolesPermissions] 
                                        	SET     [ViewPermission] = @View,[EditPermission] = @Edit
                                        	WHERE   [UserID] = @UserID AND [GalleryID] = @GalleryID AND [RoleID] = 1
                                        ELSE 
                                        INSERT INTO " + objectQualifier + @"lanravexgalleries_RolesPermissions ([RoleID], [GalleryID], [ViewPermission],[EditPermission], [UserID]) 
                                        VALUES (1,@GalleryID,@View,@Edit, @UserID)", conn);

                // A UserID of 0 or 1 here addresses the same kind of row that the remove method
                // keeps.
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                cmd.Parameters.Add("@View", SqlDbType.Bit).Value = View;
                cmd.Parameters.Add("@Edit", SqlDbType.Bit).Value = Edit;
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Grants edit rights on a picture when any permission row for this UserID has
        /// EditPermission 1 on the picture's gallery. Pictures is joined to Galleries in the WHERE
        /// clause, and Galleries to the permissions table by INNER JOIN. Only UserID is matched,
        /// not RoleID.
        /// </summary>
        public static bool GetMediaEditPermissionbyUserID(int UserID, int PictureID)
        {
            bool HasPermission=false;

            var objectQualifier = ConnectionManager.GetObjectQualifier();

            using (var conn = ConnectionManager.GetDBConnection())
            {
                var cmd = new SqlCommand(@"SELECT " + objectQualifier + @"lanravexgalleries_RolesPermissions.RoleID FROM 
                                        " + objectQualifier + @"lanravexgalleries_Pictures, " + objectQualifier + @"lanravexgalleries_Galleries 
                                        INNER JOIN " + objectQualifier + @"lanravexgalleries_RolesPermissions 
                                        ON " + objectQualifier + @"lanravexgalleries_RolesPermissions.GalleryID = " + objectQualifier + @"lanravexgalleries_Galleries.GalleryID
                                        WHERE " + objectQualifier + @"lanravexgalleries_RolesPermissions.UserID=@UserID  
                                        AND " + objectQualifier + @"lanravexgalleries_Pictures.PictureID=@PictureID AND 
                                        " + objectQualifier + @"lanravexgalleries_Pictures.GalleryID=" + objectQualifier + @"lanravexgalleries_Galleries.GalleryID AND 
                                        " + objectQualifier + @"lanravexgalleries_RolesPermissions.EditPermission=1", conn);

                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                cmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
            
                Object ReturnedValue = cmd.ExecuteScalar();
                // ExecuteScalar returns the RoleID of the first matching row. No row gives null,
                // and a matching row whose RoleID is NULL gives DBNull, so both return false. For
                // example, UserID 1 whose only edit row is the NULL-role row written for RoleID -1
                // gets false.
                if (ReturnedValue != null && ReturnedValue!=System.DBNull.Value) { HasPermission = true; }
                
                cmd.Dispose();
              }

            return HasPermission;
        }

        /// <summary>
        /// Same check as GetMediaEditPermissionbyUserID, but applied directly to a gallery with no
        /// picture lookup. It likewise returns false when the only matching row has a NULL RoleID.
        /// </summary>
        public static bool GetGalleryEditPermissionbyUserID(int UserID, int GalleryID)
        {
            bool HasPermission = false;

            var objectQualifier = ConnectionManager.GetObjectQualifier();

            using (var conn = ConnectionManager.GetDBConnection())
            {
                var cmd = new SqlCommand(@"SELECT " + objectQualifier + @"lanravexgalleries_RolesPermissions.RoleID FROM 
                                        " + objectQualifier + @"lanravexgalleries_Galleries 
                                        INNER JOIN " + objectQualifier + @"lanravexgalleries_RolesPermissions 
                                        ON " + objectQualifier + @"lanravexgalleries_RolesPermissions.GalleryID = " + objectQualifier + @"lanravexgalleries_Galleries.GalleryID
                                        WHERE " + objectQualifier + @"lanravexgalleries_RolesPermissions.UserID=@UserID  
                                        AND " + objectQualifier + @"lanravexgalleries_Galleries.GalleryID=@GalleryID 
                                        AND " + objectQualifier + @"lanravexgalleries_RolesPermissions.EditPermission=1", conn);

                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;

                Object ReturnedValue = cmd.ExecuteScalar();
                if (ReturnedValue != null && ReturnedValue != System.DBNull.Value) { HasPermission = true; }

                cmd.Dispose();
            }

            return HasPermission;
        }
    }
}
