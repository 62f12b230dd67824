/*
 * Starts the gallery's background and admin jobs (an upgrade step, search indexing, export and
 * import, video thumbnails, journal and RSS import) through GET or POST requests to
 * /Host/Jobs.ashx made as host. Each test seeds tables with Site.Scalar and writes files with
 * WriteSiteFile, runs a job, then inspects the reply, the rows and the files. Scheduler jobs are
 * chosen by their type name, and their reply must contain "): succeeded". The export replies are
 * parsed as XML and also posted back to the import job, so the export and import tests check that
 * the two forms match.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Xml.Linq;
using Xunit;

using static LanraVexGallery.Tests.Site;

namespace LanraVexGallery.Tests
{
    /// <summary>The jobs that DNN's scheduler and module admin start, run through the host's /Host/Jobs.ashx.</summary>
    public class HostJobsTests
    {
        /// <summary>
        /// The module's folder. The journal test uses it to read an imported item back through
        /// EditMediaData.ashx.
        /// </summary>
        const string M = "/DesktopModules/LanraVexGallery/";

        [Fact]
        public void UpgradeStep06RunsOnceWhenItsMarkerRowIsAlone()
        {
            // Resets the step's state to exactly one marker row with id 6 and no install setting
            // 8, the state in which the step is expected to run.
            Site.Scalar("DELETE FROM LanraVexGallery WHERE GalleryId = 6; DELETE FROM LanraVexGalleryInstallSettings WHERE EntryID = 8; "
                + "INSERT INTO LanraVexGallery (GalleryId) VALUES (6)");
            // An empty string returned by the upgrade is the success case.
            Assert.Contains("UpgradeModule(\"06\") returned \"\"", Jobs("job=upgrade&version=06"));
            Assert.Equal("Default", Site.Scalar("SELECT Value FROM LanraVexGalleryInstallSettings WHERE EntryID = 8"));
            // The run wrote setting 8 and added one marker row, taking the count from 1 to 2. This
            // second row is what stops a repeat run.
            Assert.Equal(2, Convert.ToInt32(Site.Scalar("SELECT COUNT(*) FROM LanraVexGallery WHERE GalleryId = 6")));

            Jobs("job=upgrade&version=06"); // two marker rows: the step is done and does not run again
            Assert.Equal(2, Convert.ToInt32(Site.Scalar("SELECT COUNT(*) FROM LanraVexGallery WHERE GalleryId = 6")));
        }

        [Fact]
        public void SearchListsTheModulesMedia()
        {
            var admin = Site.As("admin");
            // Both ints are declared together. NewGallery fills category through its out
            // parameter, and gallery takes its return value.
            int category, gallery = NewGallery(admin, "Search", out category);
            int picture = Upload(admin, gallery, title: "photo");
            // The item is picked by its searchKey, which is the picture id and the module id
            // joined by a colon, for example "57:10".
            XElement item = XDocument.Parse(Jobs("job=search&moduleId=10")).Root.Elements("item")
                .Single(i => (string)i.Attribute("searchKey") == picture + ":10");
            Assert.Equal("photo", (string)item.Element("title"));
            // The author is the uploader's user id, 2 for the admin client.
            Assert.Equal("2", (string)item.Attribute("author"));
            Assert.Equal("/Default.aspx?tabid=1&LBImageID=" + picture, (string)item.Element("guid")); // the module's tab

            // a PortfolioPro module of all items of the categories after the one before the gallery's (LoadMediaByNestedGaleries)
            int tab, nested = NewModule("Search nested", out tab);
            PortfolioProSettings(nested, category - 1, gallery, 1);
            // In the nested module's index the same picture is keyed with that module's id instead
            // of 10.
            Assert.Contains(XDocument.Parse(Jobs("job=search&moduleId=" + nested)).Root.Elements("item"), i => (string)i.Attribute("searchKey") == picture + ":" + nested);
        }

        [Fact]
        public void ExportWritesTheModulesSettingsInTheFormImportReads()
        {
            int category, gallery = NewGallery(Site.As("admin"), "Export", out category);
            XElement data = XDocument.Parse(Jobs("job=export&moduleId=10")).Root.Element("GalleryData");
            // the module's galleries, then its categories
            Assert.Contains("<int>" + gallery + "</int>", data.Elements("ArrayOfInt").First().ToString(SaveOptions.DisableFormatting));
            Assert.Contains("<int>" + category + "</int>", data.Elements("ArrayOfInt").Last().ToString(SaveOptions.DisableFormatting));
            Assert.Contains("|" + gallery + "|", (string)data.Element("GalleriesData").Element("ClicableGalleries")); // where the import reads them
            // The settings are those of module 10 itself, including its theme folder.
            Assert.Equal("10", (string)data.Element("ModuleSettings").Element("ModuleID"));
            Assert.Equal("Default", (string)data.Element("ModuleSettings").Element("ThemeFolder"));
            Assert.NotNull(data.Element("ModuleSMBSettings").Element("ShowTitle"));
            // The last string of the Theme element is the GUID of portal 0.
            Assert.Equal(Site.Scalar("SELECT GUID FROM Portals WHERE PortalID = 0").ToString(), (string)data.Element("Theme").Elements("string").Last());
        }

        [Fact]
        public void ImportWritesTheExportedGalleriesAndSettingsIntoAnotherModule()
        {
            int category, gallery = NewGallery(Site.As("admin"), "Import", out category);
            // another instance of the gallery, with the settings row its settings page would save
            int module = Convert.ToInt32(Site.Scalar("INSERT INTO Modules (ModuleDefID, DesktopModuleID, TabID, ModuleTitle, FriendlyName, InheritViewPermissions, PortalID) "
                + "VALUES (1, 1, 1, 'Gallery copy', 'LanraVexGallery', 1, 0); SELECT CAST(SCOPE_IDENTITY() AS INT)"));
            // The copy starts with theme 'Other', so the settings comparison below only passes if
            // the import overwrote them.
            Site.Scalar("INSERT INTO LanraVexGallery_Settings (PortalID, ModuleID, ThemeName, ThemeFolder) VALUES (0, @m, 'Other', 'Other')", "@m", module);
            string export = Jobs("job=export&moduleId=10").Replace("<ShowTitle>false</ShowTitle>", "<ShowTitle>1</ShowTitle>"); // a flag in its numeric form
            var content = new StringContent(export, System.Text.Encoding.UTF8, "text/xml");
            // The edited export is sent as the request body of the import job for the new module.
            string reply = Site.As("host").Post("/Host/Jobs.ashx?job=import&moduleId=" + module, content);
            Assert.Equal("ImportModule(" + module + ") returned.", reply.Trim()); // no error logged

            XElement source = XDocument.Parse(export).Root.Element("GalleryData"), copy = XDocument.Parse(Jobs("job=export&moduleId=" + module)).Root.Element("GalleryData");
            // ModuleID is the one setting expected to differ, so it is set back to 10 before the
            // whole ModuleSettings elements are compared.
            copy.Element("ModuleSettings").Element("ModuleID").Value = "10";
            Assert.Equal(source.Element("ModuleSettings").ToString(), copy.Element("ModuleSettings").ToString());
            // The flag imported as "1" is exported again as "true".
            Assert.Equal("true", (string)copy.Element("ModuleSMBSettings").Element("ShowTitle"));
            Assert.Contains("|" + gallery + "|", (string)copy.Element("GalleriesData").Element("ClicableGalleries"));
            // The copy lists the same galleries as module 10, with nothing added or dropped.
            Assert.Equal((string)source.Element("GalleriesData").Element("ClicableGalleries"), (string)copy.Element("GalleriesData").Element("ClicableGalleries"));
        }

        [Fact] // the PortfolioPro form: its settings as text of their own, the galleries and the portal in the elements the import reads
        public void PortfolioProExportIsImportedIntoAnotherModule()
        {
            int category, gallery = NewGallery(Site.As("admin"), "PortfolioExport", out category);
            int tab, source = NewModule("Portfolio export", out tab), copy = NewModule("Portfolio import", out tab);
            // The source points at the new gallery. The copy starts at 0 and 0, so the import has
            // to fill its values in.
            PortfolioProSettings(source, category, gallery);
            PortfolioProSettings(copy, 0, 0);
            string export = Jobs("job=export&moduleId=" + source);
            XElement root = XDocument.Parse(export).Root;
            // GallerySettings holds a whole XML document as text, so it is parsed a second time to
            // reach GalleryID.
            Assert.Equal(gallery.ToString(), (string)XDocument.Parse((string)root.Element("GalleryData").Element("GallerySettings")).Root.Element("GalleryID"));
            Assert.Equal(Site.Scalar("SELECT GUID FROM Portals WHERE PortalID = 0").ToString(), (string)root.Element("RolesAndPermissionsData").Element("NewPortalGUID"));

            string reply = Site.As("host").Post("/Host/Jobs.ashx?job=import&moduleId=" + copy, new StringContent(export, System.Text.Encoding.UTF8, "text/xml"));
            Assert.Equal("ImportModule(" + copy + ") returned.", reply.Trim()); // no error logged
            // The import wrote the source's gallery id into the copy's PortfolioProSettings row.
            Assert.Equal(gallery, Convert.ToInt32(Site.Scalar("SELECT GalleryID FROM PortfolioProSettings WHERE ModuleID = @m", "@m", copy)));
            Assert.Equal("LanraVexGallery", XDocument.Parse(Jobs("job=export&moduleId=" + NewModule("No settings", out tab))).Root.Name); // the classic form
        }

        [Fact]
        public void VideoThumbnailJobReplacesTheThumbnailsOfUploadedVideosAndDropsThoseOfDeletedMedia()
        {
            var admin = Site.As("admin");
            int category, gallery = NewGallery(admin, "Video", out category);
            int[] videos = { UploadVideo(admin, gallery, "imageCaption"), UploadVideo(admin, gallery, "imageLink") }; // Wistia, Vimeo
            // The thumbnails stored at upload are kept, to check below that the job replaced them
            // and deleted their files.
            string[] before = videos.Select(v => (string)Site.Scalar("SELECT ThumbUrl FROM LanraVexGallery_Items WHERE PictureID = @p", "@p", v)).ToArray();
            // A scheduler row is added for a PictureID offset well past the second video's id,
            // with no item expected to carry it.
            int gone = videos[1] + 100000;
            Site.Scalar("INSERT INTO LanraVexGallery_VideoServiceScheduler (PictureID, VideoID, VideoService, DateUploaded) VALUES (@g, 'v1', 1, GETDATE())", "@g", gone);

            // One run of the scheduler handles both videos and the extra row.
            Assert.Contains("): succeeded", Jobs("job=schedule&type=LanraVex.Modules.LanraVexGallery.VideoServiceScheduler"));
            for (int i = 0; i < videos.Length; i++)
            {
                string thumb = (string)Site.Scalar("SELECT ThumbUrl FROM LanraVexGallery_Items WHERE PictureID = @p", "@p", videos[i]);
                Assert.NotEqual(before[i], thumb); // the service's thumbnail, in a new file; the one stored at the upload is removed
                Assert.True(File.Exists(SitePath(thumb.TrimStart('/'))));
                Assert.False(File.Exists(SitePath(before[i].TrimStart('/'))));
                // Each handled video's scheduler row is removed.
                Assert.Equal(0, Convert.ToInt32(Site.Scalar("SELECT COUNT(*) FROM LanraVexGallery_VideoServiceScheduler WHERE PictureID = @p", "@p", videos[i])));
            }
            // The row whose picture has no item is dropped as well.
            Assert.Equal(0, Convert.ToInt32(Site.Scalar("SELECT COUNT(*) FROM LanraVexGallery_VideoServiceScheduler WHERE PictureID = @g", "@g", gone)));
        }

        [Fact]
        public void JournalJobBringsAJournalPhotoIntoThePostersGallery()
        {
            // A GUID in the name keeps this run's file apart from files left by earlier runs. The
            // 16 by 16 JPEG is the picture the job must copy.
            string file = "journal-" + Guid.NewGuid().ToString("N") + ".jpg";
            WriteSiteFile("Portals/0/" + file, Jpeg(16, 16));
            // Leaves a single enabled bridge row for portal 0 with no LastCheck, so the run looks
            // at the journal posts added here.
            Site.Scalar("DELETE FROM LanraVexGalleryJournaling_Bridge WHERE PortalID = 0; "
                + "INSERT INTO LanraVexGalleryJournaling_Bridge (PortalID, JournalCategoryID, Enabled, LastCheck, UserGalleriesCategoryID) VALUES (0, 0, 1, NULL, 0)");
            // A photo post by user 3. The picture's URL is both in the ItemData JSON and in the
            // ImageURL column, and the post's id is read back to find the imported item.
            int journal = Convert.ToInt32(Site.Scalar("INSERT INTO Journal (JournalTypeId, UserId, PortalId, ProfileId, Title, Summary, ItemData, ImageURL) "
                + "VALUES (3, 3, 0, 3, 'Sunset', 'From the pier', @data, @url); SELECT CAST(SCOPE_IDENTITY() AS INT)",
                "@data", "{\"ImageUrl\":\"/Portals/0/" + file + "\",\"Title\":\"Sunset\",\"Description\":\"From the pier\"}", "@url", "/Portals/0/" + file));
            // A second post by another user, whose picture file is never written.
            Site.Scalar("INSERT INTO Journal (JournalTypeId, UserId, PortalId, ProfileId, Title, Summary, ItemData, ImageURL) VALUES (3, 1, 0, 1, 'Gone', '', @data, @url)",
                "@data", "{\"ImageUrl\":\"/Portals/0/gone-" + file + "\"}", "@url", "/Portals/0/gone-" + file);

            Assert.Contains("): succeeded", Jobs("job=schedule&type=LanraVex.Modules.LanraVexGallery.LanraVexGalleryJournalScheduler"));
            // The imported item is found by its journal id. It must belong to user 3, sit in a
            // gallery owned by user 3, carry the post's title and be typed Image.
            string path = (string)Site.Scalar("SELECT I.FileName FROM LanraVexGallery_Items I INNER JOIN LanraVexGallery_Gallery G ON G.GalleryID = I.GalleryID "
                + "WHERE I.JournalId = @j AND I.UserID = 3 AND G.GalleryUserID = 3 AND I.Title = 'Sunset' AND I.MediaType = 'Image'", "@j", journal);
            // The copied file keeps the journal file's name.
            Assert.EndsWith("/" + file, path);
            Assert.True(File.Exists(SitePath(path.TrimStart('/'))));
            // The post's title and summary become the item's title and message.
            Assert.Contains("\"title\":\"Sunset\",\"message\":\"From the pier\"", Site.As("admin").Get(M + "Services/EditMediaData.ashx?command=GetMediaData&moduleId=10&mediaId="
                + Site.Scalar("SELECT PictureID FROM LanraVexGallery_Items WHERE JournalId = @j", "@j", journal)));
            // The run records when it last checked.
            Assert.NotNull(Site.Scalar("SELECT LastCheck FROM LanraVexGalleryJournaling_Bridge WHERE PortalID = 0"));
            // the host's post has no picture left: no gallery is made for the host
            Assert.Equal(0, Convert.ToInt32(Site.Scalar("SELECT COUNT(*) FROM LanraVexGallery_Gallery WHERE GalleryUserID = 1")));

            // a later post of the same user goes into the gallery the first run made for him
            Site.Scalar("INSERT INTO Journal (JournalTypeId, UserId, PortalId, ProfileId, Title, Summary, ItemData, ImageURL, DateCreated) VALUES (3, 3, 0, 3, 'Dusk', '', @data, @url, '2100-01-01')",
                "@data", "{\"ImageUrl\":\"/Portals/0/" + file + "\",\"Title\":\"Dusk\"}", "@url", "/Portals/0/" + file);
            Assert.Contains("): succeeded", Jobs("job=schedule&type=LanraVex.Modules.LanraVexGallery.LanraVexGalleryJournalScheduler"));
            // Both of user 3's posts end up in one gallery.
            Assert.Equal(1, Convert.ToInt32(Site.Scalar("SELECT COUNT(DISTINCT GalleryID) FROM LanraVexGallery_Items WHERE UserID = 3 AND Title IN ('Sunset', 'Dusk')")));
        }

        [Fact]
        public void RssJobImportsEachNewFeedItemOnceAndGoesPastOneWhosePictureIsGone()
        {
            int category, gallery = NewGallery(Site.As("admin"), "Rss", out category);
            // The id is part of every file name and every title, so the checks below match only
            // this run's items.
            string id = Guid.NewGuid().ToString("N");
            WriteSiteFile("Portals/0/rss-" + id + ".jpg", Jpeg(16, 16));
            WriteSiteFile("Portals/0/rss2-" + id + ".jpg", Jpeg(16, 16));
            // Zero-filled 1500-byte files serve as the audio and video enclosures.
            WriteSiteFile("Portals/0/rss-" + id + ".mp3", new byte[1500]);
            WriteSiteFile("Portals/0/rss-" + id + ".mp4", new byte[1500]);
            // Builds one feed item. The title gets the id appended, the link is unique per title,
            // and the enclosure points at picture + id + ".jpg" on the site.
            Func<string, string, string> item = (title, picture) => "<item><title>" + title + " " + id + "</title><link>" + Site.Url + "/p/" + title + id + "</link>"
                + "<description>Boats at dawn</description><pubDate>Mon, 07 Dec 2026 10:00:00 GMT</pubDate><enclosure url=\"" + Site.Url + "/Portals/0/" + picture + id + ".jpg\" length=\"1\" type=\"image/jpeg\"/></item>";
            // Six items: Harbour and Pier with pictures on disk, Gone whose "gone-" file was never
            // written, Song and Clip turned into mp3 and mp4 enclosures, and a YouTube link with a
            // star rating and no enclosure.
            WriteSiteFile("Portals/0/feed-" + id + ".xml", System.Text.Encoding.UTF8.GetBytes(
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><rss version=\"2.0\" xmlns:media=\"http://search.yahoo.com/mrss/\"><channel><title>Photos</title><link>" + Site.Url + "/</link><description>d</description>"
                + item("Harbour", "rss-") + item("Gone", "gone-") + item("Pier", "rss2-")
                + item("Song", "rss-").Replace(".jpg", ".mp3").Replace("image/jpeg", "audio/mpeg") + item("Clip", "rss-").Replace(".jpg", ".mp4").Replace("image/jpeg", "video/mp4")
                + "<item><title>Video " + id + "</title><link>https://www.youtube.com/watch?v=Hb7qWdQn3xE</link><description>d</description>"
                + "<media:starRating average=\"4.5\" count=\"10\"/></item>"
                + "</channel></rss>"));
            // The feed row: posted by user 2 into this category and gallery for module 10, using
            // both title and description, with YouTube stats and enclosure downloads on and
            // original URLs off. Its id links the ImportedFeeds rows counted below.
            int feed = Convert.ToInt32(Site.Scalar("INSERT INTO LanraVexnews_Rss_Imports (PortalID, UserID, RSSFeedURL, CategoryID, GalleryID, Active, PortalHomeDir, UseTitle, "
                + "UseDescription, LimitNumberOfImages, RSSType, SummaryLimit, ModuleID, ImportYouTubeStats, DownloadEnclosureMedia, ImportOriginalUrl) "
                + "VALUES (0, 2, @url, @c, @g, 1, '/Portals/0/', 1, 1, 0, 'rss', 0, 10, 1, 1, 0); SELECT CAST(SCOPE_IDENTITY() AS INT)",
                "@url", Site.Url + "/Portals/0/feed-" + id + ".xml", "@c", category, "@g", gallery));

            for (int run = 0; run < 2; run++) // the second run finds the items imported already
            {
                Assert.Contains("): succeeded", Jobs("job=schedule&type=LanraVex.Modules.LanraVexGallery.RSSFeedImporter"));
                // After each run Harbour and Pier exist exactly once, with the feed's description.
                foreach (string title in new[] { "Harbour", "Pier" })
                    Assert.Equal(1, Convert.ToInt32(Site.Scalar("SELECT COUNT(*) FROM LanraVexGallery_Items WHERE GalleryID = @g AND Title = @t AND Description = 'Boats at dawn' AND MediaType = 'Image'",
                        "@g", gallery, "@t", title + " " + id)));
            }
            // the YouTube entry (a video the web services stand-in holds), with its rating (a decimal parameter) and YouTube's thumbnail
            string thumb = (string)Site.Scalar("SELECT ThumbUrl FROM LanraVexGallery_Items WHERE GalleryID = @g AND Title = @t AND Info = 'YouTube' AND RatingValue = 4.5",
                "@g", gallery, "@t", "Video " + id);
            // The stored thumbnail is byte for byte the one kept for that video under
            // host/services/youtube.
            Assert.Equal(File.ReadAllBytes(RepoPath("host/services/youtube/Hb7qWdQn3xE.jpg")), File.ReadAllBytes(SitePath(thumb.TrimStart('/'))));
            // ImportedFeeds holds five rows for this feed after both runs, out of the six items in
            // it.
            Assert.Equal(5, Convert.ToInt32(Site.Scalar("SELECT COUNT(*) FROM LanraVexnews_Rss_ImportedFeeds WHERE RssID = @r", "@r", feed)));
            // the audio and video enclosures (downloaded) and the YouTube entry, with the media types the views read
            foreach (var media in new[] { new[] { "Song", "Audio", "audio" }, new[] { "Clip", "Video", "video" }, new[] { "Video", "Embeded_Video", "embeddedvideo" } })
                OnPage(Site.As("admin"), Convert.ToInt32(Site.Scalar("SELECT PictureID FROM LanraVexGallery_Items WHERE GalleryID = @g AND Title = @t AND MediaType = @m",
                    "@g", gallery, "@t", media[0] + " " + id, "@m", media[1])), media[2]);
        }

        /// <summary>
        /// Every job request goes through as the host client, the user the jobs handler is called
        /// with here.
        /// </summary>
        static string Jobs(string query)
        {
            return Site.As("host").Get("/Host/Jobs.ashx?" + query);
        }

        static int UploadVideo(HttpClient admin, int gallery, string service)
        {
            // The upload posts to the gallery's album address with the service's flag set to
            // "vid". Even for an .mp4 the reply starts with IsImage true.
            Assert.Contains("{\"IsImage\":true", Upload(admin, Album(gallery) + "&" + service + "=vid", "file", "clip.mp4", new byte[1500]));
            // The calling test uses Newest(gallery) as the new item's PictureID.
            return Newest(gallery);
        }
    }
}
