/*
 * Builds the HTML and script data that a DotNetNuke gallery module sends to the browser.
 * CreateGravityGalleryHtml is the main path: it loads the module's media from the cache or the
 * controller and cuts one page from it. It renders that page through the theme template and
 * GravityTokens, and reports layout, permission and paging state back to the caller through ref
 * parameters. GetCurrentPageQueryStrings packs the request's query string into "key/value|" pairs,
 * and GetCurrentPageURL turns those pairs into a page URL; the Social Media Box item builders use
 * both for back links and share links. PrintSingleComment writes a comment thread recursively,
 * reading each comment's like state from session. The two private helpers join a module's gallery
 * ids with "|" and ask the data layer about reported, unapproved or pending items.
 */
#region using

using System;
using System.Web;
using System.Text;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web.SessionState;
using System.IO;

using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Localization;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Tabs;

using Newtonsoft.Json;

using System.ComponentModel;
using System.Linq.Expressions;
using System.Xml.XPath;
using System.Web.UI;
using System.Drawing;
using System.Xml.Linq;
using DotNetNuke.Common;
using DotNetNuke.Framework;
using DotNetNuke.Services.Social.Notifications;
using DotNetNuke.Web.Client.ClientResourceManagement;
using DotNetNuke.Entities.Controllers;
using DotNetNuke.Security.Permissions;
using DotNetNuke.Security.Roles;
using DotNetNuke.Security;
using DotNetNuke.Web.Client;


#endregion

namespace LanraVex.Modules.LanraVexGallery
{
    // Implement the System.Web.SessionState.IRequiresSessionState interface to access the session state value //
    public class GravityHtmlOutput : System.Web.SessionState.IRequiresSessionState
    {

       

        /// <summary>
        /// Loads the galleries this module shows to the current user, joins their distinct ids with
        /// "|" and asks the data layer whether any of them holds reported or unapproved images. For
        /// example, ids 4, 4 and 9 become "4|9".
        /// </summary>
        private static bool HasReportedOrUnapprovedImages(DotNetNuke.Entities.Portals.PortalSettings psettings, int ModuleId, GravityGallerySettings moduleRecord, DotNetNuke.Entities.Users.UserInfo currentUser, bool isEditor, int maxItems, int numberOfRows)
        {
            // The empty string and the row and item limits are passed straight through, so the
            // galleries checked are the same set the module view would load.
            List<GalleryInfo> galleries = GravityGalleryController.LoadViewGalleriesbyModule(psettings.PortalId, ModuleId, moduleRecord, "", moduleRecord.CategoryDisplayAllGalleries, currentUser.UserID, numberOfRows, maxItems, isEditor);

            // Distinct makes a gallery that appears more than once in the loaded list go into the
            // id list only once.
            List<int> galleryIds = galleries.Select(x => x.GalleryID).Distinct().ToList();
            string galleryList = string.Join("|", galleryIds.Select(x => x.ToString()).ToArray());
            // Keeps the list ending on an id rather than on a separator before it reaches the data
            // layer.
            if(galleryList.EndsWith("|"))
            {
                galleryList = galleryList.Substring(0, galleryList.Length - 1);
            }

            // The result is the data layer's answer for the whole list; when the module has no
            // galleries, the list is an empty string.
            return DataAcess.CheckForReportedOrUnapprovedImagesFromGalleryList(galleryList);
        }

        /// <summary>
        /// Follows the same steps as HasReportedOrUnapprovedImages, but asks whether the module's
        /// galleries hold any comments that are still unapproved.
        /// </summary>
        private static bool HasUnapprovedComments(PortalSettings psettings, int ModuleId, GravityGallerySettings moduleRecord, UserInfo currentUser, bool isEditor, int maxItems, int numberOfRows)
        {
            List<GalleryInfo> galleries = GravityGalleryController.LoadViewGalleriesbyModule(psettings.PortalId, ModuleId, moduleRecord, "", moduleRecord.CategoryDisplayAllGalleries, currentUser.UserID, numberOfRows, maxItems, isEditor);

            // Duplicate gallery ids are dropped so each gallery is checked once.
            List<int> galleryIds = galleries.Select(x => x.GalleryID).Distinct().ToList();
            string galleryList = string.Join("|", galleryIds.Select(x => x.ToString()).ToArray());
            // Keeps the "|"-separated list ending on an id before it reaches the data layer.
            if (galleryList.EndsWith("|"))
            {
                galleryList = galleryList.Substring(0, galleryList.Length - 1);
            }

            // Returns the data layer's answer for the joined gallery list.
            return DataAcess.CheckForUnapprovedCommentsFromGalleryList(galleryList);
        }

        /// <summary>
        /// One page of a module's gallery items as HTML: the media of the requested gallery (the
        /// "galleryid" query value) or of all the module's galleries, cut to the list page size,
        /// each item written through the theme's item template and GravityTokens. The template is
        /// Templates/Themes/&lt;ThemeFolder&gt;/&lt;ItemTemplate&gt; under ModulePath; when it holds
        /// &lt;%GalleryItemsBegine%&gt;...&lt;%GalleryItemsEnd%&gt;, that part is the item and the
        /// text around it the header and footer, which itemsOnly leaves out (as for "load more"
        /// calls). slideShowResponsive gives each item its full picture instead of the list
        /// thumbnail. The HTML comes back in itemsHtml, the page count in totalPages, the number
        /// of items shown so far in loadedItemsCount; the return value lists the page's media ids,
        /// comma-separated. useCache takes the lists through CacheController.
        /// </summary>
        public static string CreateGravityGalleryHtml(HttpResponse Response, HttpRequest Request, PortalSettings portalSettings, SocialMediaBoxController SmbController,
            ref SmbScriptInitOptions smbScriptInitOptions, int TabId, int ModuleId, GravityGallerySettings gravitySettings, GravityGalleryController gravityGalleryController,
            ref UserPremissionClass userPermissions, UserInfo currentUser, string ModulePath, ref bool handleItemsPermission, ref bool mediaDefaultItemsSelected,
            ref LightBoxType lightboxType, ref bool cssMasonaryColumnWidth, ref bool masonaryColumnWidthClass, int epage, bool itemsOnly,
            ref int totalPages, ref int loadedItemsCount, ref string itemsHtml, StringBuilder sbPageingHtml, bool useCache,
            ref bool mediaItemsAdditionalLoadingVisible, ref bool allowVotingWhileVotingIsClosed, bool slideShowResponsive)
        {
            // Superusers and members of the portal's administrator role count as admins. The admin
            // flag feeds the permission lookup, item handling, voting after close and the media
            // queries below.
            bool isAdmin = currentUser.IsSuperUser || currentUser.IsInRole(portalSettings.AdministratorRoleName);
            userPermissions = PermissionsDB.GetPermissions(portalSettings.PortalId, ModuleId, currentUser.UserID, isAdmin);
            // Items can be handled by admins, or by users whose module permissions include
            // Approve.
            handleItemsPermission = isAdmin || userPermissions.Approve;
            allowVotingWhileVotingIsClosed = isAdmin;
            lightboxType = gravitySettings.LightboxType;
            cssMasonaryColumnWidth = gravitySettings.UseMasonryLayout;
            // The CSS column-width flag follows the masonry setting alone, while the column class
            // is also turned off for the responsive slideshow.
            masonaryColumnWidthClass = gravitySettings.UseMasonryLayout && !slideShowResponsive;

            // The caller may pass null. An existing options object keeps its other fields, and
            // only the module id, container id and author flag below are overwritten.
            if (smbScriptInitOptions == null)
            {
                smbScriptInitOptions = new SmbScriptInitOptions();
            }
            smbScriptInitOptions.moduleID = ModuleId;
            // The container id is built from the module id; module 412, for example, gets
            // "gg_items_412".
            smbScriptInitOptions.containerID = "gg_items_" + ModuleId;
            // Anonymous visitors (UserID -1) are asked to give author information.
            smbScriptInitOptions.requireAuthorInfo = currentUser.UserID == -1;

            // Community pages name the user or social group whose media is shown.
            int userDNNID = -1;
            int groupDNNID = -1;
            int egallery = 0;
            // A missing value keeps -1. An unparsable one such as "abc" becomes 0, because
            // int.TryParse writes 0 to its out argument when it fails.
            if (!string.IsNullOrEmpty(Request.QueryString["userid"])) int.TryParse(Request.QueryString["userid"], out userDNNID);
            if (!string.IsNullOrEmpty(Request.QueryString["groupid"])) int.TryParse(Request.QueryString["groupid"], out groupDNNID);
            // A gallery id of 0 (missing or unparsable) selects the all-galleries branches below.
            if (!string.IsNullOrEmpty(Request.QueryString["galleryid"])) int.TryParse(Request.QueryString["galleryid"], out egallery);
            // Clamping the page to at least 1 keeps the Skip offset further down from going
            // negative.
            if (epage < 1)
            {
                epage = 1;
            }

            List<GalleryMedia> media = null;
            // The cache helpers fill media through the ref argument. The uncached branches load
            // directly, and either path picks the single-gallery or the all-galleries query from
            // egallery.
            if (useCache)
            {
                if (egallery > 0)
                {
                    CacheController.GetItemsDisplayLevelDataByGalleryFromCache(portalSettings.PortalId, ModuleId, ref media, gravityGalleryController, gravitySettings, currentUser, epage, groupDNNID, userDNNID, egallery, isAdmin);
                }
                else
                {
                    CacheController.GetItemsDisplayLevelDataByAllGaleriesFromCache(portalSettings.PortalId, ModuleId, ref media, gravityGalleryController, gravitySettings, currentUser, epage, groupDNNID, userDNNID, isAdmin, 0);
                }
            }
            else if (egallery > 0)
            {
                // The flag argument is true only when both the news module id and the news tab id
                // are set.
                media = gravityGalleryController.LoadMediaByModuleAndGalleryID(portalSettings.PortalId, ModuleId, currentUser.UserID, egallery, gravitySettings, gravitySettings.ItemsListNumberOfCommentsToDisplay, (gravitySettings.NewsModuleModuleId != null && gravitySettings.NewsModuleTabId != null), userDNNID, isAdmin);
            }
            else
            {
                media = gravityGalleryController.LoadMediaByModuleID(portalSettings.PortalId, ModuleId, currentUser.UserID, gravitySettings, gravitySettings.CategoryDisplayAllGalleries, gravitySettings.ItemsListNumberOfCommentsToDisplay, (gravitySettings.NewsModuleModuleId != null && gravitySettings.NewsModuleTabId != null), userDNNID, isAdmin, 0);
            }
            // A null result becomes an empty list so the paging arithmetic and the item loop still
            // run.
            if (media == null)
            {
                media = new List<GalleryMedia>();
            }

            // Paging: without pagination every item is on page 1.
            int pageSize = (gravitySettings.IsPaginationEnabled && gravitySettings.NumberOfItemsListItemsPerPage > 0) ? gravitySettings.NumberOfItemsListItemsPerPage : Math.Max(media.Count, 1);
            // With 23 items and 10 per page, Ceiling(2.3) gives 3 pages. An empty list with
            // pagination off uses a page size of 1, which gives 0 pages.
            totalPages = (int)Math.Ceiling(media.Count / (double)pageSize);
            // Page 3 of that example skips 20 items and takes the 3 that remain.
            List<GalleryMedia> pageItems = media.Skip((epage - 1) * pageSize).Take(pageSize).ToList();
            // On page 2 this is Min(20, 23) = 20, so "load more" stays visible. On page 3 it is
            // Min(30, 23) = 23, which equals the count and hides it.
            loadedItemsCount = Math.Min(epage * pageSize, media.Count);
            mediaItemsAdditionalLoadingVisible = loadedItemsCount < media.Count;
            // Default items count as selected only when the first page is rendered.
            mediaDefaultItemsSelected = epage == 1;

            // The packed query string is passed to the paging builder and to every token
            // replacement so that generated links keep the page's other parameters.
            string socialParams = GetCurrentPageQueryStrings(Request);
            // Paging HTML is built here only when the caller passed none and normal (numbered)
            // pagination is on. Otherwise the caller's builder, or null, is passed on to the
            // tokens.
            if (sbPageingHtml == null && gravitySettings.IsPaginationEnabled && gravitySettings.PaginationType == GalleryPaginationType.NormalPagination)
            {
                sbPageingHtml = PagingCreation.CreateListItemPageing(epage, media, gravitySettings, Host.UseFriendlyUrls, TabId, portalSettings.PortalId, ModuleId, egallery, socialParams);
            }

            // The theme's item template, split into header, item and footer.
            string modulePathTrim = ModulePath.TrimEnd('/');
            // MapPath turns the virtual theme path into a disk path, for example ModulePath
            // "/DesktopModules/X/" with theme "Dark" gives
            // ".../Templates/Themes/Dark/<ItemTemplate>". A null result or a missing file makes
            // the method return empty HTML and an empty id list, with the ref outputs above
            // already set.
            string templateFile = System.Web.Hosting.HostingEnvironment.MapPath(modulePathTrim + "/Templates/Themes/" + gravitySettings.ThemeFolder + "/" + gravitySettings.ItemTemplate);
            if (templateFile == null || !File.Exists(templateFile))
            {
                itemsHtml = string.Empty;
                return string.Empty;
            }
            // The template is read from disk on every call.
            string template = File.ReadAllText(templateFile);
            string headerTemplate = string.Empty;
            string itemTemplate = template;
            string footerTemplate = string.Empty;
            // Both markers must be found, with the end marker after the begin marker. Otherwise
            // the whole file is treated as the item template and the header and footer stay empty.
            int itemsBegin = template.IndexOf("<%GalleryItemsBegine%>");
            int itemsEnd = template.IndexOf("<%GalleryItemsEnd%>");
            // For "H<%GalleryItemsBegine%>I<%GalleryItemsEnd%>F", the header is "H", the item is
            // "I" and the footer is "F"; neither marker text is kept.
            if (itemsBegin >= 0 && itemsEnd > itemsBegin)
            {
                headerTemplate = template.Substring(0, itemsBegin);
                itemTemplate = template.Substring(itemsBegin + "<%GalleryItemsBegine%>".Length, itemsEnd - itemsBegin - "<%GalleryItemsBegine%>".Length);
                footerTemplate = template.Substring(itemsEnd + "<%GalleryItemsEnd%>".Length);
            }

            // HttpRequest's indexer searches the query string, form, cookies and server variables
            // for "language". When nothing is found, the portal's default language is used.
            string localCode = !string.IsNullOrEmpty(Request["language"]) ? Request["language"] : portalSettings.DefaultLanguage;
            string gravityResourceFile = modulePathTrim + "/App_LocalResources/GravityGallery.ascx";
            GalleryPortalSettings gps = null;
            // The portal-level gallery settings come from the cache through the ref argument, and
            // their Flowplayer key is passed to every item.
            CacheController.GetGalleryPortalSettingsFromCache(portalSettings.PortalId, ref gps);

            // The item token list holds each GravitySettings token text that the item template contains.
            List<string> itemTokens = new List<string>();
            // Reads the static value of each public field on GravitySettings. String values that
            // start with "[" and appear in the item template are kept once each, so token
            // replacement handles only the tokens the template actually uses.
            foreach (System.Reflection.FieldInfo tokenField in typeof(GravitySettings).GetFields())
            {
                string tokenText = tokenField.GetValue(null) as string;
                if (tokenText != null && tokenText.StartsWith("[") && itemTemplate.Contains(tokenText) && !itemTokens.Contains(tokenText)) itemTokens.Add(tokenText);
            }

            // Token replacement sets these flags by reference when an item needs the player, SWF
            // or audio scripts.
            bool loadFlowPlayer = false;
            bool loadSwfObject = false;
            bool loadAudioJS = false;
            // Item HTML is collected here, and header and footer are added around it afterwards.
            StringBuilder html = new StringBuilder();
            List<string> itemIds = new List<string>();
            foreach (GalleryMedia item in pageItems)
            {
                // In the responsive slideshow, image items show their full file. Every other case
                // asks the controller for a list-size thumbnail, passing the WebP or the normal
                // thumbnail-created flag depending on the WebP setting.
                if (slideShowResponsive && !string.IsNullOrEmpty(item.FileName) && item.MediaType == "img")
                {
                    // ThumbToView is set on the media object itself, so token replacement and any
                    // later use of the item see the chosen picture.
                    item.ThumbToView = item.FileName;
                }
                else
                {
                    item.ThumbToView = gravityGalleryController.GetGravityThumbnail(ModuleId, item.PictureID, gravitySettings.EnableWebpImages ? item.WebpThumbCreated : item.ThumbCreated,
                        item.FileName, item.ThumbUrl, item.MediaType, gravitySettings.Resizing, gravitySettings.ItemsListThumbnailWidth, gravitySettings.ItemsListThumbnailHeight,
                        portalSettings, portalSettings.HomeDirectory, portalSettings.HomeDirectoryMapPath, gravitySettings.EnableWebpImages, gravitySettings.WebpImageQuality);
                }

                // Items are rendered in page order, each through the same item template and
                // scanned token list.
                html.Append(GravityTokens.ReplaceItemTokens(itemTemplate, item, itemTokens, gravitySettings, false, ref loadFlowPlayer, ref loadSwfObject, ref loadAudioJS,
                    userPermissions, sbPageingHtml, TabId, localCode, string.Empty, portalSettings, Request, socialParams, lightboxType, isAdmin, currentUser.UserID,
                    userDNNID, groupDNNID, gps, gps.FlowplayerKey, gravityResourceFile, currentUser));
                // Ids are collected in the same order as their HTML.
                itemIds.Add(item.PictureID.ToString());
            }

            // Header and footer are added only for a full render; item-only calls such as "load
            // more" return just the items.
            if (!itemsOnly)
            {
                bool loadHtmlUpload = false;
                // Gallery details are loaded only when a specific gallery was requested. Otherwise
                // null is passed, with the matching flag false.
                GalleryInfo topGalleryInfo = egallery > 0 ? gravityGalleryController.LoadGalleryInfoByGalleryID(portalSettings.PortalId, egallery, false) : null;
                List<string> headerTokens = new List<string>();
                // Header and footer are scanned into one shared token list, so both replacement
                // calls receive the tokens found in either part.
                SocialMediaStreamTokens.ScanTemplateForGalleryTokens(headerTemplate, ref headerTokens);
                SocialMediaStreamTokens.ScanTemplateForGalleryTokens(footerTemplate, ref headerTokens);
                // When neither part holds a gallery token, the header and footer are used as
                // literal text.
                if (headerTokens.Count > 0)
                {
                    headerTemplate = GravityTokens.ReplaceItemHeaderFooterTokens(headerTemplate, headerTokens, topGalleryInfo != null, topGalleryInfo, Host.UseFriendlyUrls, ModuleId, TabId, portalSettings.PortalId,
                        sbPageingHtml, gravitySettings, false, null, socialParams, userPermissions, currentUser.UserID, userDNNID, ref loadHtmlUpload, string.Empty, localCode, false,
                        new List<CategoryInfo>(), isAdmin, groupDNNID, gravityResourceFile, null);
                    footerTemplate = GravityTokens.ReplaceItemHeaderFooterTokens(footerTemplate, headerTokens, topGalleryInfo != null, topGalleryInfo, Host.UseFriendlyUrls, ModuleId, TabId, portalSettings.PortalId,
                        sbPageingHtml, gravitySettings, false, null, socialParams, userPermissions, currentUser.UserID, userDNNID, ref loadHtmlUpload, string.Empty, localCode, false,
                        new List<CategoryInfo>(), isAdmin, groupDNNID, gravityResourceFile, null);
                }
                // The header goes in front of the items already built, and the footer goes after
                // them.
                html.Insert(0, headerTemplate);
                html.Append(footerTemplate);
            }

            itemsHtml = html.ToString();
            // Returns the page's media ids joined with commas, for example "17,18,21", or an empty
            // string for an empty page.
            return string.Join(",", itemIds);
        }

        /// <summary>
        /// Gets additional queryStrings from current Request (page)
        /// </summary>
        /// <param name="Request">Current Request (page)</param>
        public static string GetCurrentPageQueryStrings(HttpRequest Request)
        {
            // Each accepted pair adds "key/value|". For "?galleryid=5&TabId=7&foo=bar" the result
            // is "galleryid/5|foo/bar|", keeping the trailing separator.
            string CurrentPageQueryStrings = "";
            foreach (string key in Request.QueryString.Keys)
            {
                // A value given without a name in the query string has a null key and is skipped.
                if (key != null)
                {
                    // Both the key and its value must pass StringHelpers.IsXSSAttack; a pair that
                    // fails either check is left out.
                    if (!StringHelpers.IsXSSAttack(key))
                    {
                        // The comparison is case-insensitive through ToLowerInvariant. These five
                        // keys are never carried over, so the URLs built from this string do not
                        // repeat them.
                        if (key.ToLowerInvariant() != "tabid" && key.ToLowerInvariant() != "moduleid" &&
                            key.ToLowerInvariant() != "reset" && key.ToLowerInvariant() != "cv" && key.ToLowerInvariant() != "locale")
                        {
                            string currentParam = Request.QueryString[key];
                            if (!StringHelpers.IsXSSAttack(currentParam))
                            {
                                // The trailing "|" after every pair is relied on by
                                // GetCurrentPageURL, whose friendly-URL branch removes the last
                                // character.
                                CurrentPageQueryStrings = CurrentPageQueryStrings + key + "/" + currentParam + "|";
                            }
                        }
                    }
                }
            }
            // The result is empty when no parameter qualifies.
            return CurrentPageQueryStrings;
        }

        /// <summary>
        /// Gets URL of the current site page (with or without friendly URLs - depends
        /// if UseFriendlyUrls = true/false)
        /// </summary>
        /// <param name="mediaURL">Dynamic part of the URL (queryString) </param>
        /// <param name="outQueryStrings">Additional query strings</param>
        /// <param name="UseFriendlyUrls">Determines if friendly URLs are used</param>
        /// <param name="PortalId">Current portal ID</param>
        /// <param name="TabId">Current page id</param>
        public static string GetCurrentPageURL(string mediaURL, string outQueryStrings, bool UseFriendlyUrls, int PortalId, int TabId)
        {
            // The friendly branch builds a "~/tabid/..." path for the DNN friendly URL provider,
            // and the other branch uses NavigateURL.
            if (UseFriendlyUrls == true)
            {
                if (!string.IsNullOrEmpty(mediaURL))
                {
                    // Continuing the example, "galleryid/5|foo/bar|" loses its last "|" and gets a
                    // leading "&", giving "&galleryid/5|foo/bar".
                    mediaURL = "&" + mediaURL.Remove(mediaURL.Length - 1); // Remove the trailing separator

                    // The remaining separators become "&", giving "&galleryid/5&foo/bar".
                    mediaURL = mediaURL.Replace("|", "&");
                }

                // The tab is looked up by id and portal, and the provider receives, for tab 7,
                // "~/tabid/7&galleryid/5&foo/bar".
                mediaURL = DotNetNuke.Services.Url.FriendlyUrl.FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(TabId, PortalId, false), "~/tabid/" + TabId.ToString() + mediaURL); //Create friendly URL from URLs (mediaURL)
            }
            else
            {
                // RemoveEmptyEntries drops the empty piece after the trailing "|", so NavigateURL
                // receives "galleryid/5" and "foo/bar" as extra parameters.
                string[] strlist = mediaURL.Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                // NavigateURL builds the standard DNN link for the tab with those pieces added.
                mediaURL = DotNetNuke.Common.Globals.NavigateURL(TabId, "", strlist);
            }

            // Add additional query strings (previous, if needed)
            if (mediaURL.Contains("?"))
            {
                // A URL that already has a query gets the extra parameters after "&"; callers
                // pass, for example, "mid=412&pid=90".
                mediaURL = mediaURL + "&" + outQueryStrings;
            }
            else
            {
                // A URL without a query starts one with "?", for example "...?mid=412&pid=90".
                mediaURL = mediaURL + "?" + outQueryStrings;
            }

            // Return result
            return mediaURL;
        }

        #region GenerateSMBItemData

        /// <summary>
        /// Generates data for Social Media Box for close up item view.
        /// </summary>
        /// <param name="gravitySettings">Main gallery settings</param>
        /// <param name="CurrentPageQueryStrings">Additional query strings</param>
        /// <param name="SMBControler">SMB controller</param>
        /// <param name="itemInitOptions">SMB item</param>
        /// <param name="mediaCounter">Position inside SMB itenms array</param>
        /// <param name="mediaToDisplay">Current Media object</param>
        /// <param name="UseFriendlyUrls">Enbled FriendlyUrl</param>
        /// <param name="PortalId">Current PortalId</param>
        /// <param name="TabId">Current TabId</param>
        /// <param name="ModuleId">Current ModuleId</param>
        /// <param name="loadFlwPlayer5">Output parameeter which determin if wee need to load Flawplayer5</param>
        /// <param name="loadAudioJS">Output parameeter which determin if wee need to load SoundJs and AudioJs</param>
        /// <param name="smbModuleSettings">SMB settings</param>
        /// <param name="socialParams">SEO Friendly parameters combines with media</param>
        /// <returns>Single js array item string data</returns>
        public static string GenerateSMBItemData(GravityGallerySettings gravitySettings, string CurrentPageQueryStrings, SocialMediaBoxController SMBControler, SmbItemInitOptions itemInitOptions, int mediaCounter, GalleryMedia mediaToDisplay, bool UseFriendlyUrls, int PortalId, int TabId, int ModuleId, ref bool loadFlwPlayer5, ref bool loadAudioJS, SmbSettings smbModuleSettings, string socialParams, bool isPortfolio)
        {

            // Identity, uploader, position in the item array, thumbnail and gallery are copied for
            // every media type.
            itemInitOptions.mediaID = mediaToDisplay.PictureID;
            itemInitOptions.userIDUploader = mediaToDisplay.UploaderUserID;
            itemInitOptions.mediaPosition = mediaCounter;
            itemInitOptions.thumbnailPath = mediaToDisplay.ThumbToView;
            itemInitOptions.galleryId = mediaToDisplay.GalleryID;

            // Title, description and upload date are filled only when the main Social Media Box
            // settings show them.
            if (SMBControler.smbMainSettings.ShowTitle)
            {
                itemInitOptions.title = mediaToDisplay.Title;
            }
            if (SMBControler.smbMainSettings.ShowDescription)
            {
                itemInitOptions.description = mediaToDisplay.Description;
            }
            if (SMBControler.smbMainSettings.ShowUploaderInfo)
            {
                itemInitOptions.DateUploaded = mediaToDisplay.DateUploaded;
            }

            // The type is matched against "Image", "Video", "Audio" and the embedded-video
            // constant. Any other type leaves type and resource unset, but still gets the rating
            // and back URL below.
            if (mediaToDisplay.MediaType == "Image")
            {
                // A download URL needs both the download permission and the module's show-download
                // setting.
                if (SMBControler.smbPermissions.AllowToDownload)
                {
                    if (smbModuleSettings.ShowDownloadLink)
                    {
                        itemInitOptions.downloadUrl = mediaToDisplay.DownloadUrl;
                    }
                }
                itemInitOptions.itemResource = mediaToDisplay.FileName;

                itemInitOptions.type = "image";
            }
            else
                if (mediaToDisplay.MediaType == "Video")
                {
                    itemInitOptions.type = "video";
                    itemInitOptions.videoType = "Video";

                    string embedCode = mediaToDisplay.FileName;
                    string mWidth = "";
                    string mHeight = "";

                    // A file video whose string carries both sizes in a query is split apart.
                    // "clip.mp4?width=640&height=360" gives width "640", height "360" and resource
                    // "clip.mp4". Width must be followed by "&", and height takes all text after
                    // "height=".
                    if (embedCode.Contains("?") && embedCode.Contains("width=") && embedCode.Contains("height="))
                    {
                        mWidth = embedCode.Substring(embedCode.IndexOf("width=") + 6);
                        mWidth = mWidth.Substring(0, mWidth.IndexOf('&'));

                        mHeight = embedCode.Substring(embedCode.IndexOf("height=") + 7);

                        embedCode = embedCode.Substring(0, embedCode.IndexOf('?'));
                    }

                    itemInitOptions.mWidth = mWidth;
                    itemInitOptions.mHeight = mHeight;
                    itemInitOptions.itemResource = embedCode;

                    // File videos need Flowplayer 5, so the caller is told to load it.
                    loadFlwPlayer5 = true;
                }
                else
                    if (mediaToDisplay.MediaType == MediaDataManipulation.EmbeddedVideoType)
                    {
                        // A fresh VideoIDSize is used as is when the provider in Info is not
                        // recognised, so the size and id then come from its defaults.
                        VideoIDSize videoParams = new VideoIDSize();
                        if (mediaToDisplay.Info == "YouTube")
                        {
                            itemInitOptions.videoType = "YouTube";
                            videoParams = StringHelpers.GetYouTubeCode(mediaToDisplay.FileName);
                        }
                        else if (mediaToDisplay.Info == "Vimeo")
                        {
                            itemInitOptions.videoType = "vimeo";
                            videoParams = StringHelpers.GetVimeoCode(mediaToDisplay.FileName);
                        }
                        else if (mediaToDisplay.Info.StartsWith("Wistia"))
                        {
                            itemInitOptions.videoType = "Wistia";
                            videoParams = StringHelpers.GetWistiaCode(mediaToDisplay.FileName);
                        }
                        else
                        {
                            itemInitOptions.videoType = "Video";
                        }

                        itemInitOptions.mWidth = videoParams.videoWidth;
                        itemInitOptions.mHeight = videoParams.videoHeight;
                        itemInitOptions.itemResource = videoParams.videoID;

                        itemInitOptions.type = "video";
                    }
                    else
                        if (mediaToDisplay.MediaType == "Audio")
                        {
                            itemInitOptions.itemResource = mediaToDisplay.FileName;
                            itemInitOptions.type = "audio";

                            // Audio items set the flag that tells the caller to load the audio
                            // scripts.
                            loadAudioJS = true;
                        }

            // The invariant culture keeps the decimal point fixed, so 4.5 is written as "4.5" and
            // not "4,5" on portals with other cultures.
            itemInitOptions.ratingValue = mediaToDisplay.RatingValue.ToString(System.Globalization.CultureInfo.InvariantCulture);

            // A journal id is passed only in community mode and only for media that has one.
            if(gravitySettings.EnableCommunityMode && mediaToDisplay.JournalId != null)
            {
                itemInitOptions.journaID = Convert.ToInt32(mediaToDisplay.JournalId);
            }

            // Portfolio items link to their single-media URL. Others link back to this page with
            // mid and pid and an anchor such as "#gg412_90".
            if (isPortfolio)
            {
                itemInitOptions.mediaBackURL = MediaDataManipulation.CreateSingleMediaURL(PortalId, TabId, ModuleId,
                    mediaToDisplay.PictureID.ToString(), socialParams, "", false);
            }
            else
            {
                itemInitOptions.mediaBackURL = GetCurrentPageURL(CurrentPageQueryStrings, "mid=" + ModuleId.ToString() + "&pid=" + mediaToDisplay.PictureID.ToString(), UseFriendlyUrls, PortalId, TabId) +
                    "#gg" + ModuleId.ToString() + "_" + mediaToDisplay.PictureID.ToString();
            }

            // The journal module id is always sent as 0.
            itemInitOptions.journalModuleId = 0;

            // Return item output
            return SMBControler.GenerateItemScript(itemInitOptions);
        }
        #endregion

        #region  GenerateLightItem

        /// <summary>
        /// Generates data item for SMB Light view object
        /// </summary>
        /// <param name="currentItem">Media which you want to add to the SMB</param>
        /// <param name="smbLightSettings">Current SMB settings</param>
        /// <param name="currentPageQueryStrings">Current page query strings</param>
        /// <param name="useFriendlyUrls">Determin if should we create FriendlyURL or classical</param>
        /// <param name="portalId">Current portalId</param>
        /// <param name="tabId">Current tab id</param>
        /// <param name="advancedShowDescription">Determins if should we pass title or description to the SMB item (used only if we dont have title)</param>
        /// <returns>SMB Light item</returns>
        public static LanraVex.Modules.LanraVexGallery.SocialMediaBox.Light.Item GenerateSmbLightItem(GalleryMedia currentItem, SmbLiteSettings smbLightSettings, string currentPageQueryStrings, bool useFriendlyUrls,
            int portalId, int tabId, int moduleId, bool advancedShowDescription = false)
        {
            // The script-loading flags are discarded, and the social URL is always a page URL
            // here, because socialParams is empty and isPortfolio is false.
            bool isLoadAudioJs = false;
            bool isLoadFlwPlayer5 = false;
            return GenerateSmbLightItem(currentItem, smbLightSettings, currentPageQueryStrings, useFriendlyUrls, portalId, tabId, moduleId, ref isLoadAudioJs, ref isLoadFlwPlayer5, "", false, advancedShowDescription);
        }

        /// <summary>
        /// Generates data item for SMB Light view object
        /// </summary>
        /// <param name="currentItem">Media which you want to add to the SMB</param>
        /// <param name="smbLightSettings">Current SMB settings</param>
        /// <param name="currentPageQueryStrings">Current page query strings</param>
        /// <param name="useFriendlyUrls">Determin if should we create FriendlyURL or classical</param>
        /// <param name="portalId">Current portalId</param>
        /// <param name="tabId">Current tab id</param>
        /// <param name="loadFlwPlayer5">Output parameter which give us information if flowplayer 5 should be loaded</param>
        /// <param name="loadAudioJS">Output parameter which give us information if Audio JS should be loaded</param>
        /// <param name="socialParams">SEO params which should be added to sm item (apply http://localhost/socialurls/0 -> http://localhost/{seoparams}/c/0 for portfolio)</param>
        /// <param name="advancedShowDescription">Determins if should we pass title or description to the SMB item (used only if we dont have title)</param>
        /// <returns>SMB Light item</returns>
        public static LanraVex.Modules.LanraVexGallery.SocialMediaBox.Light.Item GenerateSmbLightItem(GalleryMedia currentItem, SmbLiteSettings smbLightSettings, string currentPageQueryStrings, bool useFriendlyUrls,
            int portalId, int tabId, int moduleId,ref bool loadFlwPlayer5, ref bool loadAudioJS, string socialParams, bool isPortfolio, bool advancedShowDescription)
        {
            // Gallery and media ids are stored as strings on the light item.
            var smbElement = new LanraVex.Modules.LanraVexGallery.SocialMediaBox.Light.Item();
            smbElement.galleryId = currentItem.GalleryID.ToString();
            smbElement.id = currentItem.PictureID.ToString();
            // The title is set only when the settings show titles and the media has one.
            if (smbLightSettings.ShowTitle && !string.IsNullOrEmpty(currentItem.Title))
                smbElement.title = currentItem.Title;
            // With advancedShowDescription set, the description is added even when titles are
            // hidden. Title "Sunset" and description "Beach" give "Sunset - Beach", and a missing
            // title gives just "Beach".
            if (advancedShowDescription && !string.IsNullOrEmpty(currentItem.Description))
            {
                if (string.IsNullOrEmpty(smbElement.title))
                    smbElement.title = currentItem.Description;
                else
                    smbElement.title +=" - "+ currentItem.Description;
            }
            if (isPortfolio)
            {
                // Portfolio items get their single-media URL built from moduleId and socialParams.
                smbElement.socialUrl = MediaDataManipulation.CreateSingleMediaURL(portalId, tabId, moduleId, currentItem.PictureID.ToString(), socialParams, "", false);
            }
            else
            {
                // Other items link back to this page. Here the mid value and anchor use
                // smbLightSettings.ModuleID, for example "...mid=412&pid=90#gg412_90".
                smbElement.socialUrl = GetCurrentPageURL(currentPageQueryStrings, "mid=" + smbLightSettings.ModuleID.ToString() + "&pid=" + smbElement.id, useFriendlyUrls, portalId, tabId) +
                    "#gg" + smbLightSettings.ModuleID.ToString() + "_" + smbElement.id;
            }

            // Only the four known media types produce an item. Any other type, or an embedded
            // video without an id, returns null, so callers must skip null items.
            switch (currentItem.MediaType)
            {
                case MediaDataManipulation.ImageType:
                    smbElement.type = "image";
                    smbElement.src = currentItem.FileName;
                    if (string.IsNullOrEmpty(currentItem.Title))
                    {
                        // Without a title, the alt text is the file name without its extension;
                        // "photos/sunset.jpg" gives "sunset".
                        smbElement.altTag = Path.GetFileNameWithoutExtension(Path.GetFileName(currentItem.FileName));       
                    }
                    else
                    {
                        smbElement.altTag = currentItem.Title;
                    }
                    break;

                case MediaDataManipulation.AudioType:
                    // Audio items tell the caller to load the audio scripts.
                    loadAudioJS = true;
                    smbElement.type = "audio";
                    smbElement.src = currentItem.FileName;

                    break;

                case MediaDataManipulation.VideoType:
                    loadFlwPlayer5 = true;
                    smbElement.type = "video";
                    smbElement.source = "Video";
                    smbElement.src = currentItem.FileName;
                    // Any query text is cut from the video source, so "clip.mp4?width=640" becomes
                    // "clip.mp4".
                    if (smbElement.src.Contains("?"))
                        smbElement.src = smbElement.src.Substring(0, smbElement.src.IndexOf("?"));

                    // The size comes from ShortEmbedUrl when setFlowplayerDimensions succeeds, and
                    // otherwise falls back to 480 by 360.
                    if (!smbElement.setFlowplayerDimensions(currentItem.ShortEmbedUrl))
                    {
                        smbElement.width = 480;
                        smbElement.height = 360;
                    }
                    
                    break;

                case MediaDataManipulation.EmbeddedVideoType:
                    smbElement.type = "video";
                    // The provider comes from Info, and the video id is taken from ShortEmbedUrl
                    // for that provider.
                    smbElement.source = StringHelpers.GetEmbedVideoSource(currentItem.Info);
                    smbElement.videoId = StringHelpers.VideoIdFromUrl(smbElement.source, currentItem.ShortEmbedUrl);
                    if (string.IsNullOrEmpty(smbElement.videoId))
                        return null;

                    // Embedded video size is read from FileName, with the same 480 by 360
                    // fallback.
                    if (!smbElement.setEmbeddedVideoDimensions(currentItem.FileName))
                    {
                        smbElement.width = 480;
                        smbElement.height = 360;
                    }
                    break;

                default:
                    return null;
            }

            return smbElement;
        }

        /// <summary>
        /// Generates data item for SMB Light view object in frame of Community mode scope.
        /// </summary>
        /// <param name="currentItem">Media which you want to add to the SMB</param>
        /// <param name="smbLightSettings">Current SMB settings</param>
        /// <param name="currentPageQueryStrings">Current page query strings</param>
        /// <param name="useFriendlyUrls">Determin if should we create FriendlyURL or classical</param>
        /// <param name="portalId">Current portalId</param>
        /// <param name="tabId">Current tab id</param>
        /// <param name="userPermissions">List of modules user permissions</param>
        /// <param name="moduleClientRoot">URL location of module backend</param>
        /// <param name="moduleId">Current module id</param>
        /// <param name="locale">Locale name</param>
        /// <param name="communityModeEnabled">Define if Community mode is enabled or not</param>
        /// <param name="loadFlwPlayer5">Output parameter which give us information if flowplayer 5 should be loaded</param>
        /// <param name="loadAudioJS">Output parameter which give us information if Audio JS should be loaded</param>
        /// <param name="socialParams">SEO params which should be added to sm item (apply http://localhost/socialurls/0 -> http://localhost/{seoparams}/c/0 for portfolio)</param>
        /// <returns>SMB Light item</returns>
        public static LanraVex.Modules.LanraVexGallery.SocialMediaBox.Light.Item GenerateSmbLightItem(GalleryMedia currentItem, SmbLiteSettings smbLightSettings,
            string currentPageQueryStrings, bool useFriendlyUrls, int portalId, int tabId, UserPremissionClass userPermissions,
            string moduleClientRoot, int moduleId, string locale, bool communityModeEnabled, ref bool loadFlwPlayer5, ref bool loadAudioJS, string socialParams, bool isPortfolio, bool advancedShowDescription)
        {
            // Builds the base item through the overload above, with empty social params. This
            // overload then adds comment, like and journal data on top.
            var smbElement = GenerateSmbLightItem(currentItem, smbLightSettings, currentPageQueryStrings, useFriendlyUrls,
                portalId, tabId, moduleId,ref loadFlwPlayer5, ref loadAudioJS, "", isPortfolio, advancedShowDescription);
            // A media type with no light item stays null here too.
            if (smbElement == null)
                return null;

            // Community data is used only when community mode is on and the item has a journal id.
            // This choice decides which comment and like counters are shown.
            bool communityModeItemActive = communityModeEnabled && currentItem.JournalId != null ? true : false;

            // Comment data is added only for users allowed to see comments.
            if (userPermissions.ShowComments)
            {
                smbElement.comments.count = communityModeItemActive ? currentItem.NumberOfJournalComments : currentItem.NumberOfComments;
                // For root "/DesktopModules/G/", portal 0, module 412, locale "en-US", media 90
                // and tab 7, this gives
                // "/DesktopModules/G/Dal2.aspx?mid=0|412&locale=en-US&md=i|90&cv=52|3|13&tid=7&r="
                // followed by the URL-encoded social URL. Journal items use "&md=jm|<journal
                // id>|j" instead.
                smbElement.comments.backend = moduleClientRoot + "Dal2.aspx?mid=" + portalId + "|" + moduleId +
                    ((string.IsNullOrEmpty(locale) == true) ? "" : "&locale=" + locale) +
                (communityModeItemActive == true ? "&md=jm|" + currentItem.JournalId + "|j" : "&md=i|" + currentItem.PictureID) + "&cv=52|3|13&tid=" + tabId + "&r=" + HttpUtility.UrlEncode(smbElement.socialUrl);
            }

            // Like state is added only for users allowed to like, taken from the journal or from
            // the item counters.
            if (userPermissions.AllowToLike)
            {
                if (communityModeItemActive)
                {
                    smbElement.likes.likedByUser = currentItem.LikedByThisUserInJournal;
                    smbElement.likes.numOfLikes = currentItem.NumberOfJournalLikes;
                }
                else
                {
                    smbElement.likes.likedByUser = currentItem.LikedByThisUser;
                    smbElement.likes.numOfLikes = currentItem.NumberOfLikes;
                }
            }

            // The journal id is sent only when the community counters were used.
            if (communityModeItemActive)
            {
                smbElement.journalId = currentItem.JournalId;
            }

            return smbElement;
        }

        #endregion


        #region PrintSingleComment

        /// <summary>
        /// Writes each comment in parentComments and then, recursively, its replies, which are
        /// found by matching ParentCommentID against allComments. The first call passes the
        /// top-level comments, and each deeper call passes one comment's replies.
        /// </summary>
        static private void PrintSingleComment(ref StringBuilder htmlDescription, PortalSettings psettings, int ModuleId, GravityGallerySettings moduleRecord, UserPremissionClass userPermissions, UserInfo currentUser, List<string> cookValuesList, GravityGalleryCommentsTemplate gravityComments, GalleryMedia mediaItem, List<MediaComment> allComments, List<MediaComment> parentComments, string RequestLocale, string https, GalleryPortalSettings portalSettings)
        {
            foreach (MediaComment childComment in parentComments)
            {
                // The session entry "com"+id holds this user's vote on the comment. "l" shows a
                // liked marker, "d" a disliked marker, and the default "e" shows none. The class
                // implements IRequiresSessionState so that Session is available here.
                Object likeOps = HttpContext.Current.Session["com" + childComment.CommentID];
                string likeOp = "e";

                if (likeOps != null)
                {
                    likeOp = likeOps.ToString();
                }

                // The comment's replies are collected from the full list; an empty result means
                // the comment is written as a leaf.
                var childElements = allComments.Where(s => s.ParentCommentID == childComment.CommentID).ToList();
                if (childElements.Count == 0)
                {
                    // A deleted or unapproved comment without replies is left out entirely.
                    if (!childComment.IsDeleted && childComment.Approved)
                    {
                        // The comment text is HTML-encoded, and the report link gets "disabled"
                        // when the comment belongs to the current user.
                        htmlDescription.Append("<div id=\"gg_commentCell" + childComment.CommentID +
                        "\" class=\"gg_commentCellStyle\"><div class=\"gg_singleComment\"><a alt=\"block\" class=\"gg_reportBlock" + ((childComment.UserID == currentUser.UserID) ? " disabled" : "") +
                        "\"></a><div class=\"gg_comment\" id=\"gg_commentId" + childComment.CommentID +
                        "\">" + HttpUtility.HtmlEncode(childComment.RawComment) +
                        "</div><div class=\"gg_commentButtons\"><a alt=\"like\" class=\"gg_commentLike\">" + childComment.GoodVotes +
                        "</a><a alt=\"dislike\" class=\"gg_commentDislike\">" + childComment.BadVotes +
                        "</a></div>" + ((likeOp == "l") ? "<span class=\"gg_liked\"></span>" : (likeOp == "d") ? "<span class=\"gg_disliked\"></span>" : "") +
                        "<div class=\"gg_authorDetails\">" +
                        GravityTokens.ReplaceSingleCommentTokens(gravityComments.SingleCommentInList, cookValuesList, moduleRecord, childComment, psettings.PortalId, ModuleId, mediaItem.PictureID, userPermissions, mediaItem.UploaderUserID, psettings, RequestLocale, portalSettings) +
                        "</div></div>" +
                        "</div>");
                    }
                }
                else
                {
                    // A deleted or unapproved comment with replies is still written as a
                    // placeholder, so its replies keep their place in the thread.
                    if (childComment.IsDeleted || !childComment.Approved)
                    {
                        MediaComment replaceChildComment = childComment;

                        // Author fields and votes are overwritten before token replacement, so the
                        // placeholder shows an anonymous author and zero votes.
                        replaceChildComment.AuthorName = "Anonymous";
                        replaceChildComment.AuthorEmail = "Anonymous";
                        replaceChildComment.IsAuthorRegistrated = false;
                        replaceChildComment.UserID = null;
                        replaceChildComment.BadVotes = 0;
                        replaceChildComment.GoodVotes = 0;

                        if (childComment.IsDeleted)
                        {
                            // In this branch RawComment holds placeholder markup and is appended
                            // without encoding, unlike the normal branch; FormatedComment holds
                            // the matching closing tags.
                            replaceChildComment.RawComment = "<div class=\"gg_deletedComment\"><div class=\"gg_deletedText\"></div><div class=\"gg_authorDeletedDetails\">";

                            replaceChildComment.FormatedComment = "</div></div>";
                        }
                        else
                            if (childComment.Approved == false)
                            {
                                replaceChildComment.RawComment = "<div class=\"gg_deletedComment gg_unapprovedComment\"><div class=\"gg_deletedText\"></div><div class=\"gg_authorDeletedDetails\">";

                                replaceChildComment.FormatedComment = "</div></div>";
                            }

                        htmlDescription.Append("<div id=\"gg_commentCell" + childComment.CommentID +
                            "\" class=\"gg_commentCellStyle\"><div class=\"gg_singleComment" +
                            "\">" + replaceChildComment.RawComment +
                            "<div class=\"gg_authorDetails\">" +
                            GravityTokens.ReplaceSingleCommentTokens(gravityComments.SingleCommentInList, cookValuesList, moduleRecord, replaceChildComment, psettings.PortalId, ModuleId, mediaItem.PictureID, userPermissions, mediaItem.UploaderUserID, psettings, RequestLocale, portalSettings) +
                            "</div></div><div class=\"gg_commentReplies\">");
                    }
                    else
                    {
                        // A visible comment with replies gets the gg_hasReplies class and opens a
                        // gg_commentReplies container.
                        htmlDescription.Append("<div id=\"gg_commentCell" + childComment.CommentID +
                        "\" class=\"gg_commentCellStyle gg_hasReplies\"><div class=\"gg_singleComment\"><a alt=\"block\" class=\"gg_reportBlock" + ((childComment.UserID == currentUser.UserID) ? " disabled" : "") +
                        "\"></a><div class=\"gg_comment\" id=\"gg_commentId" + childComment.CommentID +
                        "\">" + HttpUtility.HtmlEncode(childComment.RawComment) +
                        "</div><div class=\"gg_commentButtons\"><a alt=\"like\" class=\"gg_commentLike\">" + childComment.GoodVotes +
                        "</a><a alt=\"dislike\" class=\"gg_commentDislike\">" + childComment.BadVotes +
                        "</a></div>" + ((likeOp == "l") ? "<span class=\"gg_liked\"></span>" : (likeOp == "d") ? "<span class=\"gg_disliked\"></span>" : "") +
                        "<div class=\"gg_authorDetails\">" +
                        GravityTokens.ReplaceSingleCommentTokens(gravityComments.SingleCommentInList, cookValuesList, moduleRecord, childComment, psettings.PortalId, ModuleId, mediaItem.PictureID, userPermissions, mediaItem.UploaderUserID, psettings, RequestLocale, portalSettings) +
                        "</div></div><div class=\"gg_commentReplies\">");
                    }

                    // The replies are written inside the open container by the same method, so
                    // nesting in the HTML follows nesting in the data.
                    PrintSingleComment(ref htmlDescription, psettings, ModuleId, moduleRecord, userPermissions, currentUser, cookValuesList, gravityComments, mediaItem, allComments, childElements, RequestLocale, https, portalSettings);
                    // Closes the replies container and the comment cell opened before the
                    // recursion.
                    htmlDescription.Append("</div></div>");
                }
            }
        }

        #endregion
    }
}
