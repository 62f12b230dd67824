using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xunit;

namespace LanraVexGallery.Tests
{
    public class EditMediaDataTests
    {
        const string Handler = "/DesktopModules/LanraVexGallery/Services/EditMediaData.ashx";

        [Fact]
        public void GateRefusesUnknownCommandBadModuleAndAnonymousUser()
        {
            Assert.Contains("Unsupported command", Site.As("admin").Get(Handler + "?command=Nope&moduleId=10"));
            Assert.Contains("No module id", Site.As("admin").Get(Handler + "?command=GetMediaData&moduleId=x"));
            Assert.Contains("must be logged in", Site.As(null).Get(Handler + "?command=GetMediaData&moduleId=10"));
        }

        // Each command reads or writes its own table (the module names the same idea with many tables), so a
        // test seeds (Seed) the row its command works on where no command of the handler writes that table.

        [Fact]
        public void CreateCategoryStoresCategoryAndModuleLink()
        {
            string title = Unique("Cat");
            Assert.Contains("The category was created.", Command(Site.As("admin"), "CreateCategory", "title", title, "description", "Trips"));
            int id = Convert.ToInt32(Site.Scalar("SELECT CategoryID FROM LanraVex_Gallery_Categories WHERE CategoryName = @n AND CategoryDescription = 'Trips'", "@n", title));
            Assert.Equal(1, Count("GravityModuleCategoryMap WHERE ModuleID = 10 AND CategoryID = @id", id));
        }

        [Fact]
        public void CreateGalleryStoresGallerySharingAndModuleLink()
        {
            var admin = Site.As("admin");
            int categoryId = CreateCategory(admin);
            string title = Unique("Gal");
            Assert.Contains("The gallery was created.", Command(admin, "CreateGallery", "categoryId", categoryId.ToString(), "title", title, "description", "Beach", "groupBox", "Everybody"));
            int id = Convert.ToInt32(Site.Scalar("SELECT GalleryID FROM LanraVexGallery_Gallery WHERE GalleryName = @n AND CategoryID = @c AND GalleryUserID = 2", "@n", title, "@c", categoryId));
            Assert.Equal(1, Count("LanraVexGalleryGallerySecurity WHERE GalleryID = @id AND SecurityKey = 'Everybody'", id));
            Assert.Equal(1, Count("LanraVexGalleryGallerySecurity WHERE GalleryID = @id AND SecurityKey = 'SharedWith2'", id));
            Assert.Equal(1, Count("LanraVexGallery_ModuleGalleries WHERE ModuleID = 10 AND GalleryID = @id", id));
        }

        [Fact]
        public void GalleryCommandsSeeWhatCreateGalleryWrote()
        {
            var admin = Site.As("admin");
            int id = CreateGallery(admin, CreateCategory(admin), "Shore", "Sand & sea", "Everybody");
            Assert.Equal("{\"success\":true,\"galleryTitle\":\"Shore\",\"description\":\"Sand & sea\",\"checkbox\":\"Everybody\",\"mediaCount\":\"0\"}", Command(admin, "GetGalleryData", "galleryId", id.ToString()));
            Assert.Contains("The gallery was saved.", Command(admin, "SaveGalleryData", "galleryId", id.ToString(), "title", "New <b>", "description", "New text", "groupBox", "OwnerOnly"));
            Assert.Contains("\"galleryTitle\":\"New <b>\",\"description\":\"New text\",\"checkbox\":\"OwnerOnly\"", Command(admin, "GetGalleryData", "galleryId", id.ToString()));
            Assert.Contains("\"success\":true", Command(admin, "DeleteGalleryData", "galleryId", id.ToString()));
            Assert.Contains("\"galleryTitle\":null", Command(admin, "GetGalleryData", "galleryId", id.ToString()));
        }

        [Fact]
        public void CategoryCommandsSeeWhatCreateCategoryWroteAndKeepACategoryWithGalleries()
        {
            var admin = Site.As("admin");
            int empty = CreateCategory(admin), full = CreateCategory(admin);
            CreateGallery(admin, full, "Inside", "", "OwnerOnly");
            Assert.EndsWith("\"categoryDescription\":\"Trips\",\"galleryCount\":\"0\"}", Command(admin, "GetCategoryData", "categoryId", empty.ToString()));
            Assert.Contains("The category was saved.", Command(admin, "SaveCategoryData", "categoryId", empty.ToString(), "title", "Renamed", "description", "Fresh"));
            Assert.Equal("{\"success\":true,\"categoryTitle\":\"Renamed\",\"categoryDescription\":\"Fresh\",\"galleryCount\":\"0\"}", Command(admin, "GetCategoryData", "categoryId", empty.ToString()));
            Assert.Contains("The category was deleted.", Command(admin, "DeleteCategoryData", "categoryId", empty.ToString()));
            Assert.Contains("The category was deleted.", Command(admin, "DeleteCategoryData", "categoryId", full.ToString()));
            Assert.Contains("\"categoryTitle\":null", Command(admin, "GetCategoryData", "categoryId", empty.ToString()));
            Assert.Contains("\"galleryCount\":\"1\"", Command(admin, "GetCategoryData", "categoryId", full.ToString()));
        }

        [Fact]
        public void UserWithUploadRightsEditsTheCategoryAndGalleryHeCreatedOnly()
        {
            var user = Site.As("user");
            Site.Scalar("INSERT INTO DNNGalleryPermissions (UserID, IsUserTable, ModuleID, AllowToUpload) VALUES (3, 1, 10, 1)");
            try
            {
                int category = CreateCategory(user), gallery = CreateGallery(user, category, "His", "", "OwnerOnly");
                Assert.Contains("The category was saved.", Command(user, "SaveCategoryData", "categoryId", category.ToString(), "title", "His too"));
                Assert.Contains("\"galleryTitle\":\"His\"", Command(user, "GetGalleryData", "galleryId", gallery.ToString()));
                Assert.Contains("The gallery was saved.", Command(user, "SaveGalleryData", "galleryId", gallery.ToString(), "title", "His own", "groupBox", "NA"));
                int others = CreateGallery(Site.As("admin"), category, "Admin's", "", "OwnerOnly");
                Assert.Contains("do not have permission", Command(user, "GetGalleryData", "galleryId", others.ToString()));
                Assert.Contains("permission to edit this gallery", Command(user, "DeleteGalleryData", "galleryId", others.ToString()));
            }
            finally { Site.Scalar("DELETE FROM DNNGalleryPermissions WHERE UserID = 3 AND ModuleID = 10"); }
        }

        [Fact]
        public void GetMediaDataAnswersMediaFields()
        {
            // The media is read from LanraVexGallery_Media with column names no query returns (see report):
            // only the answer's shape can be checked.
            string answer = Command(Site.As("admin"), "GetMediaData", "mediaId", SeedMedia().ToString());
            Assert.StartsWith("{\"success\":true,\"title\":", answer);
            Assert.Contains("\"tags\":[]", answer);
            Assert.Contains("\"mediaUrl\":", answer);
        }

        [Fact]
        public void SaveMediaDataUpdatesTitleDescriptionAndTags()
        {
            int id = SeedMedia();
            Assert.Contains("The media item was saved.", Command(Site.As("admin"), "SaveMediaData", "mediaId", id.ToString(), "title", "Sunset", "description", "At the pier", "tags", "sun, sea,sun,"));
            Assert.Equal(1, Count("LanraVex_Gallery_Pictures WHERE PictureID = @id AND Title = 'Sunset' AND Description = 'At the pier'", id));
            Assert.Equal(2, Count("LanraVexNewsMediaTags m JOIN Tag t ON t.TagId = m.TagId WHERE m.MediaID = @id AND t.Name IN ('sun', 'sea')", id));
        }

        [Fact]
        public void DeleteMediaDataRemovesMedia()
        {
            int id = SeedMedia();
            Assert.Contains("The media item was deleted.", Command(Site.As("admin"), "DeleteMediaData", "mediaId", id.ToString()));
            Assert.Equal(0, Count("LanraVex_Gallery_Pictures WHERE PictureID = @id", id));
        }

        [Fact]
        public void ReportMediaStoresOneReportPerUser()
        {
            var user = Site.As("user");
            int id = SeedMedia();
            Assert.Contains("\"reportMessage\":\"Thank you. The media item was reported.\"", Command(user, "ReportMedia", "mediaId", id.ToString(), "repOptId", "3"));
            Assert.Contains("\"reportMessage\":\"You have already reported this media item.\"", Command(user, "ReportMedia", "mediaId", id.ToString(), "repOptId", "3"));
            Assert.Equal(1, Count("LanraVexGalleryMediaReports WHERE PictureID = @id AND UserID = 3 AND ReasonID = 3", id));
        }

        [Fact]
        public void RegisteredUserWithoutEditRightsIsRefusedOnOthersGalleryAndMediaWhileAdminIsAllowed()
        {
            var user = Site.As("user");
            var admin = Site.As("admin");
            int media = SeedMedia();
            int gallery = CreateGallery(admin, CreateCategory(admin), "Admin's", "", "OwnerOnly");

            Assert.Contains("permission to edit this media item", Command(user, "SaveMediaData", "mediaId", media.ToString(), "title", "Hacked"));
            Assert.Contains("permission to edit this media item", Command(user, "DeleteMediaData", "mediaId", media.ToString()));
            Assert.Contains("permission to edit this gallery", Command(user, "SaveGalleryData", "galleryId", gallery.ToString(), "title", "Hacked", "groupBox", "NA"));
            Assert.Equal(0, Count("LanraVex_Gallery_Pictures WHERE PictureID = @id AND Title = 'Hacked'", media));
            Assert.Equal(0, Count("LanraVexGallery_Gallery WHERE GalleryID = @id AND GalleryName = 'Hacked'", gallery));

            Assert.Contains("The media item was saved.", Command(admin, "SaveMediaData", "mediaId", media.ToString(), "title", "Mine"));
            Assert.Contains("The gallery was saved.", Command(admin, "SaveGalleryData", "galleryId", gallery.ToString(), "title", "Mine", "groupBox", "NA"));
            Assert.Equal(1, Count("LanraVexGallery_Gallery WHERE GalleryID = @id AND GalleryName = 'Mine'", gallery));
        }

        static string Command(HttpClient client, string command, params string[] form)
        {
            return client.Post(Handler, new[] { "command", command, "moduleId", Site.ModuleId.ToString() }.Concat(form).ToArray());
        }

        static int CreateCategory(HttpClient client)
        {
            string title = Unique("Cat");
            Assert.Contains("The category was created.", Command(client, "CreateCategory", "title", title, "description", "Trips"));
            return Convert.ToInt32(Site.Scalar("SELECT CategoryID FROM LanraVex_Gallery_Categories WHERE CategoryName = @n", "@n", title));
        }

        static int CreateGallery(HttpClient client, int category, string title, string description, string sharing)
        {
            Assert.Contains("The gallery was created.", Command(client, "CreateGallery", "categoryId", category.ToString(), "title", title, "description", description, "groupBox", sharing));
            return Convert.ToInt32(Site.Scalar("SELECT MAX(GalleryID) FROM LanraVexGallery_Gallery WHERE CategoryID = @c", "@c", category));
        }

        // A picture row of the admin's in the table the media commands update and delete. (The uploader writes
        // LanraVexGallery_Items, which no command of this handler reads.)
        static int SeedMedia()
        {
            return Seed("INSERT INTO LanraVex_Gallery_Pictures (PictureID, GalleryID, Title, Description, FileName, MediaType) VALUES (@id, 1, 'Photo', '', 'photo.jpg', 'image')");
        }

        // Inserts a row under a new random id (@id): ids of the module's many tables share the sharing, tag
        // and report tables, so counted ids must not meet those of rows that other tests make.
        static int Seed(string insert, params object[] nameValues)
        {
            int id = 100000 + Rng.Next(900000);
            string table = insert.Split(' ')[2];
            Site.Scalar("SET IDENTITY_INSERT " + table + " ON; " + insert + "; SET IDENTITY_INSERT " + table + " OFF",
                new object[] { "@id", id }.Concat(nameValues).ToArray());
            return id;
        }

        static readonly Random Rng = new Random();

        static int Count(string fromWhere, int id)
        {
            return Convert.ToInt32(Site.Scalar("SELECT COUNT(*) FROM " + fromWhere, "@id", id));
        }

        static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }
    }
}
