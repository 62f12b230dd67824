/*
 * Returns, as plain text, the markup for showing one gallery media item full page. ProcessRequest
 * checks the PictureID and mid request values and the PortalSettings and UserInfo that must
 * already be in HttpContext.Items. It then picks a locale and loads the item through
 * PortfolioProController. When isajax=1 it builds a complete HTML block; otherwise it builds text
 * made of the media source, "&&", caption HTML and "&&". Every outcome, including check messages
 * and caught exceptions, ends up in the rendered field, which the finally block writes to the
 * response.
 */
using System;
using System.Text;
using System.Web;
using System.Xml.Serialization;
using Newtonsoft.Json;
using DotNetNuke.Entities.Portals;
using System.Xml.Linq;


namespace LanraVex.Modules.LanraVexGallery.Services
{
    public class PortfolioProLoadFullPageMedia : IHttpHandler
    {

        /// <summary>
        /// Per-request values filled in by ProcessRequest and never reset.
        /// </summary>
        private int PictureID;
        private int ModuleId;
        private bool isAJAXCall;
        PortalSettings _portalSettings;
        DotNetNuke.Entities.Users.UserInfo objUserInfo;
        /// <summary>
        /// Response body. It starts empty and holds whatever the last branch or error handler
        /// assigned.
        /// </summary>
        private string rendered = string.Empty;


        /// <summary>
        /// Builds a thumbnail path under the portal home directory. For example, HomeDirectory
        /// "/Portals/0/", ModuleId 5, PictureID 12 and viewerThumb "_t.jpg" give
        /// "/Portals/0/SocialGallery/5/12_t.jpg". viewerThumb is appended with no separator, so it
        /// carries its own suffix and extension.
        /// </summary>
        public static string GetThumbPath(PortalSettings portalSettings, int ModuleId, int PictureID, string viewerThumb)
        {
            return portalSettings.HomeDirectory.ToString() + @"SocialGallery/" + ModuleId.ToString() + @"/" + PictureID.ToString() + viewerThumb;

        }


        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            context.Response.ContentEncoding = UTF8Encoding.UTF8;
            try
            {
                // Each failed check sets a short message and returns. The return still passes
                // through finally, so that message becomes the response body.
                if (!Int32.TryParse(context.Request["PictureID"], out PictureID))
                {
                    rendered = "no picture id";
                    return;
                }


                _portalSettings = (PortalSettings)context.Items["PortalSettings"];
                if (_portalSettings == null)
                {
                    rendered = "no portal settings";
                    return;
                }

                objUserInfo = (DotNetNuke.Entities.Users.UserInfo)context.Items["UserInfo"];
                if (objUserInfo == null)
                {
                    rendered = "no user info";
                    return;
                }



                // Only the exact value "1" selects AJAX output; any other value, or none, gives
                // the "&&"-delimited text format.
                if (context.Request["isajax"] != null && context.Request["isajax"].ToString() == "1")
                {
                    isAJAXCall = true;
                }

                string sModId;

                if (!string.IsNullOrEmpty(context.Request["mid"]))
                {
                    sModId = context.Request["mid"].ToString();
                    // Strips a "mid" prefix, so that both "mid412" and "412" parse to 412.
                    sModId = sModId.Replace("mid" , "");
                    if (!Int32.TryParse(sModId, out ModuleId))
                    {
                        rendered = "no module id";
                        return;
                    }
                }
                else
                {
                    rendered = "no module id";
                    return;
                }


                string locale = string.Empty;
                PortfolioProController ctlRead = new PortfolioProController();
                // A locale is set only when the portal has more than one active language and the
                // page locale differs from the portal default; otherwise locale stays empty.
                if (DotNetNuke.Services.Localization.Localization.ActiveLanguagesByPortalID(_portalSettings.PortalId) > 1)
                {
                    var localeInfo = DotNetNuke.Services.Localization.Localization.GetPageLocale(_portalSettings);
                    if (localeInfo != null)
                    {
                        if (localeInfo.Name != _portalSettings.DefaultLanguage)
                        {
                            locale = localeInfo.Name;
                        }
                    }

                }
                else
                {
                    locale = "";
                }

                GalleryMedia resizedWork = ctlRead.LoadSingleMediaWithInfo(PictureID, locale);

                // Text fields are HTML-encoded once and reused in both output formats. The Trim
                // checks below leave out the h3, h4 or p element for any field that is blank or
                // only whitespace.
                string htmlTitle = HttpUtility.HtmlEncode(resizedWork.Title);
                string htmlSubtitle = HttpUtility.HtmlEncode(resizedWork.Subtitle);
                string htmlDescription = HttpUtility.HtmlEncode(resizedWork.Description);

                if (isAJAXCall)
                {

                    // MediaType "V" is rendered as an iframe that uses FileName as its address;
                    // every other type is treated as an image.
                    if (resizedWork.MediaType == "V")
                    {
                    
                        rendered = "<div><iframe class='cpdxportfolioiframe' src=\"" + HttpUtility.HtmlAttributeEncode(resizedWork.FileName) + "\" allow=\"autoplay; fullscreen; picture-in-picture; clipboard-write\" style=\"height:100%;width:100%; aspect-ratio: 16 / 9;\" frameborder=\"0\" allowfullscreen></iframe><div class='cpdxbottomleft'>" + htmlTitle + " </div><div class='cpdxbottomright'>" + (string.IsNullOrEmpty(resizedWork.Title.Trim()) ? "" : "<h3><a href='#'>" + htmlTitle + "</a></h3>") + (string.IsNullOrEmpty(resizedWork.Subtitle.Trim()) ? "" : "<h4><a href='#'>" + htmlSubtitle + "</a></h4>") + (string.IsNullOrEmpty(resizedWork.Description.Trim()) ? "" : "<p><a href='#'>" + htmlDescription + "</a></p>") + "<p><a href='#' class='portfolioprocancel portfolioproactionbutton'><span>X</span></a></p></div></div>";
                    }
                    else
                    {
                        if (System.Web.HttpContext.Current.Request.Url.Scheme != "http")
                        {
                            resizedWork.FileName = resizedWork.FileName.Replace("~/",
                                System.Web.HttpContext.Current.Request.Url.Scheme + "://");
                        }

                        rendered = "<div><img style='' src=\"" + HttpUtility.HtmlAttributeEncode(resizedWork.FileName) + "\" alt='fotigo-normal-screen' /><div class='cpdxbottomright'>" + (string.IsNullOrEmpty(resizedWork.Title.Trim()) ? "" : "<h3><a href='#'>" + htmlTitle + "</a></h3>") + (string.IsNullOrEmpty(resizedWork.Subtitle.Trim()) ? "" : "<h4><a href='#'>" + htmlSubtitle + "</a></h4>") + (string.IsNullOrEmpty(resizedWork.Description.Trim()) ? "" : "<p><a href='#'>" + htmlDescription + "</a></p>") + "<p><a href='#' class='portfolioprocancel portfolioproactionbutton'><span>X</span></a> <a href='#' class='portfolioprozoomout portfolioproactionbutton'><span><</span></a> <a href='#' class='portfolioprozoomin portfolioproactionbutton'><span>></span></a></p></div></div>";
                    }
                }
                else
                {

                    rendered = "";
                    if (resizedWork.MediaType == "V")
                    {
                        rendered = rendered + "<iframe class='cpdxportfolioiframe' src=\"" + HttpUtility.HtmlAttributeEncode(resizedWork.FileName) + "\" allow=\"autoplay; fullscreen; picture-in-picture; clipboard-write\" style=\"height:100%;width:100%; aspect-ratio: 16 / 9;\" frameborder=\"0\" allowfullscreen></iframe>";
                    }
                    else
                    {
                        if (System.Web.HttpContext.Current.Request.Url.Scheme != "http")
                        {
                            rendered += resizedWork.FileName.Replace("~/",
                                System.Web.HttpContext.Current.Request.Url.Scheme + "://");
                        }
                        else
                        {
                            rendered += resizedWork.FileName;
                        }
                    }

                    rendered += "&&" + (string.IsNullOrEmpty(resizedWork.Title.Trim()) ? "" : "<h3><a href='#'>" + htmlTitle + "</a></h3>") + (string.IsNullOrEmpty(resizedWork.Subtitle.Trim()) ? "" : "<h4><a href='#'>" + htmlSubtitle + "</a></h4>") + (string.IsNullOrEmpty(resizedWork.Description.Trim()) ? "" : "<p><a href='#'>" + htmlDescription + "</a></p>") + "&&";

                }

            }
            catch (Exception ex)
            {
                // The exception message is JSON-serialized, so it appears quoted and escaped after
                // the "Error : " prefix.
                rendered = "Error : " + JsonConvert.SerializeObject(ex.Message) + " ";
            }
            finally
            {
            context.Response.Write(rendered);
            }
            // Reached only when the try block runs to its end or an exception is caught. The early
            // returns above write their message in finally but skip End and Close.
            context.Response.End();
            context.Response.Close();
        }

        /// <summary>
        /// false makes ASP.NET create a new handler for each request, which the per-request
        /// instance fields depend on.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
