using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Web;
using System.Web.Hosting;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Scheduling;
using LanraVex.Modules.LanraVexGallery.Exif;
using Newtonsoft.Json;

namespace LanraVex.Modules.LanraVexGallery
{
    public partial class LanraVexGalleryJournalScheduler : SchedulerClient
    {
        /// <summary>
        /// Brings the photos that users post to the DNN journal into their galleries. For every
        /// portal whose journal bridge is enabled, the journal posts made since the bridge's last
        /// check are read; each post carrying an image gets that image copied into the poster's
        /// journal gallery (made on first use, in the bridge's category) as a new media item tied
        /// to the journal entry. Posts that the gallery itself made are left out. The bridge's
        /// last check then moves to now.
        /// </summary>
        public override void DoWork()
        {
            try
            {
                this.Progressing();

                // Keep the stored schedule id pointing at this job, so the settings find it.
                int? savedScheduleId = DataAcess.GetJournalGalleryScheduleID();
                if (savedScheduleId != this.ScheduleHistoryItem.ScheduleID && !DataAcess.CheckIfSavedScheduleExist(savedScheduleId))
                {
                    DataAcess.IUJournalGalleryScheduleID(this.ScheduleHistoryItem.ScheduleID);
                }

                int imported = 0;
                List<int> donePortals = new List<int>();
                DataSet bridges = DataAcess.GetEnabledJournalGalleryBridgeOnHost();
                foreach (DataRow bridgeRow in bridges.Tables[0].Rows)
                {
                    int portalId = Convert.ToInt32(bridgeRow["PortalID"]);
                    if (donePortals.Contains(portalId))
                    {
                        continue;
                    }
                    donePortals.Add(portalId);

                    try
                    {
                        imported += ImportPortalJournalPhotos(portalId);
                    }
                    catch (Exception portalEx)
                    {
                        // A failing portal keeps its last check, so its posts are tried again.
                        this.ScheduleHistoryItem.AddLogNote("Portal " + portalId + ": " + portalEx.Message + "<br/>");
                    }
                }

                this.ScheduleHistoryItem.Succeeded = true;
                this.ScheduleHistoryItem.AddLogNote("Journal photos imported into galleries: " + imported + " (portals checked: " + donePortals.Count + ").");
            }
            catch (Exception ex)
            {
                this.ScheduleHistoryItem.Succeeded = false;
                this.ScheduleHistoryItem.AddLogNote("Journal gallery import failed: " + ex.Message);
                this.Errored(ref ex);
            }
        }

        /// <summary>
        /// Imports one portal's new journal photos and returns how many media items were added.
        /// </summary>
        private int ImportPortalJournalPhotos(int portalId)
        {
            JournalGalleryBridge jgb = DataAcess.GetJournalGalleryBridgeData(portalId);
            if (!jgb.Enabled)
            {
                return 0;
            }

            PortalInfo pInfo = new PortalController().GetPortal(portalId);
            string homeDirectory = GetApplicationPath() + pInfo.HomeDirectory.Trim('/') + "/";

            // A bridge enabled before its category was made gets the portal's default journal
            // category now.
            if (jgb.JournalCategoryID <= 0)
            {
                jgb.JournalCategoryID = DataAcess.AddJournalGalleryDefaultCategoryByPortal(portalId, "Journal", "Photos posted to the journal", pInfo.AdministratorId);
                DataAcess.IUJournalGallerySettingsByPortal(jgb);
            }
            int categoryId = jgb.UserGalleriesCategoryID > 0 ? jgb.UserGalleriesCategoryID : jgb.JournalCategoryID;

            // The first run (no last check yet) reads the whole journal, without the photo album
            // posts.
            bool firstRun = jgb.LastCheck == null;
            DateTime lastCheck = jgb.LastCheck ?? new DateTime(1900, 1, 1);
            DataSet items = DataAcess.GetJournalGalleryItemsForInsert(portalId, "photo", firstRun ? 1 : 0, lastCheck);

            int imported = 0;
            Dictionary<int, int> userGalleries = new Dictionary<int, int>();
            List<int> touchedGalleries = new List<int>();
            foreach (DataRow journalRow in items.Tables[0].Rows)
            {
                if (journalRow["ItemData"] == DBNull.Value || string.IsNullOrEmpty(journalRow["ItemData"].ToString()))
                {
                    continue;
                }

                ItemData itemData;
                try
                {
                    itemData = JsonConvert.DeserializeObject<ItemData>(journalRow["ItemData"].ToString());
                }
                catch
                {
                    continue;
                }

                // Only posts with a picture count; pictures that already live in a gallery
                // folder were posted by the gallery itself.
                if (itemData == null || string.IsNullOrEmpty(itemData.ImageUrl) || itemData.ImageUrl.IndexOf("/Gallery/", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    continue;
                }

                int userId = Convert.ToInt32(journalRow["UserId"]);
                int journalId = Convert.ToInt32(journalRow["JournalId"]);

                // The picture must be usable before the poster's gallery is looked up or made.
                string sourceUrl = itemData.ImageUrl;
                if (sourceUrl.Contains("?"))
                {
                    sourceUrl = sourceUrl.Substring(0, sourceUrl.IndexOf("?"));
                }
                string fileName = StringHelpers.CleanFileNameHtmlUploader(Path.GetFileName(sourceUrl));
                string ext = Path.GetExtension(fileName).ToLower();
                if (ext != ".jpg" && ext != ".jpeg" && ext != ".gif" && ext != ".png" && ext != ".webp")
                {
                    continue;
                }
                byte[] picture;
                if (sourceUrl.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || sourceUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    using (WebClient client = new WebClient())
                    {
                        picture = client.DownloadData(sourceUrl);
                    }
                }
                else
                {
                    string sourceMapPath = HostingEnvironment.MapPath(sourceUrl);
                    if (!File.Exists(sourceMapPath))
                    {
                        continue;
                    }
                    picture = File.ReadAllBytes(sourceMapPath);
                }

                int galleryId;
                if (!userGalleries.TryGetValue(userId, out galleryId))
                {
                    galleryId = DataAcess.GetJournalUserGalleryID(categoryId, userId);
                    if (galleryId == 0)
                    {
                        string firstName = journalRow["FirstName"] == DBNull.Value ? "" : journalRow["FirstName"].ToString();
                        string lastName = journalRow["LastName"] == DBNull.Value ? "" : journalRow["LastName"].ToString();
                        string galleryName = (firstName + " " + lastName).Trim();
                        if (galleryName.Length == 0)
                        {
                            galleryName = journalRow["UserName"].ToString();
                        }
                        galleryId = DataAcess.InsertGallery(portalId, categoryId, galleryName, "", userId);
                    }
                    userGalleries[userId] = galleryId;
                }

                // The picture is copied into the gallery folder, as an upload stores it.
                string galleryFolder = homeDirectory + "Gallery/" + categoryId + "/" + galleryId + "/";
                string galleryFolderMapPath = HostingEnvironment.MapPath(galleryFolder);
                if (!Directory.Exists(galleryFolderMapPath))
                {
                    Directory.CreateDirectory(galleryFolderMapPath);
                }
                fileName = Common.FileManagment.GetAvailableFilename(fileName, galleryFolderMapPath);
                string path = galleryFolder + fileName;
                File.WriteAllBytes(galleryFolderMapPath + fileName, picture);
                FileInfo copiedFile = new FileInfo(galleryFolderMapPath + fileName);

                string exifMetadata = string.Empty;
                float lat = 0;
                float lng = 0;
                try
                {
                    exifMetadata = ExifTagsManipulation.GetExifAndGPSMetada(path, ref lat, ref lng);
                }
                catch
                {
                }

                string thumbFile = ImageCreation.GenerateMainThumb(HostingEnvironment.MapPath(homeDirectory + "Gallery"), homeDirectory + "Gallery", fileName, categoryId, galleryId, 150, 150);

                string title = itemData.Title ?? (journalRow["Title"] == DBNull.Value ? "" : journalRow["Title"].ToString());
                if (title.Length > 250)
                {
                    title = title.Substring(0, 250);
                }
                string description = itemData.Description ?? (journalRow["Summary"] == DBNull.Value ? "" : journalRow["Summary"].ToString());

                // The post's own date is kept; the media is approved, as the post is already
                // public in the journal, and it keeps the journal entry's id.
                int pictureId = DataAcess.InsertImage(portalId, -1, userId, galleryId, categoryId, title, description,
                                                      path, thumbFile, "Image", "",
                                                      "", "", ext, "", "True", "", "", journalId,
                                                      copiedFile.Length, exifMetadata, lat, lng, "", Convert.ToDateTime(journalRow["DateCreated"]));

                string gallerificThumb;
                string thumbHome;
                string thumbGallery;
                ImageCreation.GenerateAllThumbsForImage(portalId, GetApplicationPath() + "edGalleryThumbs/", galleryId, pictureId, path, out gallerificThumb, out thumbHome, out thumbGallery);

                if (!touchedGalleries.Contains(galleryId))
                {
                    touchedGalleries.Add(galleryId);
                }
                imported++;
            }

            foreach (int galleryId in touchedGalleries)
            {
                DataAcess.UpdateGalleryLastModified(galleryId, DateTime.UtcNow);
            }
            if (imported > 0)
            {
                CacheController.ClearGalleryCacheByPortal(portalId);
            }

            DataAcess.JournalGalleryUpdateLastCheckByPortalID(portalId);
            return imported;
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
