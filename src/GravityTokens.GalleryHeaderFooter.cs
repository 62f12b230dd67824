/*
 * Fills a gallery template's header and footer tokens and returns the rewritten HTML. The entries
 * of tokensList are applied in list order, and each one runs one switch case against mediaHtml.
 * Some cases swap a marker for a value, such as the module id, the RSS link, the paging HTML or
 * localized text. Others handle a start/end marker pair: they either remove only the markers and
 * keep the content between them, or cut the whole block out. The rest build links that appear only
 * when settings, sign-in state, group membership, ownership or permissions allow. The only state
 * shared between cases is mediaHtml itself, so each case sees what the earlier cases left.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Services.Localization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LanraVex.Modules.LanraVexGallery.Common;
using ImageProcessor;
using System.Web;
using System.Web.SessionState;
using LanraVex.Modules.LanraVexGallery;
using DotNetNuke.Security;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.Url.FriendlyUrl;
using DotNetNuke.Common;
using System.Web.UI;


namespace LanraVex.Modules.LanraVexGallery
{
    public partial class GravityTokens : IRequiresSessionState
    {
        /// <summary>
        /// Gets its result by walking tokensList once and running the matching case on the current
        /// mediaHtml. Markers whose token is not in the list stay in the output untouched. Several
        /// block cases read topCategoryInfo.Title or Description without checking hasTopCategory,
        /// so topCategoryInfo must be non-null whenever those markers appear in the template.
        /// Marker matching is ordinal and case-sensitive, as with string.Replace and IndexOf on
        /// plain strings.
        /// </summary>
        public static String ReplaceGalleryHeaderFooterTokens( String mediaHtml, List<String> tokensList,bool hasTopCategory, CategoryInfo topCategoryInfo, bool UseFriendlyUrls, int moduleID, 
            int TabId, int PortalID, StringBuilder sbPageingHtml, GravityGallerySettings gravitySettings, int topcategoryid, string socialParams,
            int UserID, int userDNNID, UserPremissionClass userPermissions, ref bool loadHtmlUpload, string jsonGalleryIds, string localeCode
            , bool useHtmlUpload, List<CategoryInfo> parentCategoryList, bool isAdmin, string gravityResourceFile)
        {
            // Each entry is compared exactly against the case labels, and an entry with no
            // matching case is skipped. A duplicate entry runs its case again, which normally
            // finds nothing left to replace because the first pass removed its markers.
            foreach (var tokens in tokensList)
            {
                switch (tokens)
                {
                    // Markers here take the form "##RESXLocalize" + key + "##", with the key
                    // written straight after the prefix and no separator.
                    case "##RESXLocalize":
                        // Localization 
                        while (mediaHtml.Contains("##RESXLocalize"))
                        {
                            // The key is read starting right after the end of the
                            // marker, up to the next "##". The Replace then rebuilds marker + key
                            // + "##" so that only that exact text is swapped. The loop ends only
                            // once no "##RESXLocalize" remains in mediaHtml.
                            var locKey = mediaHtml.Substring(mediaHtml.IndexOf("##RESXLocalize") + 14);
                            // Example: for "a ##RESXLocalizeTitle## b", the Substring above skips
                            // the 14 characters of "##RESXLocalize" and leaves "Title## b", and
                            // this line keeps "Title". A key must be followed by "##". Without it
                            // IndexOf returns -1 and Substring(0, -1) throws
                            // ArgumentOutOfRangeException.
                            locKey = locKey.Substring(0, locKey.IndexOf("##"));
                            // The key is looked up in the resource file named by
                            // gravityResourceFile, and the result is inserted as is, without HTML
                            // encoding.
                            var locResult = DotNetNuke.Services.Localization.Localization.GetString(locKey, gravityResourceFile);
                            // Replace swaps every copy of the same marker, so a key used several
                            // times in the template is looked up once.
                            mediaHtml = mediaHtml.Replace("##RESXLocalize" + locKey + "##", locResult);
                        }
                        break;
                    case "##ModuleID##":
                        mediaHtml = mediaHtml.Replace("##ModuleID##", moduleID.ToString());
                        break;
                    case "##RssLink##":
                        // The link uses the tab, portal and module from gravitySettings, not the
                        // TabId and moduleID parameters. socialParams is appended verbatim, so it
                        // must carry its own leading "&", as in the "&cid=" form checked in the
                        // later cases. Example: tab 5, module 9, topcategoryid 3 and socialParams
                        // "" give the query "Default.aspx?TabId=5&ModuleID=9&CategoryID=3", which
                        // the friendly URL provider then turns into the page link.
                        mediaHtml = mediaHtml.Replace("##RssLink##", FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(gravitySettings.TabID, gravitySettings.PortalID, false), "Default.aspx?TabId=" + gravitySettings.TabID + "&ModuleID=" + gravitySettings.ModuleID + "&CategoryID=" + topcategoryid + socialParams));
                        break;
                    case "##LINKEXCAT_NAME##":
                        if (hasTopCategory)
                        {
                            // The title is HTML-encoded, so any markup in a category name shows as
                            // text. Without a top category the marker is removed rather than left
                            // in the page.
                            mediaHtml = mediaHtml.Replace("##LINKEXCAT_NAME##", HttpUtility.HtmlEncode(topCategoryInfo.Title));
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("##LINKEXCAT_NAME##", "");
                        }
                        break;
                    case "##MAINHEAD##":
                        // The case acts only when both the start and end markers exist. If either
                        // is missing, both are left in the output as literal text. The same guard
                        // is used by every block case below.
                        if (mediaHtml.Contains("##MAINHEAD##") && mediaHtml.Contains("##MAINHEAD_END##"))
                        {
                            // The choice rests on the title, not on hasTopCategory. An empty or
                            // null title hides the whole header block, and a non-empty title keeps
                            // the content and drops only the two markers.
                            if (String.IsNullOrEmpty(topCategoryInfo.Title))
                            {
                                var sRepMain = string.Empty;
                                sRepMain = mediaHtml.Substring(mediaHtml.IndexOf("##MAINHEAD##"));
                                // The cut runs from the start marker through the end marker. Replace
                                // then removes every copy of that exact text,
                                // not just the first one.
                                sRepMain = sRepMain.Substring(0, sRepMain.IndexOf("##MAINHEAD_END##") + 16);
                                // Example: "x##MAINHEAD##<h1>T</h1>##MAINHEAD_END##y" becomes
                                // "xy". The 16 added above is the length of "##MAINHEAD_END##", so
                                // the cut includes that end marker.
                                mediaHtml = mediaHtml.Replace(sRepMain, "");

                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace("##MAINHEAD##", "");
                                mediaHtml = mediaHtml.Replace("##MAINHEAD_END##", "");
                            }
                        }

                        break;
                    case "##LINKEXCAT_DES##":
                        if (mediaHtml.Contains("##LINKEXCAT_DES##") && mediaHtml.Contains("##ENDLINKEXCAT_DES##"))
                        {
                            // This is the reverse of ##MAINHEAD##: a non-empty title cuts the
                            // block, and an empty or null title keeps its content. So the block is
                            // meant for markup that shows only when there is no titled top
                            // category.
                            if (!String.IsNullOrEmpty(topCategoryInfo.Title))
                            {
                                var sRep = string.Empty;
                                sRep = mediaHtml.Substring(mediaHtml.IndexOf("##LINKEXCAT_DES##"));
                                // The cut runs from the start marker through the end marker.
                                sRep = sRep.Substring(0, sRep.IndexOf("##ENDLINKEXCAT_DES##") + 20);
                                mediaHtml = mediaHtml.Replace(sRep, "");

                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace("##LINKEXCAT_DES##", "");
                                mediaHtml = mediaHtml.Replace("##ENDLINKEXCAT_DES##", "");
                            }
                        }

                        break;
                    case "##CATEGORY_DES##":
                        if (hasTopCategory)
                        {
                            // A null description becomes "" before filtering. The description is
                            // not HTML-encoded like the title. It goes through
                            // PortalSecurity.InputFilter with NoScripting instead, so its markup
                            // stays subject to that filter.
                            mediaHtml = mediaHtml.Replace("##CATEGORY_DES##", new PortalSecurity().InputFilter(topCategoryInfo.Description ?? "", PortalSecurity.FilterFlag.NoScripting));
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("##CATEGORY_DES##", "");
                        }
                        break;
                    case "##CATEGORYDES##":
                        if (mediaHtml.Contains("##CATEGORYDES##") && mediaHtml.Contains("##CATEGORYDES_END##"))
                        {
                            // An empty or null description removes the block. The cut ends with
                            // the end marker.
                            if (String.IsNullOrEmpty(topCategoryInfo.Description))
                            {
                                var sRepDes = string.Empty;
                                sRepDes = mediaHtml.Substring(mediaHtml.IndexOf("##CATEGORYDES##"));
                                // 19 is the length of "##CATEGORYDES_END##", so the cut includes
                                // the end marker.
                                sRepDes = sRepDes.Substring(0, sRepDes.IndexOf("##CATEGORYDES_END##") + 19);
                                mediaHtml = mediaHtml.Replace(sRepDes, "");

                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace("##CATEGORYDES##", "");
                                mediaHtml = mediaHtml.Replace("##CATEGORYDES_END##", "");
                            }
                        }

                        break;
                    case "##CATEGORY_DES_END##":
                        // The start marker of this pair is "##CATEGORY_DES_END##" and its end
                        // marker is "##ENDCATEGORY_DES_END##". Neither contains
                        // "##CATEGORY_DES##", so the earlier ##CATEGORY_DES## replacement does not
                        // touch them.
                        if (mediaHtml.Contains("##CATEGORY_DES_END##") && mediaHtml.Contains("##ENDCATEGORY_DES_END##"))
                        {
                            // This is the counterpart to CATEGORYDES: the block stays only when
                            // there is no description. The cut ends with the end
                            // marker.
                            if (!String.IsNullOrEmpty(topCategoryInfo.Description))
                            {
                                var sRepDes = string.Empty;
                                sRepDes = mediaHtml.Substring(mediaHtml.IndexOf("##CATEGORY_DES_END##"));
                                // 23 is the length of "##ENDCATEGORY_DES_END##".
                                sRepDes = sRepDes.Substring(0, sRepDes.IndexOf("##ENDCATEGORY_DES_END##") + 23);
                                mediaHtml = mediaHtml.Replace(sRepDes, "");

                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace("##CATEGORY_DES_END##", "");
                                mediaHtml = mediaHtml.Replace("##ENDCATEGORY_DES_END##", "");
                            }
                        }

                        break;
                    // The list entry "##BREADCRUMB##" triggers this case, but the marker it
                    // replaces in mediaHtml is "##GALBREADCRUMB##".
                    case "##BREADCRUMB##":
                        if (gravitySettings.GalleryDisplayBreadCrumbs)
                        {
                            var sCatLink = "";
                            var sTabLink = "";
                            // The breadcrumb uses the page given by TabId and PortalID, not the
                            // tab stored in gravitySettings that the RSS link uses.
                            var currenttab = new TabController().GetTab(TabId, PortalID, false);
                            if (UseFriendlyUrls)
                            {
                                // sCatLink stays "" when DisplayCategories is off. The output line
                                // below tests that to leave out the category anchor.
                                if (gravitySettings.DisplayCategories)
                                    sCatLink = FriendlyUrlProvider.Instance().FriendlyUrl(currenttab, "Default.aspx?TabId=" + TabId + "&mid=" + moduleID + "&cid=" + topCategoryInfo.CategoryID);
                                // On the friendly-URL path the tab link carries socialParams,
                                // while the NavigateURL path below does not.
                                sTabLink = FriendlyUrlProvider.Instance().FriendlyUrl(currenttab, "Default.aspx?TabId=" + TabId + socialParams);
                            }
                            else
                            {
                                if (gravitySettings.DisplayCategories)
                                    sCatLink = DotNetNuke.Common.Globals.NavigateURL(TabId, "",
                                                                          "mid=" + moduleID,
                                                                          "cid=" + topCategoryInfo.CategoryID);
                                sTabLink = DotNetNuke.Common.Globals.NavigateURL(TabId, "");
                            }

                            // The output is the tab anchor, then the category anchor when sCatLink
                            // is non-empty, with no separator between them. Link text is
                            // HTML-encoded, but hrefs are inserted as built inside single quotes.
                            // Example: a tab named "Gallery" and a category titled "Nature" give
                            // two anchors reading "Gallery" and "Nature".
                            mediaHtml = mediaHtml.Replace("##GALBREADCRUMB##", "<a href='" + sTabLink + "'>" + HttpUtility.HtmlEncode(currenttab.TabName) + "</a>" + (sCatLink.Length != 0 ? "<a href='" + sCatLink + "'>" + HttpUtility.HtmlEncode(topCategoryInfo.Title) + "</a>" : ""));
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("##GALBREADCRUMB##", "");
                        }

                        break;
                    case "##MAINBREADCRUMB##":
                        if (mediaHtml.Contains("##MAINBREADCRUMB##") && mediaHtml.Contains("##MAINBREADCRUMB_END##"))
                        {
                            // With breadcrumbs off, the wrapper and its content are cut through the
                            // end marker. With breadcrumbs on, only the
                            // markers are removed.
                            if (!gravitySettings.GalleryDisplayBreadCrumbs)
                            {
                                var sRepBread = string.Empty;
                                sRepBread = mediaHtml.Substring(mediaHtml.IndexOf("##MAINBREADCRUMB##"));
                                // 22 is the length of "##MAINBREADCRUMB_END##".
                                sRepBread = sRepBread.Substring(0, sRepBread.IndexOf("##MAINBREADCRUMB_END##") + 22);
                                mediaHtml = mediaHtml.Replace(sRepBread, "");
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace("##MAINBREADCRUMB##", "");
                                mediaHtml = mediaHtml.Replace("##MAINBREADCRUMB_END##", "");
                            }
                        }

                        break;
                    case "##PAGENG##":
                        // The paging HTML is inserted as built by the caller, without encoding.
                        mediaHtml = mediaHtml.Replace("##PAGENG##", sbPageingHtml.ToString());
                        break;

                    case "##NEWCAT##":
                        // The link appears only when four checks all pass: community mode is on,
                        // the upload interface is Both or Admin, a user is signed in, and the
                        // group or ownership check below succeeds. Any failure removes the marker.
                        if (gravitySettings.EnableCommunityMode)
                        {
                            if (gravitySettings.UserUploadInterface == UserAdminInterface.Both || gravitySettings.UserUploadInterface == UserAdminInterface.Admin)
                            {
                                // A UserID of -1 is treated as no signed-in user.
                                if (UserID != -1)
                                {
                                    bool isValid = true;
                                    // With "&cid=" in socialParams, the text left after removing
                                    // it is read as a group id. Example: "&cid=12" leaves "12" and
                                    // gives group 12, and the user must then belong to that group.
                                    // If the remainder is not a whole number, as in "&cid=12&x=1",
                                    // TryParse fails and isValid stays true.
                                    if (socialParams.ToLower().Contains("&cid="))
                                    {
                                        var grpid = socialParams.ToLower().Replace("&cid=", "");
                                        int friendlyGrpId = 0;
                                        if (int.TryParse(grpid, out friendlyGrpId))
                                        {
                                            isValid = false;
                                            // Only the first table of the returned DataSet is
                                            // read. Each row's Group_Id is compared with the
                                            // parsed id, and the loop stops at the first match.
                                            DataSet dsUserGroups = DataAcess.GetnewsSocialSecurityGroupsByUser(PortalID, UserID);
                                            foreach (DataRow dgr in dsUserGroups.Tables[0].Rows)
                                            {
                                                if (Convert.ToInt32(dgr["Group_Id"]) == friendlyGrpId)
                                                {
                                                    isValid = true;
                                                    break;
                                                }
                                            }
                                        }

                                    }
                                    else
                                    {
                                        // Without a group id, the link is shown only when UserID
                                        // equals userDNNID or the user is an admin.
                                        isValid = UserID == userDNNID || isAdmin ? true : false;
                                    }
                                    if (isValid)
                                    {
                                        var btnNewCat = Localization.GetString("btn_New_Category", gravityResourceFile);
                                        // Example: moduleID 42 and socialParams "&groupid=7" give
                                        // "DisplayForm,Normal,42,7". With socialParams "", the
                                        // trailing comma leaves an empty entry that
                                        // RemoveEmptyEntries drops. The "&groupid=" removal is
                                        // case-sensitive, unlike the lowercased "&cid=" test
                                        // above, and a "&cid=5" value passes through unchanged as
                                        // the fourth entry.
                                        var scopeTemp = "DisplayForm,Normal," + moduleID + "," +
                                                        socialParams.Replace("&groupid=", "");
                                        // The comma-split entries become the scope list passed to
                                        // GetNoSkinUrl together with the "EditCategory" key.
                                        string newCatUrl = Common.General.GetNoSkinUrl(TabId, moduleID, "EditCategory",
                                                                                        new List<string>(
                                                                                            scopeTemp.Split(
                                                                                                @",".ToCharArray(),
                                                                                                StringSplitOptions.
                                                                                                    RemoveEmptyEntries)));
                                        // The button text comes from the resource key
                                        // "btn_New_Category" and is inserted without encoding.
                                        mediaHtml = mediaHtml.Replace("##NEWCAT##", "<a href='" + newCatUrl + "'>" + btnNewCat + "</a>");
                                    }
                                    else
                                    {
                                        mediaHtml = mediaHtml.Replace("##NEWCAT##", "");
                                    }
                                }
                                else
                                {
                                    mediaHtml = mediaHtml.Replace("##NEWCAT##", "");
                                }

                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace("##NEWCAT##", "");
                            }
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("##NEWCAT##", "");
                        }
                        break;
                    case "##NEWCAT_IMG##":
                        if (mediaHtml.Contains("##NEWCAT_IMG##") && mediaHtml.Contains("##NEWCAT_IMG_END##"))
                        {
                            // The block is kept only when community mode is on, the interface is
                            // Both or Admin, a user is signed in, and the user is the owner
                            // (UserID equals userDNNID) or an admin. Unlike ##NEWCAT##,
                            // socialParams and group membership are not consulted.
                            if (gravitySettings.EnableCommunityMode)
                            {
                                if (gravitySettings.UserUploadInterface == UserAdminInterface.Both || gravitySettings.UserUploadInterface == UserAdminInterface.Admin)
                                {
                                    if (UserID != -1)
                                    {
                                        if (UserID == userDNNID || isAdmin)
                                        {
                                            mediaHtml = mediaHtml.Replace("##NEWCAT_IMG##", "");
                                            mediaHtml = mediaHtml.Replace("##NEWCAT_IMG_END##", "");
                                        }
                                        else
                                        {
                                            var sRepNewCatTwo = string.Empty;
                                            // The cut starts at the start marker and runs to the
                                            // end marker. The same cut is
                                            // used for every denial path below.
                                            sRepNewCatTwo = mediaHtml.Substring(mediaHtml.IndexOf("##NEWCAT_IMG##"));
                                            sRepNewCatTwo = sRepNewCatTwo.Substring(0,
                                                                                    sRepNewCatTwo.IndexOf("##NEWCAT_IMG_END##") +
                                                                                    18);
                                            mediaHtml = mediaHtml.Replace(sRepNewCatTwo, "");
                                        }
                                    }
                                    else
                                    {
                                        var sRepNewCatTwo = string.Empty;
                                        sRepNewCatTwo = mediaHtml.Substring(mediaHtml.IndexOf("##NEWCAT_IMG##"));
                                        sRepNewCatTwo = sRepNewCatTwo.Substring(0,
                                                                                sRepNewCatTwo.IndexOf("##NEWCAT_IMG_END##") +
                                                                                18);
                                        mediaHtml = mediaHtml.Replace(sRepNewCatTwo, "");
                                    }
                                }
                                else
                                {
                                    var sRepNewCatTwo = string.Empty;
                                    sRepNewCatTwo = mediaHtml.Substring(mediaHtml.IndexOf("##NEWCAT_IMG##"));
                                    sRepNewCatTwo = sRepNewCatTwo.Substring(0,
                                                                            sRepNewCatTwo.IndexOf("##NEWCAT_IMG_END##") +
                                                                            18);
                                    mediaHtml = mediaHtml.Replace(sRepNewCatTwo, "");
                                }
                            }
                            else
                            {
                                var sRepNewCatTwo = string.Empty;
                                sRepNewCatTwo = mediaHtml.Substring(mediaHtml.IndexOf("##NEWCAT_IMG##"));
                                sRepNewCatTwo = sRepNewCatTwo.Substring(0,
                                                                        sRepNewCatTwo.IndexOf("##NEWCAT_IMG_END##") +
                                                                        18);
                                mediaHtml = mediaHtml.Replace(sRepNewCatTwo, "");
                            }
                        }
                        break;
                    case "##RSS_ICON##":
                        if (mediaHtml.Contains("##RSS_ICON##") && mediaHtml.Contains("##RSS_ICON_END##"))
                        {
                            // When the RSS setting is on, only the markers are removed. Otherwise
                            // the block is cut through the end marker.
                            if (gravitySettings.GalleryDisplayShowRss)
                            {
                                mediaHtml = mediaHtml.Replace("##RSS_ICON_END##", "");
                                mediaHtml = mediaHtml.Replace("##RSS_ICON##", "");
                            }
                            else
                            {
                                var sRepRSS = string.Empty;
                                sRepRSS = mediaHtml.Substring(mediaHtml.IndexOf("##RSS_ICON##"));
                                // 16 is the length of "##RSS_ICON_END##".
                                sRepRSS = sRepRSS.Substring(0, sRepRSS.IndexOf("##RSS_ICON_END##") + 16);
                                mediaHtml = mediaHtml.Replace(sRepRSS, "");
                            }
                        }

                        break;
                    case "##NEWMED##":
                        // The link needs the media manager, uploads and the user's AllowToUpload
                        // permission all enabled, plus a signed-in user.
                        if (gravitySettings.UploadEnableMediaManager && gravitySettings.EnableUpload &&
                            userPermissions.AllowToUpload)
                        {
                            if (UserID != -1)
                            {
                                bool isValid = true;
                                // The group check works as in ##NEWCAT##. Without "&cid=", isValid
                                // stays true, because this case has no owner-or-admin fallback.
                                if (socialParams.ToLower().Contains("&cid="))
                                {
                                    var grpid = socialParams.ToLower().Replace("&cid=", "");
                                    int friendlyGrpId = 0;
                                    if (int.TryParse(grpid, out friendlyGrpId))
                                    {
                                        isValid = false;
                                        DataSet dsUserGroups = DataAcess.GetnewsSocialSecurityGroupsByUser(PortalID,
                                                                                                            UserID);
                                        foreach (DataRow dgr in dsUserGroups.Tables[0].Rows)
                                        {
                                            if (Convert.ToInt32(dgr["Group_Id"]) == friendlyGrpId)
                                            {
                                                isValid = true;
                                                break;
                                            }
                                        }
                                    }

                                }

                                if (isValid)
                                {
                                    // The link is built the same way as for ##NEWCAT##, with the
                                    // same resource key and the same "EditCategory" key, and only
                                    // the marker it replaces differs.
                                    var btnNewFiles = Localization.GetString("btn_New_Category", gravityResourceFile);
                                    var scopeTemp = "DisplayForm,Normal," + moduleID + "," +
                                                    socialParams.Replace("&groupid=", "");
                                    string newCatUrl = Common.General.GetNoSkinUrl(TabId, moduleID, "EditCategory",
                                                                                    new List<string>(
                                                                                        scopeTemp.Split(
                                                                                            @",".ToCharArray(),
                                                                                            StringSplitOptions.
                                                                                                RemoveEmptyEntries)));
                                    mediaHtml = mediaHtml.Replace("##NEWMED##", "<a href='" + newCatUrl + "'>" + btnNewFiles + "</a>");
                                }
                                else
                                {
                                    mediaHtml = mediaHtml.Replace("##NEWMED##", "");
                                }

                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace("##NEWMED##", "");
                            }
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("##NEWMED##", "");
                        }
                        break;
                    case "##NEWMED_IMG##":
                        if (mediaHtml.Contains("##NEWMED_IMG##") && mediaHtml.Contains("##NEWMED_IMG_END##"))
                        {
                            // The block is kept under the same three settings and a signed-in
                            // user, with no group or ownership check. Every other path cuts it.
                            if (gravitySettings.UploadEnableMediaManager && gravitySettings.EnableUpload &&
                                userPermissions.AllowToUpload)
                            {
                                if (UserID != -1)
                                {
                                    mediaHtml = mediaHtml.Replace("##NEWMED_IMG_END##", "");
                                    mediaHtml = mediaHtml.Replace("##NEWMED_IMG##", "");
                                }
                                else
                                {
                                    var sRepNewMed = string.Empty;
                                    sRepNewMed = mediaHtml.Substring(mediaHtml.IndexOf("##NEWMED_IMG##"));
                                    sRepNewMed = sRepNewMed.Substring(0,
                                                                      sRepNewMed.IndexOf("##NEWMED_IMG_END##") + 18);
                                    mediaHtml = mediaHtml.Replace(sRepNewMed, "");
                                }
                            }
                            else
                            {
                                var sRepNewMed = string.Empty;
                                sRepNewMed = mediaHtml.Substring(mediaHtml.IndexOf("##NEWMED_IMG##"));
                                sRepNewMed = sRepNewMed.Substring(0,
                                                                  sRepNewMed.IndexOf("##NEWMED_IMG_END##") + 18);
                                mediaHtml = mediaHtml.Replace(sRepNewMed, "");
                            }
                        }
                        break;
                    case "##NEWMED_NAME##":
                        if (mediaHtml.Contains("##NEWMED_NAME##") && mediaHtml.Contains("##NEWMED_NAME_END##"))
                        {
                            // Only EnableUpload and AllowToUpload are checked here. The media
                            // manager setting and sign-in state play no part, unlike the two
                            // ##NEWMED## cases above.
                            if (gravitySettings.EnableUpload && userPermissions.AllowToUpload)
                            {
                                mediaHtml = mediaHtml.Replace("##NEWMED_NAME##", "");
                                mediaHtml = mediaHtml.Replace("##NEWMED_NAME_END##", "");
                            }
                            else
                            {
                                var sRepNewMedText = string.Empty;
                                sRepNewMedText = mediaHtml.Substring(mediaHtml.IndexOf("##NEWMED_NAME##"));
                                // The cut ends with the end marker.
                                sRepNewMedText = sRepNewMedText.Substring(0,
                                                                          sRepNewMedText.IndexOf("##NEWMED_NAME_END##") +
                                                                          19);
                                mediaHtml = mediaHtml.Replace(sRepNewMedText, "");
                            }
                        }

                        break;
                    case "##APPROVE##":
                        // This case is a single marker, not a pair, so only "##APPROVE##" has to
                        // be present.
                        if (mediaHtml.Contains("##APPROVE##"))
                        {
                            // The approval link needs uploads enabled and the user's Approve
                            // permission. Otherwise the marker is removed.
                            if (gravitySettings.EnableUpload && userPermissions.Approve)
                            {
                                var strModuleTab = TabId;
                                var strModuleId = moduleID;
                                const string strModuleKey = "";
                                // The scope list has two entries: "DisplayForm,Normal," + moduleID
                                // kept as one comma-joined string rather than split as in
                                // ##NEWCAT##, and "Approve". The module key passed with it is
                                // empty.
                                var strScopeArray = new List<string> { "DisplayForm,Normal," + moduleID, "Approve" };
                                var aUrl = Common.General.GetNoSkinUrl(strModuleTab, strModuleId, strModuleKey, strScopeArray);
                                // The anchor gets the class "gravityApprove", and its text comes
                                // from the "btn_Go_To_Approval_Area" resource key.
                                var strApprove = "<a class=\"gravityApprove\" href=\"" + aUrl + "\">" + Localization.GetString("btn_Go_To_Approval_Area", gravityResourceFile) + "</a>";
                                mediaHtml = mediaHtml.Replace("##APPROVE##", strApprove);
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace("##APPROVE##", "");
                            }
                        }
                        break;
                };

            }
            // The returned string holds every change made by the listed tokens. Markers whose
            // token was not listed, or whose paired marker was missing, are still in it.
            return mediaHtml;
        }

    }
}
