using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Scheduling;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Web;
using System.Web.Hosting;
using LanraVex.Modules.LanraVexGallery.ApiIntegration;

namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// The scheduling framework constructs this job with its history item, so the constructor must
    /// keep this signature.
    /// </summary>
    public class VideoServiceScheduler : SchedulerClient
    {
        public VideoServiceScheduler(ScheduleHistoryItem scheduleHistoryItem)
        {
            // Stored so the run's progress and outcome land on this history entry.
            this.ScheduleHistoryItem = scheduleHistoryItem;
        }

        /// <summary>
        /// Fetches the real thumbnail of each queued Vimeo or Wistia video, now that the service
        /// has made it, and puts it in place of the placeholder the upload stored: the file goes
        /// into the media's gallery folder, the media row gets its path and name, the viewer
        /// thumbnails are made again and the item leaves the queue. An item whose service still
        /// gives no thumbnail, or only its default one, stays queued for the next run.
        /// </summary>
        public override void DoWork()
        {
            try
            {
                this.Progressing();

                List<VideoServiceSchedulerItem> items = VideoServiceSchedulerController.GetVideoServiceSchedulerItems();
                int updated = 0;
                int waiting = 0;
                List<int> clearedPortals = new List<int>();

                foreach (VideoServiceSchedulerItem item in items)
                {
                    try
                    {
                        DataSet ds = DataAcess.GetVideoServiceMediaItem(item.PictureID);
                        if (ds.Tables[0].Rows.Count == 0)
                        {
                            // The media was deleted after the upload: nothing is left to update.
                            VideoServiceSchedulerController.DeleteVideoServiceSchedulerItem(item.PictureID);
                            continue;
                        }

                        DataRow row = ds.Tables[0].Rows[0];
                        int portalId = Convert.ToInt32(row["PortalID"]);
                        int galleryId = Convert.ToInt32(row["GalleryID"]);
                        int categoryId = Convert.ToInt32(row["CategoryID"]);
                        string oldThumbUrl = row["ThumbUrl"].ToString();

                        // The same folder the upload saved the placeholder in:
                        // <home>Gallery/<category>/<gallery>/.
                        PortalInfo pInfo = new PortalController().GetPortal(portalId);
                        string homeDirectory = GetApplicationPath() + pInfo.HomeDirectory.Trim('/') + "/";
                        string thumbFolder = homeDirectory + "Gallery/" + categoryId + "/" + galleryId + "/";

                        string thumbFileName = item.VideoID + ".jpg";
                        string newThumbUrl = string.Empty;
                        if (item.VideoService == VideoServices.Wistia)
                        {
                            newThumbUrl = WistiaAPI.DownloadVideoThumbnail(thumbFolder, ref thumbFileName, item.VideoID, true);
                        }
                        else if (item.VideoService == VideoServices.Vimeo)
                        {
                            newThumbUrl = VimeoAPI.DownloadVideoThumbnail(thumbFolder, ref thumbFileName, item.VideoID, true, DataAcess.GetPortalPrimaryAlias(portalId));
                        }

                        if (string.IsNullOrEmpty(newThumbUrl))
                        {
                            waiting++;
                            continue;
                        }

                        DataAcess.UpdateVideoServiceMediaThumb(item.PictureID, newThumbUrl, thumbFileName);

                        // The placeholder copy is no longer referenced.
                        if (!string.IsNullOrEmpty(oldThumbUrl) && oldThumbUrl != newThumbUrl && !oldThumbUrl.Contains("?"))
                        {
                            string oldThumbPath = HostingEnvironment.MapPath(oldThumbUrl);
                            if (File.Exists(oldThumbPath))
                            {
                                File.Delete(oldThumbPath);
                            }
                        }

                        // Viewer thumbnails are made again from the new picture, as the upload
                        // made them from the placeholder; on-demand thumbnails are recorded as
                        // not made so they are rebuilt.
                        string gallerificThumb;
                        string thumbHome;
                        string thumbGallery;
                        ImageCreation.GenerateAllThumbsForImage(portalId, GetApplicationPath() + "edGalleryThumbs/", galleryId, item.PictureID, newThumbUrl, out gallerificThumb, out thumbHome, out thumbGallery);
                        DataAcess.DeleteGravityThumbCreated(item.PictureID);
                        DataAcess.UpdateGalleryLastModified(galleryId, DateTime.UtcNow);

                        VideoServiceSchedulerController.DeleteVideoServiceSchedulerItem(item.PictureID);

                        if (!clearedPortals.Contains(portalId))
                        {
                            clearedPortals.Add(portalId);
                        }
                        updated++;
                    }
                    catch (Exception itemEx)
                    {
                        // One failing item stays queued and does not stop the others.
                        this.ScheduleHistoryItem.AddLogNote("Video " + item.VideoID + " (media " + item.PictureID + "): " + itemEx.Message + "<br/>");
                    }
                }

                foreach (int portalId in clearedPortals)
                {
                    CacheController.ClearGalleryCacheByPortal(portalId);
                }

                this.ScheduleHistoryItem.Succeeded = true;
                this.ScheduleHistoryItem.AddLogNote("Video thumbnails updated: " + updated + ", still waiting: " + waiting + ".");
            }
            catch (Exception ex)
            {
                this.ScheduleHistoryItem.Succeeded = false;
                this.ScheduleHistoryItem.AddLogNote("Video thumbnail update failed: " + ex.Message);
                this.Errored(ref ex);
            }
        }

        /// <summary>
        /// The site's virtual root with a trailing slash ("/" at the site root), the scheduler's
        /// stand-in for a request's ApplicationPath.
        /// </summary>
        private static string GetApplicationPath()
        {
            string appPath = HttpRuntime.AppDomainAppVirtualPath ?? "/";
            return appPath.EndsWith("/") ? appPath : appPath + "/";
        }
    }
}
