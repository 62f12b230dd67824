/*
 * Runs as a scheduled job that reads every active feed, turns its new entries into gallery items
 * and records each import so later runs skip it. DoWork loads each feed's settings and hands them
 * to ImportFeed, which calls ReadFeed to download and parse the feed into FeedEntry objects. For
 * each entry it picks one of three paths: ImportYouTubeVideo, ImportImage or ImportEnclosureFile.
 * Each path downloads files into the gallery folder under the portal home directory, inserts a row
 * through DataAcess and builds the viewer thumbnails. The duplicate check and the import record
 * both use the same check type and check data, so the key built before an import must match the
 * one stored after it. Failures are caught per entry and per feed and written to the schedule
 * history notes.
 */
using System.Web;
using DotNetNuke.Services.Scheduling;
using DotNetNuke.Services.Log.EventLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web.Hosting;
using System.Xml.Linq;
using Argotic.Extensions.Core;
using Argotic.Syndication;
using DotNetNuke.Entities.Portals;
using LanraVex.Modules.LanraVexGallery.Exif;

namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// Scheduler entry point; DoWork writes its success flag and all its notes into the history
    /// item given to the constructor.
    /// </summary>
    public class RSSFeedImporter : SchedulerClient
    {
        public RSSFeedImporter(ScheduleHistoryItem scheduleHistoryItem)
        {
            // Must be set before DoWork runs, because every log note and the Succeeded flag go
            // through this item.
            this.ScheduleHistoryItem = scheduleHistoryItem;
        }

        /// <summary>
        /// One entry of a feed, the same for RSS and Atom: its texts, links, the media it points
        /// at and, for videos, the statistics the feed carries.
        /// </summary>
        private class FeedEntry
        {
            /// <summary>
            /// Texts start empty, not null, because ImportFeed and ImportEnclosureFile call
            /// StartsWith on EnclosureType with no null check.
            /// </summary>
            public string Title = string.Empty;
            public string Description = string.Empty;
            public string Link = string.Empty;
            public string EnclosureUrl = string.Empty;
            public string EnclosureType = string.Empty;
            public string MediaImageUrl = string.Empty;
            public string ThumbnailUrl = string.Empty;
            /// <summary>
            /// MinValue marks a missing date; ImportFeed replaces any year of 1753 or earlier with
            /// the current UTC time.
            /// </summary>
            public DateTime PublishedOn = DateTime.MinValue;
            /// <summary>
            /// These stay null when the feed lacks the figure, and the nulls are passed as they are
            /// to InsertEmbedWithStats.
            /// </summary>
            public int? Duration;
            public int? Views;
            public int? Likes;
            public int? RatingCount;
            public decimal? RatingValue;
        }

        /// <summary>
        /// Namespaces for the Media RSS and YouTube elements that ReadVideoStatistics looks up in
        /// the raw XML.
        /// </summary>
        private const string MediaRssNamespace = "http://search.yahoo.com/mrss/";
        private const string YouTubeNamespace = "http://gdata.youtube.com/schemas/2007";

        /// <summary>
        /// Imports every active feed into its gallery. Each entry becomes one media item: a
        /// YouTube link an embedded video (with the feed's view and rating figures when the feed
        /// asks for them), a picture (enclosure, media content or thumbnail, or the first image of
        /// the description) a downloaded image, and, when the feed allows downloads, an audio or
        /// video enclosure a media file. Entries already imported for the feed are skipped, and a
        /// feed imports at most its limit of new items per run.
        /// </summary>
        public override void DoWork()
        {
            try
            {
                // Reports to the scheduler that the job is under way before any feed is read.
                this.Progressing();

                int imported = 0;
                int feedsRead = 0;
                // Each row must carry an RSSID column; ModuleID is optional and is only used when
                // present and not DBNull.
                DataSet feeds = RSSImportController.GetAllActiveRSSFeeds();
                foreach (DataRow feedRow in feeds.Tables[0].Rows)
                {
                    RssFeedImportSettings settings = RSSImportController.LoadRssFeedImportSettings(Convert.ToInt32(feedRow["RSSID"]));
                    // The settings loader leaves the module out; the feed row has it.
                    if (feedRow.Table.Columns.Contains("ModuleID") && feedRow["ModuleID"] != DBNull.Value)
                    {
                        settings.ModuleID = Convert.ToInt32(feedRow["ModuleID"]);
                    }

                    try
                    {
                        // If ImportFeed throws, neither the count nor feedsRead changes for that
                        // feed, so the closing note counts only feeds that finished.
                        imported += ImportFeed(settings);
                        feedsRead++;
                    }
                    catch (Exception feedEx)
                    {
                        // A feed that cannot be read or imported does not stop the others.
                        this.ScheduleHistoryItem.AddLogNote("Feed " + settings.RSSID + " (" + settings.RSSURL + "): " + feedEx.Message + "<br/>");
                    }
                }

                // Reached even when every feed failed, since those errors are caught inside the
                // loop; only a failure outside it, such as loading the feed list, sets Succeeded
                // to false.
                this.ScheduleHistoryItem.Succeeded = true;
                this.ScheduleHistoryItem.AddLogNote("RSS feeds read: " + feedsRead + ", media imported: " + imported + ".");
            }
            catch (Exception ex)
            {
                this.ScheduleHistoryItem.Succeeded = false;
                this.ScheduleHistoryItem.AddLogNote("RSS import failed: " + ex.Message);
                // The base class method takes the exception by reference; it is called after the
                // note so the message is already in the history.
                this.Errored(ref ex);
            }
        }

        /// <summary>
        /// Imports the new entries of one feed and returns how many media items were added.
        /// </summary>
        private int ImportFeed(RssFeedImportSettings settings)
        {
            string feedType;
            // The feed is read before any folder is made, so a feed that cannot be downloaded or
            // parsed throws out to DoWork and leaves nothing on disk.
            List<FeedEntry> entries = ReadFeed(settings.RSSURL, out feedType);

            // A CategoryID of zero or less means the feed has none of its own, so the gallery's
            // category is looked up.
            int categoryId = settings.CategoryID > 0 ? settings.CategoryID : DataAcess.SelectCategoryId(settings.PortalID, settings.GalleryID);

            // The feed keeps the portal's home directory; without it the portal's own is used.
            string homeDirectory = settings.PortalHomeDir;
            if (string.IsNullOrEmpty(homeDirectory))
            {
                homeDirectory = new PortalController().GetPortal(settings.PortalID).HomeDirectory;
            }
            if (!homeDirectory.StartsWith("/"))
            {
                // Example: a site under /shop with a home directory of Portals/0 gives
                // /shop/Portals/0/ after the next step adds the slash; a value already starting
                // with / is left as it is.
                homeDirectory = GetApplicationPath() + homeDirectory;
            }
            if (!homeDirectory.EndsWith("/"))
            {
                homeDirectory += "/";
            }

            // Layout is home/Gallery/category/gallery/, e.g. /Portals/0/Gallery/3/12/ for category
            // 3 and gallery 12. The virtual form goes into the database, the mapped form is used
            // for disk writes.
            string galleryFolder = homeDirectory + "Gallery/" + categoryId + "/" + settings.GalleryID + "/";
            string galleryFolderMapPath = HostingEnvironment.MapPath(galleryFolder);
            if (!Directory.Exists(galleryFolderMapPath))
            {
                Directory.CreateDirectory(galleryFolderMapPath);
            }

            int imported = 0;
            foreach (FeedEntry entry in entries)
            {
                // Only added items count toward the limit; skipped duplicates do not. A limit of 0
                // or less means no limit, and with a limit of 5 the loop stops once five items
                // have been added.
                if (settings.LimitNumberOfImages > 0 && imported >= settings.LimitNumberOfImages)
                {
                    break;
                }

                try
                {
                    // Tags are stripped before cutting, so the 250 characters are visible text;
                    // SummaryLimit of 0 or less keeps the whole description.
                    string title = settings.UseTitle ? LimitText(StripHtml(entry.Title), 250) : "";
                    string description = settings.UseDescription ? LimitText(StripHtml(entry.Description), settings.SummaryLimit) : "";
                    // Left empty unless the feed asks to keep the link to the original post.
                    string mediaLink = settings.ImportOriginalUrl ? entry.Link : "";
                    // SQL Server's datetime starts in 1753; an entry without a date is dated now.
                    DateTime published = entry.PublishedOn.Year > 1753 ? entry.PublishedOn : DateTime.UtcNow;

                    int pictureId = 0;
                    string checkType;
                    string checkData;
                    // Starts as the feed's rss or atom type and becomes youtube for video entries;
                    // it is stored with the import record.
                    string itemFeedType = feedType;

                    // The entry link is tried before the enclosure, so a post that links to a
                    // video becomes a video item even when it also carries a picture.
                    string youTubeId = GetYouTubeId(entry.Link);
                    if (string.IsNullOrEmpty(youTubeId))
                    {
                        youTubeId = GetYouTubeId(entry.EnclosureUrl);
                    }

                    if (!string.IsNullOrEmpty(youTubeId))
                    {
                        checkType = "link";
                        // The key is rebuilt from the id rather than taken from the feed, so the
                        // same video reached by a short, embed or watch link is found as one
                        // import.
                        checkData = "https://www.youtube.com/watch?v=" + youTubeId;
                        itemFeedType = "youtube";
                        if (RSSImportController.CheckIfImportedFeedExists(settings.PortalID, settings.RSSID, checkData))
                        {
                            continue;
                        }
                        pictureId = ImportYouTubeVideo(settings, categoryId, galleryFolder, galleryFolderMapPath, youTubeId, entry, title, description, published);
                    }
                    else
                    {
                        string imageUrl = string.Empty;
                        // An enclosure counts as a picture by its MIME type or, failing that, by
                        // the extension in its URL path.
                        if (!string.IsNullOrEmpty(entry.EnclosureUrl) && (entry.EnclosureType.StartsWith("image/") || IsImageFile(entry.EnclosureUrl)))
                        {
                            imageUrl = entry.EnclosureUrl;
                            checkType = "encl";
                        }
                        else
                        {
                            // Fallback order is Media RSS image content, then Media RSS thumbnail,
                            // then the first img in the description; all three are recorded with
                            // check type thumb.
                            imageUrl = !string.IsNullOrEmpty(entry.MediaImageUrl) ? entry.MediaImageUrl : !string.IsNullOrEmpty(entry.ThumbnailUrl) ? entry.ThumbnailUrl : FirstImageInHtml(entry.Description);
                            checkType = "thumb";
                        }

                        if (!string.IsNullOrEmpty(imageUrl))
                        {
                            checkData = imageUrl;
                            if (RSSImportController.CheckIfImportedFeedExists(settings.PortalID, settings.RSSID, checkData))
                            {
                                continue;
                            }
                            pictureId = ImportImage(settings, categoryId, galleryFolder, galleryFolderMapPath, homeDirectory, imageUrl, title, description, mediaLink, published);
                        }
                        else if (settings.DownloadEnclosureMedia && !string.IsNullOrEmpty(entry.EnclosureUrl) &&
                                 (entry.EnclosureType.StartsWith("audio/") || entry.EnclosureType.StartsWith("video/")))
                        {
                            checkType = "encl";
                            checkData = entry.EnclosureUrl;
                            if (RSSImportController.CheckIfImportedFeedExists(settings.PortalID, settings.RSSID, checkData))
                            {
                                continue;
                            }
                            pictureId = ImportEnclosureFile(settings, categoryId, galleryFolder, galleryFolderMapPath, entry, title, description);
                        }
                        else
                        {
                            // Nothing in the entry can be shown in a gallery.
                            continue;
                        }
                    }

                    // An id of zero or less means no row came back, so nothing is recorded for the
                    // entry and it does not count toward the limit.
                    if (pictureId > 0)
                    {
                        RSSImportController.AddFeedMedia(settings.RSSID, pictureId, settings.PortalID, checkType, checkData, itemFeedType);
                        imported++;
                    }
                }
                catch (Exception entryEx)
                {
                    // An entry that cannot be imported (its picture gone, say) does not stop the
                    // rest of the feed.
                    this.ScheduleHistoryItem.AddLogNote("Feed " + settings.RSSID + ", entry " + entry.Link + ": " + entryEx.Message + "<br/>");
                }
            }

            // The gallery date and the portal's cache are touched only when something was added,
            // so a run with no new entries leaves them as they were.
            if (imported > 0)
            {
                DataAcess.UpdateGalleryLastModified(settings.GalleryID, DateTime.UtcNow);
                CacheController.ClearGalleryCacheByPortal(settings.PortalID);
            }
            return imported;
        }

        /// <summary>
        /// Downloads the feed once and reads its items (RSS or Atom) with the syndication parser,
        /// with their Media RSS pictures and thumbnails; from the same XML it takes what the parser
        /// does not model, the YouTube duration and statistics. feedType is "rss" or "atom".
        /// </summary>
        private static List<FeedEntry> ReadFeed(string feedUrl, out string feedType)
        {
            List<FeedEntry> entries = new List<FeedEntry>();
            byte[] data;
            using (WebClient client = new WebClient())
            {
                // The bytes are downloaded once and parsed twice below, so the parser's items and
                // the raw XML come from the same content.
                data = client.DownloadData(feedUrl);
            }

            RssFeed feed = new RssFeed();
            feed.Load(new MemoryStream(data));
            XDocument xml = XDocument.Load(new MemoryStream(data));

            // A root element named feed means Atom; any other root, or none, is treated as RSS.
            feedType = xml.Root != null && xml.Root.Name.LocalName == "feed" ? "atom" : "rss";
            // Raw items are paired with parsed items by position, matched by local name so any
            // namespace prefix is accepted.
            List<XElement> xmlItems = xml.Descendants().Where(e => e.Name.LocalName == "item" || e.Name.LocalName == "entry").ToList();

            int i = 0;
            foreach (RssItem item in feed.Channel.Items)
            {
                FeedEntry entry = new FeedEntry();
                entry.Title = item.Title ?? string.Empty;
                entry.Description = item.Description ?? string.Empty;
                entry.Link = item.Link != null ? item.Link.ToString() : string.Empty;
                entry.PublishedOn = item.PublicationDate;
                foreach (RssEnclosure enclosure in item.Enclosures)
                {
                    // Only the first enclosure with an absolute URL is kept; any enclosure after
                    // it is ignored.
                    if (enclosure.Url != null && enclosure.Url.IsAbsoluteUri)
                    {
                        entry.EnclosureUrl = enclosure.Url.ToString();
                        entry.EnclosureType = enclosure.ContentType ?? string.Empty;
                        break;
                    }
                }

                YahooMediaSyndicationExtension media = item.FindExtension<YahooMediaSyndicationExtension>();
                if (media != null)
                {
                    // The first thumbnail with an absolute URL is taken, whatever its size.
                    YahooMediaThumbnail thumbnail = media.Thumbnails.FirstOrDefault(t => t.Url != null && t.Url.IsAbsoluteUri);
                    if (thumbnail != null)
                    {
                        entry.ThumbnailUrl = thumbnail.Url.ToString();
                    }
                    // A content is a picture when its medium is image or its type starts with
                    // image/; a null type becomes empty and so fails the second test.
                    YahooMediaContent picture = media.Contents.FirstOrDefault(c => c.Url != null && c.Url.IsAbsoluteUri && (c.Medium == "image" || (c.ContentType ?? "").StartsWith("image/")));
                    if (picture != null)
                    {
                        entry.MediaImageUrl = picture.Url.ToString();
                    }
                }

                // Parsed items beyond the count of raw item or entry elements get no statistics
                // rather than an out-of-range read.
                if (i < xmlItems.Count)
                {
                    ReadVideoStatistics(xmlItems[i], entry);
                }
                i++;
                entries.Add(entry);
            }

            return entries;
        }

        /// <summary>
        /// Duration, views, likes and rating of a video item, from its Media RSS (media:content
        /// duration, media:community) and YouTube (yt:duration, yt:statistics, yt:rating)
        /// elements, at any depth.
        /// </summary>
        private static void ReadVideoStatistics(XElement item, FeedEntry entry)
        {
            XNamespace media = MediaRssNamespace;
            XNamespace yt = YouTubeNamespace;

            // The first media:content whose duration parses as an integer wins; a fractional value
            // such as 12.5 fails the parse and is skipped.
            foreach (XElement content in item.Descendants(media + "content"))
            {
                int seconds;
                if (content.Attribute("duration") != null && int.TryParse(content.Attribute("duration").Value, out seconds))
                {
                    entry.Duration = seconds;
                    break;
                }
            }

            // Read after the Media RSS duration, so yt:duration overrides it when both are
            // present.
            XElement ytDuration = item.Descendants(yt + "duration").FirstOrDefault();
            int ytSeconds;
            if (ytDuration != null && ytDuration.Attribute("seconds") != null && int.TryParse(ytDuration.Attribute("seconds").Value, out ytSeconds))
            {
                entry.Duration = ytSeconds;
            }

            // media:statistics is preferred over yt:statistics, and the view count may be named
            // views or viewCount.
            XElement statistics = item.Descendants(media + "statistics").FirstOrDefault() ?? item.Descendants(yt + "statistics").FirstOrDefault();
            if (statistics != null)
            {
                XAttribute views = statistics.Attribute("views") ?? statistics.Attribute("viewCount");
                int viewCount;
                // A value that does not parse, for example one above int.MaxValue, leaves Views
                // null.
                if (views != null && int.TryParse(views.Value, out viewCount))
                {
                    entry.Views = viewCount;
                }
            }

            XElement starRating = item.Descendants(media + "starRating").FirstOrDefault();
            if (starRating != null)
            {
                int count;
                decimal average;
                if (starRating.Attribute("count") != null && int.TryParse(starRating.Attribute("count").Value, out count))
                {
                    entry.RatingCount = count;
                }
                // Parsed with the invariant culture so 4.5 reads as four and a half even on a
                // server whose culture uses a decimal comma.
                if (starRating.Attribute("average") != null && decimal.TryParse(starRating.Attribute("average").Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out average))
                {
                    entry.RatingValue = average;
                }
            }

            // Only a yt:rating that carries numLikes is used.
            XElement likes = item.Descendants(yt + "rating").FirstOrDefault(e => e.Attribute("numLikes") != null);
            int likeCount;
            if (likes != null && int.TryParse(likes.Attribute("numLikes").Value, out likeCount))
            {
                entry.Likes = likeCount;
            }
        }

        /// <summary>
        /// Downloads a picture into the gallery folder and adds it as an image item, with its
        /// main thumbnail and viewer thumbnails, as an upload does. Returns the new media id.
        /// </summary>
        private static int ImportImage(RssFeedImportSettings settings, int categoryId, string galleryFolder, string galleryFolderMapPath, string homeDirectory,
                                       string imageUrl, string title, string description, string mediaLink, DateTime published)
        {
            // The name comes from the URL path, with .jpg added when it has no extension, and is
            // passed through GetAvailableFilename for the gallery folder before the download.
            string fileName = FileNameFromUrl(imageUrl, ".jpg");
            fileName = Common.FileManagment.GetAvailableFilename(fileName, galleryFolderMapPath);
            using (WebClient client = new WebClient())
            {
                // A failed download throws to ImportFeed, which logs the entry and goes on with
                // the next.
                client.DownloadFile(imageUrl, galleryFolderMapPath + fileName);
            }

            string path = galleryFolder + fileName;
            FileInfo downloaded = new FileInfo(galleryFolderMapPath + fileName);

            string exifMetadata = string.Empty;
            float lat = 0;
            float lng = 0;
            try
            {
                // Errors here are swallowed, so a picture with no readable EXIF still imports with
                // empty metadata and a position of 0, 0.
                exifMetadata = ExifTagsManipulation.GetExifAndGPSMetada(path, ref lat, ref lng);
            }
            catch
            {
            }

            // The 150 by 150 main thumbnail is built from the Gallery root under the home
            // directory, given both as a mapped disk path and as a virtual path.
            string thumbFile = ImageCreation.GenerateMainThumb(HostingEnvironment.MapPath(homeDirectory + "Gallery"), homeDirectory + "Gallery", fileName, categoryId, settings.GalleryID, 150, 150);

            // ImageUrl holds the link to the original post when the feed asks to keep it.
            int pictureId = DataAcess.InsertImage(settings.PortalID, settings.ModuleID, settings.UserID, settings.GalleryID, categoryId, title, description,
                                                  path, thumbFile, "Image", "",
                                                  "", "", Path.GetExtension(fileName).ToLower(), mediaLink, "True", "", "", null,
                                                  downloaded.Length, exifMetadata, lat, lng, "", published);

            string gallerificThumb;
            string thumbHome;
            string thumbGallery;
            // Runs after the insert because the viewer thumbnails need the new media id.
            ImageCreation.GenerateAllThumbsForImage(settings.PortalID, GetApplicationPath() + "edGalleryThumbs/", settings.GalleryID, pictureId, path, out gallerificThumb, out thumbHome, out thumbGallery);
            return pictureId;
        }

        /// <summary>
        /// Adds a YouTube video as an embedded item, as the upload's YouTube link does: the player
        /// code, a downloaded thumbnail (the feed's, else YouTube's largest, else its default, else
        /// the placeholder), and, when the feed asks for them, the duration and statistics.
        /// </summary>
        private static int ImportYouTubeVideo(RssFeedImportSettings settings, int categoryId, string galleryFolder, string galleryFolderMapPath,
                                              string youTubeId, FeedEntry entry, string title, string description, DateTime published)
        {
            // Player markup stored as the item's content; the watch URL below is stored as its
            // link.
            string embedCode = "<iframe width='560' height='315' src='https://www.youtube.com/embed/" + youTubeId + "?autoplay=1&autohide=1' frameborder='0' allowfullscreen></iframe>";
            string videoUrl = "https://www.youtube.com/watch?v=" + youTubeId;

            // The thumbnail file is named after the video id, e.g. abcDEF123.jpg, before
            // GetAvailableFilename is applied.
            string thumbName = Common.FileManagment.GetAvailableFilename(youTubeId + ".jpg", galleryFolderMapPath);
            string thumbFile = galleryFolder + thumbName;
            // Sources are tried in order and the first download that does not throw wins; a
            // failing source is skipped silently.
            List<string> thumbSources = new List<string>();
            if (!string.IsNullOrEmpty(entry.ThumbnailUrl))
            {
                thumbSources.Add(entry.ThumbnailUrl);
            }
            thumbSources.Add(ApiIntegration.WebServiceUrl.Of("YouTube", "https://img.youtube.com/vi/" + youTubeId + "/maxresdefault.jpg"));
            thumbSources.Add(ApiIntegration.WebServiceUrl.Of("YouTube", "https://img.youtube.com/vi/" + youTubeId + "/0.jpg"));
            bool thumbSaved = false;
            foreach (string thumbSource in thumbSources)
            {
                try
                {
                    using (WebClient client = new WebClient())
                    {
                        client.DownloadFile(thumbSource, galleryFolderMapPath + thumbName);
                    }
                    thumbSaved = true;
                    break;
                }
                catch
                {
                }
            }
            if (!thumbSaved)
            {
                // The module's video placeholder is copied over the thumbnail name, overwriting
                // any partial file a failed download may have left.
                File.Copy(HostingEnvironment.MapPath(GetApplicationPath() + "edGalleryThumbs/video.png"), galleryFolderMapPath + thumbName, true);
            }

            int pictureId;
            // The stats insert also receives the published date and the nullable figures; the
            // plain insert receives neither.
            if (settings.ImportYouTubeStats)
            {
                pictureId = DataAcess.InsertEmbedWithStats(settings.PortalID, settings.ModuleID, settings.UserID, settings.GalleryID, categoryId, title, description,
                                                           embedCode, thumbFile, "Embeded_Video", videoUrl, thumbName, "YouTube", "True", published,
                                                           entry.Duration, entry.Views, entry.Likes, entry.RatingValue, entry.RatingCount);
            }
            else
            {
                pictureId = DataAcess.InsertEmbed(settings.PortalID, settings.ModuleID, settings.UserID, settings.GalleryID, categoryId, title, description,
                                                  embedCode, thumbFile, "Embeded_Video", videoUrl, thumbName, "YouTube", "True", "");
            }

            string gallerificThumb;
            string thumbHome;
            string thumbGallery;
            // Viewer thumbnails are made from the downloaded or placeholder image, not from the
            // video.
            ImageCreation.GenerateAllThumbsForImage(settings.PortalID, GetApplicationPath() + "edGalleryThumbs/", settings.GalleryID, pictureId, thumbFile, out gallerificThumb, out thumbHome, out thumbGallery);
            return pictureId;
        }

        /// <summary>
        /// Downloads an audio or video enclosure into the gallery folder and adds it as a media
        /// file, as an upload of that file does; its thumbnail is the feed's thumbnail or the
        /// module's video or audio placeholder.
        /// </summary>
        private static int ImportEnclosureFile(RssFeedImportSettings settings, int categoryId, string galleryFolder, string galleryFolderMapPath,
                                               FeedEntry entry, string title, string description)
        {
            // Any type other than audio/ is handled as video, as ImportFeed calls this only for
            // audio/ or video/ types.
            bool isAudio = entry.EnclosureType.StartsWith("audio/");
            // Default extensions apply only when the URL path has none, e.g. a podcast link ending
            // in /episode becomes episode.mp3.
            string fileName = FileNameFromUrl(entry.EnclosureUrl, isAudio ? ".mp3" : ".mp4");
            fileName = Common.FileManagment.GetAvailableFilename(fileName, galleryFolderMapPath);
            using (WebClient client = new WebClient())
            {
                client.DownloadFile(entry.EnclosureUrl, galleryFolderMapPath + fileName);
            }
            string path = galleryFolder + fileName;
            string ext = Path.GetExtension(fileName).ToLower();
            FileInfo downloaded = new FileInfo(galleryFolderMapPath + fileName);

            // The name is checked with .png for audio or .jpg for video; the extension is then set
            // again to .jpg for a downloaded thumbnail or .png for the placeholder.
            string thumbName = Common.FileManagment.GetAvailableFilename(Path.GetFileNameWithoutExtension(fileName) + (isAudio ? ".png" : ".jpg"), galleryFolderMapPath);
            bool thumbSaved = false;
            if (!string.IsNullOrEmpty(entry.ThumbnailUrl))
            {
                try
                {
                    thumbName = Path.ChangeExtension(thumbName, ".jpg");
                    using (WebClient client = new WebClient())
                    {
                        client.DownloadFile(entry.ThumbnailUrl, galleryFolderMapPath + thumbName);
                    }
                    thumbSaved = true;
                }
                catch
                {
                }
            }
            if (!thumbSaved)
            {
                thumbName = Path.ChangeExtension(thumbName, ".png");
                // Placeholder is audio.png or video.png from the module's thumbs folder, copied
                // with overwrite on.
                File.Copy(HostingEnvironment.MapPath(GetApplicationPath() + "edGalleryThumbs/" + (isAudio ? "audio.png" : "video.png")), galleryFolderMapPath + thumbName, true);
            }
            string thumbFile = galleryFolder + thumbName;

            int pictureId;
            if (isAudio)
            {
                pictureId = DataAcess.InsertVideoAudioMediaDataIntoGallery(settings.PortalID, settings.ModuleID, settings.UserID, settings.GalleryID, categoryId, title, description,
                                                                           path, thumbFile, "Audio", path, thumbName,
                                                                           "/content/thumbs/", ext, "True", "", downloaded.Length, "");
            }
            else
            {
                // Only .mp4 and .3gp are stored with the type Video; any other video extension
                // gets /videoThumbs/ in this argument.
                string videoType = (ext == ".mp4" || ext == ".3gp") ? "Video" : "/videoThumbs/";
                // The video path is stored with a trailing | and the second path argument is a
                // lone |.
                pictureId = DataAcess.InsertVideoAudioMediaDataIntoGallery(settings.PortalID, settings.ModuleID, settings.UserID, settings.GalleryID, categoryId, title, description,
                                                                           path + "|", thumbFile, "Video", "|", thumbName,
                                                                           videoType, ext, "True", "", downloaded.Length, "");
            }

            string gallerificThumb;
            string thumbHome;
            string thumbGallery;
            // Viewer thumbnails come from the thumbnail image, not from the media file.
            ImageCreation.GenerateAllThumbsForImage(settings.PortalID, GetApplicationPath() + "edGalleryThumbs/", settings.GalleryID, pictureId, thumbFile, out gallerificThumb, out thumbHome, out thumbGallery);
            return pictureId;
        }

        /// <summary>
        /// The video id of a YouTube watch, short or embed link, or null for any other link.
        /// </summary>
        private static string GetYouTubeId(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            // Matches youtube.com or youtube-nocookie.com watch pages with v anywhere in the
            // query, /embed/ and /v/ paths, and youtu.be links; the id is the following run of at
            // least six letters, digits, _ or -, so youtu.be/abcDEF123?t=5 gives abcDEF123.
            Match match = Regex.Match(url, @"(?:youtube(?:-nocookie)?\.com/(?:watch\?(?:.*&)?v=|embed/|v/)|youtu\.be/)([A-Za-z0-9_-]{6,})", RegexOptions.IgnoreCase);
            return match.Success ? match.Groups[1].Value : null;
        }

        private static string FirstImageInHtml(string html)
        {
            if (string.IsNullOrEmpty(html))
            {
                return string.Empty;
            }
            // Takes the src of the first img tag when quoted with single or double quotes;
            // unquoted values do not match. Decoding turns &amp; in a query string back into &.
            Match match = Regex.Match(html, "<img[^>]+src\\s*=\\s*[\"']([^\"']+)[\"']", RegexOptions.IgnoreCase);
            return match.Success ? System.Web.HttpUtility.HtmlDecode(match.Groups[1].Value) : string.Empty;
        }

        private static bool IsImageFile(string url)
        {
            // The extension is taken from the URL path, so a query such as ?w=200 does not hide
            // .jpg; with no default extension, a URL without one is not an image.
            string ext = Path.GetExtension(FileNameFromUrl(url, "")).ToLower();
            return ext == ".jpg" || ext == ".jpeg" || ext == ".gif" || ext == ".png" || ext == ".webp";
        }

        /// <summary>
        /// A safe file name from the last segment of the URL's path, with defaultExtension added
        /// when the segment has no extension.
        /// </summary>
        private static string FileNameFromUrl(string url, string defaultExtension)
        {
            string name = url;
            Uri uri;
            // An absolute URL gives only its path, dropping query and fragment; anything else is
            // used whole.
            if (Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                name = uri.AbsolutePath;
            }
            name = System.Web.HttpUtility.UrlDecode(name.Substring(name.LastIndexOf('/') + 1));
            if (name.Length == 0)
            {
                name = Guid.NewGuid().ToString("N");
            }
            name = StringHelpers.CleanFileNameHtmlUploader(name);
            // The default extension is added after cleaning, so it is checked against the cleaned
            // name.
            if (Path.GetExtension(name).Length == 0)
            {
                name += defaultExtension;
            }
            return name;
        }

        private static string StripHtml(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            // Tags are removed before decoding, so encoded markup such as &lt;b&gt; survives as
            // literal text.
            return System.Web.HttpUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", string.Empty)).Trim();
        }

        private static string LimitText(string text, int limit)
        {
            // A limit of 0 or less returns the text whole; otherwise it cuts at limit characters,
            // e.g. limit 4 turns Sunset into Suns. Text must not be null, which StripHtml ensures.
            return (limit > 0 && text.Length > limit) ? text.Substring(0, limit) : text;
        }

        /// <summary>
        /// The site's virtual root with a trailing slash ("/" at the site root), the scheduler's
        /// stand-in for a request's ApplicationPath.
        /// </summary>
        private static string GetApplicationPath()
        {
            // The virtual path is / for a site at the root and, e.g., /shop for a virtual
            // directory, which becomes /shop/; null falls back to /.
            string appPath = System.Web.HttpRuntime.AppDomainAppVirtualPath ?? "/";
            return appPath.EndsWith("/") ? appPath : appPath + "/";
        }
    }
}
