/*
 * Finds the names of bracketed template tokens, then fills or strips the gallery category header
 * and footer HTML that carries them. ScanTemplateGravitiyGalleryTokens builds the list of token
 * names. ReplaceCategoryHeaderFooterTokens switches on each name in that list and acts on the
 * matching markers. Depending on gallery settings, user identity and permissions, it swaps in
 * localized text, URLs or paging HTML, or cuts out whole marked blocks. Names gathered with a
 * RECENTALBUM: or RANDOMIMAGE: prefix match no case in the switch. Markers whose name is not in
 * the list stay in the HTML.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Web.UI;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Localization;
using WebControl = System.Web.UI.WebControls.WebControl;
using System.Web.UI.WebControls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web;
using DotNetNuke.Entities.Modules;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Linq;
using DotNetNuke.Entities.Tabs;
using LanraVex.Modules.LanraVexGallery.Common;

#endregion

namespace LanraVex.Modules.LanraVexGallery
{
    public partial class GravityTokens : System.Web.SessionState.IRequiresSessionState
    {

        /// <summary>
        /// Handles one token per call and then recurses on the reduced template until no opening
        /// marker is left. [GRAVITY: is always handled before [RECENTALBUM:, and that before
        /// [RANDOMIMAGE:, whatever their positions. The template parameter is a local string, so
        /// the caller's template is never changed. Only tokensList, passed by ref, carries the
        /// result.
        /// </summary>
        public static void ScanTemplateGravitiyGalleryTokens(string HtmlTemplate, ref List<string> tokensList)
        {
            if (HtmlTemplate.Contains("[GRAVITY:"))
            {
                // Cuts from the first opening marker, and the next line cuts up to and including
                // the first "]" after it. For example, "x[GRAVITY:RSS(a)]y" yields
                // "[GRAVITY:RSS(a)]".
                string token = HtmlTemplate.Substring(HtmlTemplate.IndexOf("[GRAVITY:"));
                token = token.Substring(0, token.IndexOf("]") + 1);
                //remove the found token from the template, else the recursion would never end
                HtmlTemplate = HtmlTemplate.Replace(token, "");
                // The name is taken from the copy that was already removed from the template.
                // Because Replace removed every identical occurrence, a token repeated in the
                // template is added only once.
                token = token.Replace("[GRAVITY:", "").Replace("]", "");
                // Anything from "(" on is dropped, so "RSS(a)" is listed as "RSS". The switch in
                // ReplaceCategoryHeaderFooterTokens matches this bare name.
                if (token.Contains("("))
                {
                    //has subtokens
                    token = token.Substring(0, token.IndexOf("("));
                }
                tokensList.Add(token);
            }
            else if (HtmlTemplate.Contains("[RECENTALBUM:"))
            {
                // Follows the same steps as the GRAVITY branch, but keeps the prefix in the stored
                // name so these tokens stay apart from GRAVITY names.
                string token = HtmlTemplate.Substring(HtmlTemplate.IndexOf("[RECENTALBUM:"));
                token = token.Substring(0, token.IndexOf("]") + 1);
                HtmlTemplate = HtmlTemplate.Replace(token, "");
                token = token.Replace("[RECENTALBUM:", "").Replace("]", "");
                if (token.Contains("("))
                {
                    token = token.Substring(0, token.IndexOf("("));
                }
                // For example, "[RECENTALBUM:Top(3)]" is stored as "RECENTALBUM:Top".
                tokensList.Add("RECENTALBUM:" + token);
            }
            else if (HtmlTemplate.Contains("[RANDOMIMAGE:"))
            {
                string token = HtmlTemplate.Substring(HtmlTemplate.IndexOf("[RANDOMIMAGE:"));
                token = token.Substring(0, token.IndexOf("]") + 1);
                HtmlTemplate = HtmlTemplate.Replace(token, "");
                token = token.Replace("[RANDOMIMAGE:", "").Replace("]", "");
                if (token.Contains("("))
                {
                    token = token.Substring(0, token.IndexOf("("));
                }
                tokensList.Add("RANDOMIMAGE:" + token);
            }
            // Checks the reduced template. The recursion depth therefore equals the number of
            // distinct tokens found.
            if (HtmlTemplate.Contains("[GRAVITY:") || HtmlTemplate.Contains("[RECENTALBUM:") || HtmlTemplate.Contains("[RANDOMIMAGE:"))
            {
                //there are more tokens
                ScanTemplateGravitiyGalleryTokens(HtmlTemplate, ref tokensList);
            }
        }

        /// <summary>
        /// Applies the names, in list order, to mediaHtml and returns the result. Each case
        /// rewrites only its own markers, so the order matters only where markers overlap.
        /// sbPageingHtml, the settings and the permission object must be ready before the call,
        /// because several cases read them unconditionally.
        /// </summary>
        public static string ReplaceCategoryHeaderFooterTokens(string mediaHtml, List<string> tokensList, Int32 PortalId, Int32 TabId, Int32 ModuleID, StringBuilder sbPageingHtml, GravityGallerySettings gravitySettings, string socialParams, int UserID, int userDNNID, UserPremissionClass userPermissions, ref bool loadHtmlUpload, string jsonGalleryIds, string localeCode, bool useHtmlUpload, bool isAdmin, string gravityResourceFile)
        {
            foreach (var token in tokensList)
            {
                switch (token)
                {
                    case "TOTALIMAGES":
                        // Replaces each localized-text marker "[GRAVITY:LOCAL:[key]" with the
                        // resource string for key. The loop ends once no marker remains, because
                        // each pass removes every copy of the marker it found.
                        for (; mediaHtml.Contains("[GRAVITY:LOCAL:["); )
                        {
                            // 16 is the length of "[GRAVITY:LOCAL:[". The key runs up to the next
                            // "]". For example, "[GRAVITY:LOCAL:[Title]" gives the key "Title".
                            string sToken = mediaHtml.Substring(mediaHtml.IndexOf("[GRAVITY:LOCAL:[") + 16);
                            sToken = sToken.Substring(0, sToken.IndexOf("]"));
                            string output = Localization.GetString(sToken, gravityResourceFile);
                            mediaHtml = mediaHtml.Replace("[GRAVITY:LOCAL:[" + sToken + "]", output);
                        }
                        break;
                    case "ALBUMID":
                        // The module ID is written where the album ID marker stands.
                        mediaHtml = mediaHtml.Replace("[GRAVITY:ALBUMID]", ModuleID.ToString());
                        break;
                    case "RSS":
                        // Loops while both markers are present. In the show branch both markers
                        // are stripped everywhere in one pass, which ends the loop.
                        while (mediaHtml.Contains("[GRAVITY:RSS:VISIBLE]") && mediaHtml.Contains("[GRAVITY:END:RSS]"))
                        {
                            if (gravitySettings.CategoryDisplayShowRss)
                            {
                                mediaHtml = mediaHtml.Replace("[GRAVITY:RSS:VISIBLE]", "");
                                mediaHtml = mediaHtml.Replace("[GRAVITY:END:RSS]", "");
                            }
                            else
                            {
                                // Hide branch: takes the text from the first start marker through
                                // the first end marker after it, and removes it along with any
                                // identical copies. Blocks that differ are removed on later passes
                                // of the loop.
                                string rssTokenbuilder = mediaHtml.Substring(mediaHtml.IndexOf("[GRAVITY:RSS:VISIBLE]"));
                                rssTokenbuilder = rssTokenbuilder.Substring(0, rssTokenbuilder.IndexOf("[GRAVITY:END:RSS]") + "[GRAVITY:END:RSS]".Length);
                                mediaHtml = mediaHtml.Replace(rssTokenbuilder, "");
                            }
                        }
                        break;
                    case "GJURL":
                        // Uses the tab and portal from the settings, not the TabId parameter. The
                        // feed URL is built for the gallery's own tab with GalleryRss=true.
                        TabInfo rssTab = new TabController().GetTab(gravitySettings.TabID, gravitySettings.PortalID, false);
                        mediaHtml = mediaHtml.Replace("[GRAVITY:GJURL:VISIBLE]", DotNetNuke.Services.Url.FriendlyUrl.FriendlyUrlProvider.Instance().FriendlyUrl(rssTab, "~/Default.aspx?TabId=" + gravitySettings.TabID.ToString() + "&ModuleId=" + gravitySettings.ModuleID.ToString() + "&GalleryRss=true"));
                        break;
                    case "PAGINATION":
                        // The paging HTML is inserted as built by the caller; an empty builder
                        // simply removes the marker.
                        mediaHtml = mediaHtml.Replace("[GRAVITY:PAGEHTML]", sbPageingHtml.ToString());
                        break;
                    case "ADDUPLINK":
                        // The upload link is shown only when community mode is on, the interface
                        // is Both or Standard, a user is logged in (UserID not -1) and the
                        // ownership or group check below passes. Every other path removes the
                        // marker.
                        if(gravitySettings.EnableCommunityMode)
                        {
                            if (gravitySettings.UserUploadInterface == UserAdminInterface.Both || gravitySettings.UserUploadInterface == UserAdminInterface.Standard)
                            {
                                if (UserID != -1)
                                {
                                    bool loadAddUp = true;
                                    // With a group parameter, membership decides. For example,
                                    // socialParams "nssgid12" gives group 12, and the link is
                                    // shown only if one of the user's group rows has newsGroupId
                                    // 12. If the text left after removing "nssgid" is not a plain
                                    // integer, loadAddUp stays true and the link is shown.
                                    if (socialParams.ToLower().Contains("nssgid"))
                                    {
                                        string newsgrp = socialParams.ToLower().Replace("nssgid", "");
                                        int newsgrppid = 0;
                                        if (int.TryParse(newsgrp, out newsgrppid))
                                        {
                                            loadAddUp = false;
                                            DataSet dsGroups = DataAcess.GetnewsSocialSecurityGroupsByUser(PortalId, UserID);
                                            foreach (DataRow drGroups in dsGroups.Tables[0].Rows)
                                            {
                                                if (Convert.ToInt32(drGroups["newsGroupId"]) == newsgrppid)
                                                {
                                                    loadAddUp = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Without a group parameter, only the matching user ID or
                                        // an administrator gets the link.
                                        loadAddUp = UserID == userDNNID || isAdmin;
                                    }
                                    if (loadAddUp)
                                    {
                                        string output3 = Localization.GetString("url.text", gravityResourceFile);
                                        // For example, ModuleID 5 and socialParams "?nssgid12"
                                        // give "/galleryid/5/nssgid12". Here it is passed as one
                                        // list entry, unlike the split form used for
                                        // SOCIALENABLEUPLOAD.
                                        string urladd = "/galleryid/" + ModuleID + "/" + socialParams.Replace("?", "");
                                        string sUrl = LanraVex.Modules.LanraVexGallery.Common.General.GetNoSkinUrl(TabId, ModuleID, "/GalleryFileId/", new List<string> { urladd });
                                        mediaHtml = mediaHtml.Replace("[GRAVITY:ADDUPLINK:VISIBLE]", "<a href='" + sUrl + "' id='gravity-btn-add-upload'>" + output3 + "</a>");
                                    }
                                    else
                                    {
                                        mediaHtml = mediaHtml.Replace("[GRAVITY:ADDUPLINK:VISIBLE]", "");
                                    }
                                }
                                else
                                {
                                    mediaHtml = mediaHtml.Replace("[GRAVITY:ADDUPLINK:VISIBLE]", "");
                                }
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace("[GRAVITY:ADDUPLINK:VISIBLE]", "");
                            }
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("[GRAVITY:ADDUPLINK:VISIBLE]", "");
                        }
                        break;
                    case "COMMUNITYMODE":
                        // Does nothing unless both block markers exist, so a template without the
                        // block is left untouched.
                        if (!mediaHtml.Contains("[GRAVITY:HIDECOMMUNITYMODE]") || !mediaHtml.Contains("[GRAVITY:END:HIDECOMMUNITYMODE]"))
                        {
                            break;
                        }
                        else
                        {
                            if (gravitySettings.EnableCommunityMode)
                            {
                                if (gravitySettings.UserUploadInterface == UserAdminInterface.Both || gravitySettings.UserUploadInterface == UserAdminInterface.Standard)
                                {
                                    if (UserID != -1)
                                    {
                                        // Only the matching user or an administrator, under the
                                        // same community settings as the upload link, keeps the
                                        // block. Stripping the markers and breaking skips the
                                        // removal below.
                                        if (UserID == userDNNID || isAdmin)
                                        {
                                            //user is admin, load the community mode layout
                                            mediaHtml = mediaHtml.Replace("[GRAVITY:HIDECOMMUNITYMODE]", "");
                                            mediaHtml = mediaHtml.Replace("[GRAVITY:END:HIDECOMMUNITYMODE]", "");
                                            break;
                                        }
                                    }
                                }
                            }
                            // Every other case removes the first block and any identical copies.
                            // This runs once, not in a loop, so a second block with different
                            // content stays in the HTML.
                            string communitytokenbuilder = string.Empty;
                            communitytokenbuilder = mediaHtml.Substring(mediaHtml.IndexOf("[GRAVITY:HIDECOMMUNITYMODE]"));
                            communitytokenbuilder = communitytokenbuilder.Substring(0, communitytokenbuilder.IndexOf("[GRAVITY:END:HIDECOMMUNITYMODE]") + "[GRAVITY:END:HIDECOMMUNITYMODE]".Length);
                            mediaHtml = mediaHtml.Replace(communitytokenbuilder, "");
                            break;
                        }
                    case "SOCIALENABLEUPLOAD":
                        // Needs the media manager, uploads enabled, upload permission and a
                        // logged-in user. There is no ownership check here, only the optional
                        // group check below.
                        if (gravitySettings.UploadEnableMediaManager && gravitySettings.EnableUpload && userPermissions.AllowToUpload && UserID != -1)
                        {
                            bool loadHtmlCat = true;
                            // Uses the same group rule as ADDUPLINK: a parsed group ID requires
                            // membership, and an unparsable one leaves the link visible.
                            if (socialParams.ToLower().Contains("nssgid"))
                            {
                                string newsgrp = socialParams.ToLower().Replace("nssgid", "");
                                int newsgrppid = 0;
                                if (int.TryParse(newsgrp, out newsgrppid))
                                {
                                    loadHtmlCat = false;
                                    DataSet dsGroups = DataAcess.GetnewsSocialSecurityGroupsByUser(PortalId, UserID);
                                    foreach (DataRow drGroups in dsGroups.Tables[0].Rows)
                                    {
                                        if (Convert.ToInt32(drGroups["newsGroupId"]) == newsgrppid)
                                        {
                                            loadHtmlCat = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            if (loadHtmlCat)
                            {
                                string output4 = Localization.GetString("url.text", gravityResourceFile);
                                string urladd = "/galleryid/" + ModuleID + "/" + socialParams.Replace("?", "");
                                // The path is split on "/" with empty parts dropped. For example,
                                // "/galleryid/5/nssgid12" becomes ["galleryid", "5", "nssgid12"].
                                string sUrl = LanraVex.Modules.LanraVexGallery.Common.General.GetNoSkinUrl(TabId, ModuleID, "/GalleryFileId/", new List<string>(urladd.Split("/".ToCharArray(), StringSplitOptions.RemoveEmptyEntries)));
                                mediaHtml = mediaHtml.Replace("[GRAVITY:SOCIALENABLEUPLOAD:VISIBLE]", "<a href='" + sUrl + "' id='gravity-btn-add-upload'>" + output4 + "</a>");
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace("[GRAVITY:SOCIALENABLEUPLOAD:VISIBLE]", "");
                            }
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("[GRAVITY:SOCIALENABLEUPLOAD:VISIBLE]", "");
                        }
                        break;
                    case "MEDIAMANAGERUPLOAD":
                        // The end marker here has no colon after END. The case returns early
                        // unless both markers are present.
                        if (!mediaHtml.Contains("[GRAVITY:MEDIAMANAGERUPLOAD]") || !mediaHtml.Contains("[GRAVITY:ENDMEDIAMANAGERUPLOAD]"))
                        {
                            break;
                        }
                        // The same four conditions as SOCIALENABLEUPLOAD decide whether the media
                        // manager block is kept with its markers stripped, or cut out from the
                        // first start marker through the following end marker.
                        if (gravitySettings.UploadEnableMediaManager && gravitySettings.EnableUpload && userPermissions.AllowToUpload && UserID != -1)
                        {
                            mediaHtml = mediaHtml.Replace("[GRAVITY:ENDMEDIAMANAGERUPLOAD]", "");
                            mediaHtml = mediaHtml.Replace("[GRAVITY:MEDIAMANAGERUPLOAD]", "");
                        }
                        else
                        {
                            string tokenbuildermm = string.Empty;
                            tokenbuildermm = mediaHtml.Substring(mediaHtml.IndexOf("[GRAVITY:MEDIAMANAGERUPLOAD]"));
                            tokenbuildermm = tokenbuildermm.Substring(0, tokenbuildermm.IndexOf("[GRAVITY:ENDMEDIAMANAGERUPLOAD]") + "[GRAVITY:ENDMEDIAMANAGERUPLOAD]".Length);
                            mediaHtml = mediaHtml.Replace(tokenbuildermm, "");
                        }
                        break;
                    case "ENABLEUPLOAD":
                        // The start marker is NENABLEUPLOAD, with a leading N. The block is
                        // handled only when both markers are present.
                        if (!mediaHtml.Contains("[GRAVITY:NENABLEUPLOAD]") || !mediaHtml.Contains("[GRAVITY:ENDNENABLEUPLOAD]"))
                        {
                            break;
                        }
                        // Unlike the media manager case, this checks only the upload setting and
                        // permission, not whether a user is logged in.
                        if (gravitySettings.EnableUpload && userPermissions.AllowToUpload)
                        {
                            mediaHtml = mediaHtml.Replace("[GRAVITY:NENABLEUPLOAD]", "");
                            mediaHtml = mediaHtml.Replace("[GRAVITY:ENDNENABLEUPLOAD]", "");
                        }
                        else
                        {
                            string tokenbuilderenab = string.Empty;
                            tokenbuilderenab = mediaHtml.Substring(mediaHtml.IndexOf("[GRAVITY:NENABLEUPLOAD]"));
                            tokenbuilderenab = tokenbuilderenab.Substring(0, tokenbuilderenab.IndexOf("[GRAVITY:ENDNENABLEUPLOAD]") + "[GRAVITY:ENDNENABLEUPLOAD]".Length);
                            mediaHtml = mediaHtml.Replace(tokenbuilderenab, "");
                        }
                        break;
                    case "APPROVELINK":
                        // The marker is replaced by a link for users with approve permission while
                        // uploads are enabled, and by nothing for everyone else.
                        if (mediaHtml.Contains("[GRAVITY:APPROVELINK]"))
                        {
                            if (gravitySettings.EnableUpload && userPermissions.Approve)
                            {
                                List<string> approveParams = new List<string>();
                                // The route parts are "/galleryid/<ModuleID>" and
                                // "navctrl/Approve". For example, module 5 gives "/galleryid/5"
                                // followed by "navctrl/Approve".
                                approveParams.Add("/galleryid/" + ModuleID);
                                approveParams.Add("navctrl/Approve");
                                string approveUrl = LanraVex.Modules.LanraVexGallery.Common.General.GetNoSkinUrl(TabId, ModuleID, "/GalleryFileId/", approveParams);
                                string approveHtml = "<a class='gravity-btn-approve' href='" + approveUrl + "'>" + Localization.GetString("Approve.Text", gravityResourceFile) + "</a>";
                                mediaHtml = mediaHtml.Replace("[GRAVITY:APPROVELINK]", approveHtml);
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace("[GRAVITY:APPROVELINK]", "");
                            }
                        }
                        break;
                }
            }
            // Returns the rewritten HTML. Markers for names not in tokensList are returned
            // unchanged.
            return mediaHtml;
        }
    }
}
