/*
 * Builds an image sitemap as XML for one gallery module and streams it to the HTTP response.
 * ProcessRequest reads three integer request values (portal, module, tab), takes portal settings
 * and the current user from the request's context items, loads the module's gallery settings from
 * cache and then its media. It writes the document through one XmlTextWriter in a fixed order:
 * WriteFeedHeader opens the root element, url entries follow, and WriteFeedFooter closes the root.
 * Depending on the display mode, each image gets its own url entry pointing at its own page, or
 * all images share one url entry for the tab. The helpers log failures with the portal settings
 * field, so ProcessRequest sets that field before any of them runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Text;
using System.Data.SqlClient;
using DotNetNuke.Common.Utilities;
using Newtonsoft.Json;
using System.Xml;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Tabs;
using ImageProcessor;
using DotNetNuke.Security;
using DotNetNuke.Security.Roles;
using DotNetNuke.Entities.Users;
using LanraVex.Modules.LanraVexGallery;
using LanraVex.Modules.LanraVexGallery.Services;
using da9ppXZmLtJx6BPDX4;
using CJSUD5kV1lPxc1ZDAx;

namespace LanraVex.Modules.LanraVexGallery.Services
{
    #region .: Sitemap :.

    /// <summary>
    /// Provides a standard Hypertext transfer protocol (HTTP) handler that generates a Google compliant image Sitemap XML document from the media of a gallery module.
    /// </summary>
    /// <seealso href="http://www.sitemaps.org/index.php" target="_blank">Google Compliant Sitemaps Organization Site</seealso>
    /// <seealso href="http://www.sitemaps.org/protocol.php" target="_blank">Google Compliant Sitemap Protocol</seealso>
    /// <seealso cref="IHttpHandler" />
    public class ImageSitemap : IHttpHandler
    {

        #region .: Private Members:.

        private UserPremissionClass _ImageUpper;
        /// <summary>
        /// Set by ProcessRequest from the request's context items and passed to every exception log
        /// call in the helpers.
        /// </summary>
        private DotNetNuke.Entities.Portals.PortalSettings _objPortalSettings;
        private DotNetNuke.Entities.Users.UserInfo _userInfo;
        private CommentsDataDB _commentController;
        private string _feedTitle;
        /// <summary>
        /// Receives a message when no user is found or when ProcessRequest catches an exception; it
        /// starts out empty.
        /// </summary>
        private string _errorResult;
        /// <summary>
        /// Stored only after every request value and context item has passed its check.
        /// </summary>
        private HttpContext _context;
        /// <summary>
        /// This field and the next two are filled by Int32.TryParse in ProcessRequest, so they hold
        /// request-specific values for the handler instance.
        /// </summary>
        private int _moduleId;
        private int _portalId;
        private int _tabId;
        private string _statusText;
        #endregion


        #region .: Instance Constructor :.
        public ImageSitemap()
        {
            d7Uv8w78EMAEsvh6jN.C8GpwD7zasiMs();
            this._ImageUpper = new UserPremissionClass();
            this._commentController = new CommentsDataDB();
            // These strings start out empty, so they are never null even when a request returns
            // early.
            this._feedTitle = string.Empty;
            this._errorResult = string.Empty;
            this._statusText = string.Empty;
        }
        #endregion

        #region .: Full XML Html XmlData Node :.

        /// <summary>
        /// Writes the start of the document and the root element.
        /// </summary>

        private XmlTextWriter WriteFeedHeader(XmlTextWriter Writer)
        {
            // The root element is left open here and only closed by WriteFeedFooter, so url
            // entries must be written between the two calls. Exceptions are logged and swallowed,
            // and the same writer is returned either way.
            try
            {
                Writer.WriteStartDocument();
                Writer.WriteStartElement(QKNelhCHb4dSwiyVMA.Gt5sXFukE4(631770));
                Writer.WriteAttributeString(QKNelhCHb4dSwiyVMA.Gt5sXFukE4(631786), QKNelhCHb4dSwiyVMA.Gt5sXFukE4(631800));
                Writer.WriteAttributeString(QKNelhCHb4dSwiyVMA.Gt5sXFukE4(631890), QKNelhCHb4dSwiyVMA.Gt5sXFukE4(631916));
                
                
            }
            catch (Exception ex)
            {
                DataAcess.LogException(ex, QKNelhCHb4dSwiyVMA.Gt5sXFukE4(632014), 1, _objPortalSettings);
            }

            return Writer;
        }


        #region Full Post Node


        /// <summary>
        /// Writes a url element holding a single image.
        /// </summary>


        private XmlTextWriter WriteUrlNode(XmlTextWriter Writer, string ImageUrl, string link, string title)
        {
            try
            {
                // Opens the url entry, writes the page link, and then nests an image element
                // holding the image address.
                Writer.WriteStartElement(QKNelhCHb4dSwiyVMA.Gt5sXFukE4(105426));
                Writer.WriteElementString(QKNelhCHb4dSwiyVMA.Gt5sXFukE4(632090), link);

                Writer.WriteStartElement(QKNelhCHb4dSwiyVMA.Gt5sXFukE4(632100));
                Writer.WriteElementString(QKNelhCHb4dSwiyVMA.Gt5sXFukE4(632126), ImageUrl);
                // The title child is written only for a non-empty title; its text is cleaned of
                // invalid characters and wrapped in CDATA, so markup in a title cannot break the
                // XML.
                if (!string.IsNullOrEmpty(title))
                {
                    Writer.WriteStartElement(QKNelhCHb4dSwiyVMA.Gt5sXFukE4(632148));
                    Writer.WriteCData(StringHelpers.CleanInvalidHexadecimalChars(title));
                    Writer.WriteEndElement();
                }
              
                // Closes the image element; the next call closes the url entry, leaving the writer
                // at the root level it started from.
                Writer.WriteEndElement();

                Writer.WriteEndElement();

            }
            catch (Exception ex)
            {
                DataAcess.LogException(ex, QKNelhCHb4dSwiyVMA.Gt5sXFukE4(632174), 1, _objPortalSettings);
            }

            return Writer;
        }

        #endregion


        #region Feed Footer

        /// <summary>
        /// Closes the root element and the document.
        /// </summary>

        private XmlTextWriter WriteFeedFooter(XmlTextWriter Writer)
        {
            try
            {
                // Closes the root element opened by WriteFeedHeader, then ends the document.
                Writer.WriteEndElement();
                Writer.WriteEndDocument();
            }
            catch (Exception ex)
            {
            
               DataAcess.LogException(ex, QKNelhCHb4dSwiyVMA.Gt5sXFukE4(632262), 1, _objPortalSettings);
            }

            return Writer;
        }
        #endregion

        #endregion

        #region .: IHttpHandler Members :.

        /// <summary>
        /// Processes incoming Hypertext transfer protocol (HTTP) requests.
        /// </summary>
        /// <param name="context">An <see cref="HttpContext"/> object that provides references to the intrinsic server objects (for example, Request, Response, Session, and Server) used to service HTTP requests.</param>
        /// <seealso href="http://www.sitemaps.org/protocol.php#xmlTagDefinitions" target="_blank">Google Compliant Sitemap XML Format</seealso>
        public void ProcessRequest(HttpContext context)
        {

            try
            {
             

                // If any of the three values is missing or not an integer, the method returns
                // without writing a response.
                if (!Int32.TryParse(context.Request[QKNelhCHb4dSwiyVMA.Gt5sXFukE4(632334)], out _portalId))
                {
                    return;
                }
                if (!Int32.TryParse(context.Request[QKNelhCHb4dSwiyVMA.Gt5sXFukE4(240)], out _moduleId))
                {
                    return;
                }
                if (!Int32.TryParse(context.Request[QKNelhCHb4dSwiyVMA.Gt5sXFukE4(260)], out _tabId))
                {
                    return;
                }
                _objPortalSettings = (DotNetNuke.Entities.Portals.PortalSettings)context.Items[QKNelhCHb4dSwiyVMA.Gt5sXFukE4(340)];
                // Without portal settings, links and logging cannot be built, so the request ends
                // with nothing written.
                if (_objPortalSettings == null)
                {
                    return;
                }

                _userInfo = (DotNetNuke.Entities.Users.UserInfo)context.Items[QKNelhCHb4dSwiyVMA.Gt5sXFukE4(372)];
                if (_userInfo == null)
                {
                    // A missing user records a message and stops; no XML is produced.
                    _errorResult = QKNelhCHb4dSwiyVMA.Gt5sXFukE4(42760);
                    return;
                }

                _context = context;

                GravityGalleryController gravityGalleryController = new GravityGalleryController();

                GravityGallerySettings gallerySettings = new GravityGallerySettings();
             
                List<GalleryMedia> media = new List<GalleryMedia>();

                #region Get_Gallery_To_Process

                // The settings object is filled in by reference. A ModuleID of 0 afterwards means
                // no settings were found, and the whole response-writing block is skipped.
                CacheController.GetGravitySettingsFromCache(_objPortalSettings.PortalId, _moduleId, ref gallerySettings, gravityGalleryController);

                #endregion

                if (gallerySettings.ModuleID != 0)
                {

                    // Overrides the cached tab so every generated link points at the tab given in
                    // the request.
                    gallerySettings.TabID = _tabId;
                    // Media is loaded for the requesting user's ID, so the list can depend on who
                    // asks.
                    media = gravityGalleryController.LoadMediaByModuleID(_portalId, _moduleId, _userInfo.UserID, gallerySettings, gallerySettings.CategoryDisplayAllGalleries, 0, false, 0, false, 0);


                    // Clearing first ensures the body holds only the XML document, sent as UTF-8
                    // and marked publicly cacheable.
                    context.Response.Clear();
                    context.Response.ContentEncoding = Encoding.UTF8;
                    context.Response.ContentType = QKNelhCHb4dSwiyVMA.Gt5sXFukE4(632354);
                    context.Response.Cache.SetCacheability(HttpCacheability.Public);
                    XmlTextWriter xtw = new XmlTextWriter(context.Response.OutputStream, Encoding.UTF8);
                    WriteFeedHeader(xtw);

                    // Display mode 0 gives each image its own url entry linking to that picture's
                    // page; any other mode groups all images under one url entry for the tab.
                    if (gallerySettings.DisplayMode == 0)
                    {
                        foreach (GalleryMedia _media in media)
                        {
                            // Only media whose type matches this value is written; other items are
                            // skipped.
                            if (_media.MediaType == QKNelhCHb4dSwiyVMA.Gt5sXFukE4(1056))
                            {
                                if (DotNetNuke.Entities.Host.Host.UseFriendlyUrls)
                                {
                                    // The friendly URL is built from the tab path plus module and
                                    // picture parameters, so each entry links straight to one
                                    // picture.
                                    string param = QKNelhCHb4dSwiyVMA.Gt5sXFukE4(7820) + _moduleId.ToString() + QKNelhCHb4dSwiyVMA.Gt5sXFukE4(13688) + _media.PictureID;

                                    _media.MediaLink = DotNetNuke.Services.Url.FriendlyUrl.FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(_tabId, _objPortalSettings.PortalId, false), QKNelhCHb4dSwiyVMA.Gt5sXFukE4(6854) + _tabId.ToString() + param);
                                }
                                else
                                {
                                    string[] parms ={ QKNelhCHb4dSwiyVMA.Gt5sXFukE4(7858) + _moduleId.ToString(), QKNelhCHb4dSwiyVMA.Gt5sXFukE4(13706) + _media.PictureID };
                                    // Without friendly URLs, the same module and picture values
                                    // are passed as parameters to NavigateURL.
                                    _media.MediaLink = DotNetNuke.Common.Globals.NavigateURL(_tabId, "", parms);
                                }
                                string tempURLImage = _media.FileName;
                                Uri parsedURL = new Uri(tempURLImage, UriKind.RelativeOrAbsolute);
                                tempURLImage = new Uri(new Uri(HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority) + HttpContext.Current.Request.ApplicationPath), parsedURL).AbsoluteUri;

                                WriteUrlNode(xtw, tempURLImage, _media.MediaLink, _media.Title);
                            }
                        }
                    }
                    else
                    {
                        // In grouped mode one page link is built for the tab, with no module or
                        // picture parameters.
                        string strURLToTabGallery = string.Empty;
                        if (DotNetNuke.Entities.Host.Host.UseFriendlyUrls)
                        {
                            string param = QKNelhCHb4dSwiyVMA.Gt5sXFukE4(6854) + _tabId.ToString();

                            strURLToTabGallery = DotNetNuke.Services.Url.FriendlyUrl.FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(_tabId, _objPortalSettings.PortalId, false), param);
                        }
                        else
                        {
                            strURLToTabGallery = DotNetNuke.Common.Globals.NavigateURL(_tabId, "", "");
                        }

                        // Opens the single url entry that all image elements below are nested in;
                        // it is closed after the loop.
                        xtw.WriteStartElement(QKNelhCHb4dSwiyVMA.Gt5sXFukE4(105426));
                        xtw.WriteElementString(QKNelhCHb4dSwiyVMA.Gt5sXFukE4(632090), strURLToTabGallery);

                        foreach (GalleryMedia _media in media)
                        {
                            if (_media.MediaType == QKNelhCHb4dSwiyVMA.Gt5sXFukE4(1056))
                            {
                                // Image addresses are resolved against the site root the same way
                                // as in the per-image branch.
                                string tempURLImage = _media.FileName;
                                Uri parsedURL = new Uri(tempURLImage, UriKind.RelativeOrAbsolute);
                                tempURLImage = new Uri(new Uri(HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority) + HttpContext.Current.Request.ApplicationPath), parsedURL).AbsoluteUri;

                                xtw.WriteStartElement(QKNelhCHb4dSwiyVMA.Gt5sXFukE4(632100));
                                xtw.WriteElementString(QKNelhCHb4dSwiyVMA.Gt5sXFukE4(632126), tempURLImage);
                                if (!string.IsNullOrEmpty(_media.Title))
                                {
                                    xtw.WriteStartElement(QKNelhCHb4dSwiyVMA.Gt5sXFukE4(632148));
                                    xtw.WriteCData(StringHelpers.CleanInvalidHexadecimalChars(_media.Title));
                                    xtw.WriteEndElement();
                                }

                                xtw.WriteEndElement();
                            }
                        }
                        // Closes the shared url entry, even when no media matched, so the root
                        // element is balanced before the footer.
                        xtw.WriteEndElement();
                     } 
                    // Closes the root element and the document.
                    WriteFeedFooter(xtw);

                    // The writer is flushed and closed before the response is flushed, so every
                    // buffered byte reaches the output stream.
                    xtw.Flush();
                    xtw.Close();

                    context.Response.Flush();
                    context.Response.Output.Close();
                    // Ends the request here, skipping the remaining pipeline events so nothing
                    // else appends to the XML.
                    context.ApplicationInstance.CompleteRequest();
                }
            }
            catch (Exception ex)
            {
                // The exception message is JSON-serialized so that any quotes and control
                // characters in it are escaped inside the stored text.
                _errorResult = QKNelhCHb4dSwiyVMA.Gt5sXFukE4(43098) + JsonConvert.SerializeObject(ex.Message) + QKNelhCHb4dSwiyVMA.Gt5sXFukE4(6136);
            }
        }

        /// <summary>
        /// False because the handler keeps request-specific values in instance fields, so each
        /// request needs a fresh instance.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        #endregion
    }
    #endregion
}
