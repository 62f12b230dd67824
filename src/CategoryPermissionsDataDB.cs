/*
 * Stores and reads a gallery category's permissions in LanraVexGallery_Category_Permissions, where
 * each row belongs to one category and to one of three owners: a role, anonymous visitors (NULL
 * RoleID with Unauthenticated 1), or a single user. Every method opens its own connection through
 * ConnectionManager and puts the object qualifier in front of each table name, so the methods
 * share no state between calls. The two readers return DataSets with tables named "Roles" and
 * "Users". The two writers upsert in a single IF NOT EXISTS batch, and the edit check unions user,
 * role and anonymous rows.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// The class has only static methods and no fields, so nothing is kept between calls apart from
    /// what the database holds.
    /// </summary>
    public class CategoryPermissionsDataDB
    {
        /// <summary>
        /// Returns the portal's non-system roles, plus Subscribers and Registered Users, that have
        /// at least one non-superuser member, and adds one more row with RoleID -1 for anonymous
        /// visitors.
        /// </summary>
        public static DataSet GetRolePermissionsSettingsByCategoryID(int PortalID, int CategoryID)
        {
            // The DataSet is disconnected, so its rows stay usable after the using block below
            // disposes the connection.
            DataSet resultDataset = new DataSet();
            // The qualifier is joined to table names without brackets; for example, a qualifier of
            // "dnn_" turns Roles into dnn_Roles.
            string q = ConnectionManager.GetObjectQualifier();

            // Disposal at the end of the using block also runs when the query throws, so the
            // exception reaches the caller with the connection released.
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                // The last row's id column carries the category ID, while role rows get a running
                // number from DENSE_RANK.
                SqlCommand cmd = new SqlCommand(
                    "SELECT DISTINCT "
                    + "R.RoleID, "
                    + "R.RoleName, "
                    + "DENSE_RANK() OVER (ORDER BY R.RoleID) as id "
                    + "FROM " + q + "Roles as R "
                    + "INNER JOIN " + q + "UserRoles AS UR ON R.RoleID = UR.RoleID "
                    + "WHERE R.PortalID = @PortalID "
                    + "AND UR.UserID IN (SELECT UserID FROM " + q + "Users WHERE IsSuperUser=0) "
                    + "AND ( R.IsSystemRole = 0 OR R.RoleName IN ('Subscribers', 'Registered Users') ) "
                    + "UNION SELECT -1, 'Unauthenticated', @CategoryID as id", conn);

                cmd.Parameters.Add("@PortalID", System.Data.SqlDbType.Int).Value = PortalID;
                // CategoryID only fills the anonymous row's id column and filters nothing, so
                // every category of a portal gets the same role list.
                cmd.Parameters.Add("@CategoryID", System.Data.SqlDbType.Int).Value = CategoryID;

                SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                // Fill opens and closes the connection itself if it is closed, and callers find
                // the rows under the name "Roles". UNION without ORDER BY leaves the row order to
                // the database, so the query does not fix where the anonymous row lands.
                adapter.Fill(resultDataset, "Roles");
            }

            // Only role IDs, names and the id column come back; the category's stored View and
            // Edit flags are not read here.
            return resultDataset;
        }

        /// <summary>
        /// Upserts one role's view and edit flags for a category; every write also sets Upload to
        /// 0.
        /// </summary>
        public static void InsertUpdateRolesPermisionSettings(int RoleID, int CategoryID, bool View, bool Edit)
        {
            string q = ConnectionManager.GetObjectQualifier();
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                // The existence check matches NULL role rows as -1 (RoleID 0 is a real role,
                // Administrators) and skips user rows, so each (category, role) pair keeps one row.
                SqlCommand cmd = new SqlCommand("BEGIN "
                                                    + "IF NOT EXISTS(SELECT RoleID "
                                                        + "FROM " + q + "LanraVexGallery_Category_Permissions "
                                                        + "WHERE CategoryID = @CategoryID AND ISNULL(RoleID, -1) = ISNULL(@RoleId, -1) AND UserID IS NULL) "
                                                        + "	INSERT " + q + "LanraVexGallery_Category_Permissions( "
                                                            + "	RoleId, "
                                                            + "	Unauthenticated, "
                                                            + "	CategoryID, "
                                                            + "	ViewCategory, "
                                                            + "	EditCategory) "
                                                        + "	VALUES( "
                                                            + "	@RoleID, "
                                                            + "	@Unauthenticated, "
                                                            + "	@CategoryID, "
                                                            + "	@View, "
                                                            + "	@Edit) "
                                                    + "ELSE "
                                                        + "	UPDATE " + q + "LanraVexGallery_Category_Permissions "
                                                            + "	SET ViewCategory = @View, "
                                                            + "	    EditCategory = @Edit, "
                                                            + "     Upload = 0 "
                                                            + "	WHERE CategoryID = @CategoryID AND ISNULL(RoleID, -1) = ISNULL(@RoleID, -1) AND UserID IS NULL "
                                                + " END", conn);
                // RoleID -1 is saved as a NULL RoleID with Unauthenticated set to 1; any other
                // RoleID is stored as given with Unauthenticated 0.
                if (RoleID == -1)
                {
                    // Sending DBNull makes the INSERT store a NULL RoleID, and ISNULL(@RoleId, -1)
                    // in both the check and the UPDATE turns it into -1, so the existing anonymous
                    // row is found again.
                    cmd.Parameters.Add("@RoleID", System.Data.SqlDbType.Int).Value = DBNull.Value; ;
                    cmd.Parameters.Add("@Unauthenticated", System.Data.SqlDbType.Int).Value = 1;
                }
                else
                {
                    // RoleID 0 and any other id besides -1 take this branch and are matched by
                    // value.
                    cmd.Parameters.Add("@RoleID", System.Data.SqlDbType.Int).Value = RoleID;
                    cmd.Parameters.Add("@Unauthenticated", System.Data.SqlDbType.Int).Value = 0;
                }
                cmd.Parameters.Add("@CategoryID", System.Data.SqlDbType.Int).Value = CategoryID;
                // The booleans bind to bit as 1 or 0. Upload is not in the INSERT column list, so
                // a new row takes its Upload value from the table, while an update forces it to 0.
                cmd.Parameters.Add("@View", System.Data.SqlDbType.Bit).Value = View;
                cmd.Parameters.Add("@Edit", System.Data.SqlDbType.Bit).Value = Edit;

                // The existence check and the write run as one batch in one round trip, and
                // nothing is returned.
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Returns the display names of users who hold a per-user permission row for the category,
        /// in table "Users".
        /// </summary>
        public static DataSet GetUserPermissionsByCategoryID(int CategoryID)
        {
            DataSet resultDataset = new DataSet();
            string q = ConnectionManager.GetObjectQualifier();
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                // The inner join keeps only rows whose UserID exists in Users, so role and
                // anonymous rows with a NULL UserID drop out. No View or Edit filter is applied,
                // so a user with both flags off is still listed, once per matching row.
                SqlCommand cmd = new SqlCommand("SELECT U.DisplayName "
                                                    + "FROM " + q + "LanraVexGallery_Category_Permissions as CP "
                                                    + "INNER JOIN " + q + "users AS U ON CP.UserID = U.UserID "
                                                    + "WHERE CP.CategoryID = @CategoryID;", conn);

                cmd.Parameters.Add("@CategoryID", System.Data.SqlDbType.Int).Value = CategoryID;

                SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                // Only DisplayName is selected, so callers get no user IDs from this set.
                adapter.Fill(resultDataset, "Users");
            }

            return resultDataset;
        }

        /// <summary>
        /// Deletes per-user rows of the category whose user exists with an ID other than -1; role
        /// and anonymous rows have no matching user, so the comparison is not true and they stay.
        /// </summary>
        public static void RemoveAllUserPermisisonsByCategoryID(int CategoryID)
        {
            // GetObjectQualifier is called separately for each of the three table references
            // rather than cached.
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                // The permission table has no alias, so the correlated subquery names it by its
                // full qualified name. A row whose UserID is missing from Users gives a NULL
                // subquery result and also stays.
                SqlCommand cmd = new SqlCommand("DELETE FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Category_Permissions "
                                                + "WHERE CategoryID = @CategoryID AND ( SELECT UserID FROM " + ConnectionManager.GetObjectQualifier() + "Users WHERE UserID = " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Category_Permissions.UserID) != -1 ", conn);

                cmd.Parameters.Add("@CategoryID", System.Data.SqlDbType.Int).Value = CategoryID;

                // The number of deleted rows is discarded.
                cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Upserts one user's view and edit flags for a category; new rows have NULL RoleId and
        /// Unauthenticated, and Upload is always reset to 0.
        /// </summary>
        public static void InsertUpdateCategoryUserPermissions(int UserID, int CategoryID, bool View, bool Edit)
        {
            string q = ConnectionManager.GetObjectQualifier();
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                // The existence check looks only at CategoryID and UserID, so any row holding this
                // user in the category counts, whatever its RoleID. No ISNULL mapping is needed
                // here, because the user ID is always bound as a real int.
                SqlCommand cmd = new SqlCommand("BEGIN "
                                                    + "IF NOT EXISTS(SELECT UserId "
                                                        + "FROM " + q + "LanraVexGallery_Category_Permissions "
                                                        + "WHERE CategoryID = @CategoryID AND UserID = @UserId) "
                                                        + "	INSERT " + q + "LanraVexGallery_Category_Permissions( "
                                                            + "	RoleId, "
                                                            + "	Unauthenticated, "
                                                            + "	CategoryID, "
                                                            + "	ViewCategory, "
                                                            + "	EditCategory, "
                                                            + "	UserId) "
                                                        + "	VALUES("
                                                            + "	NULL, "
                                                            + "	NULL, "
                                                            + "	@CategoryID, "
                                                            + "	@View, "
                                                            + "	@Edit, "
                                                            + "	@UserId) "
                                                    + "ELSE "
                                                        + "	UPDATE " + q + "LanraVexGallery_Category_Permissions "
                                                            + "	SET ViewCategory = @View, "
                                                            + "	    EditCategory = @Edit, "
                                                            + "     Upload = 0 "
                                                            + "	WHERE CategoryID = @CategoryID AND UserID = @UserId "
                                                + "END", conn);

                // The role upsert requires UserID IS NULL, so the per-user rows written here never
                // match that method's check.
                cmd.Parameters.Add("@UserId", System.Data.SqlDbType.Int).Value = UserID;
                cmd.Parameters.Add("@CategoryID", System.Data.SqlDbType.Int).Value = CategoryID;
                cmd.Parameters.Add("@View", System.Data.SqlDbType.Bit).Value = View;
                cmd.Parameters.Add("@Edit", System.Data.SqlDbType.Bit).Value = Edit;

                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Returns true when the category has a row with edit set for this user, for any role of
        /// the user, or for anonymous visitors.
        /// </summary>
        public static bool GetCategoryEditPermissionbyUserID(int UserID, int CategoryID)
        {
            bool hasPermission = false;
            string q = ConnectionManager.GetObjectQualifier();
            // Role rows with a NULL RoleID never join UserRoles, so anonymous rows are caught only
            // by the third half of the union.
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                // Only rows with EditCategory set count.
                SqlCommand cmd = new SqlCommand("SELECT CP.CategoryID "
                                                    + "FROM " + q + "LanraVexGallery_Category_Permissions as CP "
                                                    + "WHERE CP.CategoryID = @CategoryID AND CP.EditCategory = 1 AND CP.UserID = @UserID UNION "
                                                    + "SELECT CP.CategoryID "
                                                    + "FROM " + q + "LanraVexGallery_Category_Permissions as CP "
                                                    + "INNER JOIN " + q + "UserRoles AS UR  ON CP.RoleID = UR.RoleID "
                                                    + "WHERE CP.CategoryID = @CategoryID AND CP.EditCategory = 1 AND UR.UserID = @UserID UNION "
                                                    + "SELECT CP.CategoryID "
                                                    + "FROM " + q + "LanraVexGallery_Category_Permissions as CP "
                                                    + "WHERE CP.CategoryID = @CategoryID AND CP.EditCategory = 1 AND CP.Unauthenticated = '1' ", conn);

                // UserID feeds the direct user half and the UserRoles half. The anonymous half
                // ignores it, so an anonymous edit row grants edit to any UserID passed in.
                cmd.Parameters.Add("@UserId", System.Data.SqlDbType.Int).Value = UserID;
                cmd.Parameters.Add("@CategoryID", System.Data.SqlDbType.Int).Value = CategoryID;

                // ExecuteScalar returns null when no union half yields a row.
                object i = cmd.ExecuteScalar();

                // Every half selects CP.CategoryID, which equals @CategoryID, so UNION leaves at
                // most one row. Only whether that row exists matters, not its value.
                if (i != null && i != DBNull.Value)
                {
                    hasPermission = true;
                }

                cmd.Dispose();
            }
            // The result is false when no row grants edit, including when the category has no
            // permission rows at all.
            return hasPermission;
        }
    }
}
