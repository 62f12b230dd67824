/*
 * Uploads videos to the Vimeo API and downloads video thumbnails, using HttpWebRequest for uploads
 * and WebClient for thumbnails. An upload runs in a fixed order. GenerateUploadTicket POSTs to
 * /me/videos for a ticket holding an upload link and a completion path. UploadFile then PUTs the
 * stream to that link in 1 MB Content-Range chunks. Finally, CompleteUpload sends DELETE to the
 * completion path and reads the new video's Location header. BuildURL and GenerateQueryParams
 * build the API URLs and form bodies, and failures caught inside the request blocks come back as
 * null, false or an empty string.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Web;
using System.Web.Hosting;

namespace LanraVex.Modules.LanraVexGallery.ApiIntegration
{
    public class VimeoAPI
    {
        /// <summary>
        /// Path templates appended to the API base by BuildURL, with {0} and {1} filled by
        /// String.Format. ClipCategories and ClipTags begin with a slot rather than a slash, so the
        /// value put there must supply the leading path.
        /// </summary>
        public static class Endpoints
        {
            public const string Authorize = "/oauth/authorize";
            public const string AccessToken = "/oauth/access_token";
            public const string UploadTicket = "/me/videos";
            public const string Me = "/me";

            public const string Video = "/videos/{0}";
            public const string Categories = "/categories";
            public const string ClipCategories = "{0}/categories";
            public const string ClipTags = "{0}/tags/{1}";
        }

        /// <summary>
        /// Json.NET fills these public fields by matching their snake_case names to the ticket JSON
        /// keys. UploadFile reads only upload_link_secure and complete_uri from it.
        /// </summary>
        public class UploadTicketResponse
        {
            public string uri;
            public string complete_uri;
            public string ticket_id;
            public UserResponse user;
            public string upload_link_secure;
        }

        public class UserResponse
        {
            public string uri;
            public string name;
        }

        /// <summary>
        /// Video metadata read by DownloadVideoThumbnail, where each property is mapped from a
        /// snake_case JSON key through JsonProperty; only ThumbnailUrl is consulted there.
        /// </summary>
        public class ViemeoVideoData
        {
            [JsonProperty("type")]
            public string Type { get; set; }

            [JsonProperty("version")]
            public string Version { get; set; }

            [JsonProperty("provider_name")]
            public string ProviderName { get; set; }

            [JsonProperty("provider_url")]
            public Uri ProviderUrl { get; set; }

            [JsonProperty("title")]
            public string Title { get; set; }

            [JsonProperty("author_name")]
            public string AuthorName { get; set; }

            [JsonProperty("author_url")]
            public Uri AuthorUrl { get; set; }

            [JsonProperty("account_type")]
            public string AccountType { get; set; }

            [JsonProperty("html")]
            public string Html { get; set; }

            [JsonProperty("width")]
            public long Width { get; set; }

            [JsonProperty("height")]
            public long Height { get; set; }

            [JsonProperty("thumbnail_url")]
            public Uri ThumbnailUrl { get; set; }

            [JsonProperty("thumbnail_width")]
            public long ThumbnailWidth { get; set; }

            [JsonProperty("thumbnail_height")]
            public long ThumbnailHeight { get; set; }

            [JsonProperty("thumbnail_url_with_play_button")]
            public Uri ThumbnailUrlWithPlayButton { get; set; }

            [JsonProperty("upload_date")]
            public DateTimeOffset UploadDate { get; set; }

            [JsonProperty("video_id")]
            public long VideoId { get; set; }

            [JsonProperty("uri")]
            public string Uri { get; set; }
        }

        public static string BuildURL(string path, string urlParams)
        {
            return WebServiceUrl.Of("Vimeo", String.Format("https://api.vimeo.com{0}{1}", path, string.IsNullOrEmpty(urlParams) ? string.Empty : "?" + urlParams));
        }

        /// <summary>
        /// Joins URL-encoded key=value pairs with "&amp;" in the dictionary's enumeration order, so
        /// {"a b": "c&amp;d", "type": "streaming"} gives "a+b=c%26d&amp;type=streaming". An empty
        /// dictionary gives an empty string, and a null one throws on the Count check.
        /// </summary>
        public static string GenerateQueryParams(IDictionary<String, String> KeyValues)
        {
            
            if (KeyValues.Count == 0) return string.Empty;
            string retStr = string.Empty;
            foreach (KeyValuePair<string, string> kvp in KeyValues)
            {
                if (!String.IsNullOrEmpty(retStr)) retStr += "&";
                retStr += String.Format("{0}={1}", HttpUtility.UrlEncode(kvp.Key), HttpUtility.UrlEncode(kvp.Value));
            }
            return retStr;
        }

        /// <summary>
        /// POSTs to /me/videos with the token as a Bearer header and returns the deserialized
        /// ticket. If the request, the read or deserialization throws, it returns null, which
        /// UploadFile treats as failure.
        /// </summary>
        public static UploadTicketResponse GenerateUploadTicket(string accessToken)
        {




            HttpWebRequest request = WebRequest.CreateDefault(new Uri(BuildURL(Endpoints.UploadTicket, string.Empty))) as HttpWebRequest;
            // Headers is assigned before Accept and ContentType because assigning a new collection
            // replaces the headers already on the request, which would drop those values if they
            // were set first.
            request.Headers = new WebHeaderCollection
                                  {
                                      { "Authorization", String.Format("Bearer {0}", accessToken)}
                                  };
            request.Method = "POST";
            request.Accept = "application/vnd.vimeo.*+json; version=3.0";
            request.ContentType = "application/x-www-form-urlencoded";
            request.KeepAlive = false;


            UploadTicketResponse jsonResponse = null;
            try
            {

                // The body is form-encoded ("type=streaming"), matching ContentType.
                var parameters = new Dictionary<string, string> { { "type", "streaming" } };
                string urlParams = GenerateQueryParams(parameters);
                byte[] byteArray = Encoding.UTF8.GetBytes(urlParams);

                // ContentLength must equal the encoded body length before the request stream is
                // opened; for "type=streaming" that is 14 bytes.
                request.ContentLength = byteArray.LongLength;
                Stream dataStream = request.GetRequestStream();
                dataStream.Write(byteArray, 0, byteArray.Length);
                dataStream.Close();

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                Stream stream = response.GetResponseStream();
                StreamReader reader = new StreamReader(stream);

                String json = reader.ReadToEnd();
                reader.Close();
                stream.Close();
                response.Close();
                jsonResponse = JsonConvert.DeserializeObject<UploadTicketResponse>(json);



            }
            catch
            {
                return null;
            }
            return jsonResponse;
        }


        public static bool VerifyUpload(string uploadURL)
        {

            HttpStatusCode uploadState = HttpStatusCode.Unused;
            HttpWebRequest request = WebRequest.CreateDefault(new Uri(uploadURL)) as HttpWebRequest;

            request.Method = "PUT";
            request.Accept = "application/vnd.vimeo.*+json; version=3.0";
            request.Headers = new WebHeaderCollection
                                  {
                                      { "Content-Range", "bytes */*"}
                                  };

            request.ContentLength = 0;
            request.KeepAlive = false;

            HttpWebResponse response = null;
            try
            {
                response = request.GetResponse() as HttpWebResponse;

            }
            catch (WebException wex)
            {
                response = wex.Response as HttpWebResponse;
            }
            uploadState = response.StatusCode;

            Stream stream = response.GetResponseStream();
            StreamReader reader = new StreamReader(stream);
            reader.ReadToEnd();
            reader.Close();
            stream.Close();
            response.Close();

            return uploadState == HttpStatusCode.OK || uploadState == (HttpStatusCode)308;



        }


        /// <summary>
        /// Sends DELETE with the Bearer token to the ticket's completion path, which goes through
        /// BuildURL and so must start with "/". The Location header is copied into uploadedVideoUrl
        /// whenever a response arrives, even if the status is not 201. Any exception returns false
        /// and leaves uploadedVideoUrl unchanged.
        /// </summary>
        public static bool CompleteUpload(string completeUri, ref string uploadedVideoUrl, string accesToken)
        {


            string uri = BuildURL(completeUri, string.Empty);

            HttpWebRequest request = WebRequest.CreateDefault(new Uri(uri)) as HttpWebRequest;
            request.Headers = new WebHeaderCollection
                                  {
                                      { "Authorization", String.Format("Bearer {0}", accesToken)}
                                  };
            request.Method = "DELETE";
            request.Accept = "application/vnd.vimeo.*+json; version=3.0";
            request.KeepAlive = false;

            // This starting value is never reported as success, because only a 201 read from the
            // response makes the result true.
            HttpStatusCode uploadState = HttpStatusCode.OK;

            try
            {
                HttpWebResponse response = request.GetResponse() as HttpWebResponse;
                uploadState = response.StatusCode;
                uploadedVideoUrl = response.Headers["Location"];
                Stream stream = response.GetResponseStream();
                StreamReader reader = new StreamReader(stream);
                reader.ReadToEnd();
                reader.Close();
                stream.Close();
                response.Close();
            }
            catch
            {
                return false;
            }

            return uploadState == HttpStatusCode.Created;
        }

        /// <summary>
        /// Reads fileSize bytes from inputStream and sends each chunk as a PUT to the ticket's
        /// upload link, then returns CompleteUpload's result. The ranges come from fileSize, not
        /// from the stream, so fileSize must match the bytes left to read. An exception or any
        /// chunk status other than 200 stops the upload and returns false.
        /// </summary>
        public static bool UploadFile(string accesToken, Stream inputStream, long fileSize, ref string uploadedVideoUrl)
        {

            UploadTicketResponse ticket = GenerateUploadTicket(accesToken);

            if (ticket == null) return false;

            string uploadURL = ticket.upload_link_secure;

            string completeUri = ticket.complete_uri;

            long chunkSize = 1048576; //// 1MB - 1048576

            // One buffer is reused for every chunk, so at most chunkSize bytes are held at once.
            byte[] buffer = new byte[chunkSize];

            long bytesSent = 0;

            long bytesToSend;

            do
            {

                // bytesToSend is the exclusive end of this chunk. With fileSize 2,500,000 the
                // ranges are 0-1048575, then 1048576-2097151, then 2097152-2499999. The last chunk
                // reads 402,848 bytes, and the loop breaks after it.
                bytesToSend = Math.Min(bytesSent + chunkSize, fileSize);
                long bytesToRead = bytesToSend - bytesSent;



                HttpWebRequest request = WebRequest.CreateDefault(new Uri(uploadURL)) as HttpWebRequest;
                request.Method = "PUT";
                request.Accept = "application/vnd.vimeo.*+json; version=3.0";
                request.ContentType = "application/octet-stream";
                request.Headers = new WebHeaderCollection
                                      {
                                          { "Content-Range", String.Format("bytes {0}-{1}/{2}", bytesSent, bytesToSend - 1, fileSize)}
                                      };
                request.KeepAlive = false;
                try
                {
                    // Stream.Read may return fewer bytes than requested, so reading repeats until
                    // the chunk is full or Read returns 0. The int casts cannot overflow because
                    // bytesToRead is at most chunkSize.
                    long bytesInBuffer = inputStream.Read(buffer, 0, (int)bytesToRead);
                    int bytesRead;
                    while (bytesInBuffer < bytesToRead && (bytesRead = inputStream.Read(buffer, (int)bytesInBuffer, (int)(bytesToRead - bytesInBuffer))) > 0)
                    {
                        bytesInBuffer += bytesRead;
                    }

                    request.ContentLength = bytesInBuffer;
                    Stream dataStream = request.GetRequestStream();
                    dataStream.Write(buffer, 0, (int)bytesInBuffer);
                    dataStream.Close();

                    HttpWebResponse response = request.GetResponse() as HttpWebResponse;

                    HttpStatusCode chunkResult = response.StatusCode;

                    // Error statuses throw into the catch below, so this check rejects any
                    // remaining status other than 200.
                    if (chunkResult != HttpStatusCode.OK) return false;

                    Stream stream = response.GetResponseStream();
                    StreamReader reader = new StreamReader(stream);
                    reader.ReadToEnd();
                    reader.Close();
                    stream.Close();
                    response.Close();

                    // Advances by the requested byte count. The reads above fill the buffer, so
                    // this matches what was sent unless the stream ends early.
                    bytesSent += bytesToRead;
                    if (bytesToSend >= fileSize) break;
                }
                catch
                {
                    // The input stream is closed here and after a completed loop, so callers
                    // cannot reuse it afterwards.
                    inputStream.Close();
                    return false;
                }
            } while (true);

            inputStream.Close();



            return CompleteUpload(completeUri, ref uploadedVideoUrl, accesToken);
        }



        /// <summary>
        /// Fetches the video's JSON metadata and, when it has a thumbnail URL, saves that image
        /// into the mapped folder, returning the relative folder plus file name. If the first
        /// response has no thumbnail, the request is repeated once with a SocialOptiPortalAlias
        /// header set to defaultPortalAlias. It returns "" when neither response has a thumbnail or
        /// when anything throws.
        /// </summary>
        public static string DownloadVideoThumbnail(string folderToSaveThumbnailRelativePath, ref string thumbailFileName, string vimeoVideoId,bool checkForDefault,string defaultPortalAlias) 
        {
            string videoUlr = WebServiceUrl.Of("Vimeo", "https://api.vimeo.com/videos/" + vimeoVideoId);

            try
            {
                try
                {
                    // ServicePointManager.SecurityProtocol is process-wide, so this limits every
                    // later connection in the process to TLS 1.2; a failure to set it is ignored.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                }
                catch
                {
                   
                }
               
                using (var webClient = new WebClient())
                {

                    webClient.Proxy = null;

                    webClient.UseDefaultCredentials = true;

                    var videoJsonData = webClient.DownloadString(videoUlr);

                    VimeoAPI.ViemeoVideoData videoData = JSONHelper.Deserialize<VimeoAPI.ViemeoVideoData>(videoJsonData);


                    if (videoData != null && videoData.ThumbnailUrl != null && !String.IsNullOrEmpty(videoData.ThumbnailUrl.AbsoluteUri))
                    {
                        WebClient vimeoAPILargeImgDownClient = new WebClient();

                        thumbailFileName = vimeoVideoId + ".jpg";

                        // The ref parameter is overwritten with the name GetAvailableFilename
                        // returns before the download starts, so the caller sees the new name even
                        // if the download then throws and "" is returned.
                        thumbailFileName = Common.FileManagment.GetAvailableFilename(thumbailFileName, HostingEnvironment.MapPath(folderToSaveThumbnailRelativePath));

                        var newFile = HostingEnvironment.MapPath(folderToSaveThumbnailRelativePath) + thumbailFileName;

                        // Replacing "_960.jpg" with ".jpg" turns ".../123_960.jpg" into
                        // ".../123.jpg", and URLs without that suffix are used unchanged. The file
                        // name is appended to the mapped path without adding a separator.
                        vimeoAPILargeImgDownClient.DownloadFile(videoData.ThumbnailUrl.AbsoluteUri.Replace("_960.jpg", ".jpg"),
                                                                newFile);
                        vimeoAPILargeImgDownClient.Dispose();

                    }
                    else
                    {


                        // The header is added to the same WebClient, so the retry differs from the
                        // first request only by this header.
                        webClient.Headers.Add("SocialOptiPortalAlias", defaultPortalAlias);

                        videoJsonData = webClient.DownloadString(videoUlr);

                        videoData = JSONHelper.Deserialize<VimeoAPI.ViemeoVideoData>(videoJsonData);


                        if (videoData != null && videoData.ThumbnailUrl != null && !String.IsNullOrEmpty(videoData.ThumbnailUrl.AbsoluteUri))
                        {
                            WebClient vimeoAPILargeImgDownClient = new WebClient();

                            thumbailFileName = vimeoVideoId + ".jpg";

                            thumbailFileName = Common.FileManagment.GetAvailableFilename(thumbailFileName, HostingEnvironment.MapPath(folderToSaveThumbnailRelativePath));

                            var newFile = HostingEnvironment.MapPath(folderToSaveThumbnailRelativePath) + thumbailFileName;

                            vimeoAPILargeImgDownClient.DownloadFile(videoData.ThumbnailUrl.AbsoluteUri.Replace("_960.jpg", ".jpg"),
                                                                    newFile);
                            vimeoAPILargeImgDownClient.Dispose();

                        }
                        else
                        {
                            return "";
                        }

                    }

                }
            }
            catch
            {
                return "";
            }

            // Plain concatenation, so folderToSaveThumbnailRelativePath needs a trailing slash to
            // match the path the file was written to.
            return folderToSaveThumbnailRelativePath + thumbailFileName;
        }

    }
}
