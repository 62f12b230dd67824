/*
 * Builds the HTML markup and inline jQuery setup for one page of a DNN module's media gallery
 * grid. GenerateProtfolioProHtml loads media through PortfolioProController, either from nested
 * galleries or from a single gallery, and works out the total and how many items remain. It then
 * writes one list item per media item in one of three grid layouts, using GetThumbPath for
 * thumbnail URLs and GetLightboxCaption for lightbox captions. When epage is 1, or a query string
 * names a media item to open, it also writes the surrounding container, the filter menu, the
 * load-more fields and the setup scripts; otherwise it returns only the list items. The ref
 * parameters hand the paging state back to the caller.
 */
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Localization;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using System.Text;
using System.Web.SessionState;

namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// All members shown are static, so the class holds no per-request state of its own;
    /// IRequiresSessionState is a marker interface with no members to implement.
    /// </summary>
    public class PortfolioProHtmlOutput : IRequiresSessionState
    {
        /// <summary>
        /// Returns HomeDirectory + "LanraVexGallery/{ModuleId}/thumb/" + PictureID + file name,
        /// with no separator between the id and the name. For example, viewerThumb "a/b/photo.jpg",
        /// ModuleId 12 and PictureID 5 give "...LanraVexGallery/12/thumb/5photo.jpg", or
        /// "...5photo.webp" when supportWebp is true. viewerThumb must be non-null, because
        /// Contains is called on it first.
        /// </summary>
        public static string GetThumbPath(PortalSettings portalSettings, int ModuleId, int PictureID, string viewerThumb, bool supportWebp)
        {

            // Only the part after the last slash is kept, so a stored relative path and a bare
            // file name resolve to the same thumb file.
            if (viewerThumb.Contains("/"))
            {
                viewerThumb = viewerThumb.Substring(viewerThumb.LastIndexOf("/") + 1);
            }
            // The WebP variant keeps the base name and replaces whatever extension it had with
            // ".webp".
            if (supportWebp)
            {
                return portalSettings.HomeDirectory.ToString() + "LanraVexGallery/" + ModuleId.ToString() + "/thumb/" + PictureID.ToString() + Path.GetFileNameWithoutExtension(viewerThumb) + ".webp";
            }
            else
            {
                return portalSettings.HomeDirectory.ToString() + "LanraVexGallery/" + ModuleId.ToString() + "/thumb/" + PictureID.ToString() + viewerThumb;

            }
        }

        /// <summary>
        /// Builds the text for a data-lightbox-title attribute. The title is included when
        /// ShowTitleInLightbox is set. " - " appears only when both flags are on and the title is
        /// non-empty. The description is wrapped in &lt;p&gt; and HTML-encoded as a whole, so its
        /// tags arrive as entities. Example: both flags on, Title "Sea", and DecodeAndCleanHtml
        /// returning "Blue" give "Sea - &amp;lt;p&amp;gt;Blue&amp;lt;/p&amp;gt;".
        /// </summary>
        private static string GetLightboxCaption(PortfolioProSettings portfolioProSettings, GalleryMedia eppp)
        {
            return (portfolioProSettings.ShowTitleInLightbox ? HttpUtility.HtmlEncode(eppp.Title) : "")
                + (portfolioProSettings.ShowTitleInLightbox && portfolioProSettings.ShowDescriptionInLightbox && !string.IsNullOrEmpty(eppp.Title) ? @" - " : "")
                + (portfolioProSettings.ShowDescriptionInLightbox ? HttpUtility.HtmlEncode(@"<p>" + StringHelpers.DecodeAndCleanHtml(eppp.Description) + @"</p>") : "");
        }

        /// <summary>
        /// epage is the page number passed to the controller loaders. The value 1 makes the method
        /// write the full wrapper. total receives the item count. left receives how many items are
        /// still to load. loadedmedia is a running count that the caller carries between requests,
        /// and only nested mode adds to it. loadMoreButtonMessage receives the formatted button
        /// text. epage is passed by value, so advancing it below affects only this call's later
        /// arithmetic and hidden fields.
        /// </summary>
        public static StringBuilder GenerateProtfolioProHtml(HttpRequest Request, PortalSettings portalSettings, PortfolioProController ppController, PortfolioProSettings portfolioProSettings, int ModuleId, int epage, ref int total, ref int left, ref string loadMoreButtonMessage, ref int loadedmedia, bool supportsWebp)
        {
            string culture = "en-US";
            string lang = string.Empty;
            string filterButtonSelector = string.Empty;
            // The number of active languages decides whether a non-default page locale is passed
            // to the loaders as lang.
            var activeLang = DotNetNuke.Services.Localization.Localization.ActiveLanguagesByPortalID(portalSettings.PortalId);
            // A non-zero value names a PictureID to open on load. It makes the loaders fetch extra
            // pages until that item is present, and forces the full wrapper and script to be
            // written.
            var openMediainLightBox = 0;
           if (Request.QueryString["openMediainLightBox"] != null)
            {
                // TryParse leaves the value at 0 when the parameter is not a valid integer, so a
                // malformed value behaves like an absent one.
                int.TryParse(Request.QueryString["openMediainLightBox"], out openMediainLightBox);
            }
            // lang stays empty for the default language, under which the items' default texts are
            // read (as the full-page view and the search read them): with several active languages
            // it is the page locale when that differs from the portal default.
            if (activeLang > 1)
            {
                CultureInfo loc = Localization.GetPageLocale(portalSettings);
                if (loc != null && loc.Name != portalSettings.DefaultLanguage)
                {
                    lang = loc.Name;
                }
            }
            else
            {
                lang = string.Empty;
            }
            // Both lists start empty so later code can read them without null checks;
            // categoriesList is only filled in nested mode.
            List<GalleryMedia> mediaFiles = new List<GalleryMedia>();
            List<GalleryInfo> categoriesList = new List<GalleryInfo>();
            if (portfolioProSettings.DisplayNestedGalleries)
            {
                
                // The sort argument is the sorting column setting and the direction setting joined
                // by one space. The page size comes from ItemsPerPage.
                mediaFiles = ppController.LoadMediaByNestedGaleries(portalSettings.PortalId, ModuleId, lang, portfolioProSettings.MediaSorting + " " + portfolioProSettings.MediaSortingAscType, epage, portfolioProSettings.ItemsPerPage, portfolioProSettings.DisplayAllNestedGalleries, portfolioProSettings.CategoryID);
                // The count covers every matching item across the selected galleries, independent
                // of epage, and is what paging is measured against.
                total = ppController.LoadMediaByNestedGaleriesGetCount(portalSettings.PortalId, ModuleId, lang, portfolioProSettings.DisplayAllNestedGalleries, portfolioProSettings.CategoryID);
                //media loading across galery
                if (openMediainLightBox != 0)
                {
                    // Extra pages are appended until the requested item is in the list, every
                    // counted item has been loaded, or 50 extra pages have been fetched. The cap
                    // also ends the loop if a page comes back empty while total still exceeds the
                    // list size. Example: 10 per page, total 35, item on page 3: pages 2 and 3 are
                    // added, the item is then found, and epage ends at 3.
                    int temploadedMedia = 0;
                    while (temploadedMedia < 50 && !mediaFiles.Any(x => x.PictureID == openMediainLightBox) && total > mediaFiles.Count)
                    {
                        temploadedMedia++;
                        // epage is advanced with each fetched page so that the "lastepage" hidden
                        // field below points past everything already rendered.
                        epage++;
                        var mediaFiles2 = ppController.LoadMediaByNestedGaleries(portalSettings.PortalId, ModuleId, lang, portfolioProSettings.MediaSorting + " " + portfolioProSettings.MediaSortingAscType, epage, portfolioProSettings.ItemsPerPage, portfolioProSettings.DisplayAllNestedGalleries, portfolioProSettings.CategoryID);
                        mediaFiles.AddRange(mediaFiles2);
                    }
                }
            }
            else
            {
                
                mediaFiles = ppController.LoadMediaByGalleryID(portalSettings.PortalId, portfolioProSettings.GalleryID, lang, portfolioProSettings.MediaSorting + " " + portfolioProSettings.MediaSortingAscType, epage, portfolioProSettings.ItemsPerPage);
                total = ppController.LoadMediaByGalleryIDGetCount(portalSettings.PortalId, portfolioProSettings.GalleryID, lang);

                //media loading across galery
                if (openMediainLightBox != 0)
                {
                    // Same catch-up loop as the nested branch, with the same 50-page cap, but
                    // pages are read from the single configured gallery.
                    int temploadedMedia = 0;
                    while (temploadedMedia < 50 && !mediaFiles.Any(x => x.PictureID == openMediainLightBox) && total > mediaFiles.Count)
                    {
                        temploadedMedia++;
                        epage++;
                        var mediaFiles2 = ppController.LoadMediaByGalleryID(portalSettings.PortalId, portfolioProSettings.GalleryID, lang, portfolioProSettings.MediaSorting + " " + portfolioProSettings.MediaSortingAscType, epage, portfolioProSettings.ItemsPerPage);
                        mediaFiles.AddRange(mediaFiles2);
                    }
                }
            }
            // Categories are only needed in nested mode, where they become the filter buttons;
            // single-gallery output has no menu.
            if (portfolioProSettings.DisplayNestedGalleries)
            {
                if (portfolioProSettings.DisplayAllNestedGalleries)
                {
                    // With DisplayAllNestedGalleries, the buttons are every gallery under
                    // CategoryID; otherwise they are only the galleries tied to this module. Both
                    // lists are ordered by SortOrder.
                    categoriesList = ppController.LoadCategryGalleries(portalSettings.PortalId, portfolioProSettings.CategoryID, lang, "SortOrder");
                }
                else
                {
                    categoriesList = ppController.LoadModuleGalleryInfo(portalSettings.PortalId, ModuleId, lang, "SortOrder");
                }
                // Without an All button, the first category becomes the default filter. The
                // selector matches the id given to that category's span in the menu below, and the
                // same category gets the "selected" class there.
                if (!portfolioProSettings.ShowAllButton && categoriesList.Count > 0)
                {
                    filterButtonSelector = "#eppp-portfolio-menubar-SGID" + categoriesList[0].GalleryID.ToString();
                }
                // In nested mode the running count includes this call's items, and left is
                // measured against it. Example: total 35, loadedmedia 10 on entry, 10 items loaded
                // now: loadedmedia becomes 20 and left becomes 15.
                loadedmedia = loadedmedia + mediaFiles.Count;
                left = total - loadedmedia;
            }
            else
            {
                // Single-gallery mode derives left from the page number and leaves loadedmedia
                // untouched. Example: total 35, 10 per page: epage 3 gives 5 and epage 4 gives -5.
                // A value of 0 or below suppresses the load-more block further down.
                left = total - (epage * portfolioProSettings.ItemsPerPage);
            }

            //Default Messages:
            if (left > portfolioProSettings.ItemsPerPage)
            {
                loadMoreButtonMessage = Localization.GetString("LoadingMorePrefix", Resources.SharedResources.ResourceFile);
                if (loadMoreButtonMessage == null)
                    loadMoreButtonMessage = "Load More";
            }
            else
            {
                loadMoreButtonMessage = Localization.GetString("LoadingMoreSufix", Resources.SharedResources.ResourceFile);
                if (loadMoreButtonMessage == null)
                    loadMoreButtonMessage = "Load More";
            }
            // In the resource text, {0} is replaced by left and {1} by ItemsPerPage; the fallback
            // text has no placeholders and passes through unchanged.
            loadMoreButtonMessage = string.Format(loadMoreButtonMessage, left, portfolioProSettings.ItemsPerPage);

            // These labels fill the fixed texts in the markup. openLinkMessage labels id-based
            // links, lowerThumbMessage image links, shareFacebookMessage video links and
            // higherThumbMessage external links. shareTwitterMessage is the All button text,
            // shareGooglePlusMessage is the All counter's tooltip in the left menu, and
            // navigationHeaderMessage is the left menu title.
            string openLinkMessage = Localization.GetString("OpenLinkInNewWindow", culture);
            string lowerThumbMessage = Localization.GetString("LowerThubmnailGrid", culture);
            string higherThumbMessage = Localization.GetString("HigherThubmnailGrid", culture);
            string shareFacebookMessage = Localization.GetString("ShareOnFacebook", culture);
            string shareTwitterMessage = Localization.GetString("ShareOnTwitter", culture);
            string shareGooglePlusMessage = Localization.GetString("ShareOnGooglePlus", culture);
            string navigationHeaderMessage = Localization.GetString("NavigationBarHeader", culture);
            
            StringBuilder sb = new StringBuilder();
            ////PortfolioPro Portfolio
            if (epage == 1 || openMediainLightBox != 0)
            {
                // Requests with epage above 1 and no media to open return only <li> elements, for
                // appending into a grid already on the page. Every element opened in this block is
                // closed in the matching block after the item loop.
                sb.AppendLine(@"");
                // Putting the module id in the class keeps several gallery modules on one page
                // apart. The data attributes pass the thumbnail size to client script.
                sb.AppendLine(@"<div class=""eppp-portfolio-item-grid eppp-portfolio-data-grid-div-" + ModuleId + @" " + portfolioProSettings.GridClass + @""" data-thumbwidth=""" + portfolioProSettings.ThumbnailWidth + @""" data-thumbheight=""" + portfolioProSettings.ThumbnailHeight + @""">");
                // The loading overlay starts hidden; nothing in this method shows it.
                sb.AppendLine(@"<div class=""eppp-portfolio-loading-overlay"" style=""display:none; position:absolute; width:100%; height:100%; background:rgba(255,255,255,.7); z-index:10;"">&nbsp;</div>");
                sb.Append(@"<div class=""eppp-portfolio-data-container-div-").Append(ModuleId).Append(@"""> ");
                sb.AppendLine();
                sb.AppendLine(@"<div class=""eppp-clearfix""></div>");
                if (portfolioProSettings.DisplayNestedGalleries)
                {
                    sb.AppendLine(@"");
                    // NestedNavigationType menubar gives a row of spans; any other value gives the
                    // left-hand list markup in the else branch.
                    if (portfolioProSettings.NestedNavigationType == NestedNavigationTypes.menubar)
                    {
                        sb.AppendLine(@" <div class=""eppp-portfolio-menubar-container"" id=""eppp-portfolio-menubar-" + ModuleId + @""">");

                        // The All button uses data-filter "*" and rel 0, and its counter shortcode
                        // uses ID=0. In both positions it is written with the "selected" class.
                        if (portfolioProSettings.ShowAllButton && portfolioProSettings.AllButtonPosition == AllButtonPositions.First)
                        {
                            sb.AppendLine(@"<span rel=""0"" class=""eppp-portfolio-menubar-btn selected"" data-filter=""*"">" + shareTwitterMessage + (portfolioProSettings.ShowGalleryMediaCounter ? @" ({{shortcode:eppp_gallery_media_counter:ID=0}})" : @"") + @"</span>");
                        }
                        // catCount marks only the first category as selected, and only when there
                        // is no All button, which matches the default filter chosen earlier.
                        int catCount = 1;
                        foreach (var cat in categoriesList)
                        {
                            // The data-filter value equals the class given to each item below. For
                            // example, ModuleId 12 and GalleryID 4 give
                            // ".eppp-portfolio-category-id-12-4". rel carries the gallery's
                            // MediaToDisplay value.
                            sb.Append(@"<span id=""eppp-portfolio-menubar-SGID").Append(cat.GalleryID).Append(@""" rel=""").Append(cat.MediaToDisplay.ToString()).Append(@""" data-filter="".eppp-portfolio-category-id-").Append(ModuleId.ToString() + "-" + cat.GalleryID.ToString()).Append((catCount == 1 && !portfolioProSettings.ShowAllButton) ? @""" class=""eppp-portfolio-menubar-btn selected"">" : @""" class=""eppp-portfolio-menubar-btn"">");
                            // The counter is emitted as literal "{{shortcode:...}}" text; this
                            // method does not replace it.
                            sb.Append(HttpUtility.HtmlEncode(cat.Title)).Append(portfolioProSettings.ShowGalleryMediaCounter ? @" ({{shortcode:eppp_gallery_media_counter:ID=" + cat.GalleryID.ToString() + @"}})" : @"");
                            sb.AppendLine(@"</span>");
                            catCount++;
                        }
                        if (portfolioProSettings.ShowAllButton && portfolioProSettings.AllButtonPosition == AllButtonPositions.Last)
                        {
                            sb.AppendLine(@"<span rel=""0"" class=""eppp-portfolio-menubar-btn selected"" data-filter=""*"">" + shareTwitterMessage + (portfolioProSettings.ShowGalleryMediaCounter ? @" ({{shortcode:eppp_gallery_media_counter:ID=0}})" : @"") + @"</span>");
                        }
                        sb.AppendLine(@"</div>");
                    }
                    else//left nav
                    {
                        // The left-hand variant keeps the same container id and button attributes,
                        // so the same filter selectors apply, but it adds data-navigation="left"
                        // and wraps the buttons in a titled list.
                        sb.AppendLine(@" <div class=""eppp-portfolio-menubar-container"" id=""eppp-portfolio-menubar-" + ModuleId + @""" data-navigation=""left"">");
                        sb.AppendLine(@"<div class=""eppp-portfolio-leftmenubar"">");
                        sb.AppendLine(@"<div class=""eppp-portfolio-leftmenubar-title"">" + navigationHeaderMessage + @"</div>");
                        sb.AppendLine(@"<ul>");

                        if (portfolioProSettings.ShowAllButton && portfolioProSettings.AllButtonPosition == AllButtonPositions.First)
                        {
                            sb.AppendLine(@"<li>");
                            // In this variant the All button is a div, and its counter sits in a
                            // span whose tooltip is shareGooglePlusMessage.
                            sb.AppendLine(@"<div class=""eppp-portfolio-menubar-btn selected"" rel=""0"" data-filter=""*"">" + shareTwitterMessage + (portfolioProSettings.ShowGalleryMediaCounter ? @" <span title=""" + shareGooglePlusMessage + @""">({{shortcode:eppp_gallery_media_counter:ID=0}})</span>" : @"") + @"</div>");
                            sb.AppendLine(@"</li>");
                        }
                        int catCount = 1;
                        foreach (var cat in categoriesList)
                        {
                            sb.AppendLine(@"<li>");
                            // This category button markup repeats the menubar version inside an
                            // <li>, so a change to one needs the same change here.
                            sb.Append(@"<span id=""eppp-portfolio-menubar-SGID").Append(cat.GalleryID).Append(@""" rel=""").Append(cat.MediaToDisplay.ToString()).Append(@""" data-filter="".eppp-portfolio-category-id-").Append(ModuleId.ToString() + "-" + cat.GalleryID.ToString()).Append((catCount == 1 && !portfolioProSettings.ShowAllButton) ? @""" class=""eppp-portfolio-menubar-btn selected"">" : @""" class=""eppp-portfolio-menubar-btn"">");
                            sb.Append(HttpUtility.HtmlEncode(cat.Title)).Append(portfolioProSettings.ShowGalleryMediaCounter ? @" ({{shortcode:eppp_gallery_media_counter:ID=" + cat.GalleryID.ToString() + @"}})" : @"");
                            sb.AppendLine(@"</span>");
                            sb.AppendLine(@"</li>");
                            catCount++;
                        }

                        if (portfolioProSettings.ShowAllButton && portfolioProSettings.AllButtonPosition == AllButtonPositions.Last)
                        {
                            sb.AppendLine(@"<li>");
                            sb.AppendLine(@"<div class=""eppp-portfolio-menubar-btn selected"" rel=""0"" data-filter=""*"">" + shareTwitterMessage + (portfolioProSettings.ShowGalleryMediaCounter ? @" <span title=""" + shareGooglePlusMessage + @""">({{shortcode:eppp_gallery_media_counter:ID=0}})</span>" : @"") + @"</div>");
                            sb.AppendLine(@"</li>");
                        }
                        sb.AppendLine(@"</ul>");
                        sb.AppendLine(@"</div>");
                        sb.AppendLine(@"</div>");
                    }

                }
                // The epppPortfolioGrid call in the script below targets this id. The <ul> opened
                // next is closed only after the item loop, in the closing block.
                sb.Append(@"<div id=""eppp-portfolio-data-grid-div-").Append(ModuleId).Append(@""" class=""").Append(portfolioProSettings.GridClass).Append(@""">");
                sb.AppendLine();
                sb.AppendLine(@"<ul>");
            }
            string categoryClass = "";
            // The application path always ends with one slash: "/" stays "/", and "/site" becomes
            // "/site/". This base is written into the load-more fields and the lightbox script
            // variables.
            string rootPath = Request.ApplicationPath.TrimEnd(new char[] { '/' }) + @"/";
            // The scheme of the current request is used to decide how video URLs are written in
            // the left-image layout.
            string protocol = HttpContext.Current.Request.Url.Scheme;
            foreach (GalleryMedia eppp in mediaFiles)
            {
                // This class links each item to its gallery's filter button data-filter.
                categoryClass = @"eppp-portfolio-category-id-" + ModuleId.ToString() + @"-" + eppp.GalleryID.ToString();
                // Title and Subtitle are read through .Length here, so these branches expect them
                // to be non-null. Note that ShowDescription is checked against Subtitle, not
                // Description.
                bool hasTitleorDesc = (portfolioProSettings.ShowTitle && eppp.Title.Length > 0) || (portfolioProSettings.ShowDescription && eppp.Subtitle.Length > 0);
                // When the title is empty, the thumbnail's alt text falls back to the encoded
                // ViewerThumb value.
                string thumbAlt = !string.IsNullOrEmpty(eppp.Title) ? HttpUtility.HtmlEncode(eppp.Title) : HttpUtility.HtmlEncode(eppp.ViewerThumb);

                // The layout is chosen by an exact GridClass string. Any other value still gets
                // the wrapper and scripts, but no item markup.
                if (portfolioProSettings.GridClass == @"eppp-img-left-grid-div")
                {
                    sb.AppendLine(@"<li class=""" + portfolioProSettings.LiClass + @" " + categoryClass + @""">");
                    string dataMediaLink = "";
                    // The border flag is set whenever no title will be shown, whether because the
                    // title is empty or because titles are turned off.
                    if (string.IsNullOrEmpty(eppp.Title) || (!portfolioProSettings.ShowTitle))
                    {
                        dataMediaLink = " data-medialink_border=false";
                    }
                    sb.AppendLine(@"<div class=""eppp-portfolio-media-container""" + dataMediaLink + @">");
                    sb.AppendLine(@"<div class=""eppp-portfolio-thumb-container"">");
                    sb.AppendLine(@"<img src=""" + GetThumbPath(portalSettings, ModuleId, eppp.PictureID, eppp.ViewerThumb, supportsWebp) + @""" alt=""" + thumbAlt + @""" />");
                    sb.AppendLine(@"</div>");
                    sb.AppendLine(@"<div class=""eppp-portfolio-title-container eppp-clearfix"">");
                    sb.AppendLine(@"<div class=""eppp-portfolio-caption eppp-portfolio-caption-h3"">");
                    sb.AppendLine(@"<div class=""eppp-portfolio-caption-content"">");
                    // Every item in this layout starts with an id-based link. The deep-link script
                    // selects the first element whose data-extra-s equals the requested PictureID,
                    // which lands on this link.
                    sb.AppendLine(@"<a class=""eppp-portfolio-thumb-link"" href=""javascript:void(0);"" data-extra-s=""" + eppp.PictureID + @""" data-extra-o=""" + eppp.PictureID + @""">" + openLinkMessage + @"</a>");
                    // Without a MediaLink, the item opens in the lightbox as an image or a video;
                    // with one, it becomes an external link.
                    if (string.IsNullOrEmpty(eppp.MediaLink))
                    {
                        if (eppp.MediaType == @"image")
                        {
                            // For images, the stored FileName goes into data-media, and the
                            // encoded caption goes into data-lightbox-title.
                            sb.AppendLine(@"<a class=""eppp-portfolio-thumb-link"" href=""javascript:void(0);"" data-media=""" + HttpUtility.HtmlEncode(eppp.FileName) + @""" data-lightbox-title=""" + GetLightboxCaption(portfolioProSettings, eppp) + @""">" + lowerThumbMessage + @"</a>");
                        }
                        else
                        {
                            // The showinfo and modestbranding query parameters are removed from
                            // the embed URL before it is written.
                            string tempMediaPath = StringHelpers.GetQueryStringWithOutParameter(eppp.ShortEmbedUrl, "showinfo");
                            tempMediaPath = StringHelpers.GetQueryStringWithOutParameter(tempMediaPath, "modestbranding");
                            if (protocol == "https")
                            {
                                sb.AppendLine(@"<a class=""eppp-portfolio-thumb-link"" href=""javascript:void(0);"" data-media=""" + HttpUtility.HtmlEncode(tempMediaPath) + @""" data-lightbox-title=""" + GetLightboxCaption(portfolioProSettings, eppp) + @""">" + shareFacebookMessage + @"</a>");
                            }
                            else
                            {
                                //the video path follows the scheme of the current request
                                sb.AppendLine(@"<a class=""eppp-portfolio-thumb-link"" href=""javascript:void(0);"" data-media=""" + HttpUtility.HtmlEncode(tempMediaPath.Replace("https://www.youtube.com", protocol + "://www.youtube.com")) + @""" data-lightbox-title=""" + GetLightboxCaption(portfolioProSettings, eppp) + @""">" + shareFacebookMessage + @"</a>");
                            }
                        }
                    }
                    else
                    {
                        // External links carry the trimmed MediaUrlTarget in data-medialinktarget
                        // and have no lightbox caption.
                        sb.AppendLine(@"<a class=""eppp-portfolio-thumb-link"" href=""javascript:void(0);"" data-media=""" + HttpUtility.HtmlEncode(eppp.MediaLink) + @""" data-medialinktarget=""" + portfolioProSettings.MediaUrlTarget.Trim() + @""">" + higherThumbMessage + @"</a>");
                    }
                    sb.AppendLine(@"</div>");
                    sb.AppendLine(@"</div>");
                    sb.AppendLine(@"</div>");
                    sb.AppendLine(@"</div>");
                    // The title block is skipped only when ShowTitle is on and the title is empty.
                    // With titles off, an empty title div is still written.
                    if (!String.IsNullOrEmpty(eppp.Title) || !portfolioProSettings.ShowTitle)
                    {
                        // Encoding a non-empty string never yields an empty one, so the inner
                        // check is equivalent to testing the title itself.
                        sb.AppendLine(@"<div class=""eppp-portfolio-item-title"">" + (portfolioProSettings.ShowTitle && !String.IsNullOrEmpty(HttpUtility.HtmlEncode(eppp.Title)) ? HttpUtility.HtmlEncode(eppp.Title) : "") + @"</div>");
                        if (portfolioProSettings.ShowSubtitle == true)
                        {
                            // Nested mode labels the subtitle with a subtitle class.
                            // Single-gallery mode uses a description class followed by a clearfix.
                            // In both cases the cleaned subtitle HTML is written without encoding.
                            if (portfolioProSettings.DisplayNestedGalleries)
                            {
                                sb.AppendLine(@"<div class=""eppp-portfolio-item-subtitle"">" + StringHelpers.DecodeAndCleanHtml(eppp.Subtitle) + @"</div>");
                            }
                            else
                            {
                                sb.AppendLine(@"<div class=""eppp-portfolio-item-description"">" + StringHelpers.DecodeAndCleanHtml(eppp.Subtitle) + @"</div><div class=""eppp-clearfix""></div>");
                            }
                        }
                    }
                    sb.AppendLine(@"</li>");
                }
                else if (portfolioProSettings.GridClass == @"eppp-portfolio-overlay-grid-div")
                {
                    // Unlike the other two layouts, overlay items get only the category class and
                    // not LiClass.
                    sb.AppendLine(@"<li class=""" + categoryClass + @""">");
                    
                    // Inline lightboxes find items by id through data-extra-* attributes. Every
                    // other lightbox type reads the media source from data-media on the anchor.
                    if (portfolioProSettings.LightboxType != LightboxTypes.inline)
                    {
                        if (string.IsNullOrEmpty(eppp.MediaLink))
                        {
                            //image
                            if (eppp.MediaType == "image")
                            {
                                // data-media-caption-id="1" is added only when hasTitleorDesc is
                                // true, which tells the client that the item has a caption.
                                sb.AppendLine(@"<a class=""eppp-portfolio-thumb-link"" href=""javascript:void(0);"" data-media=""" + HttpUtility.HtmlEncode(eppp.FileName) + @""" " + (hasTitleorDesc ? @"data-media-caption-id=""1""" : @"") + @" data-lightbox-title=""" + GetLightboxCaption(portfolioProSettings, eppp) + @""">");
                            }
                            else//video
                            {
                                // In this layout the cleaned video URL is written without
                                // adjusting it to the request scheme.
                                string tempMediaPath = StringHelpers.GetQueryStringWithOutParameter(eppp.ShortEmbedUrl, "showinfo");
                                tempMediaPath = StringHelpers.GetQueryStringWithOutParameter(tempMediaPath, "modestbranding");
                                sb.AppendLine(@"<a class=""eppp-portfolio-thumb-link"" href=""javascript:void(0);"" data-media=""" + HttpUtility.HtmlEncode(tempMediaPath) + @""" " + (hasTitleorDesc ? @"data-media-caption-id=""1""" : @"") + @" data-lightbox-title=""" + GetLightboxCaption(portfolioProSettings, eppp) + @""">");
                            }
                        }
                        else//extenral link
                        {
                            // External links in this layout also set data-medialink="true" and
                            // still carry a lightbox caption.
                            sb.AppendLine(@"<a class=""eppp-portfolio-thumb-link"" href=""javascript:void(0);"" data-media=""" + HttpUtility.HtmlEncode(eppp.MediaLink) + @""" data-medialinktarget=""" + portfolioProSettings.MediaUrlTarget.Trim() + @""" " + (hasTitleorDesc ? @"data-media-caption-id=""1""" : @"") + @" data-medialink=""true"" data-lightbox-title=""" + GetLightboxCaption(portfolioProSettings, eppp) + @""">");
                        }
                    }
                    else
                    {
                        // All three data-extra attributes hold the PictureID. The title is passed
                        // in data-mediatitle only when ShowTitle is set.
                        sb.AppendLine(@"<a class=""eppp-portfolio-thumb-link"" href=""javascript:void(0);"" data-extra-s=""" + eppp.PictureID + @""" data-extra-h=""" + eppp.PictureID + @""" data-extra-o=""" + eppp.PictureID + @""" " + (hasTitleorDesc ? @"data-media-caption-id=""1""" : @"") + @" data-mediatitle=""" + (portfolioProSettings.ShowTitle ? HttpUtility.HtmlEncode(eppp.Title) : "") + @""">");
                    }
                    sb.AppendLine(@"<div class=""eppp-portfolio-thumb-container"">");
                    sb.AppendLine(@"<img src=""" + GetThumbPath(portalSettings, ModuleId, eppp.PictureID, eppp.ViewerThumb, supportsWebp) + @""" alt=""" + thumbAlt + @""" />");
                    sb.AppendLine(@"</div>");
                    // The caption overlay is written only when there is something to show. The
                    // anchor opened above wraps both the thumbnail and the caption, and is closed
                    // after them.
                    if (hasTitleorDesc)
                    {
                        sb.AppendLine(@"<div class=""eppp-portfolio-title-container eppp-clearfix"">");
                        sb.AppendLine(@"<div class=""eppp-portfolio-caption eppp-portfolio-caption-h3"">");
                        sb.AppendLine(@"<div class=""eppp-portfolio-caption-content"">");
                        sb.AppendLine(@"<div class=""eppp-portfolio-caption-title"">" + (portfolioProSettings.ShowTitle ? HttpUtility.HtmlEncode(eppp.Title) : "") + @"</div>");
                        // The subtitle is cleaned and then HTML-encoded, so any markup in it is
                        // displayed as text in this layout.
                        sb.AppendLine(@"<div class=""eppp-portfolio-caption-subtitle"">" + (portfolioProSettings.ShowSubtitle ? HttpUtility.HtmlEncode(StringHelpers.DecodeAndCleanHtml(eppp.Subtitle)) : "") + @"</div>");
                        sb.AppendLine(@"</div>");
                        sb.AppendLine(@"</div>");
                        sb.AppendLine(@"</div>");
                    }
                    sb.AppendLine(@"</a>");
                    sb.AppendLine(@"</li>");
                }
                else if (portfolioProSettings.GridClass == "eppp-portfolio-growl-grid-div")
                {
                    // The growl layout puts an anchor around the media container, then adds a
                    // separate title link and subtitle after it.
                    sb.AppendLine(@"<li class=""" + portfolioProSettings.LiClass + @" " + categoryClass + @""">");
                    // Items without a MediaLink are opened by PictureID; items with one point to
                    // the external URL with its target.
                    if (string.IsNullOrEmpty(eppp.MediaLink))
                    {
                        sb.AppendLine(@"<a class=""eppp-portfolio-thumb-link"" href=""javascript:void(0);"" data-extra-s=""" + eppp.PictureID + @""" data-extra-o=""" + eppp.PictureID + @""">");
                    }
                    else
                    {
                        sb.AppendLine(@"<a class=""eppp-portfolio-thumb-link"" href=""javascript:void(0);"" data-media=""" + HttpUtility.HtmlEncode(eppp.MediaLink) + @""" data-medialinktarget=""" + portfolioProSettings.MediaUrlTarget.Trim() + @""">");
                    }
                    string dataMediaLink = "";
                    // Unlike the left-image layout, the border flag here is set only when neither
                    // a title nor a subtitle will be shown.
                    if (string.IsNullOrEmpty(eppp.Title) || (!portfolioProSettings.ShowTitle))
                    {
                        if (string.IsNullOrEmpty(eppp.Subtitle) || (!portfolioProSettings.ShowSubtitle))
                        {
                            dataMediaLink = " data-medialink_border=false";
                        }

                    }
                    sb.AppendLine(@"<div class=""eppp-portfolio-media-container""" + dataMediaLink + @">");
                    sb.AppendLine(@"<div class=""eppp-portfolio-thumb-container"">");
                    sb.AppendLine(@"<img src=""" + GetThumbPath(portalSettings, ModuleId, eppp.PictureID, eppp.ViewerThumb, supportsWebp) + @""" alt=""" + thumbAlt + @""" />");
                    sb.AppendLine(@"</div>");
                    sb.AppendLine(@"<div class=""eppp-portfolio-title-container eppp-clearfix"">");
                    sb.AppendLine(@"<div class=""eppp-portfolio-caption eppp-portfolio-caption-h3"">");
                    sb.AppendLine(@"<div class=""eppp-portfolio-caption-content"">");

                    // The hover caption shows openLinkMessage for id-based items and
                    // higherThumbMessage for external links.
                    if (string.IsNullOrEmpty(eppp.MediaLink))
                    {
                        sb.AppendLine(@"<div class=""eppp-portfolio-caption-link"">" + openLinkMessage + @"</div>");
                    }
                    else
                    {
                        sb.AppendLine(@"<div class=""eppp-portfolio-caption-link"">" + higherThumbMessage + @"</div>");
                    }
                    sb.AppendLine(@"</div>");
                    sb.AppendLine(@"</div>");
                    sb.AppendLine(@"</div>");
                    sb.AppendLine(@"</div>");
                    sb.AppendLine(@"</a>");
                    // The title link reuses the PictureID attributes, so clicking the title
                    // behaves like clicking the thumbnail. The rule for writing it matches the
                    // left-image layout's title block.
                    if (!String.IsNullOrEmpty(eppp.Title) || !portfolioProSettings.ShowTitle)
                    {
                        sb.AppendLine(@"<a class=""eppp-portfolio-thumb-link"" href=""javascript:void(0);"" data-extra-s=""" + eppp.PictureID + @""" data-extra-o=""" + eppp.PictureID + @""">" + (portfolioProSettings.ShowTitle ? HttpUtility.HtmlEncode(eppp.Title) : "") + @"</a>");
                    }
                    // The subtitle paragraph is skipped only when ShowSubtitle is on and the
                    // subtitle is empty; its cleaned HTML is written unencoded.
                    if (!String.IsNullOrEmpty(eppp.Subtitle) || !portfolioProSettings.ShowSubtitle)
                    {
                        sb.AppendLine(@"<div class=""eppp-portfolio-caption eppp-portfolio-caption-p"">" + (portfolioProSettings.ShowSubtitle ? StringHelpers.DecodeAndCleanHtml(eppp.Subtitle) : "") + @"</div>");
                    }
                    sb.AppendLine(@"</li>");
                }
            }

            // This condition must match the opening block exactly, so that the <ul>, the grid div
            // and the containers are closed only when they were opened.
            if (epage == 1 || openMediainLightBox != 0)
            {
                sb.AppendLine(@"</ul>");
                sb.AppendLine(@"</div>");//closing gallery_grid

                // The load-more block appears only when the items span more than one page and some
                // remain. For example, total 35 with 10 per page and left 25 writes it; a total of
                // 8 does not.
                if (total > portfolioProSettings.ItemsPerPage && left > 0)
                {
                    // The visible button span is empty; the formatted message goes into the hidden
                    // animation span written below.
                    sb.AppendLine(@"<div class=""eppp-portfolio-loader eppp-portfolio-action-button-container"" style=""clear:both;""> <span class=""eppp-portfolio-load-more eppp-portfolio-action-button"" id=""eppp-portfolio-load-more-" + ModuleId.ToString() + @""" > </span> </div>");
                    // These hidden fields carry paging state for the next request. load-epage
                    // holds the running loadedmedia count, and load-lastepage holds epage + 1;
                    // after a deep-link loop that stopped at page 3, it holds 4. The portal id,
                    // module id, rootPath and WebP flag are stored as well, and the load-do field
                    // starts as "N".
                    sb.AppendLine(@"<div class=""eppp-portfolio-load-data""><input type=""hidden"" id=""eppp-portfolio-load-do-" + ModuleId.ToString() + @""" value=""N"" >"
                        + @"<input type=""hidden"" class=""eppp-portfolio-load-epage"" value=""" + loadedmedia + @""" >"
                        + @"<input type=""hidden"" class=""eppp-portfolio-load-lastepage"" value=""" + (epage + 1).ToString() + @""" >"
                        + @"<input type=""hidden"" class=""eppp-portfolio-load-portalid"" value=""" + portalSettings.PortalId + @""" >"
                        + @"<input type=""hidden"" class=""eppp-portfolio-load-moduleid"" value=""" + ModuleId + @""" >"
                        + @"<input type=""hidden"" class=""eppp-portfolio-load-webserviceapraiud"" value=""" + rootPath + @""" >"
                        + @"<input type=""hidden"" class=""eppp-portfolio-load-supportWebp"" value=""" + supportsWebp.ToString().ToLowerInvariant() + @""" >"
                        + @"<div class=""eppp-portfolio-loader-animation eppp-portfolio-action-button-container"" style=""clear:both; display:none;""> <span class=""eppp-portfolio-load-more eppp-portfolio-action-button eppp-portfolio-load-button-margin"" id=""eppp-portfolio-load-more-animation-" + ModuleId.ToString() + @""">" + loadMoreButtonMessage + @"</span> </div>");
                    // This closes the load-data div; the animation container inside it was closed
                    // within the concatenated string.
                    sb.AppendLine(@"</div>");
                }
                // These two closings pair with the data-container div and the item-grid div opened
                // in the first block.
                sb.AppendLine(@"</div>");//closing eppp-portfolio-data-container-div-">
                sb.AppendLine(@"</div>");

                // When an item is to be opened, epppOpenMediaId and an attribute selector on
                // data-extra-s are declared before the grid is set up. defaultFilter is passed
                // only in nested mode without an All button and with at least one category, for
                // example "#eppp-portfolio-menubar-SGID4". The WebP flag is lower-cased so it is a
                // valid JavaScript boolean.
                sb.AppendLine(@"<script type=""text/javascript"">jQuery(function ($) {"
                    + (openMediainLightBox == 0 ? "" : @" var epppOpenMediaId = " + openMediainLightBox + @", epppOpenMediaSelector = ""[data-extra-s='" + openMediainLightBox + @"']"";")
                    + @" $(""#eppp-portfolio-data-grid-div-" + ModuleId.ToString() + @""").epppPortfolioGrid({ moduleId: " + ModuleId.ToString() + @", "
                    + (string.IsNullOrEmpty(filterButtonSelector) ? "" : @"defaultFilter: """ + filterButtonSelector + @""", ")
                    + @"animationType: """ + portfolioProSettings.NestedGalleriesAnimationType
                    + @""", gapVertical: """ + portfolioProSettings.ItemsGapVertical
                    + @""", gapHorizontal: """ + portfolioProSettings.ItemsGapHorizontal
                    + @""", gridAdjustment: """ + portfolioProSettings.GridAdjustment
                    + @""", captionAnimation: """ + portfolioProSettings.CaptionAnimation.ToString()
                    + @""", imagesDisplayType: """ + portfolioProSettings.ImagesDisplayType
                    + @""", supportWebp: " + supportsWebp.ToString().ToLowerInvariant()
                    + @", displayTypeSpeed: """ + portfolioProSettings.DisplayTypeSpeed + @""" }); });</script>");

                // Each branch opens a <script> element that only the shared line after the if/else
                // closes, so that line must stay after both branches.
                if (portfolioProSettings.LightboxType == LightboxTypes.fullpage || portfolioProSettings.LightboxType == LightboxTypes.inline)
                {
                    sb.AppendLine(@"<script type=""text/javascript"">");
                    if (portfolioProSettings.LightboxType == LightboxTypes.inline)
                    {
                        // epppInlinePosition is declared only for inline lightboxes.
                        sb.AppendLine(@"var epppInlinePosition = """ + portfolioProSettings.InlinePosition + @""";");
                    }
                    if (portfolioProSettings.LightboxType != LightboxTypes.inline)
                    {
                        // Fullpage mode declares the lightbox URL and module variables. Inline
                        // mode declares inline-named versions of the same values and shares
                        // epppLightboxPortalId.
                        sb.AppendLine(@"var epppLightboxUrl = """ + rootPath + @"""; var epppLightboxPortalId = " + portalSettings.PortalId + @"; var epppLightboxModuleId = " + ModuleId + @";");
                    }
                    else
                    {
                        sb.AppendLine(@"var epppInlineUrl = """ + rootPath + @"""; var epppLightboxPortalId = " + portalSettings.PortalId + @"; var epppInlineModuleId = " + ModuleId + @";");
                    }
                    // The mode string in epppLightboxSettings follows the same fullpage-or-inline
                    // split as the variables above.
                    sb.AppendLine(@"var epppLightboxSettings = {");
                    if (portfolioProSettings.LightboxType != LightboxTypes.inline)
                    {
                        sb.AppendLine(@"mode: ""fullpage""");
                    }
                    else
                    {
                        sb.AppendLine(@"mode: ""inline""");
                    }
                    sb.AppendLine(@"};");
                }
                else
                {
                    // For the other lightbox types, the class gains the standard suffix only for
                    // LightboxTypes.standard. The caption flag is "true", or an empty string when
                    // neither lightbox flag is set. The image counter setting is lower-cased into
                    // a JavaScript boolean.
                    sb.AppendLine(@"<script type=""text/javascript"">var epppLightboxClass = ""eppp-portfolio-lightbox"
                        + (portfolioProSettings.LightboxType == LightboxTypes.standard ? @" eppp-portfolio-lightbox-standard" : "")
                        + @"""; var epppLightboxCaption = """
                        + (portfolioProSettings.ShowTitleInLightbox || portfolioProSettings.ShowDescriptionInLightbox ? @"true" : "")
                        + @"""; var epppShowImageCounter = " + portfolioProSettings.ShowImageCounter.ToString().ToLower());
                }
                // This line closes whichever script element was opened above. The init functions
                // run only when window.epppPortfolio exists, and they run in the order init,
                // initFilters, initLoadMore, initLightbox for this module id.
                sb.AppendLine(@"jQuery(function ($) { if (window.epppPortfolio) { epppPortfolio.init(" + ModuleId + @"); epppPortfolio.initFilters(" + ModuleId + @"); epppPortfolio.initLoadMore(" + ModuleId + @"); epppPortfolio.initLightbox(" + ModuleId + @"); } });</script>");
            }
            ////PortfolioPro Portfolio
            return sb;
        }
    }
   
}
