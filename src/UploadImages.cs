/*
 * HTTP handler that stores an uploaded image for a signed-in user in the portal's Thumbs folder
 * under a randomized name. It reads the file from the Filedata form field and two values, x and y,
 * which are prefixed to the saved name, and creates the Thumbs folder on first use. The file is
 * written only for jpg, jpeg, gif, png or bmp extensions. The handler answers with a short JSON
 * status string sent as text/plain.
 */
using System;
using System.Linq;
using System.Web;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using System.IO;

namespace LanraVex.Modules.LanraVexGallery
{
    public class UploadImages: IHttpHandler
    {
        #region "Events"
        public void ProcessRequest(System.Web.HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            // An Expires of -1 marks the response as already expired, so clients do not serve it
            // from cache.
            context.Response.Expires = -1;
            try
            {
                PortalSettings objPS = (PortalSettings)context.Items[ "PortalSettings" ];
                if (objPS != null)
                {
                    //Load User 
                    UserInfo objUser = (UserInfo)context.Items[ "UserInfo" ];
                    // A UserID of -1 denotes an anonymous user, so only signed-in users get past
                    // this check.
                    if ((objUser != null) && objUser.UserID != -1)
                    {
                        HttpPostedFile file = context.Request.Files[ "Filedata" ];
                        string x = context.Request[ "x" ];
                        string y = context.Request[ "y" ];
                        string filesuffix = context.Request[ "_createnewfilename" ];
                        // A non-numeric x or y makes Convert throw, and the catch turns that into
                        // the error response; a missing value converts to 0 instead.
                        int intX = Convert.ToInt32(x), intY = Convert.ToInt32(y);
                        string strFilename = file.FileName;
                        // Some browsers send the full client path, and keeping the text after the
                        // last backslash reduces C:\pics\a.jpg to a.jpg.
                        if ( strFilename.Contains( @"\" ) )
                        {
                            strFilename = strFilename.Substring( strFilename.LastIndexOf( @"\" ) + 1 );
                        }
                        if (!Directory.Exists(objPS.HomeDirectoryMapPath + "Thumbs"))
                        {
                            Directory.CreateDirectory(objPS.HomeDirectoryMapPath + "Thumbs");
                        }
                        string strDestFolderPath = objPS.HomeDirectoryMapPath + "Thumbs";
                        strFilename = StringHelpers.CleanFileName(strFilename );
                        // The first generator is seeded from a new Guid's hash and in turn seeds
                        // the second. The second is advanced a varying number of times before
                        // drawing a five-digit suffix from 10000 to 99998.
                        Random myrandom = new Random(Guid.NewGuid().GetHashCode());
                        Random mysecondRandom = new Random(myrandom.Next());

                        for (int i = 1; i < myrandom.Next(30); i++)
                        {
                            mysecondRandom.Next(10000, 99999);
                        }
                        string strrandom = (mysecondRandom.Next(10000, 99999)).ToString();
                        string strBaseFilename = strFilename;
                        // The suffix goes before the last dot: a.jpg with 48213 becomes
                        // a48213.jpg, saved as 1020a48213.jpg when x=10 and y=20. A name without a
                        // dot makes LastIndexOf return -1, so Insert throws and the error response
                        // is sent.
                        strFilename = strFilename.Insert(strFilename.LastIndexOf('.'), strrandom);
                        // On a collision a new suffix is drawn and applied to the base name again,
                        // repeating until the prefixed path is free.
                        while (File.Exists(strDestFolderPath + "/" + x.ToString() + y.ToString() + strFilename))
                        {
                            strrandom = (mysecondRandom.Next(10000, 99999)).ToString();
                            strFilename = strBaseFilename.Insert(strBaseFilename.LastIndexOf('.'), strrandom);
                        }

                        string extension = System.IO.Path.GetExtension(strFilename);
                        if (extension.ToLower() == ".jpg" || extension.ToLower() == ".gif" || extension.ToLower() == ".jpeg" || extension.ToLower() == ".png" || extension.ToLower() == ".bmp")
                        {
                            file.SaveAs(strDestFolderPath + "/" + x.ToString() + y.ToString() + strFilename);
                        }
                        context.Response.Write("{\"status\":\"1\",\"message\":\"upload_thumb_success\"}");
                    }
                }
                else
                {
                    context.Response.Write("{\"status\":\"0\",\"message\":\"Error:Unable to upload files\"}");
                }
            }
            catch (Exception)
            {
                    context.Response.Write("{\"status\":\"0\",\"message\":\"Error:Unable to upload files\"}");
            }
        }
        #endregion
        public bool IsReusable
        {
            get { return false; }
        }
    }
}
