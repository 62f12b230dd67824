/*
 * HTTP handler that returns, as JSON, the social media stream markup for one module. It reads
 * moduleid, tabid and StreamingButtonWidth from the request and takes the portal and user from
 * HttpContext.Items. It then loads the module's stream settings and has
 * SocialMediaStreamHtmlOutput build the HTML and the stream links. Every outcome, including
 * validation failures and exceptions, is gathered in a single result field and written by the
 * finally block, so a response is always sent with a JSON content type.
 */
using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Portals;
using LanraVex.Modules.LanraVexGallery.SocialMediaStream;
using Newtonsoft.Json;
using System;
using System.Text;
using System.Web;

namespace LanraVex.Modules.LanraVexGallery.Services
{
    public class LoadSocialMediaStreamData: IHttpHandler, System.Web.SessionState.IRequiresSessionState
    {
        /// <summary>
        /// These fields hold values for one request; IsReusable returns false, so an instance is
        /// not shared between requests.
        /// </summary>
        int moduleId;
        int tabId;
        string strJson = string.Empty;
        string result = string.Empty;
        string searchCriteria = string.Empty;
        int streamingButtonWidth = 1;
        private PortalSettings _portalSettings = null;
        private DotNetNuke.Entities.Users.UserInfo userInfo;
        bool isEditable;


        /// <summary>
        /// Processes the request.
        /// </summary>
        /// <param name="context">The context.</param>
        public void ProcessRequest(HttpContext context)
        {
            try
            {
                // Each missing or non-numeric parameter stops processing with a localized message.
                // The return still runs the finally block, so that message is what the client
                // receives.
                if (!int.TryParse(context.Request[ "moduleid" ], out moduleId))
                {
                    result = Resources.SharedResources.SocialStreamingModuleIDNotPresent;
                    return;
                }
                if (!int.TryParse(context.Request[ "tabid" ], out tabId))
                {
                    result = Resources.SharedResources.SocialStreamingTabIDNotPresent;
                    return;
                }
                if (!int.TryParse(context.Request[ "StreamingButtonWidth" ], out streamingButtonWidth))
                {
                    result = Resources.SharedResources.SocialStreamingButtonWidthNotPresent;
                    return;
                }

                // Portal and user come from HttpContext.Items rather than from the request, and a
                // missing entry ends the request with its own message.
                _portalSettings = (PortalSettings)context.Items[ "PortalSettings" ];
                if (_portalSettings == null)
                {
                    result = Resources.SharedResources.SocialStreamingFailToLoadPortalInfo;
                    return;
                }
                //Load User 
                userInfo = (DotNetNuke.Entities.Users.UserInfo)context.Items[ "UserInfo" ];
                if (userInfo == null)
                {
                    result = Resources.SharedResources.SocialStreamingFailToLoadUserInfo;
                    return;
                }

                SocialMediaStreamSettings mediaSettings = SocialMediaStreamController.LoadSettings(_portalSettings.PortalId, moduleId);
                // A ModuleId of 0 in the loaded settings means no settings exist for this portal
                // and module.
                if (mediaSettings.ModuleId != 0)
                {
                    int itemcount = 0;
                    int itemperpage = 0;
                    string StreamLinks = string.Empty;
                    // itemperpage and StreamLinks are filled through ref parameters, and the
                    // returned string is the streaming button markup.
                    string streamingButtonHtml = SocialMediaStreamHtmlOutput.CreateSocialMediaGalleryHtml(context.Response, context.Request, _portalSettings, mediaSettings, tabId, moduleId, Constants.PortalRootPath + Constants.GalleryModuleName, streamingButtonWidth, true, ref itemperpage,ref StreamLinks);
                    // String values pass through JsonConvert.SerializeObject, so quotes and line
                    // breaks in the HTML are escaped, while the counts are inserted as bare JSON
                    // numbers.
                    result = "{\"status\":\"1\",\"message\":\"\",\"content\":" + JsonConvert.SerializeObject(StreamLinks) + ",\"mediacount\":" + itemcount + ",\"perpage\":" + itemperpage + ",\"streamingButtonHtml\":" + JsonConvert.SerializeObject( streamingButtonHtml) + "}";
                }
                else
                {
                    result = "{\"status\":\"0\",\"message\":\"" + Resources.SharedResources.SocialStreamingNoSettingFound + "\"}";
                }
            }
            catch (Exception exc)
            {
                // The exception message is serialized so that any quotes it contains cannot break
                // the JSON.
                result = "{\"status\":\"0\",\"message\":" + JsonConvert.SerializeObject(exc.Message) + "}";
            }
            finally
            {
            context.Response.ContentType = "application/json";
            context.Response.ContentEncoding = Encoding.UTF8;
            context.Response.Write(result);
            }
        }

        /// <summary>
        /// When overridden in a derived class, gets a value indicating whether another request can use the <see cref="T:System.Web.IHttpHandler"/> instance.
        /// </summary>
        /// <returns>
        /// true if the <see cref="T:System.Web.IHttpHandler"/> instance is reusable; otherwise, false.
        /// </returns>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
