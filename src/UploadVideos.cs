/*
 * HTTP handler that stores a posted image file for a signed-in user in the LanraVexGallery folder
 * under the portal home directory and answers in plain text. It reads portal settings and the user
 * from the request items, cleans the file name, inserts a random five-digit number before the
 * extension and prefixes the gallery and picture ids from the form. Any failure ends in an error
 * message.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.IO;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Portals;

namespace LanraVex.Modules.LanraVexGallery
{
    public class UploadVideos : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            // Expires of -1 minutes marks the response as already expired, so clients do not reuse
            // a cached reply.
            context.Response.Expires = -1;

            try
            {

                PortalSettings _portalSettings = (PortalSettings)context.Items["PortalSettings"];

                if (_portalSettings == null)
                {
                    context.Response.Write("Error uploading video!");
                }
                else
                {
                    UserInfo _userInfo = (UserInfo)context.Items["UserInfo"];

                    if (_userInfo != null)
                    {

                        

                        // A user id of -1 means nobody is signed in; then, as for a null user, the
                        // response body stays empty.
                        if (_userInfo.UserID != -1)
                        {


                            HttpPostedFile fileUpload = context.Request.Files["fileUpload"];

                            string galleryid = context.Request["posStripRight"];
                            string pictureid = context.Request["posStripLeft"];

                            // The parsed ids are not used later; a non-numeric value throws here
                            // and becomes the error reply, while the raw strings prefix the file
                            // name. A missing value parses to 0 and adds nothing to the name.
                            int gallid = Convert.ToInt32(galleryid);
                            int picid = Convert.ToInt32(pictureid);

                            string filename = fileUpload.FileName;

                            try
                            {


                                if (!Directory.Exists(_portalSettings.HomeDirectoryMapPath + "/LanraVexGallery/"))
                                {
                                    Directory.CreateDirectory(_portalSettings.HomeDirectoryMapPath + "/LanraVexGallery/");
                                }

                                string title = filename.Replace(" ", "");
                                // Example: "My Photo(1).JPG" loses its spaces, then every
                                // character other than letters, digits, spaces and dots becomes an
                                // underscore, giving "MyPhoto_1_.JPG".
                                title = System.Text.RegularExpressions.Regex.Replace(title, "[^A-Za-z0-9 .]", "_");

                                Random rndSeed, rnd;

                                rndSeed = new Random(Guid.NewGuid().GetHashCode());
                                rnd = new Random(rndSeed.Next());

                                for (int i = 1; i < rndSeed.Next(30); i++)
                                {
                                    rnd.Next(10000, 99999);
                                }

                                string randomNumber = rnd.Next(10000, 99999).ToString();

                                string baseTitle = title;
                                // With 12345 drawn, "MyPhoto_1_.JPG" becomes
                                // "MyPhoto_1_12345.JPG"; a name without a dot makes LastIndexOf
                                // return -1, Insert throws and the caller gets the error reply.
                                title = title.Insert(title.LastIndexOf('.'), randomNumber);
                                // Redraws from the base name until the full path names no existing
                                // file; gallery 7 and picture 3 give "73MyPhoto_1_12345.JPG".
                                while (File.Exists(_portalSettings.HomeDirectoryMapPath + "/LanraVexGallery/" + galleryid + pictureid + title))
                                {
                                    randomNumber = rnd.Next(10000, 99999).ToString();
                                    title = baseTitle.Insert(baseTitle.LastIndexOf('.'), randomNumber);
                                }
                                string extensionFile = Path.GetExtension(title);

                                // Only these image extensions, compared in lower case, are saved;
                                // other files are skipped without an error.
                                if ((extensionFile.ToLower() == ".jpg") || (extensionFile.ToLower() == ".jpeg") || (extensionFile.ToLower() == ".png") || (extensionFile.ToLower() == ".gif") || (extensionFile.ToLower() == ".bmp"))
                                {

                                    fileUpload.SaveAs(_portalSettings.HomeDirectoryMapPath + "/LanraVexGallery/" + galleryid + pictureid + title);

                                }


                            }

                            catch
                            {
                                // Rethrowing hands any failure to the outer catch, which writes
                                // the error text.
                                throw;
                            }

                            // Written whenever the inner block finished, whether or not the
                            // extension check let the file be saved.
                            context.Response.Write("Video successfully uploaded!");



                        }
                        
                        
                    }
                }
            }

            catch
            {
                context.Response.Write("Error uploading video!");
            }
            
        }


        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
