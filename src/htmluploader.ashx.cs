/*
 * Handles one HTTP upload request for the gallery and answers in plain text: an "ERROR:" message,
 * a JSON object, a journal payload wrapped in markers, or a success sentence. ProcessRequest first
 * requires a portal, a logged-in user whose ID equals the posted CurrentUserId and, when catID is
 * "Album", upload rights on the target module; passing that check sets AuthView. A posted video is
 * then sent on to Wistia or Vimeo, or the media (image, video, audio or an embedded YouTube, Vimeo
 * or Wistia link) is stored under Gallery/{category}/{gallery}/ and recorded through DataAcess.
 * Requests that never set AuthView save the file under Profiles/Thumbs instead, with
 * IsInsideFolder keeping the path inside that folder. Gallery writes are followed by thumbnail
 * generation, cache clearing, optional approval notices and optional journal posts.
 */
using DotNetNuke.Entities.Users;
using LanraVex.Modules.LanraVexGallery.Exif;
using System;
using System.IO;
using System.Web;
using DotNetNuke.Entities.Modules;
using System.Text;
using System.Net;
using DotNetNuke.Security;
using DotNetNuke.Security.Permissions;
using DotNetNuke.Entities.Portals;
using System.Collections.Generic;
using Newtonsoft.Json;
using LanraVex.Modules.LanraVexGallery.ApiIntegration;
using LanraVex.Modules.LanraVexGallery.Notifications;


namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// Receives uploaded media and video links for the gallery
    /// </summary>
    public class htmluploader : IHttpHandler
    {
        /// <summary>
        /// Module settings used for the upload rules (EnableUpload, EnableCommunityMode,
        /// LimitUploadSize, resize and approval flags). It starts as a fresh instance and is
        /// replaced by the cached settings only inside the "Album" branch, so the profile-folder
        /// path reads the defaults of a new GravityGallerySettings.
        /// </summary>
        private GravityGallerySettings mSettings;

        /// <summary>
        /// Because IsReusable returns false, ASP.NET builds a new handler for each request, so this
        /// instance and its settings are never shared between two uploads.
        /// </summary>
        public htmluploader()
        {
            mSettings = new GravityGallerySettings();
        }

        /// <summary>
        /// Every outcome is written to the response as text, and every early exit writes its
        /// message and returns. The outer try turns any exception thrown along the way into
        /// "ERROR:" plus the exception message and a trailing "|", so callers only have to parse
        /// the body.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            // An expiry of -1 marks the response as already expired, so a browser or proxy won't
            // reuse an earlier upload's answer.
            context.Response.Expires = -1;

            try
            {
                // The portal settings come from the request's Items collection, filled in by the
                // platform's request pipeline; without them the handler writes "Invaild access"
                // and stores nothing.
                var portalSettings = (PortalSettings)context.Items["PortalSettings"];
                if (portalSettings != null)
                {
                    // The client must post its own user ID; it is compared as a string with the
                    // logged-in user's ID, so user 42 has to send CurrentUserId=42, and any
                    // mismatch ends in "ERROR:Invalid user".
                    string userID = context.Request["CurrentUserId"];
                    int moduleID = 0;

                    // The current user is also read from Items; a UserID of -1 belongs to an
                    // anonymous visitor, who is turned away the same way as a mismatched ID.
                    UserInfo currentUser = (UserInfo)context.Items["UserInfo"];
                    if (currentUser != null && currentUser.UserID != -1)
                    {
                        // Everything that stores media sits inside this block, and every path
                        // through it ends in a return, so the "Invalid user" message below is only
                        // reached when the user check fails.
                        if (currentUser.UserID.ToString() == userID)
                        {
                            // AuthView records that the album permission check passed; it decides
                            // between storing into the gallery and saving to the profile folder,
                            // and it gates the database writes in the Wistia and Vimeo branches.
                            bool AuthView = false;
                            // isEmbed is true when the request carries a video link instead of a
                            // file; it is set only after the permission check passes.
                            bool isEmbed = false;
                            int galleryID = 0;
                            int tabID = 0;
                            // catID selects the mode: empty means no album check at all (the
                            // profile-folder path), "Album" needs albID as the module ID and
                            // albumID as the gallery ID, and any other value is refused.
                            string catID = context.Request["catID"];
                            string albID = context.Request["albID"];
                            JournalPostInfo journalParam = null;

                            if (!string.IsNullOrEmpty(catID))
                            {
                                // Both IDs must parse as integers: albID fills moduleID and
                                // albumID fills galleryID. For example catID=Album, albID=385,
                                // albumID=12 targets gallery 12 of module 385; a missing or
                                // non-numeric value gives "ERROR:Invalid parameters".
                                if (catID == "Album" && !string.IsNullOrEmpty(catID) && int.TryParse(albID, out moduleID) && context.Request["albumID"] != null &&
                                    int.TryParse(context.Request["albumID"], out galleryID))
                                {
                                    // The controller is passed to the cache helper, which fills
                                    // mSettings by reference for this portal and module.
                                    GravityGalleryController ctr = new GravityGalleryController();

                                    //get settings
                                    CacheController.GetGravitySettingsFromCache(portalSettings.PortalId, moduleID, ref mSettings, ctr);

                                    // Part holds this user's gallery permissions for the module;
                                    // the last argument tells the lookup whether the user is a
                                    // superuser or in the portal's administrator role.
                                    UserPremissionClass Part = PermissionsDB.GetPermissions(portalSettings.PortalId, moduleID, currentUser.UserID,
                                        currentUser.IsSuperUser || currentUser.IsInRole(portalSettings.AdministratorRoleName));

                                    //check permissions
                                    var modCtrl = new ModuleController();
                                    // The module is loaded so that its permission list can be
                                    // checked for EDIT rights below.
                                    var tabModule = modCtrl.GetModule(moduleID);

                                    // A user counts as an admin here if they are a superuser, in
                                    // the portal administrator role, or hold EDIT permission on
                                    // the module.
                                    bool isAdmin = currentUser.IsSuperUser || PortalSecurity.IsInRole(portalSettings.AdministratorRoleName) || ModulePermissionController.HasModulePermission(tabModule.ModulePermissions, "EDIT");
                                    // Access is granted to admins, to users whose module allows
                                    // uploads and whose permissions include AllowToUpload, or to
                                    // anyone when community mode is on. For example a plain member
                                    // with EnableUpload true but AllowToUpload false is still let
                                    // in when EnableCommunityMode is true.
                                    if (isAdmin || ((mSettings.EnableUpload && Part.AllowToUpload) || mSettings.EnableCommunityMode))
                                    {
                                        // type=vid switches the request to link mode: no file is
                                        // read and the VideoUrl parameter is used instead.
                                        if (context.Request["type"] != null && context.Request["type"] == "vid")
                                            isEmbed = true;
                                        AuthView = true;
                                    }
                                    else
                                    {
                                        // Refused users get this message and nothing is saved, not
                                        // even to the profile folder.
                                        context.Response.Write("ERROR:Access denied");
                                        return;
                                    }
                                }
                                else
                                {
                                    // Reached when catID is present but isn't "Album" or the IDs
                                    // don't parse.
                                    context.Response.Write("ERROR:Invalid parameters");
                                    return;
                                }
                            }

                            // These locals are shared by all later branches; fileName and
                            // fileNameWithoutExt stay empty in link mode, and i is the numeric
                            // suffix used to make file names unique.
                            HttpPostedFile file = null;
                            string captionImage = string.Empty, captionLink = string.Empty;
                            string pic = string.Empty;
                            string ext = string.Empty;
                            string fileName = string.Empty;
                            string fileNameWithoutExt = string.Empty;
                            int i = 1;
                            // ApplicationPath is "/" for a site at the web root and "/app" for one
                            // in a virtual directory; a slash is added only in the second case,
                            // giving "/edGalleryThumbs/" or "/app/edGalleryThumbs/".
                            string virtualThumbDir = context.Request.ApplicationPath;

                            // thumbsPath doubles as the media kind: "/edGalleryThumbs/" for
                            // images, "/videoThumbs/" for video files, "/content/thumbs/" for
                            // audio and "wistia" for link mode. Later branches compare against
                            // these exact strings.
                            string thumbsPath = "/edGalleryThumbs/";
                            if (virtualThumbDir.Length > 1)
                                virtualThumbDir += "/";

                            // virtualThumbsPath is the folder holding the placeholder images
                            // (video.png, audio.png) that are copied when no real thumbnail can be
                            // made.
                            string virtualThumbsPath = virtualThumbDir + "edGalleryThumbs/";

                            // In link mode thumbsPath becomes "wistia" whatever the linked service
                            // is; the journal code below relies on this value to post a video
                            // entry.
                            if (isEmbed)
                                thumbsPath = "wistia";
                            else
                            {
                                // The file is taken from the field named "file" first and from the
                                // first posted file otherwise; if nothing was posted, file stays
                                // null and the next use of it throws, which the outer catch
                                // reports as an "ERROR:" message.
                                file = context.Request.Files["file"];
                                if (file == null && context.Request.Files.Count > 0)
                                {
                                    file = context.Request.Files[0];
                                }

                                // imageCaption and imageLink are reused as flags: a value of "vid"
                                // on a video file routes it to Wistia or to Vimeo respectively.
                                captionImage = context.Request["imageCaption"];
                                captionLink = context.Request["imageLink"];
                                pic = file.FileName;
                                // Some browsers send the full client path, such as
                                // "C:\Users\me\photo.jpg"; everything up to the last backslash is
                                // dropped, leaving "photo.jpg".
                                if (pic.Contains("\\"))
                                    // chop the path part off
                                    pic = pic.Substring(pic.LastIndexOf("\\") + 1);
                                ext = Path.GetExtension(file.FileName);
                                // The extension, compared in lower case, picks the media kind.
                                // Unknown extensions fall to the image kind here; whether they are
                                // accepted is decided later by the whitelist check on the cleaned
                                // name.
                                switch (ext.ToLower())
                                {
                                    case ".jpg": case ".jpeg": case ".gif": case ".png":
                                        thumbsPath = "/edGalleryThumbs/";
                                        break;
                                    case ".mp4": case ".ogg": case ".wmv": case ".webm": case ".flv":
                                        thumbsPath = "/videoThumbs/";
                                        break;
                                    case ".mp3":
                                        thumbsPath = "/content/thumbs/";
                                        break;
                                    default:
                                        thumbsPath = "/edGalleryThumbs/";
                                        break;
                                }
                            }

                            // Wistia branch: a video file posted with imageCaption=vid. It runs
                            // only when a Wistia API key is set for the portal; with no key
                            // nothing is uploaded and control drops to the shared cache clearing
                            // and the plain success text.
                            if (thumbsPath == "/videoThumbs/" && captionImage == "vid")
                            {
                                PortalSettingsController psettingscontroller = new PortalSettingsController();
                                GalleryPortalSettings pSettings = psettingscontroller.LoadSettings(portalSettings.PortalId);
                                if (!string.IsNullOrEmpty(pSettings.WistiaAPIKey))
                                {
                                    // The multipart boundary is a fixed prefix followed by the
                                    // current tick count in hexadecimal, so two uploads get
                                    // different boundaries.
                                    string wistiaId = "----WebKitFormBoundaryhoD1o0jjhewu7pZL" + DateTime.Now.Ticks.ToString("x");
                                    // The body is built by hand: a part carrying the API password,
                                    // then a file part whose header is written here and whose
                                    // bytes are copied from the upload stream below.
                                    StringBuilder sb = new StringBuilder();
                                    sb.Append("--" + wistiaId + "\r\n");
                                    sb.Append("Content-Disposition: form-data; name=\"api_password\"" + "\r\n\r\n");
                                    sb.Append(pSettings.WistiaAPIKey);
                                    sb.Append("\r\n--" + wistiaId + "\r\n");
                                    // The file part always uses the literal name
                                    // "builduploadrequest" as its filename; the uploaded file's
                                    // real name is put back into the result at a later step.
                                    sb.AppendFormat("Content-Disposition: form-data; name=\"file\"; filename=\"{0}\"\r\nContent-Type: application/octet-stream\r\n\r\n", "builduploadrequest");

                                    byte[] data = null;
                                    // The whole request body, headers plus file bytes, is built in
                                    // memory so that its exact length is known before sending;
                                    // memory use therefore grows with the file size.
                                    using (MemoryStream multipartFormStream = new MemoryStream())
                                    {
                                        var postFileHeaderData = Encoding.UTF8.GetBytes(sb.ToString());
                                        multipartFormStream.Write(postFileHeaderData, 0, postFileHeaderData.Length);
                                        // Disposing the upload stream here is fine because the
                                        // rest of this branch uses only file.FileName.
                                        using (Stream postFileStream = file.InputStream)
                                        {
                                            byte[] buffer = new byte[4096];
                                            int bytesRead = 0;

                                            // Copies the upload in 4096-byte chunks until Read
                                            // returns 0 at end of stream.
                                            while ((bytesRead = postFileStream.Read(buffer, 0, buffer.Length)) != 0)
                                            {
                                                multipartFormStream.Write(buffer, 0, bytesRead);
                                            }
                                        }
                                        // The closing delimiter is the boundary with "--" on both
                                        // sides, which ends the multipart body.
                                        var multipartFormEnd = Encoding.UTF8.GetBytes("\r\n--" + wistiaId + "--");
                                        multipartFormStream.Write(multipartFormEnd, 0, multipartFormEnd.Length);

                                        data = multipartFormStream.ToArray();
                                    }

                                    //SEND REQUEST TO WISTIA
                                    ServicePointManager.Expect100Continue = false;
                                    // WebServiceUrl.Of is given the service name and a default
                                    // endpoint, and the request is sent to the URL it returns.
                                    HttpWebRequest httpWebRequest2 = (HttpWebRequest)WebRequest.Create(WebServiceUrl.Of("Wistia", "https://upload.wistia.com"));
                                    httpWebRequest2.Method = "POST";
                                    // Headers are cleared after the Expect value is emptied, so
                                    // only the content type and length set next are sent with the
                                    // body.
                                    httpWebRequest2.Expect = string.Empty;
                                    httpWebRequest2.Headers.Clear();
                                    // 20 * 60 * 1000 = 1,200,000 ms, a 20-minute timeout to leave
                                    // room for large video uploads.
                                    httpWebRequest2.Timeout = 20 * 60 * 1000;
                                    httpWebRequest2.ContentType = "multipart/form-data; boundary=" + wistiaId;
                                    // ContentLength is the exact size of the in-memory body, which
                                    // is why the body was built in full before sending.
                                    httpWebRequest2.ContentLength = data.Length;
                                    Stream requestStream = httpWebRequest2.GetRequestStream();
                                    requestStream.Write(data, 0, data.Length);
                                    requestStream.Flush();
                                    requestStream.Close();
                                    // GetResponse throws on an HTTP error status; that exception
                                    // ends up in the outer catch as an "ERROR:" message.
                                    WebResponse response = httpWebRequest2.GetResponse();
                                    Stream stream = response.GetResponseStream();
                                    StreamReader reader = new StreamReader(stream);
                                    string result = reader.ReadToEnd();
                                    WistiaUploadResult wistiaResult = JsonConvert.DeserializeObject<WistiaUploadResult>(result);
                                    // The upload counts as a success only when the reply's type is
                                    // exactly "Video"; any other type is reported as a failed
                                    // upload.
                                    if (wistiaResult.type != "Video")
                                    {
                                        context.Response.Write("ERROR:Can't upload your videos");
                                        return;
                                    }
                                    else
                                    {

                                        // hashed_id is the key for everything that follows: the
                                        // embed URL, the thumbnail file name and the scheduler
                                        // entry, so an empty value stops here.
                                        if (string.IsNullOrEmpty(wistiaResult.hashed_id))
                                        {
                                            context.Response.Write("ERROR:Something wrongs with the returned WisTia file");
                                            return;
                                        }
                                        else
                                        {
                                            // The result goes back to the client with the uploaded
                                            // file's own name in place of the literal sent to
                                            // Wistia.
                                            wistiaResult.filename = file.FileName;
                                            var data2 = new Dictionary<string, object>();
                                            // The client receives
                                            // {"IsImage":true,"imageCaption":{...}}; null members
                                            // of the result are left out by the serializer
                                            // settings below.
                                            data2.Add("IsImage", true);
                                            data2.Add("imageCaption", wistiaResult);

                                            // Without AuthView the video is stored at Wistia only:
                                            // no gallery row, thumbnail or scheduler entry is
                                            // created, but the JSON reply is still sent.
                                            if (AuthView)
                                            {
                                                string videoThumbFile = string.Empty;

                                                // The category is looked up from the gallery, and
                                                // media live in HomeDirectory +
                                                // "Gallery/{catId}/{galleryID}/"; for example
                                                // "/Portals/0/", category 3 and gallery 12 give
                                                // "/Portals/0/Gallery/3/12/".
                                                int catId = DataAcess.SelectCategoryId(portalSettings.PortalId, galleryID);

                                                string WistiaPhotoName = wistiaResult.hashed_id + ".jpg";

                                                try
                                                {
                                                    videoThumbFile = portalSettings.HomeDirectory.ToString() + "Gallery/" + catId + @"/" + galleryID + @"/";
                                                    // The download helper gets the folder and returns
                                                    // the saved thumbnail path, updating WistiaPhotoName
                                                    // by reference; any exception is swallowed and
                                                    // treated as an empty result.
                                                    videoThumbFile = WistiaAPI.DownloadVideoThumbnail(videoThumbFile, ref WistiaPhotoName, wistiaResult.hashed_id, false);
                                                }
                                                catch
                                                {
                                                    videoThumbFile = string.Empty;
                                                }

                                                // On an empty result the placeholder video.png is
                                                // copied as {hashed_id}.jpg; this File.Copy has no
                                                // overwrite flag, so an existing file of that name
                                                // throws and the outer catch reports it.
                                                if (string.IsNullOrEmpty(videoThumbFile))
                                                {
                                                    videoThumbFile = portalSettings.HomeDirectory.ToString() + "Gallery/" + catId + @"/" + galleryID + @"/" + wistiaResult.hashed_id + ".jpg";
                                                    File.Copy(System.Web.Hosting.HostingEnvironment.MapPath(virtualThumbsPath + "/video.png"), System.Web.Hosting.HostingEnvironment.MapPath(videoThumbFile));
                                                }

                                                // The iframe URL uses videoFoam=true; the second URL
                                                // is stored alongside it as the photo-embed field.
                                                string convertIdEmbed = @"https://fast.wistia.net/embed/iframe/" + wistiaResult.hashed_id + "?videoFoam=true";
                                                string exemplePhotoEmbed = @"http://fast.wistia.com/embed/imgs/photo-" + wistiaResult.id;

                                                // InsertEmbed returns the new media ID. The approval
                                                // argument is the negated setting as text:
                                                // ApproveUploadedImages false gives "True", so the
                                                // item is live at once, while true gives "False" and
                                                // leaves it pending.
                                                int PhotoID2 = DataAcess.InsertEmbed(portalSettings.PortalId, moduleID, currentUser.UserID, galleryID, catId, "", "",
                                                                                    convertIdEmbed, videoThumbFile, "Embeded_Video", "https://home.wistia.com/medias/" + wistiaResult.hashed_id, WistiaPhotoName,
                                                                                    exemplePhotoEmbed, (!mSettings.ApproveUploadedImages).ToString(), "");


                                                // The scheduler item ties the Wistia video ID to the
                                                // new gallery row, tagged with the Wistia service.
                                                var vsSchedulerItem = new VideoServiceSchedulerItem()
                                                {
                                                    VideoID = wistiaResult.hashed_id.ToString(),
                                                    PictureID = PhotoID2,
                                                    VideoService = VideoServices.Wistia
                                                };

                                                // The scheduler is checked and registered before the
                                                // item is saved to it.
                                                VideoServiceSchedulerController.CheckAndAddScheduler();

                                                VideoServiceSchedulerController.SaveVideoServiceSchedulerItem(vsSchedulerItem);

                                                DataAcess.UpdateGalleryLastModified(galleryID, DateTime.UtcNow);

                                                string thumbHome;
                                                //resize generate all thumbs
                                                string newPhotoName = string.Empty;
                                                string thumbGallery;
                                                // All thumbnail sizes are made from the downloaded
                                                // or placeholder image; the out values are not used
                                                // in this branch.
                                                ImageCreation.GenerateAllThumbsForImage(portalSettings.PortalId, virtualThumbsPath, galleryID, PhotoID2, videoThumbFile, out newPhotoName, out thumbHome, out thumbGallery);

                                                // When approval notices are on, the notice carries
                                                // the new media ID and the thumbnail path.
                                                if (mSettings.SendApproveNotification)
                                                {
                                                    pellelixNotifications.SendNewMediaNotification(portalSettings.PortalId, currentUser, moduleID, PhotoID2, "Notification: New pending video in Gallery!", videoThumbFile);
                                                }
                                            }

                                            var s2 = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, Formatting = Newtonsoft.Json.Formatting.None };
                                            // The portal's gallery cache is cleared before
                                            // replying so that the new item shows on the next
                                            // read.
                                            CacheController.ClearGalleryCacheByPortal(portalSettings.PortalId);
                                            context.Response.Write(JsonConvert.SerializeObject(data2, s2));
                                            return;
                                        }
                                    }
                                }
                            }
                            else if (thumbsPath == "/videoThumbs/" && captionLink == "vid")
                            {
                                PortalSettingsController psettingscontroller = new PortalSettingsController();
                                GalleryPortalSettings pSettings = psettingscontroller.LoadSettings(portalSettings.PortalId);
                                if (!string.IsNullOrEmpty(pSettings.VimeoAPIToken))
                                {

                                    var convertThumbURL = string.Empty;
                                    // UploadFile streams the upload to Vimeo and, on success, sets
                                    // convertThumbURL by reference to the video's URL, whose last
                                    // segment is used as the video ID below.
                                    if (VimeoAPI.UploadFile(pSettings.VimeoAPIToken, file.InputStream, file.InputStream.Length, ref convertThumbURL))
                                    {

                                        var s2 = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, Formatting = Newtonsoft.Json.Formatting.None };

                                        // The JSON reply has the shape
                                        // {"IsImage":true,"imageLink":{"url":...,"filename":...}}.
                                        VimeoUploadResult vimeoResult = new VimeoUploadResult();
                                        vimeoResult.url = convertThumbURL;
                                        vimeoResult.filename = file.FileName;

                                        var data2 = new Dictionary<string, object>();
                                        data2.Add("IsImage", true);
                                        data2.Add("imageLink", vimeoResult);

                                        // Without AuthView the video stays on Vimeo only and just
                                        // the JSON reply is sent.
                                        if (AuthView)
                                        {
                                            int catIdV = DataAcess.SelectCategoryId(portalSettings.PortalId, galleryID);
                                            string thumbID = string.Empty;
                                            // The video ID is the text after the last "/": a URL
                                            // ending in "/videos/123456" gives "123456", and the
                                            // thumbnail name becomes "123456.jpg".
                                            string vimeoPhotoName = vimeoResult.url.Substring(vimeoResult.url.LastIndexOf(@"/") + 1);
                                            vimeoPhotoName = vimeoPhotoName + ".jpg";
                                            try
                                            {
                                                thumbID = portalSettings.HomeDirectory.ToString() + "Gallery/" + catIdV + @"/" + galleryID + @"/";
                                                // The download call also gets the portal alias; an
                                                // exception or an empty result leads to the
                                                // placeholder copy below.
                                                thumbID = VimeoAPI.DownloadVideoThumbnail(thumbID, ref vimeoPhotoName, vimeoResult.url.Substring(vimeoResult.url.LastIndexOf(@"/") + 1), false, portalSettings.PortalAlias.HTTPAlias);
                                            }
                                            catch
                                            {
                                                thumbID = string.Empty;
                                            }
                                            if (string.IsNullOrEmpty(thumbID))
                                            {
                                                thumbID = portalSettings.HomeDirectory.ToString() + "Gallery/" + catIdV + @"/" + galleryID + @"/" + vimeoResult.url.Substring(vimeoResult.url.LastIndexOf(@"/") + 1) + ".jpg";
                                                File.Copy(System.Web.Hosting.HostingEnvironment.MapPath(virtualThumbsPath + "/video.png"), System.Web.Hosting.HostingEnvironment.MapPath(thumbID));
                                            }
                                            // The wrapper div's 56.25% top padding equals 9/16 of
                                            // the width, which keeps a 16:9 frame while the iframe
                                            // fills it absolutely.
                                            string emberVim = @"<div style='padding: 56.25% 0 0 0; position: relative;'><iframe src='https://player.vimeo.com/video/" + vimeoResult.url.Substring(vimeoResult.url.LastIndexOf(@"/") + 1) + @"' style='position: absolute; top: 0; left: 0; width: 100%; height: 100%;' frameborder='0' webkitallowfullscreen mozallowfullscreen allowfullscreen></iframe></div>";
                                            // "100%; " is six characters long, so adding 6 to the
                                            // match position puts "max-" right before "height",
                                            // turning the style into "width: 100%; max-height:
                                            // 100%".
                                            emberVim = emberVim.Insert(emberVim.IndexOf("100%; height: 100%") + 6, "max-");
                                            string convertURL = emberVim.Substring(emberVim.IndexOf(@"src=") + 5);
                                            convertURL = convertURL.Substring(0, convertURL.IndexOf("' style"));
                                            convertURL = convertURL.Insert(convertURL.Length, "?autoplay=1&quality=auto");
                                            string photoThumb = "Vimeo";
                                            // The embed HTML and the player URL are stored with
                                            // the service name "Vimeo" in the field where the
                                            // Wistia branch stores its photo URL.
                                            int PhotoID3 = DataAcess.InsertEmbed(portalSettings.PortalId, moduleID, currentUser.UserID, galleryID, catIdV, "", "",
                                                emberVim, thumbID, "Embeded_Video", convertURL, vimeoPhotoName, photoThumb, (!mSettings.ApproveUploadedImages).ToString(), "");

                                            // The scheduler item records the same video ID taken
                                            // from the last URL segment, tagged with the Vimeo
                                            // service.
                                            var vsSchedulerItem = new VideoServiceSchedulerItem()
                                            {
                                                VideoID = vimeoResult.url.Substring(vimeoResult.url.LastIndexOf(@"/") + 1),
                                                PictureID = PhotoID3,
                                                VideoService = VideoServices.Vimeo
                                            };

                                            VideoServiceSchedulerController.CheckAndAddScheduler();

                                            VideoServiceSchedulerController.SaveVideoServiceSchedulerItem(vsSchedulerItem);

                                            DataAcess.UpdateGalleryLastModified(galleryID, DateTime.UtcNow);
                                            string newPhotoName3 = string.Empty;

                                            string thumbH3;
                                            string thumbG3;
                                            ImageCreation.GenerateAllThumbsForImage(portalSettings.PortalId, virtualThumbsPath, galleryID, PhotoID3, thumbID, out newPhotoName3, out thumbH3, out thumbG3);

                                            if (mSettings.SendApproveNotification)
                                            {
                                                pellelixNotifications.SendNewMediaNotification(portalSettings.PortalId, currentUser, moduleID, PhotoID3, "Notification: New pending video in Gallery!", thumbID);
                                            }

                                            // Unlike the Wistia branch, the cache is cleared only
                                            // when a gallery row was written.
                                            CacheController.ClearGalleryCacheByPortal(portalSettings.PortalId);
                                        }

                                        context.Response.Write(JsonConvert.SerializeObject(data2, s2));
                                        return;
                                    }
                                }
                            }
                            else
                            {

                                // Local store path, for files not handled above and for link mode.
                                // Files are first given a cleaned name, and the extension is taken
                                // again from that name so the whitelist judges what will actually
                                // be written to disk.
                                if (!isEmbed)
                                {
                                    //clear file name
                                    fileName = StringHelpers.CleanFileNameHtmlUploader(pic);
                                    fileNameWithoutExt = Path.GetFileNameWithoutExtension(fileName);
                                    ext = Path.GetExtension(fileName);
                                    // Accepted are jpg, jpeg, gif, png, webp, mp4, ogg, wmv, webm,
                                    // flv and mp3; anything else is refused. webp passes here and
                                    // is handled as an image because the earlier switch sends
                                    // unknown extensions to the image kind.
                                    if (ext.ToLower() != ".jpg" && ext.ToLower() != ".jpeg" && ext.ToLower() != ".gif" && ext.ToLower() != ".png" && ext.ToLower() != ".webp"
                                    && ext.ToLower() != ".mp4" && ext.ToLower() != ".ogg" && ext.ToLower() != ".wmv" && ext.ToLower() != ".webm"
                                    && ext.ToLower() != ".flv" && ext.ToLower() != ".mp3")
                                    {
                                        context.Response.Write("ERROR:File type not accepted");
                                        return;
                                    }
                                }

                                if (AuthView)
                                {
                                    // LimitUploadSize is in bytes and 0 means no limit; link mode
                                    // has no file, so the check is skipped for it.
                                    if (!isEmbed && mSettings.LimitUploadSize != 0 && file.ContentLength > mSettings.LimitUploadSize)
                                    {
                                        context.Response.Write("ERROR:File length is too large");
                                        return;
                                    }
                                    int catId = DataAcess.SelectCategoryId(portalSettings.PortalId, galleryID);

                                    //create the gallery folder, if needed
                                    if (!Directory.Exists(portalSettings.HomeDirectoryMapPath + "Gallery/" + catId + "/" + galleryID))
                                    {
                                        Directory.CreateDirectory(portalSettings.HomeDirectoryMapPath + "Gallery/" + catId + "/" + galleryID);
                                    }
                                    // Name clashes are resolved by adding a counter before the
                                    // extension: if photo.jpg exists the name becomes photo1.jpg,
                                    // then photo2.jpg, until a free name is found.
                                    while (File.Exists(portalSettings.HomeDirectoryMapPath + "Gallery/" + catId + "/" + galleryID + "/" + fileName))
                                    {
                                        fileName = fileNameWithoutExt + i.ToString() + ext;
                                        i++;
                                    }

                                    int PhotoID = 0;
                                    string thumbFile = string.Empty;
                                    string path = string.Empty;

                                    if (isEmbed)
                                    {
                                        // Link mode reads the video URL from VideoUrl, trims it
                                        // and URL-decodes it before service detection.
                                        string video_id = context.Request["VideoUrl"];
                                        string newFilename = string.Empty;
                                        string convertIDEmbedFinal = "";

                                        if (string.IsNullOrEmpty(video_id))
                                        {
                                            context.Response.Write("ERROR:Not found data");
                                            return;
                                        }
                                        video_id = context.Server.UrlDecode(video_id.Trim());
                                        //detect the video service
                                        if (video_id.Contains("youtube.com") && video_id.Contains("v=") || video_id.Contains("youtu.be/"))
                                        {
                                            newFilename = "YouTube";
                                        }
                                        else if (video_id.Contains("vimeo.com"))
                                        {
                                            newFilename = "Vimeo";
                                        }
                                        else if (video_id.Contains("wistia.net/medias/") || video_id.Contains("wistia.com/medias/"))
                                        {
                                            newFilename = "Wistia";
                                        }
                                        else
                                        {
                                            // Links from any other host are marked "Integrated"
                                            // and refused right after.
                                            newFilename = "Integrated";
                                        }

                                        if (newFilename == "Integrated")
                                        {
                                            context.Response.Write("ERROR:Invalied Server URL");
                                            return;
                                        }

                                        string protocol = "http";
                                        if (video_id.ToLower().Contains("https://"))
                                        {
                                            protocol = "https";
                                        }

                                        if (newFilename == "YouTube")
                                        {
                                            string urlNewFilename = "";
                                            if (video_id.Contains("v="))
                                            {
                                                urlNewFilename = video_id.Substring(video_id.IndexOf("v=") + 2);
                                                if (urlNewFilename.Contains("&"))
                                                {
                                                    urlNewFilename = urlNewFilename.Substring(0, urlNewFilename.IndexOf("&"));
                                                }
                                            }
                                            else if (video_id.Contains(@"youtu.be/"))
                                            {
                                                urlNewFilename = video_id.Substring(video_id.IndexOf(@"youtu.be/") + 9);
                                                if (urlNewFilename.Contains("&"))
                                                {
                                                    urlNewFilename = urlNewFilename.Substring(0, urlNewFilename.IndexOf("&"));
                                                }
                                                if (urlNewFilename.Contains(@"?"))
                                                {
                                                    urlNewFilename = urlNewFilename.Substring(0, urlNewFilename.IndexOf(@"?"));
                                                }
                                            }

                                            // The ID is HTML-encoded before it goes into the
                                            // iframe attribute, and the thumbnail is saved as
                                            // {ID}.jpg in the gallery folder.
                                            convertIDEmbedFinal = @"<iframe width='560' height='315' src='" + protocol + "://www.youtube.com/embed/" + HttpUtility.HtmlEncode(urlNewFilename) + "?autoplay=1&autohide=1' frameborder='0' allowfullscreen></iframe>";
                                            thumbFile = portalSettings.HomeDirectory + "Gallery/" + catId.ToString() + "/" + galleryID.ToString() + "/" + urlNewFilename + ".jpg";

                                            string thumbURL = string.Empty;
                                            try
                                            {
                                                thumbURL = convertIDEmbedFinal.Substring(convertIDEmbedFinal.IndexOf("src='") + 5);
                                                if (thumbURL.Contains("?"))
                                                {
                                                    thumbURL = thumbURL.Remove(thumbURL.IndexOf("?"));
                                                }
                                                else
                                                {
                                                    thumbURL = thumbURL.Remove(thumbURL.IndexOf(" style"));
                                                }
                                                thumbURL = thumbURL.Replace("www.youtube.com/embed/", "img.youtube.com/vi/");
                                                thumbURL = thumbURL.Replace("www.youtube-nocookie.com/embed/", "img.youtube.com/vi/");
                                                thumbURL = thumbURL.Replace("youtube.com/embed/", "img.youtube.com/vi/");
                                                // The high-resolution "maxresdefault.jpg" is tried
                                                // first; if that download throws, "/0.jpg" is tried
                                                // instead.
                                                thumbURL = WebServiceUrl.Of("YouTube", thumbURL + "/maxresdefault.jpg");
                                                try
                                                {
                                                    WebClient client = new WebClient();
                                                    client.DownloadFile(thumbURL, System.Web.Hosting.HostingEnvironment.MapPath(thumbFile));
                                                    client.Dispose();
                                                }
                                                catch (Exception)
                                                {
                                                    // If the fallback download also throws, control
                                                    // reaches the outer catch, which copies the
                                                    // placeholder video.png without overwrite.
                                                    thumbURL = thumbURL.Replace("/maxresdefault.jpg", "/0.jpg");
                                                    WebClient fallbackClient = new WebClient();
                                                    fallbackClient.DownloadFile(thumbURL, System.Web.Hosting.HostingEnvironment.MapPath(thumbFile));
                                                    fallbackClient.Dispose();
                                                }
                                            }
                                            catch
                                            {
                                                File.Copy(System.Web.Hosting.HostingEnvironment.MapPath(virtualThumbsPath + "/video.png"), System.Web.Hosting.HostingEnvironment.MapPath(thumbFile));
                                            }
                                        }
                                        else if (newFilename == "Vimeo")
                                        {
                                            string vimeoId = video_id.Substring(video_id.LastIndexOf("/") + 1);
                                            convertIDEmbedFinal = @"<div style='padding: 56.25% 0 0 0; position: relative;'><iframe src='" + protocol + "://player.vimeo.com/video/" + HttpUtility.HtmlEncode(vimeoId) + @"' style='position: absolute; top: 0; left: 0; width: 100%; height: 100%;' frameborder='0' webkitallowfullscreen mozallowfullscreen allowfullscreen></iframe></div>";
                                            thumbFile = portalSettings.HomeDirectory + "Gallery/" + catId.ToString() + "/" + galleryID.ToString() + "/" + vimeoId + ".jpg";
                                            try
                                            {
                                                string vimeoPhotoName = vimeoId + ".jpg";
                                                // thumbFile is briefly set to the folder only,
                                                // because the download helper takes a folder and
                                                // returns the full saved path.
                                                thumbFile = portalSettings.HomeDirectory.ToString() + "Gallery/" + catId + @"/" + galleryID + @"/";
                                                thumbFile = VimeoAPI.DownloadVideoThumbnail(thumbFile, ref vimeoPhotoName, vimeoId, false, portalSettings.PortalAlias.HTTPAlias);
                                                if (string.IsNullOrEmpty(thumbFile))
                                                {
                                                    thumbFile = portalSettings.HomeDirectory + "Gallery/" + catId.ToString() + "/" + galleryID.ToString() + "/" + vimeoId + ".jpg";
                                                    // Unlike the YouTube and Wistia branches, the Vimeo
                                                    // placeholder copies pass true and replace an
                                                    // existing file.
                                                    File.Copy(System.Web.Hosting.HostingEnvironment.MapPath(virtualThumbsPath + "/video.png"), System.Web.Hosting.HostingEnvironment.MapPath(thumbFile), true);
                                                }
                                            }
                                            catch
                                            {
                                                File.Copy(System.Web.Hosting.HostingEnvironment.MapPath(virtualThumbsPath + "/video.png"), System.Web.Hosting.HostingEnvironment.MapPath(thumbFile), true);
                                            }
                                        }
                                        else if (newFilename == "Wistia")
                                        {
                                            string wistiaMediaId = video_id.Substring(video_id.LastIndexOf("/") + 1);
                                            if (wistiaMediaId.Contains("?"))
                                            {
                                                wistiaMediaId = wistiaMediaId.Substring(0, wistiaMediaId.IndexOf("?"));
                                            }
                                            convertIDEmbedFinal = @"https://fast.wistia.net/embed/iframe/" + wistiaMediaId + "?autoPlay=true";
                                            // The stored link is rewritten to the home.wistia.com
                                            // form of the media URL, whatever form the user
                                            // pasted.
                                            video_id = "https://home.wistia.com/medias/" + wistiaMediaId;
                                            thumbFile = portalSettings.HomeDirectory + "Gallery/" + catId.ToString() + "/" + galleryID.ToString() + "/" + wistiaMediaId + ".jpg";
                                            try
                                            {
                                                ServicePointManager.Expect100Continue = false;
                                                // The thumbnail comes from the oEmbed endpoint: the
                                                // media URL is passed URL-encoded as its url
                                                // parameter, and the reply's thumbnail_url is
                                                // downloaded. Any failure copies the placeholder
                                                // without overwrite.
                                                HttpWebRequest infoRequest = (HttpWebRequest)WebRequest.Create(WebServiceUrl.Of("Wistia", "https://fast.wistia.com/oembed?url=https%3A%2F%2Fhome.wistia.com%2Fmedias%2F" + wistiaMediaId));
                                                infoRequest.Method = "GET";
                                                infoRequest.Expect = string.Empty;
                                                infoRequest.Credentials = CredentialCache.DefaultCredentials;
                                                infoRequest.Headers.Clear();
                                                infoRequest.ContentType = "application/json; charset=utf-8";
                                                infoRequest.Accept = "application/json";
                                                using (WebResponse infoResponse = infoRequest.GetResponse())
                                                {
                                                    Stream infoStream = infoResponse.GetResponseStream();
                                                    StreamReader infoReader = new StreamReader(infoStream);
                                                    string infoResult = infoReader.ReadToEnd();
                                                    WistiaMediaInfo mediaInfo = JsonConvert.DeserializeObject<WistiaMediaInfo>(infoResult);
                                                    WebClient client = new WebClient();
                                                    client.DownloadFile(mediaInfo.thumbnail_url, System.Web.Hosting.HostingEnvironment.MapPath(thumbFile));
                                                    client.Dispose();
                                                }
                                            }
                                            catch
                                            {
                                                File.Copy(System.Web.Hosting.HostingEnvironment.MapPath(virtualThumbsPath + "/video.png"), System.Web.Hosting.HostingEnvironment.MapPath(thumbFile));
                                            }
                                            // The service field for Wistia also carries the media
                                            // ID, for example "Wistia:abc".
                                            newFilename = newFilename + ":" + wistiaMediaId.ToString();
                                        }

                                        // The stored photo name is the part of the thumbnail path
                                        // after the last "/".
                                        string tempPhotoName = thumbFile;
                                        if (tempPhotoName.Contains("/"))
                                            tempPhotoName = tempPhotoName.Substring(tempPhotoName.LastIndexOf("/") + 1);

                                        // For links, the embed code goes in the embed field, the
                                        // thumbnail path in the thumb field and the (possibly
                                        // rewritten) link in the URL field, with the service name
                                        // last before the approval flag.
                                        PhotoID = DataAcess.InsertEmbed(portalSettings.PortalId, moduleID, currentUser.UserID, galleryID, catId, "", "",
                                                                            convertIDEmbedFinal, thumbFile, "Embeded_Video", video_id, tempPhotoName,
                                                                            newFilename, (!mSettings.ApproveUploadedImages).ToString(), "");
                                    }
                                    else
                                    {
                                        // path is the virtual path that is later stored in the
                                        // database, and SaveAs writes to its mapped physical
                                        // location.
                                        path = portalSettings.HomeDirectory.ToString() + @"Gallery/" + catId + @"/" + galleryID + @"/" + fileName;
                                        file.SaveAs(context.Server.MapPath(path));

                                        //extract exif data if available and insert
                                        string exifMetadataPhoto = string.Empty;
                                        float latPhoto = 0;
                                        float lngPhoto = 0;

                                        // The FileInfo supplies the stored file size; it is
                                        // rebuilt whenever a resize replaces the file.
                                        FileInfo infoFileUploaded = new FileInfo(context.Server.MapPath(path));

                                        if (thumbsPath == "/edGalleryThumbs/")
                                        {
                                            GalleryPortalSettings settings = new PortalSettingsController().LoadSettings(portalSettings.PortalId);

                                            try
                                            {
                                                // EXIF text and GPS coordinates are read if present;
                                                // on any error they stay empty and 0, 0.
                                                exifMetadataPhoto = ExifTagsManipulation.GetExifAndGPSMetada(path, ref latPhoto, ref lngPhoto);
                                            }
                                            catch
                                            {

                                            }

                                            // The module's own resize setting takes precedence;
                                            // the portal-wide auto-resize is used only when the
                                            // module's is off.
                                            if (mSettings.ResizeUploadedImages)
                                            {
                                                string resizeResult = ImageCreation.ResizeMainImage(portalSettings.HomeDirectoryMapPath + "Gallery", portalSettings.HomeDirectory + "Gallery", fileName, catId, galleryID, mSettings.UploadResizeWidth, mSettings.UploadResizeHeight);
                                                // "Error" and "none" both keep the original. Any
                                                // other result means a resized copy exists, so the
                                                // original is deleted and the name gets "_resized"
                                                // before its extension: "photo.jpg" becomes
                                                // "photo_resized.jpg".
                                                if (resizeResult != "Error" && resizeResult != "none")
                                                {
                                                    //delete the larger original
                                                    try
                                                    {
                                                        // A failed delete is ignored; the resized copy is
                                                        // used either way.
                                                        File.Delete(HttpContext.Current.Server.MapPath(path));
                                                    }
                                                    catch
                                                    {

                                                    }

                                                    fileName = fileName.Insert(fileName.LastIndexOf('.'), "_resized");
                                                    path = portalSettings.HomeDirectory.ToString() + @"Gallery/" + catId + @"/" + galleryID + @"/" + fileName;
                                                    infoFileUploaded = null;
                                                    infoFileUploaded = new FileInfo(context.Server.MapPath(path));
                                                }
                                            }
                                            else if (settings.EnableAutoResize) // resize to the site wide settings if the auto resize is enabled in the site config
                                            {
                                                // Same as above, with the portal's width and height
                                                // in place of the module's.
                                                string resizeResult = ImageCreation.ResizeMainImage(portalSettings.HomeDirectoryMapPath + "Gallery", portalSettings.HomeDirectory + "Gallery", fileName, catId, galleryID, settings.ResizeWidth, settings.ResizeHeight);
                                                if (resizeResult != "Error" && resizeResult != "none")
                                                {
                                                    //delete the larger original
                                                    try
                                                    {
                                                        File.Delete(HttpContext.Current.Server.MapPath(path));
                                                    }
                                                    catch
                                                    {

                                                    }

                                                    fileName = fileName.Insert(fileName.LastIndexOf('.'), "_resized");
                                                    path = portalSettings.HomeDirectory.ToString() + @"Gallery/" + catId + @"/" + galleryID + @"/" + fileName;
                                                    infoFileUploaded = null;
                                                    infoFileUploaded = new FileInfo(context.Server.MapPath(path));
                                                }
                                            }

                                            // The main thumbnail is made at 150 by 150 from the
                                            // current (possibly resized) file name.
                                            thumbFile = ImageCreation.GenerateMainThumb(portalSettings.HomeDirectoryMapPath + "Gallery", portalSettings.HomeDirectory + "Gallery", fileName, catId, galleryID, 150, 150);

                                            // The image row stores the final path, thumbnail,
                                            // extension, approval flag, file size in bytes, EXIF
                                            // text and coordinates.
                                            PhotoID = DataAcess.InsertImage(portalSettings.PortalId, moduleID, currentUser.UserID, galleryID, catId, "", "",
                                                                                path, thumbFile, "Image", "",
                                                                                "", "", ext, "", (!mSettings.ApproveUploadedImages).ToString(), "", "", null,
                                                                                infoFileUploaded.Length, exifMetadataPhoto, latPhoto, lngPhoto, "");
                                        }
                                        else if (thumbsPath == "/videoThumbs/")
                                        {
                                            // .mp4 is tagged "Video"; the other video extensions
                                            // keep "/videoThumbs/" as their type value.
                                            string videoType = "/videoThumbs/";
                                            if (ext.ToLower() == ".mp4" || ext.ToLower() == ".3gp")
                                            {
                                                videoType = "Video";
                                            }

                                            // A copy of the placeholder video.png becomes the
                                            // thumbnail, named video.png, video1.png, video2.png
                                            // and so on until no clash remains in the gallery
                                            // folder; the counter restarts at 1.
                                            thumbFile = virtualThumbsPath + "/video.png";
                                            i = 1;
                                            string videoThumbName = thumbFile.Substring(thumbFile.LastIndexOf("/") + 1);
                                            fileNameWithoutExt = Path.GetFileNameWithoutExtension(videoThumbName);
                                            string thumbExt = Path.GetExtension(videoThumbName);
                                            while (File.Exists(portalSettings.HomeDirectoryMapPath + "Gallery/" + catId + "/" + galleryID + "/" + videoThumbName))
                                            {
                                                videoThumbName = fileNameWithoutExt + i.ToString() + thumbExt;
                                                i++;
                                            }

                                            File.Copy(System.Web.Hosting.HostingEnvironment.MapPath(thumbFile), portalSettings.HomeDirectoryMapPath + "Gallery/" + catId + "/" + galleryID + "/" + videoThumbName);
                                            // After the copy, thumbFile is switched from the
                                            // placeholder to the copy's virtual path inside the
                                            // gallery folder.
                                            thumbFile = portalSettings.HomeDirectory + "Gallery/" + catId + "/" + galleryID + "/" + videoThumbName;

                                            string editPicFilename = thumbFile;
                                            if (editPicFilename.Contains("/"))
                                                editPicFilename = editPicFilename.Substring(editPicFilename.LastIndexOf("/") + 1);

                                            // The video's path is stored with a trailing "|" and
                                            // the next field holds only "|"; the edit name is the
                                            // thumbnail's file name.
                                            PhotoID = DataAcess.InsertVideoAudioMediaDataIntoGallery(portalSettings.PortalId, moduleID, currentUser.UserID, galleryID, catId, "", "",
                                                                                path + "|", thumbFile, "Video", "|", editPicFilename,
                                                                                videoType, ext, (!mSettings.ApproveUploadedImages).ToString(), "", infoFileUploaded.Length, "");
                                        }
                                        else if (thumbsPath == "/content/thumbs/")
                                        {
                                            // Audio works like video but copies audio.png; ext is
                                            // reused for the placeholder's extension here, which
                                            // is why the insert below passes ".mp3" as a literal.
                                            thumbFile = virtualThumbsPath + "/audio.png";
                                            i = 1;
                                            string audioThumbName = thumbFile.Substring(thumbFile.LastIndexOf("/") + 1);
                                            fileNameWithoutExt = Path.GetFileNameWithoutExtension(audioThumbName);
                                            ext = Path.GetExtension(audioThumbName);
                                            while (File.Exists(portalSettings.HomeDirectoryMapPath + "Gallery/" + catId + "/" + galleryID + "/" + audioThumbName))
                                            {
                                                audioThumbName = fileNameWithoutExt + i.ToString() + ext;
                                                i++;
                                            }

                                            File.Copy(System.Web.Hosting.HostingEnvironment.MapPath(thumbFile), portalSettings.HomeDirectoryMapPath + "Gallery/" + catId + "/" + galleryID + "/" + audioThumbName);
                                            thumbFile = portalSettings.HomeDirectory + "Gallery/" + catId + "/" + galleryID + "/" + audioThumbName;

                                            string editPicFilename = thumbFile;
                                            if (editPicFilename.Contains("/"))
                                                editPicFilename = editPicFilename.Substring(editPicFilename.LastIndexOf("/") + 1);

                                            // The audio row stores the file path in both the path
                                            // and link fields, with "/content/thumbs/" as its
                                            // type.
                                            PhotoID = DataAcess.InsertVideoAudioMediaDataIntoGallery(portalSettings.PortalId, moduleID, currentUser.UserID, galleryID, catId, "", "",
                                                                                path, thumbFile, "Audio", path, editPicFilename,
                                                                                "/content/thumbs/", ".mp3", (!mSettings.ApproveUploadedImages).ToString(), "", infoFileUploaded.Length, "");
                                        }
                                    }

                                    //resize generate all thumbs
                                    string newPhotoName = string.Empty;
                                    string thumbHome = string.Empty;
                                    string thumbGallery = string.Empty;
                                    // Images make their size variants from the saved file itself;
                                    // videos, audio and links make them from their thumbnail
                                    // image.
                                    ImageCreation.GenerateAllThumbsForImage(portalSettings.PortalId, virtualThumbsPath, galleryID, PhotoID, thumbsPath == "/edGalleryThumbs/" ? path : thumbFile, out newPhotoName, out thumbHome, out thumbGallery);

                                    //update galleries last modified
                                    DataAcess.UpdateGalleryLastModified(galleryID, DateTime.UtcNow);

                                    CacheController.ClearGalleryCacheByPortal(portalSettings.PortalId);

                                    // This notice is sent for every kind of media stored on this
                                    // path when approval notices are on.
                                    if (mSettings.SendApproveNotification)
                                    {
                                        pellelixNotifications.SendNewMediaNotification(portalSettings.PortalId, currentUser, moduleID, PhotoID, "Notification: New pending video in Gallery!", thumbFile);
                                    }

                                    //post to the journal
                                    GalleryModuleSettings moduleSettings = DataAcess.GetGalleryModuleSettings(moduleID);
                                    // A journal post happens when the module auto-posts or the
                                    // request sends postToJournal=vid, and only if tabid is
                                    // present and numeric.
                                    if ((moduleSettings.AutoJournalPost || context.Request["postToJournal"] == "vid") && (context.Request["tabid"] != null && int.TryParse(context.Request["tabid"], out tabID)))
                                    {
                                        int groupID = 0;
                                        GalleryInfo galleryInfo = new GravityGalleryController().LoadGalleryInfoByGalleryID(portalSettings.PortalId, galleryID, false);
                                        bool returnJournalInfo = false;
                                        // returnJournal=vid asks for the journal data to be
                                        // returned to the client instead of posted here; this
                                        // applies to images only.
                                        if (context.Request["returnJournal"] != null && context.Request["returnJournal"] == "vid")
                                        {
                                            returnJournalInfo = true;
                                        }

                                        // Images post an image entry; link-mode videos (thumbsPath
                                        // "wistia") post a video entry; uploaded video and audio
                                        // files get no journal entry.
                                        if (thumbsPath == "/edGalleryThumbs/")
                                        {
                                            if (returnJournalInfo)
                                            {
                                                journalParam = new JournalPostInfo
                                                {
                                                    PortalId = portalSettings.PortalId,
                                                    ModuleId = moduleID,
                                                    TabId = tabID,
                                                    UserId = currentUser.UserID,
                                                    ModuleToOpenDetails = moduleSettings.ModuleToOpenDetails,
                                                    ModuleToOpenGroupDetails = moduleSettings.ModuleToOpenGroupDetails,
                                                    numberOfMedia = 1,
                                                    JournalImageLink = path,
                                                    GroupID = 0,
                                                    MediaID = PhotoID,
                                                    GalleryID = galleryID,
                                                    GalleryName = galleryInfo.Title,
                                                    IsGravity = true
                                                };
                                            }
                                            else
                                            {
                                                JournalControler.PostImageInfoToJournal(portalSettings, moduleID, tabID, currentUser.UserID, moduleSettings.ModuleToOpenDetails, moduleSettings.ModuleToOpenGroupDetails, 1, path, 0, PhotoID, galleryID, galleryInfo.Title, true);
                                            }
                                        }
                                        else if (thumbsPath == "wistia")
                                        {
                                            JournalControler.PostVideoInfoToJournal(portalSettings, moduleID, tabID, currentUser.UserID, moduleSettings.ModuleToOpenDetails, moduleSettings.ModuleToOpenGroupDetails, thumbFile, 0, PhotoID, galleryID, galleryInfo.Title, true);
                                        }

                                        // A non-zero groupid adds a second post to that group.
                                        // When journal data is being returned, the group version
                                        // replaces the plain one, so the client gets the entry
                                        // with the group ID.
                                        if (context.Request["groupid"] != null && int.TryParse(context.Request["groupid"], out groupID) && groupID != 0)
                                        {
                                            if (thumbsPath == "/edGalleryThumbs/")
                                            {
                                                if (returnJournalInfo)
                                                {
                                                    journalParam = new JournalPostInfo
                                                    {
                                                        PortalId = portalSettings.PortalId,
                                                        ModuleId = moduleID,
                                                        TabId = tabID,
                                                        UserId = currentUser.UserID,
                                                        ModuleToOpenDetails = moduleSettings.ModuleToOpenDetails,
                                                        ModuleToOpenGroupDetails = moduleSettings.ModuleToOpenGroupDetails,
                                                        numberOfMedia = 1,
                                                        JournalImageLink = path,
                                                        GroupID = groupID,
                                                        MediaID = PhotoID,
                                                        GalleryID = galleryID,
                                                        GalleryName = galleryInfo.Title,
                                                        IsGravity = true
                                                    };
                                                }
                                                else
                                                {
                                                    JournalControler.PostImageInfoToJournal(portalSettings, moduleID, tabID, currentUser.UserID, moduleSettings.ModuleToOpenDetails, moduleSettings.ModuleToOpenGroupDetails, 1, path, groupID, PhotoID, galleryID, galleryInfo.Title, true);
                                                }
                                            }
                                            else if (thumbsPath == "wistia")
                                            {
                                                JournalControler.PostVideoInfoToJournal(portalSettings, moduleID, tabID, currentUser.UserID, moduleSettings.ModuleToOpenDetails, moduleSettings.ModuleToOpenGroupDetails, thumbFile, groupID, PhotoID, galleryID, galleryInfo.Title, true);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    //if not allowed in the gallery, upload the file to the profile folder
                                    if (!IsInsideFolder(portalSettings.HomeDirectoryMapPath + "Profiles/Thumbs", portalSettings.HomeDirectoryMapPath + "Profiles/Thumbs/" + albID + userID + fileName))
                                    {
                                        context.Response.Write("ERROR:Invalid parameters");
                                        return;
                                    }
                                    if (!Directory.Exists(portalSettings.HomeDirectoryMapPath + "Profiles/Thumbs"))
                                    {
                                        Directory.CreateDirectory(portalSettings.HomeDirectoryMapPath + "Profiles/Thumbs");
                                    }
                                    // Clashes get the same counter suffix as gallery files, placed
                                    // before the extension of the cleaned name.
                                    while (File.Exists(portalSettings.HomeDirectoryMapPath + "Profiles/Thumbs/" + albID + userID + fileName))
                                    {
                                        fileName = fileNameWithoutExt + i.ToString() + ext;
                                        i++;
                                    }

                                    // The check is repeated because the renaming loop changed the
                                    // name after the first check.
                                    if (!IsInsideFolder(portalSettings.HomeDirectoryMapPath + "Profiles/Thumbs", portalSettings.HomeDirectoryMapPath + "Profiles/Thumbs/" + albID + userID + fileName))
                                    {
                                        context.Response.Write("ERROR:Invalid parameters");
                                        return;
                                    }
                                    file.SaveAs(portalSettings.HomeDirectoryMapPath + "Profiles/Thumbs/" + albID + userID + fileName);
                                }
                            }

                            // Portal-wide news, rotator and gallery caches are cleared for every
                            // upload that gets this far.
                            DataAcess.ClearNewsAndRotatorCacheByPortal(portalSettings.PortalId);
                            CacheController.ClearGalleryCache();

                            //response back to the user
                            if (journalParam == null)
                                context.Response.Write("The file has been uploaded.");
                            else
                            {

                                var s2 = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, Formatting = Newtonsoft.Json.Formatting.None };
                                // Returned journal data is sent as JSON between the markers
                                // "File$s$pa>>>" and "<<<pa$e$File", which the client uses to find
                                // it in the text.
                                context.Response.Write("File$s$pa>>>" + JsonConvert.SerializeObject(journalParam, s2) + "<<<pa$e$File");

                            }
                            return;
                        }
                    }
                    // Reached when the user is anonymous or the posted user ID differs from the
                    // logged-in one.
                    context.Response.Write("ERROR:Invalid user");
                }
                else
                    context.Response.Write("Invaild access");
            }
            catch (Exception ex)
            {
                // Any exception ends here; the trailing "|" closes the message.
                context.Response.Write("ERROR:" + ex.Message + "|");
            }
        }

        /// <summary>
        /// false makes ASP.NET create a new handler for every request, so per-request state such as
        /// mSettings isn't shared.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Both paths are resolved to full paths, so "..\" parts are applied before the comparison;
        /// the match is case-insensitive.
        /// </summary>
        private static bool IsInsideFolder(string folder, string filePath)
        {
            // The root is given exactly one trailing separator so a sibling such as
            // "Profiles\Thumbs2\x.jpg" does not pass as inside "Profiles\Thumbs\".
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(filePath).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }


    }
}
