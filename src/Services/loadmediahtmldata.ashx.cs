/*
 * Serves gallery content for one module as text over HTTP. The request must supply numeric module,
 * tab and media folder ids, and the portal settings and current user must already be in the
 * request's context items. If any of these is missing, the reply is a script alert and the handler
 * stops. Otherwise it loads the module's settings through the cache and has
 * GravityHtmlOutput.CreateGravityGalleryHtml render the items, which also fills the counts and
 * flags passed by reference. The reply is an HtmlData envelope holding those counts, a noitems
 * marker, or an error element, and the finally block writes every one of them.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Common;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Security.Roles;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Host;
using DotNetNuke.Framework;
using DotNetNuke.Security.Permissions;
using System.Security.Policy;
using DotNetNuke.Services.Localization;
using System.Text;
using Newtonsoft.Json;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using System.Web.UI;
using DotNetNuke.Common.Utilities;
using System.Security.Cryptography;
using System.Web.UI.WebControls;

namespace LanraVex.Modules.LanraVexGallery.Services
{
    /// <summary>
    /// Keeps per-request state in instance fields, so an instance must not serve two requests at
    /// once; IsReusable below returns false for this reason.
    /// </summary>
    public class loadmediahtmldata : IHttpHandler, IRequiresSessionState
    {
        UserPremissionClass _UserPremissionInformation;

        String _result;

        private string _selectedItemIDs;
        private int _moduleID;
        private int _mediaItemID1;
        private int _mediaFolderID1;
        private string _selectedMediaItems1Json;
        private string _ItemsIds;
        private bool _SlideShowResponsive;
        private bool _SlideShowAdaptiveHeight;

        PortalSettings portalSettings;
        UserInfo currentUser;

        /// <summary>
        /// These flags start false and go to CreateGravityGalleryHtml by reference, so any value
        /// they hold after the call comes from that method.
        /// </summary>
        private bool _handleItemsPermission;
        private bool _CssMasonaryColumnWidth;
        private bool _MasonaryColumnWidthClass;

        bool _MediaItemsAdditionalLoadingVivible;

        private bool _allowVotingWhileVotingIsClosed;

        private bool _MediaDefaultItemsSelected;

        LightBoxType mLightboxType;
        SmbScriptInitOptions mSmbscriptInitOptions;

        SocialMediaBoxController SmbController;
        GravityGalleryController gravityGalleryController;
        public GravityGallerySettings gravitySettings;

        UserPremissionClass _UserModulePremissions;

        /// <summary>
        /// Each branch only sets _result and returns early; the finally block is the one place that
        /// writes the response.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            try
            {
                // A missing or non-numeric id also fails TryParse, so both cases get the same
                // alert.
                if (!Int32.TryParse(context.Request[Constants.GalleryConstants_ModuleId], out _moduleID))
                {
                    _result = "<script>alert('" + Constants.GalleryStrings_GallerySettingsMissing + "');" + Constants.Script_EndName + "script>";
                    return;
                }

                // The tab id is stored in _mediaItemID1, which later becomes gravitySettings.TabID
                // and is passed to the renderer as its tab argument.
                if (!Int32.TryParse(context.Request[Constants.GalleryConstants_TabId], out _mediaItemID1))
                {
                    _result = "<script>alert('" + Constants.GalleryStrings_GallerySettingsMissingTabId + "');" + Constants.Script_EndName + "script>";
                    return;
                }

                if (!Int32.TryParse(context.Request[Constants.GalleryConstants_MediaFolderId], out _mediaFolderID1))
                {
                    _result = "<script>alert('" + Constants.GalleryStrings_GallerySettingsMissingMediaFolderId + "');" + Constants.Script_EndName + "script>";
                    return;
                }

                // context.Items lives for one request only, so code that ran earlier in the same
                // request must have stored these objects.
                portalSettings = (PortalSettings)context.Items[Constants.PortalSettings];
                if (portalSettings == null)
                {
                    _result = "<script>alert('" + Constants.GalleryStrings_NotAbleToGetPortalSettingsFromParentPage + "');" + Constants.Script_EndName + "script>";
                    return;
                }

                currentUser = (UserInfo)context.Items[Constants.CurrentUser];
                if (currentUser == null)
                {
                    _result = "<script>alert('" + Constants.GalleryStrings_NotAbleToGetCurrentUserFromParentPage + "');" + Constants.Script_EndName + "script>";
                    return;
                }

                // The flag is set only when the parameter exactly equals the true constant; any
                // other value, or none, leaves it false.
                if (!String.IsNullOrEmpty(context.Request[Constants.GalleryConstants_LoadJGalleryDataOnly]) && context.Request[Constants.GalleryConstants_LoadJGalleryDataOnly] == Constants.GalleryConstants_Paramter_True)
                {
                    _SlideShowResponsive = true;
                }

                string sURL = HttpContext.Current.Request.ApplicationPath;
                string sBaseUrl = HttpContext.Current.Request.Url.Scheme + "://" + HttpContext.Current.Request.Url.Authority + HttpContext.Current.Request.ApplicationPath;

                SmbController = new SocialMediaBoxController(sURL + (sURL.Length == 1 ? String.Empty : ""), sBaseUrl);

                // Fills gravitySettings by reference, using the controller made in InitVariables.
                CacheController.GetGravitySettingsFromCache(portalSettings.PortalId, _moduleID, ref gravitySettings, gravityGalleryController);

                // Overwrites the cached TabID with the tab id from this request.
                gravitySettings.TabID = _mediaItemID1;

                // A ModuleID of 0 means no usable settings were found, and the reply becomes the
                // noitems marker.
                if (gravitySettings.ModuleID != 0)
                {
                    int _TotalItemsCount = 0;
                    int _LoadItemsCount = 0;
                    gravitySettings.ModulePath = Constants.PortalRootPath + Constants.GalleryModuleName;

                    string _ItemsCount = String.Empty;
                    // The returned string holds the loaded item ids, while _TotalItemsCount,
                    // _LoadItemsCount and _ItemsCount are filled by reference for the envelope
                    // below.
                    string _LoadItemsIDs = GravityHtmlOutput.CreateGravityGalleryHtml(context.Response, context.Request, portalSettings, SmbController, ref mSmbscriptInitOptions, _mediaItemID1, _moduleID, gravitySettings, gravityGalleryController, ref _UserModulePremissions, currentUser, gravitySettings.ModulePath, ref _handleItemsPermission, ref _MediaDefaultItemsSelected, ref mLightboxType, ref _CssMasonaryColumnWidth, ref _MasonaryColumnWidthClass, _mediaFolderID1, true, ref _TotalItemsCount, ref _LoadItemsCount, ref _ItemsCount, null, true, ref _MediaItemsAdditionalLoadingVivible, ref _allowVotingWhileVotingIsClosed, _SlideShowResponsive);

                    // The items count string and the ids are JSON-serialized inside CDATA
                    // sections, so their characters cannot break the surrounding markup.
                    _result = "<HtmlData MaxPages= '" + Constants.GalleryConstants_Pages + "' LoadedItems='" + Constants.GalleryConstants_Items + "'>" + "<![CDATA[" + JsonConvert.SerializeObject(_ItemsCount) + "]]>" + Constants.Script_EndName + "ItemsCount>" + "<" + Constants.GalleryConstants_Pages + ">" + _TotalItemsCount + "<" + Constants.GalleryConstants_Pages + "/" + Constants.Script_EndName + "Pages>" + "<" + Constants.GalleryConstants_Items + ">" + _LoadItemsCount + "" + Constants.Script_EndName + "Items>" + "<ItemsIDs>" + "<![CDATA[" + JsonConvert.SerializeObject(_LoadItemsIDs) + "]]>" + Constants.Script_EndName + "ItemsIDs>" + "<" + Constants.Script_EndName + "HtmlData>";
                }
                else
                {
                    _result = "<noitems>true" + Constants.Script_EndName + "noitems>";
                }
            }
            catch (Exception exc)
            {
                // Serializing the message as a JSON string escapes quotes and control characters
                // before it goes into the error element.
                _result = "<error>" + JsonConvert.SerializeObject(exc.Message) + "</error>";
            }
            finally
            {
            // Runs after the early returns and after exceptions alike, so the client always gets
            // plain UTF-8 text.
            context.Response.ContentType = Constants.ContentType_TextPlain;
            context.Response.ContentEncoding = Encoding.UTF8;
            context.Response.Write(_result);
            }
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gives each new instance its own controller and permission objects, and resets the
        /// strings to known values before any request is handled.
        /// </summary>
        void InitVariables()
        {
            _UserPremissionInformation = new UserPremissionClass();

            _selectedItemIDs = Constants.GalleryStrings_MediaItemsIDsEmpty;

            // TryParse in ProcessRequest replaces this value, and a failed parse sets it to 0
            // before the handler returns.
            _mediaFolderID1 = 1;

            _result = String.Empty;

            _selectedMediaItems1Json = String.Empty;
            _ItemsIds = String.Empty;

            gravityGalleryController = new GravityGalleryController();

            _UserModulePremissions = new UserPremissionClass();
        }

        public loadmediahtmldata()
        {
            InitVariables();
        }
    }
}
