/*
 * Serves a gallery and social box's AJAX calls as an ASP.NET handler that always answers with a
 * JSON text. ProcessRequest checks the module id ("tid"), the portal settings and the user taken
 * from HttpContext.Items. It then resolves the culture and the resource files, loads the module
 * permissions and passes the "hh" command to DispatchRequest. DispatchRequest picks one operation:
 * listing, adding, editing, deleting or voting on comments, rating or liking media, friend and
 * follow requests, or journal likes and listings. Every operation writes its JSON into the shared
 * result field, and ProcessRequest's finally block sends that field back even when a step returns
 * early. The operations read the context, portalSettings, user and premissions fields, so those
 * must be set before dispatch.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.Configuration;
using System.Web.Hosting;
using System.Web.SessionState;
using System.Web.Security;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Xml;
using System.IO;
using System.Net;
using System.Web.Script.Serialization;

using Newtonsoft.Json;

using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Localization;
using DotNetNuke.Security.Roles;
using DotNetNuke.Entities.Controllers;

using LanraVex.Modules.LanraVexGallery.FrameworkHelpers;

#region Social Media Box webservice
namespace LanraVex.Modules.LanraVexGallery.Services {
    /// <summary>
    /// Because IsReusable returns false, each request gets its own instance, so the fields below
    /// can hold one request's state. IRequiresSessionState makes context.Session available for the
    /// per-session vote, rating and like markers.
    /// </summary>
    public class SocialMediaBox : IHttpHandler, IRequiresSessionState {
        /// <summary>
        /// Holds a default object until ProcessRequest replaces it with the result of
        /// PermissionsDB.GetPermissions. The default is only still in place if ProcessRequest
        /// returned before that call.
        /// </summary>
        private UserPremissionClass premissions = new UserPremissionClass();
        private PortalSettings portalSettings;
        private UserInfo user;
        /// <summary>
        /// Only DispatchRequest sets this, and only for the "#friend" and "#fol" commands, after
        /// the "u" user id is found in the portal.
        /// </summary>
        private UserInfo targetUser;
        private CommentsDataDB commentController = new CommentsDataDB();
        /// <summary>
        /// Takes the raw "loc" request value even when that value does not name a known culture.
        /// Where it is empty, date formatting falls back to the portal's default language.
        /// </summary>
        private string localLanguage = "";
        /// <summary>
        /// The only response body. Each operation assigns it and ProcessRequest writes it in its
        /// finally block. A path that never assigns it sends an empty body.
        /// </summary>
        private string result = "";
        /// <summary>
        /// Resource file for localized messages. ProcessRequest checks the SocialMediaBox resource
        /// after the comments-list one, so the SocialMediaBox file wins when both exist.
        /// </summary>
        private string localResourceFile = "";
        /// <summary>
        /// Stays "~/" when no GravityGallery resource file is found. It is passed to the comment
        /// token renderer in AddComment.
        /// </summary>
        private string galleryResourceFile = "~/";
        /// <summary>
        /// Set by ProcessRequest only after the module id, portal settings and user have been
        /// checked. Every operation method reads the request and session through it.
        /// </summary>
        private HttpContext context = null;
        private int moduleId = 0;
        /// <summary>
        /// Application root that always ends in a slash, for example "/" for a root site or
        /// "/site/" for a virtual directory. Used to build journal request URLs.
        /// </summary>
        private string AppVirtualDNNPath = "";
        /// <summary>
        /// Gets the comments of a journal entry (request value "j") or a gallery picture (request
        /// value "p"), with "j" taking priority. The result text starts with an array of commenter
        /// entries, then `],"Field":[`, then the comment entries, and ends with `]}`. Any empty or
        /// failed lookup yields "[]".
        /// </summary>
        public void ListComments() {
            try {
                int journalId = 0;

                // journalId is reused below to hold the picture id when "j" does not parse.
                if (int.TryParse(context.Request["j"], out journalId)) {
                    try {
                        DataSet journalDs = CommentsDataDB.GetJournalCommentsByJournalID(portalSettings.PortalId, journalId);
                        // The "[]" answer is also used when the stored procedure returns no table
                        // at all, so the client cannot tell an empty journal from a missing one.
                        if (journalDs.Tables.Count == 0 || journalDs.Tables[0].Rows.Count == 0) {
                            result = "[]";
                        }
                        else {
                            StringBuilder journalJson = new StringBuilder();
                            journalJson.Append("[");

                            // ToTable(true, ...) keeps only distinct combinations of the three
                            // columns. Two comment rows with the same CommentID, Comment and
                            // UserName therefore give one commenter entry.
                            DataTable dtComments = journalDs.Tables[0].DefaultView.ToTable(true, "CommentID", "Comment", "UserName");
                            foreach (DataRow dtrComment in dtComments.Rows) {
                                // The id is written unquoted from the raw column value. The Text
                                // goes through JsonConvert so quotes and backslashes in it are
                                // escaped.
                                journalJson.Append("{\"id\":" + dtrComment["CommentID"] + ",");
                                journalJson.Append("\"Text\":");
                                journalJson.Append(JsonConvert.SerializeObject(dtrComment["Comment"]));
                                // The profile picture URL takes its UserId query value from the
                                // CommentID column, the same column used for id.
                                journalJson.Append(",\"Image\":\"" + ProfilePictureHandler.GetProfilePictureHandler() + "?UserId=" + dtrComment["CommentID"].ToString() + "\"");
                                journalJson.Append(",\"Url\":" + JsonConvert.SerializeObject(DotNetNuke.Common.Globals.UserProfileURL(Convert.ToInt32(dtrComment["CommentID"])))+ "},");
                            }
                            // Drops the comma after the last commenter object. The distinct table
                            // has at least one row here because the source table was checked to be
                            // non-empty.
                            journalJson.Remove(journalJson.Length - 1, 1);

                            journalJson.Append("],\"Field\":[");
                            // Walks every source row, not the distinct table, so each comment gets
                            // its own Field entry even when commenters repeat.
                            foreach (DataRow dtrComment in journalDs.Tables[0].Rows) {
                                journalJson.Append("{\"Id\":" + dtrComment["AuthorId"] + ",");
                                journalJson.Append("\"UserId\":\"" + dtrComment["CommentID"] + "\",");
                                // CreateSpecificCulture throws for a name it does not know, for
                                // example an unrecognised "loc" value. That exception lands in the
                                // catch below and the answer becomes "[]".
                                journalJson.Append("\"Date\":" + JsonConvert.SerializeObject(Convert.ToDateTime(dtrComment["AddedOn"]).ToString(CultureInfo.CreateSpecificCulture(string.IsNullOrEmpty(localLanguage)?portalSettings.DefaultLanguage : localLanguage))) + ",");
                                // The verbatim strings match the two-character text sequences
                                // backslash-n, backslash-t and backslash-r, not real newline or
                                // tab characters. Comment turns both \n and \r sequences into
                                // <br/> inside a paragraph, while CommentText converts only \n and
                                // keeps \r.
                                journalJson.Append("\"Comment\":" + JsonConvert.SerializeObject("<p>" + dtrComment["CommentShort"].ToString().Replace(@"\n", "<br/>").Replace(@"\t", "").Replace(@"\r", "<br/>") + "</p>") + ",");
                                journalJson.Append("\"CommentText\":" + JsonConvert.SerializeObject(dtrComment["CommentShort"].ToString().Replace(@"\n", "<br/>").Replace(@"\t", "")) + "},");
                            }
                            journalJson.Remove(journalJson.Length - 1, 1);
                            journalJson.Append("]}");

                            result = journalJson.ToString();

                            // The distinct copy is disposed separately from its source DataSet.
                            dtComments.Dispose();
                        }
                        journalDs.Dispose();
                    }
                    catch {
                        // Any failure inside the journal branch, including formatting and lookup
                        // errors, is reported as an empty list rather than as an error message.
                        result = "[]";
                    }
                }
                else if (int.TryParse(context.Request["p"], out journalId)) {
                    // Picture comments are gated by the module's ShowComments permission, and
                    // journal comments are not. The return still leaves the outer try normally.
                    if (!premissions.ShowComments) {
                        result = "[]";
                        return;
                    }
                    try {
                        // AvatarProvider chooses the commenter image: 0 adds no Image field, 1
                        // uses Gravatar, and any other value uses the local profile picture
                        // handler at 64 by 64.
                        SmbSettings objSmb = SocialMediaBoxController.GetSmbSettings(portalSettings.PortalId, moduleId);

                        DataSet ds = CommentsDataDB.GetNestedCommentsByPictureID(portalSettings.PortalId, journalId);
                        if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0) {
                            StringBuilder journalJson = new StringBuilder();
                            journalJson.Append("[");
                            // The distinct view here is keyed on EmailAddress instead of UserName,
                            // because the email is needed to build Gravatar hashes.
                            DataTable dtComments = ds.Tables[0].DefaultView.ToTable(true, "CommentID", "Comment", "EmailAddress");
                            foreach (DataRow dtrComment in dtComments.Rows) {
                                // Rows with an empty CommentID get no entry in this loop. The
                                // second loop writes a generated entry for them if they are
                                // approved top-level comments.
                                if (!string.IsNullOrEmpty(dtrComment["CommentID"].ToString())) {
                                    journalJson.Append("{\"id\":" + dtrComment["CommentID"] + ",");
                                    journalJson.Append("\"Text\":");
                                    journalJson.Append(JsonConvert.SerializeObject(dtrComment["Comment"]));
                                    if(objSmb.AvatarProvider!=0) {
                                        string imageSourceUrl = "";
                                        if (objSmb.AvatarProvider == 1) {
                                            // HashPasswordForStoringInConfigFile with "MD5"
                                            // returns the hash as uppercase hex. The next line
                                            // lowercases it to form the Gravatar path.
                                            string md5Data = FormsAuthentication.HashPasswordForStoringInConfigFile(dtrComment["EmailAddress"].ToString().Trim(), "MD5");
                                            imageSourceUrl = String.Format("https://www.gravatar.com/avatar/{0}", md5Data.Trim().ToLower());
                                        } else {
                                            imageSourceUrl = ProfilePictureHandler.GetProfilePictureHandler() + "?UserId=" + dtrComment["CommentID"].ToString() + "&h=64&w=64";
                                        }
                                        journalJson.Append(",\"Image\":\"" + imageSourceUrl + "\"");                                    
                                    }
                                    journalJson.Append(",\"Url\":" + JsonConvert.SerializeObject(DotNetNuke.Common.Globals.UserProfileURL(Convert.ToInt32(dtrComment["CommentID"]))) + "},");
                                }
                            }
                            // A second builder keeps the Field list apart. Commenter entries that
                            // the next loop generates can then still be appended to journalJson,
                            // ahead of the Field list.
                            StringBuilder journalComments = new StringBuilder();
                            journalComments.Append("],\"Field\":[");
                            // Becomes true only if at least one row passes the filter below. When
                            // none does, the whole answer is "[]" even if commenter entries were
                            // built.
                            bool useComments = false;
                            foreach (DataRow dtrComment in ds.Tables[0].Rows) {
                                // Only approved comments that are not replies reach the Field
                                // list, so replies and unmoderated comments are never listed here.
                                if (!Convert.ToBoolean(dtrComment["IsReply"]) && Convert.ToBoolean(dtrComment["Approved"])) {
                                    useComments = true;
                                    journalComments.Append("{\"Id\":" + dtrComment["AuthorId"] + ",");
                                    if (string.IsNullOrEmpty(dtrComment["CommentID"].ToString())) {
                                        // Generates a commenter entry whose id is the AuthorId
                                        // with the text "123" appended, so AuthorId 42 becomes
                                        // 42123. The UserId written below repeats the same text so
                                        // the two lists match. This entry has no Url field.
                                        journalJson.Append(
                                            "{\"id\":" + dtrComment["AuthorId"] + "123,");
                                        journalJson.Append("\"Text\":");
                                        journalJson.Append(
                                            JsonConvert.SerializeObject(dtrComment["Comment"]));
                                        if (objSmb.AvatarProvider != 0) {
                                            string imageSourceUrl = "";

                                            // This generated entry always uses a Gravatar URL over
                                            // http, whatever the nonzero AvatarProvider value,
                                            // because no profile picture exists to point to.
                                            imageSourceUrl =
                                                string.Format(
                                                    "http://www.gravatar.com/avatar/{0}",
                                                    FormsAuthentication.HashPasswordForStoringInConfigFile(
                                                            dtrComment["EmailAddress"].ToString().Trim(), "MD5")
                                                        .Trim()
                                                        .ToLower());

                                            journalJson.Append(",\"Image\":\"" + imageSourceUrl + "\"");
                                        }
                                        journalJson.Append("},");
                                        journalComments.Append("\"UserId\":\"" + dtrComment["AuthorId"] + "123\",");
                                    }
                                    else {
                                        journalComments.Append("\"UserId\":\"" + dtrComment["CommentID"] + "\",");
                                    }
                                    // AddedOn is converted from UTC to the portal's time zone
                                    // before formatting. The journal branch formats its date
                                    // without that conversion.
                                    journalComments.Append("\"Date\":" + JsonConvert.SerializeObject(DateTimeHelpers.GetTimeFromUtc(Convert.ToDateTime(dtrComment["AddedOn"]), portalSettings).ToString(CultureInfo.CreateSpecificCulture(string.IsNullOrEmpty(localLanguage) ? portalSettings.DefaultLanguage : localLanguage))) + ",");
                                    // Comment uses the stored FormatedComment HTML as is, and
                                    // CommentText uses the stored short text.
                                    journalComments.Append("\"Comment\":" + JsonConvert.SerializeObject(dtrComment["FormatedComment"]) + ",");
                                    journalComments.Append("\"CommentText\":" + JsonConvert.SerializeObject(dtrComment["CommentShort"]) + "},");
                                }
                            }
                            // When useComments is true at least one commenter entry was appended,
                            // so this strips that entry's trailing comma. The next line strips the
                            // last Field entry's comma.
                            journalJson.Remove(journalJson.Length - 1, 1);
                            journalComments.Remove(journalComments.Length - 1, 1);
                            journalComments.Append("]}");
                            if (useComments) {
                                // Joining the two builders gives the combined
                                // commenters-then-Field text described for this method.
                                result = journalJson.ToString() + journalComments.ToString();
                            }
                            else {
                                result = "[]";
                            }
                            dtComments.Dispose();
                        }
                        else {
                            result = "[]";
                        }
                        ds.Dispose();
                    }
                    catch {
                        // Any failure in the picture branch, including the settings lookup, is
                        // reported as an empty list.
                        result = "[]";
                    }
                }
                else {
                    // Neither "j" nor "p" held an integer, so there is nothing to list.
                    result = "[]";
                }
            }
            catch (Exception ex) {
                // Only failures outside the two inner try blocks reach here; they return the
                // exception message in an Error field.
                result = "{\"Error\":" + JsonConvert.SerializeObject(ex.Message) + "}";
            }

        }
        /// <summary>
        /// Adds a comment, either to a journal entry ("j", saved through the journal comment
        /// service) or to a gallery item ("p", inserted into the gallery comments table). Both
        /// paths need a non-empty "nc" text. Anonymous users may first have to pass reCAPTCHA. A
        /// successful answer is {"Error":"","Result":{...},...}.
        /// </summary>
        public void AddComment() {
            string newComment = context.Request.Params["nc"];
            if (newComment == null)
                newComment = string.Empty;
            else
                newComment = newComment.Trim();
            // A "pcId" value that is missing, not an integer or not positive leaves 0, which means
            // the comment has no parent.
            int ParentCommentID = 0;
            if (context.Request["pcId"] != null)
                Int32.TryParse(context.Request["pcId"], out ParentCommentID);

            // "hn" equal to "#media" marks a picture page. Only then is the rendered comment HTML
            // added to the answer, and the journal-post setting is taken from the gallery
            // settings.
            bool IsPicture = (context.Request.Params["hn"] == "#media") ? true : false;
            try {
                SmbSettings objSmb = SocialMediaBoxController.GetSmbSettings(portalSettings.PortalId, moduleId);
                GravityGallerySettings gravitySettings = new GravityGalleryController().LoadSettings(moduleId);
                // reCAPTCHA is checked only for anonymous users (UserID -1), and only when gallery
                // settings exist for the module (ModuleID not 0) and turn the check on.
                if (gravitySettings.ModuleID != 0 && gravitySettings.UseGoogleRecaptchaOnComments && user.UserID == -1) {
                    // "us" carries the reCAPTCHA token that the browser widget produced.
                    string googleResponse = context.Request.Params["us"];
                    if (string.IsNullOrEmpty(googleResponse)) {
                        result = "{\"Error\":" + JsonConvert.SerializeObject("Please confirm that you are not a robot.") + "}";
                        return;
                    }

                    GalleryPortalSettings portalSet = new GalleryPortalSettings();
                    // Fills portalSet by reference from the cache so the portal's reCAPTCHA secret
                    // key is available.
                    CacheController.GetGalleryPortalSettingsFromCache(portalSettings.PortalId, ref portalSet);
                    // Sends the secret key and the token to Google's siteverify endpoint, with the
                    // URL first passed through ApiIntegration.WebServiceUrl.Of under the
                    // "ReCaptcha" key. A network or HTTP failure throws into the outer catch.
                    string sUrl = new WebClient().DownloadString(ApiIntegration.WebServiceUrl.Of("ReCaptcha", "https://www.google.com/recaptcha/api/siteverify?secret=" + portalSet.GoogleReCaptchaSecretKey + "&response=" + googleResponse));
                    ReCaptchtaResponse objResponse = new JavaScriptSerializer().Deserialize<ReCaptchtaResponse>(sUrl);
                    // Any response that is not a success stops here before the comment text is
                    // even checked.
                    if (!objResponse.Success) {
                        result = "{\"Error\":" + JsonConvert.SerializeObject("The reCAPTCHA validation has failed.") + "}";
                        return;
                    }
                }

                // The emptiness check runs after the reCAPTCHA check, so an anonymous user with an
                // empty comment is first asked to pass the challenge.
                if (string.IsNullOrEmpty(newComment)) {
                    result = "{\"Error\":" + JsonConvert.SerializeObject(Localization.GetString("emptyComment.Message.Text", localResourceFile, localLanguage)) + "}";
                    return;
                }
                else {
                    // Comments are cut to 2000 characters, so a 2500-character comment keeps its
                    // first 2000. Tabs are removed after the cut, so the stored text can end up
                    // shorter than 2000.
                    if (newComment.Length > 2000)
                        newComment = newComment.Substring(0, 2000);

                    newComment = newComment.Replace("\t", "");
                }
                // The lambdas below capture entry itself, not its current value.
                // makeUnregisteratedComment must therefore run only after entry has been parsed
                // from "j" or "p"; otherwise PictureID would be 0.
                int entry = 0;
                // Builds the comment object for both paths. On the journal path it is used only to
                // render HTML for the answer, and on the gallery path it is the record that gets
                // inserted.
                Func<MediaComment> makeUnregisteratedComment = () => {
                    var theComment = new MediaComment();
                    theComment.PortalID = portalSettings.PortalId;
                    theComment.PictureID = entry;

                    // Name and email come from the "txtTitle" and "txtTitle2" fields. Registered
                    // users fall back to their profile display name and email, and anonymous users
                    // fall back to empty strings.
                    string authorName = context.Request.Params["txtTitle"];
                    string authorEmail = context.Request.Params["txtTitle2"];

                    if (user.UserID != -1) {
                        theComment.UserID = user.UserID;
                        theComment.IsAuthorRegistrated = true;
                        theComment.AuthorName = string.IsNullOrEmpty(authorName) ? user.DisplayName : authorName;
                        theComment.AuthorEmail = string.IsNullOrEmpty(authorEmail) ? user.Email : authorEmail;
                    } else {
                        theComment.UserID = null;
                        theComment.IsAuthorRegistrated = false;
                        theComment.AuthorName = string.IsNullOrEmpty(authorName) ? "" : authorName;
                        theComment.AuthorEmail = string.IsNullOrEmpty(authorEmail) ? "" : authorEmail;
                    }

                    // Records the caller's address as reported by ASP.NET.
                    theComment.AuthorIP = context.Request.UserHostAddress.ToString();
                    theComment.RawComment = newComment;
                    // The raw text is HTML-encoded before newlines become <br/>, so markup typed
                    // by the user is shown as text. RawComment keeps the unencoded text.
                    theComment.FormatedComment = "<p>" + HttpUtility.HtmlEncode(newComment).Replace("\n", "<br/>") + "</p>";
                    theComment.DateAdded = DateTime.UtcNow;
                    // New comments start approved. The gallery path turns this off when the module
                    // requires moderation.
                    theComment.Approved = true;

                    // Non-positive parent ids leave ParentCommentID unset, so the comment is top
                    // level.
                    if (ParentCommentID > 0)
                        theComment.ParentCommentID = ParentCommentID;

                    return theComment;
                };
                // Renders one comment with the theme's details template. The snippet between the
                // SingleCommentInList and EndComment markers gets the comment's token values, and
                // the result is wrapped in a gallery_comment div. If the template file does not
                // exist the result is an empty string. The gallery cache is cleared either way.
                Func<MediaComment, string> RenderComment = (MediaComment theComment) => {
                    string ret = "";

                    List<string> tokens = new List<string>();
                    GravityGalleryCommentsTemplate commentsTemplate = new GravityGalleryCommentsTemplate();


                    // The template path is built from the module's ThemeFolder and DetailsTemplate
                    // settings.
                    string detailsTemplatePath = HostingEnvironment.MapPath(@"Themes/" + gravitySettings.ThemeFolder + @"/" + gravitySettings.DetailsTemplate);
                    if (File.Exists(detailsTemplatePath)) {
                        StreamReader sr = new StreamReader(detailsTemplatePath);
                        try {
                            string fileContent = sr.ReadToEnd();
                            // Both markers must be present. The slice starts a fixed number of
                            // characters after the start marker's index and ends at the first
                            // EndComment marker after that point. Without both markers,
                            // SingleCommentInList keeps the template object's initial value.
                            if (fileContent.Contains("<!--SingleCommentInList-->") && fileContent.Contains("<!--EndComment-->")) {
                                commentsTemplate.SingleCommentInList = fileContent.Substring(fileContent.IndexOf("<!--SingleCommentInList-->") + 39);
                                commentsTemplate.SingleCommentInList = commentsTemplate.SingleCommentInList.Substring(0, commentsTemplate.SingleCommentInList.IndexOf("<!--EndComment-->"));
                            }
                        }
                        catch { }
                        finally {
                            // Errors while reading or slicing the template are swallowed, and the
                            // reader is closed in both cases, so rendering goes on with whatever
                            // snippet was set.
                            sr.Close();
                        }
                        // Collects the tokens used in the snippet first, then substitutes only
                        // those with the comment, permission and settings values.
                        GravityTokens.ScanTemplateGravitiyGalleryTokens(commentsTemplate.SingleCommentInList, ref tokens);

                        // The hidden comment_data span carries the comment id and the HTML-encoded
                        // raw text as data attributes, next to the rendered snippet.
                        ret = "<div class=\"gallery_comment\">" + "<span class=\"comment_data\" data-id=\"" + theComment.CommentID + "\" data-raw=\"" + HttpUtility.HtmlEncode(theComment.RawComment) + "\"></span>" + GravityTokens.ReplaceSingleCommentTokens(commentsTemplate.SingleCommentInList, tokens, gravitySettings, theComment, portalSettings.PortalId, moduleId, theComment.PictureID, premissions, portalSettings, galleryResourceFile, null) + "</div>";
                    } 
                    CacheController.ClearGalleryCacheByPortal(portalSettings.PortalId);
                    return ret;
                };
                // When "j" holds an integer the comment goes to a journal entry and the method
                // ends inside this block. The gallery path below runs only when "j" is absent or
                // not an integer.
                if (int.TryParse(context.Request["j"], out entry)) {
                    // "h" names the journal list the entry was shown in: "#global", "#profiles" or
                    // "#groups". Any other value ends with "Unknown journal list.".
                    string journalMode = context.Request.Form["h"];
                    string mediaIdParam = context.Request["m"];
                    int mediaId;
                    int listOwnerId;
                    bool isAdministrator = false;
                    bool canComment = false;
                    // The media id "m" is required even on the journal path, because the journal
                    // list queries are filtered by it.
                    if (mediaIdParam == null || !int.TryParse(mediaIdParam, out mediaId)) {
                        result = "{\"Error\":\"The media ID is missing.\"}";
                        return;
                    }
                    // Only signed-in users (UserID above 0) may comment on journals.
                    // Administrators are flagged so that the group membership check below does not
                    // apply to them.
                    if (user.UserID > 0) {
                        isAdministrator = user.IsInRole(portalSettings.AdministratorRoleName);
                        canComment = true;
                    }
                    else {
                        result = "{\"Error\":" + JsonConvert.SerializeObject(Localization.GetString("loginToComment.Message.Text", localResourceFile, localLanguage)) + "}";
                        return;
                    }

                    DataSet journalDs = new DataSet();
                    using (SqlConnection dbConn = ConnectionManager.GetDBConnection()) {
                        switch (journalMode) {
                            case "#global":
                                // The journal id is passed as text and used as the list filter, so
                                // the query returns the entry only if it is visible in that list.
                                journalDs = SocialMediaBoxDB.Journal_ListForSummary(portalSettings.PortalId, mediaId, user.UserID, entry.ToString());
                                break;
                            case "#profiles":
                                string listOwnerParam = context.Request.Form["p"];
                                // For profile lists the form value "p" is the profile owner's user
                                // id.
                                if (listOwnerParam == null || !int.TryParse(listOwnerParam, out listOwnerId)) {
                                    result = "{\"Error\":\"The profile ID is missing.\"}";
                                    return;
                                }
                                journalDs = SocialMediaBoxDB.Journal_ListForProfile(listOwnerId, portalSettings.PortalId, mediaId, user.UserID, entry.ToString());
                                break;
                            case "#groups":
                                listOwnerParam = context.Request.Form["p"];
                                if (listOwnerParam == null || !int.TryParse(listOwnerParam, out listOwnerId)) {
                                    result = "{\"Error\":\"The group ID is missing.\"}";
                                    return;
                                }
                                journalDs = SocialMediaBoxDB.Journal_ListForGroup(listOwnerId, portalSettings.PortalId, mediaId, user.UserID, entry.ToString());
                                // For group lists the form value "p" is the group's role id.
                                // Non-administrators must hold that role, otherwise commenting is
                                // refused below.
                                RoleInfo groupRole = new RoleController().GetRole(listOwnerId, portalSettings.PortalId);
                                if (!isAdministrator && (user.UserID == -1 || !user.IsInRole(groupRole.RoleName))) {
                                    canComment = false;
                                }
                                break;
                            default:
                                result = "{\"Error\":\"Unknown journal list.\"}";
                                return;
                        }
                    }
                    // Refuses when the list query returned no row for the entry or the group check
                    // failed. The query result must contain at least one table.
                    if (journalDs.Tables[0].Rows.Count == 0 || !canComment) {
                        result = "{\"Error\":\"You cannot comment on this journal entry.\"}";
                        return;
                    }
                    try {
                        // Journal comments carry local server time (DateTime.Now), while gallery
                        // comments use UTC.
                        DotNetNuke.Services.Journal.CommentInfo journalComment = new DotNetNuke.Services.Journal.CommentInfo();
                        journalComment.JournalId = entry;
                        journalComment.Comment = newComment;
                        journalComment.DateCreated = journalComment.DateUpdated = DateTime.Now;
                        journalComment.UserId = user.UserID;
                        // The CommentId of the saved comment is then read from this same object to
                        // build the answer.
                        PELLELIXJournalController.SaveComment(journalComment);

                        // This comment object is only used to render HTML for the answer. Nothing
                        // is inserted into the gallery comments table on the journal path.
                        MediaComment theComment = makeUnregisteratedComment();
                        theComment.CommentID = journalComment.CommentId;
                        theComment.DateAdded = journalComment.DateCreated;

                        // The Result object describes the current user. The Comment text is
                        // wrapped in a paragraph with newlines turned into <br/> but is not
                        // HTML-encoded here, and the Date uses the portal's CultureCode rather
                        // than DefaultLanguage.
                        result = "{\"Error\":\"\",\"Result\":"
                                 + "{\"id\":\"" + user.UserID + "\""
                                 + ",\"Text\":" + JsonConvert.SerializeObject(user.DisplayName)
                                 + ",\"Image\":\"" + ProfilePictureHandler.GetProfilePictureHandler() + "?UserId=" + user.UserID + "\""
                                 + ",\"Url\":" + JsonConvert.SerializeObject(DotNetNuke.Common.Globals.UserProfileURL(user.UserID)) + "},"
                                 + "\"CommentID\":" + journalComment.CommentId
                                 + ",\"Comment\":" + JsonConvert.SerializeObject("<p>" + journalComment.Comment.Replace("\n", "<br/>") + "</p>")
                                 + ",\"Date\":" + JsonConvert.SerializeObject(journalComment.DateCreated.ToString(CultureInfo.CreateSpecificCulture(string.IsNullOrEmpty(localLanguage) ? portalSettings.CultureCode : localLanguage)))
                                 + (IsPicture ? ",\"TheCommentAsHtml\":" + JsonConvert.SerializeObject(RenderComment(theComment)) : "")
                                 + "}";
                    }
                    catch (Exception) {
                        // Any failure while saving or building the answer replaces it with the
                        // localized "not added" message. The cache is still cleared below.
                        result = "{\"Error\":" + JsonConvert.SerializeObject(Localization.GetString("journalCommentNotAdded.Message.Text", localResourceFile, localLanguage)) + "}";
                    }
                    CacheController.ClearGalleryCacheByPortal(portalSettings.PortalId);
                    return;
                }

                // Gallery comments need the module's AllowToComment permission. This check comes
                // after the reCAPTCHA and empty-text checks.
                if (!premissions.AllowToComment) {
                    result = "{\"Error\":" + JsonConvert.SerializeObject(Localization.GetString("create.NoAccess.Text", localResourceFile, localLanguage)) + "}";
                    return;
                }
                // "p" is the gallery item id. The error text reused here is the rating module's
                // missing-media-id message.
                if (!int.TryParse(context.Request["p"], out entry)) {
                    result = "{\"Error\":" + JsonConvert.SerializeObject(Localization.GetString("updateRatingMediaID.Message.Text", localResourceFile, localLanguage)) + "}";
                    return;
                }

                MediaComment unreg = makeUnregisteratedComment();

                // With moderation turned on the comment is stored unapproved. The author then sees
                // the moderation notice prefixed below, and the uploader is not notified.
                if (gravitySettings.ModuleID != 0 && gravitySettings.CommentsMustBeApproved) {
                    unreg.Approved = false;
                }

                // Insert returns the new comment id, and 0 means the insert failed.
                int c = CommentsDataDB.Insert(unreg);
                if (c == 0) {
                    result = "{\"Error\":" + JsonConvert.SerializeObject(Localization.GetString("commentedNotAdded.Message.Text", localResourceFile, localLanguage)) + "}";
                    return;
                }
                // Notifications need gallery settings for the module. The media item is loaded
                // only when at least one kind of notification is turned on.
                if (gravitySettings.ModuleID != 0) {
                    if (gravitySettings.SendNewCommentNotification || gravitySettings.SendCommentNotificationToMediaUploader) {
                        var tabId = 0;
                        // Uses the caller's "tabId" when it is an integer, otherwise the portal's
                        // active tab.
                        if (!int.TryParse(context.Request.Params["tabId"], out tabId))
                            tabId = portalSettings.ActiveTab.TabID;

                        GalleryMedia m = DataAcess.LoadSingleMediaWithInfo(unreg.PictureID, string.Empty);
                        int repliedToUserId = 0;
                        // For a reply, the parent comment's registered author is passed to the
                        // notification. Anonymous parents, or no parent at all, give 0.
                        if (unreg.ParentCommentID.HasValue && unreg.ParentCommentID.Value > 0) {
                            var parentComment = CommentsDataDB.GetComment(unreg.ParentCommentID.Value);
                            if (parentComment != null && parentComment.UserID.HasValue && parentComment.UserID.Value > 0) {
                                repliedToUserId = parentComment.UserID.Value;
                            }
                        }
                        if (gravitySettings.SendNewCommentNotification) {
                            LanraVex.Modules.LanraVexGallery.Notifications.pellelixNotifications.SendNewCommentNotification(portalSettings.PortalId, user, moduleId, unreg.PictureID, m.GalleryID, m.Title, m.ThumbUrl, unreg.Approved, tabId, unreg.FormatedComment, repliedToUserId, m.UploaderUserID);
                        }

                        // The uploader is told only about approved comments, and never about their
                        // own comments.
                        if (gravitySettings.SendCommentNotificationToMediaUploader && unreg.Approved) {
                            UserInfo mediaUploader = new UserController().GetUser(gravitySettings.PortalID, m.UploaderUserID);
                            if (mediaUploader != null && mediaUploader.UserID != user.UserID) {
                                LanraVex.Modules.LanraVexGallery.Notifications.pellelixNotifications.SendNewCommentNotificationToMdiaUploader(portalSettings.PortalId, user, mediaUploader, moduleId, unreg.PictureID, m.GalleryID, m.Title, m.ThumbUrl, tabId, unreg.FormatedComment);
                            }
                        }
                    }
                }
                // The new id is set only after the notifications, so they are built from the
                // object before it carries its id.
                unreg.CommentID = c;

                // The moderation notice changes only the copy sent back to the author. The stored
                // comment was already inserted with the original text.
                if (!unreg.Approved) {
                    unreg.FormatedComment = "<p>..................................................................<br/>Your comment has been sent to the moderator for approval.</p>" + unreg.FormatedComment;
                    unreg.RawComment = "Your comment has been sent to the moderator for approval. " + unreg.RawComment;
                }

                string imageSourceUrl = "";

                // Avatar choice: provider 1 always uses Gravatar. Any other nonzero provider uses
                // Gravatar for anonymous authors and the profile picture handler for signed-in
                // users. Provider 0 gives no Image field.
                if (objSmb.AvatarProvider != 0) {
                    if (objSmb.AvatarProvider == 1) {
                        string md5Data = FormsAuthentication.HashPasswordForStoringInConfigFile(unreg.AuthorEmail.ToString().Trim(), "MD5");
                        imageSourceUrl = String.Format("https://www.gravatar.com/avatar/{0}", md5Data.Trim().ToLower());
                    } else if (unreg.UserID == null) {
                        string md5Data = FormsAuthentication.HashPasswordForStoringInConfigFile(unreg.AuthorEmail.ToString().Trim(), "MD5");
                        imageSourceUrl = String.Format("https://www.gravatar.com/avatar/{0}", md5Data.Trim().ToLower());
                    } else {
                        imageSourceUrl = ProfilePictureHandler.GetProfilePictureHandler() + "?UserId=" + user.UserID + "&h=64&w=64";
                    }
                }
                // Anonymous authors get the new comment id with "123" appended, so comment 57
                // gives id 57123. Registered authors get their user id. The Date is converted from
                // UTC to portal time before formatting.
                result = "{\"Error\":\"\",\"Result\":"
                         + "{\"id\":" + (unreg.UserID == null ? c.ToString() + "123" : unreg.UserID.ToString()) + ","
                                      + "\"Text\":" + JsonConvert.SerializeObject(unreg.AuthorName) + ""
                                      + (objSmb.AvatarProvider != 0 ? ",\"Image\":" + JsonConvert.SerializeObject(imageSourceUrl) : "")
                                      + ",\"Url\":" + JsonConvert.SerializeObject(DotNetNuke.Common.Globals.UserProfileURL(user.UserID)) + "},"
                         + "\"CommentID\":" + c
                         + ",\"Comment\":" + JsonConvert.SerializeObject(unreg.FormatedComment)
                         + ",\"Date\":" + JsonConvert.SerializeObject(DateTimeHelpers.GetTimeFromUtc(unreg.DateAdded, portalSettings).ToString(CultureInfo.CreateSpecificCulture(string.IsNullOrEmpty(localLanguage) ? portalSettings.DefaultLanguage : localLanguage)))
                                      + (IsPicture ? ",\"TheCommentAsHtml\":" + JsonConvert.SerializeObject(RenderComment(unreg)) : "")
                         + "}";

                // A journal item is posted only for registered users. Pages that are not pictures
                // follow the box's PostCommentToJournal setting, and picture pages follow the
                // gallery's PostCommentNotificationToJournal setting.
                if ((!IsPicture && objSmb.PostCommentToJournal) || (IsPicture && gravitySettings.PostCommentNotificationToJournal)) {
                    if (user.UserID != -1) {

                        int tabId;
                        // The comment is already stored when this check runs. A missing "tabId" or
                        // "journalUrl" replaces the success answer with an error and skips the
                        // cache clearing.
                        if (!int.TryParse(context.Request.Params["tabId"], out tabId)) {
                            result = "{\"Error\":" + JsonConvert.SerializeObject("Locate the journal tab") + "}";
                            return;
                        }
                        string journalUrl = context.Request.Params["journalUrl"];
                        if (string.IsNullOrEmpty(journalUrl)) {
                            result = "{\"Error\":" + JsonConvert.SerializeObject("Comment URL missing") + "}";
                            return;
                        }

                        // For pictures any fragment is cut off and replaced by an anchor to the
                        // new comment, so "page?id=3#top" becomes "page?id=3#comment-57" for
                        // comment 57.
                        if (IsPicture) {
                            if (journalUrl.IndexOf('#') != -1)
                                journalUrl = journalUrl.Remove(journalUrl.IndexOf('#'));

                            journalUrl += "#comment-" + c;
                        }
                        // The item goes to the user's own profile by default. It goes to a social
                        // group only when "jaction" is "#notGroup", "ptip" is "#journal", "vroles"
                        // holds the group's role id and the user is a superuser or a member of
                        // that role.
                        bool publicJournal = true;

                        DotNetNuke.Services.Journal.JournalItem journalItem = new DotNetNuke.Services.Journal.JournalItem();
                        journalItem.UserId = user.UserID;
                        int groupId;
                        if (context.Request.Form["jaction"] == "#notGroup" &&
                            context.Request.Form["ptip"] == "#journal" &&
                            int.TryParse(context.Request.Form["vroles"], out groupId)) {
                            var role = new RoleController().GetRole(groupId, portalSettings.PortalId);
                            if (role != null &&
                                (user.IsSuperUser || user.IsInRole(role.RoleName))) {
                                publicJournal = false;
                                journalItem.SocialGroupId = groupId;
                            }
                        }
                        if (publicJournal)
                            journalItem.ProfileId = user.UserID;

                        journalItem.PortalId = portalSettings.PortalId;
                        journalItem.JournalTypeId = 18;
                        journalItem.SecuritySet = "E,";
                        // The journal item's title is the localized "comment added" text, and its
                        // link is the page URL prepared above.
                        journalItem.Title = Localization.GetString("CommentAdd.Text", localResourceFile, localLanguage);
                        journalItem.ItemData = new DotNetNuke.Services.Journal.ItemData();
                        journalItem.ItemData.Url = journalUrl;

                        // Saves the item through the platform's journal controller for the given
                        // tab.
                        DotNetNuke.Framework.ServiceLocator<DotNetNuke.Services.Journal.IJournalController, DotNetNuke.Services.Journal.JournalController>.Instance.SaveJournalItem(journalItem, tabId);
                    }
                }
                // Reached after both the posted and the not-posted journal cases, so cached
                // gallery pages show the new comment.
                CacheController.ClearGalleryCacheByPortal(portalSettings.PortalId);
            }
            catch (Exception ex) {
                // Exceptions from reCAPTCHA, the settings, the insert or the notifications end
                // here with their message as the Error value.
                result = "{\"Error\":" + JsonConvert.SerializeObject(ex.Message) + "}";
            }

        }
        /// <summary>
        /// Rewrites the text of an existing approved comment when the module grants CommentEditing.
        /// The text rules match AddComment: required, trimmed, at most 2000 characters, tabs
        /// removed. A denied permission answers "[]".
        /// </summary>
        public void EditComment() {
            if (!premissions.CommentEditing) {
                result = "[]";
                return;
            }

            string newComment = context.Request.Params["nc"];
            if (newComment == null)
                newComment = string.Empty;
            else
                newComment = newComment.Trim();
            try {
                int curCommendId = 0;
                // "cId" must be an integer. Otherwise the localized missing-id message is
                // returned.
                if (!int.TryParse(context.Request.Params["cId"], out curCommendId)) {
                    result = "{\"Error\":" + JsonConvert.SerializeObject(Localization.GetString("editCommentNoId.Message.Text", localResourceFile, localLanguage)) + "}";
                    return;
                }
                // The approved check runs before the empty-text and zero-id checks, so an
                // unapproved comment is refused whatever new text was sent.
                MediaComment theComment = CommentsDataDB.GetComment(curCommendId);
                if (!theComment.Approved) {
                    result = "{\"Error\":" + JsonConvert.SerializeObject(Localization.GetString("editCommentNotApproved.Message.Text", localResourceFile, localLanguage)) + "}";
                    return;
                }

                if (string.IsNullOrEmpty(newComment)) {
                    result = "{\"Error\":" + JsonConvert.SerializeObject(Localization.GetString("emptyComment.Message.Text", localResourceFile, localLanguage)) + "}";
                    return;
                }
                else {
                    if (newComment.Length > 2000)
                        newComment = newComment.Substring(0, 2000);

                    newComment = newComment.Replace("\t", "");
                }

                // A loaded comment with CommentID 0 is treated as not found.
                if (theComment.CommentID == 0) {
                    result = "{\"Error\":" + JsonConvert.SerializeObject(Localization.GetString("editCommentNoComment.Message.Text", localResourceFile, localLanguage)) + "}";
                    return;
                }
                // Only the IP, raw text and formatted text change. The author, the date and the
                // approval state keep their stored values.
                theComment.AuthorIP = context.Request.UserHostAddress.ToString();
                theComment.RawComment = newComment;
                // Formatting matches AddComment: HTML-encode, turn newlines into <br/>, wrap in a
                // paragraph.
                theComment.FormatedComment = "<p>" + HttpUtility.HtmlEncode(newComment).Replace("\n", "<br/>") + "</p>";

                // A zero return from Update is treated as a failed save.
                int uc = CommentsDataDB.Update(theComment);

                // On success Text carries the new formatted HTML and Url carries the comment's
                // stored DateAdded, formatted in the request or default culture without a time
                // zone change.
                if(uc != 0)
                    result = "{\"Error\":\"\","
                         + "\"Text\":" + JsonConvert.SerializeObject(theComment.FormatedComment) + ""
                         + ",\"Url\":" + JsonConvert.SerializeObject(theComment.DateAdded.ToString(CultureInfo.CreateSpecificCulture(string.IsNullOrEmpty(localLanguage) ? portalSettings.DefaultLanguage : localLanguage)))
                         + "}";
                else
                    result = "{\"Error\":" + JsonConvert.SerializeObject(Localization.GetString("editCommentSaveFailed.Message.Text", localResourceFile, localLanguage)) + "}";

                // The cache is cleared after both a successful and a failed update.
                CacheController.ClearGalleryCacheByPortal(portalSettings.PortalId);

            } catch (Exception ex) {
                // Exceptions, for example from the lookup or an unknown culture, return their
                // message as the Error value.
                result = "{\"Error\":" + JsonConvert.SerializeObject(ex.Message) + "}";
            }

        }
        /// <summary>
        /// Records a plus or minus vote on an approved comment. A session key per comment makes
        /// repeated clicks toggle or switch the vote. The deltas sent to VoteOnComment follow from
        /// the last vote remembered in this session.
        /// </summary>
        public void CommentVote() {
            try {
                int curCommendId = 0;

                // The missing-id message is shared with EditComment.
                if (!int.TryParse(context.Request.Params["cId"], out curCommendId)) {
                    result = "{\"Error\":" + JsonConvert.SerializeObject(Localization.GetString("editCommentNoId.Message.Text", localResourceFile, localLanguage)) + "}";
                    return;
                }

                MediaComment theComment = CommentsDataDB.GetComment(curCommendId);

                if (theComment.CommentID == 0) {
                    result = "{\"Error\":" + JsonConvert.SerializeObject(Localization.GetString("editCommentNoComment.Message.Text", localResourceFile, localLanguage)) + "}";
                    return;
                }
                if (!theComment.Approved) {
                    result = "{\"Error\":" + JsonConvert.SerializeObject(Localization.GetString("voteCommentNotApproved.Message.Text", localResourceFile, localLanguage)) + "}";
                    return;
                }
                // Any "v" value other than "#vm" counts as a plus vote.
                string voteMode = "#vp";
                if (context.Request.Params["v"] == "#vm")
                    voteMode = "#vm";
                int plus = 1;
                int minus = 0;
                if (voteMode == "#vm") {
                    plus = 0;
                    minus = 1;
                }
                // Example: a first plus vote finds no session marker and sends (+1, 0). A second
                // plus vote finds "#vp" and sends (-1, 0). A minus vote after a plus finds "#vp"
                // and sends (-1, +1), taking back the plus and adding the minus.
                if (context.Session["edscomments_" + curCommendId.ToString()] != null) {
                    if (context.Session["edscomments_" + curCommendId.ToString()].ToString() == "#vp") {
                        plus = -1;
                    }
                    else if (context.Session["edscomments_" + curCommendId.ToString()].ToString() == "#vm") {
                        minus = -1;
                    }
                }
                // Applies both deltas in one call. A zero delta leaves that counter unchanged.
                CommentsDataDB.VoteOnComment(curCommendId, plus, minus);
                // The session marker follows the vote just applied: a new vote stores its mode,
                // and taking back a vote of the same kind clears the marker. Switching sides
                // stores the new mode.
                if (voteMode == "#vp") {
                    if (plus == 1) {
                        context.Session["edscomments_" + curCommendId.ToString()] = "#vp";
                    }
                    else if (plus == -1) {
                        context.Session["edscomments_" + curCommendId.ToString()] = null;
                    }
                }
                else {
                    if (minus == 1) {
                        context.Session["edscomments_" + curCommendId.ToString()] = "#vm";
                    }
                    else if (minus == -1) {
                        context.Session["edscomments_" + curCommendId.ToString()] = null;
                    }
                }
                // The cache is cleared before the answer is set, so the next page load shows the
                // new counts.
                CacheController.ClearGalleryCacheByPortal(portalSettings.PortalId);

                result = "{\"Error\":\"\"}";
            }
            catch (Exception ex) {
                result = "{\"Error\":" + JsonConvert.SerializeObject(ex.Message) + "}";
            }
        }
        /// <summary>
        /// Deletes a journal comment when "j" is an integer, or a gallery comment otherwise.
        /// Journal comments may be deleted by their author or a portal administrator, and gallery
        /// comments need the CommentDeleting permission. A refusal answers "[]".
        /// </summary>
        public void DeleteComment() {
            try {
                int curCommendId = 0;

                // "cId" names the comment in both branches.
                if (!int.TryParse(context.Request.Params["cId"], out curCommendId)) {
                    result = "{\"Error\":\"The comment ID is missing.\"}";
                    return;
                }
                int journalId = 0;
                if (int.TryParse(context.Request["j"], out journalId)) {
                    var comment = PELLELIXJournalController.GetComment(curCommendId);
                    // Ownership is checked against the stored journal comment's UserId.
                    // Administrators may delete any journal comment.
                    if (user.UserID == comment.UserId || user.IsInRole(portalSettings.AdministratorRoleName)) {
                        PELLELIXJournalController.DeleteComment(journalId, curCommendId);
                        result = "{\"Error\":\"\"}";
                    }
                    else {
                        result = "[]";
                    }
                }
                else {
                    if (!premissions.CommentDeleting) {
                        result = "[]";
                        return;
                    }
                    // Delete returns 0 or 1 on success and -1 on failure. Any other return matches
                    // no case and leaves result unassigned, which gives an empty response body.
                    switch (CommentsDataDB.Delete(curCommendId)) {
                        case 0:
                            result = "{\"Error\":\"\"}";
                            break;
                        case 1:
                            result = "{\"Error\":\"\"}";
                            break;
                        case -1:
                            result = "{\"Error\":" + JsonConvert.SerializeObject(Localization.GetString("DeleteCommentFailed.Message.Text", localResourceFile, localLanguage)) + "}";
                            break;
                    }

                    // Only the gallery branch clears the cache. The journal branch changes nothing
                    // cached by the gallery.
                    CacheController.ClearGalleryCacheByPortal(portalSettings.PortalId);
                }
            }
            catch (Exception ex) {
                result = "{\"Error\":" + JsonConvert.SerializeObject(ex.Message) + "}";
            }


        }
        /// <summary>
        /// Saves a 1 to 5 star rating for media "p" when the module grants AllowToRate, and returns
        /// the new average as newRating. A rating stored in the session blocks any further rating
        /// of that media in the same session.
        /// </summary>
        private void AddOrUpdateRating() {
            if (!premissions.AllowToRate) {
                result = "[]";
                return;
            }
            try {
                int midiaId = 0;

                if (!int.TryParse(context.Request["p"], out midiaId)) {
                    result = "{\"Error\":" + JsonConvert.SerializeObject(Localization.GetString("updateRatingMediaID.Message.Text", localResourceFile, localLanguage)) + "}";
                    return;
                }
                int userRating = 0;
                if (!int.TryParse(context.Request.Params["ur"], out userRating)) {
                    result = "{\"Error\":" + JsonConvert.SerializeObject(Localization.GetString("updateRating.Message.Text", localResourceFile, localLanguage)) + "}";
                    return;
                }

                // The range check is inclusive, so 1 and 5 are accepted and 0 or 6 are refused.
                if (userRating < 1 || userRating > 5) {
                    result = "{\"Error\":" + JsonConvert.SerializeObject(Localization.GetString("updateRatingWrongRate.Message.Text", localResourceFile, localLanguage)) + "}";
                    return;
                }

                // The session marker is checked for every caller but only written for anonymous
                // users. Signed-in users can therefore rate again, and UpdateRating decides how
                // repeats count.
                if (context.Session["edsratings_" + midiaId.ToString()] == null) {
                    // UpdateRating returns -1 on failure.
                    if (DataAcess.UpdateRating(user.UserID, midiaId, userRating) != -1) {
                        string baseFolder = VirtualPathUtility.ToAbsolute("~/");
                        decimal mediaRating = DataAcess.GetRating(midiaId);
                        // newRating is written without JSON quoting. A zero average gives the
                        // voteMessageNull text, looked up with the application root as the
                        // resource file. Any other average is formatted with one decimal in the
                        // invariant culture, so 3.667 becomes 3.7.
                        result = "{\"Error\":\"\",\"newRating\":" + (mediaRating == 0 ? Localization.GetString("voteMessageNull.Text", baseFolder) : mediaRating.ToString("F1", CultureInfo.InvariantCulture)) + "}";
                        if (user.UserID == -1)
                            context.Session["edsratings_" + midiaId.ToString()] = userRating;

                        CacheController.ClearGalleryCacheByPortal(portalSettings.PortalId);
                    }
                    else {
                        result = "{\"Error\":" + JsonConvert.SerializeObject(Localization.GetString("updateRatingFailed.Message.Text", localResourceFile, localLanguage)) + "}";
                    }
                } else {
                    result = "{\"Error\":" + JsonConvert.SerializeObject(Localization.GetString("updateRatingFailed.Message.Text", localResourceFile, localLanguage)) + "}";
                }
            }
            catch (Exception ex) {
                result = "{\"Error\":" + JsonConvert.SerializeObject(ex.Message) + "}";
            }

        }
        /// <summary>
        /// Follows or unfollows targetUser for the current user according to "button". Requests
        /// that would not change anything, such as following an already followed user, still answer
        /// with an empty Error. A missing or unknown button gives the same empty Error answer.
        /// </summary>
        private void FollowRequest() {
            string button = context.Request.Params["button"];
            if (button == null || (button != "#follow" && button != "#unfollow")) {
                result = "{\"Error\":\"\"}";
                return;
            }

            try {
                // The relationship is looked up from targetUser toward the current user. Any
                // existing relationship counts as followed here, whatever its status.
                var relationship = DotNetNuke.Framework.ServiceLocator<DotNetNuke.Entities.Users.Social.IRelationshipController, DotNetNuke.Entities.Users.Social.RelationshipController>.Instance.GetFollowingRelationship(targetUser, user);
                if (relationship == null) {
                    if (button == "#follow") {
                        DotNetNuke.Framework.ServiceLocator<DotNetNuke.Entities.Users.Social.IFollowersController, DotNetNuke.Entities.Users.Social.FollowersController>.Instance.FollowUser(targetUser);
                        // The cache is cleared only after a new follow, not after an unfollow.
                        CacheController.ClearGalleryCacheByPortal(portalSettings.PortalId);
                        result = "{\"Error\":\"\"}";
                    } else {
                        result = "{\"Error\":\"\"}";
                    }
                } else {
                    if (button == "#follow") {
                        result = "{\"Error\":\"\"}";
                    } else {
                        DotNetNuke.Framework.ServiceLocator<DotNetNuke.Entities.Users.Social.IFollowersController, DotNetNuke.Entities.Users.Social.FollowersController>.Instance.UnFollowUser(targetUser);
                        result = "{\"Error\":\"\"}";
                    }
                }
            }
            catch (Exception ex) {
                result = "{\"Error\":" + JsonConvert.SerializeObject(ex.Message) + "}";
            }
        }
        /// <summary>
        /// Handles "#add" and "#remove" friend buttons for targetUser. The Message field returns
        /// the resulting state: "Pending", "Friend" or "User". Unknown buttons answer with an empty
        /// Error and no Message.
        /// </summary>
        private void FriendRequest() {
            string button = context.Request.Params["button"];
            if (button == null || (button != "#add" && button != "#remove")) {
                result = "{\"Error\":\"\"}";
                return;
            }

            try {
                // Looks up any friendship between the current user and targetUser, whichever side
                // created it.
                var relationship = DotNetNuke.Framework.ServiceLocator<DotNetNuke.Entities.Users.Social.IRelationshipController, DotNetNuke.Entities.Users.Social.RelationshipController>.Instance.GetFriendRelationship(user, targetUser);
                if (relationship == null) {
                    if (button == "#add") {
                        DotNetNuke.Framework.ServiceLocator<DotNetNuke.Entities.Users.Social.IFriendsController, DotNetNuke.Entities.Users.Social.FriendsController>.Instance.AddFriend(targetUser);
                        CacheController.ClearGalleryCacheByPortal(portalSettings.PortalId);
                        result = "{\"Error\":\"\",\"Message\":\"Pending\"}";
                    } else {
                        result = "{\"Error\":\"\",\"Message\":\"User\"}";
                    }
                } else {
                    if (button == "#add") {
                        // An accepted friendship makes "#add" a no-op that reports "Friend".
                        if (relationship.Status == DotNetNuke.Entities.Users.Social.RelationshipStatus.Accepted) {
                            result = "{\"Error\":\"\",\"Message\":\"Friend\"}";
                        } else {
                            if (relationship.Status == DotNetNuke.Entities.Users.Social.RelationshipStatus.Pending) {
                                // A pending request sent by the current user stays pending. A
                                // pending request from the other user is accepted, which makes
                                // them friends.
                                if (relationship.CreatedByUserID == user.UserID) {
                                    result = "{\"Error\":\"\",\"Message\":\"Pending\"}";
                                } else {
                                    DotNetNuke.Framework.ServiceLocator<DotNetNuke.Entities.Users.Social.IFriendsController, DotNetNuke.Entities.Users.Social.FriendsController>.Instance.AcceptFriend(targetUser);
                                    result = "{\"Error\":\"\",\"Message\":\"Friend\"}";
                                }
                            } else {
                                // A relationship in any other status is sent again as a new friend
                                // request.
                                DotNetNuke.Framework.ServiceLocator<DotNetNuke.Entities.Users.Social.IFriendsController, DotNetNuke.Entities.Users.Social.FriendsController>.Instance.AddFriend(targetUser);
                                result = "{\"Error\":\"\",\"Message\":\"Pending\"}";
                            }
                        }
                    }
                    else {
                        // "#remove" deletes an existing relationship in any status and reports
                        // "User".
                        DotNetNuke.Framework.ServiceLocator<DotNetNuke.Entities.Users.Social.IFriendsController, DotNetNuke.Entities.Users.Social.FriendsController>.Instance.DeleteFriend(targetUser);
                        result = "{\"Error\":\"\",\"Message\":\"User\"}";
                    }
                }
            } catch (Exception ex) {
                result = "{\"Error\":" + JsonConvert.SerializeObject(ex.Message) + "}";
            }
        }
        /// <summary>
        /// Builds the social data for the journal entries listed by the client. For each entry that
        /// has a "u" key it returns the Journal block with its comment URL and permissions, the
        /// author's User block with friend and follow status, and a Likes block. Users and
        /// relationships are cached in dictionaries for the length of the request.
        /// </summary>
        private void GetFollowingFriendsAndgroup() {
            // "t" is a comma-separated list of journal ids. "m" is the media id and "h" names the
            // list mode, as in AddComment.
            string t = context.Request.Form["t"];
            string mid = context.Request.Form["m"];
            string md5 = context.Request.Form["h"];
            string groups = string.Empty;
            int videoId;
            bool following = false;
            bool groupsJournal = false;
            if (mid == null || !int.TryParse(mid, out videoId)) {
                result = "{\"Error\":\"The media ID is missing.\"}";
                return;
            }
            if (t == null) {
                result = "{\"Error\":\"The user list is missing.\"}";
                return;
            }

            // Parts that are not integers are dropped, so "3,x,7" becomes the filter "3,7". If
            // nothing is left, no query runs.
            string[] userIds = t.Split(',');
            int UserId;
            foreach (string id in userIds) {
                if (int.TryParse(id, out UserId)) {
                    groups = groups + UserId.ToString() + ",";
                }
            }
            if (groups.Length == 0) {
                result = "{\"Error\":\"No journal entries were found.\"}";
                return;
            }
            groups = groups.Remove(groups.Length - 1);

            // For signed-in users, following holds the administrator flag, later written as
            // IsAdmin, and groupsJournal holds the comment permission, written as CanComment. Both
            // stay false for anonymous users.
            if (user.UserID > 0) {
                following = user.IsInRole(portalSettings.AdministratorRoleName);
                groupsJournal = true;
            }

            DataSet journalDs = new DataSet();
            using (SqlConnection dbConn = ConnectionManager.GetDBConnection()) {
                switch (md5) {
                    case "#global":
                        journalDs = SocialMediaBoxDB.Journal_ListForSummary(portalSettings.PortalId, videoId, user.UserID, groups);
                        break;
                    case "#profiles":
                        string profileId = context.Request.Form["p"];
                        if (profileId == null || !int.TryParse(profileId, out UserId)) {
                            result = "{\"Error\":\"The profile ID is missing.\"}";
                            return;
                        }
                        // In profile mode the form value "p" is the profile owner's id. It is
                        // parsed into the same UserId variable used for the list above.
                        journalDs = SocialMediaBoxDB.Journal_ListForProfile(UserId, portalSettings.PortalId, videoId, user.UserID, groups);
                        break;
                    case "#groups":
                        profileId = context.Request.Form["p"];
                        if (profileId == null || !int.TryParse(profileId, out UserId)) {
                            result = "{\"Error\":\"The group ID is missing.\"}";
                            return;
                        }
                        journalDs = SocialMediaBoxDB.Journal_ListForGroup(UserId, portalSettings.PortalId, videoId, user.UserID, groups);
                        // In group mode non-administrators lose CanComment unless they are signed
                        // in and hold the group's role.
                        RoleInfo UserRoleInfo = new RoleController().GetRole(UserId, portalSettings.PortalId);
                        if (!following && (user.UserID <= 0 || !user.IsInRole(UserRoleInfo.RoleName))) {
                            groupsJournal = false;
                        }
                        break;
                    default:
                        result = "{\"Error\":\"Unknown journal list.\"}";
                        return;
                }
            }
            // The query result must contain at least one table. No rows means no visible entries.
            if (journalDs.Tables[0].Rows.Count == 0) {
                result = "{\"Error\":\"No journal entries were found.\"}";
                return;
            }

            string likeJson = string.Empty;
            string securityJson = string.Empty;
            Dictionary<string, DotNetNuke.Entities.Users.UserInfo> userCache = new Dictionary<string, DotNetNuke.Entities.Users.UserInfo>();
            Dictionary<int, DotNetNuke.Entities.Users.Social.UserRelationship> relCache = new Dictionary<int, DotNetNuke.Entities.Users.Social.UserRelationship>();
            Dictionary<int, DotNetNuke.Entities.Users.Social.UserRelationship> folCache = new Dictionary<int, DotNetNuke.Entities.Users.Social.UserRelationship>();
            // Base URL for the journal requests that the client makes next, carrying portal,
            // module and language. Each use appends a cmdname and cmdparam.
            string journalBaseUrl = AppVirtualDNNPath + @"DesktopModules/MVC/PersonaBar/SecurityRoles/InvokePellelixJournal/" + portalSettings.PortalId + @"/" + moduleId + @"/?language=" + localLanguage;
            foreach (DataRow dr in journalDs.Tables[0].Rows) {
                // SecurityKey must hold a JSON object of string values. This method has no try
                // block, so a parse error reaches ProcessRequest's catch and its message is
                // returned.
                var jsonResult = JsonConvert.DeserializeObject<Dictionary<string, string>>(dr["SecurityKey"].ToString());
                if (jsonResult.ContainsKey("u")) {
                    // The "u" value is serialized once as a JSON string and reused for both the
                    // Journal and Owner objects.
                    securityJson = JsonConvert.SerializeObject(jsonResult["u"]);
                    UserInfo likeUserInfo;
                    if (userCache.ContainsKey(dr["UserID"].ToString())) {
                        likeUserInfo = userCache[dr["UserID"].ToString()];
                    } else {
                        // The UserID column is unboxed straight to int. The looked-up user, even
                        // when null, is cached by its id text so repeated authors are looked up
                        // once.
                        likeUserInfo = UserController.GetUserById(portalSettings.PortalId, (int)dr["UserID"]);
                        userCache.Add(dr["UserID"].ToString(), likeUserInfo);
                    }

                    // Opens the item object and closes the Journal object. The User and Likes
                    // objects that follow are added as further keys of the same item.
                    likeJson = likeJson + "{\"Journal\":{\"id\":" + dr["JournalId"] + ",\"u\":" + securityJson
                                        + ",\"Date\":" + JsonConvert.SerializeObject(dr["DateCreated"])
                                        + ",\"Owner\":{\"u\":" + securityJson + "},"
                                        + "\"Comments\":{\"Url\":\"" + journalBaseUrl + "&cmdparam=" + dr["JournalId"] + "&media=" + mid + "\"},"
                                        + "\"Permissions\":{\"CanComment\":" + groupsJournal.ToString().ToLower() + ",\"IsAdmin\":" + following.ToString().ToLower() + "}},";

                    // When the author cannot be found, the item has no User key.
                    if (likeUserInfo != null) {
                        likeJson = likeJson + "\"User\":{\"id\":" + likeUserInfo.UserID.ToString()
                                            + ",\"Image\":\"" + ProfilePictureHandler.GetProfilePictureHandler() + "?UserId=" + likeUserInfo.UserID.ToString() + "\""
                                            + ",\"Text\":" + JsonConvert.SerializeObject(likeUserInfo.DisplayName)
                                            + ",\"Date\":" + JsonConvert.SerializeObject(((DateTime)dr["DateUpdated"]).ToShortDateString())
                                            + ",\"Url\":" + JsonConvert.SerializeObject(DotNetNuke.Common.Globals.UserProfileURL(likeUserInfo.UserID)) + ",";

                        // The current user's own entries get no friend or follow buttons.
                        if (user.UserID != -1 && user.UserID == likeUserInfo.UserID) {
                            likeJson += "\"ShowRequest\":\"false\",";
                        } else {
                            likeJson += "\"ShowRequest\":\"true\",";

                            // Relationship statuses and the request URL are added only for
                            // signed-in viewers. Anonymous viewers get ShowRequest true without
                            // them.
                            if (user.UserID != -1) {
                                DotNetNuke.Entities.Users.Social.UserRelationship relCacheVal;
                                if (relCache.ContainsKey(likeUserInfo.UserID))
                                    relCacheVal = relCache[likeUserInfo.UserID];
                                else {
                                    relCacheVal = DotNetNuke.Framework.ServiceLocator<DotNetNuke.Entities.Users.Social.IRelationshipController, DotNetNuke.Entities.Users.Social.RelationshipController>.Instance.GetFriendRelationship(user, likeUserInfo);
                                    relCache.Add(likeUserInfo.UserID, relCacheVal);
                                }
                                if (relCacheVal == null) {
                                    likeJson += "\"RelStatus\":\"User\",";
                                } else {
                                    switch (relCacheVal.Status) {
                                        case DotNetNuke.Entities.Users.Social.RelationshipStatus.Accepted:
                                            likeJson += "\"RelStatus\":\"Friend\",";
                                            break;
                                        case DotNetNuke.Entities.Users.Social.RelationshipStatus.Pending:
                                            // For a pending friendship, "Pending" is shown when
                                            // the relationship's UserId is the viewer, and
                                            // "Accept" otherwise. An accepted one shows "Friend",
                                            // and any other status shows "User".
                                            if (relCacheVal.UserId == user.UserID) {
                                                likeJson += "\"RelStatus\":\"Pending\",";
                                            } else  {
                                                likeJson += "\"RelStatus\":\"Accept\",";
                                            }
                                            break;
                                        default:
                                            likeJson += "\"RelStatus\":\"User\",";
                                            break;
                                    }
                                }

                                DotNetNuke.Entities.Users.Social.UserRelationship folCacheVal;
                                if (folCache.ContainsKey(likeUserInfo.UserID))
                                    folCacheVal = folCache[likeUserInfo.UserID];
                                else {
                                    // Follow state is read from the viewer toward the author. Only
                                    // an accepted relationship shows "Unfollow".
                                    folCacheVal = DotNetNuke.Framework.ServiceLocator<DotNetNuke.Entities.Users.Social.IRelationshipController, DotNetNuke.Entities.Users.Social.RelationshipController>.Instance.GetFollowingRelationship(likeUserInfo, user);
                                    folCache.Add(likeUserInfo.UserID, folCacheVal);
                                }
                                if (folCacheVal == null || folCacheVal.Status != DotNetNuke.Entities.Users.Social.RelationshipStatus.Accepted) {
                                    likeJson += "\"FolStatus\":\"Follow\",";
                                } else {
                                    likeJson += "\"FolStatus\":\"Unfollow\",";
                                }

                                likeJson = likeJson + "\"RequestUrl\":\"" + journalBaseUrl + "&cmdname=usrlist&cmdparam=" + likeUserInfo.UserID.ToString() + "\",";
                            }
                        }
                        // Replaces the comma after the last User field with "}," to close the User
                        // object.
                        likeJson = likeJson.Remove(likeJson.Length - 1) + "},";
                    }

                    // Likes are read from the journal item's XML. Each like node's UserId
                    // attribute is compared to the viewer, so the viewer's own like only sets a
                    // flag and is not listed.
                    DotNetNuke.Services.Journal.JournalItem ji = DotNetNuke.Framework.ServiceLocator<DotNetNuke.Services.Journal.IJournalController, DotNetNuke.Services.Journal.JournalController>.Instance.GetJournalItem(portalSettings.PortalId, user.UserID, (int)dr["JournalId"]);
                    bool journalHasLiked = false;
                    List<UserInfo> liks = new List<UserInfo>();
                    if (ji.JournalXML != null) {
                        XmlNodeList nx = ji.JournalXML.DocumentElement.SelectNodes("//like");
                        if (nx != null) {
                            foreach (XmlNode nod in nx) {
                                int jusrId = Convert.ToInt32(nod.Attributes["UserId"].Value);
                                UserInfo curUser;
                                // Like users go through the same cache as authors, so each user id
                                // is looked up at most once per request.
                                if (userCache.ContainsKey(jusrId.ToString())) {
                                    curUser = userCache[jusrId.ToString()];
                                } else {
                                    curUser = UserController.GetUserById(portalSettings.PortalId, jusrId);
                                    userCache.Add(jusrId.ToString(), curUser);
                                }

                                if (user.UserID == jusrId) {
                                    journalHasLiked = true;
                                } else {
                                    liks.Add(curUser);
                                }
                            }
                        }
                    }

                    // RetStr is the localized summary built from the count of other users' likes
                    // and the viewer's own like flag.
                    likeJson = likeJson + "\"Likes\":{"
                                        + "\"RetStr\":" + JsonConvert.SerializeObject(SocialMediaBoxController.smbCreateLikeMesage(liks.Count, journalHasLiked, SocialMediaBoxController.LoadLikeMessageLocalization(localResourceFile, localLanguage))) + ","
                                        + "\"Like\":" + journalHasLiked.ToString().ToLower() + ",";

                    // The like-list URL is given only when the viewer may comment on the entry.
                    if (groupsJournal) {
                        likeJson = likeJson + "\"Url\":\"" + journalBaseUrl + "&cmdname=grplist&cmdparam=" + dr["JournalId"] + "\",";
                    }

                    // The Array of likers is added only when someone other than the viewer liked
                    // the entry.
                    if (liks.Count > 0) {
                        likeJson = likeJson + "\"Array\":[";
                        foreach (UserInfo u in liks) {
                            likeJson = likeJson + "{\"Image\":\"" + ProfilePictureHandler.GetProfilePictureHandler() + "?UserId=" + u.UserID.ToString() + "\"," +
                                                  "\"Text\":" + JsonConvert.SerializeObject(u.DisplayName) + "," +
                                                  "\"Url\":" + JsonConvert.SerializeObject(DotNetNuke.Common.Globals.UserProfileURL(u.UserID)) + "},";
                        }
                        likeJson = likeJson.Remove(likeJson.Length - 1) + "],";
                    }
                    // Drops the last comma inside Likes, then closes the Likes object and the item
                    // object.
                    likeJson = likeJson.Remove(likeJson.Length - 1) + "}" + "},";
                }
            }

            // Every row lacked a "u" key, so no item was produced.
            if (likeJson.Length == 0) {
                result = "{\"Error\":\"No journal entries were found.\"}";
                return;
            }
            // Wraps the items in an array after removing the comma after the last one.
            result = "{\"Error\":\"\",\"Items\":[" + likeJson.Remove(likeJson.Length - 1) + "]}";
        }
        /// <summary>
        /// Sets the current user's like on journal entry "j" to the "like" flag ("true" or "false",
        /// in any letter case). It answers with the localized summary of the likes.
        /// </summary>
        private void JournalLike() {
            int journalId = 0;
            if (!int.TryParse(context.Request["j"], out journalId)) {
                result = "{\"Error\":\"The journal ID is missing.\"}";
                return;
            }
            bool like = false;
            if (!bool.TryParse(context.Request["like"], out like)) {
                result = "{\"Error\":\"The like value is missing.\"}";
                return;
            }

            // The item is loaded before the try block, so a failure here reaches ProcessRequest's
            // catch rather than the like-failed message.
            DotNetNuke.Services.Journal.JournalItem journalItem = DotNetNuke.Framework.ServiceLocator<DotNetNuke.Services.Journal.IJournalController, DotNetNuke.Services.Journal.JournalController>.Instance.GetJournalItem(portalSettings.PortalId, user.UserID, journalId);
            bool journalHasLiked = false;
            int likesCount = 0;
            if (journalItem.JournalXML != null) {
                XmlNodeList likeNodes = journalItem.JournalXML.DocumentElement.SelectNodes("//like");
                if (likeNodes != null) {
                    // likesCount excludes the viewer's own like: three like nodes, one of them the
                    // viewer's, give 2.
                    likesCount = likeNodes.Count;
                    foreach (XmlNode likeNode in likeNodes) {
                        if (Convert.ToInt32(likeNode.Attributes["UserId"].Value.ToString()) == user.UserID) {
                            journalHasLiked = true;
                            likesCount--;
                        }
                    }
                }
            }
            try {
                // LikeJournalItem is called only when the requested state differs from the current
                // one. The same call is made for both liking and unliking, and the flag is then
                // set to match the request.
                if (like) {
                    if (!journalHasLiked) {
                        PELLELIXJournalController.LikeJournalItem(journalId, user.UserID, user.DisplayName);
                        journalHasLiked = true;
                    }
                }
                else if (journalHasLiked) {
                    PELLELIXJournalController.LikeJournalItem(journalId, user.UserID, user.DisplayName);
                    journalHasLiked = false;
                }
            }
            catch (Exception) {
                result = "{\"Error\":" + JsonConvert.SerializeObject(Localization.GetString("likeJournalFailed.Message.Text", localResourceFile, localLanguage)) + "}";
                return;
            }
            // The summary uses the count of other users' likes and the viewer's state after the
            // change.
            result = "{\"Error\":\"\",\"RetStr\":" + JsonConvert.SerializeObject(SocialMediaBoxController.smbCreateLikeMesage(likesCount, journalHasLiked, SocialMediaBoxController.LoadLikeMessageLocalization(localResourceFile, localLanguage))) + "}";
        }
        /// <summary>
        /// Adds or removes a like on gallery media "m" when the module grants AllowToLike. It
        /// returns the media's like count and the caller's vote. For anonymous users a session
        /// marker lets a second click take the like back.
        /// </summary>
        public void GalleryMediaLike() {
            if (!premissions.AllowToLike) {
                result = "{\"Error\":" + JsonConvert.SerializeObject(Localization.GetString("likeMediaFailed.Message.Text", localResourceFile, localLanguage)) + "}";
                return;
            }
            try {
                int mediaId = 0;
                if (!int.TryParse(context.Request.Params["m"], out mediaId)) {
                    result = "{\"Error\":" + JsonConvert.SerializeObject(Localization.GetString("likeMediaID.Message.Text", localResourceFile, localLanguage)) + "}";
                    return;
                }
                int val = 1;
                // When "val" is missing or not an integer, TryParse sets val to 0, overwriting the
                // initial 1.
                int.TryParse(context.Request.Params["val"], out val);

                // An anonymous user whose session marker is "#l" sends -1 and the marker becomes
                // "#lc". Example: the first click sends val and, if userVote comes back 1, stores
                // "#l". The second click sends -1. A third click finds "#lc" and sends the
                // request's val again.
                if(user.UserID == -1 && context.Session["edslikes_" + mediaId.ToString()] != null && (string)context.Session["edslikes_" + mediaId.ToString()] == "#l") {
                    context.Session["edslikes_" + mediaId.ToString()] = "#lc";
                    val = -1;
                }
                // IncreaseNumberOfLikes applies the change and returns both the new total and the
                // caller's resulting vote.
                UserMediaVotingResult votes = DataAcess.IncreaseNumberOfLikes(mediaId, user.UserID, val);

                if (user.UserID == -1 && votes.userVote == 1) {
                    context.Session["edslikes_" + mediaId.ToString()] = "#l";
                }

                result = "{\"Error\":\"\"," + "\"MediaId\":" + JsonConvert.SerializeObject(mediaId) + "," + "\"MediaLikes\":" + JsonConvert.SerializeObject(votes.mediaLikes) + "," + "\"UserVote\":" + JsonConvert.SerializeObject(votes.userVote) + "}";

                CacheController.ClearGalleryCacheByPortal(portalSettings.PortalId);
            }
            catch (Exception ex) {
                result = "{\"Error\":" + JsonConvert.SerializeObject(ex.Message) + "}";
            }
        } 
        /// <summary>
        /// Routes the "hh" command to its operation. Anonymous users (UserID -1) are refused
        /// friend, follow and journal-like commands. Friend and follow commands first load
        /// targetUser from "u". An unknown or missing command answers "Unknown command.".
        /// </summary>
        private void DispatchRequest(string mode) {

            if (user.UserID == -1) {
                if (mode == "#friend" || mode == "#fol" || mode == "#jlike") {
                    result = "{\"Error\":\"AccessDenied\"}";
                    return;
                }
            }

            if (mode == "#friend" || mode == "#fol") {
                int targetUserId;
                // A missing or non-integer "u" returns the localized box-not-configured message.
                if (context.Request["u"] == null || !int.TryParse(context.Request["u"], out targetUserId)) {
                    result = "{\"Error\":" + JsonConvert.SerializeObject(Localization.GetString("boxIsNotConfigured.Message.Text", localResourceFile, localLanguage)) + "}";
                    return;
                }

                // The target user must exist in the current portal.
                targetUser = UserController.GetUserById(portalSettings.PortalId, targetUserId);
                if (targetUser == null) {
                    result = "{\"Error\":\"The user was not found.\"}";
                    return;
                }
            }

            switch (mode) {
                case "#media":
                    ListComments();
                    break;
                case "#gc":
                    EditComment();
                    break;
                case "#dc":
                    DeleteComment();
                    break;
                case "#ac":
                    AddComment();
                    break;
                case "#upr":
                    AddOrUpdateRating();
                    break;
                case "#vote":
                    CommentVote();
                    break;
                case "#mlike":
                    GalleryMediaLike();
                    break;
                case "#friend":
                    FriendRequest();
                    break;
                case "#fol":
                    FollowRequest();
                    break;
                case "#jlike":
                    JournalLike();
                    break;
                case "#FV":
                    GetFollowingFriendsAndgroup();
                    break;
                default:
                    result = "{\"Error\":\"Unknown command.\"}";
                    break;
            }
        }

        /// <summary>
        /// Runs the checks and setup in a fixed order: module id from "tid", portal settings and
        /// user from HttpContext.Items, language, the context field, the application path,
        /// permissions, culture and resource files, then dispatch. An early return still passes
        /// through the finally block, which writes the result.
        /// </summary>
        public void ProcessRequest(HttpContext context) {
            try {
                if (!int.TryParse(context.Request["tid"], out moduleId)) {
                    result = "{\"Error\":\"The module ID is missing.\"}";
                    return;
                }

                portalSettings = (PortalSettings)context.Items["PortalSettings"];
                if (portalSettings == null) {
                    result = "{\"Error\":\"The portal settings are missing.\"}";
                    return;
                }

                user = (UserInfo)context.Items["UserInfo"];
                if (user == null) {
                    result = "{\"Error\":\"The user info is missing.\"}";
                    return;
                }

                
                // localLanguage is set from "loc" before that value is checked against known
                // cultures, so an unmatched value still reaches the operations' date formatting.
                if (context.Request[@"loc"] != null) {
                    localLanguage = context.Request[@"loc"];
                }
                // Set only here, after the checks above, so the operation methods can read the
                // request through the field.
                this.context = context;
                // ApplicationPath "/" has length 1 and stays "/". A path such as "/site" gets a
                // trailing slash and becomes "/site/".
                AppVirtualDNNPath = context.Request.ApplicationPath + (context.Request.ApplicationPath.Length == 1 ? string.Empty : "/");
                // The permission lookup is told whether the user is a superuser or a portal
                // administrator.
                premissions = PermissionsDB.GetPermissions(portalSettings.PortalId, moduleId, user.UserID, user.IsSuperUser || user.IsInRole(portalSettings.AdministratorRoleName));
                string language_id = string.Empty;
                string subUrl = AppVirtualDNNPath + @"DesktopModules/MVC/LanraVexWebGallery/";
                bool languageResolved = false;
                if (!(context.Request[@"loc"] == null)) {
                    var cultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures);
                    // "loc" must exactly match a specific culture name such as "de-DE". A neutral
                    // name such as "de" is not in the list and falls through to the default
                    // language.
                    if (cultures.Any(culture => culture.Name == context.Request["loc"].ToString())) {
                        language_id = context.Request["loc"].ToString();
                        // Only CurrentCulture is changed; the UI culture is left as it was.
                        Thread.CurrentThread.CurrentCulture = new CultureInfo(language_id);

                        // Each resource file is taken in the requested language if it exists on
                        // disk, otherwise in the portal's default language. If neither exists, the
                        // previous value is kept.
                        if (System.IO.File.Exists(DotNetNuke.Common.Globals.ApplicationMapPath + "/DesktopModules/MVC/LanraVexWebGallery/App_LocalResources/GravityGallery.ascx." + language_id + ".resx")) {
                            galleryResourceFile = subUrl + @"/App_LocalResources/GravityGallery.ascx." + language_id + ".resx";
                        } else if (System.IO.File.Exists(DotNetNuke.Common.Globals.ApplicationMapPath + "/DesktopModules/MVC/LanraVexWebGallery/App_LocalResources/GravityGallery.ascx." + portalSettings.DefaultLanguage + ".resx")) {
                            galleryResourceFile = subUrl + @"/App_LocalResources/GravityGallery.ascx." + portalSettings.DefaultLanguage + ".resx";
                        }

                        if (System.IO.File.Exists(DotNetNuke.Common.Globals.ApplicationMapPath + "/DesktopModules/MVC/LanraVexWebGallery/App_LocalResources/GravityGalleryCommentsList.ascx." + language_id + ".resx")) {
                            localResourceFile = subUrl + @"/App_LocalResources/GravityGalleryCommentsList.ascx." + language_id + ".resx";
                        } else if (System.IO.File.Exists(DotNetNuke.Common.Globals.ApplicationMapPath + "/DesktopModules/MVC/LanraVexWebGallery/App_LocalResources/GravityGalleryCommentsList.ascx." + portalSettings.DefaultLanguage + ".resx")) {
                            localResourceFile = subUrl + @"/App_LocalResources/GravityGalleryCommentsList.ascx." + portalSettings.DefaultLanguage + ".resx";
                        }

                        // Checked after the comments-list file, so an existing SocialMediaBox
                        // resource replaces the path chosen just above.
                        if (System.IO.File.Exists(DotNetNuke.Common.Globals.ApplicationMapPath + "/DesktopModules/MVC/LanraVexWebGallery/App_LocalResources/SocialMediaBox.ascx." + language_id + ".resx")) {
                            localResourceFile = subUrl + @"/App_LocalResources/SocialMediaBox.ascx." + language_id + ".resx";
                        } else if (System.IO.File.Exists(DotNetNuke.Common.Globals.ApplicationMapPath + "/DesktopModules/MVC/LanraVexWebGallery/App_LocalResources/SocialMediaBox.ascx." + portalSettings.DefaultLanguage + ".resx")) {
                            localResourceFile = subUrl + @"/App_LocalResources/SocialMediaBox.ascx." + portalSettings.DefaultLanguage + ".resx";
                        }
                        languageResolved = true;
                    }
                }

                // When "loc" is missing or unmatched, the thread culture and the resource files
                // use the portal's default language.
                if (!languageResolved) {
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(portalSettings.DefaultLanguage);
                    if (System.IO.File.Exists(DotNetNuke.Common.Globals.ApplicationMapPath + "/DesktopModules/MVC/LanraVexWebGallery/App_LocalResources/GravityGallery.ascx." + portalSettings.DefaultLanguage + ".resx")) {
                        galleryResourceFile = subUrl + @"/App_LocalResources/GravityGallery.ascx." + portalSettings.DefaultLanguage + ".resx";
                    }
                    if (System.IO.File.Exists(DotNetNuke.Common.Globals.ApplicationMapPath + "/DesktopModules/MVC/LanraVexWebGallery/App_LocalResources/GravityGalleryCommentsList.ascx." + portalSettings.DefaultLanguage + ".resx")) {
                        localResourceFile = subUrl + @"/App_LocalResources/GravityGalleryCommentsList.ascx." + portalSettings.DefaultLanguage + ".resx";
                    }
                    if (System.IO.File.Exists(DotNetNuke.Common.Globals.ApplicationMapPath + "/DesktopModules/MVC/LanraVexWebGallery/App_LocalResources/SocialMediaBox.ascx." + portalSettings.DefaultLanguage + ".resx")) {
                        localResourceFile = subUrl + @"/App_LocalResources/SocialMediaBox.ascx." + portalSettings.DefaultLanguage + ".resx";
                    }
                }

                // Dispatches on "hh". A missing value reaches DispatchRequest as null and ends in
                // its default case.
                DispatchRequest(@context.Request.Params["hh"]);
            }
            catch (Exception ex) {
                // Any exception during setup or dispatch that an operation did not catch is
                // returned as its message.
                result = "{\"Error\":" + JsonConvert.SerializeObject(ex.Message) + "}";
            }
            finally {

            // Always runs, so every request gets a UTF-8 JSON response with whatever result holds
            // at that moment.
            context.Response.ContentType = "application/json";
            context.Response.ContentEncoding = Encoding.UTF8;
            context.Response.Write(result);
            }
        }

        /// <summary>
        /// Returning false stops ASP.NET from reusing this instance for another request, which the
        /// per-request fields require.
        /// </summary>
        public bool IsReusable {
            get {
                return false;
            }
        }
    }     
}
#endregion
