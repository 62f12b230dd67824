/*
 * Builds the client-side setup for a gallery module's social box. Display settings are read from
 * the gallery_Social table and cached, and permissions and localized strings are loaded with them.
 * The results are emitted as HTML and script text that the client functions
 * smbGenerateControlHTMLCode and smbGeneratePoster consume. An instance is expected to be
 * constructed with its base URLs, given loadSettingsAndPermissions, and then asked for
 * GenerateScriptInit, GenerateItemScript once per media item, and GenerateScriptEnd. Across
 * GenerateItemScript calls the instance keeps lists of users and of friend and follower
 * relationships, so an uploader, visitor or liker seen on an earlier item is not fetched again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Xml;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Users.Social;
using DotNetNuke.Framework;
using DotNetNuke.Services.Journal;
using DotNetNuke.Services.Localization;
using Newtonsoft.Json;
using LanraVex.Modules.LanraVexGallery.FrameworkHelpers;

namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// One instance holds per-request state: settings, permissions, localized text and the lookup
    /// lists. The instance methods read fields that loadSettingsAndPermissions fills, so calling
    /// them before it yields output built from the default SmbSettings, the default
    /// UserPremissionClass and empty strings.
    /// </summary>
    public class SocialMediaBoxController
    {
        /// <summary>
        /// Both URLs are stored as given, with no trailing-slash handling. Later code appends
        /// "/Tools/EasyGallery.ashx?..." directly to initialBaseUrl and concatenates
        /// initbaseDomainUrl directly in front of an item's resource path, so callers must pass
        /// values that join correctly with those suffixes.
        /// </summary>
        public SocialMediaBoxController(string initialBaseUrl, string initbaseDomainUrl)
        {
            baseUrl = initialBaseUrl;
            baseDomainUrl = initbaseDomainUrl;
        }

        /// <summary>
        /// Holds every user fetched by GenerateItemScript (uploaders, visitors and likers) for the
        /// life of this instance. Entries are only ever added, never removed. Each lookup is a
        /// linear scan by UserID, so a user seen on an earlier item costs no further userController
        /// call.
        /// </summary>
        private List<UserInfo> userCache = new List<UserInfo>();

        /// <summary>
        /// When non-empty, it is appended as "&amp;locale=" to each handler URL that
        /// GenerateItemScript builds. loadSettingsAndPermissions overwrites it.
        /// </summary>
        public string localeCode = String.Empty;

        /// <summary>
        /// Holds the body of a JavaScript object literal, as comma-separated key: "value" pairs
        /// without the surrounding braces. GenerateScriptInit adds those braces when it emits
        /// localizedValues.
        /// </summary>
        public string localizedValues = string.Empty;

        /// <summary>
        /// Holds the text fragments that smbCreateLikeMesage joins into a like message.
        /// LoadLikeMessageLocalization has already passed them through escapeJavaScriptString.
        /// </summary>
        public LikeMessageLocalization likelocalization = new LikeMessageLocalization();

        /// <summary>
        /// Each entry pairs a visitor id and an uploader id with the friend relationship found for
        /// them, including a null result. A stored null therefore still counts as a hit and is not
        /// queried again.
        /// </summary>
        private List<FriendRelatios> friendRelationshipCache = new List<FriendRelatios>();

        /// <summary>
        /// Has the same shape and hit rule as friendRelationshipCache, but holds the result of
        /// GetFollowingRelationship rather than the friend lookup.
        /// </summary>
        private List<FriendRelatios> followerRelationshipCache = new List<FriendRelatios>();

        private UserController userController = new UserController();

        /// <summary>
        /// This starts as a default SmbSettings object until loadSettingsAndPermissions replaces it
        /// with the cached row for the module. Its Show* flags decide which sections
        /// GenerateScriptInit and GenerateItemScript emit.
        /// </summary>
        public SmbSettings smbMainSettings = new SmbSettings();

        /// <summary>
        /// Its ShowRating, AllowToRate, ShowComments, AllowToDownload and comment flags gate the
        /// rating, comment and download data sent to the client.
        /// </summary>
        public UserPremissionClass smbPermissions = new UserPremissionClass();

        public string pageURL = string.Empty;

        /// <summary>
        /// This stays empty unless LoadScriptLocalizedString runs while ShowEmailLink is set.
        /// GenerateItemScript emits it as the emailLink value.
        /// </summary>
        private string shareViaEmailText = string.Empty;

        /// <summary>
        /// Serves as the prefix of every EasyGallery.ashx URL and as the smbdatanotfound value in
        /// GenerateScriptInit.
        /// </summary>
        private string baseUrl = string.Empty;

        /// <summary>
        /// Prefixed to an item's resource path to form the absolute shareImageURL for pictures.
        /// </summary>
        private string baseDomainUrl = string.Empty;

        /// <summary>
        /// Picks a message from the count of people other than the visitor and whether the visitor
        /// liked the item; GenerateItemScript passes a count from which the visitor's own like has
        /// already been removed. Numbered messages are built by plain concatenation with no spaces
        /// added, so the resource strings must carry their own spacing. Example: three likes, one
        /// of them the visitor's, arrive as userLikes 2 and true, giving Youand + "2" +
        /// Otherpeoplelikedthisitem.
        /// </summary>
        public static string smbCreateLikeMesage(int userLikes, bool isLikedbyCurrentUser, LikeMessageLocalization likelocalization)
        {
            // Every branch below assigns output, so this initial value is never what gets
            // returned.
            string output = likelocalization.Nobodylikedthisitem;
            // A count of zero with the visitor's like means the visitor is the only liker.
            if (userLikes == 0)
            {
                if (isLikedbyCurrentUser)
                {
                    output = likelocalization.Youlikedthisitem;
                }
                else { output = likelocalization.Nobodylikedthisitem; }
            }
            else if (userLikes == 1)
            {
                // A count of one with the visitor's like means the visitor and one other person.
                if (isLikedbyCurrentUser)
                {
                    output = likelocalization.Youandoneotherperson;
                }
                else output = likelocalization.Onepersonlikedthisitem;
            }
            else
            {
                // Any count other than 0 or 1 lands here, including a negative one, and the number
                // is written in digits between the two fragments.
                if (isLikedbyCurrentUser)
                {
                    output = likelocalization.Youand + userLikes.ToString() + likelocalization.Otherpeoplelikedthisitem;
                }
                else
                {
                    output = userLikes.ToString() + likelocalization.Peoplelikedthisitem;
                }
            }

            return output;
        }

        /// <summary>
        /// Writes one module's settings as a single row keyed by ModuleID. One SQL batch inserts
        /// the row if none exists for the module and updates it otherwise. This method does not
        /// touch the DataCache entry that GetSmbSettings reads under
        /// "SMBModSettings{portal}-{module}".
        /// </summary>
        public static void InsertUpdateSMBSettings(SmbSettings smbModSettings)
        {
            // The object qualifier becomes part of the table name, so it is concatenated into the
            // SQL text, because identifiers cannot be passed as parameters. All values, including
            // ModuleID, go through parameters.
            string objQualifier = ConnectionManager.GetObjectQualifier();

            // The connection is used without calling Open, so this code relies on GetDBConnection
            // returning an open connection. The using block disposes it when the write finishes.
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                // The IF NOT EXISTS ... INSERT ... ELSE UPDATE batch keeps at most one row per
                // ModuleID when calls arrive one after another. The INSERT column list and the
                // UPDATE SET list must name the same columns as the parameters added below.
                SqlCommand upsertCmd = new SqlCommand("IF NOT EXISTS " +
                                                      "(SELECT ModuleID FROM [" + objQualifier +
                                                      "gallery_Social] WHERE ModuleID=@moduleID) " +
                                                      "INSERT INTO [" + objQualifier +
                                                      "gallery_Social] (ModuleID ,showDetailsPanel,ShowFacbook,ShowGooglePlus,ShowLinkedin,ShowPinterst,ShowSocialSharing , " +
                                                      "ShowTitle, " +
                                                      "ShowDescription, " +
                                                      "ShowThumbnails, " +
                                                      "ShowUploaderInfo, " +
                                                      "ShowEmailLink, " +
                                                      "PostCommentToJournal," +
                                                      "ShowDownloadLink," +
                                                      "ShowTwitter,AvatarProvider ) VALUES (@moduleID,@showDetailsPanel,@ShowFacbook,@ShowGooglePlus,@ShowLinkedin,@ShowPinterst, @ShowSocialSharing , @ShowTitle," +
                                                      "@ShowDescription, @ShowThumbnails, @ShowUploaderInfo, @ShowEmailLink, @PostCommentToJournal, @ShowDownloadLink,@ShowTwitter,@AvatarProvider)" +
                                                      " ELSE UPDATE [" + objQualifier + "gallery_Social] " +
                                                      "SET showDetailsPanel=@showDetailsPanel,ShowFacbook=@ShowFacbook,ShowGooglePlus=@ShowGooglePlus,ShowLinkedin=@ShowLinkedin,ShowPinterst=@ShowPinterst," +
                                                      "ShowSocialSharing=@ShowSocialSharing, ShowTitle=@ShowTitle, " +
                                                      "ShowDescription=@ShowDescription, " +
                                                      "ShowThumbnails=@ShowThumbnails, " +
                                                      "ShowUploaderInfo=@ShowUploaderInfo, " +
                                                      "ShowEmailLink=@ShowEmailLink," +
                                                      "PostCommentToJournal=@PostCommentToJournal," +
                                                      "ShowDownloadLink=@ShowDownloadLink," +
                                                      "ShowTwitter=@ShowTwitter,AvatarProvider=@AvatarProvider" +
                                                      " WHERE ModuleID=@moduleID", conn);

                // Parameters are matched by name, so the order of these Add calls does not need to
                // follow their order in the SQL text.
                upsertCmd.Parameters.Add("@moduleID", SqlDbType.Int).Value = smbModSettings.ModuleID;
                upsertCmd.Parameters.Add("@showDetailsPanel", SqlDbType.Int).Value = smbModSettings.showDetailsPanel;
                upsertCmd.Parameters.Add("@ShowFacbook", SqlDbType.Bit).Value = smbModSettings.ShowFacbook;
                upsertCmd.Parameters.Add("@ShowGooglePlus", SqlDbType.Bit).Value = smbModSettings.ShowGooglePlus;
                upsertCmd.Parameters.Add("@ShowLinkedin", SqlDbType.Bit).Value = smbModSettings.ShowLinkedin;
                upsertCmd.Parameters.Add("@ShowPinterst", SqlDbType.Bit).Value = smbModSettings.ShowPinterst;
                upsertCmd.Parameters.Add("@ShowSocialSharing", SqlDbType.Bit).Value = smbModSettings.ShowSocialSharing;
                upsertCmd.Parameters.Add("@ShowTwitter", SqlDbType.Bit).Value = smbModSettings.ShowTwitter;
                upsertCmd.Parameters.Add("@AvatarProvider", SqlDbType.Int).Value = smbModSettings.AvatarProvider;
                upsertCmd.Parameters.Add("@ShowTitle", SqlDbType.Bit).Value = smbModSettings.ShowTitle;
                upsertCmd.Parameters.Add("@ShowDescription", SqlDbType.Bit).Value = smbModSettings.ShowDescription;
                upsertCmd.Parameters.Add("@ShowThumbnails", SqlDbType.Bit).Value = smbModSettings.ShowThumbnails;
                upsertCmd.Parameters.Add("@ShowUploaderInfo", SqlDbType.Bit).Value = smbModSettings.ShowUploaderInfo;
                upsertCmd.Parameters.Add("@ShowEmailLink", SqlDbType.Bit).Value = smbModSettings.ShowEmailLink;
                upsertCmd.Parameters.Add("@PostCommentToJournal", SqlDbType.Bit).Value = smbModSettings.PostCommentToJournal;
                upsertCmd.Parameters.Add("@ShowDownloadLink", SqlDbType.Bit).Value = smbModSettings.ShowDownloadLink;

                // ExecuteNonQuery runs the whole IF/INSERT/ELSE/UPDATE batch in one round trip.
                // Exactly one of the two statements takes effect.
                upsertCmd.ExecuteNonQuery();
                upsertCmd.Dispose();

            }
        }



        /// <summary>
        /// Returns the settings object cached for the portal and module, or reads it from
        /// gallery_Social and caches it. For example, PortalID 0 and ModuleID 412 give the key
        /// "SMBModSettings0-412". The cast expects the cache to hold only SmbSettings objects under
        /// this key.
        /// </summary>
        public static SmbSettings GetSmbSettings(int PortalID, int ModuleID)
        {
            string cacheKey = string.Format("SMBModSettings{0}-{1}", PortalID, ModuleID);
            var retValue = (SmbSettings)DataCache.GetCache(cacheKey);
            if (retValue != null)
            {
                return retValue;
            }

            // If the query finds no row, this default object is still cached and returned below. A
            // module with no saved settings therefore gets SmbSettings defaults, with ModuleID
            // left at its default value.
            retValue = new SmbSettings();

            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                SqlCommand selectCmd = new SqlCommand("SELECT * FROM [" + ConnectionManager.GetObjectQualifier() + "gallery_Social] WHERE ModuleID=@moduleID", conn);

                selectCmd.Parameters.Add("@moduleID", SqlDbType.Int).Value = ModuleID;
                // CommandBehavior.SingleRow hints that only one row is wanted, and just the first
                // row is read in any case.
                SqlDataReader rdr = selectCmd.ExecuteReader(CommandBehavior.SingleRow);

                if (rdr.HasRows)
                {
                    rdr.Read();
                    retValue.ModuleID = ModuleID;
                    // Each column is cast directly, so a NULL column (DBNull) or a type that
                    // differs from int or bool throws InvalidCastException instead of falling back
                    // to a default.
                    retValue.AvatarProvider = (int)rdr["AvatarProvider"];
                    retValue.showDetailsPanel = (bool)rdr["showDetailsPanel"];
                    retValue.ShowFacbook = (bool)rdr["ShowFacbook"];
                    retValue.ShowGooglePlus = (bool)rdr["ShowGooglePlus"];
                    retValue.ShowLinkedin = (bool)rdr["ShowLinkedin"];
                    retValue.ShowPinterst = (bool)rdr["ShowPinterst"];
                    retValue.ShowSocialSharing = (bool)rdr["ShowSocialSharing"];
                    retValue.ShowTwitter = (bool)rdr["ShowTwitter"];
                    retValue.ShowTitle = (bool)rdr["ShowTitle"];
                    retValue.ShowDescription = (bool)rdr["ShowDescription"];
                    retValue.ShowThumbnails = (bool)rdr["ShowThumbnails"];
                    retValue.ShowUploaderInfo = (bool)rdr["ShowUploaderInfo"];
                    retValue.ShowEmailLink = (bool)rdr["ShowEmailLink"];
                    retValue.PostCommentToJournal = (bool)rdr["PostCommentToJournal"];
                    retValue.ShowDownloadLink = (bool)rdr["ShowDownloadLink"];
                    rdr.Close();

                }
                selectCmd.Dispose();
                // The object is stored under the same key that DataCache.GetCache was asked for
                // above, so the next call with the same portal and module returns it without a
                // query.
                CacheController.SetCache(cacheKey, retValue);
            }

            return retValue;
        }

        /// <summary>
        /// Produces a hidden marker div whose id is "smbDataInit-" followed by the module id, for
        /// example smbDataInit-412. Its data-smbdatanotfound attribute always carries a fixed
        /// literal value.
        /// </summary>
        public string GenerateDataInit(int ModuleID)
        {
            return @"<div id=""smbDataInit-" + ModuleID.ToString() + @""" data-smbdatanotfound=""" + "dd" + @""" class=""displayNone""></div>";
        }

        /// <summary>
        /// Emits a script block that runs on document ready. It builds the smbDataInit options
        /// object from scriptInit, the loaded settings and permissions, and localizedValues. It
        /// then resets the smbloaded data of matching containers to "0" and calls
        /// smbGenerateControlHTMLCode for them. Booleans are turned into the JavaScript literals
        /// true and false by ToString().ToLower().
        /// </summary>
        public string GenerateScriptInit(SmbScriptInitOptions scriptInit, bool disableSharingButtons, string target = null)
        {

            string output = "<script>";
            output += @"$(document).ready(function() {var smbDataInit = {";
            output += @"moduleID: " + scriptInit.moduleID.ToString() + @",";
            output += @"autoplayVideo: " + scriptInit.autoplayVideo.ToString().ToLowerInvariant() + @",";
            // localizedValues is inserted as it is. Its values were escaped and quoted when
            // LoadScriptLocalizedString built them, so only the braces are added here.
            output += @"localizedValues: {" + localizedValues + @"},";
            output += @"smbdatanotfound: """ + baseUrl + @""",";
            output += @"showRating: " + smbPermissions.ShowRating.ToString().ToLower() + @",";
            output += @"showDetailsPanel: " + smbMainSettings.showDetailsPanel.ToString().ToLower() + @",";
            output += @"notifySocialGroup: " + scriptInit.notifySocialGroup.ToString().ToLower() + @",";
            output += @"requireAuthor: " + scriptInit.requireAuthorInfo.ToString().ToLower() + @",";
            output += @"AllowToComment: " + smbPermissions.AllowToComment.ToString().ToLower() + @",";
            output += @"CommentEditing: " + smbPermissions.CommentEditing.ToString().ToLower() + @",";
            output += @"CommentDeleting: " + smbPermissions.CommentDeleting.ToString().ToLower() + @",";
            // disableSharingButtons overrides every sharing flag from here to ShowPinterst. For
            // example, ShowFacbook true with disableSharingButtons true emits ShowFacbook:false.
            // ShowPinterst ends the object with "};" rather than a comma.
            output += @"ShowSocialSharing:" + ((!disableSharingButtons && smbMainSettings.ShowSocialSharing).ToString().ToLower()) + @",";
            output += @"ShowFacbook:" + ((!disableSharingButtons && smbMainSettings.ShowFacbook).ToString().ToLower()) + @",";
            output += @"ShowGooglePlus:" + ((!disableSharingButtons && smbMainSettings.ShowGooglePlus).ToString().ToLower()) + @",";
            output += @"ShowTwitter:" + ((!disableSharingButtons && smbMainSettings.ShowTwitter).ToString().ToLower()) + @",";
            output += @"ShowLinkedin:" + ((!disableSharingButtons && smbMainSettings.ShowLinkedin).ToString().ToLower()) + @",";
            output += @"ShowPinterst:" + ((!disableSharingButtons && smbMainSettings.ShowPinterst).ToString().ToLower()) + @"};";
            // The jQuery selector matches every element whose id starts with containerID + "-" +
            // target. For example, containerID "smb-5" and target "12" give [id^=smb-5-12]. A null
            // or empty target leaves the prefix "smb-5-", which matches all of that module's
            // containers. The same prefix is then passed to smbGenerateControlHTMLCode.
            output += @"$('[id^=" + scriptInit.containerID + @"-" + (String.IsNullOrEmpty(target) ? "" : target) + @"]').each (function (index){";
            output += @"$(this).data(""smbloaded"",""0"");});";
            output += @"smbGenerateControlHTMLCode('" + scriptInit.containerID + @"-" + (String.IsNullOrEmpty(target) ? "" : target) + @"',smbDataInit);";
            output += @"});</script>";

            return output;
        }

        /// <summary>
        /// Uses the JavaScript-literal form, with unquoted keys and strings escaped by
        /// escapeJavaScriptString.
        /// </summary>
        public string GenerateItemScript(SmbItemInitOptions initOptions)
        {
            return GenerateItemScript(initOptions, false);
        }

        /// <summary>
        /// Builds one media item's data object by appending fields that each end with a comma.
        /// Whole sections are switched on or off by settings and permissions, and the last comma is
        /// stripped at the end. The result ends with "} ," so that item strings can be placed one
        /// after another inside a list. The uploader, friend and follower lookups go through the
        /// instance lists, so repeated ids across calls reuse earlier results.
        /// </summary>
        public string GenerateItemScript(SmbItemInitOptions initOptions, bool jsonFormated)
        {
            var outputScript = String.Empty;
            string quote = String.Empty;
            string urlhttp = String.Empty;


            // In JSON mode the keys are wrapped in double quotes and each string value goes
            // through JsonConvert.SerializeObject, which adds its own quotes and escaping.
            // Otherwise keys stay bare and each value is escaped and then wrapped in double quotes
            // by hand. Every later field repeats this choice.
            if (jsonFormated)
            {
                quote = "\"";

                // urlhttp is the item's resource path alone. outputScript is the absolute form
                // with baseDomainUrl in front, and it is used only as shareImageURL for pictures.
                urlhttp = JsonConvert.SerializeObject(initOptions.itemResource);
                outputScript = JsonConvert.SerializeObject(baseDomainUrl + initOptions.itemResource);
            }
            else
            {
                urlhttp = "\"" + StringHelpers.escapeJavaScriptString(initOptions.itemResource) + "\"";
                outputScript = "\"" + StringHelpers.escapeJavaScriptString(baseDomainUrl + initOptions.itemResource) + "\"";
            }

            // id and galleryId are written without quotes, so they must render as numbers. type is
            // quoted but not escaped, so it is expected to be one of the fixed words compared
            // below.
            string Data = "{" + quote + "id" + quote + ":" + initOptions.mediaID + "," +
                                quote + "galleryId" + quote + ":" + initOptions.galleryId + "," +
                                quote + "type" + quote + ":\"" + initOptions.type + "\",";


            // Only "picture", "video" and "embeded" add media data. Any other type value leaves
            // the object with just id, galleryId and type before the optional sections.
            if (initOptions.type == "picture")
            {
                Data = Data + quote + "source" + quote + ":" + urlhttp + ",";
            }
            else if (initOptions.type == "video")
            {
                // youtube, mp4 and swf carry the resource under the key "id", while webm carries
                // it under "source". A video with any other videoType adds no video key at all.
                if (initOptions.videoType == "youtube" || initOptions.videoType == "mp4" || initOptions.videoType == "swf")
                {
                    Data = Data + quote + "video" + quote + ":{" +
                           quote + "videoType" + quote + ":\"" + initOptions.videoType + "\"," +
                           quote + "id" + quote + ":" + urlhttp + "," +
                           quote + "mWidth" + quote + ":" + initOptions.mWidth + "," +
                           quote + "mHeight" + quote + ":" + initOptions.mHeight + "},";
                }
                else if (initOptions.videoType == "webm")
                {
                    Data = Data + quote + "video" + quote + ":{" +
                           quote + "videoType" + quote + ":\"webm\"," +
                           quote + "source" + quote + ":" + urlhttp + "," +
                           quote + "mWidth" + quote + ":" + initOptions.mWidth + "," +
                           quote + "mHeight" + quote + ":" + initOptions.mHeight + "},";
                }
            }
            else if (initOptions.type == "embeded")
            {
                Data = Data + quote + "embeded" + quote + ":{" +
                       quote + "source" + quote + ":" + urlhttp + "},";
            }


            // downloadPath is added only when the permission allows downloads and the item
            // actually has a download URL. An empty string counts as no URL.
            if (smbPermissions.AllowToDownload && !string.IsNullOrEmpty(initOptions.downloadUrl))
            {
                Data = Data + quote + "downloadPath" + quote + ":" + (jsonFormated ? JsonConvert.SerializeObject(initOptions.downloadUrl) : "\"" + StringHelpers.escapeJavaScriptString(initOptions.downloadUrl) + "\"") + ",";
            }

            // emailLink carries the localized "ShareViaEmail" text. mediaBackURL becomes a mailto
            // link with a fixed subject and the item's back URL as the body.
            if (smbMainSettings.ShowEmailLink)
            {
                Data = Data + quote + "email" + quote + ":{" +
                            quote + "emailLink" + quote + ":" + (jsonFormated ? JsonConvert.SerializeObject(shareViaEmailText) : "\"" + StringHelpers.escapeJavaScriptString(shareViaEmailText) + "\"") + ","
                            + quote + "mediaBackURL" + quote + ":" + (jsonFormated ? JsonConvert.SerializeObject("mailto:?subject=URL Sent from Gallery&body=" + initOptions.mediaBackURL) : "\"" + StringHelpers.escapeJavaScriptString("mailto:?subject=URL Sent from Gallery&body=" + initOptions.mediaBackURL) + "\"") + "},";
            }

            if (smbMainSettings.ShowTitle)
            {
                Data = Data + quote + "title" + quote + ":" + (jsonFormated ? JsonConvert.SerializeObject(initOptions.title) : "\"" + StringHelpers.escapeJavaScriptString(initOptions.title) + "\"") + ",";
            }

            if (smbMainSettings.ShowDescription)
            {
                Data = Data + quote + "description" + quote + ":" + (jsonFormated ? JsonConvert.SerializeObject(initOptions.description) : "\"" + StringHelpers.escapeJavaScriptString(initOptions.description) + "\"") + ",";
            }

            if (smbMainSettings.ShowThumbnails)
            {
                Data = Data + quote + "thumbnails" + quote + ":{" +
                              quote + "source" + quote + ":" + (jsonFormated ? JsonConvert.SerializeObject(initOptions.thumbnailPath) : "\"" + StringHelpers.escapeJavaScriptString(initOptions.thumbnailPath) + "\"") + "},";
            }

            // The comments handler URL identifies the item by journal id when one is present and
            // by media id otherwise. The back URL is URL-encoded because it is carried as a
            // query-string value. journalModuleId is appended only when it has a value.
            if (smbPermissions.ShowComments)
            {
                String jsFileName = baseUrl + "/Tools/EasyGallery.ashx?portalId=" + initOptions.portalID + "&moduleId=" + initOptions.moduleID + (String.IsNullOrEmpty(localeCode) ? "" : "&locale=" + localeCode) + (initOptions.journaID.HasValue ? "&journalID=" + initOptions.journaID : "&mediaID=" + initOptions.mediaID) + "&action=comments&getCommentsCount=false&tabid=" + initOptions.tabID + "&backURL=" + HttpUtility.UrlEncode(initOptions.mediaBackURL) + (initOptions.journalModuleId.HasValue ? "&journalModuleId=" + initOptions.journalModuleId : "");

                Data = Data + quote + "comments" + quote + ":{" +
                              quote + "uri" + quote + ":" + (jsonFormated ? JsonConvert.SerializeObject(jsFileName) : "\"" + StringHelpers.escapeJavaScriptString(jsFileName) + "\"") + "},";
            }


            // The rating object always carries ratingValue and isRatedByCurrentUser. The uri that
            // accepts a new rating is added only when AllowToRate is set, so a visitor without
            // that permission sees the value with no endpoint.
            if (smbPermissions.ShowRating)
            {
                Data = Data + quote + "rating" + quote + ":{";

                string ratingUri = baseUrl + "/Tools/EasyGallery.ashx?portalId=" + initOptions.portalID + ("&moduleId=" + initOptions.moduleID) + (String.IsNullOrEmpty(localeCode) ? "" : "&locale=" + localeCode) + "&mediaID=" + initOptions.mediaID;

                if (smbPermissions.AllowToRate)
                {
                    Data = Data + quote + "uri" + quote + ":" + (jsonFormated ? JsonConvert.SerializeObject(ratingUri) : "\"" + StringHelpers.escapeJavaScriptString(ratingUri) + "\"") + ",";
                }
                Data = Data + quote + "ratingValue" + quote + ":" + initOptions.ratingValue + "," + quote + "isRatedByCurrentUser" + quote + ":" + initOptions.isRatedByCurrentUser + "},";

            }
            // The share object always carries the back URL. Only pictures also get shareImageURL,
            // which is outputScript inserted as it is because it was already serialized or quoted
            // above.
            if (smbMainSettings.ShowSocialSharing)
            {
                Data = Data + quote + "share" + quote + ":{" +
                              quote + "url" + quote + ":" + (jsonFormated ? JsonConvert.SerializeObject(initOptions.mediaBackURL) : "\"" + StringHelpers.escapeJavaScriptString(initOptions.mediaBackURL) + "\"") + (initOptions.type == "picture" ? "," + quote + "shareImageURL" + quote + ":" + outputScript : "") + "},";
            }

            // An uploader id of -1 skips the uploader section. The uploader is taken from
            // userCache or fetched with userController.GetUser, and a fetched user is added to the
            // cache only when GetUser returned non-null. If no user is found, nothing is emitted
            // for the uploader.
            if (smbMainSettings.ShowUploaderInfo && initOptions.userIDUploader != -1)
            {

                UserInfo uploaderUser = new UserInfo();
                int index = userCache.FindIndex(u => u.UserID == initOptions.userIDUploader);
                if (index != -1)
                {
                    uploaderUser = userCache[index];
                }
                else
                {
                    uploaderUser = userController.GetUser(initOptions.portalID, initOptions.userIDUploader);
                    if (uploaderUser != null)
                        userCache.Add(uploaderUser);
                }

                if (uploaderUser != null)
                {
                    var avatarUrl = "";

                    // AvatarProvider 1 yields a Gravatar URL from the MD5 hash of the trimmed
                    // e-mail address, with "d=mm" naming Gravatar's default image. Provider 2 uses
                    // the DNN profile picture handler. Provider 0 omits avatarPath entirely, as
                    // checked below, and any other value emits an empty avatarPath.
                    if (smbMainSettings.AvatarProvider == 1)
                    {
                        if (uploaderUser != null)
                        {
                            // HashPasswordForStoringInConfigFile returns the hash as uppercase
                            // hexadecimal text, which is why it is lower-cased before being placed
                            // in the Gravatar URL.
                            var mailhash = FormsAuthentication.HashPasswordForStoringInConfigFile(uploaderUser.Email.Trim(), "MD5");
                            avatarUrl = string.Format("https://www.gravatar.com/avatar/{0}.jpg?d=mm", mailhash.Trim().ToLower());
                        }
                    }
                    else if (smbMainSettings.AvatarProvider == 2)
                    {
                        if (uploaderUser != null)

                            avatarUrl = ProfilePictureHandler.GetProfilePictureHandler() + "?UserId=" + uploaderUser.UserID + "&scale=false";
                    }

                    // The uploader object is opened here. Each field inside it ends with a comma,
                    // and the line after the owner and relationship fields drops the last comma
                    // and closes the object.
                    Data = Data + quote + "uploader" + quote + ":{" + quote + "id" + quote + ":" + initOptions.userIDUploader + ",";


                    if (smbMainSettings.AvatarProvider != 0)
                    {
                        Data = Data + quote + "avatarPath" + quote + ":" + (jsonFormated ? JsonConvert.SerializeObject(avatarUrl) : "\"" + StringHelpers.escapeJavaScriptString(avatarUrl) + "\"") + ",";
                    }
                    Data = Data + quote + "name" + quote + ":" + (jsonFormated ? JsonConvert.SerializeObject(uploaderUser.DisplayName) : "\"" + StringHelpers.escapeJavaScriptString(uploaderUser.DisplayName) + "\"") + "," +
                                  quote + "uploadDate" + quote + ":" + (jsonFormated ? JsonConvert.SerializeObject(initOptions.DateUploaded.ToShortDateString()) : "\"" + StringHelpers.escapeJavaScriptString(initOptions.DateUploaded.ToShortDateString()) + "\"") + "," +
                                  quote + "url" + quote + ":" + (jsonFormated ? JsonConvert.SerializeObject(Globals.UserProfileURL(uploaderUser.UserID)) : "\"" + StringHelpers.escapeJavaScriptString(Globals.UserProfileURL(uploaderUser.UserID)) + "\"") + ",";

                    // When the visitor is the uploader, only isOwner:true is added and the friend
                    // and following lookups are skipped. An anonymous visitor (-1) gets
                    // isOwner:false and nothing more.
                    if (initOptions.userIDUploader == initOptions.userIDVisitor)
                    {
                        Data = Data + quote + "isOwner" + quote + ":true,";
                    }
                    else
                    {
                        Data = Data + quote + "isOwner" + quote + ":false,";

                        if (initOptions.userIDVisitor != -1)
                        {

                            // The check below treats UserID -1 on this fresh UserInfo as "not in
                            // userCache", so only a cache miss calls userController.GetUser.
                            UserInfo loggedInUser = new UserInfo();
                            foreach (UserInfo tempuser in userCache)
                            {
                                if (tempuser.UserID == initOptions.userIDVisitor)
                                {
                                    loggedInUser = tempuser;
                                    break;
                                }
                            }
                            if (loggedInUser.UserID == -1)
                            {
                                loggedInUser = userController.GetUser(initOptions.portalID, initOptions.userIDVisitor);
                                userCache.Add(loggedInUser);
                            }
                            UserRelationship foundUserRelationsipFriend = null;
                            bool relatioshipFoundFriend = false;
                            // The friend list is searched for the exact pair (this visitor, this
                            // uploader). A hit, even one whose stored relationship is null, sets
                            // the flag so the relationship controller is not queried again.
                            foreach (FriendRelatios fr in friendRelationshipCache)
                            {
                                if (uploaderUser != null && fr.userIDVisitor == loggedInUser.UserID && fr.userIDUploader == uploaderUser.UserID)
                                {
                                    foundUserRelationsipFriend = fr.usersRaltionShip;
                                    relatioshipFoundFriend = true;
                                    break;
                                }
                            }
                            if (!relatioshipFoundFriend && uploaderUser != null)
                            {
                                // The friend lookup is called with the uploader first and the
                                // visitor second. Its result, including null, is stored for the
                                // pair.
                                foundUserRelationsipFriend = ServiceLocator<IRelationshipController, RelationshipController>.Instance.GetFriendRelationship(uploaderUser, loggedInUser);
                                FriendRelatios tempFriendRelatio = new FriendRelatios();
                                tempFriendRelatio.userIDUploader = uploaderUser.UserID;
                                tempFriendRelatio.userIDVisitor = loggedInUser.UserID;
                                tempFriendRelatio.usersRaltionShip = foundUserRelationsipFriend;
                                friendRelationshipCache.Add(tempFriendRelatio);
                            }

                            // friend:true is emitted only for a relationship with RelationshipId 1
                            // in the Accepted state. A pending one falls to the next branch, and a
                            // null relationship or any other case gives friend:false.
                            if (foundUserRelationsipFriend != null && foundUserRelationsipFriend.RelationshipId == 1 && foundUserRelationsipFriend.Status == RelationshipStatus.Accepted)
                            {
                                Data = Data + quote + "friend" + quote + ":true,";
                            }
                            else if (foundUserRelationsipFriend != null && foundUserRelationsipFriend.RelationshipId == 1 && foundUserRelationsipFriend.Status == RelationshipStatus.Pending)
                            {
                                // A pending friendship whose UserId is the visitor (the visitor
                                // sent it) is reported as "requestSent". Any other pending
                                // friendship is reported as "accept". The client uses this value
                                // to pick which button to show.
                                if (foundUserRelationsipFriend.UserId == loggedInUser.UserID)
                                {
                                    Data = Data + quote + "friend" + quote + ":\"requestSent\",";
                                }
                                else
                                {
                                    Data = Data + quote + "friend" + quote + ":\"accept\",";
                                }
                            }
                            else
                            {
                                Data = Data + quote + "friend" + quote + ":false,";
                            }


                            UserRelationship foundUserRelationsipFollower = null;
                            bool relatioshipFoundFollower = false;
                            foreach (FriendRelatios fr in followerRelationshipCache)
                            {
                                if (uploaderUser != null && fr.userIDVisitor == loggedInUser.UserID && fr.userIDUploader == uploaderUser.UserID)
                                {
                                    foundUserRelationsipFollower = fr.usersRaltionShip;
                                    relatioshipFoundFollower = true;
                                    break;
                                }
                            }
                            if (!relatioshipFoundFollower && uploaderUser != null)
                            {
                                // The following lookup is called with the visitor first and the
                                // uploader second, the opposite order from the friend lookup, and
                                // its result is stored the same way.
                                foundUserRelationsipFollower = ServiceLocator<IRelationshipController, RelationshipController>.Instance.GetFollowingRelationship(loggedInUser, uploaderUser);
                                FriendRelatios tempFriendRelatio = new FriendRelatios();
                                tempFriendRelatio.userIDUploader = uploaderUser.UserID;
                                tempFriendRelatio.userIDVisitor = loggedInUser.UserID;
                                tempFriendRelatio.usersRaltionShip = foundUserRelationsipFollower;
                                followerRelationshipCache.Add(tempFriendRelatio);
                            }

                            // following:true requires RelationshipId 2 in the Accepted state.
                            // Unlike friend, a pending follow is not reported separately and gives
                            // false.
                            if (foundUserRelationsipFollower != null && foundUserRelationsipFollower.RelationshipId == 2 && foundUserRelationsipFollower.Status == RelationshipStatus.Accepted)
                            {
                                Data = Data + quote + "following" + quote + ":true,";
                            }
                            else
                            {
                                Data = Data + quote + "following" + quote + ":false,";
                            }

                            // The social-action URL targets the uploader's user id and carries the
                            // portal, the module and, when set, the locale.
                            string relationshipActionUri = baseUrl + "/Tools/EasyGallery.ashx?portalId=" + initOptions.portalID + "&moduleId=" + initOptions.moduleID + (String.IsNullOrEmpty(localeCode) ? "" : "&locale=" + localeCode) + "&action=socialaction&userID=" + initOptions.userIDUploader;

                            Data = Data + quote + "uri" + quote + ":" + (jsonFormated ? JsonConvert.SerializeObject(relationshipActionUri) : "\"" + StringHelpers.escapeJavaScriptString(relationshipActionUri) + "\"") + ",";
                        }
                    }
                    // At least the id field always precedes this point, so Data ends with a comma
                    // here. That comma is replaced by the object's closing brace, followed by a
                    // new separator comma.
                    Data = Data.Substring(0, Data.Length - 1) + "},";
                }
            }

            // Likes are emitted only for items tied to a journal entry. The journal item is
            // requested with the uploader's id as the user id.
            if (initOptions.journaID.HasValue)
            {
                var journalItem = new JournalItem();
                journalItem = ServiceLocator<IJournalController, JournalController>.Instance.GetJournalItem(initOptions.portalID, initOptions.userIDUploader, initOptions.journaID.Value);
                var foundCurrentUserInLikes = false;
                int likesCount = 0;

                var userIDLiked = new List<int>();

                // A journal item without XML leaves likesCount at zero and the visitor flag false,
                // so the message is Nobodylikedthisitem and no likedUsers array is written.
                if (journalItem.JournalXML != null)
                {
                    // The XPath "//likes/like" takes each like entry under any likes node of the
                    // journal XML document, not only under the root element.
                    var likeNodes = journalItem.JournalXML.DocumentElement.SelectNodes("//likes/like");
                    if (likeNodes != null)
                    {
                        likesCount = likeNodes.Count;
                        foreach (XmlNode like in likeNodes)
                        {
                            // The visitor's own like is taken out of the count and recorded in the
                            // flag instead, and every other uid goes to userIDLiked. For example,
                            // three like nodes, one of them the visitor's, give likesCount 2 and
                            // two ids.
                            if (Convert.ToInt32(like.Attributes["uid"].Value.ToString()) == initOptions.userIDVisitor)
                            {
                                journalItem.CurrentUserLikes = true;
                                foundCurrentUserInLikes = true;
                                likesCount--;
                            }
                            else
                                userIDLiked.Add(Convert.ToInt32(like.Attributes["uid"].Value));


                        }
                    }
                }

                // The message uses the count that excludes the visitor, which is the convention
                // smbCreateLikeMesage expects.
                var likemessage = smbCreateLikeMesage(likesCount, foundCurrentUserInLikes, likelocalization);

                // The likes object is opened here and closed either by the uri branch or by the
                // comma-trimming branch below.
                Data = Data + quote + "likes" + quote + ":{" +
                              quote + "message" + quote + ":" + (jsonFormated ? JsonConvert.SerializeObject(likemessage) : "\"" + StringHelpers.escapeJavaScriptString(likemessage) + "\"") + "," +
                              quote + "isLikedByCurrentUser" + quote + ":" + foundCurrentUserInLikes.ToString().ToLower() + ",";

                if (likesCount > 0)
                {
                    Data = Data + quote + "likedUsers" + quote + ":[";
                    foreach (int likedUserID in userIDLiked)
                    {
                        // A fresh UserInfo stands for "not found". The linear scan of userCache
                        // replaces it only when a cached user has a matching id.
                        UserInfo likedUser = new UserInfo();
                        foreach (UserInfo temp in userCache)
                        {
                            if (temp.UserID == likedUserID)
                            {
                                likedUser = temp;
                                break;
                            }
                        }
                        // The same -1 sentinel as for the visitor: a liked user missing from
                        // userCache is fetched once per request and then reused for later items.
                        // A user who no longer exists is neither cached nor listed.
                        if (likedUser.UserID == -1)
                        {
                            likedUser = userController.GetUser(initOptions.portalID, likedUserID);
                            if (likedUser == null) continue;
                            userCache.Add(likedUser);
                        }

                        var likedUserAvatarUrl = "";

                        // The same avatar rules as for the uploader apply here. With
                        // AvatarProvider 0, the conditional below leaves out the avatarPath key.
                        if (smbMainSettings.AvatarProvider == 1)
                        {
                            var mailhash = FormsAuthentication.HashPasswordForStoringInConfigFile(likedUser.Email.Trim(), "MD5");
                            likedUserAvatarUrl = string.Format("https://www.gravatar.com/avatar/{0}.jpg?d=mm", mailhash.Trim().ToLower());
                        }
                        else if (smbMainSettings.AvatarProvider == 2)
                        {

                            likedUserAvatarUrl = ProfilePictureHandler.GetProfilePictureHandler() + "?UserId=" + likedUser.UserID + "&scale=false";
                        }
                        // Each liked user becomes an object ending in "},", and the closing step
                        // after the loop removes the last of those commas.
                        Data = Data + "{" +
                                            (smbMainSettings.AvatarProvider != 0 ? quote + "avatarPath" + quote + ":" + (jsonFormated ? JsonConvert.SerializeObject(likedUserAvatarUrl) : "\"" + StringHelpers.escapeJavaScriptString(likedUserAvatarUrl) + "\"") + "," : "") +
                                            quote + "name" + quote + ":" + (jsonFormated ? JsonConvert.SerializeObject(likedUser.DisplayName) : "\"" + StringHelpers.escapeJavaScriptString(likedUser.DisplayName) + "\"") + "," +
                                            quote + "url" + quote + ":" + (jsonFormated ? JsonConvert.SerializeObject(Globals.UserProfileURL(likedUser.UserID)) : "\"" + StringHelpers.escapeJavaScriptString(Globals.UserProfileURL(likedUser.UserID)) + "\"") + "},";
                    }
                    // The liked-user array is only opened when likesCount is above zero. Here
                    // likesCount equals userIDLiked.Count, because the visitor's own like is
                    // removed from the count; the last element's trailing comma is trimmed, and an
                    // array whose users no longer exist closes empty.
                    Data = Data.TrimEnd(',') + "],";
                }

                // Only a logged-in visitor gets a uri to act on likes. An anonymous visitor's
                // likes object is closed by dropping the trailing comma left by
                // isLikedByCurrentUser or by "],". For example, ...isLikedByCurrentUser:false,
                // becomes ...isLikedByCurrentUser:false},.
                if (initOptions.userIDVisitor != -1)
                {
                    var actionUrl = baseUrl + "/Tools/EasyGallery.ashx?portalId=" + initOptions.portalID + "&moduleId=" + initOptions.moduleID + (String.IsNullOrEmpty(localeCode) ? "" : "&locale=" + localeCode) + (initOptions.journaID.HasValue ? "&journalID=" + initOptions.journaID : "&mediaID=" + initOptions.mediaID);

                    Data = Data + quote + "uri" + quote + ":" + (jsonFormated ? JsonConvert.SerializeObject(actionUrl) : "\"" + StringHelpers.escapeJavaScriptString(actionUrl) + "\"") + "},";
                }
                else
                {
                    Data = Data.Substring(0, Data.Length - 1) + "},";
                }
            }



            // The last section always leaves a trailing comma, because id, galleryId and type are
            // always written. That comma is dropped and the object closed. For example,
            // {id:5,galleryId:2,type:"picture", becomes {id:5,galleryId:2,type:"picture"} , with
            // the trailing " ," kept for joining items.
            return Data.Substring(0, Data.Length - 1) + "} " + (@",");
        }

        /// <summary>
        /// Returns bare JavaScript statements with no script tags. The first calls
        /// smbGeneratePoster for the module's smbGallery container. The next binds a delegated
        /// click handler for .lightcaseLink, using off before on so that repeated output does not
        /// stack duplicate handlers. The final "});" closes a block opened before this text, so the
        /// output must follow such an opening.
        /// </summary>
        public string GenerateScriptEnd(SmbScriptInitOptions scriptInit)
        {

            var output = "smbGeneratePoster('smbGallery-" + scriptInit.moduleID.ToString() + @"');";

            output += "$(document).off('click', '.lightcaseLink').on('click', '.lightcaseLink', function() {";
            // rid and lc are read from the clicked link's data-rel and data-lightcase values. rid
            // is appended to "gallery{moduleID}" to form the lightcase group name.
            output += @"rid = $(this).data('rel');";
            output += @"lc = $(this).data('lightcase');";
            // If the link already has a lightcase instance, its history is updated and lcInit is
            // triggered with the first data link before lightcase is applied again. The JW Player
            // flag is cleared only when the settings define it.
            output += @"if (lc !== undefined){";
            output += @"jQuery.lightcase.history.update.call(this);";
            output += @"lc.trigger('lcInit.mtz.my-plugin', [lc.settings, [lc.getOption('dataLinks')[0]], 0]);";
            output += @"if (typeof (lc.settings.isJWPLAYER) !== ""undefined"") { lc.settings.isJWPLAYER = false; }";
            output += @"};";
            output += @"jQuery(this).lightcase({";
            output += @"transition: 'elastic',";
            output += @"rel: 'gallery" + scriptInit.moduleID.ToString() + @"' + rid";
            output += @"});";

            output += @"});";
            output += @"});";
            return output;
        }

        /// <summary>
        /// The order matters. Settings must be loaded before LoadScriptLocalizedString, because
        /// that method reads smbMainSettings.ShowEmailLink to decide whether to fill
        /// shareViaEmailText. localeCode is also set before it is passed to
        /// LoadLikeMessageLocalization.
        /// </summary>
        public void loadSettingsAndPermissions(int portalID, int moduleID, int userID, bool isSuperAdmin, String _localeCode, string resourceFile)
        {
            localeCode = _localeCode;

            // This receives the cached SmbSettings for the portal and module, or a default one if
            // the module has no row.
            smbMainSettings = GetSmbSettings(portalID, moduleID);

            smbPermissions = PermissionsDB.GetPermissions(portalID, moduleID, userID, isSuperAdmin);
            localizedValues = LoadScriptLocalizedString(resourceFile);
            // The like fragments use the explicit language overload of Localization.GetString. The
            // script strings above use the two-argument overload, which takes the current culture.
            likelocalization = LoadLikeMessageLocalization(resourceFile, localeCode);
        }

        /// <summary>
        /// Builds the localizedValues text as key: "value" pairs separated by commas, with no
        /// surrounding braces and no comma after the last pair. It also sets shareViaEmailText when
        /// e-mail links are enabled. Every value is escaped with escapeJavaScriptString and wrapped
        /// in double quotes, so it can sit inside the object literal that GenerateScriptInit emits.
        /// </summary>
        public string LoadScriptLocalizedString(string smbresourcefile)
        {

            if (smbMainSettings.ShowEmailLink)
            {
                // Any other path leaves shareViaEmailText empty. That does not matter, because
                // GenerateItemScript emits it only when the same flag is set.
                shareViaEmailText = Localization.GetString("ShareViaEmail", smbresourcefile);
            }

            StringBuilder output = new StringBuilder();

            output.Append(@"sharedTo: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("sharedTo", smbresourcefile)) + @""",");
            output.Append(@"tweetMessage: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("tweetMessage", smbresourcefile)) + @""",");
            output.Append(@"pinterestMessage: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("pinterestMessage", smbresourcefile)) + @""",");
            output.Append(@"youareAlreadyFriends: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("youareAlreadyFriends", smbresourcefile)) + @""",");
            output.Append(@"youareFollowing: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("youareFollowing", smbresourcefile)) + @""",");
            output.Append(@"cancelFollowing: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("cancelFollowing", smbresourcefile)) + @""",");
            output.Append(@"cancelRequest: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("cancelRequest", smbresourcefile)) + @""",");
            output.Append(@"sendFriendRequest: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("sendFriendRequest", smbresourcefile)) + @""",");
            output.Append(@"followUser: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("followUser", smbresourcefile)) + @""",");
            output.Append(@"Uploaded: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("Uploaded.Text", smbresourcefile)) + @""",");
            output.Append(@"Viewcomments: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("Viewcomments.Text", smbresourcefile)) + @""",");
            output.Append(@"postACommentMessageText: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("postACommentMessageText", smbresourcefile)) + @""",");
            output.Append(@"videoLoadtingText: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("videoLoadtingText", smbresourcefile)) + @""",");
            output.Append(@"loadingDataText: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("loadingDataText", smbresourcefile)) + @""",");
            output.Append(@"addToFavoritText: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("addToFavoritText", smbresourcefile)) + @""",");
            output.Append(@"requestSentText: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("requestSentText", smbresourcefile)) + @""",");
            output.Append(@"acceptRequestText: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("acceptRequestText", smbresourcefile)) + @""",");
            output.Append(@"removeFromFavoritText: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("removeFromFavoritText", smbresourcefile)) + @""",");
            output.Append(@"LeaveCommentText: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("LeaveCommentText", smbresourcefile)) + @""",");
            output.Append(@"CommentsHeaderText: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("CommentsHeaderText", smbresourcefile)) + @""",");
            output.Append(@"CommentsViewAllText: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("CommentsViewAllText", smbresourcefile)) + @""",");
            output.Append(@"Moreitems: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("Moreitems", smbresourcefile)) + @""",");
            output.Append(@"Backtogallery: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("Backtogallery", smbresourcefile)) + @""",");
            // Resource keys that contain dots are exposed to the script under dot-free property
            // names, so the JavaScript key and the resource key differ from this line through the
            // activity entries below.
            output.Append(@"containerActivityCreateTimeoutMessage: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("container.Activity.CreateTimeoutMessage", smbresourcefile)) + @""",");
            output.Append(@"containerActivityCreateMessage: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("container.Activity.CreateMessage", smbresourcefile)) + @""",");
            output.Append(@"containerActivityCreateMessageNoData: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("container.Message.ActivityNodata", smbresourcefile)) + @""",");
            output.Append(@"containerActivityAttachedVideo: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("container.Activity.AttachedVideo", smbresourcefile)) + @""",");
            output.Append(@"containerActivityAttachedPhoto: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("container.Activity.AttachedPhoto", smbresourcefile)) + @""",");
            output.Append(@"containerActivitySavedSuccessMessage: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("container.Activity.SavedSuccessMessage", smbresourcefile)) + @""",");
            output.Append(@"containerActivityNewPostText: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("container.Activity.NewPostText", smbresourcefile)) + @""",");
            output.Append(@"becomefriend: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("becomefriend", smbresourcefile)) + @""",");
            output.Append(@"cancelfriend: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("cancelfriend", smbresourcefile)) + @""",");
            output.Append(@"removefriend: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("removefriend", smbresourcefile)) + @""",");
            output.Append(@"acceptfriend: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("acceptfriend", smbresourcefile)) + @""",");
            output.Append(@"becomefollow: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("becomefollow", smbresourcefile)) + @""",");
            output.Append(@"cancelfollow: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("cancelfollow", smbresourcefile)) + @""",");
            output.Append(@"removefollow: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("removefollow", smbresourcefile)) + @""",");
            output.Append(@"removefollow: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("removefollow", smbresourcefile)) + @""",");
            output.Append(@"CommentsDelText: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("CommentsDelText", smbresourcefile)) + @""",");
            output.Append(@"CommentsEditText: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("CommentsEditText", smbresourcefile)) + @""",");
            output.Append(@"editCommentMessageText:""" + StringHelpers.escapeJavaScriptString(Localization.GetString("editCommentMessageText", smbresourcefile)) + @""",");
            output.Append(@"editActivityMessageText: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("editActivityMessageText", smbresourcefile)) + @""",");
            output.Append(@"To: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("To", smbresourcefile)) + @""",");
            output.Append(@"SourceUrl: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("SourceUrl", smbresourcefile)) + @""",");
            output.Append(@"Download: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("Download", smbresourcefile)) + @""",");
            output.Append(@"Subject: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("Subject", smbresourcefile)) + @""",");
            output.Append(@"addCommentButton: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("addCommentButton", smbresourcefile)) + @""",");
            output.Append(@"addEditButton: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("addEditButton", smbresourcefile)) + @""",");
            // This last pair ends the text without a comma. The closing brace that
            // GenerateScriptInit adds follows it directly, so any new entry must go before it or
            // must move the comma.
            output.Append(@"WriteMessage: """ + StringHelpers.escapeJavaScriptString(Localization.GetString("WriteMessage", smbresourcefile)) + @"""");

            return output.ToString();
        }

        /// <summary>
        /// Static, and returns a new LikeMessageLocalization filled for the given language. Every
        /// fragment is passed through escapeJavaScriptString at load time, before
        /// smbCreateLikeMesage joins them.
        /// </summary>
        public static LikeMessageLocalization LoadLikeMessageLocalization(string smbresourcefile, string language)
        {
            LikeMessageLocalization likelocalization = new LikeMessageLocalization();
            likelocalization.Nobodylikedthisitem = StringHelpers.escapeJavaScriptString(Localization.GetString("Nobodylikedthisitem", smbresourcefile, language));
            likelocalization.Youlikedthisitem = StringHelpers.escapeJavaScriptString(Localization.GetString("Youlikedthisitem", smbresourcefile, language));
            likelocalization.Youandoneotherperson = StringHelpers.escapeJavaScriptString(Localization.GetString("Youandoneotherperson", smbresourcefile, language));
            likelocalization.Youand = StringHelpers.escapeJavaScriptString(Localization.GetString("Youand", smbresourcefile, language));
            likelocalization.Peoplelikedthisitem = StringHelpers.escapeJavaScriptString(Localization.GetString("Peoplelikedthisitem", smbresourcefile, language));
            likelocalization.Otherpeoplelikedthisitem = StringHelpers.escapeJavaScriptString(Localization.GetString("Otherpeoplelikedthisitem", smbresourcefile, language));
            likelocalization.Onepersonlikedthisitem = StringHelpers.escapeJavaScriptString(Localization.GetString("Onepersonlikedthisitem", smbresourcefile, language));
            return likelocalization;
        }
    }
}
