/*
 * Answers a tag search with JSON. It first requires a module id, a tab id, search text and a user
 * id in the request. It then checks that the user id matches the current user held in the request
 * items and that this user may upload to the module. If so, it writes the portal's matching tags.
 * Every other path writes a fixed message, and any exception is written with its message.
 */
using System.Collections.Generic;
using System.Web;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security;
using DotNetNuke.Security.Permissions;
using DotNetNuke.Security.Roles;
using Newtonsoft.Json;
using System;

namespace LanraVex.Modules.LanraVexGallery.Tags.Services
{
    /// <summary>
    /// Get List of Tags
    /// </summary>
    public class GetTagsList : IHttpHandler
    {
        #region private var
        /// <summary>
        /// Filled by reference from the cache in ProcessRequest. Since IsReusable is false, each
        /// request gets a new handler, so this field is not shared between requests.
        /// </summary>
        private GravityGallerySettings gallerySettings = new GravityGallerySettings();
        #endregion

        #region  HttpHandler Methods

         public bool IsReusable
        {
            get { return false; }
        }

          public void ProcessRequest(HttpContext context)
        {
            int moduleId = 0, tabId = 0;

            #region Params Validation 

            // A missing or non-numeric id ends the request with an empty body and no content type
            // set.
            if (!int.TryParse(context.Request[da9ppXZmLtJx6BPDX4.QKNelhCHb4dSwiyVMA.Gt5sXFukE4(240)], out moduleId))
                return;

            if (!int.TryParse(context.Request[da9ppXZmLtJx6BPDX4.QKNelhCHb4dSwiyVMA.Gt5sXFukE4(260)], out tabId))
                return;


            if (string.IsNullOrEmpty(context.Request[da9ppXZmLtJx6BPDX4.QKNelhCHb4dSwiyVMA.Gt5sXFukE4(274)]))
                return;

            if (string.IsNullOrEmpty(context.Request[da9ppXZmLtJx6BPDX4.QKNelhCHb4dSwiyVMA.Gt5sXFukE4(288)]))
                return;

            #endregion

            context.Response.ContentType = da9ppXZmLtJx6BPDX4.QKNelhCHb4dSwiyVMA.Gt5sXFukE4(304);
            // A value of -1 marks the response as already expired, so browsers fetch fresh
            // results.
            context.Response.Expires = -1;

            try
            {
                PortalSettings ps = (PortalSettings)context.Items[da9ppXZmLtJx6BPDX4.QKNelhCHb4dSwiyVMA.Gt5sXFukE4(340)];

                if (ps != null)
                {
                    string userId = context.Request[da9ppXZmLtJx6BPDX4.QKNelhCHb4dSwiyVMA.Gt5sXFukE4(288)];
                    string tagInput = context.Request[da9ppXZmLtJx6BPDX4.QKNelhCHb4dSwiyVMA.Gt5sXFukE4(274)];
                    UserInfo Uif = (UserInfo)context.Items[da9ppXZmLtJx6BPDX4.QKNelhCHb4dSwiyVMA.Gt5sXFukE4(372)];

                    // A null user, or UserID -1 for an anonymous visitor, gets the same message as
                    // a mismatched id.
                    if (Uif != null && Uif.UserID != -1)
                    {

                        // The ids are compared as text: UserID 42 passes only for a request value
                        // of exactly "42", not "042".
                        if (Uif.UserID.ToString() == userId)
                        {
                            #region check if user has Permission to Upload
                            bool uploadPermission = false;
                            // Super users, portal administrators and holders of the named module
                            // permission pass. An exception here, for example from the module
                            // lookup, is caught below.
                            uploadPermission = Uif.IsSuperUser || PortalSecurity.IsInRole(ps.AdministratorRoleName) || ModulePermissionController.HasModulePermission(new ModuleController().GetModule(moduleId).ModulePermissions, da9ppXZmLtJx6BPDX4.QKNelhCHb4dSwiyVMA.Gt5sXFukE4(392));

                            GravityGalleryController gravityGalleryController = new GravityGalleryController();
                            CacheController.GetGravitySettingsFromCache(ps.PortalId, moduleId, ref gallerySettings, gravityGalleryController);

                            UserPremissionClass userPermissionGallery = PermissionsDB.GetPermissions(ps.PortalId, moduleId, Uif.UserID, (Uif.IsSuperUser || Uif.IsInRole(ps.AdministratorRoleName)));
                            // && binds before ||, so access comes from the line above, from upload
                            // being enabled together with the user's own upload right, or from
                            // community mode alone. For example, EnableUpload true with
                            // AllowToUpload false and community mode off is refused.
                            if (uploadPermission || (gallerySettings.EnableUpload && userPermissionGallery.AllowToUpload || gallerySettings.EnableCommunityMode))
                            {
                                #endregion


                                List<Models.Tag> tags = TagController.SearchTags(ps.PortalId, tagInput);
                                // Null properties are left out and the JSON is written on one
                                // line.
                                context.Response.Write(JsonConvert.SerializeObject(tags, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore, Formatting = Newtonsoft.Json.Formatting.None }));
                            }
                            else
                                context.Response.Write(da9ppXZmLtJx6BPDX4.QKNelhCHb4dSwiyVMA.Gt5sXFukE4(404));
                            #region check if user has Permission to Upload

                        }
                        else
                            context.Response.Write(da9ppXZmLtJx6BPDX4.QKNelhCHb4dSwiyVMA.Gt5sXFukE4(498));
                    }
                    else
                        context.Response.Write(da9ppXZmLtJx6BPDX4.QKNelhCHb4dSwiyVMA.Gt5sXFukE4(498));
                }
                else
                    context.Response.Write(da9ppXZmLtJx6BPDX4.QKNelhCHb4dSwiyVMA.Gt5sXFukE4(590));

            #endregion
            }
            catch (Exception ex)
            {
                // The exception message is written between two fixed strings instead of JSON.
                context.Response.Write(da9ppXZmLtJx6BPDX4.QKNelhCHb4dSwiyVMA.Gt5sXFukE4(694) + ex.Message + da9ppXZmLtJx6BPDX4.QKNelhCHb4dSwiyVMA.Gt5sXFukE4(756));
            }

            }

        #endregion
    }
}
