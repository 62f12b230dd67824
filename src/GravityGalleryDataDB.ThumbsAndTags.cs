/*
 * Deletes cached thumbnail records and loads a module's tag list with picture counts. Each method
 * gets the table-name prefix and a connection from ConnectionManager, then puts the prefix in
 * front of each table name. The SQL runs inside a using block, so the connection is disposed even
 * if the command throws. Every value that comes from the caller is passed as a typed SQL
 * parameter, while settings values are written into the query text.
 */
using DotNetNuke.Entities.Portals;
using DotNetNuke.Security;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace LanraVex.Modules.LanraVexGallery
{
        public partial class GravityGalleryDataDB : IRequiresSessionState
        {
            /// <summary>
            /// Deletes only the thumbnail row that matches all four keys, so other sizes or resize
            /// methods for the same picture stay in place. If no row matches, the delete does
            /// nothing.
            /// </summary>
            public static void DeleteGravityThumbInfo(int PictureID, int Width, int Height, ResizeMethods ResizeMethod)
            {
                // The prefix goes straight in front of "GallPictureThumbnail", so it must match
                // the prefix of the installed tables.
                string ObjectQualifier = ConnectionManager.GetObjectQualifier();

                using (SqlConnection con = ConnectionManager.GetDBConnection())
                {
                    SqlCommand cmd = new SqlCommand("DELETE FROM " + ObjectQualifier + "GallPictureThumbnail" + " WHERE PictureId=@PictureId AND Width=@Width AND Height=@Height AND ResizeMethod=@ResizeMethod", con);
                    cmd.Parameters.Add("@PictureId", SqlDbType.Int).Value = PictureID;
                    cmd.Parameters.Add("@Width", SqlDbType.Int).Value = Width;
                    cmd.Parameters.Add("@Height", SqlDbType.Int).Value = Height;
                    // The enum is stored and compared as its integer value.
                    cmd.Parameters.Add("@ResizeMethod", SqlDbType.Int).Value = (int)ResizeMethod;
                    cmd.ExecuteNonQuery();
                }
            }

            /// <summary>
            /// Works like DeleteGravityThumbInfo but targets the Webp table, so removing one
            /// format's row leaves the other format's row in place.
            /// </summary>
            public static void DeleteWebpGravityThumbInfo(int PictureID, int Width, int Height, ResizeMethods ResizeMethod)
            {
                string ObjectQualifier = ConnectionManager.GetObjectQualifier();

                using (SqlConnection con = ConnectionManager.GetDBConnection())
                {
                    SqlCommand cmd = new SqlCommand("DELETE FROM " + ObjectQualifier + "GallPictureWebpThumbnail" + " WHERE PictureId=@PictureId AND Width=@Width AND Height=@Height AND ResizeMethod=@ResizeMethod", con);
                    cmd.Parameters.Add("@PictureId", SqlDbType.Int).Value = PictureID;
                    cmd.Parameters.Add("@Width", SqlDbType.Int).Value = Width;
                    cmd.Parameters.Add("@Height", SqlDbType.Int).Value = Height;
                    cmd.Parameters.Add("@ResizeMethod", SqlDbType.Int).Value = (int)ResizeMethod;
                    cmd.ExecuteNonQuery();
                }
            }

            /// <summary>
            /// Runs one grouped query that joins tags to pictures and returns a TagView for each
            /// tag. Only TagId, Name and TagCount are read from each row, and PortalId is copied
            /// from the argument.
            /// </summary>
            public static List<Models.TagView> LoadTagsByModuleID(int PortalID, int ModuleID, int UserID, GravityGallerySettings ggs, string localCode, bool AllGalleries, int userDNNID, bool isAdmin)
            {
                string ObjectQualifier = ConnectionManager.GetObjectQualifier();
                List<Models.TagView> ImageList = new List<Models.TagView>();
                string whereIsManagerIn = "";

                using (SqlConnection con = ConnectionManager.GetDBConnection())
                {
                    string _sqlCmd = "";
                    // A MaxNumberOfTags of zero or less adds no TOP clause. A value such as 10
                    // writes the text "TOP 10" ahead of the tag columns.
                    if (ggs.MaxNumberOfTags > 0)
                    {
                        _sqlCmd = "TOP " + ggs.MaxNumberOfTags;
                    }
                    // The INNER JOIN to PictureList means a tag is returned only if it is linked
                    // to at least one picture with VisibilityStatus 0 in this module. TotalVisible
                    // counts a picture when either date is missing or does not convert to TIME, or
                    // when @now falls between StartDate and EndDate. Ordering is by Name or
                    // TagCount, with any direction other than ASC giving DESC.
                    string sqlcmd = "SELECT @currentuserdnn AS currentuserdnn, @currentuser AS currentuser, " + _sqlCmd + " tags.TagId, tags.PortalId, tags.Name, COUNT(gp.pictureid) AS TagCount, COUNT(CASE WHEN UserId=@currentuser OR UserDNNId=@currentuserdnn THEN 1 END) AS CurrentUserTagCount, SUM(CASE WHEN gp.StartDate IS NULL OR gp.EndDate IS NULL OR TRY_CONVERT(TIME, gp.StartDate) IS NULL OR TRY_CONVERT(TIME, gp.EndDate) IS NULL OR (@now >= gp.StartDate AND @now <= gp.EndDate) THEN 1 END) AS TotalVisible  FROM " + ObjectQualifier + "Tag AS tags LEFT JOIN " + ObjectQualifier + "GallPictureTag AS pt ON tags.tagid = pt.tagid INNER JOIN " + ObjectQualifier + "PictureList AS gp ON pt.pictureid = gp.PictureID WHERE gp.VisibilityStatus = 0 AND tags.PortalId > -1 AND ModuleID = @moduleid " + whereIsManagerIn + " GROUP BY tags.TagId, tags.PortalId, tags.Name ORDER BY " + (ggs.TagsSortOrder == TagsSortOrder.TagName ? "tags.Name" : "TagCount") + " " + (ggs.TagsSortOrderType == SortingDirectionTypes.ASC ? "ASC" : "DESC");
                    SqlCommand cmd = new SqlCommand(sqlcmd, con);
                    cmd.Parameters.Add("@localecode", SqlDbType.NVarChar, 20).Value = localCode;
                    cmd.Parameters.Add("@currentuser", SqlDbType.Int).Value = UserID;
                    cmd.Parameters.Add("@currentuserdnn", SqlDbType.Int).Value = userDNNID;
                    cmd.Parameters.Add("@moduleid", SqlDbType.Int).Value = ModuleID;
                    cmd.Parameters.Add("@Width", SqlDbType.Int).Value = ggs.ItemsListThumbnailWidth;
                    cmd.Parameters.Add("@Height", SqlDbType.Int).Value = ggs.ItemsListThumbnailHeight;
                    cmd.Parameters.Add("@ResizeMethod", SqlDbType.Int).Value = ggs.Resizing;
                    cmd.Parameters.Add("@AllGalleries", SqlDbType.Bit).Value = AllGalleries;
                    // @now is UTC, so the picture dates are compared as UTC values.
                    cmd.Parameters.Add("@now", SqlDbType.DateTime).Value = DateTime.UtcNow;
                    SqlDataReader rdr = cmd.ExecuteReader();
                    if (rdr.HasRows)
                    {
                        while (rdr.Read())
                        {
                            // COUNT returns int in SQL Server, so the direct cast of TagCount
                            // matches that type.
                            Models.TagView ri = new Models.TagView()
                            {
                                TagId = (int)rdr["TagId"],
                                PortalId = PortalID,
                                Name = (string)rdr["Name"],
                                TagCount = (int)rdr["TagCount"]
                            };
                            ImageList.Add(ri);
                        }
                    }
                    cmd.Dispose();
                }
                // Returns an empty list when the query yields no rows.
                return ImageList;
            }


        }
}
