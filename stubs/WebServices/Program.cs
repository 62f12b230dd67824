// Stand-in for the outside web services the module calls, so that no run reaches an outside address: one HTTP
// listener on 127.0.0.1 that answers, under one path prefix per service, only the calls the module makes. The
// web.config settings LanraVexGallery.{Service}Url point the module at http://127.0.0.1:PORT/{prefix}.
//   /wistia    upload (POST /, multipart api_password and file), oEmbed (GET /oembed?url=…/medias/ID), thumbnails
//   /vimeo     upload ticket (POST /me/videos), chunked PUT to the upload link, completion (DELETE complete_uri),
//              the video's data (GET /videos/ID), thumbnails
//   /youtube   thumbnails (GET /vi/ID/maxresdefault.jpg, /vi/ID/0.jpg) of the videos it holds
//   /facebook  Graph API v12.0: albums and videos of a page, photos of an album
//   /flickr    REST API: flickr.people.getPhotos, flickr.photosets.getList, flickr.photosets.getPhotos
//   /google    reCAPTCHA check (GET /recaptcha/api/siteverify): any non-empty response passes
// What it holds: the videos uploaded to it, in the store folder; and the pictures folder: youtube/ID.jpg (a YouTube
// video, by its thumbnail), facebook/PAGE/ALBUM/*.jpg (a page's albums; facebook/PAGE/videos/*.jpg are its videos,
// by their pictures), flickr/USER/SET/*.jpg (a user's photo sets), served under /pictures/. Uploaded videos are
// not rendered: their thumbnails are blank pictures.
// Usage: dotnet WebServicesStandIn.dll --port N --pictures DIR --store DIR
using System.Buffers.Binary;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Web;

public static class Program
{
    static string pictures = "pictures", store = "store";
    static readonly byte[] blank = Blank(320, 180);

    public static int Main(string[] args)
    {
        int port = 0;
        for (int i = 0; i < args.Length; i += 2)
        {
            switch (i + 1 < args.Length ? args[i] : "")
            {
                case "--port": port = int.Parse(args[i + 1]); break;
                case "--pictures": pictures = args[i + 1]; break;
                case "--store": store = args[i + 1]; break;
                default: Console.Error.WriteLine("usage: WebServicesStandIn --port N --pictures DIR --store DIR"); return 2;
            }
        }
        Directory.CreateDirectory(Path.Combine(store, "wistia"));
        Directory.CreateDirectory(Path.Combine(store, "vimeo"));
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Console.WriteLine("web services stand-in listening on http://127.0.0.1:" + port + "/ (pictures in " + pictures + ", uploads in " + store + ")");
        while (true)
        {
            var context = listener.GetContext();
            Task.Run(() => Serve(context));
        }
    }

    static void Serve(HttpListenerContext c)
    {
        var req = c.Request;
        string[] path = req.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
        string root = "http://" + req.Url.Authority + "/";
        try
        {
            if (path.Any(s => s == ".." || s.Contains('\\')))
            {
                Json(c, new { error = "bad path" }, 400);
                return;
            }
            switch (path[0])
            {
                case "wistia": Wistia(c, path, root); break;
                case "vimeo": Vimeo(c, path, root); break;
                case "youtube" when path.Length == 4 && path[1] == "vi" && (path[3] == "maxresdefault.jpg" || path[3] == "0.jpg"):
                    SendFile(c, Path.Combine(pictures, "youtube", path[2] + ".jpg"));
                    break;
                case "facebook" when path.Length == 4: Facebook(c, path[2], path[3], root); break;
                case "flickr": Flickr(c, req.QueryString, root); break;
                case "google" when string.Join("/", path) == "google/recaptcha/api/siteverify":
                    // Any non-empty secret with any non-empty response passes here, and the reply
                    // carries only success. Google checks the response token against the secret
                    // key and also returns fields such as the challenge time and hostname.
                    Json(c, new { success = !string.IsNullOrEmpty(req.QueryString["secret"]) && !string.IsNullOrEmpty(req.QueryString["response"]) });
                    break;
                case "pictures": SendFile(c, Path.Combine(pictures, Path.Combine(path.Skip(1).ToArray()))); break;
                default: Json(c, new { error = "not found" }, 404); break;
            }
        }
        catch (Exception e)
        {
            Console.Error.WriteLine(req.HttpMethod + " " + req.Url + ": " + e);
            Json(c, new { error = e.Message }, 500);
        }
    }

    // Wistia: an upload stores the file under a new hashed id; oEmbed and the thumbnail answer for the ids held.
    static void Wistia(HttpListenerContext c, string[] path, string root)
    {
        string dir = Path.Combine(store, "wistia");
        if (c.Request.HttpMethod == "POST" && path.Length == 1)
        {
            var form = Multipart(c.Request);
            // Any non-empty api_password is accepted, whereas Wistia rejects a password that is
            // not valid for the account.
            if (!form.TryGetValue("api_password", out byte[] key) || key.Length == 0 || !form.ContainsKey("file"))
            {
                Json(c, new { error = "api_password and file are required" }, 401);
                return;
            }
            string hashedId = Convert.ToHexString(Guid.NewGuid().ToByteArray()).ToLowerInvariant().Substring(0, 10);
            File.WriteAllBytes(Path.Combine(dir, hashedId), form["file"]);
            Json(c, new { id = Random.Shared.Next(1000000, 10000000), type = "Video", hashed_id = hashedId });
            return;
        }
        string id = path.Length == 2 && path[1] == "oembed" ? (c.Request.QueryString["url"] ?? "").Split('/').Last()
                  : path.Length == 3 && path[1] == "thumbs" ? Path.GetFileNameWithoutExtension(path[2]) : "";
        // oEmbed gives the hashed id as the title and always gives a 320 by 180 thumbnail size.
        // Wistia gives the media's own name and the real size of its thumbnail.
        if (!Regex.IsMatch(id, "^[a-z0-9]+$") || !File.Exists(Path.Combine(dir, id)))
            Json(c, new { error = "media not found" }, 404);
        else if (path[1] == "thumbs")
            Send(c, 200, "image/bmp", blank);
        else
            Json(c, new { type = "video", title = id, thumbnail_url = root + "wistia/thumbs/" + id + ".jpg", thumbnail_width = 320, thumbnail_height = 180 });
    }

    // Vimeo: a ticket makes an empty video, the PUTs write its bytes at their Content-Range, the DELETE of the
    // complete_uri finishes it; the video's data and thumbnail answer only for finished videos.
    static void Vimeo(HttpListenerContext c, string[] path, string root)
    {
        string dir = Path.Combine(store, "vimeo"), method = c.Request.HttpMethod;
        if (method == "POST" && string.Join("/", path) == "vimeo/me/videos")
        {
            // Any bearer token with at least one character after "Bearer " is accepted, whereas
            // Vimeo rejects tokens it did not issue or that lack upload scope.
            if (!(c.Request.Headers["Authorization"] ?? "").StartsWith("Bearer ") || c.Request.Headers["Authorization"].Length <= 7)
            {
                Json(c, new { error = "A valid user token must be passed." }, 401);
                return;
            }
            string newId = Random.Shared.Next(100000000, 1000000000).ToString();
            File.WriteAllBytes(Path.Combine(dir, newId), []);
            Json(c, new { uri = "/videos/" + newId, complete_uri = "/uploads/" + newId, ticket_id = newId,
                upload_link_secure = root + "vimeo/upload/" + newId }, 201);
            return;
        }
        string id = path.Length == 3 ? Regex.Match(path[2], "^[0-9]+").Value : "";
        string file = Path.Combine(dir, id), finished = file + ".done";
        if (id == "" || !File.Exists(file))
            Json(c, new { error = "The requested video couldn't be found." }, 404);
        else if (method == "PUT" && path[1] == "upload")
        {
            var range = Regex.Match(c.Request.Headers["Content-Range"] ?? "", @"bytes (\d+)-");
            using (var stream = new FileStream(file, FileMode.Open))
            {
                stream.Position = range.Success ? long.Parse(range.Groups[1].Value) : stream.Length;
                c.Request.InputStream.CopyTo(stream);
            }
            Send(c, 200, "text/plain", []);
        }
        else if (method == "DELETE" && path[1] == "uploads")
        {
            File.WriteAllText(finished, "");
            c.Response.AddHeader("Location", "/videos/" + id);
            Send(c, 201, "text/plain", []);
        }
        else if (!File.Exists(finished))
            Json(c, new { error = "The video is not uploaded yet." }, 404);
        else if (path[1] == "thumbs")
            Send(c, 200, "image/bmp", blank);
        else
            Json(c, new { type = "video", uri = "/videos/" + id, video_id = long.Parse(id),
                thumbnail_url = root + "vimeo/thumbs/" + id + "_960.jpg", thumbnail_width = 320, thumbnail_height = 180 });
    }

    // Facebook Graph: a page is facebook/PAGE; its albums are the folders beside videos/, ids PAGE_N; photo ids
    // ALBUM_M; video ids PAGE_vM. Only the fields asked for are answered; pages of `limit` rows, `after` an offset.
    static void Facebook(HttpListenerContext c, string node, string edge, string root)
    {
        var query = c.Request.QueryString;
        // Any non-empty access_token is accepted, whereas the Graph API checks that the token is
        // valid and has permission for the page.
        if (string.IsNullOrEmpty(query["access_token"]))
        {
            Json(c, new { error = new { message = "An access token is required to request this resource.", type = "OAuthException", code = 104 } }, 400);
            return;
        }
        string page = node.Split('_')[0], pageDir = Path.Combine(pictures, "facebook", page);
        string[] albums = Directory.Exists(pageDir) ? Directory.GetDirectories(pageDir).Where(d => Path.GetFileName(d) != "videos").Order(StringComparer.Ordinal).ToArray() : [];
        int album = node.Contains('_') && int.TryParse(node.Split('_')[1], out int n) ? n : 0;
        var rows = new List<Dictionary<string, object>>();
        if (edge == "albums" && node == page && Directory.Exists(pageDir))
        {
            for (int i = 0; i < albums.Length; i++)
            {
                string[] photos = Pictures(albums[i]);
                var cover = photos.Length > 0 ? photos[0] : null;
                rows.Add(new() { ["id"] = page + "_" + (i + 1), ["name"] = Path.GetFileName(albums[i]), ["photo_count"] = photos.Length,
                    ["created_time"] = Time(albums[i]), ["updated_time"] = Time(albums[i]), ["description"] = "",
                    ["cover_photo"] = cover == null ? null : new { id = page + "_" + (i + 1) + "_1", images = Images(root, cover) } });
            }
        }
        else if (edge == "videos" && node == page && Directory.Exists(pageDir))
        {
            string[] videos = Directory.Exists(Path.Combine(pageDir, "videos")) ? Pictures(Path.Combine(pageDir, "videos")) : [];
            for (int i = 0; i < videos.Length; i++)
            {
                var (w, h) = Size(videos[i]);
                // permalink_url and picture both point at the same still picture here, whereas in
                // the Graph API permalink_url is a link to the video on Facebook.
                rows.Add(new() { ["id"] = page + "_v" + (i + 1), ["name"] = Path.GetFileNameWithoutExtension(videos[i]), ["description"] = "",
                    ["created_time"] = Time(videos[i]), ["permalink_url"] = Url(root, videos[i]), ["picture"] = Url(root, videos[i]),
                    ["thumbnails"] = new { data = new[] { new { uri = Url(root, videos[i]), width = w, height = h } } } });
            }
        }
        else if (edge == "photos" && album >= 1 && album <= albums.Length)
        {
            string[] photos = Pictures(albums[album - 1]);
            for (int i = 0; i < photos.Length; i++)
                rows.Add(new() { ["id"] = node + "_" + (i + 1), ["name"] = Path.GetFileNameWithoutExtension(photos[i]), ["created_time"] = Time(photos[i]),
                    ["album"] = new { id = node, name = Path.GetFileName(albums[album - 1]) }, ["picture"] = Url(root, photos[i]),
                    ["link"] = Url(root, photos[i]), ["images"] = Images(root, photos[i]) });
        }
        else
        {
            Json(c, new { error = new { message = "Unsupported get request. Object with ID '" + node + "' does not exist.", type = "GraphMethodException", code = 100 } }, 400);
            return;
        }
        // A nested selection such as images{source} keeps only the field name images, and its
        // whole value is sent. The Graph API returns just the subfields named inside the braces.
        var fields = (query["fields"] ?? "id,name").Split(',').Select(f => f.Split('{')[0]).Append("id").ToHashSet();
        int limit = int.TryParse(query["limit"], out int l) && l > 0 ? l : 25, after = int.TryParse(query["after"], out int a) ? a : 0;
        var data = rows.Skip(after).Take(limit).Select(r => r.Where(f => fields.Contains(f.Key)).ToDictionary()).ToList();
        string next = null;
        if (after + limit < rows.Count)
        {
            NameValueCollection nextQuery = HttpUtility.ParseQueryString(c.Request.Url.Query);
            nextQuery["after"] = (after + limit).ToString();
            next = root + c.Request.Url.AbsolutePath.TrimStart('/') + "?" + nextQuery;
        }
        Json(c, new { data, paging = new { cursors = new { before = after.ToString(), after = (after + data.Count).ToString() }, next } });
    }

    // Flickr: a user is flickr/USER, its photo sets the folders in it (ids 72157N), its photos those of every set
    // (ids counted over the user's sets). The url_X extras asked for each give the picture and its size.
    static void Flickr(HttpListenerContext c, NameValueCollection query, string root)
    {
        string user = query["user_id"] ?? "", userDir = Path.Combine(pictures, "flickr", user), method = query["method"];
        // Only an empty api_key fails with code 100, whereas Flickr gives this error for any key
        // it does not know.
        if (string.IsNullOrEmpty(query["api_key"]))
        {
            Json(c, new { stat = "fail", code = 100, message = "Invalid API Key (Key has invalid format)" });
            return;
        }
        if (user == "" || user.Contains('/') || user.StartsWith('.') || !Directory.Exists(userDir))
        {
            Json(c, new { stat = "fail", code = 2, message = "Unknown user" });
            return;
        }
        string[] sets = Directory.GetDirectories(userDir).Order(StringComparer.Ordinal).ToArray();
        var photos = sets.SelectMany((set, s) => Pictures(set).Select(file => (set: s, file))).ToList();
        string[] extras = (query["extras"] ?? query["primary_photo_extras"] ?? "").Split(',').Select(e => e.Trim()).ToArray();
        Dictionary<string, object> Photo(int index)
        {
            string file = photos[index].file;
            var (w, h) = Size(file);
            var photo = new Dictionary<string, object> { ["id"] = (50001 + index).ToString(), ["owner"] = user, ["title"] = Path.GetFileNameWithoutExtension(file) };
            foreach (string size in extras.Where(e => e.StartsWith("url_")).Select(e => e.Substring(4)))
            {
                photo["url_" + size] = Url(root, file);
                photo["width_" + size] = w;
                photo["height_" + size] = h;
            }
            return photo;
        }
        int perPage = int.TryParse(query["per_page"], out int pp) && pp > 0 ? Math.Min(pp, 500) : 100, page = int.TryParse(query["page"], out int pg) && pg > 0 ? pg : 1;
        List<int> Page(IEnumerable<int> indexes) => indexes.Skip((page - 1) * perPage).Take(perPage).ToList();
        int Pages(int total) => Math.Max(1, (total + perPage - 1) / perPage);
        switch (method)
        {
            case "flickr.people.getPhotos":
                Json(c, new { photos = new { page, pages = Pages(photos.Count), perpage = perPage, total = photos.Count,
                    photo = Page(Enumerable.Range(0, photos.Count)).Select(Photo) }, stat = "ok" });
                break;
            case "flickr.photosets.getPhotos":
                int set = Array.IndexOf(sets.Select((d, i) => "72157" + (i + 1)).ToArray(), query["photoset_id"]);
                if (set < 0)
                {
                    Json(c, new { stat = "fail", code = 1, message = "Photoset not found" });
                    return;
                }
                var inSet = Enumerable.Range(0, photos.Count).Where(i => photos[i].set == set).ToList();
                Json(c, new { photoset = new { id = query["photoset_id"], owner = user, photo = Page(inSet).Select(Photo), page = page.ToString(),
                    perpage = perPage, pages = Pages(inSet.Count), title = Path.GetFileName(sets[set]), total = inSet.Count }, stat = "ok" });
                break;
            case "flickr.photosets.getList":
                var list = sets.Select((dir, s) =>
                {
                    int first = photos.FindIndex(x => x.set == s);
                    var primary = first < 0 ? new Dictionary<string, object>() : Photo(first);
                    return new { id = "72157" + (s + 1), photos = Pictures(dir).Length, title = new { _content = Path.GetFileName(dir) },
                        primary_photo_extras = query["primary_photo_extras"] == null ? null : primary.Where(p => Regex.IsMatch(p.Key, "^(url|width|height)_")).ToDictionary() };
                }).ToList();
                // All sets always come back as one page, whatever page or per_page asks for.
                // Flickr pages this method's results like its other list methods.
                Json(c, new { photosets = new { page = 1, pages = 1, perpage = list.Count, total = list.Count, photoset = list }, stat = "ok" });
                break;
            default:
                Json(c, new { stat = "fail", code = 112, message = "Method \"" + method + "\" not found" });
                break;
        }
    }

    static string[] Pictures(string dir) =>
        Directory.GetFiles(dir).Where(f => f.EndsWith(".jpg") || f.EndsWith(".png")).Order(StringComparer.Ordinal).ToArray();

    static string Url(string root, string file) =>
        root + "pictures/" + string.Join("/", Path.GetRelativePath(pictures, file).Split(Path.DirectorySeparatorChar).Select(Uri.EscapeDataString));

    static object Images(string root, string file)
    {
        var (w, h) = Size(file);
        return new[] { new { source = Url(root, file), width = w, height = h } };
    }

    static string Time(string path) => Directory.GetLastWriteTimeUtc(path).ToString("yyyy-MM-ddTHH:mm:ss") + "+0000";

    // Width and height from a PNG's IHDR or a JPEG's start-of-frame segment.
    static (int, int) Size(string file)
    {
        byte[] d = File.ReadAllBytes(file);
        if (d.Length > 24 && d[0] == 0x89 && d[1] == (byte)'P')
            return (BinaryPrimitives.ReadInt32BigEndian(d.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(d.AsSpan(20)));
        for (int i = 2; i + 9 < d.Length && d[i] == 0xFF; i += 2 + (d[i + 2] << 8 | d[i + 3]))
        {
            byte marker = d[i + 1];
            if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                return (d[i + 7] << 8 | d[i + 8], d[i + 5] << 8 | d[i + 6]);
        }
        return (0, 0);
    }

    // A blank (light grey) 24-bit BMP: the thumbnail of an uploaded video, which is not rendered.
    static byte[] Blank(int width, int height)
    {
        int row = (width * 3 + 3) & ~3;
        byte[] bmp = new byte[54 + row * height];
        bmp[0] = (byte)'B';
        bmp[1] = (byte)'M';
        BinaryPrimitives.WriteInt32LittleEndian(bmp.AsSpan(2), bmp.Length);
        bmp[10] = 54;
        bmp[14] = 40;
        BinaryPrimitives.WriteInt32LittleEndian(bmp.AsSpan(18), width);
        BinaryPrimitives.WriteInt32LittleEndian(bmp.AsSpan(22), height);
        bmp[26] = 1;
        bmp[28] = 24;
        BinaryPrimitives.WriteInt32LittleEndian(bmp.AsSpan(34), row * height);
        bmp.AsSpan(54).Fill(0xE0);
        return bmp;
    }

    // The parts of a multipart/form-data body, by name.
    static Dictionary<string, byte[]> Multipart(HttpListenerRequest req)
    {
        byte[] boundary = Encoding.ASCII.GetBytes("--" + Regex.Match(req.ContentType ?? "", "boundary=\"?([^\";]+)").Groups[1].Value);
        byte[] body;
        using (var memory = new MemoryStream())
        {
            req.InputStream.CopyTo(memory);
            body = memory.ToArray();
        }
        var parts = new Dictionary<string, byte[]>();
        int at = body.AsSpan().IndexOf(boundary);
        while (at >= 0)
        {
            int start = at + boundary.Length + 2, next = start < body.Length ? body.AsSpan(start).IndexOf(boundary) : -1;
            if (next < 0) break;
            next += start;
            int split = body.AsSpan(start).IndexOf("\r\n\r\n"u8) + start;
            string headers = Encoding.UTF8.GetString(body, start, split - start);
            parts[Regex.Match(headers, "name=\"([^\"]*)\"").Groups[1].Value] = body[(split + 4)..(next - 2)];
            at = next;
        }
        return parts;
    }

    static void SendFile(HttpListenerContext c, string file)
    {
        if (File.Exists(file))
            Send(c, 200, file.EndsWith(".png") ? "image/png" : "image/jpeg", File.ReadAllBytes(file));
        else
            Json(c, new { error = "not found" }, 404);
    }

    static void Json(HttpListenerContext c, object value, int status = 200) =>
        Send(c, status, "application/json", JsonSerializer.SerializeToUtf8Bytes(value));

    static void Send(HttpListenerContext c, int status, string type, byte[] body)
    {
        c.Response.StatusCode = status;
        c.Response.ContentType = type;
        c.Response.ContentLength64 = body.Length;
        c.Response.OutputStream.Write(body);
        c.Response.Close();
    }
}
