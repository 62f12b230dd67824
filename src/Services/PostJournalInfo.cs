/*
 * Takes a JSON list of journal posts for gallery media and hands it to
 * JournalControler.PostImageInfoToJournal, but only after several checks. The request must have
 * portal settings, a signed-in user whose id equals the "userId" parameter, and a numeric
 * "ModuleId". The user also needs admin or edit rights, or gallery settings that allow posting.
 * Each outcome is reported as a short plain-text status string, not an HTTP status code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using System.Web;
using DotNetNuke.Common;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Permissions;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Security;
using System.IO;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Xml.Schema;
using Newtonsoft.Json;
using Argotic.Syndication;

namespace LanraVex.Modules.LanraVexGallery.Services
{
    /// <summary>
    /// An HTTP handler with no fields, so each request builds its own settings, controller and
    /// permission objects.
    /// </summary>
    public class PostJournalInfo : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            // An Expires of -1 marks the status text as already expired, so it is not served from
            // a cache.
            context.Response.Expires = -1;
            try
            {
                // The portal settings come from the request items; when they are missing the
                // handler writes "error11" and does nothing more.
                var settings = (PortalSettings)context.Items["PortalSettings"];
                if (settings != null)
                {

                    // This is compared as a string with the signed-in user's id, so the caller
                    // must pass its own id, or "userNotFound" is written.
                    var contentId = context.Request["userId"];
                    var gallerySettings = new GravityGallerySettings();
                    var userInfo = (UserInfo)context.Items["UserInfo"];
                    // A user id of -1 is treated the same as having no user.
                    if (userInfo != null && userInfo.UserID != -1)
                    {
                        if (userInfo.UserID.ToString() == contentId)
                        {
                            var ModuleId = 0;
                            // A missing or non-numeric ModuleId writes "error22".
                            if (!String.IsNullOrEmpty(context.Request["ModuleId"]) &&
                                int.TryParse(context.Request["ModuleId"], out ModuleId))
                            {
                                var glc = new GravityGalleryController();
                                // Fills gallerySettings through the ref parameter with the
                                // settings cached for this portal and module.
                                CacheController.GetGravitySettingsFromCache(settings.PortalId, ModuleId, ref gallerySettings,
                                                                            glc);
                                // The last argument tells the permission lookup whether the user
                                // is a superuser or in the portal's administrator role.
                                var modulePremissions = PermissionsDB.GetPermissions(settings.PortalId,
                                                                                                               ModuleId,
                                                                                                               userInfo.UserID,
                                                                                                               userInfo.IsSuperUser ||
                                                                                                               userInfo.IsInRole(settings.AdministratorRoleName));
                                // Admin here also covers anyone with EDIT permission on the
                                // module, found by loading the module by its id.
                                bool isAdmin = userInfo.IsSuperUser || PortalSecurity.IsInRole(settings.AdministratorRoleName) ||
                                        ModulePermissionController.HasModulePermission(new ModuleController().GetModule(ModuleId).ModulePermissions, "EDIT");

                                // Non-admins may post only if uploads are enabled and they may
                                // upload, or if community mode is on, whatever their upload
                                // rights.
                                if (isAdmin || 
                                    ((gallerySettings.EnableUpload && modulePremissions.AllowToUpload) ||
                            gallerySettings.EnableCommunityMode))
                                {
                                    // The whole request body is read as a JSON array of
                                    // JournalPostInfo.
                                    var data = new StreamReader(context.Request.InputStream).ReadToEnd();
                                    List<JournalPostInfo> info = new JavaScriptSerializer()
                                            .Deserialize<List<JournalPostInfo>>(data);
                                    // Only the first entry is checked against the signed-in user
                                    // and the ModuleId parameter; a mismatch writes "403" and
                                    // stops. An empty array throws here and ends in the catch
                                    // below.
                                    if (Convert.ToString(info[0].UserId) != userInfo.UserID.ToString() ||
                                        Convert.ToString(info[0].ModuleId) != ModuleId.ToString())
                                    {
                                        context.Response.Write("403");
                                        return;
                                    }
                                    // One entry posts with a count of 1 and its own MediaID.
                                    // Several entries post once with the list length as count and
                                    // MediaID 0, and every other field comes from the first entry.
                                    // For example, three entries give a count of 3.
                                    if (info.Count == 1)
                                    {
                                        JournalControler.PostImageInfoToJournal(settings, info[0].ModuleId, info[0].TabId,
                                                                                info[0].UserId,
                                                                                info[0].ModuleToOpenDetails,
                                                                                info[0].ModuleToOpenGroupDetails,
                                                                                1,
                                                                                info[0].JournalImageLink,
                                                                                info[0].GroupID,
                                                                                info[0].MediaID,
                                                                                info[0].GalleryID,info[0].GalleryName,info[0].IsGravity);
                                    }
                                    else
                                        JournalControler.PostImageInfoToJournal(settings, info[0].ModuleId, info[0].TabId,
                                                                                info[0].UserId,
                                                                                info[0].ModuleToOpenDetails,
                                                                                info[0].ModuleToOpenGroupDetails,
                                                                                info.Count,
                                                                                info[0].JournalImageLink,
                                                                                info[0].GroupID,0,
                                                                                info[0].GalleryID,info[0].GalleryName,
                                                                                info[0].IsGravity);

                                    // The success text is written only after the journal call
                                    // returns without throwing.
                                    context.Response.Write("sucsecc");
                                }
                                else
                                    context.Response.Write("403");
                            }
                            else
                                context.Response.Write("error22");
                        }
                        else
                            context.Response.Write("userNotFound");
                    }
                    else
                        context.Response.Write("userNotFound");
                }
                else
                    context.Response.Write("error11");

            }
            catch (Exception ex)
            {
                // Any exception, such as malformed JSON or an empty list, is turned into "error"
                // followed by its message and is not rethrown.
                context.Response.Write("error" + ex.Message + " ");
            }
        }
           
        /// <summary>
        /// Returning false tells ASP.NET not to reuse this handler instance for other requests.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }
    }
}
