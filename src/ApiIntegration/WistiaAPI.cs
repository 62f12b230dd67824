/*
 * Fetches a Wistia video's oEmbed JSON by its hashed id, reads the thumbnail URL from it, and
 * downloads that image into a site folder. It returns the image's relative path, or an empty
 * string when nothing is saved. The target file name is fixed before the request and passed back
 * through the ref parameter, so callers receive it even when nothing is saved.
 */
using System;
using System.IO;
using System.Web;
using System.Xml.Serialization;
using System.Web.UI;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Security;
using DotNetNuke.Services;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Security.Roles;
using System.Net;
using System.IO.Compression;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Data.SqlClient;
using DotNetNuke.Services.Localization;
using System.Web.Hosting;

namespace LanraVex.Modules.LanraVexGallery.ApiIntegration
{
    public class WistiaAPI
    {
        public static string DownloadVideoThumbnail(string folderToSaveThumbnailRelativePath, ref string thumbailFileName, string hashedId, bool checkForDefault)
        {
            // This is a process-wide ServicePointManager setting, so it affects every later
            // request in the application, not only this one.
            ServicePointManager.Expect100Continue = false;
            Uri requestUri = new Uri(WebServiceUrl.Of("Wistia", "http://fast.wistia.net/oembed?url=http://home.wistia.com/medias/" + hashedId), UriKind.Absolute);


            HttpWebRequest hwr = (HttpWebRequest)WebRequest.Create(requestUri);
            hwr.Method = "GET";
            hwr.Expect = string.Empty;
            hwr.Credentials = CredentialCache.DefaultCredentials;
            // Headers are cleared before ContentType and Accept are set, so those two survive on
            // the request.
            hwr.Headers.Clear();
            hwr.ContentType = "application/x-www-form-urlencoded";

            hwr.Accept = "application/json, text/javascript";

            thumbailFileName = hashedId + ".jpg";
            // The relative folder is joined to the file name by plain concatenation here and
            // below, so it must end with a path separator.
            thumbailFileName = Common.FileManagment.GetAvailableFilename(thumbailFileName, HostingEnvironment.MapPath(folderToSaveThumbnailRelativePath));

            try
            {
                using (WebResponse response = hwr.GetResponse())
                {
                    Stream resStream = response.GetResponseStream();

                    StreamReader readStream = new StreamReader(resStream);

                    string resultFormJson = readStream.ReadToEnd();

                    WistiaMediaInfo wistiaInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<WistiaMediaInfo>(resultFormJson);
                    // With checkForDefault set, a reported thumbnail width of exactly 100 ends the
                    // call with an empty string before any download.
                    if(checkForDefault && wistiaInfo.thumbnail_width == 100)
                    {
                        return "";
                    }

                    WebClient webClient = new WebClient();
                    string serverlocation = HostingEnvironment.MapPath(folderToSaveThumbnailRelativePath) + thumbailFileName;
                    webClient.DownloadFile(wistiaInfo.thumbnail_url, serverlocation);
                    webClient.Dispose();
                }

            }
            catch (Exception exc)
            {
                DataAcess.LogException(exc, "DownloadWistiaThumbail", 1, new PortalSettings());
                return "";
            }


            return folderToSaveThumbnailRelativePath + thumbailFileName;
        }
    }
}
