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

        /// <summary>A file of the site folder: LVG_HOST_SITE, else host/site of this repository.</summary>
        public static string SitePath(string path, [CallerFilePath] string thisFile = "")
        {
            string site = Environment.GetEnvironmentVariable("LVG_HOST_SITE")
                ?? Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(thisFile)), "host", "site");
            return Path.Combine(site, path.TrimStart('/'));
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
            admin.Get(M + "Services/EditMediaData.ashx?command=CreateCategory&moduleId=10&title=" + Uri.EscapeDataString(name) + "&description=d");
            category = Convert.ToInt32(Scalar("SELECT MAX(CategoryID) FROM LanraVex_Gallery_Categories WHERE CategoryName = @n", "@n", name));
            admin.Get(M + "Services/EditMediaData.ashx?command=CreateGallery&moduleId=10&categoryId=" + category + "&title=" + Uri.EscapeDataString(name) + "&description=d");
            return Convert.ToInt32(Scalar("SELECT MAX(GalleryID) FROM LanraVexGallery_Gallery WHERE GalleryName = @n", "@n", name));
        }

        /// <summary>A file posted to one of the module's upload handlers; its reply.</summary>
        public static string Upload(HttpClient client, string query, string field, string name, byte[] content, string handler = "htmluploader.ashx")
        {
            var form = new MultipartFormDataContent();
            form.Add(new ByteArrayContent(content), field, name);
            return client.Post(M + handler + "?" + query, form);
        }

        /// <summary>An image uploaded into a gallery through htmluploader.ashx, then, given a title, titled and tagged through SaveMediaData; its id.</summary>
        public static int Upload(HttpClient admin, int gallery, string name = "photo.jpg", string title = null, string tags = "")
        {
            Assert.Equal("The file has been uploaded.", Upload(admin, "catID=Album&albID=10&albumID=" + gallery + "&CurrentUserId=2&tabid=1", "file", name, Jpeg(40, 30)));
            int picture = Convert.ToInt32(Scalar("SELECT MAX(PictureID) FROM LanraVexGallery_Items WHERE GalleryID = @g", "@g", gallery));
            if (title != null)
                Assert.Contains("The media item was saved.", admin.Post(M + "Services/EditMediaData.ashx", "command", "SaveMediaData", "moduleId", "10",
                    "mediaId", picture.ToString(), "title", title, "description", "d", "tags", tags));
            return picture;
        }
    }
}
