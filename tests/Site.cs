using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net;
using System.Net.Http;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace LanraVexGallery.Tests
{
    /// <summary>The example host started by tests/run: requests as a signed-in user, and a look at its database.</summary>
    public static class Site
    {
        public const int ModuleId = 10;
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
    }
}
