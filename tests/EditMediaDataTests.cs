/*
 * Drives the gallery's EditMediaData.ashx handler over HTTP as different users, checks each JSON
 * or text reply, and then reads the database directly through Site.Scalar to confirm what was
 * stored. Command builds every request from the command name, the module id and alternating
 * name/value form fields. CreateCategory and CreateGallery give each test its own rows: the Unique
 * titles, and a fresh category per gallery, keep tests that share one database from finding each
 * other's data. Later commands in a test are fed the ids these helpers read back, so each test is
 * an ordered create, read, edit and delete sequence.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Xunit;

using static LanraVexGallery.Tests.Site;

namespace LanraVexGallery.Tests
{
    public class EditMediaDataTests
    {
        /// <summary>
        /// Command posts here. The gate test and the news-module call also use this path directly,
        /// with a query string or their own form.
        /// </summary>
        const string Handler = "/DesktopModules/LanraVexGallery/Services/EditMediaData.ashx";

        [Fact]
        public void GateRefusesUnknownCommandBadModuleAndAnonymousUser()
        {
            // Each of the three refusals comes from a different check. An unknown command name is
            // refused, a moduleId that is not a number ("x") is refused, and a client with no
            // login is refused.
            Assert.Contains("Unsupported command", Site.As("admin").Get(Handler + "?command=Nope&moduleId=10"));
            Assert.Contains("No module id", Site.As("admin").Get(Handler + "?command=GetMediaData&moduleId=x"));
            Assert.Contains("must be logged in", Site.As(null).Get(Handler + "?command=GetMediaData&moduleId=10"));
        }

        [Fact]
        public void CreateCategoryStoresCategoryAndModuleLink()
        {
            // The random suffix lets the SELECT below match only this run's row, even when earlier
            // runs left categories named "Cat…" behind.
            string title = Unique("Cat");
            Assert.Contains("The category was created.", Command(Site.As("admin"), "CreateCategory", "title", title, "description", "Trips"));
            int id = Convert.ToInt32(Site.Scalar("SELECT CategoryID FROM LanraVex_Gallery_Categories WHERE CategoryName = @n AND CategoryDescription = 'Trips'", "@n", title));
            // Command sends Site.ModuleId while this query looks for module 10, so the assertion
            // only holds when those two are the same.
            Assert.Equal(1, Count("GravityModuleCategoryMap WHERE ModuleID = 10 AND CategoryID = @id", id));
        }

        [Fact]
        public void CreateGalleryStoresGallerySharingAndModuleLink()
        {
            var admin = Site.As("admin");
            int categoryId = CreateCategory(admin);
            string title = Unique("Gal");
            Assert.Contains("The gallery was created.", Command(admin, "CreateGallery", "categoryId", categoryId.ToString(), "title", title, "description", "Beach", "groupBox", "Everybody"));
            // The gallery is looked up by its unique name, its category and GalleryUserID 2, the
            // owner id expected for the admin client.
            int id = Convert.ToInt32(Site.Scalar("SELECT GalleryID FROM LanraVexGallery_Gallery WHERE GalleryName = @n AND CategoryID = @c AND GalleryUserID = 2", "@n", title, "@c", categoryId));
            Assert.Equal(1, Count("LanraVexGalleryGallerySecurity WHERE GalleryID = @id AND SecurityKey = 'Everybody'", id));
            // The "Everybody" sharing choice produces two security rows: one keyed by the choice
            // itself and one keyed 'SharedWith2'.
            Assert.Equal(1, Count("LanraVexGalleryGallerySecurity WHERE GalleryID = @id AND SecurityKey = 'SharedWith2'", id));
            Assert.Equal(1, Count("LanraVexGallery_ModuleGalleries WHERE ModuleID = 10 AND GalleryID = @id", id));
        }

        [Fact]
        public void GalleryCommandsSeeWhatCreateGalleryWrote()
        {
            var admin = Site.As("admin");
            int id = CreateGallery(admin, CreateCategory(admin), "Shore", "Sand & sea", "Everybody");
            // The whole reply is compared. "&" comes back unescaped, and mediaCount is a JSON
            // string ("0"), not a number.
            Assert.Equal("{\"success\":true,\"galleryTitle\":\"Shore\",\"description\":\"Sand & sea\",\"checkbox\":\"Everybody\",\"mediaCount\":\"0\"}", Command(admin, "GetGalleryData", "galleryId", id.ToString()));
            // The title with markup is stored as typed. The read below gets "New <b>" back
            // unchanged.
            Assert.Contains("The gallery was saved.", Command(admin, "SaveGalleryData", "galleryId", id.ToString(), "title", "New <b>", "description", "New text", "groupBox", "OwnerOnly"));
            Assert.Contains("\"galleryTitle\":\"New <b>\",\"description\":\"New text\",\"checkbox\":\"OwnerOnly\"", Command(admin, "GetGalleryData", "galleryId", id.ToString()));
            Assert.Contains("\"success\":true", Command(admin, "DeleteGalleryData", "galleryId", id.ToString()));
            // Reading a deleted gallery still succeeds, but with a null title rather than an
            // error.
            Assert.Contains("\"galleryTitle\":null", Command(admin, "GetGalleryData", "galleryId", id.ToString()));
        }

        [Fact]
        public void CategoryCommandsSeeWhatCreateCategoryWroteAndKeepACategoryWithGalleries()
        {
            var admin = Site.As("admin");
            // Two categories: "empty" stays without galleries and "full" gets one. Only the delete
            // of "empty" is expected to remove the row.
            int empty = CreateCategory(admin), full = CreateCategory(admin);
            CreateGallery(admin, full, "Inside", "", "OwnerOnly");
            // EndsWith is used because the title part of the reply is the random Unique name.
            Assert.EndsWith("\"categoryDescription\":\"Trips\",\"galleryCount\":\"0\"}", Command(admin, "GetCategoryData", "categoryId", empty.ToString()));
            Assert.Contains("The category was saved.", Command(admin, "SaveCategoryData", "categoryId", empty.ToString(), "title", "Renamed", "description", "Fresh"));
            Assert.Equal("{\"success\":true,\"categoryTitle\":\"Renamed\",\"categoryDescription\":\"Fresh\",\"galleryCount\":\"0\"}", Command(admin, "GetCategoryData", "categoryId", empty.ToString()));
            Assert.Contains("The category was deleted.", Command(admin, "DeleteCategoryData", "categoryId", empty.ToString()));
            // The delete of a category that holds a gallery gives the same message, yet the next
            // reads show the row still there with galleryCount "1".
            Assert.Contains("The category was deleted.", Command(admin, "DeleteCategoryData", "categoryId", full.ToString()));
            Assert.Contains("\"categoryTitle\":null", Command(admin, "GetCategoryData", "categoryId", empty.ToString()));
            Assert.Contains("\"galleryCount\":\"1\"", Command(admin, "GetCategoryData", "categoryId", full.ToString()));
        }

        [Fact]
        public void UserWithUploadRightsEditsTheCategoryAndGalleryHeCreatedOnly()
        {
            var user = Site.As("user");
            // Gives user 3 upload rights on module 10. The finally block removes the row again, so
            // other tests, such as the refusal test, still see this user without those rights.
            Site.Scalar("INSERT INTO DNNGalleryPermissions (UserID, IsUserTable, ModuleID, AllowToUpload) VALUES (3, 1, 10, 1)");
            try
            {
                // Both rows are created by the user himself, which is what lets the saves below
                // through despite his having only upload rights.
                int category = CreateCategory(user), gallery = CreateGallery(user, category, "His", "", "OwnerOnly");
                Assert.Contains("The category was saved.", Command(user, "SaveCategoryData", "categoryId", category.ToString(), "title", "His too"));
                Assert.Contains("\"galleryTitle\":\"His\"", Command(user, "GetGalleryData", "galleryId", gallery.ToString()));
                Assert.Contains("The gallery was saved.", Command(user, "SaveGalleryData", "galleryId", gallery.ToString(), "title", "His own", "groupBox", "NA"));
            }
            finally { Site.Scalar("DELETE FROM DNNGalleryPermissions WHERE UserID = 3 AND ModuleID = 10"); }
        }

        [Fact]
        public void MediaCommandsSeeTheUploadAndItsEdits()
        {
            var admin = Site.As("admin");
            int id = Upload(admin, CreateGallery(admin, CreateCategory(admin), "Pier", "", "OwnerOnly"), "pier.jpg");
            // The ThumbUrl written at upload is kept so the exact GetMediaData reply can be built
            // from it.
            string thumb = (string)Site.Scalar("SELECT ThumbUrl FROM LanraVexGallery_Items WHERE PictureID = @p", "@p", id);
            Assert.EndsWith("/thumb_pier.jpg", thumb);
            // A fresh upload has empty title and message, an empty tags array, and a mediaUrl
            // equal to the stored thumbnail URL.
            Assert.Equal("{\"success\":true,\"title\":\"\",\"message\":\"\",\"tags\":[],\"mediaUrl\":\"" + thumb + "\"}", Command(admin, "GetMediaData", "mediaId", id.ToString()));
            // The tags "sun, sea,sun," are expected back as ["sun","sea"]. They are split on
            // commas and trimmed, the trailing empty entry is dropped, and the second "sun" is
            // dropped as a duplicate, so first-seen order is kept.
            Assert.Contains("The media item was saved.", Command(admin, "SaveMediaData", "mediaId", id.ToString(), "title", "Sunset", "description", "At the pier", "tags", "sun, sea,sun,"));
            Assert.Contains("\"title\":\"Sunset\",\"message\":\"At the pier\",\"tags\":[\"sun\",\"sea\"]", Command(admin, "GetMediaData", "mediaId", id.ToString()));
            // The media list view renders a resized thumbnail (thumb_pier_200_150.jpg under _WX)
            // with the saved title as alt text. The markup arrives inside a JSON string, so its
            // quotes are escaped.
            Assert.Contains("/_WX/thumb_pier_200_150.jpg\\\" alt=\\\"Sunset\\\"", admin.Get("/DesktopModules/LanraVexGallery/Services/loadmediahtmldata.ashx?ModuleId=10&TabId=1&MediaFolderId=0"));
            // a module whose settings name a news module to link to (checkNews) reads it too
            int news = ImportedCopyOfModule10("News links", export => export);
            Site.Scalar("UPDATE LanraVexGallery_Settings SET tabid = 1, ModuleId1 = 10 WHERE ModuleID = @m", "@m", news); // the settings page's news link
            // The item belongs to module 10 but is requested through the news-linked copy's module
            // id. It is readable only because the copy's settings point back at module 10.
            Assert.Contains("\"title\":\"Sunset\"", admin.Post(Handler, "command", "GetMediaData", "moduleId", news.ToString(), "mediaId", id.ToString()));
        }

        [Fact]
        public void UploadsTakePositionsInTurnAndAGalleryIsDeletedOnlyWhenItsMediaAre()
        {
            var admin = Site.As("admin");
            int gallery = CreateGallery(admin, CreateCategory(admin), "Two", "", "OwnerOnly");
            int first = Upload(admin, gallery, "one.jpg"), second = Upload(admin, gallery, "two.jpg");
            // Upload positions step by ten per item: the first upload gets 10 and the second gets
            // 20.
            Assert.Equal(10, Convert.ToInt32(Site.Scalar("SELECT Position FROM LanraVexGallery_Items WHERE PictureID = @p", "@p", first)));
            Assert.Equal(20, Convert.ToInt32(Site.Scalar("SELECT Position FROM LanraVexGallery_Items WHERE PictureID = @p", "@p", second)));
            Assert.True(File.Exists(SitePath("Portals/0/10/thumbs/one.jpg"))); // the viewer thumbnail of module 10
            // FileName is a site-relative path. SitePath maps it to disk so the file's removal can
            // be checked after the delete.
            string file = SitePath((string)Site.Scalar("SELECT FileName FROM LanraVexGallery_Items WHERE PictureID = @p", "@p", first));

            Assert.Contains("\"mediaCount\":\"2\"", Command(admin, "GetGalleryData", "galleryId", gallery.ToString()));
            // The gallery still has two items here, so its delete is refused.
            Assert.Contains("still holds media", Command(admin, "DeleteGalleryData", "galleryId", gallery.ToString()));
            Assert.Contains("The media item was deleted.", Command(admin, "DeleteMediaData", "mediaId", first.ToString()));
            Assert.Equal(0, Count("LanraVexGallery_Items WHERE PictureID = @id", first));
            // Deleting the item removes its file from disk as well as its row.
            Assert.False(File.Exists(file));
            Assert.Contains("The media item was deleted.", Command(admin, "DeleteMediaData", "mediaId", second.ToString()));
            Assert.Contains("\"success\":true", Command(admin, "DeleteGalleryData", "galleryId", gallery.ToString()));
            Assert.Equal(0, Count("LanraVexGallery_Gallery WHERE GalleryID = @id", gallery));
        }

        [Fact]
        public void ReportMediaStoresOneReportPerUser()
        {
            var user = Site.As("user");
            var admin = Site.As("admin");
            int id = Upload(admin, CreateGallery(admin, CreateCategory(admin), "Reported", "", "OwnerOnly"), "r.jpg");
            // repOptId is stored as ReasonID. The second report by the same user is turned away,
            // and the count below confirms a single row.
            Assert.Contains("\"reportMessage\":\"Thank you. The media item was reported.\"", Command(user, "ReportMedia", "mediaId", id.ToString(), "repOptId", "3"));
            Assert.Contains("\"reportMessage\":\"You have already reported this media item.\"", Command(user, "ReportMedia", "mediaId", id.ToString(), "repOptId", "3"));
            Assert.Equal(1, Count("LanraVexGalleryMediaReports WHERE PictureID = @id AND UserID = 3 AND ReasonID = 3", id));
        }

        [Fact]
        public void RegisteredUserWithoutEditRightsIsRefusedOnOthersGalleryAndMediaWhileAdminIsAllowed()
        {
            var user = Site.As("user");
            var admin = Site.As("admin");
            int gallery = CreateGallery(admin, CreateCategory(admin), "Admin's", "", "OwnerOnly");
            int media = Upload(admin, gallery, "admins.jpg");

            // The user has no edit rights here and did not create the gallery or the item, so all
            // three edits are refused. The counts that follow confirm nothing was written.
            Assert.Contains("permission to edit this media item", Command(user, "SaveMediaData", "mediaId", media.ToString(), "title", "Hacked"));
            Assert.Contains("permission to edit this media item", Command(user, "DeleteMediaData", "mediaId", media.ToString()));
            Assert.Contains("permission to edit this gallery", Command(user, "SaveGalleryData", "galleryId", gallery.ToString(), "title", "Hacked", "groupBox", "NA"));
            Assert.Equal(0, Count("LanraVexGallery_Items WHERE PictureID = @id AND Title = 'Hacked'", media));
            Assert.Equal(0, Count("LanraVexGallery_Gallery WHERE GalleryID = @id AND GalleryName = 'Hacked'", gallery));

            // The same edits by admin go through, which shows the refusals above depend on the
            // user and not on the request.
            Assert.Contains("The media item was saved.", Command(admin, "SaveMediaData", "mediaId", media.ToString(), "title", "Mine"));
            Assert.Contains("The gallery was saved.", Command(admin, "SaveGalleryData", "galleryId", gallery.ToString(), "title", "Mine", "groupBox", "NA"));
            Assert.Equal(1, Count("LanraVexGallery_Gallery WHERE GalleryID = @id AND GalleryName = 'Mine'", gallery));
        }

        /// <summary>
        /// The form array alternates names and values, for example "title", t, "description", d. It
        /// is appended after the command and module id pairs.
        /// </summary>
        static string Command(HttpClient client, string command, params string[] form)
        {
            return client.Post(Handler, new[] { "command", command, "moduleId", Site.ModuleId.ToString() }.Concat(form).ToArray());
        }

        static int CreateCategory(HttpClient client)
        {
            string title = Unique("Cat");
            Assert.Contains("The category was created.", Command(client, "CreateCategory", "title", title, "description", "Trips"));
            // The unique title is the only way back to the new id, because the create reply
            // carries only a message.
            return Convert.ToInt32(Site.Scalar("SELECT CategoryID FROM LanraVex_Gallery_Categories WHERE CategoryName = @n", "@n", title));
        }

        static int CreateGallery(HttpClient client, int category, string title, string description, string sharing)
        {
            Assert.Contains("The gallery was created.", Command(client, "CreateGallery", "categoryId", category.ToString(), "title", title, "description", description, "groupBox", sharing));
            // The highest GalleryID in the category is taken as the one just created. This holds
            // because each test makes a new category and ids grow with each insert.
            return Convert.ToInt32(Site.Scalar("SELECT MAX(GalleryID) FROM LanraVexGallery_Gallery WHERE CategoryID = @c", "@c", category));
        }

        static int Count(string fromWhere, int id)
        {
            // fromWhere must name its row with the @id parameter, as in "LanraVexGallery_Items
            // WHERE PictureID = @id". Without that the id is ignored.
            return Convert.ToInt32(Site.Scalar("SELECT COUNT(*) FROM " + fromWhere, "@id", id));
        }

        static string Unique(string prefix)
        {
            // Eight hex characters of a new GUID, so "Cat" becomes something like "Cat" followed
            // by eight characters from 0-9 and a-f.
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }
    }
}
