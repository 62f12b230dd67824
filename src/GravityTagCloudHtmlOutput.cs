/*
 * Renders a tag cloud as HTML. The main method picks the thread culture and a localized template
 * folder from the portal's locales and the request's locale value. It then reads a theme template
 * file, cuts three sections out of it between marker tokens, and loads the module's tags, from
 * DataCache when caching is on. Each tag gets a link to the widget target tab, and the sections
 * and per-tag HTML are joined into one string. Two helpers collect the current query string
 * without reserved names and build a page URL from it.
 */
using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security;
using DotNetNuke.Security.Permissions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Url.FriendlyUrl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Threading;
using System.Globalization;
using System.IO;
using System.Web.Hosting;
using DotNetNuke.Common;
using LanraVex.Modules.LanraVexGallery.Models;
using System.Web.SessionState;

namespace LanraVex.Modules.LanraVexGallery
{
/// <summary>
///  Class to contain Tag Cloud HTML Output
/// </summary>
public class GravityTagCloudHtmlOutput : IRequiresSessionState
{
    /// <summary>
    /// Walks QueryString.Keys in order and appends "key=value&amp;" for each key that passes three
    /// checks: it is not null, it is not tagid, locale, authorid, itempage or language in any
    /// letter case, and StringHelpers.IsXSSAttack flags neither the key nor its value. The result
    /// ends with "&amp;" or is empty; for example, "?a=1&amp;TagId=5&amp;b=2" gives
    /// "a=1&amp;b=2&amp;".
    /// </summary>
    public static string GetCurrentPageQueryStrings(HttpRequest request)
    {
        string outQueryStrings = string.Empty;
        foreach (string key in request.QueryString.Keys)
        {
            // ASP.NET files a parameter written without "=" under a null key, so such entries are
            // skipped here.
            if (key != null)
            {
                if (!StringHelpers.IsXSSAttack(key))
                {
                    if (key.ToLowerInvariant() != "tagid" 
                        && key.ToLowerInvariant() != "locale" 
                        && key.ToLowerInvariant() != "authorid" 
                        && key.ToLowerInvariant() != "itempage" 
                        && key.ToLowerInvariant() != "language")
                    {
                        var val = request.QueryString[key];
                        if (!StringHelpers.IsXSSAttack(val))
                        {
                            outQueryStrings += key + "=" + val + "&";
                        }
                    }
                }
            }
        }
        return outQueryStrings;
    }

    /// <summary>
    /// Expects mediaURL as "&amp;"-joined pairs ending in "&amp;", the shape
    /// GetCurrentPageQueryStrings returns. The useFriendlyUrls flag picks FriendlyUrlProvider or
    /// NavigateURL, and outQueryStrings is appended afterwards. For example, non-friendly with
    /// "a=1&amp;" and "b=2&amp;": NavigateURL receives ["a=1"], and if its result has no "?", the
    /// method returns it plus "?b=2&amp;".
    /// </summary>
    public static string GetCurrentPageURL(string mediaURL,string outQueryStrings, bool useFriendlyUrls, Int32 portalId, Int32 tabId)
    {
        if (useFriendlyUrls)
        {
            if (!string.IsNullOrEmpty(mediaURL))
            {
                // Removes the trailing "&" and prefixes "?". For example, "a=1&b=2&" becomes
                // "?a=1&b=2".
                mediaURL = "?" + mediaURL.Remove(mediaURL.Length - 1);
            }

            // The tab is looked up with ignoreCache false. The provider receives "/tabid/{tabId}"
            // plus any "?..." query and returns the final URL text.
            mediaURL = FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(tabId, portalId, false), "/tabid/" + tabId.ToString() + mediaURL);

        }
        else
        {
            // mediaURL must be non-null here, since Split is called on it. RemoveEmptyEntries
            // drops the empty piece after the trailing "&", so "a=1&b=2&" becomes ["a=1", "b=2"].
            String[] mediaUrlSplit = mediaURL.Split("&".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            mediaURL = DotNetNuke.Common.Globals.NavigateURL(tabId, string.Empty, mediaUrlSplit);
        }

        //the link already contain the page querystring
        if (mediaURL.Contains("?"))
        {
            // outQueryStrings is appended as given. A non-empty value leaves the URL ending in
            // "&", and an empty one leaves a bare "&" or "?" at the end.
            mediaURL = mediaURL + "&" + outQueryStrings;
        }
        else
        {
            mediaURL = mediaURL + "?" + outQueryStrings;
        }

        return mediaURL;
    }
        /// <summary>
        /// Provides HTML to display the tagCloudData
        /// </summary>
        public static string CreateGravityTagCloudHtmlOutput(
                                                                  HttpRequest request,
                                                                  PortalSettings portalSettings,
                                                                  int tabId, 
                                                                  int moduleId, 
                                                                  GravityGallerySettings gravitySettings, 
                                                                  GravityGalleryController ggConttroler,
                                                                  ref UserPremissionClass userPermissions, 
                                                                  UserInfo userInfo, 
                                                                  string modulePath)
    {
        List<string> galleryInnerTokens = new List<string>();
        List<string> galleryTagTokens = new List<string>();
        string HTMLContent = string.Empty;
        StringBuilder synHevaesData = new StringBuilder();
        string galleryInnerTemplate = string.Empty;
        string galleryTitleBorder2 = string.Empty;
        string galleryContentBorderTemplate = string.Empty;
        string galleryItemHTMLTemplate = string.Empty;
        string selectedTag = string.Empty;
        string lanuguge = string.Empty;
        // Every occurrence of "/DesktopModules/LanraVexGallery" is removed, and the rest is the
        // base for both the template folder path and the theme file path.
        string modulePathTrim = modulePath.Replace("/DesktopModules/LanraVexGallery", string.Empty);
        // True for a superuser, a member of the portal administrator role, or a user with MANAGE
        // permission on this module. The value is passed to the tag query.
        bool IsAdmin = userInfo.IsSuperUser || PortalSecurity.IsInRole(portalSettings.AdministratorRoleName) || ModulePermissionController.HasModulePermission (new ModuleController().GetModule(moduleId).ModulePermissions, "MANAGE") ;
         string tagCloudtemplateRelToPathString = modulePathTrim + "/HtmlTemplates";
         // authCatId and authorID stay 0 unless an AuthorId parameter is parsed below. authCatId
         // goes into both the cache key and the tag query.
         int authCatId = 0;
         int authorID = 0;
         int ItemPage = 0;
       GalleryPortalSettings galPortalSettings = new GalleryPortalSettings();
        CacheController.GetGalleryPortalSettingsFromCache(portalSettings.PortalId, ref galPortalSettings);
        // With several locales, lanuguge takes the page locale only when it differs from the
        // default. With default "en-US", page "de-DE" gives "de-DE" and page "en-US" leaves it
        // empty, so default-language requests share one cache key segment.
        if (new LocaleController().GetLocales(portalSettings.PortalId).Count > 1)
        {
            var ml = Localization.GetPageLocale(portalSettings);
            if (ml != null)
            {
                if (ml.Name != portalSettings.DefaultLanguage)
                {
                    lanuguge = ml.Name;
                }
            }
        }
        else
        { // single lanugage enviroiment
            lanuguge = string.Empty;    
            if(Thread.CurrentThread.CurrentCulture.Name.ToLower() != portalSettings.DefaultLanguage.ToLower())
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo(portalSettings.DefaultLanguage);
            }
        }
        string Culture = string.Empty;
        // The value must exactly equal the name of a specific culture such as "de-DE". A neutral
        // name like "de" is not in that list and falls to the else branch. HttpRequest's indexer
        // also reads form fields and cookies, not only the query string.
        if (request["locale"] != null
            && CultureInfo.GetCultures(CultureTypes.SpecificCultures).Any(culture => culture.Name == request["locale"].ToString()))
            {
                Culture = request["locale"].ToString();
                Thread.CurrentThread.CurrentCulture = new CultureInfo(Culture);

                // The folder switches only when TagCloud.htm exists under the application root for
                // this culture, then for the default language. Otherwise it keeps modulePathTrim +
                // "/HtmlTemplates".
                if (File.Exists(DotNetNuke.Common.Globals.ApplicationMapPath + "\\" + Culture + "\\HtmlTemplates\\TagCloud.htm"))
                {
                    tagCloudtemplateRelToPathString = modulePathTrim + "/" + Culture + "/HtmlTemplates";
                }
                else if (File.Exists(DotNetNuke.Common.Globals.ApplicationMapPath + "\\" + portalSettings.DefaultLanguage + "\\HtmlTemplates\\TagCloud.htm"))
                {
                    tagCloudtemplateRelToPathString = modulePathTrim + "/" + portalSettings.DefaultLanguage + "/HtmlTemplates";
                }
            }
            else
            {

                  // Without a valid locale value, the thread culture ends as the portal default.
                  // This holds even in the multi-locale case where lanuguge holds another page
                  // locale.
                  Thread.CurrentThread.CurrentCulture = new CultureInfo(portalSettings.DefaultLanguage);
                if (File.Exists(DotNetNuke.Common.Globals.ApplicationMapPath + "\\" + portalSettings.DefaultLanguage + "\\HtmlTemplates\\TagCloud.htm"))
                {
                    tagCloudtemplateRelToPathString = modulePathTrim + "/" + portalSettings.DefaultLanguage + "/HtmlTemplates";
                }
            }

        GravityGalleryCommentsTemplate ecmt = new GravityGalleryCommentsTemplate();
        // Physical path of the theme's item template, built from ThemeFolder and ItemTemplate.
        // Everything after the File.Exists check runs only when the file exists; otherwise the
        // method returns an empty string.
        string galleryLongAndPhotoTemplateFile = HostingEnvironment.MapPath(modulePathTrim + "/Templates/Themes/" + gravitySettings.ThemeFolder + "/" + gravitySettings.ItemTemplate);
        if (File.Exists(galleryLongAndPhotoTemplateFile))
        {
            StreamReader objReader = new StreamReader(galleryLongAndPhotoTemplateFile);
            try
            {
                    galleryContentBorderTemplate = objReader.ReadToEnd();

                    if (galleryContentBorderTemplate.Contains("<%GalleryItemsBegine%>") && galleryContentBorderTemplate.Contains("<%GalleryItemsEnd%>"))
                    {
                        // 22 is the length of "<%GalleryItemsBegine%>", so the marker is skipped
                        // and the text up to the first "<%GalleryItemsEnd%>" after it is kept. For
                        // example, "x<%GalleryItemsBegine%>ABC<%GalleryItemsEnd%>y" yields "ABC".
                        galleryItemHTMLTemplate = galleryContentBorderTemplate.Substring(galleryContentBorderTemplate.IndexOf("<%GalleryItemsBegine%>") + 22);
                        galleryItemHTMLTemplate = galleryItemHTMLTemplate.Substring(0, galleryItemHTMLTemplate.IndexOf("<%GalleryItemsEnd%>"));
                    }


                    if (galleryContentBorderTemplate.Contains("<%TagCloudInnerTemplateBegin%>") && galleryContentBorderTemplate.Contains("<%TagCloudInnerTemplateEnd%>"))
                    {
                        // 30 is the length of "<%TagCloudInnerTemplateBegin%>". This section is
                        // filled once per tag.
                        galleryInnerTemplate = galleryContentBorderTemplate.Substring(galleryContentBorderTemplate.IndexOf("<%TagCloudInnerTemplateBegin%>") + 30);
                        galleryInnerTemplate = galleryInnerTemplate.Substring(0, galleryInnerTemplate.IndexOf("<%TagCloudInnerTemplateEnd%>"));
                    }

                    if (galleryContentBorderTemplate.Contains("<%TagTemplateHeaderBegine%>") && galleryContentBorderTemplate.Contains("<%TagTemplateHeaderEnd%>"))
                    {
                        // 27 is the length of "<%TagTemplateHeaderBegine%>". This section is
                        // appended after all tags.
                        galleryTitleBorder2 = galleryContentBorderTemplate.Substring(galleryContentBorderTemplate.IndexOf("<%TagTemplateHeaderBegine%>") + 27);
                        galleryTitleBorder2 = galleryTitleBorder2.Substring(0, galleryTitleBorder2.IndexOf("<%TagTemplateHeaderEnd%>"));
                    }
                

            }
            catch 
            {
                                 
            }
            finally{
                // If an end marker occurs only before its begin marker, IndexOf returns -1 and
                // Substring throws. The empty catch then leaves that section and any later ones
                // empty, and the reader is still closed here.
                objReader.Close();
            }

                    // AuthorId is read only when LoadMediaByUserId is on. A parsed value such as 3
                    // sets selectedTag to "/authorid/3", which only friendly tag links use.
                    if (gravitySettings.LoadMediaByUserId)
                    {
                        if (request.QueryString["AuthorId"] != null)
                        {
                            if (int.TryParse(request.QueryString["AuthorId"], out authorID))
                            {
                                selectedTag = "/authorid/" + authorID.ToString();
                                authCatId = authorID;
                            }
                        }

                    }
                    // TryParse leaves ItemPage at 0 for a missing or non-numeric value. The value
                    // goes to each tag's token replacement.
                    if (request.QueryString["ItemPage"] != null) int.TryParse(request.QueryString["ItemPage"], out ItemPage);

            List<TagView> tags;
            if (gravitySettings.UseCache)
            {
                    // For portal 0, module 412, the default language and no author, the key is
                    // "pellelix_netg_LoadGalleryTagsByModuleID_0_412__0".
                    string tagCloudCacheKey = string.Format("pellelix_netg_LoadGalleryTagsByModuleID_{0}_{1}_{2}_{3}", 
                                                                         portalSettings.PortalId, 
                                                                         moduleId, 
                                                                         lanuguge, 
                                                                         authCatId);
          
                  tags  = (List<TagView>)DotNetNuke.Common.Utilities.DataCache.GetCache(tagCloudCacheKey); 
                  if (tags == null)
                  {

                       tags = GravityGalleryDataDB.LoadTagsByModuleID(
                                   portalSettings.PortalId,
                                   moduleId,
                                   userInfo.UserID,
                                   gravitySettings,
                                     string.Empty,
                                   gravitySettings.CategoryDisplayAllGalleries,
                                   authCatId, IsAdmin);

                       // Expiry is 20 minutes times the numeric value of Host.PerformanceSetting,
                       // so a value of 3 gives 60 minutes.
                       DotNetNuke.Common.Utilities.DataCache.SetCache(tagCloudCacheKey, tags, TimeSpan.FromMinutes(20 * Convert.ToInt32(Host.PerformanceSetting))); 
                  }
            }
            else
            {
                       tags = GravityGalleryDataDB.LoadTagsByModuleID(
                                   portalSettings.PortalId,
                                   moduleId,
                                   userInfo.UserID,
                                   gravitySettings,
                                     string.Empty,
                                   gravitySettings.CategoryDisplayAllGalleries,
                                   authCatId, IsAdmin);
            }
            // Both scans add to the same galleryTagTokens list, and each section is then replaced
            // using the combined list.
            GravityTokens.ScanTemplateGravitiyGalleryTokens(galleryItemHTMLTemplate, ref galleryTagTokens);
            GravityTokens.ScanTemplateGravitiyGalleryTokens(galleryTitleBorder2, ref galleryTagTokens);
            if (galleryTagTokens.Count > 0)
            {
                galleryItemHTMLTemplate = GravityTokens.ReplaceTagHeaderFooterTokens(
                                                                                            galleryItemHTMLTemplate,
                                                                                            galleryTagTokens,
                                                                                            tagCloudtemplateRelToPathString
                                                                                         );
                galleryTitleBorder2 = GravityTokens.ReplaceTagHeaderFooterTokens(
                                                                                           galleryTitleBorder2,
                                                                                           galleryTagTokens,
                                                                                           tagCloudtemplateRelToPathString
                                                                                         );
            }

            // Output order is the items section, then one filled inner template per tag, then the
            // header section.
            synHevaesData.Append(galleryItemHTMLTemplate);

            GravityTokens.ScanTemplateGravitiyGalleryTokens(
                                                                galleryInnerTemplate,
                                                                ref galleryInnerTokens
                                                          );
            foreach (TagView item in tags)
            {
                // Links follow Host.UseFriendlyUrls rather than a parameter. They always point at
                // WidgetTargetTabId and WidgetTargetModuleId, not at the current tab and module.
                if (Host.UseFriendlyUrls)
                {
                    // Module 512, tag 7 and author 3 give "/mid/512/tagid/7/authorid/3", which is
                    // passed to the provider after "/tabid/{tab}".
                    string HrefValue = "/mid/" + gravitySettings.WidgetTargetModuleId.ToString() 
                        + "/tagid/" + item.TagId  + selectedTag ;
                  item.TagLink =  FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(gravitySettings.WidgetTargetTabId.Value, portalSettings.PortalId, false), "/tabid/" + gravitySettings.WidgetTargetTabId.Value.ToString() + HrefValue);


                }
                else
                {
                    // Only mid and tagid are passed here, so the author filter does not carry into
                    // non-friendly links.
                    String[] navigateURLSplit = new String[] {
                    "mid=" + gravitySettings.WidgetTargetModuleId.ToString(),
                     "tagid=" +  item.TagId};
                    item.TagLink = DotNetNuke.Common.Globals.NavigateURL(gravitySettings.WidgetTargetTabId.Value, string.Empty, navigateURLSplit);
                }


                // TagLink is set on the item before the item goes to the replacement, together
                // with the inner tokens scanned once before the loop, the settings, the template
                // folder and ItemPage.
                synHevaesData.Append(GravityTokens.ReplaceTagItemTokens(
                                                                    galleryInnerTemplate,
                                                                    item,
                                                                    galleryInnerTokens,
                                                                    gravitySettings,
                                                                    tagCloudtemplateRelToPathString,
                                                                   ItemPage));
            }

            synHevaesData.Append(galleryTitleBorder2);
            HTMLContent = synHevaesData.ToString();
        }
        return HTMLContent;
    }
}
}
