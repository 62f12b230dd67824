/*
 * Drives the module's upload endpoints over HTTP as the seeded users. Results are checked in three
 * places: rows of LanraVexGallery_Items, read one column at a time through Item; files under the
 * site folder, found through SitePath; and side rows such as Journal, CoreMessaging_Messages and
 * the video scheduler table. Most tests make their own gallery and upload with the query from
 * Album, so Newest picks the row just written. Files written straight to disk by UploadAudio,
 * UploadImages and UploadVideos are matched by name pattern under a random prefix.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

using static LanraVexGallery.Tests.Site;

namespace LanraVexGallery.Tests
{
    /// <summary>The upload handlers (htmluploader, UploadAudio, UploadImages, UploadVideos) and PostJournalInfo.</summary>
    public class UploadHandlersTests
    {
        /// <summary>
        /// Same prefix as Site's private M.
        /// </summary>
        const string M = "/DesktopModules/LanraVexGallery/";

        [Fact]
        public void ImageUploadSavesTheImageAThumbnailARowAJournalPostAndANotification()
        {
            var admin = Site.As("admin");
            int gallery = NewGallery(admin, "Photos", out _);
            // A 400 by 300 image. postToJournal also makes the upload post a journal entry.
            Assert.Equal("The file has been uploaded.", Upload(admin, Album(gallery) + "&postToJournal=vid", "file", "photo.jpg", Jpeg(400, 300)));

            int picture = Newest(gallery);
            // The bare file name, taken after the last slash.
            string file = Item(picture, "FileName"), name = file.Substring(file.LastIndexOf('/') + 1);
            // The path is Gallery/<category id>/<gallery id>/. A number may be added to the name,
            // as in photo1.jpg. Count is used here only to read the category id as an int.
            Assert.Matches("^/Portals/0/Gallery/" + Count("SELECT CategoryID FROM LanraVexGallery_Gallery WHERE GalleryID = @p", gallery) + "/" + gallery + "/photo\\d*\\.jpg$", file);
            // The thumbnail sits in the same folder with a "thumb_" prefix.
            Assert.Equal(file.Substring(0, file.Length - name.Length) + "thumb_" + name, Item(picture, "ThumbUrl"));
            Assert.Equal("Image", Item(picture, "MediaType"));
            Assert.Equal("", Item(picture, "Title")); // SaveMediaData gives the title
            Assert.True(File.Exists(SitePath(file)));
            // The 150-pixel width keeps the 4:3 shape: 300 × 150 / 400 = 112.5, stored as 112.
            using (var thumb = Image.FromFile(SitePath(Item(picture, "ThumbUrl")))) Assert.Equal(new Size(150, 112), thumb.Size);
            // One journal row of type 3 for the admin, whose summary counts the single photo.
            Assert.Equal(1, Count("SELECT COUNT(*) FROM Journal WHERE ImageURL = @p AND JournalTypeId = 3 AND UserId = 2 "
                + "AND Title = 'New photos in the gallery' AND Summary LIKE ' added 1 photo(s) to the gallery %'", file));
            // The notification's Context joins the module, media and user ids, for example
            // ModuleId_10_MediaID_57_UserID_2.
            Assert.Equal(1, Count("SELECT COUNT(*) FROM CoreMessaging_Messages WHERE Context = @p "
                + "AND Subject = 'New media waiting for approval' AND Body LIKE 'A new item was added to the gallery%'", "ModuleId_10_MediaID_" + picture + "_UserID_2"));
        }

        [Fact] // tests/gps.jpg holds the GPS position 48 51 24.06 N, 2 17 40.12 W
        public void ImageUploadStoresItsExifAsAJsonObjectAndItsPosition()
        {
            var admin = Site.As("admin");
            int gallery = NewGallery(admin, "Exif", out _);
            Assert.Equal("The file has been uploaded.", Upload(admin, Album(gallery), "file", "gps.jpg", File.ReadAllBytes(RepoPath("tests/gps.jpg"))));

            int picture = Newest(gallery);
            // The EXIF is stored as a single JSON object that includes the latitude reference.
            Assert.Matches("^\\{.*\"GPSLatitudeRef\":\"N\".*\\}$", Item(picture, "ExifData"));
            // 48 + 51/60 + 24.06/3600 = 48.856683, compared to 4 decimal places.
            Assert.Equal(48.85668, Convert.ToDouble(Site.Scalar("SELECT GPSLatitude FROM LanraVexGallery_Items WHERE PictureID = @p", "@p", picture)), 4);
            // 2 + 17/60 + 40.12/3600 = 2.294478. West makes it negative.
            Assert.Equal(-2.29448, Convert.ToDouble(Site.Scalar("SELECT GPSLongitude FROM LanraVexGallery_Items WHERE PictureID = @p", "@p", picture)), 4);
        }

        [Fact]
        public void VideoAndAudioUploadsGetThePlaceholderThumbnailsAndTheirMediaType()
        {
            var admin = Site.As("admin");
            int gallery = NewGallery(admin, "Clips", out _);
            // Each entry holds the file name, the expected MediaType and the placeholder thumbnail
            // file.
            foreach (var media in new[] { new[] { "clip.mp4", "Video", "video.png" }, new[] { "song.mp3", "Audio", "audio.png" } })
            {
                // 1500 zero bytes are enough, because the file's contents are not checked.
                Assert.Equal("The file has been uploaded.", Upload(admin, Album(gallery), "file", media[0], new byte[1500]));
                int picture = Newest(gallery);
                // Replacing "." with "\d*\." lets a numbered name such as clip2.mp4 match.
                Assert.Matches("^/Portals/0/Gallery/\\d+/" + gallery + "/" + media[0].Replace(".", "\\d*\\."), Item(picture, "FileName"));
                Assert.Equal(media[1], Item(picture, "MediaType"));
                // The page class is the media type in lower case, as in gg_video.
                OnPage(admin, picture, media[1].ToLower());
                // The thumbnail is a byte-for-byte copy of the placeholder.
                Assert.Equal(File.ReadAllBytes(SitePath("edGalleryThumbs/" + media[2])), File.ReadAllBytes(SitePath(Item(picture, "ThumbUrl"))));
            }
            // DeleteMediaData removes the mp3 and its thumbnail
            string[] files = { SitePath(Item(Newest(gallery), "FileName")), SitePath(Item(Newest(gallery), "ThumbUrl")) };
            Assert.Contains("The media item was deleted.", admin.Post(M + "Services/EditMediaData.ashx", "command", "DeleteMediaData", "moduleId", Site.ModuleId.ToString(), "mediaId", Newest(gallery).ToString()));
            Assert.False(File.Exists(files[0]) || File.Exists(files[1]));
        }

        [Fact]
        public void VideoLinksAreEmbeddedWithTheServicesThumbnails()
        {
            var admin = Site.As("admin");
            int gallery = NewGallery(admin, "Links", out _);
            // a YouTube video the web services stand-in holds, and a Vimeo and a Wistia video uploaded to it
            string youTube = "Hb7qWdQn3xE";
            // The Vimeo id is taken from the reply of an upload marked with imageLink.
            string vimeo = Regex.Match(Upload(admin, Album(gallery) + "&imageLink=vid", "file", "clip.mp4", new byte[1500]), "/videos/(\\d+)").Groups[1].Value;
            // The Wistia hashed id is taken from the reply of an upload marked with imageCaption.
            string wistia = Regex.Match(Upload(admin, Album(gallery) + "&imageCaption=vid", "file", "clip.mp4", new byte[1500]), "\"hashed_id\":\"(\\w+)\"").Groups[1].Value;
            // The thumbnail of that Wistia upload, the newest item, is the file both non-YouTube
            // links are compared with.
            byte[] blank = File.ReadAllBytes(SitePath(Item(Newest(gallery), "ThumbUrl")));
            // Each entry holds the link, the expected Info value and the id that names the
            // thumbnail.
            foreach (var link in new[] { new[] { "https://www.youtube.com/watch?v=" + youTube, "YouTube", youTube }, new[] { "https://vimeo.com/" + vimeo, "Vimeo", vimeo },
                                         new[] { "https://home.wistia.com/medias/" + wistia, "Wistia:" + wistia, wistia } })
            {
                // No body is sent, and the link travels in the VideoUrl query value.
                Assert.Equal("The file has been uploaded.", admin.Post(M + "htmluploader.ashx?" + Album(gallery) + "&type=vid&VideoUrl=" + Uri.EscapeDataString(link[0])));
                int picture = Newest(gallery);
                Assert.Equal(link[1], Item(picture, "Info"));
                Assert.Equal("Embeded_Video", Item(picture, "MediaType"));
                OnPage(admin, picture, "embeddedvideo");
                // The thumbnail is named after the video id, with a number possibly added.
                Assert.Matches("^/Portals/0/Gallery/\\d+/" + gallery + "/" + link[2] + "\\d*\\.jpg$", Item(picture, "ThumbUrl"));
                // For YouTube the thumbnail must equal the repository's copy. The other services
                // must give the blank image.
                Assert.Equal(link[1] == "YouTube" ? File.ReadAllBytes(RepoPath("host/services/youtube/" + youTube + ".jpg")) : blank, File.ReadAllBytes(SitePath(Item(picture, "ThumbUrl"))));
            }

            // A link from any other host is refused with this exact text.
            Assert.Equal("ERROR:Invalied Server URL", admin.Post(M + "htmluploader.ashx?" + Album(gallery) + "&type=vid&VideoUrl=" + Uri.EscapeDataString("https://example.com/v/1")));
            // an id with quotes and markup stays text inside the embed's src attribute
            foreach (string link in new[] { "https://www.youtube.com/watch?v=a'onload='alert(1)", "https://vimeo.com/1'onload='alert(1)" })
            {
                Assert.Equal("The file has been uploaded.", admin.Post(M + "htmluploader.ashx?" + Album(gallery) + "&type=vid&VideoUrl=" + Uri.EscapeDataString(link)));
                // The quotes in the id are stored as &#39; inside the embed markup kept in
                // FileName.
                Assert.Contains("&#39;onload=&#39;alert(1)", Item(Newest(gallery), "FileName"));
            }
        }

        [Fact]
        public void VideoUploadsToWistiaAndVimeoAddTheVideoWithTheServicesThumbnail()
        {
            var admin = Site.As("admin");
            int gallery = NewGallery(admin, "Services", out _);
            string wistia = Regex.Match(Upload(admin, Album(gallery) + "&imageCaption=vid", "file", "clip.mp4", new byte[1500]), "\"hashed_id\":\"(\\w+)\"").Groups[1].Value;
            int picture = Newest(gallery);
            // Wistia items keep the media page link.
            Assert.Equal("https://home.wistia.com/medias/" + wistia, Item(picture, "ShortEmbedUrl"));
            string vimeo = Regex.Match(Upload(admin, Album(gallery) + "&imageLink=vid", "file", "clip.mp4", new byte[1500]), "\"url\":\"/videos/(\\d+)\"").Groups[1].Value;
            // Vimeo items keep the player link with autoplay and quality options.
            Assert.Equal("https://player.vimeo.com/video/" + vimeo + "?autoplay=1&quality=auto", Item(Newest(gallery), "ShortEmbedUrl"));
            foreach (int video in new[] { picture, Newest(gallery) })
            {
                Assert.Equal("Embeded_Video", Item(video, "MediaType"));
                OnPage(admin, video, "embeddedvideo");
                // the service's thumbnail (the stand-in's is a blank bitmap), not the module's placeholder
                Assert.Equal("BM", Encoding.ASCII.GetString(File.ReadAllBytes(SitePath(Item(video, "ThumbUrl"))), 0, 2));
                // Exactly one scheduler row exists for each uploaded video.
                Assert.Equal(1, Count("SELECT COUNT(*) FROM LanraVexGallery_VideoServiceScheduler WHERE PictureID = @p", video));
            }
        }

        [Fact]
        public void UploadWithoutAGalleryIsSavedAsAProfileImage()
        {
            // A unique name keeps earlier runs from satisfying the check.
            string name = "p" + Guid.NewGuid().ToString("N") + ".jpg";
            // With no albumID or catID, and albID=7, the upload goes to the user's profile.
            Assert.Equal("The file has been uploaded.", Upload(Site.As("admin"), "albID=7&CurrentUserId=2", "file", name, Jpeg(40, 40)));
            // The saved name gets "72" in front of the uploaded name.
            Assert.True(File.Exists(SitePath("Portals/0/Profiles/Thumbs/72" + name)));
        }

        [Fact]
        public void UploaderRefusesOtherUsersUnpermittedUsersBadGalleriesAndOtherFileTypes()
        {
            var admin = Site.As("admin");
            int gallery = NewGallery(admin, "Refusals", out _);
            // An anonymous upload, even with a valid album query.
            Assert.Equal("ERROR:Invalid user", Upload(Site.As(null), Album(gallery), "file", "a.jpg", Jpeg(20, 20)));
            // A signed-in admin who claims to be user 3 is refused as an invalid user.
            Assert.Equal("ERROR:Invalid user", Upload(admin, Album(gallery).Replace("CurrentUserId=2", "CurrentUserId=3"), "file", "a.jpg", Jpeg(20, 20)));
            // User 3 is really signed in but may not upload into the admin's gallery.
            Assert.Equal("ERROR:Access denied", Upload(Site.As("user"), Album(gallery).Replace("CurrentUserId=2", "CurrentUserId=3"), "file", "a.jpg", Jpeg(20, 20)));
            // "albumID=x<id>" is not a number.
            Assert.Equal("ERROR:Invalid parameters", Upload(admin, Album(gallery).Replace("albumID=", "albumID=x"), "file", "a.jpg", Jpeg(20, 20)));
            Assert.Equal("ERROR:File type not accepted", Upload(admin, Album(gallery), "file", "a.exe", new byte[100]));
            // None of the refused uploads left a row.
            Assert.Equal(0, Count("SELECT COUNT(*) FROM LanraVexGallery_Items WHERE GalleryID = @p", gallery));
        }

        [Fact]
        public void PostJournalInfoPostsOneJournalItemForABatchOfPhotos()
        {
            var admin = Site.As("admin");
            string link = "/Portals/0/journal-" + Guid.NewGuid().ToString("N") + ".jpg";
            string item = "{\"PortalId\":0,\"ModuleId\":10,\"TabId\":1,\"UserId\":2,\"JournalImageLink\":\"" + link + "\",\"GalleryID\":1,\"IsGravity\":true}";
            string path = M + "Services/PostJournalInfo.ashx?userId=2&ModuleId=10";
            // Two items in one batch with the same link give a single journal row.
            Assert.Equal("sucsecc", admin.Post(path, new StringContent("[" + item + "," + item + "]", Encoding.UTF8, "application/json")));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM Journal WHERE ImageURL = @p AND JournalTypeId = 3 AND UserId = 2 AND ProfileId = 2", link));

            // an entry posted for another user is refused
            Assert.Equal("403", admin.Post(path, new StringContent("[" + item.Replace("\"UserId\":2", "\"UserId\":3") + "]", Encoding.UTF8, "application/json")));
        }

        [Fact]
        public void UploadAudioSavesTheMp3UnderAudio()
        {
            // The random prefix keeps file patterns from matching files of earlier runs.
            string saveas = new Random().Next(100000, 999999).ToString();
            Assert.Equal("1|done", Upload(Site.As("admin"), "mw=4&saveas=" + saveas, "file", "song.mp3", new byte[1500], "UploadAudio.ashx"));
            // The name is mw, then saveas, then the stem, a short suffix, and .mp3.
            Assert.Single(Directory.GetFiles(SitePath("Portals/0/audio"), "4" + saveas + "song?????.mp3"));
        }

        [Fact]
        public void UploadImagesSavesTheThumbnailUnderThumbs()
        {
            string y = new Random().Next(100000, 999999).ToString();
            // x and y make the name's prefix, and "Filedata" is the field this handler reads.
            Assert.Equal("{\"status\":\"1\",\"message\":\"upload_thumb_success\"}", Upload(Site.As("admin"), "x=11&y=" + y, "Filedata", "photo.jpg", Jpeg(20, 20), "UploadImages.ashx"));
            Assert.Single(Directory.GetFiles(SitePath("Portals/0/Thumbs"), "11" + y + "photo?????.jpg"));
            // The same name uploaded again at once is stored beside the first, not over it.
            Upload(Site.As("admin"), "x=11&y=" + y, "Filedata", "photo.jpg", Jpeg(20, 20), "UploadImages.ashx");
            // Two files under one pattern show that the second upload did not replace the first.
            Assert.Equal(2, Directory.GetFiles(SitePath("Portals/0/Thumbs"), "11" + y + "photo?????.jpg").Length);
        }

        [Fact]
        public void UploadVideosSavesTheStillUnderTheModulesFolder()
        {
            string gallery = new Random().Next(100000, 999999).ToString();
            Assert.Equal("Video successfully uploaded!", Upload(Site.As("admin"), "posStripRight=" + gallery + "&posStripLeft=2", "fileUpload", "still.jpg", Jpeg(20, 20), "UploadVideos.ashx"));
            // The name is posStripRight, then posStripLeft, then the stem with a short suffix.
            Assert.Single(Directory.GetFiles(SitePath("Portals/0/LanraVexGallery"), gallery + "2still?????.jpg"));
            Upload(Site.As("admin"), "posStripRight=" + gallery + "&posStripLeft=2", "fileUpload", "still.jpg", Jpeg(20, 20), "UploadVideos.ashx");
            Assert.Equal(2, Directory.GetFiles(SitePath("Portals/0/LanraVexGallery"), gallery + "2still?????.jpg").Length);
        }

        static string Item(int picture, string column)
        {
            return Convert.ToString(Site.Scalar("SELECT " + column + " FROM LanraVexGallery_Items WHERE PictureID = @p", "@p", picture));
        }

        static int Count(string sql, object value)
        {
            return Convert.ToInt32(Site.Scalar(sql, "@p", value));
        }

    }
}
