/*
 * Reads gallery categories, galleries and single media items from the database, updates their view
 * and edit permission flags, and runs two DataSet queries: gallery module instances per portal and
 * geotagged media within a radius. Every method builds plain SQL text and prefixes each table with
 * the string from ConnectionManager.GetObjectQualifier(), while all caller values travel as typed
 * parameters. Each method gets its own connection from ConnectionManager.GetDBConnection() inside
 * a using block, so nothing is shared between calls except the DataCache. When no row matches, the
 * object loaders return a freshly constructed model with its default values rather than null.
 * LoadGalleryInfoByGalleryIDTitleAndDescription reads through that cache, and
 * ClearNewsAndRotatorCacheByPortal drops two other per-portal cache keys.
 */
using System;
using System.Collections.Generic;
using DotNetNuke.Entities.Users;
using System.Web.Security;
using System.Web;
using System.Xml;
using System.Data;
using System.Xml.XPath;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Common.Utilities;
using LanraVex.Modules.LanraVexGallery.Models;
using DotNetNuke.Entities.Portals;

namespace LanraVex.Modules.LanraVexGallery
{
    public partial class DataAcess
    {
        /// <summary>
        /// Returns the category with this ID in the given locale, or a new, unfilled CategoryInfo
        /// when the pair has no row, so callers cannot tell "missing" from an empty category by a
        /// null check.
        /// </summary>
        public static CategoryInfo LoadCategoryInfo(int CategoryID, string localeCode)
        {
            // The qualifier is prepended to every table name in the statement below, so the same
            // query works whatever prefix the database tables carry.
            string _ownerName = ConnectionManager.GetObjectQualifier();
            CategoryInfo oCategory = new CategoryInfo();

            // No Open call is made here, so the command runs on the connection in whatever state
            // GetDBConnection hands it over.
            using (System.Data.SqlClient.SqlConnection con = ConnectionManager.GetDBConnection())
            {
                // Only the table prefix is concatenated into the text; the ID and locale are bound
                // as parameters so their values never become part of the SQL.
                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("Select " + _ownerName + "LanraVexGallery_Categories.CategoryID, " + _ownerName + "LanraVexGallery_Categories.Title, " + _ownerName + "LanraVexGallery_Categories.[Description], " + _ownerName + "LanraVexGallery_Categories.AllUsersView, " + _ownerName + "LanraVexGallery_Categories.AllUsersEdit From " + _ownerName + "LanraVexGallery_Categories WHERE " + _ownerName + "LanraVexGallery_Categories.CategoryID = @CategoryID AND " + _ownerName + "LanraVexGallery_Categories.LocaleCode = @LocaleCode", con);
                cmd.Parameters.Add("@CategoryID", System.Data.SqlDbType.Int).Value = CategoryID;
                // The locale parameter is declared as NVarChar(20); a longer locale code would not
                // fit this declared size.
                cmd.Parameters.Add("@LocaleCode", System.Data.SqlDbType.NVarChar, 20).Value = localeCode;
                // SingleRow signals that only the first matching row is wanted, which fits the
                // lookup by CategoryID plus LocaleCode.
                System.Data.SqlClient.SqlDataReader dr = cmd.ExecuteReader(System.Data.CommandBehavior.SingleRow);

                if (dr.HasRows)
                {
                    // Each pass assigns every field, so if more than one row were read, the last
                    // row's values would be the ones returned.
                    while (dr.Read())
                    {
                        // These columns are unboxed directly with no DBNull check, so they are
                        // expected to hold values of exactly these types for every stored
                        // category.
                        oCategory.CategoryID = (int)dr["CategoryID"];
                        oCategory.Title = (string)dr["Title"];
                        oCategory.Description = (string)dr["Description"];
                        oCategory.ViewAll = (bool)dr["AllUsersView"];
                        oCategory.EditAll = (bool)dr["AllUsersEdit"];
                    }
                }
                cmd.Dispose();

            }
            return oCategory;
        }

        /// <summary>
        /// Returns the gallery with this ID in the given locale together with its parent category,
        /// or a new, unfilled GalleryInfo when no row matches. In that case ParentCategory is not
        /// assigned here.
        /// </summary>
        public static GalleryInfo LoadGalleryInfoByGalleryID(int GalleryID, string localeCode)
        {
            string _ownerName = ConnectionManager.GetObjectQualifier();
            GalleryInfo oGallery = new GalleryInfo();

            using (System.Data.SqlClient.SqlConnection con = ConnectionManager.GetDBConnection())
            {
                // The left join keeps the gallery row even when its CategoryID has no matching
                // category; the category columns then come back NULL. The category description is
                // aliased as CategoryDecription, and the reader below must use that exact
                // spelling.
                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("Select " + _ownerName + "LanraVexGallery_Galleries.GalleryID, " + _ownerName + "LanraVexGallery_Galleries.Title, " + _ownerName + "LanraVexGallery_Galleries.[Description], " + _ownerName + "LanraVexGallery_Galleries.DateCreated, " + _ownerName + "LanraVexGallery_Galleries.DateLastModified, " + _ownerName + "LanraVexGallery_Galleries.PublishDate, " + _ownerName + "LanraVexGallery_Galleries.ExpireDate, " + _ownerName + "LanraVexGallery_Galleries.AllUsersView, " + _ownerName + "LanraVexGallery_Galleries.AllUsersEdit, " + _ownerName + "LanraVexGallery_Galleries.Active, " + _ownerName + "LanraVexGallery_Galleries.Approved, " + _ownerName + "LanraVexGallery_Galleries.NumberOfViews, " + _ownerName + "LanraVexGallery_Categories.CategoryID, " + _ownerName + "LanraVexGallery_Categories.Title As CategoryTitle, " + _ownerName + "LanraVexGallery_Categories.[Description] As CategoryDecription From " + _ownerName + "LanraVexGallery_Galleries Left Join " + _ownerName + "LanraVexGallery_Categories On " + _ownerName + "LanraVexGallery_Galleries.CategoryID = " + _ownerName + "LanraVexGallery_Categories.CategoryID WHERE " + _ownerName + "LanraVexGallery_Galleries.GalleryID = @GalleryID AND " + _ownerName + "LanraVexGallery_Galleries.LocaleCode = @LocaleCode", con);
                cmd.Parameters.Add("@GalleryID", System.Data.SqlDbType.Int).Value = GalleryID;
                cmd.Parameters.Add("@LocaleCode", System.Data.SqlDbType.NVarChar, 20).Value = localeCode;
                System.Data.SqlClient.SqlDataReader dr = cmd.ExecuteReader(System.Data.CommandBehavior.SingleRow);
                if (dr.HasRows)
                {
                    // The category object is created only once a row exists, and it is attached
                    // after the loop, so a gallery with no category still gets a CategoryInfo
                    // whose fields keep their defaults.
                    CategoryInfo oCategory = new CategoryInfo();
                    while (dr.Read())
                    {
                        oGallery.GalleryID = (int)dr["GalleryID"];
                        oGallery.Title = (string)dr["Title"];
                        oGallery.Description = (string)dr["Description"];
                        oGallery.DateCreated = (DateTime)dr["DateCreated"];
                        oGallery.DateLastModified = (DateTime)dr["DateLastModified"];
                        // PublishDate and ExpireDate are optional columns; when they are NULL the
                        // gallery keeps whatever default values the model starts with.
                        if (dr["PublishDate"] != DBNull.Value)
                        {
                            oGallery.PublishDate = (DateTime)dr["PublishDate"];
                        }
                        if (dr["ExpireDate"] != DBNull.Value)
                        {
                            oGallery.ExpireDate = (DateTime)dr["ExpireDate"];
                        }
                        oGallery.ViewAll = (bool)dr["AllUsersView"];
                        oGallery.EditAll = (bool)dr["AllUsersEdit"];
                        oGallery.Active = (bool)dr["Active"];
                        oGallery.Approved = (bool)dr["Approved"];
                        oGallery.NumberOfViews = (int)dr["NumberOfViews"];
                        // The category fields are set only when the left join found a category,
                        // because CategoryID is NULL otherwise.
                        if (dr["CategoryID"] != DBNull.Value)
                        {
                            oCategory.CategoryID = (int)dr["CategoryID"];
                            oCategory.Title = (string)dr["CategoryTitle"];
                            oCategory.Description = (string)dr["CategoryDecription"];
                        }
                    }
                    // Attached outside the loop, so it happens once per call even if the reader
                    // returned several rows.
                    oGallery.ParentCategory = oCategory;
                }
                cmd.Dispose();
                dr.Close();

            }
            return oGallery;
        }

        /// <summary>
        /// Loads one media item in the given locale with its uploader and tags. Any exception is
        /// logged and swallowed, so the caller receives whatever had been filled in before the
        /// failure, or an empty GalleryMedia.
        /// </summary>
        public static GalleryMedia LoadSingleMediaWithInfo(int PictureID, string localCode)
        {
            string _ownerName = ConnectionManager.GetObjectQualifier();
            GalleryMedia oMedia = new GalleryMedia();
            try
            {
                using (System.Data.SqlClient.SqlConnection con = ConnectionManager.GetDBConnection())
                {
                    // The left outer join with the Users table keeps the media row even when no
                    // user matches UploaderUserID, leaving DisplayName NULL for the author
                    // fallback further down.
                    string Query = @"SELECT
                                    " + _ownerName + @"LanraVexGallery_Libraries.PortalID,
                                    " + _ownerName + @"LanraVexGallery_Libraries.PictureID,
                                    " + _ownerName + @"LanraVexGallery_Libraries.UploaderUserID,
                                    " + _ownerName + @"LanraVexGallery_Libraries.GalleryID,
                                    " + _ownerName + @"LanraVexGallery_Libraries.FileName,
                                    " + _ownerName + @"LanraVexGallery_Libraries.Title,
                                    " + _ownerName + @"LanraVexGallery_Libraries.Subtitle,
                                    " + _ownerName + @"LanraVexGallery_Libraries.[Description],
                                    " + _ownerName + @"LanraVexGallery_Libraries.ThumbUrl,
                                    " + _ownerName + @"LanraVexGallery_Libraries.MediaType,
                                    " + _ownerName + @"LanraVexGallery_Libraries.ShortEmbedUrl,
                                    " + _ownerName + @"LanraVexGallery_Libraries.ViewerThumb,
                                    " + _ownerName + @"LanraVexGallery_Libraries.Info,
                                    " + _ownerName + @"LanraVexGallery_Libraries.StartupImage,
                                    " + _ownerName + @"LanraVexGallery_Libraries.HiResVersion,
                                    " + _ownerName + @"LanraVexGallery_Libraries.JournalId,
                                    " + _ownerName + @"LanraVexGallery_Libraries.RatingCount,
                                    " + _ownerName + @"LanraVexGallery_Libraries.RatingValue,
                                    " + _ownerName + @"LanraVexGallery_Libraries.DateUploaded,
                                    " + _ownerName + @"LanraVexGallery_Libraries.FileSize,
                                    " + _ownerName + @"LanraVexGallery_Libraries.MediaLink,
                                    " + _ownerName + @"LanraVexGallery_Libraries.ExifMetaData,
                                    " + _ownerName + @"LanraVexGallery_Libraries.GPSLatitude,
                                    " + _ownerName + @"LanraVexGallery_Libraries.GPSLongitude,
                                    " + _ownerName + @"Users.DisplayName,
                                    " + _ownerName + @"LanraVexGallery_Libraries.Tags
                                    FROM " + _ownerName + @"LanraVexGallery_Libraries
                                    LEFT OUTER JOIN " + _ownerName + @"Users ON " + _ownerName + @"LanraVexGallery_Libraries.UploaderUserID = " + _ownerName + @"Users.UserID
                                    WHERE " + _ownerName + @"LanraVexGallery_Libraries.PictureID = @PictureID AND " + _ownerName + @"LanraVexGallery_Libraries.LocaleCode = @localCode";

                    System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(Query, con);
                    // Parameters are bound by name, so adding @localCode before @PictureID does
                    // not matter to SQL Server.
                    cmd.Parameters.Add("@localCode", System.Data.SqlDbType.NVarChar, 20).Value = localCode;
                    cmd.Parameters.Add("@PictureID", System.Data.SqlDbType.Int).Value = PictureID;
                    System.Data.SqlClient.SqlDataReader dr = cmd.ExecuteReader(System.Data.CommandBehavior.SingleRow);
                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            // Unboxing needs the column's exact CLR type: FileSize must come back
                            // as a 64-bit integer, RatingValue as decimal and the GPS columns as
                            // float. Any mismatch throws InvalidCastException, which ends up in
                            // the catch below.
                            oMedia.PortalID = (int)dr["PortalID"];
                            oMedia.PictureID = (int)dr["PictureID"];
                           oMedia.UploaderUserID = (int)dr["UploaderUserID"];
                            if (dr["GalleryID"] != DBNull.Value)
                            {
                                oMedia.GalleryID = (int)dr["GalleryID"];
                            }
                            oMedia.FileName = (string)dr["FileName"];
                            if (dr["Title"] != DBNull.Value)
                            {
                                oMedia.Title = (string)dr["Title"];
                            }
                            if (dr["Subtitle"] != DBNull.Value)
                            {
                                oMedia.Subtitle = (string)dr["Subtitle"];
                            }
                            if (dr["Description"] != DBNull.Value)
                            {
                                oMedia.Description = (string)dr["Description"];
                            }
                            oMedia.ThumbUrl = (string)dr["ThumbUrl"];
                            oMedia.MediaType = (string)dr["MediaType"];
                            if (dr["ShortEmbedUrl"] != DBNull.Value)
                            {
                                oMedia.ShortEmbedUrl = (string)dr["ShortEmbedUrl"];
                            }
                            if (dr["ViewerThumb"] != DBNull.Value)
                            {
                                oMedia.ViewerThumb = (string)dr["ViewerThumb"];
                            }
                            if (dr["Info"] != DBNull.Value)
                            {
                                oMedia.Info = (string)dr["Info"];
                            }
                            if (dr["StartupImage"] != DBNull.Value)
                            {
                                oMedia.StartupImage = (string)dr["StartupImage"];
                            }
                            if (dr["HiResVersion"] != DBNull.Value)
                            {
                                oMedia.HiResVersion = (string)dr["HiResVersion"];
                            }
                            if (dr["JournalId"] != DBNull.Value)
                            {
                                // Unboxing a boxed int to int? succeeds, so a stored journal id
                                // becomes a non-null JournalId; a NULL column leaves the property
                                // untouched.
                                oMedia.JournalId = (int?)(dr["JournalId"]);
                            }
                            if (dr["RatingCount"] != DBNull.Value)
                            {
                                oMedia.RatingCount = (int)dr["RatingCount"];
                            }
                            if (dr["RatingValue"] != DBNull.Value)
                            {
                                oMedia.RatingValue = (decimal)dr["RatingValue"];
                            }
                            if (dr["DateUploaded"] != DBNull.Value)
                            {
                                oMedia.DateUploaded = (DateTime)dr["DateUploaded"];
                            }
                            if (dr["FileSize"] != DBNull.Value)
                            {
                                oMedia.FileSize = (long)dr["FileSize"];
                            }

                            if (dr["MediaLink"] != DBNull.Value)
                            {
                                oMedia.MediaLink = (string)dr["MediaLink"];
                            }

                            if (dr["ExifMetaData"] != DBNull.Value)
                            {
                                oMedia.ExifMetaData = (string)dr["ExifMetaData"];
                            }

                            if (dr["GPSLatitude"] != DBNull.Value)
                            {
                                oMedia.GPSLatitude = (double)dr["GPSLatitude"];
                            }

                            if (dr["GPSLongitude"] != DBNull.Value)
                            {
                                oMedia.GPSLongitude = (double)dr["GPSLongitude"];
                            }                            

                            // A new author object is built for every row read. UserID becomes -1
                            // and DisplayName becomes "Un-Known" when the respective column is
                            // NULL, so ItemUploader is always set for a found row.
                            GalleryAuthorInfo oAuthor = new GalleryAuthorInfo();
                            if (dr["UploaderUserID"] != DBNull.Value)
                            {
                                oAuthor.UserID = (int)dr["UploaderUserID"];
                            }
                            else
                            {
                                oAuthor.UserID = -1;
                            }

                            if (dr["DisplayName"] != DBNull.Value)
                            {
                                oAuthor.DisplayName = (string)dr["DisplayName"];
                            }
                            else
                            {
                                oAuthor.DisplayName = "Un-Known";
                            }

                            oMedia.ItemUploader = oAuthor;


                            // Get the tags
                            if (dr["Tags"] != DBNull.Value)
                            {
                                // Tags is only created when the column has a value, so an item
                                // without tags leaves the property as the model initialises it.
                                oMedia.Tags = new List<Models.Tag>();
                                XmlDocument doc = new XmlDocument();
                                // The stored value is wrapped in a <tags> element so that a
                                // sequence of sibling elements parses as one document. For
                                // example, two stored <tag .../> elements become children of that
                                // root, giving two entries.
                                doc.LoadXml("<tags>" + dr["Tags"].ToString() + "</tags>");
                                XmlNode root = doc.DocumentElement;
                                foreach (XmlNode node in root)
                                {
                                    Models.Tag t = new Models.Tag();
                                    // Each child element must carry Id, PortalId, Name and Added
                                    // attributes. A missing one makes Attributes[...] return null,
                                    // and a non-numeric or unparsable value makes Convert throw.
                                    // Either way the catch stops the loop with the tags read so
                                    // far.
                                    t.TagId = Convert.ToInt32(node.Attributes["Id"].Value);
                                    t.PortalId = Convert.ToInt32(node.Attributes["PortalId"].Value);
                                    t.Name = Convert.ToString(node.Attributes["Name"].Value);
                                    // Convert.ToDateTime parses with the current thread culture,
                                    // so the Added text must be in a format that culture accepts.
                                    t.DateAdded = Convert.ToDateTime(node.Attributes["Added"].Value);
                                    oMedia.Tags.Add(t);
                                }

                            }
                        }
                        // Advances past the single result set once the row has been read; the
                        // reader is closed right after.
                        dr.NextResult();
                    }
                    dr.Close();
                    cmd.Dispose();
                }
            }
            catch (Exception ex)
            {                
                // When InnerException is null, concatenation turns it into an empty string, so the
                // logged text then starts with ": " followed by the message.
                LogMessage(ex.InnerException + ": " + ex.Message, "DataAccess", 1, 1, new PortalSettings());                
            }
            return oMedia;
        }

        /// <summary>
        /// Cached lookup of a gallery's title and description. The key holds portal, gallery and
        /// locale, so each combination is cached on its own. For example, portal 0, gallery 12 and
        /// "en-US" give LanraVexGallery_GalleryInfo_0_12_en-US.
        /// </summary>
        public static GalleryInfo LoadGalleryInfoByGalleryIDTitleAndDescription(int PortalID, int GalleryID, string localeCode)
        {
            // The qualifier is read before the cache check, although only the query on a cache
            // miss uses it.
            string _ownerName = ConnectionManager.GetObjectQualifier();

            string cacheKey = String.Format("LanraVexGallery_GalleryInfo_{0}_{1}_{2}", PortalID, GalleryID, localeCode);

            // The cast succeeds for null, so a missing key falls through to the database query.
            GalleryInfo oGallery = (GalleryInfo)DataCache.GetCache(cacheKey);

            if (oGallery != null)
            {
                return oGallery;            
            }
            else
            {

            // On a miss, a new object is built, filled from the first matching row if any, and
            // cached.
            oGallery = new GalleryInfo();

            using (System.Data.SqlClient.SqlConnection con = ConnectionManager.GetDBConnection())
            {
                // The inner join with DesktopModules means a gallery whose DesktopModuleInstanceId
                // has no matching module row is treated as not found. WITH (nolock) reads without
                // taking shared locks, so uncommitted changes can be seen.
                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("SELECT " + _ownerName + "LanraVexGallery_Galleries.GalleryID, " + _ownerName + "LanraVexGallery_Galleries.Title, " + _ownerName + "LanraVexGallery_Galleries.Description, " + _ownerName + "DesktopModules.FriendlyName FROM " + _ownerName + "LanraVexGallery_Galleries WITH (nolock) INNER JOIN " + _ownerName + "DesktopModules ON " + _ownerName + "LanraVexGallery_Galleries.DesktopModuleInstanceId = " + _ownerName + "DesktopModules.DesktopModuleID WHERE " + _ownerName + "LanraVexGallery_Galleries.GalleryID = @GalleryID AND " + _ownerName + "LanraVexGallery_Galleries.LocaleCode = @LocaleCode", con);
                cmd.Parameters.Add("@GalleryID", System.Data.SqlDbType.Int).Value = GalleryID;
                cmd.Parameters.Add("@LocaleCode", System.Data.SqlDbType.NVarChar, 20).Value = localeCode;                
                System.Data.SqlClient.SqlDataReader dr = cmd.ExecuteReader(System.Data.CommandBehavior.SingleRow);
                if (dr.HasRows)
                {
                    
                    while (dr.Read())
                    {
                        oGallery.GalleryID = (int)dr["GalleryID"];
                        oGallery.Title = (string)dr["Title"];
                        oGallery.Description = (string)dr["Description"];
                    }
                }
                    cmd.Dispose();
                    dr.Close();                

                    // The object is cached even when no row was found, so later calls with the
                    // same key return the unfilled GalleryInfo from cache without querying again.
                    // No code in this class removes this key.
                    CacheController.SetCache(cacheKey, oGallery);
                }
            }
            return oGallery;
        }

        /// <summary>
        /// Sets both permission flags on one category and returns ExecuteNonQuery's affected-row
        /// count: 0 when no row has this CategoryID, 1 for a single match.
        /// </summary>
        public static int UpdateCategoryPermissions(int CategoryID, bool AllUsersView, bool AllUsersEdit)
        {
            int result = 0;

            using (System.Data.SqlClient.SqlConnection con = ConnectionManager.GetDBConnection())
            {
                // The table named in this UPDATE is the one these flags are written to; the
                // statement contains no LocaleCode condition, so every locale row sharing the
                // CategoryID is updated.
                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("UPDATE " + ConnectionManager.GetObjectQualifier() + "LanraVex_Gallery_Categories SET AllUsersView = @AllUsersView, AllUsersEdit = @AllUsersEdit WHERE CategoryID = @CategoryID", con);
                cmd.Parameters.Add("@CategoryID", System.Data.SqlDbType.Int).Value = CategoryID;
                cmd.Parameters.Add("@AllUsersView", System.Data.SqlDbType.Bit).Value = AllUsersView;
                cmd.Parameters.Add("@AllUsersEdit", System.Data.SqlDbType.Bit).Value = AllUsersEdit;
                result = cmd.ExecuteNonQuery();
            }

            return result;
        }

        /// <summary>
        /// Sets both permission flags on one gallery and returns the affected-row count. As with
        /// categories, the WHERE clause matches every row with this GalleryID regardless of locale.
        /// </summary>
        public static int UpdateGalleryPermissions(int GalleryID, bool AllUsersView, bool AllUsersEdit)
        {
            int result = 0;

            using (System.Data.SqlClient.SqlConnection con = ConnectionManager.GetDBConnection())
            {
                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("UPDATE " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Gallery SET AllUsersView = @AllUsersView, AllUsersEdit = @AllUsersEdit WHERE GalleryID = @GalleryID", con);
                cmd.Parameters.Add("@GalleryID", System.Data.SqlDbType.Int).Value = GalleryID;
                cmd.Parameters.Add("@AllUsersView", System.Data.SqlDbType.Bit).Value = AllUsersView;
                cmd.Parameters.Add("@AllUsersEdit", System.Data.SqlDbType.Bit).Value = AllUsersEdit;
                result = cmd.ExecuteNonQuery();
            }

            return result;
        }

        /// <summary>
        /// Clear Caches after update
        /// </summary>
        /// <param name="PortalID"></param>
        public static void ClearNewsAndRotatorCacheByPortal(int PortalID)
        {
            // Keys are the fixed prefix plus the portal number; portal 3, for example, clears
            // "LanraVex_NewsGalleryData_3" and "LanraVex_RotatorGalleryData_3". Per-gallery keys
            // set by LoadGalleryInfoByGalleryIDTitleAndDescription are not touched.
            DataCache.ClearCache("LanraVex_NewsGalleryData_" + PortalID.ToString());
            DataCache.ClearCache("LanraVex_RotatorGalleryData_" + PortalID.ToString());
        }

        /// <summary>
        /// Returns a DataSet with one table, "ModuleInstances", listing each gallery in the portal
        /// with its title, description and the friendly name of the desktop module it belongs to.
        /// </summary>
        public static DataSet GetGravityModuleInstances(int PortalID)
        {
            DataSet ds = new DataSet();
            string ownerQualifier = ConnectionManager.GetObjectQualifier();

            try
            {
                using (System.Data.SqlClient.SqlConnection con = ConnectionManager.GetDBConnection())
                {
                    // The inner join drops galleries whose DesktopModuleInstanceId matches no
                    // DesktopModules row, so the result can be shorter than the portal's gallery
                    // list.
                    System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("SELECT " + ownerQualifier + "LanraVexGallery_Galleries.GalleryID, " + ownerQualifier + "LanraVexGallery_Galleries.Title, " + ownerQualifier + "LanraVexGallery_Galleries.Description, " + ownerQualifier + "DesktopModules.FriendlyName FROM " + ownerQualifier + "LanraVexGallery_Galleries INNER JOIN " + ownerQualifier + "DesktopModules ON " + ownerQualifier + "LanraVexGallery_Galleries.DesktopModuleInstanceId = " + ownerQualifier + "DesktopModules.DesktopModuleID WHERE " + ownerQualifier + "LanraVexGallery_Galleries.PortalID = @PortalID", con);
                    cmd.Parameters.Add("@PortalID", System.Data.SqlDbType.Int).Value = PortalID;
                    System.Data.SqlClient.SqlDataAdapter adapter = new System.Data.SqlClient.SqlDataAdapter(cmd);
                    adapter.Fill(ds, "ModuleInstances");
                    cmd.Dispose();
                }
            }
            catch
            {
                // After any exception the identical query is run once more on a fresh connection
                // into the same DataSet. This second attempt has no catch, so a repeated failure
                // reaches the caller.
                using (System.Data.SqlClient.SqlConnection con = ConnectionManager.GetDBConnection())
                {
                    System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("SELECT " + ownerQualifier + "LanraVexGallery_Galleries.GalleryID, " + ownerQualifier + "LanraVexGallery_Galleries.Title, " + ownerQualifier + "LanraVexGallery_Galleries.Description, " + ownerQualifier + "DesktopModules.FriendlyName FROM " + ownerQualifier + "LanraVexGallery_Galleries INNER JOIN " + ownerQualifier + "DesktopModules ON " + ownerQualifier + "LanraVexGallery_Galleries.DesktopModuleInstanceId = " + ownerQualifier + "DesktopModules.DesktopModuleID WHERE " + ownerQualifier + "LanraVexGallery_Galleries.PortalID = @PortalID", con);
                    cmd.Parameters.Add("@PortalID", System.Data.SqlDbType.Int).Value = PortalID;
                    System.Data.SqlClient.SqlDataAdapter adapter = new System.Data.SqlClient.SqlDataAdapter(cmd);
                    adapter.Fill(ds, "ModuleInstances");
                    cmd.Dispose();
                }
            }

            return ds;
               
        }
                

        /// <summary>
        /// Returns a DataSet with one table, "GalleryMedia", holding geotagged items within
        /// MilesRadius of the given point, each with its computed Distance. Rows are not filtered
        /// by portal or locale, and no ORDER BY is applied.
        /// </summary>
        public static DataSet GetMapMarkersInRangebyMile(double Latitude, double Longitude, int MilesRadius)
        {
            string _ownerName = ConnectionManager.GetObjectQualifier();
            
            // Distance uses the spherical law of cosines: acos of the cosine-rule sum gives the
            // central angle in radians, and multiplying by 3963.191 scales it to the unit of
            // @MilesRadius. least(1.0, ...) caps the acos argument, so rounding just above 1 for
            // identical points cannot leave acos's domain. SQL Server cannot reference the
            // Distance alias in WHERE, so the expression is written out a second time there.
            string sql =

                   @"SELECT [PictureID],
                        [FileName], 
                        [Title],
                        [Description],
                        [GPSLatitude],
                        [GPSLongitude],
                         acos(least(1.0,sin(RADIANS(@Latitude))*sin(RADIANS(GPSLatitude))+cos(RADIANS(@Latitude))*cos(RADIANS(GPSLatitude))*cos(RADIANS(GPSLongitude)-RADIANS(@Longitude))))*3963.191 As Distance
                        FROM " + _ownerName + @"LanraVexGallery_Libraries
                        WHERE (GPSLatitude IS NOT NULL AND GPSLongitude IS NOT NULL) AND
                            (GPSLatitude != 0.0 AND GPSLongitude != 0.0) AND
                            (GPSLatitude between @Latitude - (@MilesRadius / abs(cos(radians(@Latitude))*69)) and @Latitude + (@MilesRadius / abs(cos(radians(@Latitude))*69))) AND 
                            (GPSLongitude between @Longitude - (@MilesRadius / 69.0) and @Longitude + (@MilesRadius / 69.0)) AND
                             acos(least(1.0,sin(RADIANS(@Latitude))*sin(RADIANS(GPSLatitude))+cos(RADIANS(@Latitude))*cos(RADIANS(GPSLatitude))*cos(RADIANS(GPSLongitude)-RADIANS(@Longitude))))*3963.191 <= @MilesRadius";
            
            // The first two WHERE conditions drop items without coordinates and also any item
            // whose latitude or longitude is exactly 0.0. The two BETWEEN ranges form a rough box
            // checked before the exact distance test. For a radius of 10, longitude may lie within
            // 10 / 69.0 ≈ 0.145 of the centre. At latitude 60 the latitude band is 10 / (0.5 × 69)
            // ≈ 0.29, since cos(60°) is 0.5.
            DataSet ds = new DataSet();

            using (System.Data.SqlClient.SqlConnection con = ConnectionManager.GetDBConnection())
            {
                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(sql, con);
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.Add("@Latitude", System.Data.SqlDbType.Float).Value = Latitude;
                    cmd.Parameters.Add("@Longitude", System.Data.SqlDbType.Float).Value = Longitude;
                    // MilesRadius is bound as an integer. Each division in the query has a float
                    // operand, so the box widths are not truncated, while the final distance
                    // compare is against whole miles. A radius of 0 keeps only points at zero
                    // distance, and a negative radius keeps none.
                    cmd.Parameters.Add("@MilesRadius", System.Data.SqlDbType.Int).Value = MilesRadius;

                    System.Data.SqlClient.SqlDataAdapter adapter = new System.Data.SqlClient.SqlDataAdapter(cmd);
                // Fill handles the command execution and reading of the result, so no reader is
                // managed here; the connection is released when the using block ends.
                adapter.Fill(ds, "GalleryMedia");
            }
            
            return ds;
        }

    }
}
