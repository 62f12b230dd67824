/*
 * Renders the module's gallery into the phGallery placeholder when the page loads. Settings are
 * tried in a fixed order: Gravity first, then PortfolioPro, then the carousel. The first kind
 * whose ModuleID is not 0 produces the HTML, which is added as one literal control, and the method
 * stops there. The carousel path builds its own markup in CarouselHtml from a theme template file
 * and the cached media list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.WebControls;
using LanraVex.Modules.LanraVexGallery.CarouselGallery;
using LanraVex.Modules.LanraVexGallery.CarouselGallery.Models;
using LanraVex.Modules.LanraVexGallery.Common;

namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// The module's view: shows the module as its stored settings say, tried in the order the business controller
    /// uses (Gravity settings, then PortfolioPro settings), then the carousel settings. jQuery goes on the page first.
    /// </summary>
    public partial class ViewLanraVexGallery : ViewModuleBase
    {
        protected PlaceHolder phGallery;

        protected void Page_Load(object sender, EventArgs e)
        {
            pellelixJquery.loadPellelixJquery1_10(Page, ControlPath);
            // The user counts as an admin when they are a superuser or in the portal's
            // administrator role. Only the carousel's media load uses this flag.
            bool isAdmin = UserInfo.IsSuperUser || UserInfo.IsInRole(PortalSettings.AdministratorRoleName);

            GravityGalleryController gravityGalleryController = new GravityGalleryController();
            GravityGallerySettings gravitySettings = null;
            // ModuleID is read right after this call without a null check, so the call must leave
            // an object in gravitySettings. A ModuleID of 0 means the module has no Gravity
            // settings, and the next kind is tried.
            CacheController.GetGravitySettingsFromCache(PortalId, ModuleId, ref gravitySettings, gravityGalleryController);
            if (gravitySettings.ModuleID != 0)
            {
                gravitySettings.TabID = TabId;
                gravitySettings.ModulePath = Constants.PortalRootPath + Constants.GalleryModuleName;
                UserPremissionClass permissions = new UserPremissionClass();
                // A tag cloud shows the tags of the module it links to (its widget target).
                if (gravitySettings.DisplayMode == GravityDisplayMode.TagCloud)
                {
                    phGallery.Controls.Add(new LiteralControl(GravityTagCloudHtmlOutput.CreateGravityTagCloudHtmlOutput(Request, PortalSettings, TabId,
                        gravitySettings.WidgetTargetModuleId ?? ModuleId, gravitySettings, gravityGalleryController, ref permissions, UserInfo, ControlPath.TrimEnd('/'))));
                    return;
                }
                SmbScriptInitOptions smbOptions = null;
                // The light box starts as SocialMediaBox and is passed by ref, so the renderer may
                // change it.
                LightBoxType lightboxType = LightBoxType.SocialMediaBox;
                bool handleItemsPermission = false, defaultItemsSelected = false, masonryWidth = false, masonryClass = false, moreItems = false, allowVoting = false;
                int totalPages = 0, loadedItems = 0;
                string itemsHtml = string.Empty;
                // The base URL is the request's scheme, then "://", then its host and port, then
                // the application path.
                SocialMediaBoxController smbController = new SocialMediaBoxController(Request.ApplicationPath, Request.Url.Scheme + "://" + Request.Url.Authority + Request.ApplicationPath);
                // This renders the first page. Of all the values returned through ref, only
                // itemsHtml goes onto the page.
                GravityHtmlOutput.CreateGravityGalleryHtml(Response, Request, PortalSettings, smbController, ref smbOptions, TabId, ModuleId, gravitySettings, gravityGalleryController,
                    ref permissions, UserInfo, gravitySettings.ModulePath, ref handleItemsPermission, ref defaultItemsSelected, ref lightboxType, ref masonryWidth, ref masonryClass,
                    1, false, ref totalPages, ref loadedItems, ref itemsHtml, null, true, ref moreItems, ref allowVoting, false);
                phGallery.Controls.Add(new LiteralControl(itemsHtml));
                return;
            }

            PortfolioProController portfolioProController = new PortfolioProController();
            // PortfolioPro settings are loaded straight from the controller, not through the
            // cache.
            PortfolioProSettings portfolioProSettings = portfolioProController.LoadSettings(PortalId, ModuleId);
            if (portfolioProSettings.ModuleID != 0)
            {
                int total = 0, left = 0, loadedMedia = 0;
                string loadMoreMessage = string.Empty;
                phGallery.Controls.Add(new LiteralControl(PortfolioProHtmlOutput.GenerateProtfolioProHtml(Request, PortalSettings, portfolioProController, portfolioProSettings, ModuleId, 1,
                    ref total, ref left, ref loadMoreMessage, ref loadedMedia, portfolioProSettings.EnableWebpImages).ToString()));
                return;
            }

            CarouselGalleryController carouselController = new CarouselGalleryController();
            CarouselGallerySettings carouselSettings = null;
            CacheController.GetCarouselGallerySettingsFromCache(PortalId, ModuleId, carouselController, ref carouselSettings);
            // When none of the three kinds has settings, nothing is added and the placeholder
            // stays empty.
            if (carouselSettings.ModuleID != 0)
            {
                phGallery.Controls.Add(new LiteralControl(CarouselHtml(carouselController, carouselSettings, isAdmin)));
            }
        }

        /// <summary>
        /// The carousel: the theme's item template (Templates/Themes/&lt;ThemeFolder&gt;/&lt;ItemTemplate&gt;), split as the
        /// Gravity item template is, its item part filled once per item with the template's tokens (the words in capitals
        /// and its hide-if-empty blocks).
        /// </summary>
        private string CarouselHtml(CarouselGalleryController carouselController, CarouselGallerySettings carouselSettings, bool isAdmin)
        {
            // MapPath turns the theme's virtual path into a file path. When that file is missing,
            // the carousel renders nothing.
            string templateFile = HostingEnvironment.MapPath(ControlPath + "Templates/Themes/" + carouselSettings.ThemeFolder + "/" + carouselSettings.ItemTemplate);
            if (!File.Exists(templateFile))
            {
                return string.Empty;
            }
            CarouselGalleryTemplate template = new CarouselGalleryTemplate();
            template.Item = File.ReadAllText(templateFile);
            // A worked example: "H<%GalleryItemsBegine%>I<%GalleryItemsEnd%>F" gives itemsBegin 1
            // and itemsEnd 24, with markers 22 and 19 characters long. That yields Header "H",
            // Item "I" (from position 23, length 1) and Footer "F".
            int itemsBegin = template.Item.IndexOf("<%GalleryItemsBegine%>"), itemsEnd = template.Item.IndexOf("<%GalleryItemsEnd%>");
            // When either marker is missing or the two are out of order, the whole file is used as
            // the item template, and Header and Footer keep the values the new template object
            // starts with.
            if (itemsBegin >= 0 && itemsEnd > itemsBegin)
            {
                template.Header = template.Item.Substring(0, itemsBegin);
                template.Footer = template.Item.Substring(itemsEnd + "<%GalleryItemsEnd%>".Length);
                template.Item = template.Item.Substring(itemsBegin + "<%GalleryItemsBegine%>".Length, itemsEnd - itemsBegin - "<%GalleryItemsBegine%>".Length);
            }
            // A token is a run of capitals and underscores, at least two characters long, that
            // starts and ends with a capital. For example, "TITLE x TITLE THUMB_URL A" gives
            // ["TITLE", "THUMB_URL"]: Distinct drops the repeat, and the single "A" does not
            // match.
            List<string> tokens = Regex.Matches(template.Item, "[A-Z][A-Z_]*[A-Z]").Cast<Match>().Select(m => m.Value).Distinct().ToList();
            CarouselGalleryTokens.ScanTemplateGravitiyGalleryTokens(template.Item, ref tokens);

            List<GalleryMedia> media = null;
            // The media list arrives through ref and is read according to the user and the admin
            // flag. The foreach below needs a non-null list.
            CacheController.GetCarouselGalleryDataFromCache(PortalId, ModuleId, carouselController, ref media, carouselSettings, UserInfo, isAdmin);
            string resourceFile = ControlPath + "App_LocalResources/CarouselGallery.ascx";
            StringBuilder html = new StringBuilder(template.Header);
            int counter = 0;
            foreach (GalleryMedia item in media)
            {
                item.ThumbToView = carouselController.GetGravityThumbnail(ModuleId, item.PictureID, item.ThumbCreated, item.FileName, item.ThumbUrl, item.MediaType, carouselSettings.ResiznigMethod,
                    carouselSettings.ThumbnailWidth, carouselSettings.ThumbnailHeight, PortalSettings, PortalSettings.HomeDirectory, PortalSettings.HomeDirectoryMapPath);
                // ++counter passes each item's position starting at 1, so the first item gets 1.
                html.Append(CarouselGalleryTokens.ReplaceItemTokens(template.Item, item, tokens, carouselSettings, PortalSettings, ++counter, resourceFile));
            }
            html.Append(template.Footer);
            return html.ToString();
        }
    }
}
