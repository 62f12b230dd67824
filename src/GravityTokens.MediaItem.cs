/*
 * Expands one media item's HTML template by replacing placeholder tokens with item data,
 * permission-based controls and links, or by keeping or cutting out marked sections.
 * ReplaceItemTokens walks the caller's token list once, in list order. Each matching switch case
 * rewrites the same mediaHtml string, which is passed from case to case and returned at the end.
 * Most choices depend on whether the detail view is open, which selects the Details* settings over
 * the ItemsList* ones, and on the current user's permissions and the item's media type. Through
 * ref flags the method also tells the caller when it emitted a FlowPlayer video or an audio
 * player.
 */
using LanraVex.Modules.LanraVexGallery.FrameworkHelpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Journal;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Url.FriendlyUrl;
using System.Web.SessionState;
using Newtonsoft.Json;
using System.Xml;
using LanraVex.Modules.LanraVexGallery.Models;

namespace LanraVex.Modules.LanraVexGallery
{
    public partial class GravityTokens : IRequiresSessionState
    {

        /// <summary>
        /// Returns mediaHtml with the listed tokens resolved. Only tokens named in tokensList are
        /// handled. A token that is in the template but not in the list stays as literal text, and
        /// a list entry that matches no case is ignored. string.Replace swaps every occurrence of a
        /// token, so simple tokens may repeat in a template. The section cases, however, locate
        /// only the first start marker. A duplicated list entry runs its case again on the already
        /// rewritten string, which usually finds nothing left to replace.
        /// </summary>
        public static string ReplaceItemTokens(string mediaHtml, GalleryMedia mediaInfo, List<string> tokensList, 
        GravityGallerySettings gravitySettings, bool itemDetailOpenned, ref bool loadFlowPlayer, ref bool loadSwfObject, 
        ref bool loadAudioJS, UserPremissionClass userPermissions, StringBuilder sbPageingHtml, int TabId, string localCode, 
        string CommentsHtml, PortalSettings portalSettings, HttpRequest request, string socialParams, 
        LightBoxType gravityLightboxType, bool isAdmin, int UserID, int userDNNID, int groupDNNID, 
        GalleryPortalSettings gps, string commercialFlowPlayer, string gravityResourceFile, UserInfo userInfo)
        {
            // Each case sees the output of all earlier cases. If an inserted value contains the
            // text of a token that comes later in tokensList, that text is expanded as well. This
            // makes the order of tokensList, not the order of tokens inside the template, the
            // order in which substitutions happen.
            foreach (var item in tokensList)
                {
                    switch (item)
                    {
                        case GravitySettings.UserReportImageToken:
                            // The report trigger appears only for a signed-in user, where UserID
                            // -1 marks an anonymous one. It also needs reporting enabled for the
                            // current view: DetailsDisplayEnableUserImageReport when the detail
                            // view is open, ItemsListEnableUserImageReport in the list. In every
                            // other case the token becomes an empty string, so no literal token
                            // text reaches the page. The Contains test only skips the work when
                            // the template lacks the token.
                            if (mediaHtml.Contains(GravitySettings.UserReportImageToken))
                            {
                                if (!(userPermissions.UserID == -1))
                                {
                                    if ((itemDetailOpenned && gravitySettings.DetailsDisplayEnableUserImageReport) || (!itemDetailOpenned && gravitySettings.ItemsListEnableUserImageReport))
                                    {
                                        mediaHtml = mediaHtml.Replace(GravitySettings.UserReportImageToken, MediaDataManipulation.GenerateUserReportMediaHtmlTrigger(gravitySettings.ModuleID, mediaInfo.PictureID, gravityResourceFile));
                                    }
                                    else
                                    {
                                        mediaHtml = mediaHtml.Replace(GravitySettings.UserReportImageToken, "");
                                    }
                                }
                                else
                                {
                                    mediaHtml = mediaHtml.Replace(GravitySettings.UserReportImageToken, "");
                                }
                            }
                            break;
                        case GravitySettings.UserReportOpenImageToken:
                            // Section form of the report control. The text between the open and
                            // end markers survives only under the same sign-in and per-view rules
                            // as the plain token; otherwise the whole section is cut. Both markers
                            // must be present, or nothing happens and both remain in the output.
                            if (mediaHtml.Contains(GravitySettings.UserReportOpenImageToken) && (mediaHtml.Contains(GravitySettings.UserReportEndImageToken)))
                            {
                                if (!(userPermissions.UserID == -1))
                                {
                                    if ((itemDetailOpenned && gravitySettings.DetailsDisplayEnableUserImageReport) || (!itemDetailOpenned && gravitySettings.ItemsListEnableUserImageReport))
                                    {
                                        mediaHtml = mediaHtml.Replace(GravitySettings.UserReportEndImageToken, "");
                                        mediaHtml = mediaHtml.Replace(GravitySettings.UserReportOpenImageToken, "");
                                    }
                                    else
                                    {
                                        // The cut starts at the first open marker and ends a fixed
                                        // 22 characters past the start of the first end marker
                                        // that follows it. Example: if the tail beginning at the
                                        // open marker has its end marker at index 140,
                                        // Substring(0, 162) takes characters 0 to 161 of the tail.
                                        // Because Replace removes every identical copy, repeated
                                        // identical sections disappear together, while a second
                                        // section with different content is left.
                                        string reportImageSection = mediaHtml.Substring(mediaHtml.IndexOf(GravitySettings.UserReportOpenImageToken));
                                        reportImageSection = reportImageSection.Substring(0, reportImageSection.IndexOf(GravitySettings.UserReportEndImageToken) + 22);
                                        mediaHtml = mediaHtml.Replace(reportImageSection, "");
                                    }
                                }
                                else
                                {
                                    // Anonymous users always lose the report section, whatever the
                                    // report settings say.
                                    string reportImageSection = mediaHtml.Substring(mediaHtml.IndexOf(GravitySettings.UserReportOpenImageToken));
                                    reportImageSection = reportImageSection.Substring(0, reportImageSection.IndexOf(GravitySettings.UserReportEndImageToken) + 22);
                                    mediaHtml = mediaHtml.Replace(reportImageSection, "");
                                }
                            }
                            break;
                        case GravitySettings.UserUpdateManageOpenToken:
                            if (mediaHtml.Contains(GravitySettings.UserUpdateManageOpenToken) && mediaHtml.Contains(GravitySettings.UserUpdateManageEndToken))
                            {
                                // Inline manage controls are kept for an admin or when one of two
                                // rule sets passes. In community mode the upload interface must be
                                // Both or InlineInterface. In addition, either userDNNID must
                                // equal the signed-in user's ID, or a group must be given
                                // (groupDNNID not 0) with UserID as the item's uploader and the
                                // user in that group's role. Outside community mode, uploads must
                                // be enabled, the user must be allowed to upload and UserID must
                                // be the uploader. The && short-circuit means the role lookup runs
                                // only when the cheaper checks before it pass.
                                if (isAdmin || (gravitySettings.EnableCommunityMode ? ((gravitySettings.UserUploadInterface == UserAdminInterface.Both || gravitySettings.UserUploadInterface == UserAdminInterface.InlineInterface) && (userDNNID == userInfo.UserID || (groupDNNID != 0 && mediaInfo.UploaderUserID == UserID && userInfo.IsInRole(new RoleController().GetRole(groupDNNID, portalSettings.PortalId).RoleName)))) : gravitySettings.EnableUpload && userPermissions.AllowToUpload && mediaInfo.UploaderUserID == UserID))
                                {
                                    // The end marker is removed before the open marker, but both
                                    // are removed in full. The order only matters if one marker's
                                    // text contains the other's.
                                    mediaHtml = mediaHtml.Replace(GravitySettings.UserUpdateManageEndToken, "");
                                    mediaHtml = mediaHtml.Replace(GravitySettings.UserUpdateManageOpenToken, "");
                                }
                                else
                                {
                                    // When the rules fail, the block from the open marker to the
                                    // end marker plus a fixed 25 characters is removed, as in the
                                    // other section cases.
                                    string userUpdateManagerOptions = mediaHtml.Substring(mediaHtml.IndexOf(GravitySettings.UserUpdateManageOpenToken));
                                    userUpdateManagerOptions = userUpdateManagerOptions.Substring(0, userUpdateManagerOptions.IndexOf(GravitySettings.UserUpdateManageEndToken) + 25);
                                    mediaHtml = mediaHtml.Replace(userUpdateManagerOptions, "");

                                }
                            }
                            break;
                        case GravitySettings.UpdateManageOptionsToken:
                            // Same permission rules as the manage section, except that the
                            // community-mode owner check compares userDNNID with UserID instead of
                            // userInfo.UserID. When granted, the token becomes the edit trigger
                            // markup built by GenerateEditMediaHtmlTriggerForList; otherwise it is
                            // blanked. There is no Contains guard here, so the rule, including any
                            // role lookup, is evaluated even when the template lacks the token.
                            if (isAdmin || (gravitySettings.EnableCommunityMode ? ((gravitySettings.UserUploadInterface == UserAdminInterface.Both || gravitySettings.UserUploadInterface == UserAdminInterface.InlineInterface) && (userDNNID == UserID || (groupDNNID != 0 && mediaInfo.UploaderUserID == UserID && userInfo.IsInRole(new RoleController().GetRole(groupDNNID, portalSettings.PortalId).RoleName)))) : gravitySettings.EnableUpload && userPermissions.AllowToUpload && mediaInfo.UploaderUserID == UserID))
                            {
                                mediaHtml = mediaHtml.Replace(GravitySettings.UpdateManageOptionsToken, MediaDataManipulation.GenerateEditMediaHtmlTriggerForList(gravitySettings.ModuleID, mediaInfo.PictureID, gravityResourceFile));
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace(GravitySettings.UpdateManageOptionsToken, "");
                            }
                            break;
                        case GravitySettings.LocalizationToken:
                            // Each pass resolves one localized string. The resource key starts a
                            // fixed 19 characters after the token and runs up to the next double
                            // quote (char 34). The token, key and quote are then replaced
                            // together, in every identical occurrence, by the result of
                            // Localization.GetString. The loop ends when no token remains. If no
                            // quote follows a token, Substring receives -1 and throws
                            // ArgumentOutOfRangeException. A localized text that itself contains
                            // the token is processed again on the next pass.
                            while (mediaHtml.Contains(GravitySettings.LocalizationToken))
                            {
                                string resourceKey = mediaHtml.Substring(mediaHtml.IndexOf(GravitySettings.LocalizationToken) + 19);
                                resourceKey = resourceKey.Substring(0, resourceKey.IndexOf(((char)34).ToString()));
                                string localizedText = Localization.GetString(resourceKey, gravityResourceFile);
                                mediaHtml = mediaHtml.Replace(GravitySettings.LocalizationToken + resourceKey + ((char)34).ToString(), localizedText);
                            }
                            break;
                        case GravitySettings.ItemLightboxJavaScriptToken:
                            // The lightbox instance identifier is the module ID as text, so two
                            // gallery modules on the same page get different values.
                            var lightboxInstanceId = gravitySettings.ModuleID.ToString();
                            mediaHtml = mediaHtml.Replace(GravitySettings.ItemLightboxJavaScriptToken, lightboxInstanceId);
                            break;
                        case GravitySettings.NumberCommentsToken:
                            // When comment counts are shown for the current view, a community-mode
                            // item tied to a journal entry shows the journal's comment count. Any
                            // other item shows its own NumberOfComments. Either count is wrapped
                            // in a NumberOfComments span; when counts are hidden, the token is
                            // removed.
                            if ((itemDetailOpenned && gravitySettings.DetailsDisplayNumberOfComments) || (!itemDetailOpenned && gravitySettings.ItemsListDisplayNumberOfComments))
                            {
                                mediaHtml = mediaHtml.Replace(GravitySettings.NumberCommentsToken, (gravitySettings.EnableCommunityMode && mediaInfo.JournalId.HasValue) ? "<span class=\"NumberOfComments\">" + mediaInfo.NumberOfJournalComments.ToString() + "</span>" : "<span class=\"NumberOfComments\">" + mediaInfo.NumberOfComments.ToString() + "</span>");
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace(GravitySettings.NumberCommentsToken, "");
                            }
                            break;
                        case GravitySettings.NumberCommentsSpanStartToken:
                            // Keeps or cuts the wrapper around the comment count using the same
                            // per-view flags as the count token, so the wrapper and the count
                            // appear or vanish together. The cut runs to the end marker plus a
                            // fixed 28 characters.
                            if (mediaHtml.Contains(GravitySettings.NumberCommentsSpanStartToken) && mediaHtml.Contains(GravitySettings.NumberCommentsSpanEndToken))
                            {
                                if ((itemDetailOpenned && gravitySettings.DetailsDisplayNumberOfComments) || (!itemDetailOpenned && gravitySettings.ItemsListDisplayNumberOfComments))
                                {
                                    mediaHtml = mediaHtml.Replace(GravitySettings.NumberCommentsSpanEndToken, "");
                                    mediaHtml = mediaHtml.Replace(GravitySettings.NumberCommentsSpanStartToken, "");
                                }
                                else
                                {
                                    string numberCommentsSection = mediaHtml.Substring(mediaHtml.IndexOf(GravitySettings.NumberCommentsSpanStartToken));
                                    numberCommentsSection = numberCommentsSection.Substring(0, numberCommentsSection.IndexOf(GravitySettings.NumberCommentsSpanEndToken) + 28);
                                    mediaHtml = mediaHtml.Replace(numberCommentsSection, "");
                                }
                            }
                            break;
                        case GravitySettings.ItemTokenTitle:
                            // The detail view shows the full title when DetailsDisplayTitle is
                            // set. In the list view, with ItemsListDisplayTitle set and a positive
                            // ItemTitleLimit, the title is passed through StringHelpers.stringCut
                            // with that limit. A limit of 0 or less gives the full title, and with
                            // the flag off the token is blanked.
                            if (itemDetailOpenned)
                            {
                                mediaHtml = (gravitySettings.DetailsDisplayTitle) ? mediaHtml.Replace(GravitySettings.ItemTokenTitle, mediaInfo.Title) : mediaHtml.Replace(GravitySettings.ItemTokenTitle, "");
                            }
                            else
                            {
                                mediaHtml = (gravitySettings.ItemsListDisplayTitle && gravitySettings.ItemTitleLimit > 0) ? mediaHtml.Replace(GravitySettings.ItemTokenTitle, StringHelpers.stringCut(mediaInfo.Title, gravitySettings.ItemTitleLimit)) :
                                            ((gravitySettings.ItemsListDisplayTitle) ? mediaHtml.Replace(GravitySettings.ItemTokenTitle, mediaInfo.Title) : mediaHtml.Replace(GravitySettings.ItemTokenTitle, ""));
                            }
                            break;
                        case GravitySettings.ItemTitleSpanStartToken:
                            // The title counts as empty when it is hidden for the current view or
                            // is only whitespace. In that case the span section is cut out so no
                            // empty wrapper is left; otherwise only the two markers are removed.
                            // Title must not be null here, because Trim is called on it.
                            string mediaTitle1 = mediaInfo.Title;
                            if (itemDetailOpenned && (!gravitySettings.DetailsDisplayTitle))
                            {
                                mediaTitle1 = string.Empty;
                            }
                            else if (!itemDetailOpenned && (!gravitySettings.ItemsListDisplayTitle))
                            {
                                mediaTitle1 = string.Empty;
                            }
                            if (mediaHtml.Contains(GravitySettings.ItemTitleSpanStartToken) && mediaHtml.Contains(GravitySettings.ItemTitleSpanEndToken))
                            {
                                if (string.IsNullOrEmpty(mediaTitle1.Trim()))
                                {
                                    string imgTitleInfoSpanSection1 = mediaHtml.Substring(mediaHtml.IndexOf(GravitySettings.ItemTitleSpanStartToken));
                                    imgTitleInfoSpanSection1 = imgTitleInfoSpanSection1.Substring(0, imgTitleInfoSpanSection1.IndexOf(GravitySettings.ItemTitleSpanEndToken) + 20);
                                    mediaHtml = mediaHtml.Replace(imgTitleInfoSpanSection1, "");
                                }
                                else
                                {
                                    mediaHtml = mediaHtml.Replace(GravitySettings.ItemTitleSpanEndToken, "");
                                    mediaHtml = mediaHtml.Replace(GravitySettings.ItemTitleSpanStartToken, "");
                                }
                            }
                            break;
                        case GravitySettings.ItemTitleDivStartToken:
                            // The div variant works the other way round from the span. An empty or
                            // hidden title keeps the content and removes only the markers. A
                            // present title removes text from the end marker up to the start
                            // marker plus a fixed 23 characters. That cut therefore relies on the
                            // end marker coming before the start marker in the template.
                            string mediaTitle2 = mediaInfo.Title;
                            if (itemDetailOpenned && (!gravitySettings.DetailsDisplayTitle))
                            {
                                mediaTitle2 = string.Empty;
                            }
                            else if (!itemDetailOpenned && (!gravitySettings.ItemsListDisplayTitle))
                            {
                                mediaTitle2 = string.Empty;
                            }
                            if (mediaHtml.Contains(GravitySettings.ItemTitleDivStartToken) && mediaHtml.Contains(GravitySettings.ItemTitleDivEndToken))
                            {
                                if (string.IsNullOrEmpty(mediaTitle2.Trim()))
                                {
                                    mediaHtml = mediaHtml.Replace(GravitySettings.ItemTitleDivStartToken, "");
                                    mediaHtml = mediaHtml.Replace(GravitySettings.ItemTitleDivEndToken, "");
                                }
                                else
                                {
                                    string imgTitleInfoDivSection2 = string.Empty;
                                    imgTitleInfoDivSection2 = mediaHtml.Substring(mediaHtml.IndexOf(GravitySettings.ItemTitleDivEndToken));
                                    imgTitleInfoDivSection2 = imgTitleInfoDivSection2.Substring(0, imgTitleInfoDivSection2.IndexOf(GravitySettings.ItemTitleDivStartToken) + 23);
                                    mediaHtml = mediaHtml.Replace(imgTitleInfoDivSection2, "");
                                }
                            }
                            break;
                        case GravitySettings.ItemTokenDescription:
                            // Same scheme as the title, using DetailsDisplayDescription,
                            // ItemsListDisplayDescription and ItemDescriptionLimit. The text is
                            // truncated by stringCut only in the list view, and only when the
                            // limit is positive.
                            if (itemDetailOpenned)
                            {
                                mediaHtml = (gravitySettings.DetailsDisplayDescription) ? mediaHtml.Replace(GravitySettings.ItemTokenDescription, mediaInfo.Description) : mediaHtml.Replace(GravitySettings.ItemTokenDescription, "");
                            }
                            else
                            {
                                mediaHtml = (gravitySettings.ItemsListDisplayDescription && gravitySettings.ItemDescriptionLimit > 0) ? mediaHtml.Replace(GravitySettings.ItemTokenDescription, StringHelpers.stringCut(mediaInfo.Description, gravitySettings.ItemDescriptionLimit)) :
                                            ((gravitySettings.ItemsListDisplayDescription) ? mediaHtml.Replace(GravitySettings.ItemTokenDescription, mediaInfo.Description) : mediaHtml.Replace(GravitySettings.ItemTokenDescription, ""));
                            }
                            break;
                        case GravitySettings.ItemDescriptionSpanStartToken:
                            // Like the title span: a hidden or whitespace-only description cuts
                            // the section, which ends 26 characters past the start of the end
                            // marker. A present description keeps the section and removes only the
                            // markers. Description must be non-null because Trim is called on it.
                            string mediaDescription1 = mediaInfo.Description;
                            if (itemDetailOpenned && (!gravitySettings.DetailsDisplayDescription))
                            {
                                mediaDescription1 = string.Empty;
                            }
                            else if (!itemDetailOpenned && (!gravitySettings.ItemsListDisplayDescription))
                            {
                                mediaDescription1 = string.Empty;
                            }
                            if (mediaHtml.Contains(GravitySettings.ItemDescriptionSpanStartToken) && mediaHtml.Contains(GravitySettings.ItemDescriptionSpanEndToken))
                            {
                                if (string.IsNullOrEmpty(mediaDescription1.Trim()))
                                {
                                    string imgTitleInfoSpanSection3 = string.Empty;
                                    imgTitleInfoSpanSection3 = mediaHtml.Substring(mediaHtml.IndexOf(GravitySettings.ItemDescriptionSpanStartToken));
                                    imgTitleInfoSpanSection3 = imgTitleInfoSpanSection3.Substring(0, imgTitleInfoSpanSection3.IndexOf(GravitySettings.ItemDescriptionSpanEndToken) + 26);
                                    mediaHtml = mediaHtml.Replace(imgTitleInfoSpanSection3, "");
                                }
                                else
                                {
                                    mediaHtml = mediaHtml.Replace(GravitySettings.ItemDescriptionSpanEndToken, "");
                                    mediaHtml = mediaHtml.Replace(GravitySettings.ItemDescriptionSpanStartToken, "");
                                }
                            }
                            break;
                        case GravitySettings.ItemDescriptionDivStartToken:
                            // Inverted, like the title div. A blank or hidden description keeps
                            // the content and drops only the markers. A present one removes from
                            // the end marker to the start marker plus a fixed 29 characters, so
                            // this relies on the end marker coming first in the template.
                            string mediaDescription2 = mediaInfo.Description;
                            if (itemDetailOpenned && (!gravitySettings.DetailsDisplayDescription))
                            {
                                mediaDescription2 = string.Empty;
                            }
                            else if (!itemDetailOpenned && (!gravitySettings.ItemsListDisplayDescription))
                            {
                                mediaDescription2 = string.Empty;
                            }
                            if (mediaHtml.Contains(GravitySettings.ItemDescriptionDivStartToken) && mediaHtml.Contains(GravitySettings.ItemDescriptionDivEndToken))
                            {
                                if (string.IsNullOrEmpty(mediaDescription2.Trim()))
                                {
                                    mediaHtml = mediaHtml.Replace(GravitySettings.ItemDescriptionDivStartToken, "");
                                    mediaHtml = mediaHtml.Replace(GravitySettings.ItemDescriptionDivEndToken, "");
                                }
                                else
                                {
                                    string imgTitleInfoDivSection4 = string.Empty;
                                    imgTitleInfoDivSection4 = mediaHtml.Substring(mediaHtml.IndexOf(GravitySettings.ItemDescriptionDivEndToken));
                                    imgTitleInfoDivSection4 = imgTitleInfoDivSection4.Substring(0, imgTitleInfoDivSection4.IndexOf(GravitySettings.ItemDescriptionDivStartToken) + 29);
                                    mediaHtml = mediaHtml.Replace(imgTitleInfoDivSection4, "");
                                }
                            }
                            break;
                        case GravitySettings.ItemTokenSubTitle:
                            if (itemDetailOpenned)
                            {
                                mediaHtml = (gravitySettings.DetailsDisplayTitle) ? mediaHtml.Replace(GravitySettings.ItemTokenSubTitle, mediaInfo.Subtitle) : mediaHtml.Replace(GravitySettings.ItemTokenSubTitle, "");
                            }
                            else
                            {
                                // In the list view the subtitle follows the title's pattern with
                                // ItemsListDisplaySubtitle and ItemSubtitleLimit. It is cut by
                                // stringCut when the limit is positive, shown in full when the
                                // limit is 0 or less, and emptied when the flag is off.
                                mediaHtml = (gravitySettings.ItemsListDisplaySubtitle && gravitySettings.ItemSubtitleLimit > 0) ? mediaHtml.Replace(GravitySettings.ItemTokenSubTitle, StringHelpers.stringCut(mediaInfo.Subtitle, gravitySettings.ItemSubtitleLimit)) :
                                            ((gravitySettings.ItemsListDisplaySubtitle) ? mediaHtml.Replace(GravitySettings.ItemTokenSubTitle, mediaInfo.Subtitle) : mediaHtml.Replace(GravitySettings.ItemTokenSubTitle, ""));
                            }
                            break;
                        case GravitySettings.ItemSubtitleSpanStartToken:
                            // The subtitle span uses DetailsDisplaySubtitle or
                            // ItemsListDisplaySubtitle to decide visibility. A hidden or
                            // whitespace-only subtitle removes the section through 23 characters
                            // past the end marker's start. Subtitle must be non-null for the Trim
                            // call.
                            string mediaSubtitle1 = mediaInfo.Subtitle;
                            if (itemDetailOpenned && (!gravitySettings.DetailsDisplaySubtitle))
                            {
                                mediaSubtitle1 = string.Empty;
                            }
                            else if (!itemDetailOpenned && (!gravitySettings.ItemsListDisplaySubtitle))
                            {
                                mediaSubtitle1 = string.Empty;
                            }
                            if (mediaHtml.Contains(GravitySettings.ItemSubtitleSpanStartToken) && mediaHtml.Contains(GravitySettings.ItemSubtitleSpanEndToken))
                            {
                                if (string.IsNullOrEmpty(mediaSubtitle1.Trim()))
                                {
                                    string imgSubtitleInfoSpanSection5 = mediaHtml.Substring(mediaHtml.IndexOf(GravitySettings.ItemSubtitleSpanStartToken));
                                    imgSubtitleInfoSpanSection5 = imgSubtitleInfoSpanSection5.Substring(0, imgSubtitleInfoSpanSection5.IndexOf(GravitySettings.ItemSubtitleSpanEndToken) + 23);
                                    mediaHtml = mediaHtml.Replace(imgSubtitleInfoSpanSection5, "");
                                }
                                else
                                {
                                    mediaHtml = mediaHtml.Replace(GravitySettings.ItemSubtitleSpanEndToken, "");
                                    mediaHtml = mediaHtml.Replace(GravitySettings.ItemSubtitleSpanStartToken, "");
                                }
                            }
                            break;
                        case GravitySettings.GalleryTokenTitle:
                            // Gallery-level values are copied straight from the item's gallery
                            // fields, with no view or permission check.
                            mediaHtml = mediaHtml.Replace(GravitySettings.GalleryTokenTitle, mediaInfo.GalleryName);
                            break;
                        case GravitySettings.GalleryTokenDescription:
                            mediaHtml = mediaHtml.Replace(GravitySettings.GalleryTokenDescription, mediaInfo.GalleryDescription);
                            break;
                        case GravitySettings.GalleryTokenThumbPosition:
                            mediaHtml = mediaHtml.Replace(GravitySettings.GalleryTokenThumbPosition, mediaInfo.ThumbToView);
                            break;
                        case GravitySettings.ItemTokenLink:
                            // In the detail view the link is the absolute URL of the current
                            // request, URL-encoded so it can be placed inside another URL's query
                            // string. In the list it is the item's own MediaLink, inserted
                            // unchanged.
                            if (itemDetailOpenned)
                            {
                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemTokenLink, HttpContext.Current.Server.UrlEncode(request.Url.AbsoluteUri));
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemTokenLink, mediaInfo.MediaLink);
                            }
                            break;
                        case GravitySettings.ItemHrefTarget:
                            // List view with details enabled: an image item that has an ImageUrl,
                            // with ItemsListOpenMediaUrl on, gets ItemsListOpenMediaUrlTarget as
                            // text. Every other item gets an empty string.
                            if (gravitySettings.DisplayDetails && (!itemDetailOpenned))
                            {
                                mediaHtml = mediaInfo.MediaType == GravitySettings.MediaTypeImages && gravitySettings.ItemsListOpenMediaUrl && (!string.IsNullOrEmpty(mediaInfo.ImageUrl)) ?
                                                          (mediaHtml.Replace(GravitySettings.ItemHrefTarget, (gravitySettings.ItemsListOpenMediaUrlTarget).ToString())) : (mediaHtml.Replace(GravitySettings.ItemHrefTarget, string.Empty));
                            }
                            else
                            {
                                // Covers the list view without details and the detail view.
                                // Non-image items always get an empty string. Images in the list
                                // get ItemsListOpenMediaUrlTarget under the same conditions as
                                // above. In the detail view, an image with an ImageUrl and
                                // DetailsOpenMediaUrl set gets the string form of
                                // DetailsOpenMediaUrl; otherwise the token is blanked.
                                mediaHtml = mediaInfo.MediaType == GravitySettings.MediaTypeImages ?
                                                (((!itemDetailOpenned && gravitySettings.ItemsListOpenMediaUrl && (!string.IsNullOrEmpty(mediaInfo.ImageUrl))) ?
                                                       (mediaHtml.Replace(GravitySettings.ItemHrefTarget, (gravitySettings.ItemsListOpenMediaUrlTarget).ToString())) :
                                                        ((itemDetailOpenned && gravitySettings.DetailsOpenMediaUrl && (!string.IsNullOrEmpty(mediaInfo.ImageUrl))) ? (mediaHtml.Replace(GravitySettings.ItemHrefTarget, (gravitySettings.DetailsOpenMediaUrl).ToString())) : mediaHtml.Replace(GravitySettings.ItemHrefTarget, string.Empty))))
                                            : mediaHtml.Replace(GravitySettings.ItemHrefTarget, string.Empty);
                            }
                            break;
                        case GravitySettings.ItemTokenPath:
                            if (gravitySettings.DisplayDetails && (!itemDetailOpenned))
                            {
                                // List view with details enabled: an image that has an ImageUrl,
                                // with ItemsListOpenMediaUrl on, links to ImageUrl. Every other
                                // item, of any type, links to MediaLink.
                                mediaHtml = mediaInfo.MediaType == GravitySettings.MediaTypeImages && gravitySettings.ItemsListOpenMediaUrl && (!string.IsNullOrEmpty(mediaInfo.ImageUrl)) ?
                                                          (mediaHtml.Replace(GravitySettings.ItemTokenPath, mediaInfo.ImageUrl)) : (mediaHtml.Replace(GravitySettings.ItemTokenPath, mediaInfo.MediaLink));
                            }
                            else
                            {
                                // In the other views, images use ImageUrl when the open-URL flag
                                // for the current view is on and ImageUrl is set, and get an empty
                                // path otherwise. Non-image items get an empty path unless the
                                // lightbox is IBox. With IBox, mediaHtml is returned unchanged and
                                // the token stays in the output.
                                mediaHtml = mediaInfo.MediaType == GravitySettings.MediaTypeImages ?
                                                (((!itemDetailOpenned && gravitySettings.ItemsListOpenMediaUrl && (!string.IsNullOrEmpty(mediaInfo.ImageUrl))) || (itemDetailOpenned && gravitySettings.DetailsOpenMediaUrl && (!string.IsNullOrEmpty(mediaInfo.ImageUrl)))) ?
                                                        (mediaHtml.Replace(GravitySettings.ItemTokenPath, mediaInfo.ImageUrl)) : (mediaHtml.Replace(GravitySettings.ItemTokenPath, ""))) :
                                                ((gravityLightboxType != LightBoxType.IBox) ? mediaHtml.Replace(GravitySettings.ItemTokenPath, "") : mediaHtml);
                            }
                            break;
                        case GravitySettings.ItemTokenMediaType:
                            // Maps the media type to its display text. Any type other than the
                            // three checked falls through to the images text.
                            if (mediaInfo.MediaType == GravitySettings.MediaTypeVideos)
                            {
                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemTokenMediaType, GravitySettings.MediaTypeVideosText);
                            }
                            else if (mediaInfo.MediaType == GravitySettings.MediaTypeVideosFlowPlayer)
                            {
                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemTokenMediaType, GravitySettings.MediaTypeVideosFlowPlayerText);
                            }
                            else if (mediaInfo.MediaType == GravitySettings.MediaTypeAudioFlowPlayer)
                            {
                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemTokenMediaType, GravitySettings.MediaTypeAudioFlowPlayerText);
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemTokenMediaType, GravitySettings.MediaTypeImagesText);
                            }
                            break;
                        case GravitySettings.ItemsSpanMediaTypeStartToken:
                            // Keeps the media-type wrapper when the current view's
                            // DisplayMediaType flag is on; otherwise it cuts the section to 20
                            // characters past the start of the end marker.
                            if (mediaHtml.Contains(GravitySettings.ItemsSpanMediaTypeStartToken) && mediaHtml.Contains(GravitySettings.ItemsSpanMediaTypeEndToken))
                            {
                                if ((itemDetailOpenned && gravitySettings.DetailsDisplayMediaType) || (!itemDetailOpenned && gravitySettings.ItemsListDisplayMediaType))
                                {
                                    mediaHtml = mediaHtml.Replace(GravitySettings.ItemsSpanMediaTypeEndToken, "");
                                    mediaHtml = mediaHtml.Replace(GravitySettings.ItemsSpanMediaTypeStartToken, "");
                                }
                                else
                                {
                                    string mediaTypeSpanSection = mediaHtml.Substring(mediaHtml.IndexOf(GravitySettings.ItemsSpanMediaTypeStartToken));
                                    mediaTypeSpanSection = mediaTypeSpanSection.Substring(0, mediaTypeSpanSection.IndexOf(GravitySettings.ItemsSpanMediaTypeEndToken) + 20);
                                    mediaHtml = mediaHtml.Replace(mediaTypeSpanSection, "");
                                }
                            }
                            break;
                        case GravitySettings.ItemTokenRatingValue:
                            // The rating is shown only when the item has a nonzero rating, the
                            // user may see ratings and the per-view flag is on. It is formatted
                            // with one decimal in the invariant culture, so 3.67 renders as 3.7
                            // with a dot in every portal language. An unrated item (0) yields an
                            // empty string.
                            if (mediaInfo.RatingValue != 0 && userPermissions.ShowRating && ((itemDetailOpenned && gravitySettings.DetailsDisplayMediaRatingValue) || (!itemDetailOpenned && gravitySettings.ItemsListDisplayMediaRatingValue)))
                            {
                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemTokenRatingValue, "<span class=\"RatingValue\">" + mediaInfo.RatingValue.ToString("0.0", CultureInfo.InvariantCulture) + "</span>");
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemTokenRatingValue, "");
                            }
                            break;
                        case GravitySettings.ItemsSpanRatingValueStartToken:
                            if (mediaHtml.Contains(GravitySettings.ItemsSpanRatingValueStartToken) && mediaHtml.Contains(GravitySettings.ItemsSpanRatingValueEndToken))
                            {
                                // Unlike the value token, the wrapper does not test RatingValue.
                                // With a zero rating and display allowed, the wrapper stays around
                                // an empty value.
                                if (userPermissions.ShowRating && ((itemDetailOpenned && gravitySettings.DetailsDisplayMediaRatingValue) || (!itemDetailOpenned && gravitySettings.ItemsListDisplayMediaRatingValue)))
                                {
                                    mediaHtml = mediaHtml.Replace(GravitySettings.ItemsSpanRatingValueEndToken, "");
                                    mediaHtml = mediaHtml.Replace(GravitySettings.ItemsSpanRatingValueStartToken, "");
                                }
                                else
                                {
                                    string ratingValueSpanSection = mediaHtml.Substring(mediaHtml.IndexOf(GravitySettings.ItemsSpanRatingValueStartToken));
                                    ratingValueSpanSection = ratingValueSpanSection.Substring(0, ratingValueSpanSection.IndexOf(GravitySettings.ItemsSpanRatingValueEndToken) + 27);
                                    mediaHtml = mediaHtml.Replace(ratingValueSpanSection, "");
                                }
                            }
                            break;
                        case GravitySettings.ItemTokenUploadDate:
                            // DateUploaded is passed through GetTimeFromUtc with the portal
                            // settings, then formatted by DateTime.ToString with the current
                            // culture's default pattern. For a custom format, see the image upload
                            // date token further down.
                            mediaHtml = mediaHtml.Replace(GravitySettings.ItemTokenUploadDate, DateTimeHelpers.GetTimeFromUtc(mediaInfo.DateUploaded, portalSettings).ToString());
                            break;
                        case GravitySettings.ItemTokenUploaderName:
                            // The uploader's display name is HTML-encoded before insertion.
                            mediaHtml = mediaHtml.Replace(GravitySettings.ItemTokenUploaderName, HttpUtility.HtmlEncode(mediaInfo.ItemUploader.DisplayName));
                            break;
                        case GravitySettings.ItemTokenUploaderAvatar:
                            // AvatarSource selects the avatar: 0 for none, 1 for Gravatar, 2 for
                            // the profile picture handler. When the uploader's UserID is -1,
                            // source 2 is switched to 1 for this item. Any other value matches no
                            // branch and leaves the token in mediaHtml.
                            int actualAvatarSource = gravitySettings.AvatarSource;
                            if (mediaInfo.ItemUploader.UserID == -1)
                            {
                                if (gravitySettings.AvatarSource == 2)
                                {
                                    actualAvatarSource = 1;
                                }
                            }
                            if (actualAvatarSource == 0)
                            {
                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemTokenUploaderAvatar, string.Empty);
                            }
                            else if (actualAvatarSource == 1)
                            {
                                string gravatarImg = "<img src=\"//www.gravatar.com/avatar/%HashedValue%?d=mm&s=150&r=g\" width=\"150\" height=\"150\" alt=\"Avatar\" title=\"Avatar\" />";
                                // The Gravatar URL carries the MD5 of the trimmed e-mail address
                                // as lower-case hex. HashPasswordForStoringInConfigFile returns
                                // upper-case hex, hence the ToLower. The query asks for a
                                // 150-pixel image, rating g, with the mm default image.
                                // ItemUploader.Email must not be null here.
                                string mailhash = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(mediaInfo.ItemUploader.Email.Trim(), "md5").Trim().ToLower();
                                gravatarImg = gravatarImg.Replace("%HashedValue%", string.Format("{0}", mailhash));
                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemTokenUploaderAvatar, gravatarImg);
                            }
                            else if (actualAvatarSource == 2)
                            {
                                // The profile picture handler is asked for the uploader's picture
                                // at 150 by 150 pixels, keyed by UploaderUserID.
                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemTokenUploaderAvatar, "<img src=\"" + FrameworkHelpers.ProfilePictureHandler.GetProfilePictureHandler() + "?userId=" + mediaInfo.UploaderUserID + "&width=150&height=150&desiredSize=150\"  width=\"150\" height=\"150\" alt=\"Avatar\" title=\"Avatar\" />");
                            }
                            break;
                        case GravitySettings.UploaderLink:
                            // The DNN profile URL is built from UploaderUserID, not from
                            // ItemUploader.
                            mediaHtml = mediaHtml.Replace(GravitySettings.UploaderLink, DotNetNuke.Common.Globals.UserProfileURL(mediaInfo.UploaderUserID));
                            break;
                        case GravitySettings.ItemsSpanUploaderInfoStartToken:
                            if (mediaHtml.Contains(GravitySettings.ItemsSpanUploaderInfoStartToken) && mediaHtml.Contains(GravitySettings.ItemsSpanUploaderInfoEndToken))
                            {
                                // Keeps the uploader info wrapper when the current view's
                                // DisplayUploaderInfo flag is on; otherwise it cuts the section to
                                // 27 characters past the start of the end marker.
                                if ((itemDetailOpenned && gravitySettings.DetailsDisplayUploaderInfo) || (!itemDetailOpenned && gravitySettings.ItemsListDisplayUploaderInfo))
                                {
                                    mediaHtml = mediaHtml.Replace(GravitySettings.ItemsSpanUploaderInfoEndToken, "");
                                    mediaHtml = mediaHtml.Replace(GravitySettings.ItemsSpanUploaderInfoStartToken, "");
                                }
                                else
                                {
                                    string imgUploaderInfoSpanSection7 = mediaHtml.Substring(mediaHtml.IndexOf(GravitySettings.ItemsSpanUploaderInfoStartToken));
                                    imgUploaderInfoSpanSection7 = imgUploaderInfoSpanSection7.Substring(0, imgUploaderInfoSpanSection7.IndexOf(GravitySettings.ItemsSpanUploaderInfoEndToken) + 27);
                                    mediaHtml = mediaHtml.Replace(imgUploaderInfoSpanSection7, "");
                                }

                            }
                            break;
                        case GravitySettings.ItemTokenNumberOfViews:
                            // The view count is inserted as a plain number; visibility is decided
                            // only by the view count span case below.
                            mediaHtml = mediaHtml.Replace(GravitySettings.ItemTokenNumberOfViews, mediaInfo.NumberOfViews.ToString());
                            break;
                        case GravitySettings.ItemsSpanViewCountStartToken:
                            if (mediaHtml.Contains(GravitySettings.ItemsSpanViewCountEndToken) && mediaHtml.Contains(GravitySettings.ItemsSpanViewCountStartToken))
                            {
                                // Shows or cuts the view-count wrapper by the per-view
                                // NumberOfViews flag. The cut ends 28 characters past the start of
                                // the end marker.
                                if ((itemDetailOpenned && gravitySettings.DetailsDisplayItemNumberOfViews) || (!itemDetailOpenned && gravitySettings.ItemsListDisplayItemNumberOfViews))
                                {
                                    mediaHtml = mediaHtml.Replace(GravitySettings.ItemsSpanViewCountEndToken, "");
                                    mediaHtml = mediaHtml.Replace(GravitySettings.ItemsSpanViewCountStartToken, "");
                                }
                                else
                                {
                                    string numberViewsspanSection = mediaHtml.Substring(mediaHtml.IndexOf(GravitySettings.ItemsSpanViewCountStartToken));
                                    numberViewsspanSection = numberViewsspanSection.Substring(0, numberViewsspanSection.IndexOf(GravitySettings.ItemsSpanViewCountEndToken) + 28);
                                    mediaHtml = mediaHtml.Replace(numberViewsspanSection, "");
                                }
                            }
                            break;
                        case GravitySettings.ItemsSpanContentStartToken:
                            // Keeps the content (removing only the markers) when details are on
                            // and the list is shown, when details are off and the lightbox is not
                            // IBox, or when details are on, the detail view is open and the
                            // lightbox is not IBox. Checked case by case, the remaining
                            // combinations are those with an IBox lightbox outside the
                            // details-enabled list view. Only those cut the section.
                            if ((gravitySettings.DisplayDetails && !itemDetailOpenned) || (!gravitySettings.DisplayDetails && gravityLightboxType != LightBoxType.IBox)
                                || (gravitySettings.DisplayDetails && itemDetailOpenned != false && gravityLightboxType != LightBoxType.IBox))
                            {
                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemsSpanContentStartToken, "").Replace(GravitySettings.ItemsSpanContentEndToken, "");
                            }
                            else
                            {
                                if (mediaHtml.Contains(GravitySettings.ItemsSpanContentStartToken) && mediaHtml.Contains(GravitySettings.ItemsSpanContentEndToken))
                                {
                                    string contentSpan = string.Empty;
                                    contentSpan = mediaHtml.Substring(mediaHtml.IndexOf(GravitySettings.ItemsSpanContentStartToken));
                                    // The cut ends 22 characters past the start of the end marker.
                                    // It needs both markers, otherwise the content is left with
                                    // its markers still in place.
                                    contentSpan = contentSpan.Substring(0, contentSpan.IndexOf(GravitySettings.ItemsSpanContentEndToken) + 22);
                                    mediaHtml = mediaHtml.Replace(contentSpan, "");
                                }
                            }
                            break;
                        case GravitySettings.ItemsSpanSocialMediaBoxStartToken:
                            // The first clause already covers the other two, so this branch is
                            // taken whenever details are off or the detail view is open. Within
                            // it, only the SocialMediaBox lightbox replaces the start token with a
                            // SocialMediaPanelBox div carrying the item position, module ID and
                            // picture ID as attributes. With any other lightbox the start token is
                            // left in place.
                            if ((!gravitySettings.DisplayDetails || itemDetailOpenned) || (!gravitySettings.DisplayDetails && gravityLightboxType != LightBoxType.IBox)
                                || (gravitySettings.DisplayDetails && itemDetailOpenned != false && gravityLightboxType != LightBoxType.IBox))
                            {
                                if (gravityLightboxType == LightBoxType.SocialMediaBox)
                                {
                                    mediaHtml = mediaHtml.Replace(GravitySettings.ItemsSpanSocialMediaBoxStartToken, "<div class=\"SocialMediaPanelBox\" imageToLoad=\"" + mediaInfo.Position +
                                        "\" galleryInstanceId=\"" + gravitySettings.ModuleID + "\" galleryPictureId=\"" + mediaInfo.PictureID + "\"></div>");
                                }
                            }
                            else
                            {
                                // In the details-enabled list view the start token is simply
                                // removed.
                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemsSpanSocialMediaBoxStartToken, "");
                            }
                            break;
                        case GravitySettings.ItemsSpanSocialMediaBoxEndToken:
                            // With an IBox lightbox, when details are off or the detail view is
                            // open, both box tokens are removed and the content kept. Otherwise
                            // the section up to 18 characters past the start of the end marker is
                            // cut. That cut needs the start token still present. If the
                            // start-token case ran earlier in tokensList and replaced it, the
                            // Contains check fails and nothing is cut.
                            if ((!gravitySettings.DisplayDetails && gravityLightboxType == LightBoxType.IBox)
                                || (gravitySettings.DisplayDetails && itemDetailOpenned != false && gravityLightboxType == LightBoxType.IBox))
                            {
                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemsSpanSocialMediaBoxEndToken, "").Replace(GravitySettings.ItemsSpanSocialMediaBoxStartToken, "");
                            }
                            else
                            {
                                if (mediaHtml.Contains(GravitySettings.ItemsSpanSocialMediaBoxEndToken) && mediaHtml.Contains(GravitySettings.ItemsSpanSocialMediaBoxStartToken))
                                {
                                    string socialMediaBoxSpan = string.Empty;
                                    socialMediaBoxSpan = mediaHtml.Substring(mediaHtml.IndexOf(GravitySettings.ItemsSpanSocialMediaBoxStartToken));
                                    socialMediaBoxSpan = socialMediaBoxSpan.Substring(0, socialMediaBoxSpan.IndexOf(GravitySettings.ItemsSpanSocialMediaBoxEndToken) + 18);
                                    mediaHtml = mediaHtml.Replace(socialMediaBoxSpan, "");
                                }
                            }
                            break;
                        case GravitySettings.ItemImageNameToken:
                            // FileName is inserted as stored, which for some media types is a path
                            // or URL rather than a bare name.
                            mediaHtml = mediaHtml.Replace(GravitySettings.ItemImageNameToken, mediaInfo.FileName);
                            break;
                        case GravitySettings.ItemEmbed:
                            // Builds the embeddable player or image markup by media type. Images
                            // use generateEmbededImageData. Videos wrap FileName in a div.
                            // FlowPlayer videos and audio also raise the matching ref flag so the
                            // caller knows a player was emitted. Any other type leaves the token
                            // untouched.
                            if (mediaInfo.MediaType == GravitySettings.MediaTypeImages)
                            {
                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemEmbed, MediaDataManipulation.generateEmbededImageData(mediaInfo));
                            }
                            else if (mediaInfo.MediaType == GravitySettings.MediaTypeVideos)
                            {
                                if (request.Url.Scheme != "https")
                                {
                                    // On a non-https request every "/File.aspx/File/" fragment in
                                    // FileName is replaced by the request scheme followed by
                                    // "://", so the rest of the path becomes an absolute address.
                                    // Over https FileName is inserted unchanged.
                                    mediaHtml = mediaHtml.Replace(GravitySettings.ItemEmbed, "<div>" + (mediaInfo.FileName.Replace("/File.aspx/File/", request.Url.Scheme + "://")) + "</div>");
                                }
                                else
                                {
                                    mediaHtml = mediaHtml.Replace(GravitySettings.ItemEmbed, "<div>" + (mediaInfo.FileName) + "</div>");
                                }
                            }
                            else if (mediaInfo.MediaType == GravitySettings.MediaTypeVideosFlowPlayer)
                            {
                                // The player size follows the current view: the ItemsList
                                // thumbnail width and height in the list, the Details ones when
                                // the detail view is open. loadFlowPlayer is set only after the
                                // markup has been inserted.
                                int thWidth = (!itemDetailOpenned) ? gravitySettings.ItemsListThumbnailWidth : gravitySettings.DetailsThumbnailWidth;
                                int thHeight = (!itemDetailOpenned) ? gravitySettings.ItemsListThumbnailHeight : gravitySettings.DetailsThumbnailHeight;
                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemEmbed, "<div>" + MediaDataManipulation.generateEmbededVideoFlowPlayerData(request, mediaInfo, thWidth, thHeight, commercialFlowPlayer) + "</div>");
                                loadFlowPlayer = true;
                            }
                            else if (mediaInfo.MediaType == GravitySettings.MediaTypeAudioFlowPlayer)
                            {
                                // The audio player receives only a width, picked by view like the
                                // video size, and setting loadAudioJS marks that the audio script
                                // is needed.
                                int thWidth = (!itemDetailOpenned) ? gravitySettings.ItemsListThumbnailWidth : gravitySettings.DetailsThumbnailWidth;
                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemEmbed, MediaDataManipulation.generateAudioJsPlayerData(mediaInfo, thWidth));
                                loadAudioJS = true;
                            }
                            break;
                        case GravitySettings.GalleryTokenTitleStripHtml:
                            // Unlike ItemTokenTitle, this token inserts the title after
                            // StringHelpers.DecodeAndCleanHtml, whatever the title display
                            // settings.
                            mediaHtml = mediaHtml.Replace(GravitySettings.GalleryTokenTitleStripHtml, StringHelpers.DecodeAndCleanHtml(mediaInfo.Title));
                            break;
                        case GravitySettings.ItemTokenNumberLikes:
                            // When likes are shown for the current view, a community-mode item
                            // tied to a journal entry shows the journal's like count and any other
                            // item its own NumberOfLikes. The count is wrapped in a NumberOfLikes
                            // span.
                            if ((itemDetailOpenned && gravitySettings.DetailsDisplayNumberOfLikes) || (!itemDetailOpenned && gravitySettings.ItemsListDisplayNumberOfLikes))
                            {
                                string mediaLikesValueV = "";
                                if (gravitySettings.EnableCommunityMode && mediaInfo.JournalId.HasValue)
                                {
                                    mediaLikesValueV = mediaInfo.NumberOfJournalLikes.ToString();
                                }
                                else
                                {
                                    mediaLikesValueV = mediaInfo.NumberOfLikes.ToString();
                                }
                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemTokenNumberLikes, "<span class=\"NumberOfLikes\">" + mediaLikesValueV + "</span>");
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemTokenNumberLikes, "");
                            }
                            break;
                        case GravitySettings.LikesSpanStartToken:
                            if (mediaHtml.Contains(GravitySettings.LikesSpanStartToken) && mediaHtml.Contains(GravitySettings.LikesSpanEndToken))
                            {
                                // The likes wrapper follows the same per-view flags as the count,
                                // and its cut ends 24 characters past the start of the end marker.
                                if ((itemDetailOpenned && gravitySettings.DetailsDisplayNumberOfLikes) || (!itemDetailOpenned && gravitySettings.ItemsListDisplayNumberOfLikes))
                                {
                                    mediaHtml = mediaHtml.Replace(GravitySettings.LikesSpanEndToken, "");
                                    mediaHtml = mediaHtml.Replace(GravitySettings.LikesSpanStartToken, "");
                                }
                                else
                                {
                                    string numberLikesspanSection = mediaHtml.Substring(mediaHtml.IndexOf(GravitySettings.LikesSpanStartToken));
                                    numberLikesspanSection = numberLikesspanSection.Substring(0, numberLikesspanSection.IndexOf(GravitySettings.LikesSpanEndToken) + 24);
                                    mediaHtml = mediaHtml.Replace(numberLikesspanSection, "");
                                }
                            }
                            break;
                        case GravitySettings.ItemTokenLike:
                            bool liked = false;
                            bool showLikeButton = false;
                            // Without AllowToLike no button is shown. A journal-linked item in
                            // community mode shows the button only to a signed-in user and takes
                            // the liked state from the journal. Every other item shows it to
                            // anyone with AllowToLike, liked when LikedByThisUser is true.
                            if (userPermissions.AllowToLike)
                            {
                                if (gravitySettings.EnableCommunityMode && mediaInfo.JournalId.HasValue)
                                {
                                    if (userPermissions.UserID != -1)
                                    {
                                        showLikeButton = true;
                                        liked = mediaInfo.LikedByThisUserInJournal;
                                    }
                                }
                                else
                                {
                                    showLikeButton = true;
                                    if (mediaInfo.LikedByThisUser)
                                    {
                                        liked = true;
                                    }
                                }
                            }
                            string likeButton = "";
                            if (showLikeButton)
                            {
                                // Both divs are emitted together, the unlike button first and the
                                // like button second, and both carry " selected" when the user
                                // already likes the item. Titles and texts come from the gallery
                                // resource file in the culture given by localCode. When the button
                                // is not shown, the token becomes an empty string.
                                likeButton = @"<div class=""UnliketBttn" + (liked ? " selected" : "") + @"""><i class=""fa fa-thumbs-o-up""></i><span class=""NewLikeDislikesFacebook"" title=""" + Localization.GetString("gvLikeTitle", gravityResourceFile, localCode) + @""">" + Localization.GetString("gvLikeText", gravityResourceFile, localCode) + @"</span></div>";
                                likeButton += @"<div class=""LiketBttn" + (liked ? " selected" : "") + @""">" + "<i class=\"fa fa-thumbs-o-up\"></i><span class=\"NewLikeDislikesFacebook\" title=\"" + Localization.GetString("gvUnLikeTitle", gravityResourceFile, localCode) + @""">" + Localization.GetString("gvUnLikeText", gravityResourceFile, localCode) + @"</span></div>";
                            }
                            mediaHtml = mediaHtml.Replace(GravitySettings.ItemTokenLike, likeButton);
                            break;
                        case GravitySettings.ItemTokenDownload:
                            // Download details appear only when the user may download and the item
                            // is not of MediaTypeVideos. Other media types, including FlowPlayer
                            // video and audio, pass this check.
                            if (userPermissions.AllowToDownload && (mediaInfo.MediaType != GravitySettings.MediaTypeVideos))
                            {
                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemTokenDownload, mediaInfo.DownloadUrl);
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemTokenDownload, string.Empty);
                            }
                            break;
                        case GravitySettings.ItemTokenSize:
                            if (userPermissions.AllowToDownload && (mediaInfo.MediaType != GravitySettings.MediaTypeVideos))
                            {
                                // A positive FileSize is formatted by GetDocumentFileSizeInKB.
                                // Zero or a negative size is inserted as the raw number, so 0
                                // shows as "0".
                                string mediaSize = mediaInfo.FileSize.ToString();
                                if (mediaInfo.FileSize > 0)
                                {
                                    mediaSize = MediaDataManipulation.GetDocumentFileSizeInKB(mediaInfo.FileSize);
                                }

                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemTokenSize, mediaSize);
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemTokenSize, string.Empty);
                            }
                            break;
                        case GravitySettings.ItemTokenFileNameB:
                            if (userPermissions.AllowToDownload && (mediaInfo.MediaType != GravitySettings.MediaTypeVideos))
                            {
                                // Keeps only the part after the last slash and drops any query
                                // string. For example, "/media/photo.jpg?v=2" becomes "photo.jpg".
                                // A name without a slash is kept whole, since LastIndexOf returns
                                // -1 and the start index becomes 0.
                                string mediaFilaNameB = mediaInfo.FileName.Substring(mediaInfo.FileName.LastIndexOf("/") + 1);
                                if (mediaFilaNameB.Contains("?"))
                                {
                                    mediaFilaNameB = mediaFilaNameB.Substring(0, mediaFilaNameB.IndexOf("?"));
                                }

                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemTokenFileNameB, mediaFilaNameB);
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemTokenFileNameB, string.Empty);
                            }
                            break;
                        case GravitySettings.ItemTokenFileNameOnlyB:
                            if (userPermissions.AllowToDownload && (mediaInfo.MediaType != GravitySettings.MediaTypeVideos))
                            {
                                string mediaFilaNameOnly = mediaInfo.FileName.Substring(mediaInfo.FileName.LastIndexOf("/") + 1);
                                if (mediaFilaNameOnly.Contains("?"))
                                {
                                    mediaFilaNameOnly = mediaFilaNameOnly.Substring(0, mediaFilaNameOnly.IndexOf("?"));
                                }
                                // Reduces the cleaned name to the text after its last dot:
                                // "photo.jpg" yields "jpg". A name without a dot is returned
                                // unchanged.
                                mediaFilaNameOnly = mediaFilaNameOnly.Substring(mediaFilaNameOnly.LastIndexOf('.') + 1);
                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemTokenFileNameOnlyB, mediaFilaNameOnly);
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemTokenFileNameOnlyB, string.Empty);
                            }
                            break;
                        case GravitySettings.ItemsSpanNumberDownloadsStartToken:
                            if (mediaHtml.Contains(GravitySettings.ItemsSpanNumberDownloadsStartToken) && mediaHtml.Contains(GravitySettings.ItemsSpanNumberDownloadsEndToken))
                            {
                                // The downloads wrapper needs both the download permission with a
                                // non-video type and the per-view NumberOfDownloads flag. If
                                // either is missing, the section is cut to 24 characters past the
                                // start of the end marker.
                                if (userPermissions.AllowToDownload && (mediaInfo.MediaType != GravitySettings.MediaTypeVideos))
                                {
                                    if ((itemDetailOpenned && gravitySettings.DetailsDisplayNumberOfDownloads) || (!itemDetailOpenned && gravitySettings.ItemsListDisplayNumberOfDownloads))
                                    {
                                        mediaHtml = mediaHtml.Replace(GravitySettings.ItemsSpanNumberDownloadsEndToken, "");
                                        mediaHtml = mediaHtml.Replace(GravitySettings.ItemsSpanNumberDownloadsStartToken, "");
                                    }
                                    else
                                    {
                                        string numberDownloadsspanSection = mediaHtml.Substring(mediaHtml.IndexOf(GravitySettings.ItemsSpanNumberDownloadsStartToken));
                                        numberDownloadsspanSection = numberDownloadsspanSection.Substring(0, numberDownloadsspanSection.IndexOf(GravitySettings.ItemsSpanNumberDownloadsEndToken) + 24);
                                        mediaHtml = mediaHtml.Replace(numberDownloadsspanSection, "");
                                    }
                                }
                                else
                                {
                                    string numberDownloadsspanSection = mediaHtml.Substring(mediaHtml.IndexOf(GravitySettings.ItemsSpanNumberDownloadsStartToken));
                                    numberDownloadsspanSection = numberDownloadsspanSection.Substring(0, numberDownloadsspanSection.IndexOf(GravitySettings.ItemsSpanNumberDownloadsEndToken) + 24);
                                    mediaHtml = mediaHtml.Replace(numberDownloadsspanSection, "");
                                }
                            }
                            break;
                        case GravitySettings.ItemTokenNumberDownloads:
                            if ((itemDetailOpenned && gravitySettings.DetailsDisplayNumberOfDownloads) || (!itemDetailOpenned && gravitySettings.ItemsListDisplayNumberOfDownloads))
                            {
                                // The count span gets the id Download_ followed by PictureID, next
                                // to the NumberOfDownloads class.
                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemTokenNumberDownloads, "<span id=\"Download_" + mediaInfo.PictureID + "\" class=\"NumberOfDownloads\">" + mediaInfo.NumberOfDownloads.ToString() + "</span>");
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemTokenNumberDownloads, "");
                            }
                            break;
                        case GravitySettings.ItemsSpanNumberRatingsStartToken:
                            if (mediaHtml.Contains(GravitySettings.ItemsSpanNumberRatingsStartToken) && mediaHtml.Contains(GravitySettings.ItemsSpanNumberRatingsEndToken))
                            {
                                if ((itemDetailOpenned && gravitySettings.DetailsDisplayNumberOfDownloads) || (!itemDetailOpenned && gravitySettings.ItemsListDisplayNumberOfDownloads))
                                {
                                    mediaHtml = mediaHtml.Replace(GravitySettings.ItemsSpanNumberRatingsEndToken, "");
                                    mediaHtml = mediaHtml.Replace(GravitySettings.ItemsSpanNumberRatingsStartToken, "");
                                }
                                else
                                {
                                    string numberRatingsspanSection = mediaHtml.Substring(mediaHtml.IndexOf(GravitySettings.ItemsSpanNumberRatingsStartToken));
                                    numberRatingsspanSection = numberRatingsspanSection.Substring(0, numberRatingsspanSection.IndexOf(GravitySettings.ItemsSpanNumberRatingsEndToken) + 28);
                                    mediaHtml = mediaHtml.Replace(numberRatingsspanSection, "");
                                }
                            }
                            break;
                        case GravitySettings.ItemTokenRating:
                            if (userPermissions.AllowToRate)
                            {
                                // Rating stars are built only for users allowed to rate. The
                                // current UserID is passed to generateMediaRatingStars together
                                // with the portal and module IDs.
                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemTokenRating, MediaDataManipulation.generateMediaRatingStars(mediaInfo, gravitySettings.PortalID, gravitySettings.ModuleID, userPermissions.UserID));
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemTokenRating, string.Empty);
                            }
                            break;
                        case GravitySettings.ItemsSpanActionRatingStartToken:
                            if (mediaHtml.Contains(GravitySettings.ItemsSpanActionRatingStartToken) && mediaHtml.Contains(GravitySettings.ItemsSpanActionRatingEndToken))
                            {
                                // The rating-action wrapper follows AllowToRate only, with no
                                // per-view flag. The cut ends 28 characters past the start of the
                                // end marker.
                                if (userPermissions.AllowToRate)
                                {
                                    mediaHtml = mediaHtml.Replace(GravitySettings.ItemsSpanActionRatingEndToken, "");
                                    mediaHtml = mediaHtml.Replace(GravitySettings.ItemsSpanActionRatingStartToken, "");
                                }
                                else
                                {
                                    string RatingsspanSection = mediaHtml.Substring(mediaHtml.IndexOf(GravitySettings.ItemsSpanActionRatingStartToken));
                                    RatingsspanSection = RatingsspanSection.Substring(0, RatingsspanSection.IndexOf(GravitySettings.ItemsSpanActionRatingEndToken) + 28);
                                    mediaHtml = mediaHtml.Replace(RatingsspanSection, "");
                                }
                            }
                            break;
                        case GravitySettings.GalleryTokenPaging:
                            // The same paging markup built by the caller is inserted for the item,
                            // converted from the StringBuilder on each use.
                            mediaHtml = mediaHtml.Replace(GravitySettings.GalleryTokenPaging, sbPageingHtml.ToString());
                            break;
                        case GravitySettings.ItemImageSmallerWidth:
                            // These width tokens are filled from the thumbnail width settings
                            // regardless of which view is open.
                            mediaHtml = mediaHtml.Replace(GravitySettings.ItemImageSmallerWidth, gravitySettings.ItemsListThumbnailWidth.ToString());
                            break;
                        case GravitySettings.ItemImageLargerWidth:
                            mediaHtml = mediaHtml.Replace(GravitySettings.ItemImageLargerWidth, gravitySettings.DetailsThumbnailWidth.ToString());
                            break;
                        case GravitySettings.ItemSharingButtons:
                            // Share buttons need the per-view flag and must not be disabled
                            // portal-wide through gps.DisableSharingButtons. The buttons are built
                            // from MediaLink, Title and the AddThis profile ID.
                            if ((itemDetailOpenned && gravitySettings.DetailsDisplayItemsShareButtons && !gps.DisableSharingButtons) || (!itemDetailOpenned && gravitySettings.ItemsListDisplayItemsShareButtons && !gps.DisableSharingButtons))
                            {
                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemSharingButtons, MediaDataManipulation.generateAddThisShareButtons(mediaInfo.MediaLink, mediaInfo.Title, gps.AddThisProfileID));
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemSharingButtons, "");
                            }
                            break;
                        case GravitySettings.ItemSharingButtonsSpanStartToken:
                            if (mediaHtml.Contains(GravitySettings.ItemSharingButtonsSpanStartToken) && mediaHtml.Contains(GravitySettings.ItemSharingButtonsSpanEndToken))
                            {
                                // The wrapper follows the same rule as the share buttons; its cut
                                // ends 30 characters past the start of the end marker.
                                if ((itemDetailOpenned && gravitySettings.DetailsDisplayItemsShareButtons && !gps.DisableSharingButtons) || (!itemDetailOpenned && gravitySettings.ItemsListDisplayItemsShareButtons && !gps.DisableSharingButtons))
                                {
                                    mediaHtml = mediaHtml.Replace(GravitySettings.ItemSharingButtonsSpanEndToken, "");
                                    mediaHtml = mediaHtml.Replace(GravitySettings.ItemSharingButtonsSpanStartToken, "");
                                }
                                else
                                {
                                    string spanSharingButtons = mediaHtml.Substring(mediaHtml.IndexOf(GravitySettings.ItemSharingButtonsSpanStartToken));
                                    spanSharingButtons = spanSharingButtons.Substring(0, spanSharingButtons.IndexOf(GravitySettings.ItemSharingButtonsSpanEndToken) + 30);
                                    mediaHtml = mediaHtml.Replace(spanSharingButtons, "");
                                }
                            }
                            break;
                        case GravitySettings.ItemsListItemLikeButtons:
                            // List like buttons depend only on ItemsListDisplayLikeButtons and the
                            // portal switch, not on which view is open. The current view is passed
                            // on to the generator instead.
                            if (gravitySettings.ItemsListDisplayLikeButtons && !gps.DisableSharingButtons)
                            {
                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemsListItemLikeButtons, MediaDataManipulation.generateAddThisLikeDetailsButtons(mediaInfo.MediaLink, mediaInfo.Title, gravitySettings, itemDetailOpenned, gps.AddThisProfileID));
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemsListItemLikeButtons, "");
                            }
                            break;
                        case GravitySettings.ItemsLikeListButtonsSpanStartToken:

                            if (mediaHtml.Contains(GravitySettings.ItemsLikeListButtonsSpanStartToken) && mediaHtml.Contains(GravitySettings.ItemsLikeListButtonsSpanEndToken))
                            {
                                if (gravitySettings.ItemsListDisplayLikeButtons && !gps.DisableSharingButtons)
                                {
                                    mediaHtml = mediaHtml.Replace(GravitySettings.ItemsLikeListButtonsSpanEndToken, "");
                                    mediaHtml = mediaHtml.Replace(GravitySettings.ItemsLikeListButtonsSpanStartToken, "");
                                }
                                else
                                {
                                    string spanSharingButtons1 = mediaHtml.Substring(mediaHtml.IndexOf(GravitySettings.ItemsLikeListButtonsSpanStartToken));
                                    spanSharingButtons1 = spanSharingButtons1.Substring(0, spanSharingButtons1.IndexOf(GravitySettings.ItemsLikeListButtonsSpanEndToken) + 31);
                                    mediaHtml = mediaHtml.Replace(spanSharingButtons1, "");
                                }
                            }
                            break;
                        case GravitySettings.ItemsLikeButtons:
                            // The detail like-button token depends on DetailsDisplayLikeButtons in
                            // either view. Its wrapper below additionally requires the detail view
                            // to be open, so in the list the wrapper is cut even when the flag is
                            // set.
                            if (gravitySettings.DetailsDisplayLikeButtons && !gps.DisableSharingButtons)
                            {
                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemsLikeButtons, MediaDataManipulation.generateAddThisLikeDetailsButtons(mediaInfo.MediaLink, mediaInfo.Title, gravitySettings, itemDetailOpenned, gps.AddThisProfileID));
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemsLikeButtons, "");
                            }
                            break;
                        case GravitySettings.ItemsLikeButtonsSpanStartToken:

                            if (mediaHtml.Contains(GravitySettings.ItemsLikeButtonsSpanStartToken) && mediaHtml.Contains(GravitySettings.ItemsLikeButtonsSpanEndToken))
                            {
                                if ((itemDetailOpenned && gravitySettings.DetailsDisplayLikeButtons && !gps.DisableSharingButtons))
                                {
                                    mediaHtml = mediaHtml.Replace(GravitySettings.ItemsLikeButtonsSpanEndToken, "");
                                    mediaHtml = mediaHtml.Replace(GravitySettings.ItemsLikeButtonsSpanStartToken, "");
                                }
                                else
                                {
                                    string spanSharingButtons2 = mediaHtml.Substring(mediaHtml.IndexOf(GravitySettings.ItemsLikeButtonsSpanStartToken));
                                    spanSharingButtons2 = spanSharingButtons2.Substring(0, spanSharingButtons2.IndexOf(GravitySettings.ItemsLikeButtonsSpanEndToken) + 33);
                                    mediaHtml = mediaHtml.Replace(spanSharingButtons2, "");
                                }
                            }
                            break;
                        case GravitySettings.PreviousLink:
                            // Previous, next, first and last links are built by
                            // CreateSingleMediaURL from the neighbouring picture IDs stored on the
                            // item, with socialParams appended.
                            mediaHtml = mediaHtml.Replace(GravitySettings.PreviousLink, MediaDataManipulation.CreateSingleMediaURL(gravitySettings.PortalID, TabId, gravitySettings.ModuleID, mediaInfo.PreviousMediaPictureID.ToString(), socialParams, "", false));
                            break;
                        case GravitySettings.NextLink:
                            mediaHtml = mediaHtml.Replace(GravitySettings.NextLink, MediaDataManipulation.CreateSingleMediaURL(gravitySettings.PortalID, TabId, gravitySettings.ModuleID, mediaInfo.NextMediaPictureID.ToString(), socialParams, "", false));
                            break;
                        case GravitySettings.ItemFirstLink:
                            mediaHtml = mediaHtml.Replace(GravitySettings.ItemFirstLink, MediaDataManipulation.CreateSingleMediaURL(gravitySettings.PortalID, TabId, gravitySettings.ModuleID, mediaInfo.FirstMediaPictureID.ToString(), socialParams, "", false));
                            break;
                        case GravitySettings.ItemLastLink:
                            mediaHtml = mediaHtml.Replace(GravitySettings.ItemLastLink, MediaDataManipulation.CreateSingleMediaURL(gravitySettings.PortalID, TabId, gravitySettings.ModuleID, mediaInfo.LastMediaPictureID.ToString(), socialParams, "", false));
                            break;
                        case GravitySettings.ItemToken_ItemRow:
                            mediaHtml = mediaHtml.Replace(GravitySettings.ItemToken_ItemRow, mediaInfo.RowLinePosition.ToString());
                            break;
                        case GravitySettings.ItemToken_ExifMetaData:
                            if (gravitySettings.DetailsDisplayExifData)
                            {
                                // Properties named here go into the always-visible list. Every
                                // other non-empty property goes into a second list that stays
                                // retracted behind the More Info toggle.
                                string[] propertiesToShow = new string[] { "Make", "Model", "ExposureTime", "FNumber", "ISO", "DateTimeDigitized", "DateTimeOriginal", "DateTimeEx" };
                                string metaDataContent = string.Empty;
                                string exifMetaDataSection1 = "";
                                string exifMetaDataSection2 = "";
                                if (!string.IsNullOrEmpty(mediaInfo.ExifMetaData))
                                {
                                    try
                                    {
                                        // Any exception during deserialization or rendering is
                                        // swallowed by the empty catch. The token is then replaced
                                        // with whatever had been built so far. That is empty if
                                        // the failure came before the header, for example when the
                                        // JSON deserializes to null and GetType throws.
                                        ExifMetaData metaData = JsonConvert.DeserializeObject<ExifMetaData>(mediaInfo.ExifMetaData);

                                        Type myType1 = metaData.GetType();

                                        // Every public property of ExifMetaData is visited by
                                        // reflection, so a property added to that model appears
                                        // here with no further change. Its label is looked up
                                        // under a key formed as gvMetaData_ plus the property name
                                        // plus _Title.
                                        PropertyInfo[] props = myType1.GetProperties();
                                        if (props.Length > 0)
                                        {
                                            metaDataContent = @"<div class=""MediaSingleExitInformation"">" + Localization.GetString("gvMetaData_ExifInfo_Title", gravityResourceFile, localCode) + @"<ul id=""UL_GravityMedia_" + gravitySettings.ModuleID + "_" + mediaInfo.PictureID + @"_exifData"">";
                                            foreach (PropertyInfo property in props)
                                            {
                                                // Values are converted with Convert.ToString and
                                                // HTML-encoded. Null or empty results produce no
                                                // list entry.
                                                string propertyValue = HttpUtility.HtmlEncode(Convert.ToString(property.GetValue(metaData, null)));
                                                if (!string.IsNullOrEmpty(propertyValue))
                                                {
                                                    if (propertiesToShow.Contains(property.Name))
                                                    {
                                                        exifMetaDataSection1 += "<li><span class=\"Key\">" + Localization.GetString("gvMetaData_" + property.Name + "_Title", gravityResourceFile, localCode) + "</span><span class=\"Value\">" + propertyValue + "</span></li>";
                                                    }
                                                    else
                                                    {
                                                        exifMetaDataSection2 += "<li><span class=\"Key\">" + Localization.GetString("gvMetaData_" + property.Name + "_Title", gravityResourceFile, localCode) + "</span><span class=\"Value\">" + propertyValue + "</span></li>";
                                                    }
                                                }
                                            }
                                            // The visible entries come first, then the toggle
                                            // entry and a nested list of the remaining entries.
                                            // The nested list is emitted even when it has no
                                            // entries. Element ids include the module ID and
                                            // picture ID, so several items on a page get separate
                                            // ids.
                                            metaDataContent += exifMetaDataSection1 +
                                                @"<li><span id=""GravityMedia_" + gravitySettings.ModuleID + "_" + mediaInfo.PictureID + @"_exifData_Toggle"" class=""Key MoreInfoRetractedTitle"">" + Localization.GetString("gv_MoreInfo_Title", gravityResourceFile, localCode) + @"</span></li>" +
                                                @"<li class=""List_Retracted""><ul id=""ExtraExif_" + mediaInfo.PictureID + @""" class=""Content_Retracted IDHM"">" +
                                                exifMetaDataSection2 + "</ul></li>";
                                            metaDataContent += "</ul></div>";
                                        }
                                    }
                                    catch { }
                                }
                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemToken_ExifMetaData, metaDataContent);
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemToken_ExifMetaData, "");
                            }
                            break;
                        case GravitySettings.ItemToken_GoogleMaps:
                            // The map placeholder appears only when maps are enabled and both
                            // coordinates are nonzero, so a point exactly on the equator or the
                            // prime meridian gets no map. Width uses percent when MapWidthType is
                            // true and pixels otherwise, and height is always in pixels. Example:
                            // width 100 with MapWidthType true and height 400 gives width:100%;
                            // height:400px.
                            if (gravitySettings.EnableGoogleMaps && (mediaInfo.GPSLatitude != 0) && (mediaInfo.GPSLongitude != 0))
                            {
                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemToken_GoogleMaps, "<div id=\"map" + gravitySettings.ModuleID +
                                       "\"style=\"width:" + gravitySettings.MapWidth +
                                       ((gravitySettings.MapWidthType) ? "%" : "px") +
                                       "; height:" + gravitySettings.MapHeight + "px\"></div>");
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemToken_GoogleMaps, "");
                            }
                            break;
                        case GravitySettings.ItemsGoogleMapsStartToken:
                            if (mediaHtml.Contains(GravitySettings.ItemsGoogleMapsStartToken) && mediaHtml.Contains(GravitySettings.ItemsGoogleMapsEndToken))
                            {
                                // The map wrapper uses the same condition as the map token. When
                                // it fails, the section is cut to 22 characters past the start of
                                // the end marker.
                                if (gravitySettings.EnableGoogleMaps && (mediaInfo.GPSLatitude != 0) && (mediaInfo.GPSLongitude != 0))
                                {
                                    mediaHtml = mediaHtml.Replace(GravitySettings.ItemsGoogleMapsEndToken, "");
                                    mediaHtml = mediaHtml.Replace(GravitySettings.ItemsGoogleMapsStartToken, "");
                                }
                                else
                                {
                                    string mapSection = mediaHtml.Substring(mediaHtml.IndexOf(GravitySettings.ItemsGoogleMapsStartToken));
                                    mapSection = mapSection.Substring(0, mapSection.IndexOf(GravitySettings.ItemsGoogleMapsEndToken) + 22);
                                    mediaHtml = mediaHtml.Replace(mapSection, "");
                                }
                            }
                            break;
                        case GravitySettings.ItemToken_ImageUploadDate:
                            // The text after the token, up to and including the next double quote,
                            // is taken as a .NET date format. Example: the token followed by
                            // yyyy-MM-dd and a closing quote gives the format yyyy-MM-dd, applied
                            // to the portal-local upload time. Only the first token's format is
                            // read. Identical copies are replaced together, but the same token
                            // with a different format stays in the output.
                            if (mediaHtml.Contains(GravitySettings.ItemToken_ImageUploadDate))
                            {
                                DateTime uploadDateTime = DateTimeHelpers.GetTimeFromUtc(mediaInfo.DateUploaded, portalSettings);
                                string dateCode = mediaHtml.Substring(mediaHtml.IndexOf(GravitySettings.ItemToken_ImageUploadDate));
                                dateCode = dateCode.Substring(0, dateCode.IndexOf(((char)34).ToString()) + 1);
                                mediaHtml = mediaHtml.Replace(dateCode, uploadDateTime.ToString(dateCode.Replace(GravitySettings.ItemToken_ImageUploadDate, "").Replace(((char)34).ToString(), "")));
                            }
                            break;
                        case GravitySettings.ItemToken_UsersLikedImage:
                            StringBuilder usersLiked = new StringBuilder();
                            // When DisplayUsersWhoLikedMedia is off, usersLiked stays empty and
                            // the token is removed.
                            if (gravitySettings.DisplayUsersWhoLikedMedia)
                            {
                                if (gravitySettings.EnableCommunityMode && mediaInfo.JournalId.HasValue)
                                {
                                    List<UserData> usersWhoLiked = new List<UserData>();
                                    // For journal-linked items in community mode, the likers are
                                    // read from the journal entry's XML. Each groupkey node's
                                    // value attribute is parsed as a user ID. Nodes without the
                                    // attribute, unparsable values and users that GetUser cannot
                                    // find are skipped.
                                    JournalItem journalItem = ServiceLocator<IJournalController, JournalController>.Instance.GetJournalItem(gravitySettings.PortalID, userPermissions.UserID, mediaInfo.JournalId.Value);
                                    if (journalItem.JournalXML != null)
                                    {
                                        XmlNodeList LikeItems = journalItem.JournalXML.DocumentElement.SelectNodes("groupkey");
                                        if (LikeItems != null)
                                        {
                                            foreach (XmlNode likeItem in LikeItems)
                                            {
                                                int userIdInterested = 0;

                                                if (likeItem.Attributes["value"] != null && Int32.TryParse(likeItem.Attributes["value"].Value.ToString(), out userIdInterested))
                                                {
                                                    UserInfo userInfoInterested = new UserController().GetUser(gravitySettings.PortalID, userIdInterested);
                                                    if (userInfoInterested != null)
                                                    {
                                                        usersWhoLiked.Add(new UserData(userIdInterested, userInfoInterested.DisplayName, userInfoInterested.Email));
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    if (usersWhoLiked != null && usersWhoLiked.Count > 0)
                                    {
                                        usersLiked.Append(@"<div id=""likes_list_" + gravitySettings.ModuleID + "_" + mediaInfo.PictureID + @""" class=""IWantToSeeWhoLikedImage"">");
                                        foreach (UserData userWhoLiked in usersWhoLiked)
                                        {
                                            usersLiked.Append("<p>");
                                            // The markup per liker follows AvatarSource. 0 gives a
                                            // profile link with the name. 1 adds a 30-pixel
                                            // Gravatar built like the uploader's avatar. 2 adds a
                                            // 30-pixel picture from the profile picture handler.
                                            // Names are HTML-encoded, and the liker's e-mail must
                                            // be non-null for the Gravatar hash.
                                            if (gravitySettings.AvatarSource == 0)
                                            {
                                                usersLiked.Append(@"<a href=""" + DotNetNuke.Common.Globals.UserProfileURL(userWhoLiked.UserID) + @""">" + HttpUtility.HtmlEncode(userWhoLiked.DisplayName) + @"</a>, " + Localization.GetString("gvLike_Profile_Title", gravityResourceFile, localCode) + HttpUtility.HtmlEncode(mediaInfo.ItemUploader.DisplayName) + @".
");
                                            }
                                            else if (gravitySettings.AvatarSource == 1)
                                            {
                                                string gravatarImgU = "<img src=\"//www.gravatar.com/avatar/%HashedValue%?d=mm&s=30&r=g\" width=\"30\" height=\"30\" alt=\"Avatar\" title=\"Avatar\" />";
                                                string mailhashU = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(userWhoLiked.Email.Trim(), "md5").Trim().ToLower();
                                                gravatarImgU = gravatarImgU.Replace("%HashedValue%", string.Format("{0}", mailhashU));
                                                usersLiked.Append(@"<a href=""" + DotNetNuke.Common.Globals.UserProfileURL(userWhoLiked.UserID) + @""">" + gravatarImgU + @"</a> <a href=""" + DotNetNuke.Common.Globals.UserProfileURL(userWhoLiked.UserID) + @""">" + HttpUtility.HtmlEncode(userWhoLiked.DisplayName) + @"</a> " + Localization.GetString("gvLike_Profile_Title", gravityResourceFile, localCode) + HttpUtility.HtmlEncode(mediaInfo.ItemUploader.DisplayName) + @".
");
                                            }
                                            else if (gravitySettings.AvatarSource == 2)
                                            {
                                                usersLiked.Append(@"<a href=""" + DotNetNuke.Common.Globals.UserProfileURL(userWhoLiked.UserID) + @"""><img src=""" + FrameworkHelpers.ProfilePictureHandler.GetProfilePictureHandler() + @"?userId=" + userWhoLiked.UserID + @"&width=30&height=30&desiredSize=30""  width=""30"" height=""30"" alt=""Avatar"" title=""Avatar"" /></a> <a href=""" + DotNetNuke.Common.Globals.UserProfileURL(userWhoLiked.UserID) + @""">" + HttpUtility.HtmlEncode(userWhoLiked.DisplayName) + @"</a> " + Localization.GetString("gvLike_Profile_Title", gravityResourceFile, localCode) + HttpUtility.HtmlEncode(mediaInfo.ItemUploader.DisplayName) + @".
");
                                            }
                                        }
                                        // The closing paragraph tag and the close link are
                                        // appended once, after all likers.
                                        usersLiked.Append("</p>");
                                        usersLiked.Append(@"<a class=""CloseWhoLiked"">X</a>");
                                        usersLiked.Append("</div>");
                                    }

                                }
                                else
                                {
                                    // Outside community mode, or for an item with no journal
                                    // entry, the likers come from the item's own
                                    // UsersWhoLikedMedia list. A null or empty list produces no
                                    // markup.
                                    List<UserData> usersWhoLiked = mediaInfo.UsersWhoLikedMedia;
                                    if (usersWhoLiked != null && usersWhoLiked.Count > 0)
                                    {
                                        usersLiked.Append(@"<div id=""likes_list_" + gravitySettings.ModuleID + "_" + mediaInfo.PictureID + @""" class=""IWantToSeeWhoLikedImage"">");
                                        foreach (UserData userWhoLiked in usersWhoLiked)
                                        {
                                            usersLiked.Append("<p>");
                                            if (gravitySettings.AvatarSource == 0)
                                            {
                                                usersLiked.Append(@"<a href=""" + DotNetNuke.Common.Globals.UserProfileURL(userWhoLiked.UserID) + @""">" + HttpUtility.HtmlEncode(userWhoLiked.DisplayName) + @"</a>, " + Localization.GetString("gvLike_Profile_Title", gravityResourceFile, localCode) + HttpUtility.HtmlEncode(mediaInfo.ItemUploader.DisplayName) + @".
");
                                            }
                                            else if (gravitySettings.AvatarSource == 1)
                                            {
                                                string gravatarImgU = "<img src=\"//www.gravatar.com/avatar/%HashedValue%?d=mm&s=30&r=g\" width=\"30\" height=\"30\" alt=\"Avatar\" title=\"Avatar\" />";
                                                string mailhashU = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(userWhoLiked.Email.Trim(), "md5").Trim().ToLower();
                                                gravatarImgU = gravatarImgU.Replace("%HashedValue%", string.Format("{0}", mailhashU));
                                                usersLiked.Append(@"<a href=""" + DotNetNuke.Common.Globals.UserProfileURL(userWhoLiked.UserID) + @""">" + gravatarImgU + @"</a> <a href=""" + DotNetNuke.Common.Globals.UserProfileURL(userWhoLiked.UserID) + @""">" + HttpUtility.HtmlEncode(userWhoLiked.DisplayName) + @"</a> " + Localization.GetString("gvLike_Profile_Title", gravityResourceFile, localCode) + HttpUtility.HtmlEncode(mediaInfo.ItemUploader.DisplayName) + @".
");
                                            }
                                            else if (gravitySettings.AvatarSource == 2)
                                            {
                                                usersLiked.Append(@"<a href=""" + DotNetNuke.Common.Globals.UserProfileURL(userWhoLiked.UserID) + @"""><img src=""" + FrameworkHelpers.ProfilePictureHandler.GetProfilePictureHandler() + @"?userId=" + userWhoLiked.UserID + @"&width=30&height=30&desiredSize=30""  width=""30"" height=""30"" alt=""Avatar"" title=""Avatar"" /></a> <a href=""" + DotNetNuke.Common.Globals.UserProfileURL(userWhoLiked.UserID) + @""">" + HttpUtility.HtmlEncode(userWhoLiked.DisplayName) + @"</a> " + Localization.GetString("gvLike_Profile_Title", gravityResourceFile, localCode) + HttpUtility.HtmlEncode(mediaInfo.ItemUploader.DisplayName) + @".
");
                                            }
                                        }
                                        usersLiked.Append("</p>");
                                        usersLiked.Append(@"<a class=""CloseWhoLiked"">X</a>");
                                        usersLiked.Append("</div>");
                                    }
                                }
                            }
                            mediaHtml = mediaHtml.Replace(GravitySettings.ItemToken_UsersLikedImage, usersLiked.ToString());
                            break;
                        case GravitySettings.ItemTokenCommentsArea:
                            // The edit-mode comments token receives the same CommentsHtml as the
                            // normal comments area.
                            mediaHtml = mediaHtml.Replace(GravitySettings.ItemTokenCommentsArea, CommentsHtml);
                            break;
                        case GravitySettings.ItemTokenCommentsAreaUnderEdition:
                            mediaHtml = mediaHtml.Replace(GravitySettings.ItemTokenCommentsAreaUnderEdition, CommentsHtml);
                            break;
                        case GravitySettings.ItemsLinkNewsArticleStartToken:
                            // The news link needs the per-view flag, both the news module ID and
                            // its tab ID configured, and an article ID on the item. If any is
                            // missing, the token is blanked.
                            if ((itemDetailOpenned && gravitySettings.DetailsDisplayNewsLink) || (!itemDetailOpenned && gravitySettings.ItemsListDisplayNewsLink))
                            {
                                mediaHtml = (gravitySettings.NewsModuleModuleId.HasValue && gravitySettings.NewsModuleTabId.HasValue && mediaInfo.NewsArticleID.HasValue) ?
                                            mediaHtml.Replace(GravitySettings.ItemsLinkNewsArticleStartToken, NewsIntegration.CreateNewsLink(gravitySettings.PortalID, true, mediaInfo.NewsArticleTitleLink, gravitySettings.NewsModuleTabId.Value, gravitySettings.NewsModuleModuleId.Value, mediaInfo.NewsArticleID.Value)) :
                                            mediaHtml.Replace(GravitySettings.ItemsLinkNewsArticleStartToken, "");
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemsLinkNewsArticleStartToken, "");
                            }
                            break;
                        case GravitySettings.ItemTokenNewsArticleTitle:
                            // The news article title is inserted as stored, with no view check.
                            mediaHtml = mediaHtml.Replace(GravitySettings.ItemTokenNewsArticleTitle, mediaInfo.NewsArticleTitle);
                            break;
                        case GravitySettings.ItemsUserNameSpanStartToken:
                            if (mediaHtml.Contains(GravitySettings.ItemsUserNameSpanStartToken) && mediaHtml.Contains(GravitySettings.ItemsUserNameSpanEndToken))
                            {
                                // Inverted like the title div. With an avatar source set, only the
                                // markers are removed. With AvatarSource 0, the text from the end
                                // marker to the start marker plus a fixed 25 characters is cut,
                                // which relies on the end marker coming first in the template.
                                if (gravitySettings.AvatarSource != 0)
                                {
                                    mediaHtml = mediaHtml.Replace(GravitySettings.ItemsUserNameSpanStartToken, "");
                                    mediaHtml = mediaHtml.Replace(GravitySettings.ItemsUserNameSpanEndToken, "");
                                }
                                else
                                {
                                    string userInfoSpanSection = mediaHtml.Substring(mediaHtml.IndexOf(GravitySettings.ItemsUserNameSpanEndToken));
                                    userInfoSpanSection = userInfoSpanSection.Substring(0, userInfoSpanSection.IndexOf(GravitySettings.ItemsUserNameSpanStartToken) + 25);
                                    mediaHtml = mediaHtml.Replace(userInfoSpanSection, "");
                                }
                            }
                            break;
                        case GravitySettings.ItemsSpanLinkNewsArticleStartToken:
                            if (mediaHtml.Contains(GravitySettings.ItemsSpanLinkNewsArticleStartToken) && mediaHtml.Contains(GravitySettings.ItemsSpanLinkNewsArticleEndToken))
                            {
                                // The news-link wrapper is kept only when the link itself would be
                                // rendered, so the wrapper never stays around an empty link.
                                // Otherwise the section is cut to 26 characters past the start of
                                // the end marker.
                                if (((itemDetailOpenned && gravitySettings.DetailsDisplayNewsLink) || (!itemDetailOpenned && gravitySettings.ItemsListDisplayNewsLink))
                                    && gravitySettings.NewsModuleModuleId.HasValue && gravitySettings.NewsModuleTabId.HasValue && mediaInfo.NewsArticleID.HasValue)
                                {
                                    mediaHtml = mediaHtml.Replace(GravitySettings.ItemsSpanLinkNewsArticleEndToken, "").Replace(GravitySettings.ItemsSpanLinkNewsArticleStartToken, "");
                                }
                                else
                                {
                                    string linkNewsArticleSpanSection = mediaHtml.Substring(mediaHtml.IndexOf(GravitySettings.ItemsSpanLinkNewsArticleStartToken));
                                    linkNewsArticleSpanSection = linkNewsArticleSpanSection.Substring(0, linkNewsArticleSpanSection.IndexOf(GravitySettings.ItemsSpanLinkNewsArticleEndToken) + 26);
                                    mediaHtml = mediaHtml.Replace(linkNewsArticleSpanSection, "");
                                }
                            }
                            break;
                        case GravitySettings.ItemsSpanEmailLinkStartToken:
                            if (mediaHtml.Contains(GravitySettings.ItemsSpanEmailLinkStartToken) && mediaHtml.Contains(GravitySettings.ItemsSpanEmailLinkEndToken))
                            {
                                // The e-mail link wrapper follows the per-view DisplayEmailLink
                                // flag. Its cut ends 20 characters past the start of the end
                                // marker.
                                if ((itemDetailOpenned && gravitySettings.DetailsDisplayEmailLink) || (!itemDetailOpenned && gravitySettings.ItemsListDisplayEmailLink))
                                {
                                    mediaHtml = mediaHtml.Replace(GravitySettings.ItemsSpanEmailLinkEndToken, "");
                                    mediaHtml = mediaHtml.Replace(GravitySettings.ItemsSpanEmailLinkStartToken, "");
                                }
                                else
                                {
                                    string emailLinkSpanSection = mediaHtml.Substring(mediaHtml.IndexOf(GravitySettings.ItemsSpanEmailLinkStartToken));
                                    emailLinkSpanSection = emailLinkSpanSection.Substring(0, emailLinkSpanSection.IndexOf(GravitySettings.ItemsSpanEmailLinkEndToken) + 20);
                                    mediaHtml = mediaHtml.Replace(emailLinkSpanSection, "");
                                }
                            }
                            break;
                        case GravitySettings.ItemToken_ImageUrl:
                            // This token receives the current request URL, URL-encoded, not the
                            // item's ImageUrl. ImageUrl is what ItemTokenUrl below inserts.
                            mediaHtml = mediaHtml.Replace(GravitySettings.ItemToken_ImageUrl, HttpContext.Current.Server.UrlEncode(request.Url.AbsoluteUri));
                            break;
                        case GravitySettings.ItemTokenUrl:
                            mediaHtml = mediaHtml.Replace(GravitySettings.ItemTokenUrl, mediaInfo.ImageUrl);
                            break;
                        case GravitySettings.ItemsSpanUrlStartToken:
                            if (mediaHtml.Contains(GravitySettings.ItemsSpanUrlStartToken) && mediaHtml.Contains(GravitySettings.ItemsSpanUrlEndToken))
                            {
                                // An item without an ImageUrl loses the URL section, up to 24
                                // characters past the start of the end marker. With a URL, only
                                // the markers are removed.
                                if (string.IsNullOrEmpty(mediaInfo.ImageUrl))
                                {
                                    string urlSpanSection = mediaHtml.Substring(mediaHtml.IndexOf(GravitySettings.ItemsSpanUrlStartToken));
                                    urlSpanSection = urlSpanSection.Substring(0, urlSpanSection.IndexOf(GravitySettings.ItemsSpanUrlEndToken) + 24);
                                    mediaHtml = mediaHtml.Replace(urlSpanSection, "");
                                }
                                else
                                {
                                    mediaHtml = mediaHtml.Replace(GravitySettings.ItemsSpanUrlEndToken, "");
                                    mediaHtml = mediaHtml.Replace(GravitySettings.ItemsSpanUrlStartToken, "");
                                }
                            }
                            break;
                        case GravitySettings.ItemToken_UrlWithParameters:
                            if (string.IsNullOrEmpty(mediaInfo.ImageUrl))
                            {
                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemToken_UrlWithParameters, "");
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace(GravitySettings.ItemToken_UrlWithParameters, mediaInfo.ImageUrl);
                            }
                            break;
                        case GravitySettings.ItemsHrefUrlStartToken:
                            if (mediaHtml.Contains(GravitySettings.ItemsHrefUrlStartToken) && mediaHtml.Contains(GravitySettings.ItemsHrefUrlEndToken))
                            {
                                // The Href and NoHref pairs use exact opposite conditions. When
                                // the item has an ImageUrl and ItemsListOpenMediaUrl is on, the
                                // Href pair gets RemoveOnlyTokens and the NoHref pair gets
                                // RemovePartTokens. In every other case the calls are swapped.
                                if (!string.IsNullOrEmpty(mediaInfo.ImageUrl) && gravitySettings.ItemsListOpenMediaUrl)
                                {
                                    StringHelpers.RemoveOnlyTokens(GravitySettings.ItemsHrefUrlStartToken, GravitySettings.ItemsHrefUrlEndToken, ref mediaHtml);
                                }
                                else
                                {
                                    StringHelpers.RemovePartTokens(GravitySettings.ItemsHrefUrlStartToken, GravitySettings.ItemsHrefUrlEndToken, ref mediaHtml);
                                }
                            }
                            break;
                        case GravitySettings.ItemsNoHrefUrlStartToken:
                            if (mediaHtml.Contains(GravitySettings.ItemsNoHrefUrlStartToken) && mediaHtml.Contains(GravitySettings.ItemsNoHrefUrlEndToken))
                            {
                                if (string.IsNullOrEmpty(mediaInfo.ImageUrl) || !gravitySettings.ItemsListOpenMediaUrl)
                                {
                                    StringHelpers.RemoveOnlyTokens(GravitySettings.ItemsNoHrefUrlStartToken, GravitySettings.ItemsNoHrefUrlEndToken, ref mediaHtml);
                                }
                                else
                                {
                                    StringHelpers.RemovePartTokens(GravitySettings.ItemsNoHrefUrlStartToken, GravitySettings.ItemsNoHrefUrlEndToken, ref mediaHtml);
                                }
                            }
                            break;
                        case GravitySettings.TagsSectionStartToken:
                            if (mediaHtml.Contains(GravitySettings.TagsSectionStartToken) && mediaHtml.Contains(GravitySettings.TagsSectionEndToken))
                            {
                                // The tags section is handled by RemoveOnlyTokens when the item
                                // has at least one tag and by RemovePartTokens when Tags is null
                                // or empty.
                                if (mediaInfo.Tags != null && mediaInfo.Tags.Count > 0)
                                {
                                    StringHelpers.RemoveOnlyTokens(GravitySettings.TagsSectionStartToken, GravitySettings.TagsSectionEndToken, ref mediaHtml);
                                }
                                else
                                {
                                    StringHelpers.RemovePartTokens(GravitySettings.TagsSectionStartToken, GravitySettings.TagsSectionEndToken, ref mediaHtml);
                                }
                            }
                            break;
                        case GravitySettings.TagSeparatedSectionStartToken:
                            int counterError = 0;
                            // Each pass handles the first remaining tag section and replaces its
                            // full text. The rendered tags, or an empty string when the item has
                            // none, take its place.
                            while (mediaHtml.Contains(GravitySettings.TagSeparatedSectionStartToken))
                            {
                                string tagsSeparatedText = mediaHtml.Substring(mediaHtml.IndexOf(GravitySettings.TagSeparatedSectionStartToken));
                                // The section text ends one character past the start of the end
                                // marker.
                                tagsSeparatedText = tagsSeparatedText.Substring(0, tagsSeparatedText.IndexOf(GravitySettings.TagSeparatedSectionEndToken) + 1);
                                if (mediaInfo.Tags != null && mediaInfo.Tags.Count > 0)
                                {
                                    // The separator specification starts a fixed 10 characters
                                    // after the start marker and runs to the end marker. It is
                                    // split on the characters of TagSeparatedSectionSeparator and
                                    // must give exactly two parts; otherwise the default pair of
                                    // an empty separator and "," is used.
                                    string tagsSeparator = tagsSeparatedText.Substring(tagsSeparatedText.IndexOf(GravitySettings.TagSeparatedSectionStartToken) + 10);
                                    tagsSeparator = tagsSeparator.Substring(0, tagsSeparator.IndexOf(GravitySettings.TagSeparatedSectionEndToken));
                                    string[] tagsSectionSeparator = tagsSeparator.Split(GravitySettings.TagSeparatedSectionSeparator.ToCharArray());
                                    if (tagsSectionSeparator.Length != 2)
                                    {
                                        tagsSectionSeparator = new string[] { "", "," };
                                    }
                                    Tag lastTag = mediaInfo.Tags.Last();
                                    string tagListHtml = string.Empty;
                                    foreach (Tag tag in mediaInfo.Tags)
                                    {
                                        // Part two decides the style. When it is exactly ",", each
                                        // tag becomes a filter link to the gallery filtered by
                                        // that tag. Any other value gives plain HTML-encoded
                                        // names. Part one is put between tags but not after the
                                        // tag that is the same object as Tags.Last(). With the
                                        // default pair, tags are linked with no separator between
                                        // them.
                                        if (tagsSectionSeparator[1] == ",")
                                        {
                                            string tagLink = string.Empty;
                                            // With friendly URLs the module and tag filter are
                                            // built as path segments and passed through the
                                            // portal's FriendlyUrlProvider for this tab. Otherwise
                                            // NavigateURL builds query parameters for the module
                                            // instance and the tag.
                                            if (Host.UseFriendlyUrls)
                                            {
                                                string extraParams = "/&" + GravitySettings.ModuleInstancePathParameterType + "=" + gravitySettings.ModuleID + "/filtertagged" + "/" + tag.TagId + (socialParams);
                                                tagLink = FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(TabId, portalSettings.PortalId, false), "~/Default.aspx?tabid=" + TabId + extraParams);
                                            }
                                            else
                                            {
                                                string[] l_params = { (GravitySettings.ModuleInstanceQueryParameterType + "=" + gravitySettings.ModuleID), (GravitySettings.PagingTagQueryParameterType + "=" + tag.TagId) };
                                                tagLink = DotNetNuke.Common.Globals.NavigateURL(TabId, string.Empty, l_params);
                                            }
                                            tagListHtml += "<a href=\"" + tagLink + "\">" + HttpUtility.HtmlEncode(tag.Name) + "</a>" + ((lastTag == tag) ? "" : tagsSectionSeparator[0]);
                                        }
                                        else
                                        {
                                            tagListHtml += HttpUtility.HtmlEncode(tag.Name) + ((lastTag == tag) ? "" : tagsSectionSeparator[0]);
                                        }
                                    }
                                    mediaHtml = mediaHtml.Replace(tagsSeparatedText, tagListHtml);
                                }
                                else
                                {
                                    mediaHtml = mediaHtml.Replace(tagsSeparatedText, string.Empty);
                                }
                                counterError = counterError + 1;
                                // The loop stops after 20 passes, so it ends even when a
                                // replacement leaves a start marker in mediaHtml, for example when
                                // a tag name or separator contains the marker text.
                                if (counterError >= 20)
                                {
                                    break;
                                }
                            }
                            break;
                        case GravitySettings.ItemsBackUrl:
                            string filterHref = string.Empty;

                            // The back link returns to the tab filtered to the item's gallery.
                            // Friendly URLs carry the filter as path segments with socialParams
                            // appended as given.
                            if (Host.UseFriendlyUrls)
                            {
                                string extraParams = "/&" + GravitySettings.ModuleInstancePathParameterType + "=" + gravitySettings.ModuleID + "/filtergallery" + "/" + mediaInfo.GalleryID + (socialParams);
                                filterHref = FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(TabId, portalSettings.PortalId, false), "~/Default.aspx?tabid=" + TabId + extraParams);
                            }
                            else
                            {
                                // Without friendly URLs, every "&" is stripped from socialParams
                                // so it can be passed as one NavigateURL parameter alongside the
                                // module and gallery parameters.
                                string[] l_params = { (GravitySettings.ModuleInstanceQueryParameterType + "=" + gravitySettings.ModuleID), (GravitySettings.PagingGalleryQueryParameterType + "=" + mediaInfo.GalleryID), socialParams.Replace("&", "") };
                                filterHref = DotNetNuke.Common.Globals.NavigateURL(TabId, "", l_params);
                            }

                            mediaHtml = mediaHtml.Replace(GravitySettings.ItemsBackUrl, filterHref);
                            break;
                    }
                }

                // Returns the template after all listed tokens are processed. Tokens that no case
                // touched, or that a branch deliberately left, remain as literal text.
                return mediaHtml;
        }
    }
}
