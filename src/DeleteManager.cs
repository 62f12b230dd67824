/*
 * Removes the files on disk that belong to one media item: its source file, its stored thumbnail,
 * and the view thumbnails made for each thumbnail setting of a gallery. Both methods read the
 * item's row with DataAcess.GetSinglemedia and switch on its media type name to choose which paths
 * to delete. They then read the gallery's thumbnail settings with
 * DataAcess.GetModuleThumbyByGalleryID and build three candidate file names per setting under the
 * LanraVex_Thumby folder of the portal home directory. Each path is mapped to a physical path with
 * HostingEnvironment.MapPath and deleted only if the file exists, and errors are logged instead of
 * thrown.
 */
using System;
using System.IO;
using System.Data;

namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// Stateless; both entry points are static and share no fields.
    /// </summary>
    public class DeleteManager
    {
        /// <summary>
        /// Deletes the source file and all thumbnails of one item. If no media row exists for
        /// PictureID, nothing is deleted, not even the view thumbnails, because the gallery lookup
        /// sits inside the row check.
        /// </summary>
        public static void DeleteMediaAndViewThumbnails(string PortalSettingsHomeDirectory, int PictureID, int GalleryID, int UserId)
        {
            try
            {
                //delete source
                DataSet ds = DataAcess.GetSinglemedia(PictureID);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    // Type names other than the four listed delete no source file or stored
                    // thumbnail, but they still reach the view thumbnail loop below.
                    switch (ds.Tables[0].Rows[0]["MediaTypeName"].ToString())
                    {
                        case "image":
                            {
                                string s = ds.Tables[0].Rows[0]["MediaPath"].ToString();
                                // A stored image path may carry a suffix that starts with "?d",
                                // and it is cut off before mapping; for example, "/p/a.jpg?d=12"
                                // becomes "/p/a.jpg".
                                if (s.Contains("?d"))
                                {
                                    s = s.Substring(0, s.IndexOf("?d"));
                                }
                                if (System.IO.File.Exists(System.Web.Hosting.HostingEnvironment.MapPath(s)))
                                {
                                    System.IO.File.Delete(System.Web.Hosting.HostingEnvironment.MapPath(s));
                                }
                                //delete thumbnai;
                                if (ds.Tables[0].Rows[0]["ThumbnailPath"].ToString().Contains("?id=") == false)
                                {
                                    // A thumbnail path that contains "?id=" is left alone, so only
                                    // paths without that query text are mapped and deleted.
                                    if (System.IO.File.Exists(System.Web.Hosting.HostingEnvironment.MapPath(ds.Tables[0].Rows[0]["ThumbnailPath"].ToString())))
                                    {
                                        System.IO.File.Delete(System.Web.Hosting.HostingEnvironment.MapPath(ds.Tables[0].Rows[0]["ThumbnailPath"].ToString()));
                                    }
                                }
                            }
                            break;
                        case "file":
                        case "audio":
                            {
                                // Unlike image paths, file and audio paths are mapped exactly as
                                // stored, with no suffix removed.
                                if (System.IO.File.Exists(System.Web.Hosting.HostingEnvironment.MapPath(ds.Tables[0].Rows[0]["MediaPath"].ToString())))
                                {
                                    System.IO.File.Delete(System.Web.Hosting.HostingEnvironment.MapPath(ds.Tables[0].Rows[0]["MediaPath"].ToString()));
                                }
                                //delete thumbnai;
                                if (ds.Tables[0].Rows[0]["ThumbnailPath"].ToString().Contains("?id=") == false)
                                {
                                    if (System.IO.File.Exists(System.Web.Hosting.HostingEnvironment.MapPath(ds.Tables[0].Rows[0]["ThumbnailPath"].ToString())))
                                    {
                                        System.IO.File.Delete(System.Web.Hosting.HostingEnvironment.MapPath(ds.Tables[0].Rows[0]["ThumbnailPath"].ToString()));
                                    }
                                }
                            }
                            break;
                        case "youtubeplaylist":
                            {
                                //delete thumbnai;
                                if (ds.Tables[0].Rows[0]["ThumbnailPath"].ToString().Contains("?id=") == false)
                                {
                                    // For playlists only the stored thumbnail is removed, and
                                    // MediaPath is never touched.
                                    if (System.IO.File.Exists(System.Web.Hosting.HostingEnvironment.MapPath(ds.Tables[0].Rows[0]["ThumbnailPath"].ToString())))
                                    {
                                        System.IO.File.Delete(System.Web.Hosting.HostingEnvironment.MapPath(ds.Tables[0].Rows[0]["ThumbnailPath"].ToString()));
                                    }
                                }
                            }
                            break;
                    }

                    //delet  view Thumbs;
                    DataSet dsModuleThumby = DataAcess.GetModuleThumbyByGalleryID(GalleryID);
                    if (dsModuleThumby.Tables[0].Rows.Count > 0)
                    {
                        // The loop runs once per thumbnail setting row, so a gallery with no
                        // setting rows skips this step entirely.
                        foreach (DataRow dr in dsModuleThumby.Tables[0].Rows)
                        {
                            // Example: folder "small", prefix "th", item 42, extension ".jpg"
                            // gives "LanraVex_Thumby/small/th_42.jpg" under the home directory;
                            // the extension has to include its dot.
                            string p1 = PortalSettingsHomeDirectory + "LanraVex_Thumby/" + dr["ThumbnailsPath"].ToString() + "/" + dr["ThumbnailsFilePrefix"].ToString() + "_" + PictureID + ds.Tables[0].Rows[0]["MediaFileExtention"].ToString();
                            if (System.IO.File.Exists(System.Web.Hosting.HostingEnvironment.MapPath(p1)))
                            {
                                System.IO.File.Delete(System.Web.Hosting.HostingEnvironment.MapPath(p1));
                            }

                            // The second candidate leaves out the item ID; with the settings from
                            // the example above it is "LanraVex_Thumby/small/th_.jpg".
                            string p2 = PortalSettingsHomeDirectory + "LanraVex_Thumby/" + dr["ThumbnailsPath"].ToString() + "/" + dr["ThumbnailsFilePrefix"].ToString() + "_" + ds.Tables[0].Rows[0]["MediaFileExtention"].ToString();
                            if (System.IO.File.Exists(System.Web.Hosting.HostingEnvironment.MapPath(p2)))
                            {
                                System.IO.File.Delete(System.Web.Hosting.HostingEnvironment.MapPath(p2));
                            }

                            // The third candidate puts "_gravity_" after the prefix, also without
                            // the ID; for example, "LanraVex_Thumby/small/th_gravity_.jpg".
                            string p3 = PortalSettingsHomeDirectory + "LanraVex_Thumby/" + dr["ThumbnailsPath"].ToString() + "/" + dr["ThumbnailsFilePrefix"].ToString() + "_gravity_" + ds.Tables[0].Rows[0]["MediaFileExtention"].ToString();
                            if (System.IO.File.Exists(System.Web.Hosting.HostingEnvironment.MapPath(p3)))
                            {
                                System.IO.File.Delete(System.Web.Hosting.HostingEnvironment.MapPath(p3));
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // An exception, such as indexing a result set that has no tables or a failed
                // delete, stops the method part way. Files already removed stay removed, and the
                // caller gets no error.
                DataAcess.LogException(ex, "DeleteManager.DeleteMediaAndViewThumbnails", UserId, new DotNetNuke.Entities.Portals.PortalSettings());
            }
        }

        /// <summary>
        /// Follows the same steps as DeleteMediaAndViewThumbnails, except that the source file
        /// named in MediaPath is kept. For image, file, audio and playlist items, only the stored
        /// thumbnail and the view thumbnails are removed.
        /// </summary>
        public static void DeleteMediaThumbnailsOnly(string PortalSettingsHomeDirectory, int PictureID, int GalleryID, int UserId)
        {
            try
            {
                DataSet ds = DataAcess.GetSinglemedia(PictureID);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    switch (ds.Tables[0].Rows[0]["MediaTypeName"].ToString())
                    {
                        case "image":
                            {
                                //delete thumbnai;
                                if (ds.Tables[0].Rows[0]["ThumbnailPath"].ToString().Contains("?id=") == false)
                                {
                                    // The same "?id=" rule as in the method above applies, so such
                                    // thumbnail paths stay in place.
                                    if (System.IO.File.Exists(System.Web.Hosting.HostingEnvironment.MapPath(ds.Tables[0].Rows[0]["ThumbnailPath"].ToString())))
                                    {
                                        System.IO.File.Delete(System.Web.Hosting.HostingEnvironment.MapPath(ds.Tables[0].Rows[0]["ThumbnailPath"].ToString()));
                                    }
                                }
                            }
                            break;
                        case "file":
                        case "audio":
                            {
                                //delete thumbnai;
                                if (ds.Tables[0].Rows[0]["ThumbnailPath"].ToString().Contains("?id=") == false)
                                {
                                    if (System.IO.File.Exists(System.Web.Hosting.HostingEnvironment.MapPath(ds.Tables[0].Rows[0]["ThumbnailPath"].ToString())))
                                    {
                                        System.IO.File.Delete(System.Web.Hosting.HostingEnvironment.MapPath(ds.Tables[0].Rows[0]["ThumbnailPath"].ToString()));
                                    }
                                }
                            }
                            break;
                        case "youtubeplaylist":
                            {
                                //delete thumbnai;
                                if (ds.Tables[0].Rows[0]["ThumbnailPath"].ToString().Contains("?id=") == false)
                                {
                                    if (System.IO.File.Exists(System.Web.Hosting.HostingEnvironment.MapPath(ds.Tables[0].Rows[0]["ThumbnailPath"].ToString())))
                                    {
                                        System.IO.File.Delete(System.Web.Hosting.HostingEnvironment.MapPath(ds.Tables[0].Rows[0]["ThumbnailPath"].ToString()));
                                    }
                                }
                            }
                            break;
                    }

                    //delet  view Thumbs;
                    DataSet dsModuleThumby = DataAcess.GetModuleThumbyByGalleryID(GalleryID);
                    if (dsModuleThumby.Tables[0].Rows.Count > 0)
                    {
                        foreach (DataRow dr in dsModuleThumby.Tables[0].Rows)
                        {
                            // Builds the same three names as DeleteMediaAndViewThumbnails, so any
                            // change to the naming has to be made in both methods to keep them
                            // deleting the same files.
                            string p1 = PortalSettingsHomeDirectory + "LanraVex_Thumby/" + dr["ThumbnailsPath"].ToString() + "/" + dr["ThumbnailsFilePrefix"].ToString() + "_" + PictureID + ds.Tables[0].Rows[0]["MediaFileExtention"].ToString();
                            if (System.IO.File.Exists(System.Web.Hosting.HostingEnvironment.MapPath(p1)))
                            {
                                System.IO.File.Delete(System.Web.Hosting.HostingEnvironment.MapPath(p1));
                            }

                            string p2 = PortalSettingsHomeDirectory + "LanraVex_Thumby/" + dr["ThumbnailsPath"].ToString() + "/" + dr["ThumbnailsFilePrefix"].ToString() + "_" + ds.Tables[0].Rows[0]["MediaFileExtention"].ToString();
                            if (System.IO.File.Exists(System.Web.Hosting.HostingEnvironment.MapPath(p2)))
                            {
                                System.IO.File.Delete(System.Web.Hosting.HostingEnvironment.MapPath(p2));
                            }

                            string p3 = PortalSettingsHomeDirectory + "LanraVex_Thumby/" + dr["ThumbnailsPath"].ToString() + "/" + dr["ThumbnailsFilePrefix"].ToString() + "_gravity_" + ds.Tables[0].Rows[0]["MediaFileExtention"].ToString();
                            if (System.IO.File.Exists(System.Web.Hosting.HostingEnvironment.MapPath(p3)))
                            {
                                System.IO.File.Delete(System.Web.Hosting.HostingEnvironment.MapPath(p3));
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // As in the method above, the error is logged and swallowed, and any deletions
                // made before it are kept.
                DataAcess.LogException(ex, "DeleteManager.DeleteMediaAndViewThumbnails", UserId, new DotNetNuke.Entities.Portals.PortalSettings());
            }
        }
    }
}
