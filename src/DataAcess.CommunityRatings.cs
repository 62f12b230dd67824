/*
 * Static helpers that read and write gallery, category, module-settings, role-link,
 * picture-listing, rating, like and download rows in SQL Server. Every method gets its own
 * connection from ConnectionManager.GetDBConnection and prefixes each table name with
 * ConnectionManager.GetObjectQualifier. As a result, no call order is needed, and no state is
 * shared between calls except the DotNetNuke cache entry used by the picture listing. The three
 * lookups at the top and UpdateRating swallow exceptions and return 0; the other methods let
 * database errors reach the caller. Results come back as ints, decimals, filled DataSets, or small
 * settings and voting objects.
 */
using System;
using System.Linq;
using System.Web;
using System.Data;
using System.Data.SqlClient;

using System.Drawing.Imaging;

using Newtonsoft.Json;


namespace LanraVex.Modules.LanraVexGallery
{
    public partial class DataAcess
    {

        #region
        /// <summary>
        /// Returns the GalleryID of the gallery row that matches both the category and the user, or
        /// 0 when there is none. ExecuteScalar yields only the first column of the first row, so if
        /// several rows match, the first one the server returns wins. Because the empty catch also
        /// turns connection and query failures into 0, callers must treat 0 as "not available"
        /// rather than as a real ID.
        /// </summary>
        public static int GetJournalUserGalleryID(int CategoryID, int UserID)
        {
            int result = 0;
            try
            {
                using (SqlConnection conn = ConnectionManager.GetDBConnection())
                {
                    SqlCommand cmd = new SqlCommand("SELECT GalleryID FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Gallery WHERE CategoryID = @CategoryID" + " AND UserID = @UserID", conn);

                    cmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                    cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;



                    // ExecuteScalar returns null when no row matches and DBNull.Value when the
                    // matching row holds NULL. Both are filtered out before the unboxing cast,
                    // which would throw on either one.
                    Object o = cmd.ExecuteScalar();
                    cmd.Dispose();
                    if (o != null && (o != DBNull.Value))
                    {
                        result = (int)o;
                    }


                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Resolves the category named 'Usergalleries' for the portal through nested subqueries.
        /// The portal maps to an AppID in the apps table, that AppID plus the name map to a
        /// CategoryID in Categories, and the outer query keeps it only if the category is listed in
        /// the categories-on-portal table.
        /// </summary>
        public static int GetUserGalleriesCategoryID(int PortalID)
        {
            string Qualifier = ConnectionManager.GetObjectQualifier();
            int result = 0;
            try
            {
                using (SqlConnection conn = ConnectionManager.GetDBConnection())
                {
                    // Each '=' subquery must yield at most one row. If a portal has two app rows,
                    // SQL Server raises an error, which ends in the empty catch and a result of 0.
                    SqlCommand cmd = new SqlCommand("SELECT CategoryID FROM " + Qualifier + "LanraVexGallerycategoriesonportal WHERE CategoryID = (SELECT CategoryID FROM " + Qualifier + "Categories WHERE Name = 'Usergalleries' AND AppID = (SELECT AppID FROM " + Qualifier + "LanraVexGalleryapps WHERE PortalID = @PortalID))", conn);
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    // Unlike the neighbouring lookups, the scalar is unboxed directly. When no row
                    // comes back, the cast of null throws inside the try, so the caller still gets
                    // the default 0.
                    result = (int)cmd.ExecuteScalar();
                    cmd.Dispose();
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Finds the CategoryID of the category named 'Journal' under the app registered for the
        /// portal. It reads Categories directly, without the categories-on-portal check used for
        /// 'Usergalleries'. It uses the same null/DBNull filtering and swallow-to-0 handling as the
        /// gallery lookup.
        /// </summary>
        public static int GetJOurnalCategoryID(int PortalID)
        {
            int result = 0;
            try
            {

                using (SqlConnection conn = ConnectionManager.GetDBConnection())
                {
                    SqlCommand cmd = new SqlCommand("SELECT CategoryID FROM " + ConnectionManager.GetObjectQualifier() + "Categories WHERE Name = 'Journal' AND AppID = (SELECT AppID FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryapps WHERE PortalID = @PortalID)", conn);
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;

                    Object o = cmd.ExecuteScalar();
                    cmd.Dispose();
                    if (o != null && (o != DBNull.Value))
                    {
                        result = (int)o;
                    }


                }
            }
            catch
            {
            }
            return result;
        }


        /// <summary>
        /// Returns the portal's categories that are not hand-built and have no gallery yet, in a
        /// table named CategoryParentKeyName. Each row holds the category ID and a display key made
        /// by joining ParentName and Name. Errors are not caught here and reach the caller.
        /// </summary>
        public static DataSet GetCommunityModeCategories(int PortalID)
        {
            string Qualifier = ConnectionManager.GetObjectQualifier();
            DataSet results = new DataSet();

            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                // The LEFT OUTER JOIN to the galleries table combined with 'GalleryID IS NULL'
                // keeps a category only when no gallery row matches it. CONCAT treats a NULL
                // ParentName as an empty string, so ParentName 'Photos/' with Name 'Trips' gives
                // 'Photos/Trips', and a top-level 'Trips' gives just 'Trips'. Ordering by
                // ParentKey, then SortOrder, then Name keeps children grouped under their parent.
                SqlCommand cmd = new SqlCommand("select cats.categoryID, CONCAT(categories.ParentName, categories.Name) AS parentkeyname from " + Qualifier + "LanraVexGalleryCategories cats INNER JOIN " + Qualifier + "LanraVexGalleryCategoriesOnPortal AS categories ON cats.CategoryID = ( SELECT TOP 1 CategoryID FROM " + Qualifier + "LanraVexGalleryCategoriesOnPortal AS categories WHERE (categories.PortalID = @PortalID AND categories.CategoryID=cats.categoryID)) LEFT OUTER JOIN " + Qualifier + "LanraVexGallerys gallerys ON categories.CategoryID = gallerys.CategoryID WHERE (categories.PortalID = @PortalID AND categories.CategoryID=cats.categoryID) AND(categories.HandBuild = 0) AND gallerys.GalleryID IS NULL ORDER BY categories.ParentKey, categories.SortOrder, categories.Name", conn);
                SqlDataAdapter dap = new SqlDataAdapter(cmd);

                // Adding the parameter after building the adapter works because the adapter holds
                // this same command object, and parameters only need to exist by the time Fill
                // runs.
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;

                // Fill opens and closes the connection itself if it is closed, so this works
                // whatever state GetDBConnection hands back.
                dap.Fill(results, "CategoryParentKeyName");
            }

            return results;
        }

        /// <summary>
        /// Upserts the settings row keyed by ModuleID in one batch: IF EXISTS picks UPDATE for a
        /// known module and INSERT otherwise, so repeated saves for a module keep one row. The ten
        /// setting values come from gms, but the key comes from the ModuleID argument; gms.ModuleID
        /// is never read.
        /// </summary>
        public static void InsertUpdateGalleryModuleSettings(int ModuleID, GalleryModuleSettings gms)
        {
            string Qualifier = ConnectionManager.GetObjectQualifier();
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                // No space separates the closing parenthesis of the IF EXISTS test from UPDATE.
                // T-SQL still parses the batch because ')' ends the token.
                SqlCommand cmd = new SqlCommand("IF EXISTS (SELECT ModuleID FROM " + Qualifier + "LanraVexGalleryModuleSettings WHERE ModuleID = @ModuleID)" +
                                                        "UPDATE " + Qualifier + "LanraVexGalleryModuleSettings SET PortalID = @PortalID, EnableCommunityMode = @EnableCommunityMode, EnableAutoResize = @EnableAutoResize, " +
                                                        "ResizeWidth = @ResizeWidth, ResizeHeight= @ResizeHeight, EnablePostingToJournal = @EnablePostingToJournal, AutoJournalPost = @AutoJournalPost, " +
                                                        "TabToOpenDetails = @TabToOpenDetails, ModuleToOpenDetails = @ModuleToOpenDetails, ModuleToOpenGroupDetails = @ModuleToOpenGroupDetails WHERE ModuleID = @ModuleID " +
                                                        "ELSE INSERT INTO " + Qualifier + "LanraVexGalleryModuleSettings (ModuleID, PortalID, EnableCommunityMode, EnableAutoResize, ResizeWidth, ResizeHeight, EnablePostingToJournal, AutoJournalPost, " +
                                                        "TabToOpenDetails,ModuleToOpenDetails,ModuleToOpenGroupDetails) VALUES (@ModuleID,@PortalID, @EnableCommunityMode, @EnableAutoResize," +
                                                        "@ResizeWidth, @ResizeHeight, @EnablePostingToJournal, @AutoJournalPost, @TabToOpenDetails,@ModuleToOpenDetails,@ModuleToOpenGroupDetails);", conn);
                cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = gms.PortalID;
                cmd.Parameters.Add("@EnableCommunityMode", SqlDbType.Bit).Value = gms.EnableCommunityMode;
                cmd.Parameters.Add("@EnableAutoResize", SqlDbType.Bit).Value = gms.EnableAutoResize;
                cmd.Parameters.Add("@ResizeWidth", SqlDbType.Int).Value = gms.ResizeWidth;
                cmd.Parameters.Add("@ResizeHeight", SqlDbType.Int).Value = gms.ResizeHeight;
                cmd.Parameters.Add("@EnablePostingToJournal", SqlDbType.Bit).Value = gms.EnablePostingToJournal;
                cmd.Parameters.Add("@AutoJournalPost", SqlDbType.Bit).Value = gms.AutoJournalPost;
                cmd.Parameters.Add("@TabToOpenDetails", SqlDbType.Int).Value = gms.TabToOpenDetails;
                cmd.Parameters.Add("@ModuleToOpenDetails", SqlDbType.Int).Value = gms.ModuleToOpenDetails;
                cmd.Parameters.Add("@ModuleToOpenGroupDetails", SqlDbType.Int).Value = gms.ModuleToOpenGroupDetails;

                // The affected-row count is discarded, so the caller learns of failure only
                // through an exception.
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Reads one module's settings into a new GalleryModuleSettings. When no row exists, the
        /// object is returned exactly as its parameterless constructor built it, so callers always
        /// receive an object, never null.
        /// </summary>
        public static GalleryModuleSettings GetGalleryModuleSettings(int ModuleID)
        {
            GalleryModuleSettings gms = new GalleryModuleSettings();
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("SELECT " +
                                                        " ModuleID ," +
                                                        " PortalID, " +
                                                        " EnableCommunityMode, " +
                                                        " EnableAutoResize, " +
                                                        " ResizeWidth, " +
                                                        " ResizeHeight, " +
                                                        " EnablePostingToJournal, " +
                                                        " AutoJournalPost, " +
                                                        " TabToOpenDetails," +
                                                        " ModuleToOpenDetails, " +
                                                        " ModuleToOpenGroupDetails " +
                                                        " FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryModuleSettings " +
                                                        " WHERE ModuleID = @ModuleID", conn);
                cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                // SingleRow asks for one row only; since ModuleID is the only filter, any further
                // rows for the same module are not read.
                SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleRow);
                if (dr.HasRows)
                {
                    dr.Read();
                    // Each column is unboxed by a direct cast. The database types must therefore
                    // match exactly (int for IDs and sizes, bit for flags), and a NULL in any
                    // column throws InvalidCastException.
                    gms.ModuleID = (int)dr["ModuleID"];
                    gms.PortalID = (int)dr["PortalID"];
                    gms.EnableCommunityMode = (Boolean)dr["EnableCommunityMode"];
                    gms.EnableAutoResize = (Boolean)dr["EnableAutoResize"];
                    gms.ResizeWidth = (int)dr["ResizeWidth"];
                    gms.ResizeHeight = (int)dr["ResizeHeight"];
                    gms.EnablePostingToJournal = (Boolean)dr["EnablePostingToJournal"];
                    gms.AutoJournalPost = (Boolean)dr["AutoJournalPost"];
                    gms.TabToOpenDetails = (int)dr["TabToOpenDetails"];
                    gms.ModuleToOpenDetails = (int)dr["ModuleToOpenDetails"];
                    gms.ModuleToOpenGroupDetails = (int)dr["ModuleToOpenGroupDetails"];
                    dr.Close();

                }
                cmd.Dispose();
            }
            return gms;
        }


        /// <summary>
        /// Lists each non-deleted instance of the module named 'LanraVexGallery' that sits on a
        /// non-deleted tab of the portal. Each row carries the tab ID, module ID, tab name and
        /// localized module title, and the rows go into a table named Results.
        /// </summary>
        public static DataSet GetCommunityModulesInPortal(int PortalID)
        {
            DataSet ds = new DataSet();
            string Qualifier = ConnectionManager.GetObjectQualifier();
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                // tmpModules picks instances by the DesktopModuleID of that module name. tmpTabs
                // keeps only live tabs hosting one of those instances, and tmpTitleXML exposes
                // every localized title. The LEFT OUTER JOIN keeps modules with no localization
                // (LocalizedTitle NULL) but gives one row per culture for modules localized
                // several times, so a ModuleID can repeat. Ordering by TabID then ModuleID keeps
                // those repeats next to each other.
                SqlCommand cmd = new SqlCommand("WITH tmpModules AS " +
                                                        "(SELECT TabID,ModuleID FROM " + Qualifier + "Modules WHERE (isdeleted = 0) AND (DesktopModuleID = (SELECT DesktopModuleID FROM " + Qualifier + "DesktopModules WHERE (ModuleName = 'LanraVexGallery'))) AND PortalID =  @PortalID ), " +
                                                        "tmpTabs AS (SELECT TabName, TabID, PortalID FROM " +
                                                        "" + Qualifier + "Tabs WHERE (IsDeleted = 0) AND PortalID = @PortalID AND TabID IN  (SELECT TabID FROM tmpModules)), " +
                                                        "tmpTitleXML AS (SELECT ModuleID, LocalizedTitle, Culture FROM " + Qualifier + "ModuleLocalization) " +
                                                        "SELECT t.TabID," +
                                                        "m.ModuleID, " +
                                                        " t.TabName," +
                                                        "tx.LocalizedTitle  " +
                                                        "FROM tmpTabs t INNER JOIN tmpModules m ON t.TabID=m.TabID " +
                                                        "LEFT OUTER JOIN tmpTitleXML tx ON tx.ModuleID=m.ModuleID " +
                                                        "ORDER BY t.TabID,m.ModuleID;", conn);
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                SqlDataAdapter dap = new SqlDataAdapter(cmd);
                dap.Fill(ds, "Results");
            }
            return ds;
        }

        /// <summary>
        /// Returns, as table GalleryGroupRoles, the roles that appear in the social-group security
        /// table and that the user holds in the portal. Rows carry RoleID and RoleName and are
        /// sorted by name.
        /// </summary>
        public static DataSet GetnewsSocialSecurityGroupsByUser(int PortalID, int UserID)
        {

            DataSet ds = new DataSet();
            string Qualifier = ConnectionManager.GetObjectQualifier();
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                // Only user-role rows with Status = 1 take part. Since the security table can link
                // one role to several galleries and nothing de-duplicates the join, a role appears
                // once per linked gallery. For example, a role linked to galleries 4 and 9 gives
                // two identical rows.
                SqlCommand cmd = new SqlCommand("SELECT gss.RoleID, r.RoleName FROM " +
                                                        "" + Qualifier + "LanraVexGallerySocialGroupSecurity gss INNER JOIN " +
                                                        "" + Qualifier + "Roles r ON gss.RoleID=r.RoleID inner join " +
                                                        "" + Qualifier + "UserRoles ur on gss.roleid = ur.RoleID WHERE " +
                                                        "(r.PortalID = @PortalID) AND (ur.UserID = @UserID) AND (ur.Status = 1) order by r.RoleName", conn);
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                SqlDataAdapter dap = new SqlDataAdapter(cmd);
                dap.Fill(ds, "GalleryGroupRoles");
            }
            return ds;
        }
        /// <summary>
        /// Uses the same three-way join as the by-user query, narrowed to one gallery's security
        /// rows. It lists which of the user's roles are linked to that gallery, and an empty table
        /// means none are.
        /// </summary>
        public static DataSet GetnewsSocialSecurityGroupsByUserAndGalleryID(int PortalID, int UserID, int GalleryID)
        {

            DataSet ds = new DataSet();
            string Qualifier = ConnectionManager.GetObjectQualifier();
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("SELECT gss.RoleID,r.RoleName FROM " +
                                                        "" + Qualifier + "LanraVexGallerySocialGroupSecurity gss INNER JOIN " +
                                                        "" + Qualifier + "Roles r ON gss.RoleID=r.RoleID inner join " +
                                                        "" + Qualifier + "UserRoles ur on gss.roleid = ur.RoleID WHERE " +
                                                        "(r.PortalID = @PortalID) AND (ur.UserID = @UserID) AND (gss.GalleryID = @GalleryID) AND (ur.Status = 1) order by r.RoleName", conn);
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                SqlDataAdapter dap = new SqlDataAdapter(cmd);
                dap.Fill(ds, "GalleryGroupRoles");
            }
            return ds;
        }

        /// <summary>
        /// Adds one gallery-to-role link. The code does not check for an existing pair, so whether
        /// duplicates are rejected rests on the table's own constraints.
        /// </summary>
        public static int InsertGallerySocialGroupSecurity(int GalleryID, int RoleID)
        {
            int iRec = 0;
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("INSERT INTO " + ConnectionManager.GetObjectQualifier() + "LanraVexGallerySocialGroupSecurity (" +
                                                        "GalleryID," +
                                                        "RoleID" +
                                                        ") values (" +
                                                        "@GalleryID," +
                                                        "@RoleID)", conn);
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                cmd.Parameters.Add("@RoleID", SqlDbType.Int).Value = RoleID;
                // An INSERT produces no result set, so ExecuteScalar returns null and
                // Convert.ToInt32(null) gives 0. The return value is therefore 0 whenever the
                // insert succeeds, and failures arrive as exceptions instead.
                Object o = cmd.ExecuteScalar();
                iRec = Convert.ToInt32(o);
                cmd.Dispose();
            }
            return iRec;
        }

        /// <summary>
        /// Removes every role link for the gallery and returns ExecuteNonQuery's affected-row
        /// count. For example, it returns 3 when three roles were linked and 0 when none were.
        /// </summary>
        public static int DeleteGallerySocialGroupSecurity(int GalleryID)
        {
            int iRec = 0;
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("DELETE " +
                                                        "FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGallerySocialGroupSecurity " +
                                                        "WHERE GalleryID = @GalleryID", conn);
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                iRec = cmd.ExecuteNonQuery();
            }
            return iRec;
        }


        /// <summary>
        /// Runs one query for the visible, currently published pictures of the galleries chosen by
        /// GalleryCondition and returns them as table GalleryImages. Rows also carry uploader
        /// names, a download-log count, the caller's own rating, and which table holds the image to
        /// show. GalleryCondition is spliced into the SQL text inside IN (...) in three places, so
        /// it must be a list or subquery valid there, such as '3,7'. SortMethod and SortType must
        /// together form a valid ORDER BY expression.
        /// </summary>
        public static DataSet GetChameleonImagesFromGallerySorting(int PortalId, int ModuleId, string GalleryCondition, Boolean isRandom, string galerySorting, string SortMethod, string SortType, int UserID, string localeCode)
        {
            string Qualifier = ConnectionManager.GetObjectQualifier();
            DataSet results = new DataSet();
            // For example, SortMethod 'CreatedDate' and SortType 'DESC' give 'CreatedDate DESC'.
            // When isRandom is set, this is replaced by newid(), which draws a fresh GUID per row
            // and so a new order on every call.
            string newSortType = SortMethod + " " + SortType;
            if (isRandom)
            {
                newSortType = "newid()";
            }

            // With PortalId 0, ModuleId 412 and localeCode 'en-US', the key is
            // 'OTM=0LanraVexgallery-Pictures:412:en-US'. Only portal, module and locale go into
            // the key, so every anonymous, non-random call for the same three values reads
            // whatever DataSet was stored under it, whatever the other arguments are.
            string cacheKey = string.Format("OTM={0}LanraVexgallery-Pictures:{1}:{2}", PortalId, ModuleId, localeCode);
            // Random ordering is never cached, since a stored copy would keep one fixed order.
            // Signed-in users always query, because each row's UserRatingID depends on their
            // UserID.
            if (UserID == -1 && !isRandom)
            { //anonymous user
                // A hit returns at once without touching the database. On a miss, GetCache yields
                // null, which is why results must be replaced with a fresh DataSet before Fill
                // below.
                results = (DataSet)DotNetNuke.Common.Utilities.DataCache.GetCache(cacheKey);
                if (results != null)
                {
                    return results;
                }
                else
                {
                    results = new DataSet();
                }
            }

            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                // PicturesCount and FileIconUrl are the same on every row. PicturesCount counts
                // all visible pictures in the selected galleries without the publish window or
                // PictureType filter, so it can exceed the rows returned. FileIconUrl comes from
                // the first matching gallery row. UserRatingID is NULL when the user has not rated
                // the picture. ImageColumn names the thumbnails table when a thumbnail row exists
                // for the picture and the pictures table otherwise; with qualifier 'dbo.', for
                // example, it reads 'dbo.LanraVexGalleryThumbnails'. NULL publish or unpublish
                // dates leave that side of the window open.
                string queryString = "SELECT " +
                                                                    " (SELECT COUNT(*) FROM " + Qualifier + "LanraVexGalleryPictures WHERE (" + Qualifier + "LanraVexGalleryPictures.GalleryID IN (" + GalleryCondition + ") " +
                                                                    "AND (" + Qualifier + "LanraVexGalleryPictures.Visible = 1))) AS PicturesCount, " +
                                                                    "" + Qualifier + "LanraVexGalleryPictures.PictureID, " +
                                                                    "" + Qualifier + "LanraVexGalleryPictures.PictureName, " +
                                                                    "" + Qualifier + "LanraVexGalleryPictures.Title, " +
                                                                    "" + Qualifier + "LanraVexGalleryPictures.Description, " +
                                                                    "" + Qualifier + "LanraVexGalleryPictures.SortOrder, " +
                                                                    "" + Qualifier + "LanraVexGalleryPictures.Likes, " +
                                                                    "" + Qualifier + "LanraVexGalleryPictures.Visible, " +
                                                                    "" + Qualifier + "LanraVexGalleryPictures.Downloads, " +
                                                                    "" + Qualifier + "LanraVexGalleryPictures.CreatedDate, " +
                                                                    "" + Qualifier + "LanraVexGalleryPictures.Height, " +
                                                                    "" + Qualifier + "LanraVexGalleryPictures.Width, " +

                                                                    "" + Qualifier + "LanraVexGalleryPictures.ExternalVideoPath, " +
                                                                    "" + Qualifier + "LanraVexGalleryPictures.ExternalVideoPlaceHolderImageFilePath, " +

                                                                    "" + Qualifier + "LanraVexGalleryPictures.Enabled, " +
                                                                    "" + Qualifier + "LanraVexGalleryPictures.ContentItemID, " +
                                                                    "" + Qualifier + "LanraVexGalleryPictures.UploadedBy, " +
                                                                    "" + Qualifier + "LanraVexGalleryPictures.FileSize, " +
                                                                    "" + Qualifier + "LanraVexGalleryPictures.FileExtension, " +
                                                                    "" + Qualifier + "Users.DisplayName AS ImagePosterName, " +
                                                                    "" + Qualifier + "Users.LastName AS ImagePosterLastName, " +
                                                                    "" + Qualifier + "Users.FirstName AS ImagePosterFirstName, " +

                                                                    "(SELECT TOP 1 FileIconUrl FROM " + Qualifier + "LanraVexGalleryGalleries WHERE GalleryID IN (" + GalleryCondition + ")) AS FileIconUrl, " +


                                                                    "(SELECT COUNT(DownloadsID) FROM " + Qualifier + "LanraVexGalleryMediaDownloads WHERE PictureID=" + Qualifier + "LanraVexGalleryPictures.PictureID) AS ActualDownloads, " +
                                                                    "" + Qualifier + "LanraVexGalleryPictures.GalleryID, " +
                                                                    "" + Qualifier + "LanraVexGalleryPictures.PictureIsFolder, " +
                                                                    "" + Qualifier + "LanraVexGalleryPictures.PictureIsLink, " +
                                                                    "" + Qualifier + "LanraVexGalleryPictures.PictureLink, " +
                                                                    "" + Qualifier + "LanraVexGalleryPictures.PictureURL, " +

                                                                    "" + Qualifier + "LanraVexGalleryPictures.PublishDate, " +
                                                                    "" + Qualifier + "LanraVexGalleryPictures.UnpublishDate, " +

                                                                    "" + Qualifier + "LanraVexGalleryPictures.PictureType, " +
                                                                    "" + Qualifier + "LanraVexGalleryPictures.ID, " +
                                                                    "" + Qualifier + "LanraVexGalleryPictures.MediaType, " +
                                                                    "" + Qualifier + "LanraVexGalleryPictures.SubDir, " +
                                                                    "" + Qualifier + "LanraVexGalleryPictures.Thumb, " +
                                                                    "" + Qualifier + "LanraVexGalleryPictures.ThumbSm, " +
                                                                    "" + Qualifier + "LanraVexGalleryPictures.Caption, " +
                                                                    "" + Qualifier + "LanraVexGalleryPictures.GalleryTitle, " +
                                                                    "" + Qualifier + "LanraVexGalleryPictures.GalleryDescription, " +
                                                                    "" + Qualifier + "LanraVexGalleryPictures.MediaID, " +
                                                                    "" + Qualifier + "LanraVexGalleryPictures.UserId, " +
                                                                    "" + Qualifier + "LanraVexGalleryPictures.ThumbnailUrl, " +
                                                                    "" + Qualifier + "LanraVexGalleryPictures.Title, " +
                                                                    "" + Qualifier + "LanraVexGalleryPictures.FileName, " +
                                                                    "" + Qualifier + "LanraVexGalleryPictures.UploadDT, " +
                                                                    "" + Qualifier + "LanraVexGalleryPictures.HiresUrl, " +
                                                                    "" + Qualifier + "LanraVexGalleryPictures.MediaVendor, " +
                                                                    "" + Qualifier + "LanraVexGalleryPictures.Rating, " +
                                                                    "" + Qualifier + "LanraVexGalleryPictures.JournalId, " +
                                                                    "(SELECT TOP 1 Rating FROM " + Qualifier + "LanraVex_Gallery_MediaItemsUserRating WHERE MediaID = " + Qualifier + "LanraVexGalleryPictures.PictureID AND UserID = @UserID) AS UserRatingID, " +

                                                                    " CASE WHEN EXISTS" +
                                                                    "(SELECT TOP 1 " + Qualifier + "LanraVexGalleryThumbnails.ThumbnailImage FROM " + Qualifier + "LanraVexGalleryThumbnails " +
                                                                    "WHERE " + Qualifier + "LanraVexGalleryPictures.PictureID = " + Qualifier + "LanraVexGalleryThumbnails.PictureID) " +
                                                                    $@"THEN '{Qualifier}LanraVexGalleryThumbnails' " +
                                                                    $@"ELSE '{Qualifier}LanraVexGalleryPictures' END AS ImageColumn " +
                                                                    "FROM " + Qualifier + "LanraVexGalleryPictures LEFT OUTER JOIN " +
                                                                    "" + Qualifier + "Users ON " + Qualifier + "LanraVexGalleryPictures.UploadedBy=" + Qualifier + "Users.UserID " +
                                                                    "WHERE (" + Qualifier + "LanraVexGalleryPictures.GalleryID IN (" + GalleryCondition + ")) AND (" + Qualifier + "LanraVexGalleryPictures.Visible = 1) " +
                                                                    "    AND (([PublishDate] IS NULL) OR ([PublishDate] <= @CurrentDate)) AND (([UnpublishDate] IS NULL) OR ([UnpublishDate] >= @CurrentDate)) " +
                                                                    "    AND (" + Qualifier + "LanraVexGalleryPictures.PictureType LIKE @galerySorting) " +
                                                                    " ORDER BY " + newSortType;

                SqlCommand cmd = new SqlCommand(queryString, conn);

                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                cmd.Parameters.Add("@localeCode", SqlDbType.NVarChar, 20).Value = localeCode;
                // UTC now is taken once, so both publish bounds are compared against the same
                // instant, and stored dates are read as UTC.
                cmd.Parameters.Add("@CurrentDate", SqlDbType.DateTime).Value = DateTime.UtcNow;
                // A null galerySorting becomes an empty pattern, and LIKE '' matches only empty
                // PictureType values. A pattern such as '%' matches every non-NULL type.
                cmd.Parameters.Add("@galerySorting", SqlDbType.NVarChar).Value = galerySorting ?? string.Empty;
                SqlDataAdapter dap = new SqlDataAdapter(cmd);
                dap.Fill(results, "GalleryImages");
                // The DataSet is stored only after Fill returns. An exception from the query
                // therefore leaves the cache as it was, and the next anonymous call queries again.
                if (UserID == -1 && !isRandom)
                {
                    CacheController.SetCache(cacheKey, results);
                }
            }
            return results;
        }

        /// <summary>
        /// Averages every RatingValue row for the picture. AVG over no rows gives NULL, which is
        /// returned as 0, so 0 stands both for "unrated" and for a real zero average. The unboxing
        /// cast needs the server to hand back a decimal; for decimal ratings of 4 and 5, the result
        /// is 4.5.
        /// </summary>
        public static decimal GetRating(int PictureID)
        {
            decimal result = 0;
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("SELECT avg(RatingValue) FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryRating WHERE PictureID =  @PictureID", conn);

                cmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;

                Object o = cmd.ExecuteScalar();
                if (o != null && o != DBNull.Value) result = (decimal)o;


            }//using

            return result;
        }


        /// <summary>
        /// Upserts one user's rating of a picture. IF NOT EXISTS inserts a row with the value and
        /// the UTC time; otherwise it overwrites both, so each user keeps one rating per picture
        /// through this method and re-rating replaces the old one. The return value is
        /// ExecuteNonQuery's affected-row count for whichever branch ran.
        /// </summary>
        public static int UpdateRating(int UserID, int PictureID, decimal RatingValue)
        {
            string Qualifier = ConnectionManager.GetObjectQualifier();

            int result = 0;
            try
            {
                using (SqlConnection conn = ConnectionManager.GetDBConnection())
                {
                    SqlCommand cmd = new SqlCommand("IF NOT EXISTS (SELECT UserID FROM " + Qualifier + "LanraVexGalleryRating WHERE UserID = @UserID AND PictureID = @PictureID)" +
                                                            "INSERT INTO " + Qualifier + "LanraVexGalleryRating (UserID, PictureID, RatingValue, RatingDate) VALUES(@UserID, @PictureID, @RatingValue, @RatingDate) " +
                                                            "ELSE UPDATE " + Qualifier + "LanraVexGalleryRating SET RatingValue=@RatingValue, RatingDate=@RatingDate WHERE (UserID=@UserID) AND (PictureID=@PictureID)", conn);

                    cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                    cmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                    cmd.Parameters.Add("@RatingValue", SqlDbType.Int).Value = RatingValue;
                    cmd.Parameters.Add("@RatingDate", SqlDbType.DateTime).Value = DateTime.UtcNow;
                    result = cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }//using

            }//try
            catch
            {
                // A swallowed exception returns the initial 0, the same as a statement that
                // changed nothing, so callers can only test for a positive count.
                return result;
            }

            return result;
        }

        /// <summary>
        /// Records a user's vote on a picture the first time and reports the picture's Likes plus
        /// the user's vote as 1 or -1. On a first vote, the batch adds one to NumberOfLikes in the
        /// items table only for a like, selects Likes from the pictures table, then inserts the
        /// vote row with IsLike set to the flag. Later calls change nothing and report the stored
        /// vote, so a user can neither vote twice nor switch a vote here.
        /// </summary>
        public static UserMediaVotingResult IncreaseNumberOfLikes(int PictureID, int UserID, int UserVote)
        {
            string Qualifier = ConnectionManager.GetObjectQualifier();

            UserMediaVotingResult result = new UserMediaVotingResult();
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("IF NOT EXISTS (" +
                                                        "SELECT UserID FROM " + Qualifier + "LanraVexGalleryVotes WHERE PictureID = @PictureID AND UserID = @UserID" +
                                                        ") BEGIN " +
                                                            "UPDATE " + Qualifier + "LanraVexGallery_Items SET NumberOfLikes = NumberOfLikes + 1 WHERE PictureID = @PictureID AND @UserVoteFlag = 1 " +

                                                            "SELECT Likes As MediaLikes," +
                                                            "(CASE WHEN@UserVoteFlag = 1 THEN 1 ELSE -1 END) AS UserVote FROM " + Qualifier + "LanraVexGalleryPictures " +
                                                            " WHERE PictureID = @PictureID INSERT INTO " + Qualifier + "LanraVexGalleryVotes (UserID, PictureID, IsLike) VALUES (@UserID, @PictureID, @UserVoteFlag)" +
                                                        " END " +
                                                        " ELSE BEGIN " +
                                                            " SELECT Likes As MediaLikes, " +
                                                                    "(CASE WHEN(SELECT IsLike FROM " + Qualifier + "LanraVexGalleryVotes WHERE PictureID = @PictureID AND UserID = @UserID) = 1 THEN 1 ELSE -1 END) AS UserVote " +
                                                               "FROM " + Qualifier + "LanraVexGalleryPictures WHERE PictureID = @PictureID " +
                                                        " END", conn);

                cmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                // Only UserVote 1 becomes bit 1. For example, UserVote 1 adds a like and reports
                // 1, while 0 or -1 store IsLike 0, add nothing and report -1.
                cmd.Parameters.Add("@UserVoteFlag", SqlDbType.Bit).Value = UserVote == 1;

                SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleRow);
                // If the picture row does not exist, the SELECT returns nothing and result keeps
                // the default values of a new UserMediaVotingResult.
                if (dr.HasRows)
                {
                    dr.Read();

                    // Convert.ToInt32 accepts whatever numeric type the server returns for Likes
                    // and the CASE expression, but a NULL Likes throws here.
                    result.mediaLikes = Convert.ToInt32(dr["MediaLikes"]);
                    result.userVote = Convert.ToInt32(dr["UserVote"]);

                }
                dr.Close();
                cmd.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Logs one download. The batch adds one to Downloads on the picture's items row and then
        /// inserts a log row with the user and the client address. Those log rows are what the
        /// picture listing counts as ActualDownloads, alongside the stored Downloads column.
        /// </summary>
        public static void InsertMediaDownloadInfo(int PictureID, int UserID, string DownloadIP)
        {
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("" +
                                                        "UPDATE " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Items SET Downloads = Downloads + 1 WHERE PictureID = @PictureID " +

                                                        "INSERT INTO " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryMediaDownloads (PictureID, UserID, DownloadIP) " +
                                                        " VALUES(@PictureID, @UserID, @DownloadIP) ", conn);


                cmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                // The anonymous marker -1 is stored as SQL NULL, not as -1. The (object) cast lets
                // the conditional mix DBNull and int.
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID == -1 ? DBNull.Value : (object)UserID;
                // For variable-length types, the parameter size caps the value sent, so a
                // DownloadIP longer than 50 characters is cut to 50.
                cmd.Parameters.Add("@DownloadIP", SqlDbType.NVarChar, 50).Value = DownloadIP;

                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
        }


        #endregion
    }//class
}//namespace
