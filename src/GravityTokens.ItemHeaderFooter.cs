/*
 * Fills the placeholder tokens in a gallery header or footer HTML template and returns the
 * finished markup. A single static method walks the caller's token list, wraps each name in
 * brackets, and picks a switch case. Each case either swaps a placeholder for generated content
 * (links, breadcrumbs, localized text, upload and approve controls) or keeps or drops a block
 * framed by START and END markers. The decision rests on module settings, user permissions, and
 * the current gallery or media item. The working string is passed from case to case and returned
 * at the end. The only other output is the ref flag loadHtmlUpload.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Text;
using System.Web.SessionState;
using DotNetNuke.Services.Localization;
using DotNetNuke.Entities.Users;
using DotNetNuke.Common;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities;
using System.Web.Hosting;
using ExifLib;
using Newtonsoft.Json;
using LanraVex.Modules.LanraVexGallery;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Framework;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Security;

namespace LanraVex.Modules.LanraVexGallery
{
    public partial class GravityTokens : IRequiresSessionState
    {


        #region from skin aspx

        /// <summary>
        /// Every case reassigns mediaHtml, so each token sees the output of the tokens before it. A
        /// token name that matches no case leaves the text unchanged. Blocks follow one rule
        /// throughout: when the block is shown, only its START and END markers are removed; when it
        /// is hidden, the text from the first START through the first END after it is cut. For
        /// example, "a[X_START]b[X_END]c" becomes "ac".
        /// </summary>
        public static string ReplaceItemHeaderFooterTokens(string mediaHtml, List<string> tokensList, bool hasTopGallery, GalleryInfo topGalleryInfo,
       bool UseFriendlyUrls, int moduleID, int TabId, int PortalID, StringBuilder sbPageingHtml, GravityGallerySettings gravitySettings, bool isInDetails, GalleryMedia mediaInfo,
           string socialParams, UserPremissionClass userPermissions, int UserID, int userDNNID, ref bool loadHtmlUpload, string jsonGalleryIds, string localeCode, bool useHtmlUpload,
           List<CategoryInfo> parentCategoryList, bool isAdmin, int groupDNNID, string gravityResourceFile, GalleryInfoPaggingResults GalleriesToDisplay
            )
        {

            // Tokens are handled strictly in list order. A name that appears twice runs its case
            // twice, but the second pass usually finds nothing left to replace.
            foreach (string token in tokensList)
            {
                // The list holds bare names, so "MID" becomes "[MID]" here. A case label is only a
                // selector; the placeholders and markers a case edits can be spelled differently,
                // for example SHOW_PAGGING handles the SHOW_PAGING_START and SHOW_PAGING_END
                // markers.
                switch ("[" + token + "]")
                {
                    case "[SELECT_GALLERY]":

                        // Both markers must be present for anything to happen. If either one is
                        // missing, the template is left exactly as it was, including any lone
                        // marker.
                        if ((mediaHtml.Contains("[SELECT_GALLERY_START]")) && (mediaHtml.Contains("[SELECT_GALLERY_END]")))
                        {
                            // With the gallery filter turned off, the whole selector block is
                            // dropped. With it turned on, only the two markers are stripped and
                            // the content between them stays.
                            if (!gravitySettings.ShowGalleryFilter)
                            {
                                // The cut starts at the first START marker. It runs through the
                                // first END marker that follows it, and
                                // every copy of that exact text is then replaced.
                                string tempSelectGallery1 = mediaHtml.Substring(mediaHtml.IndexOf("[SELECT_GALLERY_START]"));
                                // The offset 20 is the length of "[SELECT_GALLERY_END]", so the
                                // cut text ends with that marker included.
                                tempSelectGallery1 = tempSelectGallery1.Substring(0, tempSelectGallery1.IndexOf("[SELECT_GALLERY_END]") + 20);
                                mediaHtml = mediaHtml.Replace(tempSelectGallery1, "");
                            }
                            else
                            {
                                // END is stripped before START. Both calls remove every copy of
                                // the marker, so the order does not change the result.
                                mediaHtml = mediaHtml.Replace("[SELECT_GALLERY_END]", "");
                                mediaHtml = mediaHtml.Replace("[SELECT_GALLERY_START]", "");
                            }
                        }
                        break;

                    case "[SHOW_PORTFOLIO]":
                        // The portfolio list is built only when the display mode is Portfolio and
                        // the gallery filter is enabled. In every other combination the token is
                        // simply erased.
                        if (gravitySettings.DisplayMode == GravityDisplayMode.Portfolio && gravitySettings.ShowGalleryFilter)
                        {
                            // A null GalleryInfoList produces an empty string instead of calling
                            // the portfolio builder. The resource file and the display-all setting
                            // are passed through to that builder.
                            if (GalleriesToDisplay.GalleryInfoList != null)
                            {
                                mediaHtml = mediaHtml.Replace("[SHOW_PORTFOLIO]",
                                    MediaDataManipulation.CreatePortfolioGalleriesList(moduleID, GalleriesToDisplay, string.Empty, gravityResourceFile, gravitySettings.PortfolioItemListDisplayAll)
                                    );
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace("[SHOW_PORTFOLIO]",
                                    string.Empty
                                    );
                            }
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("[SHOW_PORTFOLIO]", string.Empty);
                        }
                        break;

                    case "[DISPLAY_NEWS_LINK]":
                        // A news link is produced only when all four checks pass: a top gallery
                        // exists, the setting to show the news link is on, both the news module id
                        // and the news tab id are configured, and the gallery has a news article
                        // id. If any check fails, the token becomes empty.
                        if (hasTopGallery)
                        {
                            if (gravitySettings.ItemsListDisplayNewsLink)
                            {
                                if ((gravitySettings.NewsModuleModuleId.HasValue) && (gravitySettings.NewsModuleTabId.HasValue))
                                {
                                    if (topGalleryInfo.NewsArticleID.HasValue)
                                    {
                                        // The news link is built for the settings' portal from the
                                        // article title link, the news tab id, the news module id
                                        // and the article id.
                                        mediaHtml = mediaHtml.Replace("[DISPLAY_NEWS_LINK]",
                                            LanraVex.Modules.LanraVexGallery.NewsIntegration.CreateNewsLink(gravitySettings.PortalID, true,
                                                topGalleryInfo.NewsArticleTitleLink, gravitySettings.NewsModuleTabId.Value, gravitySettings.NewsModuleModuleId.Value,
                                                topGalleryInfo.NewsArticleID.Value)
                                            );
                                    }
                                    else
                                    {
                                        mediaHtml = mediaHtml.Replace("[DISPLAY_NEWS_LINK]", "");
                                    }
                                }
                                else
                                {
                                    mediaHtml = mediaHtml.Replace("[DISPLAY_NEWS_LINK]", "");
                                }
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace("[DISPLAY_NEWS_LINK]", "");
                            }
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("[DISPLAY_NEWS_LINK]", "");
                        }
                        break;

                    case "[NEWS_ARTICLE_TITLE]":
                        // The article title is HTML-encoded, so any markup in it is shown as plain
                        // text rather than interpreted.
                        mediaHtml = mediaHtml.Replace("[NEWS_ARTICLE_TITLE]", HttpUtility.HtmlEncode(topGalleryInfo.NewsArticleTitle));
                        break;

                    case "[SHOW_NEWS_LINK]":
                        // This block uses the same four checks as the news link token. The
                        // surrounding markup is kept only when a link would actually be generated,
                        // so an empty link never sits inside visible wrapper HTML.
                        if ((mediaHtml.Contains("[DISPLAY_NEWS_START]")) && (mediaHtml.Contains("[DISPLAY_NEWS_END]")))
                        {
                            if (hasTopGallery)
                            {
                                if (gravitySettings.ItemsListDisplayNewsLink)
                                {
                                    if ((gravitySettings.NewsModuleModuleId.HasValue) && (gravitySettings.NewsModuleTabId.HasValue))
                                    {
                                        if (topGalleryInfo.NewsArticleID.HasValue)
                                        {
                                            mediaHtml = mediaHtml.Replace("[DISPLAY_NEWS_END]", "");
                                            mediaHtml = mediaHtml.Replace("[DISPLAY_NEWS_START]", "");
                                        }
                                        else
                                        {
                                            // When there is no article, the whole block is cut
                                            // from the first START marker through its END marker,
                                            // marker included.
                                            string tempDisplayNews = mediaHtml.Substring(mediaHtml.IndexOf("[DISPLAY_NEWS_START]"));
                                            // The offset 18 is the length of "[DISPLAY_NEWS_END]",
                                            // so the cut includes the closing marker.
                                            tempDisplayNews = tempDisplayNews.Substring(0, tempDisplayNews.IndexOf("[DISPLAY_NEWS_END]") + 18);
                                            mediaHtml = mediaHtml.Replace(tempDisplayNews, "");
                                        }
                                    }
                                    else
                                    {
                                        // The same cut as the no-article branch. A missing news
                                        // module id or tab id also removes the whole block.
                                        string tempDisplayNews = mediaHtml.Substring(mediaHtml.IndexOf("[DISPLAY_NEWS_START]"));
                                        tempDisplayNews = tempDisplayNews.Substring(0, tempDisplayNews.IndexOf("[DISPLAY_NEWS_END]") + 18);
                                        mediaHtml = mediaHtml.Replace(tempDisplayNews, "");
                                    }
                                }
                                else
                                {
                                    // The news link setting is off, so the block is cut in the
                                    // same way.
                                    string tempDisplayNews = mediaHtml.Substring(mediaHtml.IndexOf("[DISPLAY_NEWS_START]"));
                                    tempDisplayNews = tempDisplayNews.Substring(0, tempDisplayNews.IndexOf("[DISPLAY_NEWS_END]") + 18);
                                    mediaHtml = mediaHtml.Replace(tempDisplayNews, "");
                                }
                            }
                            else
                            {
                                // Without a top gallery there is no article to link, so the block
                                // is removed.
                                string tempDisplayNews = mediaHtml.Substring(mediaHtml.IndexOf("[DISPLAY_NEWS_START]"));
                                tempDisplayNews = tempDisplayNews.Substring(0, tempDisplayNews.IndexOf("[DISPLAY_NEWS_END]") + 18);
                                mediaHtml = mediaHtml.Replace(tempDisplayNews, "");
                            }
                        }
                        break;
                    case "[LOCALIZED:": //replace token
                        // Each pass resolves the first "[LOCALIZED:key]" it finds and replaces
                        // every copy of that exact token. The loop ends once no "[LOCALIZED:" text
                        // remains.
                        while (mediaHtml.Contains("[LOCALIZED:"))
                        {
                            //get the string
                            string str = mediaHtml.Substring(mediaHtml.IndexOf("[LOCALIZED:") + 11);
                            // Only the text before the next "]" is kept. For example,
                            // "x[LOCALIZED:Save.Text]y" gives the key "Save.Text".
                            str = str.Substring(0, str.IndexOf("]"));
                            // The key is looked up in the gallery's resource file for the current
                            // culture.
                            string transVal = Localization.GetString(str, gravityResourceFile);
                            mediaHtml = mediaHtml.Replace("[LOCALIZED:" + str + "]", transVal);
                        }
                        break;

                    case "[MID]":
                        // This uses the ModuleID stored in the settings object, not the moduleID
                        // parameter that the breadcrumb and upload cases use.
                        mediaHtml = mediaHtml.Replace("[MID]", gravitySettings.ModuleID.ToString());
                        break;

                    case "[DISPLAY_RSS]":
                        // When RSS is disabled, the token is erased rather than left in the page.
                        if (gravitySettings.ItemsListDisplayShowRss)
                        {
                            // The RSS address is a friendly URL on the settings' tab. Its path is
                            // tab, module, the fixed segment 1234 and the gallery id, followed by
                            // socialParams. For example, tab 56, module 412, gallery 7 and empty
                            // socialParams give "/56/412/1234/7".
                            mediaHtml = mediaHtml.Replace("[DISPLAY_RSS]", DotNetNuke.Services.Url.FriendlyUrl.FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(gravitySettings.TabID, gravitySettings.PortalID, false),
                                "/" + gravitySettings.TabID.ToString() + "/" + gravitySettings.ModuleID.ToString() + "/1234/" + topGalleryInfo.GalleryID.ToString() + socialParams
                                )
                            );
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("[DISPLAY_RSS]", string.Empty);
                        }
                        break;

                    case "[SHOW_RSS]":
                        // The RSS wrapper block follows the same RSS setting as the link token
                        // above. When RSS is off, it is cut through "[SHOW_RSS_END]", whose length
                        // is 14.
                        if ((mediaHtml.Contains("[SHOW_RSS_START]")) && (mediaHtml.Contains("[SHOW_RSS_END]")))
                        {
                            if (gravitySettings.ItemsListDisplayShowRss)
                            {
                                mediaHtml = mediaHtml.Replace("[SHOW_RSS_END]", "");
                                mediaHtml = mediaHtml.Replace("[SHOW_RSS_START]", "");
                            }
                            else
                            {
                                string tempLink = mediaHtml.Substring(mediaHtml.IndexOf("[SHOW_RSS_START]"));
                                tempLink = tempLink.Substring(0, tempLink.IndexOf("[SHOW_RSS_END]") + 14);
                                mediaHtml = mediaHtml.Replace(tempLink, "");
                            }
                        }
                        break;

                    case "[GALLERY_ITEM_TITLE]":
                        // The title is written, HTML-encoded, only when a top gallery exists.
                        // Otherwise the token becomes empty.
                        if (hasTopGallery)
                        {  
                            mediaHtml = mediaHtml.Replace("[GALLERY_ITEM_TITLE]", HttpUtility.HtmlEncode(topGalleryInfo.Title));
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("[GALLERY_ITEM_TITLE]", "");
                        }
                        break;

                    case "[HAS_TITLE]":
                        if ((mediaHtml.Contains("[HAS_TITLE_START]")) && (mediaHtml.Contains("[HAS_TITLE_END]")))
                        {
                            // The HAS_TITLE block is kept only when the title is non-empty. The
                            // NO_TITLE case below applies the opposite test, so at most one of the
                            // two blocks survives. Neither case checks hasTopGallery before
                            // reading the title.
                            if (string.IsNullOrEmpty(topGalleryInfo.Title))
                            {
                                string tempGalleryText = string.Empty;
                                tempGalleryText = mediaHtml.Substring(mediaHtml.IndexOf("[HAS_TITLE_START]"));
                                // The block is cut from the first HAS_TITLE_START through the
                                // first HAS_TITLE_END after it.
                                tempGalleryText = tempGalleryText.Substring(0, tempGalleryText.IndexOf("[HAS_TITLE_END]") + 15);
                                mediaHtml = mediaHtml.Replace(tempGalleryText, "");
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace("[HAS_TITLE_START]", "");
                                mediaHtml = mediaHtml.Replace("[HAS_TITLE_END]", "");
                            }
                        }
                        break;

                    case "[NO_TITLE]":
                        if ((mediaHtml.Contains("[NO_TITLE_START]")) && (mediaHtml.Contains("[NO_TITLE_END]")))
                        {
                            if (!string.IsNullOrEmpty(topGalleryInfo.Title))
                            {
                                string tempGalleryText = string.Empty;
                                tempGalleryText = mediaHtml.Substring(mediaHtml.IndexOf("[NO_TITLE_START]"));
                                // The offset 14 is the length of "[NO_TITLE_END]".
                                tempGalleryText = tempGalleryText.Substring(0, tempGalleryText.IndexOf("[NO_TITLE_END]") + 14);
                                mediaHtml = mediaHtml.Replace(tempGalleryText, "");
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace("[NO_TITLE_START]", "");
                                mediaHtml = mediaHtml.Replace("[NO_TITLE_END]", "");
                            }
                        }
                        break;

                    case "[GALLERY_ITEM_DESC]":
                        if (hasTopGallery)
                        {  
                            // A non-empty description is passed through the portal's input filter
                            // with the NoScripting flag before it is inserted. A null or empty
                            // description is passed on unchanged, and String.Replace treats a null
                            // replacement as empty, so the token just disappears.
                            mediaHtml = mediaHtml.Replace("[GALLERY_ITEM_DESC]", string.IsNullOrEmpty(topGalleryInfo.Description) ? topGalleryInfo.Description :
                                new PortalSecurity().InputFilter(topGalleryInfo.Description, PortalSecurity.FilterFlag.NoScripting));
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("[GALLERY_ITEM_DESC]", "");
                        }
                        break;

                    case "[HAS_DESC]":
                        if ((mediaHtml.Contains("[HAS_DESC_START]")) && (mediaHtml.Contains("[HAS_DESC_END]")))
                        {

                            // An empty or null description hides the HAS_DESC block, cut through
                            // its 14-character END marker. Otherwise only the markers are removed.
                            if (string.IsNullOrEmpty(topGalleryInfo.Description))
                            {
                                string tempHasDesc = string.Empty;
                                tempHasDesc = mediaHtml.Substring(mediaHtml.IndexOf("[HAS_DESC_START]"));
                                tempHasDesc = tempHasDesc.Substring(0, tempHasDesc.IndexOf("[HAS_DESC_END]") + 14);
                                mediaHtml = mediaHtml.Replace(tempHasDesc, "");
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace("[HAS_DESC_START]", "");
                                mediaHtml = mediaHtml.Replace("[HAS_DESC_END]", "");
                            }
                        }
                        break;

                    case "[NO_DESC]":
                        if ((mediaHtml.Contains("[NO_DESC_START]")) && (mediaHtml.Contains("[NO_DESC_END]")))
                        {
                            // This is the inverse of HAS_DESC. NO_DESC survives only when there is
                            // no description; the 13 matches "[NO_DESC_END]".
                            if (!string.IsNullOrEmpty(topGalleryInfo.Description))
                            {
                                string tempNoDesc = string.Empty;
                                tempNoDesc = mediaHtml.Substring(mediaHtml.IndexOf("[NO_DESC_START]"));
                                tempNoDesc = tempNoDesc.Substring(0, tempNoDesc.IndexOf("[NO_DESC_END]") + 13);
                                mediaHtml = mediaHtml.Replace(tempNoDesc, "");
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace("[NO_DESC_START]", "");
                                mediaHtml = mediaHtml.Replace("[NO_DESC_END]", "");
                            }
                        }
                        break;

                    case "[SHOW_PAGGING]":
                        if ((mediaHtml.Contains("[SHOW_PAGING_START]")) && (mediaHtml.Contains("[SHOW_PAGING_END]")))
                        {
                            // The paging block is kept only when pagination is enabled. When it is
                            // cut, the offset 17 is the length of "[SHOW_PAGING_END]".
                            if (gravitySettings.IsPaginationEnabled)
                            {
                                mediaHtml = mediaHtml.Replace("[SHOW_PAGING_START]", "");
                                mediaHtml = mediaHtml.Replace("[SHOW_PAGING_END]", "");
                            }
                            else
                            {
                                string tempPagging = string.Empty;
                                tempPagging = mediaHtml.Substring(mediaHtml.IndexOf("[SHOW_PAGING_START]"));
                                tempPagging = tempPagging.Substring(0, tempPagging.IndexOf("[SHOW_PAGING_END]") + 17);
                                mediaHtml = mediaHtml.Replace(tempPagging, "");
                            }
                        }
                        break;

                    case "[PAGGING]":
                        // The pager markup is built by the caller and passed in through the
                        // StringBuilder. Here it is only read.
                        mediaHtml = mediaHtml.Replace("[PAGGING]", sbPageingHtml.ToString());
                        break;

                    case "[DISPLAY_BREADCRUMBS]":
                        // Which switch applies depends on the view: the details breadcrumb setting
                        // on a single media item, and the list breadcrumb setting otherwise.
                        if ((isInDetails && (gravitySettings.DetailsDisplayBreadCrumbs)) || (!isInDetails && (gravitySettings.ItemListDisplayBreadCrumbs)))
                        {
                            string url = string.Empty;
                            string tempGalleryUrl = string.Empty;
                            string tempCategoryUrl = string.Empty;
                            string tempHomeUrl = string.Empty;

                            // The current tab supplies both the home crumb's link target and its
                            // visible text, TabName.
                            TabInfo currentTab = new TabController().GetTab(TabId, PortalID, false);

                            // Both branches fill the same four URLs. The friendly branch builds
                            // paths through the friendly URL provider. The other branch builds
                            // query parameters through NavigateURL.
                            if (UseFriendlyUrls)
                            {
                                if (gravitySettings.DisplayGalleries)
                                {
                                    // The gallery crumb path is tab, module, the fixed segment
                                    // 9999 and the gallery id, followed by socialParams.
                                    tempGalleryUrl = DotNetNuke.Services.Url.FriendlyUrl.FriendlyUrlProvider.Instance().FriendlyUrl(currentTab,
                                   "/" + TabId.ToString() + "/" + moduleID.ToString() + "/9999/" + topGalleryInfo.GalleryID + socialParams
                                   );
                                }
                                if (gravitySettings.DisplayCategories)
                                {
                                    // A gallery with no parent category leaves tempCategoryUrl
                                    // empty, and that empty value is what later drops the category
                                    // crumb.
                                    if (topGalleryInfo.ParentCategory != null)
                                    {
                                        // The category path uses the fixed segment 99999 followed
                                        // by the parent category id.
                                        tempCategoryUrl = DotNetNuke.Services.Url.FriendlyUrl.FriendlyUrlProvider.Instance().FriendlyUrl(currentTab,
                                       "/" + TabId.ToString() + "/" + moduleID.ToString() + "/99999/" + topGalleryInfo.ParentCategory.CategoryID + socialParams
                                       );
                                    }
                                }
                                // The home URL here carries socialParams, whereas the non-friendly
                                // home URL below does not.
                                tempHomeUrl = DotNetNuke.Services.Url.FriendlyUrl.FriendlyUrlProvider.Instance().FriendlyUrl(currentTab, "/" + TabId.ToString() + socialParams);

                                if (isInDetails)
                                {
                                    // The media crumb path uses the fixed segment 9998 and the
                                    // picture id. It is built only in the details view.
                                    string tempMediaParams = "/" + moduleID.ToString() + "/9998" + @"/" + mediaInfo.PictureID + socialParams;
                                    url = DotNetNuke.Services.Url.FriendlyUrl.FriendlyUrlProvider.Instance().FriendlyUrl(currentTab,
                                        "/" + TabId.ToString() + tempMediaParams
                                   );
                                }
                            }
                            else
                            {
                                if (gravitySettings.DisplayGalleries)
                                {
                                    // In this form the gallery link passes three parameters: the
                                    // module id parameter, the gallery id parameter and
                                    // socialParams.
                                    tempGalleryUrl = DotNetNuke.Common.Globals.NavigateURL(TabId, "", new string[3] { LanraVex.Modules.LanraVexGallery.Common.General.ModuleIDParam + moduleID.ToString(), LanraVex.Modules.LanraVexGallery.Common.General.GalleryIDParam + topGalleryInfo.GalleryID, socialParams });
                                }
                                if (gravitySettings.DisplayCategories)
                                {
                                    if (topGalleryInfo.ParentCategory != null)
                                    {
                                        // The category parameter is written as the literal
                                        // "99999=" plus the category id, not through a named
                                        // parameter constant.
                                        tempCategoryUrl = DotNetNuke.Common.Globals.NavigateURL(TabId, "", new string[3] { LanraVex.Modules.LanraVexGallery.Common.General.ModuleIDParam + moduleID.ToString(), "99999=" + topGalleryInfo.ParentCategory.CategoryID, socialParams });
                                    }
                                }

                                tempHomeUrl = DotNetNuke.Common.Globals.NavigateURL(TabId, "");

                                if (isInDetails)
                                {
                                    string[] mediaParams = new string[3] { LanraVex.Modules.LanraVexGallery.Common.General.ModuleIDParam + moduleID.ToString(), LanraVex.Modules.LanraVexGallery.Common.General.MediaIDParam + mediaInfo.PictureID, socialParams };
                                    url = DotNetNuke.Common.Globals.NavigateURL(TabId, "", mediaParams);
                                }
                            }

                            // mediaName is used only by the details crumb. A media item with a
                            // title shows the HTML-encoded title. An untitled item gets a
                            // localized label only for the types .vid, .aud, .doc and .pdf; any
                            // other type leaves the crumb text empty.
                            string mediaName = string.Empty;
                            if (isInDetails && (mediaInfo != null))
                            {
                                if (string.IsNullOrEmpty(mediaInfo.Title))
                                {
                                    if (mediaInfo.MediaType == ".vid")
                                    {
                                        mediaName = Localization.GetString("GravityGalleryHomeVideo.Text", gravityResourceFile);
                                    }
                                    else
                                        if (mediaInfo.MediaType == ".aud")
                                        {
                                            mediaName = Localization.GetString("GravityGalleryHomeAudio.Text", gravityResourceFile);
                                        }
                                        else
                                            if (mediaInfo.MediaType == ".doc")
                                            {
                                                mediaName = Localization.GetString("GravityGalleryHomeDocument.Text", gravityResourceFile);
                                            }
                                            else
                                                if (mediaInfo.MediaType == ".pdf")
                                                {
                                                    mediaName = Localization.GetString("GravityGalleryHomePDF.Text", gravityResourceFile);
                                                }
                                }
                                else
                                {
                                    mediaName = HttpUtility.HtmlEncode(mediaInfo.Title);
                                }
                            }

                            // The crumbs are joined as list items in a fixed order: home,
                            // category, gallery, media. The home crumb is always present. The
                            // category and gallery crumbs appear only when their URLs were built,
                            // and the media crumb appears only in the details view. For example, a
                            // list view with both display flags on and a parent category gives
                            // three items.
                            mediaHtml = mediaHtml.Replace("[DISPLAY_BREADCRUMBS]",
                            "<li><a href=\"" + tempHomeUrl + "\">" + currentTab.TabName + "</a></li>" +
                            (tempCategoryUrl.Length > 0 ? "<li><a href=\"" + tempCategoryUrl + "\">" + HttpUtility.HtmlEncode(topGalleryInfo.ParentCategory.Title) + "</a></li>" : "") +
                            (tempGalleryUrl.Length > 0 ? "<li><a href=\"" + tempGalleryUrl + "\">" + HttpUtility.HtmlEncode(topGalleryInfo.Title) + "</a></li>" : "") +
                             (isInDetails ? "<li><a href=\"" + url + "\">" + mediaName + "</a></li>" : "")

                            );
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("[DISPLAY_BREADCRUMBS]", "");
                        }
                        break;

                    case "[BREADCRUMB_PARENS]":
                        if ((mediaHtml.Contains("[BREAD_START]")) && (mediaHtml.Contains("[BREAD_END]")))
                        {
                            // This test is the exact negation of the breadcrumb condition above,
                            // so the BREAD wrapper is removed precisely when no crumbs are
                            // rendered. Its END marker is 11 characters long.
                            if ((isInDetails && !gravitySettings.DetailsDisplayBreadCrumbs) ||
                                (!isInDetails && !gravitySettings.ItemListDisplayBreadCrumbs))
                            {
                                string tempBread = string.Empty;
                                tempBread = mediaHtml.Substring(mediaHtml.IndexOf("[BREAD_START]"));
                                tempBread = tempBread.Substring(0, tempBread.IndexOf("[BREAD_END]") + 11);
                                mediaHtml = mediaHtml.Replace(tempBread, "");
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace("[BREAD_START]", "");
                                mediaHtml = mediaHtml.Replace("[BREAD_END]", "");
                            }
                        }
                        break;

                    case "[ADDGROUP]":
                        // The add-album link needs four things: community mode on, the upload
                        // interface set to Both or User, and a signed-in user (UserID is -1 when
                        // anonymous). Any missing condition erases the token.
                        if (gravitySettings.EnableCommunityMode)
                        {
                            if ((gravitySettings.UserUploadInterface == UserAdminInterface.Both) || (gravitySettings.UserUploadInterface == UserAdminInterface.User))
                            {
                                if (UserID != -1)
                                {
                                    bool allowAdd = true;
                                    // A "/g/" in socialParams marks a group context. The id is the
                                    // text left after removing "/g/", so "/g/15" gives 15. If that
                                    // text does not parse as a number, allowAdd stays true.
                                    if (socialParams.ToLower().Contains("/g/"))
                                    {
                                        string tempgroup = socialParams.ToLower().Replace("/g/", "");
                                        int iGroup = 0;
                                        if (int.TryParse(tempgroup, out iGroup))
                                        {
                                            allowAdd = false;

                                            // When the group id parses, the user must be a member
                                            // of that group. The first table of the returned
                                            // DataSet is scanned for a row whose
                                            // djnews_tbl_security_GroupID equals the id, and the
                                            // scan stops at the first match.
                                            DataSet userGroupsResults = DataAcess.GetnewsSocialSecurityGroupsByUser(PortalID, UserID);
                                            foreach (DataRow dr in userGroupsResults.Tables[0].Rows)
                                            {
                                                if (System.Convert.ToInt32(dr["djnews_tbl_security_GroupID"]) == iGroup)
                                                {
                                                    allowAdd = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Outside a group, only the user whose id matches
                                        // userDNNID, or an admin, may add.
                                        if (UserID == userDNNID)
                                        {
                                            allowAdd = true;
                                        }
                                        else
                                        {
                                            allowAdd = isAdmin; 
                                        }
                                    }
                                    if (allowAdd)
                                    {
                                        String addalbum = Localization.GetString("AddAlbumlabel.Text", gravityResourceFile);
                                        // The link parameters are "mid", the module id, and
                                        // socialParams with "/a/" removed, split on "/" with empty
                                        // pieces dropped. For example, module 412 and "/g/15" give
                                        // "mid/412//g/15", which becomes ["mid","412","g","15"].
                                        string tempUrl = "mid/" + moduleID.ToString() + "/" + socialParams.Replace("/a/", "");
                                        List<string> addGroupParams = new List<string>(tempUrl.Split("/".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
                                        // GetNoSkinUrl builds the address from the tab, the
                                        // module, the "site_URL" key and those parameter pieces.
                                        string url = LanraVex.Modules.LanraVexGallery.Common.General.GetNoSkinUrl(TabId, moduleID, "site_URL", addGroupParams);

                                        mediaHtml = mediaHtml.Replace("[ADDGROUP]",
                                            "<a href=\"" + url + "\" class=\"btnSmall addgroupbutton\"><span> " + addalbum + " </span> </a>"
                                            );
                                    }
                                    else
                                    {
                                        mediaHtml = mediaHtml.Replace("[ADDGROUP]", "");
                                    }
                                }
                                else
                                {
                                    mediaHtml = mediaHtml.Replace("[ADDGROUP]", "");
                                }
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace("[ADDGROUP]", "");
                            }
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("[ADDGROUP]", "");
                        }
                        break;

                    case "[GROUP_ADD_SHOW]":
                        if ((mediaHtml.Contains("[GROUP_ADD_SHOW_END]")) && (mediaHtml.Contains("[GROUP_ADD_SHOW_END]")))
                        {
                            // This block is kept for a signed-in user in community mode with the
                            // User or Both interface who is either the owner matching userDNNID or
                            // an admin. Unlike ADDGROUP, it does no group membership check. In
                            // every other case it is cut through the 20-character
                            // "[GROUP_ADD_SHOW_END]".
                            if (gravitySettings.EnableCommunityMode)
                            {
                                if ((gravitySettings.UserUploadInterface == UserAdminInterface.Both) || (gravitySettings.UserUploadInterface == UserAdminInterface.User))
                                {
                                    if (UserID != -1)
                                    {
                                        if ((UserID == userDNNID) || (isAdmin))
                                        {
                                            mediaHtml = mediaHtml.Replace("[GROUP_ADD_SHOW_END]", "");
                                            mediaHtml = mediaHtml.Replace("[GROUP_ADD_SHOW_START]", "");

                                        }
                                        else
                                        {
                                            string groupAdd = string.Empty;
                                            groupAdd = mediaHtml.Substring(mediaHtml.IndexOf("[GROUP_ADD_SHOW_START]"));
                                            groupAdd = groupAdd.Substring(0, groupAdd.IndexOf("[GROUP_ADD_SHOW_END]") + 20);
                                            mediaHtml = mediaHtml.Replace(groupAdd, "");
                                        }

                                    }
                                    else
                                    {
                                        string groupAdd = string.Empty;
                                        groupAdd = mediaHtml.Substring(mediaHtml.IndexOf("[GROUP_ADD_SHOW_START]"));
                                        groupAdd = groupAdd.Substring(0, groupAdd.IndexOf("[GROUP_ADD_SHOW_END]") + 20);
                                        mediaHtml = mediaHtml.Replace(groupAdd, "");
                                    }
                                }
                                else
                                {
                                    string groupAdd = string.Empty;
                                    groupAdd = mediaHtml.Substring(mediaHtml.IndexOf("[GROUP_ADD_SHOW_START]"));
                                    groupAdd = groupAdd.Substring(0, groupAdd.IndexOf("[GROUP_ADD_SHOW_END]") + 20);
                                    mediaHtml = mediaHtml.Replace(groupAdd, "");
                                }
                            }
                            else
                            {
                                string groupAdd = string.Empty;
                                groupAdd = mediaHtml.Substring(mediaHtml.IndexOf("[GROUP_ADD_SHOW_START]"));
                                groupAdd = groupAdd.Substring(0, groupAdd.IndexOf("[GROUP_ADD_SHOW_END]") + 20);
                                mediaHtml = mediaHtml.Replace(groupAdd, "");
                            }
                        }
                        break;

                    case "[UPLOADNEW]":

                        // The upload link needs all four of these: the media manager enabled,
                        // upload enabled, the user's upload permission, and a signed-in user.
                        if (gravitySettings.UploadEnableMediaManager && gravitySettings.EnableUpload && userPermissions.AllowToUpload && (UserID != -1))
                        {
                            bool allowAdd = true;
                            // The group membership check is the same as in ADDGROUP. Outside a
                            // group, though, there is no owner or admin test, so allowAdd stays
                            // true.
                            if (socialParams.ToLower().Contains("/g/"))
                            {
                                string tempgroup = socialParams.ToLower().Replace("/g/", "");
                                int iGroup = 0;
                                if (int.TryParse(tempgroup, out iGroup))
                                {
                                    allowAdd = false;

                                    DataSet userGroupsResults = DataAcess.GetnewsSocialSecurityGroupsByUser(PortalID, UserID);
                                    foreach (DataRow dr in userGroupsResults.Tables[0].Rows)
                                    {
                                        if (System.Convert.ToInt32(dr["djnews_tbl_security_GroupID"]) == iGroup)
                                        {
                                            allowAdd = true;
                                            break;
                                        }
                                    }
                                }
                            }

                            if (allowAdd)
                            {
                                // It produces the same label, URL construction and button markup
                                // as the ADDGROUP link.
                                String addalbum = Localization.GetString("AddAlbumlabel.Text", gravityResourceFile);
                                string tempUrl = "mid/" + moduleID.ToString() + "/" + socialParams.Replace("/a/", "");
                                List<string> addGroupParams = new List<string>(tempUrl.Split("/".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
                                string url = LanraVex.Modules.LanraVexGallery.Common.General.GetNoSkinUrl(TabId, moduleID, "site_URL", addGroupParams);

                                mediaHtml = mediaHtml.Replace("[UPLOADNEW]",
                                "<a href=\"" + url + "\" class=\"btnSmall addgroupbutton\"><span> " + addalbum + " </span> </a>"
                                );
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace("[UPLOADNEW]", "");
                            }

                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("[UPLOADNEW]", "");
                        }

                        break;

                    case "[UPLOAD_SHOW]":
                        if ((mediaHtml.Contains("[UPLOAD_SHOW_START]")) && (mediaHtml.Contains("[UPLOAD_SHOW_END]")))
                        {
                            // Uses the same four conditions as UPLOADNEW, without its group check.
                            // When they fail, the block is cut through "[UPLOAD_SHOW_END]", which
                            // is 17 characters.
                            if (gravitySettings.UploadEnableMediaManager && gravitySettings.EnableUpload && userPermissions.AllowToUpload && (UserID != -1))
                            {

                                mediaHtml = mediaHtml.Replace("[UPLOAD_SHOW_END]", "");
                                mediaHtml = mediaHtml.Replace("[UPLOAD_SHOW_START]", "");
                            }
                            else
                            {
                                string uploadNew = string.Empty;
                                uploadNew = mediaHtml.Substring(mediaHtml.IndexOf("[UPLOAD_SHOW_START]"));
                                uploadNew = uploadNew.Substring(0, uploadNew.IndexOf("[UPLOAD_SHOW_END]") + 17);
                                mediaHtml = mediaHtml.Replace(uploadNew, "");
                            }
                        }
                        break;
                    case "[ADD_NEW_GALLERY]":
                        if (mediaHtml.Contains("[ADD_NEW_GALLERY]"))
                        {
                            // The create-gallery form requires upload enabled, the user's upload
                            // permission, and gallery creation enabled. It receives the parent
                            // category list, the locale, community mode and the group id.
                            if ((gravitySettings.EnableUpload) && (userPermissions.AllowToUpload) && (gravitySettings.EnableGalleryCreation))
                            {
                                mediaHtml = mediaHtml.Replace("[ADD_NEW_GALLERY]", MediaDataManipulation.GenerateUserCreateGalleryHtml(PortalID, moduleID,
                                    gravitySettings, parentCategoryList, 0, localeCode, gravitySettings.EnableCommunityMode, groupDNNID, gravityResourceFile)
                                    );
                                // The ref flag is only ever set to true here and is never reset. A
                                // caller that passes true in always gets true back.
                                loadHtmlUpload = true;

                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace("[ADD_NEW_GALLERY]", "");
                            }

                        }
                        break;

                    case "[IS_UPLOAD_START]":
                        if ((mediaHtml.Contains("[IS_UPLOAD_START]")) && (mediaHtml.Contains("[IS_UPLOAD_END]")))
                        {
                            // This block depends only on upload being enabled and the user's
                            // upload permission, with no sign-in or media manager check. When it
                            // is cut, the offset 15 is the length of "[IS_UPLOAD_END]".
                            if ((gravitySettings.EnableUpload) && (userPermissions.AllowToUpload))
                            {
                                mediaHtml = mediaHtml.Replace("[IS_UPLOAD_START]", "");
                                mediaHtml = mediaHtml.Replace("[IS_UPLOAD_END]", "");
                            }
                            else
                            {
                                string uploadMode = string.Empty;
                                uploadMode = mediaHtml.Substring(mediaHtml.IndexOf("[IS_UPLOAD_START]"));
                                uploadMode = uploadMode.Substring(0, uploadMode.IndexOf("[IS_UPLOAD_END]") + 15);
                                mediaHtml = mediaHtml.Replace(uploadMode, "");
                            }
                        }
                        break;

                    case "[APPROVE]":
                        if (mediaHtml.Contains("[APPROVE]"))
                        {
                            // The approval markup is generated only when upload is enabled and the
                            // user holds the approve permission. Otherwise the token is erased.
                            if (gravitySettings.EnableUpload && userPermissions.Approve)
                            {
                                string approveHtml = string.Empty;
                                approveHtml = MediaDataManipulation.GenerateUserApproveHtml(PortalID, moduleID, TabId, socialParams, UseFriendlyUrls, gravityResourceFile);
                                mediaHtml = mediaHtml.Replace("[APPROVE]", approveHtml);
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace("[APPROVE]", "");
                            }
                        }
                        break;




                }
            }
            // Any placeholder whose name was not in tokensList is returned exactly as it appeared
            // in the template.
            return mediaHtml;
        }

        #endregion
    }
}
