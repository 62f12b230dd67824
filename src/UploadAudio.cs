using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;

namespace LanraVex.Modules.LanraVexGallery
{
    public class UploadAudio : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {

            context.Response.ContentType = "text/html";
			// Keeps the reply from being cached.
			context.Response.Expires = -1;

			try
			{

			DotNetNuke.Entities.Portals.PortalSettings _portalSettings = (DotNetNuke.Entities.Portals.PortalSettings)context.Items["PortalSettings"];

			if (_portalSettings != null)
			{

				// get the current user information
				DotNetNuke.Entities.Users.UserInfo userInfo = (DotNetNuke.Entities.Users.UserInfo)context.Items["UserInfo"];
				// A null or anonymous user (-1) gets an empty response body.
				if (userInfo != null && userInfo.UserID != -1)
				{

						// pull file - there should only be 1 file submitted per request.
						HttpPostedFile PostedFile = context.Request.Files["file"];

								string catid				= context.Request["mw"];
								string fileid				= context.Request["saveas"];

								// make sure both ids are numbers.
								Convert.ToInt32(catid);
								Convert.ToInt32(fileid);

								string filename = PostedFile.FileName;

								try
								{

									// check that folders exist.
									if(!System.IO.Directory.Exists(_portalSettings.HomeDirectoryMapPath + "audio")){
										System.IO.Directory.CreateDirectory(_portalSettings.HomeDirectoryMapPath + "audio");
									}

									filename = filename.Replace("C:\\", "").Replace("c:\\", "");

									//Remove the unwanted punctuation.
									filename = System.Text.RegularExpressions.Regex.Replace(filename, @"[&'!â#,+=\[\]()$~%\:*?<>{}]", "");

										Random ran1;
										Random ran2;
										int ii;
										string SaveSeed;
										string FileExtension;
										DateTime dt;

										dt = DateTime.Now;
										ran1 = new Random(Guid.NewGuid().GetHashCode());
										ran2 = new Random(ran1.Next());

                                        // Discards a varying number of draws from ran2. The bound
                                        // is redrawn on every pass.
                                        for(ii = 1; ii < ran1.Next(30);ii++){
                                        ran2.Next(10000,99999);
                                        }

                                        SaveSeed = ran2.Next(10000,99999).ToString();

                                        //Inject that random number into the filename at the very last period.
										string baseFilename = filename;
										// Inserts the seed before the last period, so "song.mp3"
										// with seed 12345 becomes "song12345.mp3". A name with no
										// period throws here and the reply is "0|".
										filename = filename.Insert( filename.LastIndexOf('.'),SaveSeed);
										// Redraws the seed until the name is free. The file name
										// is prefixed by catid and fileid, so catid 3 and fileid 7
										// give "37song12345.mp3".
										while (System.IO.File.Exists(_portalSettings.HomeDirectoryMapPath + "audio" + "/" + catid.ToString() + fileid.ToString() + filename))
										{
											SaveSeed = ran2.Next(10000,99999).ToString();
											filename = baseFilename.Insert( baseFilename.LastIndexOf('.'),SaveSeed);
										}

										//Then get the extension of the file.
										FileExtension = System.IO.Path.GetExtension(filename);

									// and test to make sure that the file extension is actually alowed.
									if (FileExtension.ToLower() == ".mp3")
									{
										// Only .mp3 is written, and the reply below is the same
										// either way.
										PostedFile.SaveAs (_portalSettings.HomeDirectoryMapPath + "audio" + "/" + catid.ToString() + fileid.ToString() + filename);
									}

								}
								catch
								{
									throw;
								}

							// return success
							context.Response.Write("1|done");

				}
			}
			else
			{
				// no portal setting available
					context.Response.Write("0|");
			}

			}
			catch
			{
					context.Response.Write("0|");

				return;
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
