/*
 * Handles edit, delete, create and report requests for gallery media, galleries and categories as
 * an HTTP handler that writes its assembled response string as JSON. ProcessRequest passes the
 * command value to ValidateCommand. ValidateCommand rejects commands missing from the list the
 * constructor builds, loads the module id, portal settings and current user into fields, works out
 * the full-control flag and then calls one command method. Each command method parses its id,
 * checks per-item permissions unless full control was granted, loads the module's gallery settings
 * from cache and treats a ModuleID of 0 as a configuration error. Successful edits, creations and
 * deletions then clear the gallery cache, and an exception inside a command method becomes an
 * error response carrying the exception message.
 */
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security;
using DotNetNuke.Security.Permissions;
using LanraVex.Modules.LanraVexGallery;
using LanraVex.Modules.LanraVexGallery.Models;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System;
using System.Web;
using System.Web.SessionState;

namespace LanraVex.Modules.LanraVexGallery.Services
{
    /// <summary>
    /// The class keeps per-request state in fields. ValidateCommand fills the module id, portal
    /// settings, current user and full-control flag before any command method runs, and the command
    /// methods read them. IRequiresSessionState gives the handler access to session state.
    /// </summary>
    public class EditMediaData : IHttpHandler, IRequiresSessionState
    {
        /// <summary>
        /// Ids parsed from the request. Each command method overwrites the one it needs through
        /// TryParse, which sets it to 0 when parsing fails. _communityID stays 0 unless
        /// GetMediaData copies a view mode into it.
        /// </summary>
        private Int32 _moduleId = 0,
            _viewModeId = 0,
            _communityID = 0,
            _mediaId = 0,
            _galleryId = 0,
            _categoryId = 0;
        /// <summary>
        /// _response is the text ProcessRequest writes; ValidateCommand and the command methods
        /// assign it through ref parameters.
        /// </summary>
        private string strMessage = string.Empty,
            _response = string.Empty;

        /// <summary>
        /// _fullControl is set once per request in ValidateCommand; when it is true, the command
        /// methods skip their per-item permission checks.
        /// </summary>
        private bool _fullControl = false,
            _superUser = false;

        private PortalSettings _portalSettings = null;
        private UserInfo _currentUser = null;
        /// <summary>
        /// Filled by the constructor with the twelve command names that ValidateCommand accepts. A
        /// command outside this list is rejected before any other field is loaded.
        /// </summary>
        private List<string> _supportedCommands = null;

        /// <summary>
        /// Shared controller used to read settings through the cache and to load media, gallery and
        /// category details.
        /// </summary>
        GravityGalleryController _QController;
        /// <summary>
        /// Filled by CacheController.GetGravitySettingsFromCache through a ref argument in each
        /// command method. A ModuleID of 0 afterwards is treated as settings missing for this
        /// module.
        /// </summary>
        public GravityGallerySettings gravitySettings;

        /// <summary>
        /// Replaced by PermissionsDB.GetPermissions in the gallery and category commands; only its
        /// AllowToUpload flag is read here.
        /// </summary>
        UserPremissionClass _permissions;

        /// <summary>
        /// Returns the title, description, tag names and thumbnail URL of one media item so a
        /// client can fill its edit form. The caller needs edit rights on that item unless it has
        /// full control.
        /// </summary>
        public void GetMediaData(HttpContext context, ref string response)
        {
            //Return Message
            try
            {

                // The Request indexer looks in the query string, form, cookies and server
                // variables. A missing or non-numeric value stops with the id error before any
                // database call.
                if (!Int32.TryParse(context.Request[Cs.mediaId], out _mediaId))
                {
                    response = Cs.error_ID_is_zero;
                    return;
                }

                //Check permissionss
                if (!_fullControl)
                {
                    // Users without full control must hold edit permission on this particular
                    // media id.
                    if (!GalleryPermissionsDataDB.GetMediaEditPermissionbyUserID(_currentUser.UserID, _mediaId))
                    {
                        response = Cs.error_no_permissions;
                        return;
                    }
                }

                // Loads settings for this portal and module into gravitySettings; every later
                // branch depends on ModuleID being non-zero.
                CacheController.GetGravitySettingsFromCache(_portalSettings.PortalId, _moduleId, ref gravitySettings, _QController);

                if (gravitySettings.ModuleID != 0)
                {
                    //ViewMode
                    if (context.Request.QueryString[Cs.qs_viewMode] != null && Int32.TryParse(context.Request.QueryString[Cs.qs_viewMode], out _viewModeId) && gravitySettings.EnableCommunityMode)
                    {
                        // A view mode from the query string is used as the community id only when
                        // it parses as a number and community mode is on. Otherwise _communityID
                        // keeps 0, and 0 is what the loader below receives.
                        _communityID = _viewModeId;
                    }

                    // Loads the media with details-size thumbnails for the current user. The
                    // liked-by count is passed as 0 when that display is off, and the news flag is
                    // true only when both the news module id and the news tab id are set.
                    GalleryMedia _media = _QController.LoadSingleMediaWithInfo(_portalSettings.PortalId, _moduleId, _mediaId, gravitySettings.DetailsThumbnailWidth, gravitySettings.DetailsThumbnailHeight, gravitySettings.Resizing, _currentUser.UserID, gravitySettings.DisplayUsersWhoLikedMedia ? gravitySettings.NumberOfUsersWhoLikedMedia : 0, gravitySettings.NewsModuleModuleId != null && gravitySettings.NewsModuleTabId != null, _communityID, _fullControl, gravitySettings.EnableCommunityMode, false);

                    //If TAGS are null add empty list
                    if (_media.Tags == null)
                    {
                        // Guarantees Tags is non-null so the Select below cannot throw; a media
                        // item with no tags returns an empty array.
                        _media.Tags = new List<Tag>();
                    }

                    // The title, and the description unless the HTML editor setting was on, are
                    // stored HtmlEncoded by SaveMediaData. They are decoded here and then
                    // JSON-escaped by SerializeObject, so a stored "a &amp; b" reaches the client
                    // as "a & b". Only tag names are sent, not tag ids.
                    response = Cs.json_open
                        + Cs.json_success
                        + Cs.json_title + JsonConvert.SerializeObject(HttpContext.Current.Server.HtmlDecode(_media.Title)) + ","
                        + Cs.json_message + JsonConvert.SerializeObject(HttpContext.Current.Server.HtmlDecode(_media.Description)) + ","
                        + Cs.json_tags + JsonConvert.SerializeObject(_media.Tags.Select(t => t.Name).ToArray()) + ","
                        + Cs.json_mediaUrl + JsonConvert.SerializeObject(_media.ThumbUrl)
                        + Cs.json_close;
                }
                else
                {
                    response = Cs.error_incorrect_module_config;
                }
            }

            catch (Exception ex)
            {
                // ex.Message goes through SerializeObject before it is appended, so quotes and
                // backslashes in the message are escaped inside the response text.
                response = Cs.error_server_error + JsonConvert.SerializeObject(ex.Message) + Cs.json_close;
            }

        }

        /// <summary>
        /// Saves the title, description and full tag list of one media item; the tag list in the
        /// request replaces every tag the media had before.
        /// </summary>
        public void SaveMediaData(HttpContext context, ref string response)
        {

            //Return Message
            try
            {
                if (!Int32.TryParse(context.Request[Cs.mediaId], out _mediaId))
                {
                    response = Cs.error_ID_is_zero;
                    return;
                }

                string _title = string.Empty;
                string _description = string.Empty;

                {
                    //Check permissionss
                    if (!_fullControl)
                    {
                        if (!GalleryPermissionsDataDB.GetMediaEditPermissionbyUserID(_currentUser.UserID, _mediaId))
                        {
                            response = Cs.error_no_permissions;
                            return;
                        }
                    }

                    // Params reads the same sources as the Request indexer, so these fields can
                    // come from a form post or the query string.
                    _title = context.Request.Params[Cs.title];
                    _description = context.Request.Params[Cs.description];
                    string _tags = context.Request.Params[Cs.tags];

                    CacheController.GetGravitySettingsFromCache(_portalSettings.PortalId, _moduleId, ref gravitySettings, _QController);

                    if (gravitySettings.ModuleID != 0)
                    {
                        //Don't encode field if we are allowing HTML on upload

                        if (gravitySettings.UploadEnableHtmlEditor)
                        {
                            // With the HTML editor enabled, the description is stored unencoded so
                            // its markup survives; the title is encoded in both branches.
                            DataAcess.UpdateMediaData(_mediaId, HttpContext.Current.Server.HtmlEncode(_title), _description);
                        }
                        else
                        {
                            // Without the editor, both fields are encoded. For example, "<b>x</b>"
                            // is stored as "&lt;b&gt;x&lt;/b&gt;" and GetMediaData decodes it
                            // again.
                            DataAcess.UpdateMediaData(_mediaId, HttpContext.Current.Server.HtmlEncode(_title), HttpContext.Current.Server.HtmlEncode(_description));
                        }


                        if (string.IsNullOrEmpty(_tags))
                        {
                            // A null or empty tag value becomes empty so Split below has a string
                            // to work on. The media then ends with no tags, because the old ones
                            // are deleted next.
                            _tags = string.Empty;
                        }

                        //Delete all tags for media 
                        TagController.DeleteAllMediaTags(_mediaId);

                        //Split tags and Insert all tags independently
                        string[] arrycTags = _tags.Split(Cs.tag_separator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                        //Get only distinct tags.
                        List<string> distinctTags = new List<string>();
                        // Holds each tag after trimming and cleaning; it is reused across loop
                        // iterations.
                        string _cleanTag = string.Empty;

                        // Builds an ordered list of distinct tags. For example, pieces "a", " b "
                        // and "a" give "a" and "b". Empty pieces were already dropped by
                        // RemoveEmptyEntries, and a piece that is only spaces becomes empty after
                        // Trim and the CleanInvalidHexadecimalChars pass, so it is skipped.
                        // Contains uses exact, case-sensitive string equality, so "Cat" and "cat"
                        // are both kept.
                        foreach (string _tag in arrycTags)
                        {
                            _cleanTag = _tag.Trim().CleanInvalidHexadecimalChars();
                            if (_cleanTag.Length > 0)
                            {
                                if (!distinctTags.Contains(_cleanTag))
                                {
                                    distinctTags.Add(_cleanTag);
                                }
                            }
                        }

                        //Insert one by one.
                        foreach (string _tag in distinctTags)
                        {

                            // This Tag object is only inserted when no existing tag matches.
                            LanraVex.Modules.LanraVexGallery.Models.Tag tag = new LanraVex.Modules.LanraVexGallery.Models.Tag()
                            {
                                Name = _tag,
                                PortalId = _portalSettings.PortalId
                            };

                            // Reuses an existing tag when SearchTags returns one whose Name equals
                            // this tag exactly; Find takes the first such match. Otherwise
                            // InsertTag creates the tag and its return value is taken as the id.
                            Int32 _retTagId = TagController.SearchTags(_portalSettings.PortalId, _tag).Find(t => t.Name == _tag)?.TagId ?? TagController.InsertTag(tag);

                            // An id of 0 is not linked to the media.
                            if (_retTagId != 0)
                            {
                                // Linking happens before the unused-tag cleanup below. Tags that
                                // were deleted from this media at the start and re-added here are
                                // therefore in use again when the cleanup runs.
                                TagController.AddTagToMedia(_retTagId, _mediaId);
                            }

                        }

                        //Remove unused tags
                        TagController.DeleteUnsuedTags();

                        //Return success message
                        response = Cs.json_open + Cs.json_success + Cs.media_saved_success + Cs.json_close;

                        //Clear media cache
                        CacheController.ClearGalleryCacheByPortal(_portalSettings.PortalId);

                    } //If settings not found.
                    else
                    {
                        response = Cs.error_incorrect_module_config;
                    }
                }

            }
            catch (Exception ex)
            {
                response = Cs.error_server_error + JsonConvert.SerializeObject(ex.Message) + Cs.json_close;
            }
        }

        //Delete image and all thumbnails related to that image
        public void DeleteMediaData(HttpContext context, ref string response)
        {

            //Return Message
            try
            {
                // Same id rule as the other media commands: if parsing fails, the method stops
                // before the permission check and before any file or row is touched.
                if (!Int32.TryParse(context.Request[Cs.mediaId], out _mediaId))
                {
                    response = Cs.error_ID_is_zero;
                    return;
                }

                //Check permissionss
                if (!_fullControl)
                {
                    if (!GalleryPermissionsDataDB.GetMediaEditPermissionbyUserID(_currentUser.UserID, _mediaId))
                    {
                        response = Cs.error_no_permissions;
                        return;
                    }
                }

                CacheController.GetGravitySettingsFromCache(_portalSettings.PortalId, _moduleId, ref gravitySettings, _QController);

                if (gravitySettings.ModuleID != 0)
                {
                    // Files go first. The gallery id for the path comes from
                    // SelectGallery(_mediaId), which is evaluated before DeleteImage runs, so it
                    // reads the media as it was before this request changed it. If the file step
                    // throws, the catch answers with an error and DeleteImage is not reached.
                    DeleteManager.DeleteMediaAndViewThumbnails(_portalSettings.HomeDirectory, _mediaId, DataAcess.SelectGallery(_mediaId), _currentUser.UserID);
                    // After the row is removed, this command clears the whole gallery cache, while
                    // the other write commands clear it for one portal.
                    DataAcess.DeleteImage(_mediaId);

                    //Clear media cache
                    CacheController.ClearGalleryCache();

                    //Return success message
                    response = Cs.json_open + Cs.json_success + Cs.media_deleted_success + Cs.json_close;

                }
                else
                {
                    response = Cs.error_incorrect_module_config;
                }

            }
            catch (Exception ex)
            {
                response = Cs.error_server_error + JsonConvert.SerializeObject(ex.Message) + Cs.json_close;
            }

        }

        /// <summary>
        /// Records a report by the current user against one media item with a chosen report option,
        /// and sends a notification when the data layer returns 1.
        /// </summary>
        public void ReportMedia(HttpContext context, ref string response)
        {

            //Return Message
            try
            {
                // Report option id. Like the media id, it must parse as a number, or the
                // report-option error is returned.
                Int32 _reportOptionId = 0;
                if (!Int32.TryParse(context.Request[Cs.mediaId], out _mediaId))
                {
                    response = Cs.error_ID_is_zero;
                    return;
                }
                if (!Int32.TryParse(context.Request[Cs.repOptId], out _reportOptionId))
                {
                    response = Cs.error_report_option_ID_is_zero;
                    return;
                }


                CacheController.GetGravitySettingsFromCache(_portalSettings.PortalId, _moduleId, ref gravitySettings, _QController);

                if (gravitySettings.ModuleID != 0)
                {

                    // Passed to Localization.GetString as the resource file root for the two
                    // result texts.
                    string reportFor = Cs.thumbnail;

                    // The result code picks the message: 1 leads to the notification and the
                    // resultReportCreated text, and 2 to the resultReportAlready text. Any other
                    // value leaves _resultReport empty.
                    Int32 res = DataAcess.ReportMedia(_mediaId, _currentUser.UserID, _reportOptionId);

                    string _resultReport = string.Empty;

                    if (res == 1)
                    {

                        // The media is loaded here only for its thumbnail URL, which goes into the
                        // notification. _communityID is still 0, because only GetMediaData assigns
                        // it and each request runs one command.
                        GalleryMedia _media = _QController.LoadSingleMediaWithInfo(_portalSettings.PortalId, _moduleId, _mediaId, gravitySettings.DetailsThumbnailWidth, gravitySettings.DetailsThumbnailHeight, gravitySettings.Resizing, _currentUser.UserID, gravitySettings.DisplayUsersWhoLikedMedia ? gravitySettings.NumberOfUsersWhoLikedMedia : 0, gravitySettings.NewsModuleModuleId != null && gravitySettings.NewsModuleTabId != null, _communityID, _fullControl, gravitySettings.EnableCommunityMode, false);


                        // Sends the notification with the portal, reporter, module, media id,
                        // report type and thumbnail URL.
                        Notifications.pellelixNotifications.SendMediaReportedNotification(_portalSettings.PortalId, _currentUser, _moduleId, _mediaId, Cs.report_type_Media, _media.ThumbUrl);

                        _resultReport = DotNetNuke.Services.Localization.Localization.GetString("resultReportCreated", reportFor);
                    }
                    else if (res == 2)
                    {

                        _resultReport = DotNetNuke.Services.Localization.Localization.GetString("resultReportAlready", reportFor);
                    }






                    //Return success message
                    response = Cs.json_open + Cs.json_success + Cs.json_report_message + _resultReport + Cs.quote + Cs.json_close;

                }
                else
                {
                    response = Cs.error_incorrect_module_config;
                }

            }
            catch (Exception ex)
            {
                response = Cs.error_server_error + JsonConvert.SerializeObject(ex.Message) + Cs.json_close;
            }

        }

        /// <summary>
        /// Returns a gallery's title, description, media count and a single sharing choice derived
        /// from its security rows. The caller needs upload permission plus edit permission on the
        /// gallery unless it has full control.
        /// </summary>
        public void GetGalleryData(HttpContext context, ref string response)
        {

            //Return Message
            try
            {
                if (!Int32.TryParse(context.Request[Cs.galleryId], out _galleryId))
                {
                    response = Cs.error_gallery_ID_is_zero;
                    return;
                }

                //Check permissionss
                if (!_fullControl)
                {
                    // Permissions are looked up only in this branch. With full control the check
                    // is skipped, so _permissions keeps the object built by the constructor.
                    _permissions = PermissionsDB.GetPermissions(_portalSettings.PortalId, _moduleId, _currentUser.UserID, _fullControl);

                    // Both conditions are required: the module-level upload flag and per-gallery
                    // edit permission. Missing either one gives the no-permissions error.
                    if (!_permissions.AllowToUpload || !GalleryPermissionsDataDB.GetGalleryEditPermissionbyUserID(_currentUser.UserID, _galleryId))
                    {
                        response = Cs.error_no_permissions;
                        return;
                    }
                }

                CacheController.GetGravitySettingsFromCache(_portalSettings.PortalId, _moduleId, ref gravitySettings, _QController);

                if (gravitySettings.ModuleID != 0)
                {

                    // Its Title and Description are decoded below the same way as in GetMediaData.
                    GalleryInfo _galleryInfo = _QController.LoadGalleryInfoByGalleryID(_portalSettings.PortalId, _galleryId, false);


                    // Only Tables[0] is read; each row's security key decides the sharing choice
                    // sent to the client.
                    DataSet dsSecurity = DataAcess.SelectGallerySharing(_galleryId);

                    string _checkbox = "";

                    // With no rows at all, the choice falls back to gallery owner.
                    if (dsSecurity.Tables[0].Rows.Count > 0)
                    {
                        // Each row adds at most one token: the first of owner, everybody,
                        // authenticated and shared that its key contains as a substring. A key
                        // with a user id appended, as SaveGalleryData writes them, still contains
                        // its token, but an earlier token in that order wins if the key also
                        // contains it.
                        foreach (DataRow dr in dsSecurity.Tables[0].Rows)
                        {
                            if (dr[Cs.securityKey].ToString().Contains(Cs.gallery_owner))
                            {
                                _checkbox += Cs.gallery_owner;
                            }
                            else if (dr[Cs.securityKey].ToString().Contains(Cs.everybody))
                            {
                                _checkbox += Cs.everybody;
                            }
                            else if (dr[Cs.securityKey].ToString().Contains(Cs.authenticated))
                            {
                                _checkbox += Cs.authenticated;
                            }
                            else if (dr[Cs.securityKey].ToString().Contains(Cs.gallery_shared))
                            {
                                _checkbox += Cs.gallery_shared;
                            }
                        }

                        // The joined tokens collapse to one with the priority owner, then
                        // everybody, then authenticated, then shared. For example, rows that add
                        // only the shared token and the everybody token end as everybody, provided
                        // the joined text contains no owner token. Rows matching none of the four
                        // add nothing, and the result then falls to owner.
                        if (_checkbox.Contains(Cs.gallery_owner))
                        {
                            _checkbox = Cs.gallery_owner;
                        }
                        else if (_checkbox.Contains(Cs.everybody))
                        {
                            _checkbox = Cs.everybody;
                        }
                        else if (_checkbox.Contains(Cs.authenticated))
                        {
                            _checkbox = Cs.authenticated;
                        }
                        else if (_checkbox.Contains(Cs.gallery_shared))
                        {
                            _checkbox = Cs.gallery_shared;
                        }
                        else
                        {
                            _checkbox = Cs.gallery_owner;
                        }
                    }
                    else
                    {
                        _checkbox = Cs.gallery_owner;
                    }

                    // The media count is sent as the string from MediaToDisplay.ToString() passed
                    // through HtmlDecode, so the client receives a quoted number rather than a
                    // JSON number.
                    response = Cs.json_open
                        + Cs.json_success
                        + Cs.json_gallery_title + JsonConvert.SerializeObject(HttpContext.Current.Server.HtmlDecode(_galleryInfo.Title)) + ","
                        + Cs.json_description + JsonConvert.SerializeObject(HttpContext.Current.Server.HtmlDecode(_galleryInfo.Description)) + ","
                        + Cs.json_checkbox + JsonConvert.SerializeObject(_checkbox) + ","
                        + Cs.json_mediacount + JsonConvert.SerializeObject(HttpContext.Current.Server.HtmlDecode(_galleryInfo.MediaToDisplay.ToString()))
                        + Cs.json_close;
                }
                else
                {
                    response = Cs.error_incorrect_module_config;
                }

            }
            catch (Exception ex)
            {
                response = Cs.error_server_error + JsonConvert.SerializeObject(ex.Message) + Cs.json_close;
            }

        }

        /// <summary>
        /// Updates a gallery's title and description and, unless the sharing choice is the
        /// not-applicable option, rewrites its sharing rows.
        /// </summary>
        public void SaveGalleryData(HttpContext context, ref string response)
        {

            //Return Message
            try
            {
                // TryParse sets _galleryId to 0 when it fails, so the second test holds whenever
                // the first does. The branch runs exactly when the id does not parse.
                if (!Int32.TryParse(context.Request[Cs.galleryId], out _galleryId) && _galleryId == 0)
                {
                    response = Cs.error_gallery_ID_is_zero;
                    return;
                }

                string _galleryTitle = string.Empty;
                string _description = string.Empty;


                //Check permissionss
                if (!_fullControl)
                {
                    // Same module-level and per-gallery check as GetGalleryData, but a failure
                    // returns the gallery-specific permission error.
                    _permissions = PermissionsDB.GetPermissions(_portalSettings.PortalId, _moduleId, _currentUser.UserID, _fullControl);

                    if (!_permissions.AllowToUpload || !GalleryPermissionsDataDB.GetGalleryEditPermissionbyUserID(_currentUser.UserID, _galleryId))
                    {
                        response = Cs.error_no_gallery_permissions;
                        return;
                    }
                }

                _galleryTitle = context.Request.Params[Cs.title];
                _description = context.Request.Params[Cs.description];

                CacheController.GetGravitySettingsFromCache(_portalSettings.PortalId, _moduleId, ref gravitySettings, _QController);

                if (gravitySettings.ModuleID != 0)
                {
                    // Both fields are always HtmlEncoded here; galleries have no HTML editor
                    // branch.
                    DataAcess.UpdateGalleryData(_galleryId, HttpContext.Current.Server.HtmlEncode(_galleryTitle), HttpContext.Current.Server.HtmlEncode(_description));

                    // The sharing choice. Cs.optionNA leaves the existing rows untouched.
                    string groupBox = context.Request.Params[Cs.groupBox];

                    // Any other value first deletes all sharing rows and then inserts the rows for
                    // the chosen option. A value matching none of the four options, including a
                    // missing one, leaves the gallery with no sharing rows, which GetGalleryData
                    // then reports as owner.
                    if (groupBox != Cs.optionNA)
                    {
                        //Delete permisions
                        DataAcess.DeleteGallerySharing(_galleryId);

                        //Insert all permissions
                        if (groupBox == Cs.gallery_owner)
                        {
                            // Owner: a single row with the owner key.
                            DataAcess.InsertGallerySecurity(_galleryId, Cs.gallery_owner);
                        }
                        else if (groupBox == Cs.gallery_shared)
                        {
                            // Shared: the bare shared key plus a shared key suffixed with the
                            // current user's id.
                            DataAcess.InsertGallerySecurity(_galleryId, Cs.gallery_shared);
                            DataAcess.InsertGallerySecurity(_galleryId, Cs.gallery_shared + _currentUser.UserID.ToString());
                        }
                        else if (groupBox == Cs.authenticated)
                        {
                            // Authenticated: three rows, each key suffixed with the current user's
                            // id.
                            DataAcess.InsertGallerySecurity(_galleryId, Cs.gallery_shared + _currentUser.UserID.ToString());
                            DataAcess.InsertGallerySecurity(_galleryId, Cs.owner_oauth + _currentUser.UserID.ToString());
                            DataAcess.InsertGallerySecurity(_galleryId, Cs.authenticated + _currentUser.UserID.ToString());
                        }
                        else if (groupBox == Cs.everybody)
                        {
                            // Everybody: the user-suffixed shared key plus the bare everybody key.
                            // These four branches match those in CreateGallery and need to stay in
                            // step with the key matching in GetGalleryData.
                            DataAcess.InsertGallerySecurity(_galleryId, Cs.gallery_shared + _currentUser.UserID.ToString());
                            DataAcess.InsertGallerySecurity(_galleryId, Cs.everybody);
                        }
                    }



                    //Return success message
                    response = Cs.json_open + Cs.json_success + Cs.gallery_saved_success + Cs.json_close;

                    //Clear media cache
                    CacheController.ClearGalleryCacheByPortal(_portalSettings.PortalId);
                }//if no settings found
                else
                {
                    response = Cs.error_incorrect_module_config;
                }

            }
            catch (Exception ex)
            {
                response = Cs.error_server_error + JsonConvert.SerializeObject(ex.Message) + Cs.json_close;
            }

        }

        /// <summary>
        /// Deletes a gallery only when its MediaToDisplay count is 0, under the same permission
        /// rule as SaveGalleryData.
        /// </summary>
        public void DeleteGalleryData(HttpContext context, ref string response)
        {

            //Return Message
            try
            {
                if (!Int32.TryParse(context.Request[Cs.galleryId], out _galleryId))
                {
                    response = Cs.error_gallery_ID_is_zero;
                    return;
                }

                //Check permissionss
                if (!_fullControl)
                {
                    _permissions = PermissionsDB.GetPermissions(_portalSettings.PortalId, _moduleId, _currentUser.UserID, _fullControl);

                    if (!_permissions.AllowToUpload || !GalleryPermissionsDataDB.GetGalleryEditPermissionbyUserID(_currentUser.UserID, _galleryId))
                    {
                        response = Cs.error_no_gallery_permissions;
                        return;
                    }
                }

                CacheController.GetGravitySettingsFromCache(_portalSettings.PortalId, _moduleId, ref gravitySettings, _QController);

                if (gravitySettings.ModuleID != 0)
                {
                    // The count that decides the deletion comes from the loaded gallery info, not
                    // from the request.
                    GalleryInfo _galleryInfo = _QController.LoadGalleryInfoByGalleryID(_portalSettings.PortalId, _galleryId, false);

                    //Delete gallery only if there are no media in it
                    if (_galleryInfo.MediaToDisplay == 0)
                    {
                        // Success reuses the gallery-saved message, and the portal's gallery cache
                        // is cleared only on this path. A non-empty gallery instead gets
                        // Cs.gallery_not_deleted_success written as is, without the json open and
                        // close pieces around it, and the cache is not cleared.
                        DataAcess.DeleteGallery(_galleryId);

                        //Return success message
                        response = Cs.json_open + Cs.json_success + Cs.gallery_saved_success + Cs.json_close;
                        //Clear media cache
                        CacheController.ClearGalleryCacheByPortal(_portalSettings.PortalId);
                    }
                    else { response = Cs.gallery_not_deleted_success; return; }

                }
                else
                {
                    response = Cs.error_incorrect_module_config;
                }

            }
            catch (Exception ex)
            {
                response = Cs.error_server_error + JsonConvert.SerializeObject(ex.Message) + Cs.json_close;
            }

        }

        /// <summary>
        /// Creates a gallery in a category for the current user and gives that user permissions on
        /// it. It then makes the gallery's folder, writes its sharing rows and optional
        /// social-group link, and links it to the module when the settings require it.
        /// </summary>
        public void CreateGallery(HttpContext context, ref string response)
        {

            //Return Message
            try
            {
                // A numeric category id is required before anything else is read.
                if (!Int32.TryParse(context.Request[Cs.categoryId], out _categoryId))
                {
                    response = Cs.error_gallery_category_ID_is_zero;
                    return;
                }

                string _galleryTitle = string.Empty;
                string _description = string.Empty;

                _galleryTitle = context.Request.Params[Cs.title];
                _description = context.Request.Params[Cs.description];

                // An empty or missing title stops creation before settings are read or anything is
                // written.
                if (string.IsNullOrEmpty(_galleryTitle))
                {
                    response = Cs.error_no_title;
                    return;
                }

                string groupBox = context.Request.Params[Cs.groupBox];

                // No sharing choice means owner-only sharing.
                if (string.IsNullOrEmpty(groupBox))
                {
                    groupBox = Cs.gallery_owner;
                }

                // Optional social group id; it is checked and converted only after the gallery
                // exists.
                string socialGroupId = context.Request.Params[Cs.dropDownSocialGroups];

                CacheController.GetGravitySettingsFromCache(_portalSettings.PortalId, _moduleId, ref gravitySettings, _QController);

                if (gravitySettings.ModuleID != 0)
                {
                    //Create gallery
                    Int32 _galleryId = DataAcess.InsertGallery(_portalSettings.PortalId, _categoryId, HttpContext.Current.Server.HtmlEncode(_galleryTitle), HttpContext.Current.Server.HtmlEncode(_description), _currentUser.UserID);
                    // The local _galleryId declared just above holds the new id and hides the
                    // field of the same name, which stays unchanged. The creator is then given
                    // permissions on the new gallery, with both boolean arguments set to true.
                    GalleryPermissionsDataDB.InsertUpdateGalleryUserPermissions(_currentUser.UserID, _galleryId, true, true);

                    //Create gallery directory
                    System.IO.Directory.CreateDirectory(_portalSettings.HomeDirectoryMapPath.ToString() + Cs.upload_root + _categoryId + Cs.db2fs + _galleryId);
                    //Create gallery permission
                    if (groupBox == Cs.gallery_owner)
                    {
                        // The folder created above sits under the portal's home directory and is
                        // built from upload_root, the category id, db2fs and the gallery id.
                        // Directory.CreateDirectory also creates any missing parent folders and
                        // does nothing if the folder already exists. The sharing rows follow the
                        // same four options as SaveGalleryData, and an unknown value writes none.
                        DataAcess.InsertGallerySecurity(_galleryId, Cs.gallery_owner);
                    }
                    else if (groupBox == Cs.gallery_shared)
                    {
                        DataAcess.InsertGallerySecurity(_galleryId, Cs.gallery_shared);
                        DataAcess.InsertGallerySecurity(_galleryId, Cs.gallery_shared + _currentUser.UserID.ToString());
                    }
                    else if (groupBox == Cs.authenticated)
                    {
                        DataAcess.InsertGallerySecurity(_galleryId, Cs.gallery_shared + _currentUser.UserID.ToString());
                        DataAcess.InsertGallerySecurity(_galleryId, Cs.owner_oauth + _currentUser.UserID.ToString());
                        DataAcess.InsertGallerySecurity(_galleryId, Cs.authenticated + _currentUser.UserID.ToString());
                    }
                    else if (groupBox == Cs.everybody)
                    {
                        DataAcess.InsertGallerySecurity(_galleryId, Cs.gallery_shared + _currentUser.UserID.ToString());
                        DataAcess.InsertGallerySecurity(_galleryId, Cs.everybody);
                    }

                    //Hook up with social group if present
                    if (!string.IsNullOrEmpty(socialGroupId) && socialGroupId != Cs.optionNA)
                    {
                        // Convert.ToInt32 throws on a non-numeric group id. The catch then returns
                        // a server error, and the gallery, folder and sharing rows written above
                        // remain.
                        DataAcess.InsertGallerySocialGroupSecurity(_galleryId, Convert.ToInt32(socialGroupId));
                    }

                    // When the module shows all galleries of its categories, no explicit module
                    // link is saved; otherwise the new gallery is linked to this module.
                    if (!gravitySettings.CategoryDisplayAllGalleries)
                    {
                        _QController.SaveModuleGallery(_moduleId, _galleryId);
                    }



                    //Return success message
                    response = Cs.json_open + Cs.json_success + Cs.gallery_created_success + Cs.json_close;

                    //Clear media cache
                    CacheController.ClearGalleryCacheByPortal(_portalSettings.PortalId);

                }//if no settings found
                else
                {
                    response = Cs.error_incorrect_module_config;
                }

            }
            catch (Exception ex)
            {
                response = Cs.error_server_error + JsonConvert.SerializeObject(ex.Message) + Cs.json_close;
            }

        }

        /// <summary>
        /// Returns a category's title, description and gallery count, with the permission checked
        /// against the category instead of a gallery.
        /// </summary>
        public void GetCategoryData(HttpContext context, ref string response)
        {

            //Return Message
            try
            {
                if (!Int32.TryParse(context.Request[Cs.categoryId], out _categoryId))
                {
                    response = Cs.error_category_ID_is_zero;
                    return;
                }

                //Check permissionss
                if (!_fullControl)
                {
                    _permissions = PermissionsDB.GetPermissions(_portalSettings.PortalId, _moduleId, _currentUser.UserID, _fullControl);

                    // Needs the module upload flag plus per-category edit permission; both are
                    // skipped with full control.
                    if (!_permissions.AllowToUpload || !CategoryPermissionsDataDB.GetCategoryEditPermissionbyUserID(_currentUser.UserID, _categoryId))
                    {
                        response = Cs.error_no_permissions;
                        return;
                    }
                }

                CacheController.GetGravitySettingsFromCache(_portalSettings.PortalId, _moduleId, ref gravitySettings, _QController);

                if (gravitySettings.ModuleID != 0)
                {
                    // Title and description come back decoded, and the gallery count is sent as a
                    // quoted string, like the media count in GetGalleryData.
                    CategoryInfo _categoryInfo = _QController.LoadCategoryInfo(_portalSettings.PortalId, _categoryId);

                    //Return success message
                    response = Cs.json_open + Cs.json_success
                        + Cs.json_category_title + JsonConvert.SerializeObject(HttpContext.Current.Server.HtmlDecode(_categoryInfo.Title)) + ","
                        + Cs.json_category_description + JsonConvert.SerializeObject(HttpContext.Current.Server.HtmlDecode(_categoryInfo.Description)) + ","
                        + Cs.json_galleryCount + JsonConvert.SerializeObject(HttpContext.Current.Server.HtmlDecode(_categoryInfo.GalleriesToDisplay.ToString()))
                        + Cs.json_close;
                }
                else
                {
                    response = Cs.error_incorrect_module_config;
                }

            }
            catch (Exception ex)
            {
                response = Cs.error_server_error + JsonConvert.SerializeObject(ex.Message) + Cs.json_close;
            }

        }

        /// <summary>
        /// Updates a category's title and description, both HtmlEncoded, after the permission check
        /// and a required title.
        /// </summary>
        public void SaveCategoryData(HttpContext context, ref string response)
        {

            //Return Message
            try
            {
                if (!Int32.TryParse(context.Request[Cs.categoryId], out _categoryId))
                {
                    response = Cs.error_category_ID_is_zero;
                    return;
                }

                //Check permissionss
                if (!_fullControl)
                {
                    _permissions = PermissionsDB.GetPermissions(_portalSettings.PortalId, _moduleId, _currentUser.UserID, _fullControl);

                    if (!_permissions.AllowToUpload || !CategoryPermissionsDataDB.GetCategoryEditPermissionbyUserID(_currentUser.UserID, _categoryId))
                    {
                        response = Cs.error_no_category_permissions;
                        return;
                    }
                }

                string _title = context.Request.Params[Cs.title];
                string _description = context.Request.Params[Cs.description];

                // The title check comes after the permission check, so a user without rights gets
                // the permission error even when the title is empty.
                if (string.IsNullOrEmpty(_title))
                {
                    response = Cs.error_no_category_title;
                    return;
                }

                CacheController.GetGravitySettingsFromCache(_portalSettings.PortalId, _moduleId, ref gravitySettings, _QController);

                if (gravitySettings.ModuleID != 0)
                {
                    DataAcess.UpdateCategoryData(_categoryId, HttpContext.Current.Server.HtmlEncode(_title), HttpContext.Current.Server.HtmlEncode(_description));

                    //Return success message
                    response = Cs.json_open + Cs.json_success + Cs.category_saved_success + Cs.json_close;

                    //Clear media cache
                    CacheController.ClearGalleryCacheByPortal(_portalSettings.PortalId);
                }
                else
                {
                    response = Cs.error_incorrect_module_config;
                }

            }
            catch (Exception ex)
            {
                response = Cs.error_server_error + JsonConvert.SerializeObject(ex.Message) + Cs.json_close;
            }

        }

        /// <summary>
        /// Removes a category only when its GalleriesToDisplay count is 0.
        /// </summary>
        public void DeleteCategoryData(HttpContext context, ref string response)
        {

            //Return Message
            try
            {
                if (!Int32.TryParse(context.Request[Cs.categoryId], out _categoryId))
                {
                    response = Cs.error_category_ID_is_zero;
                    return;
                }

                //Check permissionss
                if (!_fullControl)
                {
                    _permissions = PermissionsDB.GetPermissions(_portalSettings.PortalId, _moduleId, _currentUser.UserID, _fullControl);

                    if (!_permissions.AllowToUpload || !CategoryPermissionsDataDB.GetCategoryEditPermissionbyUserID(_currentUser.UserID, _categoryId))
                    {
                        response = Cs.error_no_category_permissions;
                        return;
                    }
                }

                CacheController.GetGravitySettingsFromCache(_portalSettings.PortalId, _moduleId, ref gravitySettings, _QController);

                if (gravitySettings.ModuleID != 0)
                {
                    CategoryInfo _categoryInfo = _QController.LoadCategoryInfo(_portalSettings.PortalId, _categoryId);

                    //Delete category only if there are no galleries in it

                    if (_categoryInfo.GalleriesToDisplay == 0)
                    {
                        DataAcess.DeleteCategory(_categoryId);
                    }

                    //Return success message
                    response = Cs.json_open + Cs.json_success + Cs.category_deleted_success + Cs.json_close;
                    //Clear media cache
                    CacheController.ClearGalleryCacheByPortal(_portalSettings.PortalId);
                }
                else
                {
                    response = Cs.error_incorrect_module_config;
                }

            }
            catch (Exception ex)
            {
                response = Cs.error_server_error + JsonConvert.SerializeObject(ex.Message) + Cs.json_close;
            }

        }

        /// <summary>
        /// Creates a category for the current user, links it to this module and gives the creator
        /// permissions on it. For users without full control, only the module upload flag is
        /// checked.
        /// </summary>
        public void CreateCategory(HttpContext context, ref string response)
        {

            //Return Message
            try
            {


                //Check permissionss
                if (!_fullControl)
                {
                    _permissions = PermissionsDB.GetPermissions(_portalSettings.PortalId, _moduleId, _currentUser.UserID, _fullControl);

                    if (!_permissions.AllowToUpload)
                    {
                        response = Cs.error_no_create_category_permissions;
                        return;
                    }
                }

                string _title = context.Request.Params[Cs.title];
                string _description = context.Request.Params[Cs.description];

                if (string.IsNullOrEmpty(_title))
                {
                    response = Cs.error_no_title;
                    return;
                }

                CacheController.GetGravitySettingsFromCache(_portalSettings.PortalId, _moduleId, ref gravitySettings, _QController);

                if (gravitySettings.ModuleID != 0)
                {
                    // The local _categoryId holds the new id and hides the field of the same name.
                    // The order is insert, then module link, then creator permissions, because
                    // each later step needs the id that InsertCategory returns.
                    Int32 _categoryId = DataAcess.InsertCategory(_portalSettings.PortalId, HttpContext.Current.Server.HtmlEncode(_title), HttpContext.Current.Server.HtmlEncode(_description), _currentUser.UserID);
                    _QController.SaveModuleCategory(_moduleId, _categoryId);
                    CategoryPermissionsDataDB.InsertUpdateCategoryUserPermissions(_currentUser.UserID, _categoryId, true, true);

                    //Return success message
                    response = Cs.json_open + Cs.json_success + Cs.category_created_success + Cs.json_close;

                    //Clear media cache
                    CacheController.ClearGalleryCacheByPortal(_portalSettings.PortalId);

                }
                else
                {
                    response = Cs.error_incorrect_module_config;
                }
            }
            catch (Exception ex)
            {
                response = Cs.error_server_error + JsonConvert.SerializeObject(ex.Message) + Cs.json_close;
            }

        }

        /// <summary>
        /// Validates the request and dispatches it. The steps run in a fixed order, and each one
        /// relies on what the earlier ones stored: command name, module id, portal settings,
        /// current user, then the full-control flag. Any failed step sets an error text and returns
        /// without dispatching.
        /// </summary>
        private void ValidateCommand(string command, HttpContext context, ref string _response)
        {
            if (!_supportedCommands.Contains(command))
            {
                _response = Cs.error_unsupported_command;
                return;
            }
            else
            {
                // Every command needs the module id, both for the settings lookup and for the
                // full-control check below.
                if (!Int32.TryParse(context.Request[Cs.moduleId], out _moduleId))
                {
                    _response = Cs.error_no_module_configuration;
                    return;
                }

                // Portal settings and the user are read from context.Items, not from the request
                // parameters. A missing entry casts to null and is rejected.
                _portalSettings = (PortalSettings)context.Items[Cs.portal_settings];

                //Check required objects
                if (_portalSettings == null)
                {
                    _response = Cs.error_no_portal_configuration;
                    return;
                }

                _currentUser = (UserInfo)context.Items[Cs.user_info];
                // DNN uses UserID -1 for an anonymous user, so anonymous calls are rejected here
                // along with a missing user object.
                if (_currentUser == null || _currentUser.UserID == -1)
                {
                    _response = Cs.error_no_user;
                    return;
                }

                // Full control goes to super users, members of the portal's administrator role, or
                // holders of the module permission named by Cs.editPermissionKeyName. The || chain
                // short-circuits, so GetModule is called only when the first two tests fail. The
                // flag is computed once here and read by every command method.
                _fullControl = _currentUser.IsSuperUser || PortalSecurity.IsInRole(_portalSettings.AdministratorRoleName) || ModulePermissionController.HasModulePermission(new ModuleController().GetModule(_moduleId).ModulePermissions, Cs.editPermissionKeyName);

                // Each command name in the constructor's list maps to exactly one method, which
                // writes its result into _response.
                switch (command)
                {
                    case Cs.commandGetMediaData:
                        GetMediaData(context, ref _response);
                        break;
                    case Cs.commandSaveMediaData:
                        SaveMediaData(context, ref _response);
                        break;
                    case Cs.commandDeleteMediaData:
                        DeleteMediaData(context, ref _response);
                        break;
                    case Cs.commandGetGalleryData:
                        GetGalleryData(context, ref _response);
                        break;
                    case Cs.commandDeleteGalleryData:
                        DeleteGalleryData(context, ref _response);
                        break;
                    case Cs.commandSaveGalleryData:
                        SaveGalleryData(context, ref _response);
                        break;
                    case Cs.commandCreateGallery:
                        CreateGallery(context, ref _response);
                        break;
                    case Cs.commandGetCategoryData:
                        GetCategoryData(context, ref _response);
                        break;
                    case Cs.commandSaveCategoryData:
                        SaveCategoryData(context, ref _response);
                        break;
                    case Cs.commandCreateCategory:
                        CreateCategory(context, ref _response);
                        break;
                    case Cs.commandDeleteCategoryData:
                        DeleteCategoryData(context, ref _response);
                        break;
                    case Cs.commandReportMedia:
                        ReportMedia(context, ref _response);
                        break;

                    // Reached only for a listed command that has no case here. It answers with a
                    // different error text than the list check at the top.
                    default:
                        _response = Cs.error_unsupported_command_text;
                        break;
                }

            }
        }

        /// <summary>
        /// Entry point for each request: dispatch first, then send whatever _response holds as
        /// UTF-8 JSON.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            // The command comes from Params, so it can be sent in the query string or in a form
            // post.
            ValidateCommand(context.Request.Params[Cs.command], context, ref this._response);
            context.Response.ContentType = Cs.json;
            context.Response.ContentEncoding = System.Text.Encoding.UTF8;
            context.Response.Write(this._response);
        }

        /// <summary>
        /// Returning false makes ASP.NET create a new handler for each request, which the
        /// per-request fields above depend on.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Sets up the empty response, the accepted command list, the controller and a default
        /// permissions object before ProcessRequest runs.
        /// </summary>
        public EditMediaData() : base()
        {
            _response = string.Empty;
            // Adding a command takes three changes: an entry in this list, a case in
            // ValidateCommand, and the method that case calls.
            _supportedCommands = new List<string>(){Cs.commandGetMediaData,
            Cs.commandSaveMediaData,Cs.commandDeleteMediaData,Cs.commandGetGalleryData,Cs.commandSaveGalleryData,Cs.commandDeleteGalleryData,Cs.commandGetCategoryData,Cs.commandSaveCategoryData,Cs.commandCreateGallery, Cs.commandCreateCategory, Cs.commandDeleteCategoryData,Cs.commandReportMedia};
            _QController = new GravityGalleryController();
            _permissions = new UserPremissionClass();
        }
    }


}
