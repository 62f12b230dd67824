using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace LanraVexGallery.Tests
{
    /// <summary>The example host started by tests/run: requests as a signed-in user, and a look at its database.</summary>
    public static class Site
    {
        public const int ModuleId = 10;
        const string M = "/DesktopModules/LanraVexGallery/";
        public static readonly string Url = "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("LVG_HOST_PORT") ?? "8080");
        static readonly string Db = "Data Source=127.0.0.1," + (Environment.GetEnvironmentVariable("LVG_HOST_SQL_PORT") ?? "14331")
            + ";Initial Catalog=dnn;User ID=sa;Password=x;Pooling=false";

        /// <summary>A client signed in as a seeded user (host, admin, user), or anonymous for null.</summary>
        public static HttpClient As(string user)
        {
            var client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(Url) };
            if (user != null) client.GetStringAsync("/Host/Login.ashx?user=" + user).Wait();
            return client;
        }

        public static string Get(this HttpClient client, string path)
        {
            return client.GetAsync(path).Result.Content.ReadAsStringAsync().Result;
        }

        public static string Post(this HttpClient client, string path, HttpContent content)
        {
            return client.PostAsync(path, content).Result.Content.ReadAsStringAsync().Result;
        }

        public static string Post(this HttpClient client, string path, params string[] form)
        {
            var pairs = new List<KeyValuePair<string, string>>();
            for (int i = 0; i + 1 < form.Length; i += 2) pairs.Add(new KeyValuePair<string, string>(form[i], form[i + 1]));
            return client.Post(path, new FormUrlEncodedContent(pairs));
        }

        public static object Scalar(string sql, params object[] nameValues)
        {
            using (var connection = new SqlConnection(Db))
            using (var command = new SqlCommand(sql, connection))
            {
                for (int i = 0; i + 1 < nameValues.Length; i += 2) command.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1]);
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        /// <summary>A file of this repository.</summary>
        public static string RepoPath(string path, [CallerFilePath] string thisFile = "")
        {
            return Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(thisFile)), path);
        }

        /// <summary>A file of the site folder: LVG_HOST_SITE, else host/site of this repository.</summary>
        public static string SitePath(string path)
        {
            return Path.Combine(Environment.GetEnvironmentVariable("LVG_HOST_SITE") ?? RepoPath(Path.Combine("host", "site")), path.TrimStart('/'));
        }

        public static void WriteSiteFile(string path, byte[] content)
        {
            string file = SitePath(path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, content);
        }

        public static byte[] Jpeg(int width, int height)
        {
            using (var bitmap = new Bitmap(width, height))
            using (var stream = new MemoryStream())
            {
                using (var graphics = Graphics.FromImage(bitmap)) graphics.Clear(Color.SteelBlue);
                bitmap.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }

        /// <summary>A category and a gallery in it, both named title and a unique suffix, made through EditMediaData.ashx; the gallery's id.</summary>
        public static int NewGallery(HttpClient admin, string title, out int category)
        {
            string name = title + " " + Guid.NewGuid().ToString("N");
            Assert.Contains("\"success\":true", admin.Get(M + "Services/EditMediaData.ashx?command=CreateCategory&moduleId=10&title=" + Uri.EscapeDataString(name) + "&description=d"));
            category = Convert.ToInt32(Scalar("SELECT MAX(CategoryID) FROM LanraVex_Gallery_Categories WHERE CategoryName = @n", "@n", name));
            Assert.Contains("\"success\":true", admin.Get(M + "Services/EditMediaData.ashx?command=CreateGallery&moduleId=10&categoryId=" + category + "&title=" + Uri.EscapeDataString(name) + "&description=d"));
            return Convert.ToInt32(Scalar("SELECT MAX(GalleryID) FROM LanraVexGallery_Gallery WHERE GalleryName = @n", "@n", name));
        }

        /// <summary>A module of the gallery on a tab of its own, as DNN's page admin would place it; its id.</summary>
        public static int NewModule(string title, out int tab)
        {
            tab = Convert.ToInt32(Scalar("INSERT INTO Tabs (TabOrder, PortalID, TabName, IsVisible, Level, Title, TabPath) VALUES (2, 0, @t, 1, 0, @t, @p); "
                + "SELECT CAST(SCOPE_IDENTITY() AS INT)", "@t", title, "@p", "//" + title));
            int module = Convert.ToInt32(Scalar("INSERT INTO Modules (ModuleDefID, DesktopModuleID, TabID, ModuleTitle, FriendlyName, InheritViewPermissions, PortalID) "
                + "VALUES (1, 1, @tab, @t, 'LanraVexGallery', 1, 0); SELECT CAST(SCOPE_IDENTITY() AS INT)", "@tab", tab, "@t", title));
            Scalar("INSERT INTO TabModules (TabID, ModuleID, ModuleDefID, PaneName, ModuleOrder, ModuleTitle) VALUES (@tab, @m, 1, 'ContentPane', 1, @t)",
                "@tab", tab, "@m", module, "@t", title);
            return module;
        }

        /// <summary>A module of its own with module 10's settings, imported from module 10's export as edit changes it; its id.</summary>
        public static int ImportedCopyOfModule10(string title, Func<string, string> edit)
        {
            int tab, module = NewModule(title, out tab);
            Scalar("INSERT INTO LanraVexGallery_Settings (PortalID, ModuleID, ThemeName, ThemeFolder) VALUES (0, @m, 'Other', 'Other')", "@m", module);
            var host = As("host");
            string export = edit(host.Get("/Host/Jobs.ashx?job=export&moduleId=10"));
            Assert.Equal("ImportModule(" + module + ") returned.", host.Post("/Host/Jobs.ashx?job=import&moduleId=" + module, new StringContent(export, System.Text.Encoding.UTF8, "text/xml")).Trim());
            return module;
        }

        /// <summary>The PortfolioPro settings row of a module, as PortfolioProDataDB.SaveSettings would write it (its settings page is not in
        /// the source): one item a page; with nested, all items of the categories after the given one (DisplayAllNestedGalleries).</summary>
        public static void PortfolioProSettings(int module, int category, int gallery, int nested = 0)
        {
            Scalar("INSERT INTO PortfolioProSettings (PortalID, ModuleID, CategoryID, GalleryID, ThumbWidth, ThumbHeight, ShowTitle, ShowDescription, ItemsPerPage, "
                + "DisplayNestedGalleries, DisplayAllNestedGalleries, NestedAnimationType, CaptionAnimationType, GridAdjustment, ItemsGapVertical, ItemsGapHorizontal, "
                + "ImagesDisplayType, DisplayTypeSpeed, LightboxType, ShowImageCounter, ShowTitleInLightbox, NestedNavigationType, ShowSubtitle, TemplateName, GridClass, "
                + "LiClass, InlinePosition, CssTheme, MediaSorting, MediaSortingAscType, ImportedModule, ShowGalleryMediaCounter, PortalSharing, JpegQuality, ShowAllButton, "
                + "ShowDescriptionInLightbox, MediaUrlTarget, AllButtonPosition, WebpImageQuality, EnableWebpImages) VALUES (0, @m, @c, @g, 200, 150, 1, 1, 1, @n, @n, 0, 0, 0, "
                + "10, 10, 0, 300, 0, 0, 1, 0, 0, 'Default', 'eppp-portfolio-overlay-grid-div', '', 0, 'Default', 'DateUploaded', 'ASC', 0, 0, NULL, 90, 1, 0, '_self', 0, 80, 0)",
                "@m", module, "@c", category, "@g", gallery, "@n", nested);
        }

        /// <summary>htmluploader's query for an upload by the admin (user 2) into a gallery of module 10.</summary>
        public static string Album(int gallery)
        {
            return "catID=Album&albID=10&albumID=" + gallery + "&CurrentUserId=2&tabid=1";
        }

        /// <summary>The module's page shows the item with the view's class of its media type.</summary>
        public static void OnPage(HttpClient client, int picture, string type)
        {
            Assert.Matches("<div class=\"gg_item gg_" + type + "\">\\s*<a href=\"\"><img src=\"/Portals/0/cached/" + picture + "/", client.Get("/Default.aspx?tabid=1"));
        }

        /// <summary>A file posted to one of the module's upload handlers; its reply.</summary>
        public static string Upload(HttpClient client, string query, string field, string name, byte[] content, string handler = "htmluploader.ashx")
        {
            var form = new MultipartFormDataContent();
            form.Add(new ByteArrayContent(content), field, name);
            return client.Post(M + handler + "?" + query, form);
        }

        /// <summary>The gallery's newest item.</summary>
        public static int Newest(int gallery)
        {
            return Convert.ToInt32(Scalar("SELECT MAX(PictureID) FROM LanraVexGallery_Items WHERE GalleryID = @g", "@g", gallery));
        }

        /// <summary>An image uploaded into a gallery through htmluploader.ashx, then, given a title, titled and tagged through SaveMediaData; its id.</summary>
        public static int Upload(HttpClient admin, int gallery, string name = "photo.jpg", string title = null, string tags = "")
        {
            Assert.Equal("The file has been uploaded.", Upload(admin, Album(gallery), "file", name, Jpeg(40, 30)));
            int picture = Newest(gallery);
            if (title != null)
                Assert.Contains("The media item was saved.", admin.Post(M + "Services/EditMediaData.ashx", "command", "SaveMediaData", "moduleId", ModuleId.ToString(),
                    "mediaId", picture.ToString(), "title", title, "description", "d", "tags", tags));
            return picture;
        }
    }
}
