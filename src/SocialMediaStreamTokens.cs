/*
 * Turns HTML templates for a social media gallery into output by swapping bracketed placeholders
 * such as [Gallery:Title] for album, item, link, localization and pager values.
 * ScanTemplateForGalleryTokens first collects the distinct token names in a template. Each Replace
 * method then walks that list in order and applies only the cases it knows, so a placeholder whose
 * name was not scanned stays untouched. The header and footer methods handle localization and
 * paging, ReplaceGalleryItemTokens fills an album tile, and ReplaceSingleItemTokens fills a media
 * item for the list or details view with help from the link, neighbour and video-size helpers. The
 * methods are static, keep no shared state and return the rewritten string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlTypes;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web;
using System.Collections.Generic;

using System.Text;
using DotNetNuke;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using LanraVex.Modules.LanraVexGallery.SocialMediaStream;

namespace LanraVex.Modules.LanraVexGallery
{
    public class SocialMediaStreamTokens
    {
        /// <summary>
        /// Collects the name of every "[Name]" token (such as "Gallery:Title" for "[Gallery:Title]"),
        /// the text from a "[" up to the next "]". It recurses until no token is left in the template.
        /// </summary>
        public static void ScanTemplateForGalleryTokens(string HtmlTemplate, ref List<string> tokensList)
        {

            // Only the first '[' and the first ']' after it are used, so in
            // "<b>[Gallery:Title]</b>" the cut is "[Gallery:Title]" and the stored name is
            // "Gallery:Title". A '[' with no later ']' gives an empty cut, and String.Replace then
            // throws ArgumentException, so every '[' in the template must be closed.
            if (HtmlTemplate.Contains("["))
            {
                var Linerepeat = HtmlTemplate.Substring(HtmlTemplate.IndexOf("["));
                Linerepeat = Linerepeat.Substring(0, Linerepeat.IndexOf("]") + 1);
                // Replace drops every copy of the cut, not just the first, so a token used several
                // times is stored once: "[Gallery:Title]<p>[Gallery:Title]</p>" yields one
                // "Gallery:Title" and leaves no '[' for the next pass. This shrinking of the
                // template is also what ends the recursion.
                HtmlTemplate = HtmlTemplate.Replace(Linerepeat, "");

                // Every bracket character is stripped, so for "[a[b]" (a '[' reopened before the
                // first ']') the stored name is "ab".
                Linerepeat = Linerepeat.Replace("[", "").Replace("]", "");

                if (Linerepeat.Contains("[CustomFormatEmbeddedFBVideo("))
                {
                    Linerepeat = Linerepeat.Substring(0, Linerepeat.IndexOf("[CustomFormatEmbeddedFBVideo("));
                }
                // Names enter the list in the order of their first occurrence in the template, and
                // the Replace methods below handle tokens in exactly this order.
                tokensList.Add(Linerepeat);
            }
            else if (HtmlTemplate.Contains("[GalleryHeader:Begin]"))
            {
                var Linerepeat = HtmlTemplate.Substring(HtmlTemplate.IndexOf("[GalleryHeader:Begin]"));
                Linerepeat = Linerepeat.Substring(0, Linerepeat.IndexOf("]") + 1);
                HtmlTemplate = HtmlTemplate.Replace(Linerepeat, "");

                Linerepeat = Linerepeat.Replace("[GalleryHeader:Begin]", "").Replace("]", "");

                if (Linerepeat.Contains("[CustomFormatEmbeddedFBVideo("))
                {
                    Linerepeat = Linerepeat.Substring(0, Linerepeat.IndexOf("[CustomFormatEmbeddedFBVideo("));
                }

                tokensList.Add("[GalleryHeader:Begin]" + Linerepeat);
            }
            else if (HtmlTemplate.Contains("[GalleryFooter:Begin]"))
            {
                var Linerepeat = HtmlTemplate.Substring(HtmlTemplate.IndexOf("[GalleryFooter:Begin]"));
                Linerepeat = Linerepeat.Substring(0, Linerepeat.IndexOf("]") + 1);
                HtmlTemplate = HtmlTemplate.Replace(Linerepeat, "");

                Linerepeat = Linerepeat.Replace("[GalleryFooter:Begin]", "").Replace("]", "");

                if (Linerepeat.Contains("[CustomFormatEmbeddedFBVideo("))
                {
                    Linerepeat = Linerepeat.Substring(0, Linerepeat.IndexOf("[CustomFormatEmbeddedFBVideo("));
                }
                tokensList.Add("[GalleryFooter:Begin]" + Linerepeat);
            }

            // Recursion depth grows by one for each distinct token, since each pass removes one
            // token with all its copies; the list passed in must not be null and is appended to,
            // not cleared.
            if (HtmlTemplate.Contains("[") || HtmlTemplate.Contains("[GalleryHeader:Begin]") || HtmlTemplate.Contains("[GalleryFooter:Begin]"))
            {
                ScanTemplateForGalleryTokens(HtmlTemplate, ref tokensList);
            }
        }

        /// <summary>
        /// Reads the width and height attribute values out of an embed code string, falling back to
        /// 640 by 480. Both come back as text and are placed as they are into the iframe built by
        /// the Gallery:LightBoxType case.
        /// </summary>
        public static VideoIDSize getEmbeddedVideoDimensions(string embedCode)
        {

            var vSize = new VideoIDSize();
            vSize.videoWidth = "640";
            vSize.videoHeight = "480";
            // Parsing happens only when both a width= and a height= attribute are present; with
            // either one missing the defaults stand.
            if (embedCode.Contains("width=\"") || embedCode.Contains("width='"))
            {
                if (embedCode.Contains("height=\"") || embedCode.Contains("height='"))
                {
                    var vWidth = "640";
                    var vHeight = "480";
                    if (embedCode.Contains("width=\""))
                    {
                        // The 7 skips the text width=" itself, so for <iframe width="560"
                        // height="315" src=...> vWidth holds 560" height="315" src=... from here
                        // on.
                        vWidth = embedCode.Substring(embedCode.IndexOf("width=\"") + 7);
                    }
                    else if (embedCode.Contains("width='"))
                    {
                        vWidth = embedCode.Substring(embedCode.IndexOf("width='") + 8);
                    }
                    
                    // The height is looked up inside that remainder rather than the whole embed
                    // code, so the height attribute must come after width; the 8 skips height="
                    // and leaves 315" src=... for the example above.
                    if (embedCode.Contains("height=\""))
                    {
                        vHeight = vWidth.Substring(vWidth.IndexOf("height=\"") + 8);
                    }
                    else if (embedCode.Contains("height='"))
                    {
                        vHeight = vWidth.Substring(vWidth.IndexOf("height='") + 9);
                    }
                    // Each value ends at its first double quote, giving "560" and "315"; whatever
                    // text precedes that quote is returned without any numeric check.
                    if (vWidth.Contains("\""))
                    {
                        vWidth = vWidth.Substring(0, vWidth.IndexOf("\""));
                    }
                    if (vHeight.Contains("\""))
                    {
                        vHeight = vHeight.Substring(0, vHeight.IndexOf("\""));
                    }
                    vSize.videoWidth = vWidth;
                    vSize.videoHeight = vHeight;
                }
            }

            return vSize;
        }

        /// <summary>
        /// Fills the gallery-level header and footer HTML. Only two names in the token list have
        /// any effect here and the rest are ignored; they touch different placeholders, so their
        /// order in the list does not matter.
        /// </summary>
        public static string ReplaceGalleryHeaderFooterTokens(string mediaHtml, List<string> tokensList, StringBuilder sbPageingHtml, string resourceFile)
        {
            foreach (var iToken in tokensList)
            {
                switch (iToken)
                {
                    // Localization runs only when the template carried a [Global:ResourceFile]
                    // token, and this method leaves that marker itself in place. Each
                    // [Localize:Key] is looked up with DotNetNuke's Localization.GetString against
                    // resourceFile.
                    case "Global:ResourceFile":
                        // Each pass takes the first remaining [Localize: tag, reads the key up to
                        // the next ']', and replaces every copy of that exact tag, so two
                        // [Localize:Next] tags cost one lookup. A [Localize: with no closing ']'
                        // gives Substring a length of -1 and throws ArgumentOutOfRangeException.
                        while (mediaHtml.Contains("[Localize:"))
                        {
                            // The 10 is the length of "[Localize:", so the key starts right after
                            // the colon.
                            var langToken = mediaHtml.Substring(mediaHtml.IndexOf("[Localize:") + 10);
                            langToken = langToken.Substring(0, langToken.IndexOf("]"));
                            var localizedText = DotNetNuke.Services.Localization.Localization.GetString(langToken, resourceFile);
                            mediaHtml = mediaHtml.Replace("[Localize:" + langToken + "]", localizedText);
                        }
                        break;
                    // The token that triggers this is Gallery:PaginationMenu, but the placeholder
                    // filled is [GalleryPagination:HTML], so a template needs both to get the
                    // pager; sbPageingHtml must not be null when the token is present.
                    case "Gallery:PaginationMenu":
                        mediaHtml = mediaHtml.Replace("[GalleryPagination:HTML]", sbPageingHtml.ToString());
                        break;
                }
            }
            return mediaHtml;
        }

        /// <summary>
        /// Fills one album's tile from socialStreamAlbum and the album-level settings.
        /// portalSettings, tabId, useFriendlyUrls and socialParams matter only for
        /// Gallery:LinkHREF. Simple placeholders are replaced in every copy, and names with no case
        /// fall to default and leave their placeholders as they are.
        /// </summary>
        public static string ReplaceGalleryItemTokens(PortalSettings portalSettings, int tabId, string mediaHtml, SocialStreamAlbum socialStreamAlbum, List<string> tokensList, SocialMediaStreamSettings socialMediaStreamSettings, string resourceFile, bool useFriendlyUrls, string socialParams)
        {
            foreach (var iToken in tokensList)
            {
                switch (iToken)
                {
                    case "Global:ResourceFile":
                        while (mediaHtml.Contains("[Localize:"))
                        {
                            var langToken = mediaHtml.Substring(mediaHtml.IndexOf("[Localize:") + 10);
                            langToken = langToken.Substring(0, langToken.IndexOf("]"));
                            var localizedText = DotNetNuke.Services.Localization.Localization.GetString(langToken, resourceFile);
                            mediaHtml = mediaHtml.Replace("[Localize:" + langToken + "]", localizedText);
                        }

                        break;
                    case "Gallery:ModuleId":
                        mediaHtml = mediaHtml.Replace("[Gallery:ModuleId]", socialMediaStreamSettings.ModuleId.ToString());
                        break;

                    // When the title is shown and AlbumTitleLimit is above zero, the name first
                    // goes through StringHelpers.stringCut with that limit; zero or below means
                    // the full name. Either way it is HTML-encoded, and a hidden title becomes
                    // empty text.
                    case "Gallery:Title":
                        if (socialMediaStreamSettings.AlbumDisplayTitle)
                        {
                            if (socialMediaStreamSettings.AlbumTitleLimit > 0)
                            {
                                mediaHtml = mediaHtml.Replace("[Gallery:Title]", HttpUtility.HtmlEncode(StringHelpers.stringCut(socialStreamAlbum.Name, socialMediaStreamSettings.AlbumTitleLimit)));
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace("[Gallery:Title]", HttpUtility.HtmlEncode(socialStreamAlbum.Name));
                            }
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("[Gallery:Title]", "");
                        }
                        break;
                    // TitleBegin and TitleEnd do the same work, so whichever comes first in the
                    // list handles the pair and the other then finds no markers and does nothing.
                    // The pair is handled only when both markers are present; a lone marker stays
                    // in the output.
                    case "Gallery:TitleBegin":
                        if (mediaHtml.Contains("[Gallery:TitleBegin]") && mediaHtml.Contains("[Gallery:TitleEnd]"))
                        {
                            // A shown title with a blank name counts as hidden; Name must not be
                            // null, because Trim is called on it.
                            if (socialMediaStreamSettings.AlbumDisplayTitle && !string.IsNullOrEmpty(socialStreamAlbum.Name.Trim()))
                            {
                                mediaHtml = mediaHtml.Replace("[Gallery:TitleBegin]", "");
                                mediaHtml = mediaHtml.Replace("[Gallery:TitleEnd]", "");
                            }
                            else
                            {
                                // Hidden: cut from the first [Gallery:TitleBegin] through the
                                // first [Gallery:TitleEnd] after it, 18 being the length of
                                // "[Gallery:TitleEnd]", so
                                // "<h3>[Gallery:TitleBegin]<b>x</b>[Gallery:TitleEnd]</h3>"
                                // becomes "<h3></h3>". Replace removes every identical copy of
                                // that block, but differing blocks later in the HTML remain.
                                var tBegin = "";
                                tBegin = mediaHtml.Substring(mediaHtml.IndexOf("[Gallery:TitleBegin]"));
                                tBegin = tBegin.Substring(0, tBegin.IndexOf("[Gallery:TitleEnd]") + 18);
                                mediaHtml = mediaHtml.Replace(tBegin, "");
                            }
                        }
                        break;
                    case "Gallery:TitleEnd":
                        if (mediaHtml.Contains("[Gallery:TitleBegin]") && mediaHtml.Contains("[Gallery:TitleEnd]"))
                        {
                            if (socialMediaStreamSettings.AlbumDisplayTitle && !string.IsNullOrEmpty(socialStreamAlbum.Name.Trim()))
                            {
                                mediaHtml = mediaHtml.Replace("[Gallery:TitleEnd]", "");
                                mediaHtml = mediaHtml.Replace("[Gallery:TitleBegin]", "");
                            }
                            else
                            {
                                var tBegin = "";
                                tBegin = mediaHtml.Substring(mediaHtml.IndexOf("[Gallery:TitleBegin]"));
                                tBegin = tBegin.Substring(0, tBegin.IndexOf("[Gallery:TitleEnd]") + 18);
                                mediaHtml = mediaHtml.Replace(tBegin, "");
                            }
                        }
                        break;
                    // Keeps the wrapped content and drops the markers when
                    // AlbumDisplayLinkToOriginalPost is on and OriginalPostUrl is non-empty;
                    // otherwise it removes the whole block, 31 being the length of
                    // "[Gallery:LinkToOriginalPostEnd]". Like the title pair, it acts only when
                    // both markers are present.
                    case "Gallery:LinkToOriginalPostBegin":
                        if (mediaHtml.Contains("[Gallery:LinkToOriginalPostBegin]") && mediaHtml.Contains("[Gallery:LinkToOriginalPostEnd]"))
                        {
                            if (socialMediaStreamSettings.AlbumDisplayLinkToOriginalPost && !string.IsNullOrEmpty(socialStreamAlbum.OriginalPostUrl))
                            {
                                mediaHtml = mediaHtml.Replace("[Gallery:LinkToOriginalPostEnd]", "");
                                mediaHtml = mediaHtml.Replace("[Gallery:LinkToOriginalPostBegin]", "");
                            }
                            else
                            {
                                var tBegin = "";
                                tBegin = mediaHtml.Substring(mediaHtml.IndexOf("[Gallery:LinkToOriginalPostBegin]"));
                                tBegin = tBegin.Substring(0, tBegin.IndexOf("[Gallery:LinkToOriginalPostEnd]") + 31);
                                mediaHtml = mediaHtml.Replace(tBegin, "");
                            }
                        }
                        break;
                    // Fills [Gallery:LinkToOriginalPostEnd] with the attribute-encoded
                    // OriginalPostUrl under the same two conditions, else with empty text; this
                    // case does not need the Begin marker.
                    case "Gallery:LinkToOriginalPostEnd":
                        if (socialMediaStreamSettings.AlbumDisplayLinkToOriginalPost && !string.IsNullOrEmpty(socialStreamAlbum.OriginalPostUrl))
                        {
                            mediaHtml = mediaHtml.Replace("[Gallery:LinkToOriginalPostEnd]", HttpUtility.HtmlAttributeEncode(socialStreamAlbum.OriginalPostUrl));
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("[Gallery:LinkToOriginalPostEnd]", "");
                        }
                        break;
                    // HtmlAttributeEncode escapes characters such as quotes and '&' so the value
                    // can sit inside a quoted attribute.
                    case "Gallery:Thumbnail":
                        mediaHtml = mediaHtml.Replace("[Gallery:Thumbnail]", HttpUtility.HtmlAttributeEncode(socialStreamAlbum.Thumbnail));
                        break;
                    // Original uses the album's own ThumbnailWidth text, Medium writes 320 and
                    // Large writes 600; any other size setting leaves [Gallery:ThumbnailSizeWidth]
                    // in the output.
                    case "Gallery:ThumbnailSizeWidth":
                        if (socialMediaStreamSettings.AlbumLevelThumbnailSize == SocialMediaStreamThumbnailSize.Original)
                        {
                            mediaHtml = mediaHtml.Replace("[Gallery:ThumbnailSizeWidth]", HttpUtility.HtmlAttributeEncode(socialStreamAlbum.ThumbnailWidth));
                        }
                        else if (socialMediaStreamSettings.AlbumLevelThumbnailSize == SocialMediaStreamThumbnailSize.Medium)
                        {
                            mediaHtml = mediaHtml.Replace("[Gallery:ThumbnailSizeWidth]", "320");
                        }
                        else if (socialMediaStreamSettings.AlbumLevelThumbnailSize == SocialMediaStreamThumbnailSize.Large)
                        {
                            mediaHtml = mediaHtml.Replace("[Gallery:ThumbnailSizeWidth]", "600");
                        }
                        break;
                    // Friendly form: for tab 55, ModuleId 412, album Id 77 and empty socialParams,
                    // the path "~/Default.aspx?tab=55/mid/412/album-id/77" goes to the friendly
                    // URL provider together with the tab fetched by TabController.GetTab for
                    // portalSettings.PortalId. socialParams is appended exactly as given.
                    case "Gallery:LinkHREF":
                        var linkHref = "";
                        if (useFriendlyUrls)
                        {
                            var postParams = "/mid/" + socialMediaStreamSettings.ModuleId.ToString() + "/album-id/" + socialStreamAlbum.Id + socialParams;
                            linkHref = DotNetNuke.Services.Url.FriendlyUrl.FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(tabId, portalSettings.PortalId, false), "~/Default.aspx?tab=" + tabId.ToString() + postParams);
                        }
                        else
                        {
                            // Standard form: NavigateURL gets mid=412 and album-id=77 as separate
                            // parameters plus socialParams with every '&' removed, so socialParams
                            // must not be null even when empty.
                            var arrParams = new string[] { "mid=" + socialMediaStreamSettings.ModuleId.ToString(), "album-id=" + socialStreamAlbum.Id, socialParams.Replace("&", "") };
                            linkHref = DotNetNuke.Common.Globals.NavigateURL(tabId, "", arrParams);
                        }
                        mediaHtml = mediaHtml.Replace("[Gallery:LinkHREF]", linkHref);
                        break;
                    // ImageCount is printed only when AlbumDisplayNumberOfImageItems is set;
                    // otherwise the placeholder becomes empty.
                    case "Gallery:NumberOfItems":
                        if (socialMediaStreamSettings.AlbumDisplayNumberOfImageItems)
                        {
                            mediaHtml = mediaHtml.Replace("[Gallery:NumberOfItems]", socialStreamAlbum.ImageCount.ToString());
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("[Gallery:NumberOfItems]", "");
                        }
                        break;
                    // There is no case for Gallery:NoOfItemsLabelEnd, so this Begin token alone
                    // drives the pair: the wrapped label is kept when item counts are shown, else
                    // the block is removed, 27 being the length of "[Gallery:NoOfItemsLabelEnd]".
                    case "Gallery:NoOfItemsLabelBegin":
                        if (mediaHtml.Contains("[Gallery:NoOfItemsLabelBegin]") && mediaHtml.Contains("[Gallery:NoOfItemsLabelEnd]"))
                        {
                            if (socialMediaStreamSettings.AlbumDisplayNumberOfImageItems)
                            {
                                mediaHtml = mediaHtml.Replace("[Gallery:NoOfItemsLabelEnd]", "");
                                mediaHtml = mediaHtml.Replace("[Gallery:NoOfItemsLabelBegin]", "");
                            }
                            else
                            {
                                var tBegin = string.Empty;
                                tBegin = mediaHtml.Substring(mediaHtml.IndexOf("[Gallery:NoOfItemsLabelBegin]"));
                                tBegin = tBegin.Substring(0, tBegin.IndexOf("[Gallery:NoOfItemsLabelEnd]") + 27);
                                mediaHtml = mediaHtml.Replace(tBegin, "");
                            }
                        }
                        break;
                    // Unknown names, including the Localize:Key entries the scan also produces,
                    // move on to the next token; continue here has the same effect as break.
                    default:
                        continue;
                }
            }
            return mediaHtml;
        }

        /// <summary>
        /// Fills one media item's HTML for the item list (inDetails false) or the details view
        /// (inDetails true); the flag picks between the Items and Details settings. streamAlbum may
        /// be null, and then the album title and link come out empty. socialStreamMediaList is used
        /// only by the previous and next link tokens.
        /// </summary>
        public static string ReplaceSingleItemTokens(PortalSettings portalSettings, int tabId, string mediaHtml, SocialStreamMedia streamMedia, List<string> tokensList, SocialMediaStreamSettings socialMediaStreamSettings, string resourceFile, bool useFriendlyUrls, string socialParams, bool inDetails, List<SocialStreamMedia> socialStreamMediaList, SocialStreamAlbum streamAlbum)
        {
            foreach (var iToken in tokensList)
            {
                switch (iToken)
                {
                    case "Global:ResourceFile":
                        while (mediaHtml.Contains("[Localize:"))
                        {
                            var langToken = mediaHtml.Substring(mediaHtml.IndexOf("[Localize:") + 10);
                            langToken = langToken.Substring(0, langToken.IndexOf("]"));
                            var localizedText = DotNetNuke.Services.Localization.Localization.GetString(langToken, resourceFile);
                            mediaHtml = mediaHtml.Replace("[Localize:" + langToken + "]", localizedText);
                        }
                        break;
                    case "Gallery:ModuleId":
                        mediaHtml = mediaHtml.Replace("[Gallery:ModuleId]", socialMediaStreamSettings.ModuleId.ToString());
                        break;
                    // Unlike the album tile, the title here ignores AlbumDisplayTitle and
                    // AlbumTitleLimit and prints the full encoded album name whenever an album is
                    // given.
                    case "Gallery:Title":
                        if (streamAlbum != null)
                        {
                            mediaHtml = mediaHtml.Replace("[Gallery:Title]", HttpUtility.HtmlEncode(streamAlbum.Name));
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("[Gallery:Title]", "");
                        }

                        break;
                    case "Gallery:LinkHREF":
                        var linkHref = "";
                        // With no album the link stays empty text and the placeholder is cleared;
                        // the URL shapes match Gallery:LinkHREF in ReplaceGalleryItemTokens.
                        if (streamAlbum != null)
                        {
                            if (useFriendlyUrls)
                            {
                                var postParams = "/mid/" + socialMediaStreamSettings.ModuleId.ToString() + "/album-id/" + streamAlbum.Id + socialParams;
                                linkHref = DotNetNuke.Services.Url.FriendlyUrl.FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(tabId, portalSettings.PortalId, false), "~/Default.aspx?tab=" + tabId.ToString() + postParams);
                            }
                            else
                            {
                                var arrParams = new string[] { "mid=" + socialMediaStreamSettings.ModuleId.ToString(), "album-id=" + streamAlbum.Id, socialParams.Replace("&", "") };
                                linkHref = DotNetNuke.Common.Globals.NavigateURL(tabId, "", arrParams);
                            }
                        }
                        mediaHtml = mediaHtml.Replace("[Gallery:LinkHREF]", linkHref);
                        break;
                    // The details view follows DetailsDisplayTitle and prints the full encoded
                    // name. The list view follows ItemsDisplayTitle and applies
                    // StringHelpers.stringCut only when ItemsTitleLimit is above zero.
                    case "Gallery:ItemBylineText":
                        if (inDetails)
                        {
                            if (socialMediaStreamSettings.DetailsDisplayTitle)
                            {
                                mediaHtml = mediaHtml.Replace("[Gallery:ItemBylineText]", HttpUtility.HtmlEncode(streamMedia.Name));
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace("[Gallery:ItemBylineText]", "");
                            }
                        }
                        else
                        {
                            if (socialMediaStreamSettings.ItemsDisplayTitle && socialMediaStreamSettings.ItemsTitleLimit > 0)
                            {
                                mediaHtml = mediaHtml.Replace("[Gallery:ItemBylineText]", HttpUtility.HtmlEncode(StringHelpers.stringCut(streamMedia.Name, socialMediaStreamSettings.ItemsTitleLimit)));
                            }
                            else
                            {
                                if (socialMediaStreamSettings.ItemsDisplayTitle)
                                    mediaHtml = mediaHtml.Replace("[Gallery:ItemBylineText]", HttpUtility.HtmlEncode(streamMedia.Name));

                                else if (!socialMediaStreamSettings.ItemsDisplayTitle)
                                    mediaHtml = mediaHtml.Replace("[Gallery:ItemBylineText]", "");
                            }
                        }
                        break;
                    // The heading text is the item name, blanked when the current view hides
                    // titles; there is no case for Gallery:HeadingEnd, so this token alone handles
                    // the pair.
                    case "Gallery:HeadingBegin":
                        var tHeading = streamMedia.Name;
                        if (inDetails && !socialMediaStreamSettings.DetailsDisplayTitle)
                        {
                            tHeading = string.Empty;
                        }
                        else if (!inDetails && !socialMediaStreamSettings.ItemsDisplayTitle)
                        {
                            tHeading = string.Empty;
                        }

                        if (mediaHtml.Contains("[Gallery:HeadingBegin]") && mediaHtml.Contains("[Gallery:HeadingEnd]"))
                        {
                            // An empty heading removes everything from [Gallery:HeadingBegin]
                            // through [Gallery:HeadingEnd], 20 being that end marker's length;
                            // otherwise only the markers go. A name made only of spaces counts as
                            // present here, because it is not trimmed.
                            if (string.IsNullOrEmpty(tHeading))
                            {
                                var tBegin = string.Empty;
                                tBegin = mediaHtml.Substring(mediaHtml.IndexOf("[Gallery:HeadingBegin]"));
                                tBegin = tBegin.Substring(0, tBegin.IndexOf("[Gallery:HeadingEnd]") + 20);
                                mediaHtml = mediaHtml.Replace(tBegin, "");
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace("[Gallery:HeadingEnd]", "");
                                mediaHtml = mediaHtml.Replace("[Gallery:HeadingBegin]", "");
                            }
                        }
                        break;
                    // Uses the same blanking as the heading, but the outcome is reversed: a hidden
                    // or blank title keeps the wrapped content and drops the markers, while a
                    // title with text removes the whole block, 27 being the length of
                    // "[Gallery:ItemBylineTextEnd]". Trim makes a name of spaces count as blank,
                    // and Name must not be null when titles are shown.
                    case "Gallery:ItemBylineTextBegin":
                        var tBtext = streamMedia.Name;
                        if (inDetails)
                        {
                            if (!socialMediaStreamSettings.DetailsDisplayTitle)
                                tBtext = string.Empty;
                        }
                        else
                        {
                            if (!socialMediaStreamSettings.ItemsDisplayTitle)
                                tBtext = string.Empty;
                        }

                        if (mediaHtml.Contains("[Gallery:ItemBylineTextBegin]") && mediaHtml.Contains("[Gallery:ItemBylineTextEnd]"))
                        {
                            if (string.IsNullOrEmpty(tBtext.Trim()))
                            {
                                mediaHtml = mediaHtml.Replace("[Gallery:ItemBylineTextBegin]", "");
                                mediaHtml = mediaHtml.Replace("[Gallery:ItemBylineTextEnd]", "");
                            }
                            else
                            {
                                var tBegin = string.Empty;
                                tBegin = mediaHtml.Substring(mediaHtml.IndexOf("[Gallery:ItemBylineTextBegin]"));
                                tBegin = tBegin.Substring(0, tBegin.IndexOf("[Gallery:ItemBylineTextEnd]") + 27);
                                mediaHtml = mediaHtml.Replace(tBegin, "");
                            }
                        }
                        break;
                    // Uses the same pair handling as for albums, with
                    // DetailsDisplayLinkToOriginalPost deciding in the details view and
                    // ItemsDisplayLinkToOriginalPost in the list; both also need a non-empty
                    // OriginalPostUrl.
                    case "Gallery:LinkToOriginalPostBegin":
                        if (inDetails)
                        {
                            if (mediaHtml.Contains("[Gallery:LinkToOriginalPostBegin]") && mediaHtml.Contains("[Gallery:LinkToOriginalPostEnd]"))
                            {
                                if (socialMediaStreamSettings.DetailsDisplayLinkToOriginalPost && !string.IsNullOrEmpty(streamMedia.OriginalPostUrl))
                                {
                                    mediaHtml = mediaHtml.Replace("[Gallery:LinkToOriginalPostEnd]", "");
                                    mediaHtml = mediaHtml.Replace("[Gallery:LinkToOriginalPostBegin]", "");
                                }
                                else
                                {
                                    var tBegin = "";
                                    tBegin = mediaHtml.Substring(mediaHtml.IndexOf("[Gallery:LinkToOriginalPostBegin]"));
                                    tBegin = tBegin.Substring(0, tBegin.IndexOf("[Gallery:LinkToOriginalPostEnd]") + 31);
                                    mediaHtml = mediaHtml.Replace(tBegin, "");
                                }
                            }
                        }
                        else
                        {
                            if (mediaHtml.Contains("[Gallery:LinkToOriginalPostBegin]") && mediaHtml.Contains("[Gallery:LinkToOriginalPostEnd]"))
                            {
                                if (socialMediaStreamSettings.ItemsDisplayLinkToOriginalPost && !string.IsNullOrEmpty(streamMedia.OriginalPostUrl))
                                {
                                    mediaHtml = mediaHtml.Replace("[Gallery:LinkToOriginalPostEnd]", "");
                                    mediaHtml = mediaHtml.Replace("[Gallery:LinkToOriginalPostBegin]", "");
                                }
                                else
                                {
                                    var tBegin = "";
                                    tBegin = mediaHtml.Substring(mediaHtml.IndexOf("[Gallery:LinkToOriginalPostBegin]"));
                                    tBegin = tBegin.Substring(0, tBegin.IndexOf("[Gallery:LinkToOriginalPostEnd]") + 31);
                                    mediaHtml = mediaHtml.Replace(tBegin, "");
                                }
                            }
                        }
                        break;
                    // Fills the End marker with the encoded item URL under the same view-dependent
                    // conditions, else with empty text; like the album version it does not need
                    // the Begin marker.
                    case "Gallery:LinkToOriginalPostEnd":
                        if (inDetails)
                        {
                            if (socialMediaStreamSettings.DetailsDisplayLinkToOriginalPost && !string.IsNullOrEmpty(streamMedia.OriginalPostUrl))
                            {
                                mediaHtml = mediaHtml.Replace("[Gallery:LinkToOriginalPostEnd]", HttpUtility.HtmlAttributeEncode(streamMedia.OriginalPostUrl));
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace("[Gallery:LinkToOriginalPostEnd]", "");
                            }
                        }
                        else
                        {
                            if (socialMediaStreamSettings.ItemsDisplayLinkToOriginalPost && !string.IsNullOrEmpty(streamMedia.OriginalPostUrl))
                            {
                                mediaHtml = mediaHtml.Replace("[Gallery:LinkToOriginalPostEnd]", HttpUtility.HtmlAttributeEncode(streamMedia.OriginalPostUrl));
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace("[Gallery:LinkToOriginalPostEnd]", "");
                            }
                        }
                        break;
                    // When Images is null or empty, the item's single Picture is used instead,
                    // encoded for an attribute.
                    case "Gallery:ItemPicture":
                        if (streamMedia.Images != null && streamMedia.Images.Count > 0)
                        {
                            if (inDetails)
                            {
                                // The details view takes the widest image; LINQ ordering is
                                // stable, so among equal widths the first one in Images wins.
                                mediaHtml = mediaHtml.Replace("[Gallery:ItemPicture]", HttpUtility.HtmlAttributeEncode(streamMedia.Images.OrderByDescending(m => m.Width).First().Source));
                            }
                            else
                            {
                                // The list view starts from the narrowest image, which is what
                                // Original and any other unmatched size setting end up with.
                                var itemOriginalImage = streamMedia.Images.OrderBy(m => m.Width).First();
                                // Medium prefers the first image exactly 320 high, then the first
                                // exactly 320 wide, and with neither it keeps the narrowest. For
                                // images 130x97, 320x240 and 720x540 it picks the 320-wide one.
                                if (socialMediaStreamSettings.ItemLevelThumbnailSize == SocialMediaStreamThumbnailSize.Medium && streamMedia.Images.Any(m => m.Height == 320))
                                {
                                    itemOriginalImage = streamMedia.Images.FirstOrDefault(m => m.Height == 320);
                                }
                                else if (socialMediaStreamSettings.ItemLevelThumbnailSize == SocialMediaStreamThumbnailSize.Medium && streamMedia.Images.Any(m => m.Width == 320))
                                {
                                    itemOriginalImage = streamMedia.Images.FirstOrDefault(m => m.Width == 320);
                                }
                                else if (socialMediaStreamSettings.ItemLevelThumbnailSize == SocialMediaStreamThumbnailSize.Large)
                                {
                                    // Large prefers the first image exactly 600 high, else the
                                    // tallest; for the three images above that is the 720x540 one.
                                    if (streamMedia.Images.Any(m => m.Height == 600))
                                    {
                                        itemOriginalImage = streamMedia.Images.FirstOrDefault(m => m.Height == 600);
                                    }
                                    else
                                    {
                                        itemOriginalImage = streamMedia.Images.OrderByDescending(m => m.Height).First();
                                    }

                                }
                                mediaHtml = mediaHtml.Replace("[Gallery:ItemPicture]", HttpUtility.HtmlAttributeEncode(itemOriginalImage.Source));
                            }
                        }
                        else
                            mediaHtml = mediaHtml.Replace("[Gallery:ItemPicture]", HttpUtility.HtmlAttributeEncode(streamMedia.Picture));

                        break;
                    case "Gallery:ItemPictureSizeWidth":
                        // No case writes this placeholder when Images is null or empty, so it then
                        // stays in the output.
                        if (streamMedia.Images != null && streamMedia.Images.Count > 0)
                        {
                            if (inDetails)
                            {
                                // The details view reports the widest image's Width, the same
                                // image Gallery:ItemPicture picks.
                                mediaHtml = mediaHtml.Replace("[Gallery:ItemPictureSizeWidth]", streamMedia.Images.OrderByDescending(m => m.Width).First().Width.ToString());
                            }
                            else
                            {
                                // In the list view, Medium writes 320 under the same match rules
                                // as Gallery:ItemPicture, and Large always writes 600.
                                var itemOriginalImage = streamMedia.Images.OrderBy(m => m.Width).First();
                                if (socialMediaStreamSettings.ItemLevelThumbnailSize == SocialMediaStreamThumbnailSize.Medium && streamMedia.Images.Any(m => m.Height == 320))
                                {
                                    mediaHtml = mediaHtml.Replace("[Gallery:ItemPictureSizeWidth]", "320");
                                }
                                else if (socialMediaStreamSettings.ItemLevelThumbnailSize == SocialMediaStreamThumbnailSize.Medium && streamMedia.Images.Any(m => m.Width == 320))
                                {
                                    mediaHtml = mediaHtml.Replace("[Gallery:ItemPictureSizeWidth]", "320");
                                }
                                else if (socialMediaStreamSettings.ItemLevelThumbnailSize == SocialMediaStreamThumbnailSize.Large)
                                {
                                    mediaHtml = mediaHtml.Replace("[Gallery:ItemPictureSizeWidth]", "600");
                                }

                                // This runs in every list-view case, but once an earlier branch
                                // has replaced the placeholder nothing is left to match, so the
                                // narrowest width is only a fallback, for example with Original.
                                mediaHtml = mediaHtml.Replace("[Gallery:ItemPictureSizeWidth]", itemOriginalImage.Width.ToString());
                            }
                        }
                        break;
                    // The item link is always built, then used only in the list view with
                    // DisplayDetails on; in the details view, or with details turned off, the
                    // placeholder becomes empty.
                    case "Gallery:ItemLinkHREF":
                        var itemLinkHref = "";
                        itemLinkHref = convertLinkHref(portalSettings, socialMediaStreamSettings.ModuleId, tabId, streamMedia, useFriendlyUrls, socialMediaStreamSettings.DisplayAlbums, socialParams);
                        if (socialMediaStreamSettings.DisplayDetails && !inDetails)
                        {
                            mediaHtml = mediaHtml.Replace("[Gallery:ItemLinkHREF]", itemLinkHref);
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("[Gallery:ItemLinkHREF]", "");
                        }
                        break;
                    // An item with no name gets the fixed text Gallery Item. Otherwise the name
                    // goes through StringHelpers.DecodeAndCleanHtml and, unlike the byline, is not
                    // HTML-encoded here.
                    case "Gallery:ItemText":
                        if (string.IsNullOrEmpty(streamMedia.Name))
                        {
                            mediaHtml = mediaHtml.Replace("[Gallery:ItemText]", "Gallery Item");
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("[Gallery:ItemText]", StringHelpers.DecodeAndCleanHtml(streamMedia.Name));
                        }
                        break;
                    // Tracing the three alternatives, the wrapped title link is kept and only its
                    // markers removed unless the lightbox is Native and the view is either the
                    // details view or a list with details turned off. Examples: DisplayDetails on,
                    // list view, any lightbox: kept; DisplayDetails off with Native: cut.
                    case "Gallery:LinkTitleBegin":
                        if ((socialMediaStreamSettings.DisplayDetails && !inDetails) || (!socialMediaStreamSettings.DisplayDetails && socialMediaStreamSettings.LightboxType != SocialMediaStreamLightBoxType.Native) || (socialMediaStreamSettings.DisplayDetails && inDetails != false && socialMediaStreamSettings.LightboxType != SocialMediaStreamLightBoxType.Native))
                        {
                            mediaHtml = mediaHtml.Replace("[Gallery:LinkTitleBegin]", "").Replace("[Gallery:LinkTitleEnd]", "");
                        }
                        else
                        {
                            // When cutting, a missing marker skips the token; the cut reaches the
                            // end of the first [Gallery:LinkTitleEnd] after the Begin marker, 22
                            // being its length.
                            if (!mediaHtml.Contains("[Gallery:LinkTitleBegin]") || !mediaHtml.Contains("[Gallery:LinkTitleEnd]")) continue;
                            var innerHTML = string.Empty;
                            innerHTML = mediaHtml.Substring(mediaHtml.IndexOf("[Gallery:LinkTitleBegin]"));
                            innerHTML = innerHTML.Substring(0, innerHTML.IndexOf("[Gallery:LinkTitleEnd]") + 22);
                            mediaHtml = mediaHtml.Replace(innerHTML, "");
                        }
                        break;
                    // Takes the embedded video path in exactly the cases where
                    // Gallery:LinkTitleBegin cuts the title link: Native in the details view, or
                    // Native with details turned off. In every other case the
                    // [CustomFormatEmbeddedFBVideo( block is removed instead.
                    case "Gallery:LightBoxType":
                        if ((socialMediaStreamSettings.DisplayDetails && (socialMediaStreamSettings.LightboxType == SocialMediaStreamLightBoxType.Native) && inDetails != false) || (!socialMediaStreamSettings.DisplayDetails && (socialMediaStreamSettings.LightboxType == SocialMediaStreamLightBoxType.Native)))
                        {

                            if (streamMedia.FacebookVideo != null)
                            {

                                // Needs both the opening marker and a ')]' somewhere in the HTML.
                                // The iframe size comes from the width and height in the video's
                                // embed_html via getEmbeddedVideoDimensions, or 640 by 480 when
                                // they are absent.
                                if (!mediaHtml.Contains("[CustomFormatEmbeddedFBVideo(") || !mediaHtml.Contains(")]"))
                                    continue;
                                var vSize = getEmbeddedVideoDimensions(streamMedia.FacebookVideo.embed_html);

                                var str = string.Empty;
                                str = mediaHtml.Substring(mediaHtml.IndexOf("[CustomFormatEmbeddedFBVideo("));
                                str = str.Substring(0, str.IndexOf(")]") + 18);
                                // The video's permalink_url, a default_size flag and the parsed
                                // width are URL-encoded together as one video_id value through
                                // Server.UrlEncode, so HttpContext.Current must be available.
                                var fbURL = "http://www.facebook.com/video/embed?video_id=" + System.Web.HttpContext.Current.Server.UrlEncode("http://www.facebook.com" + streamMedia.FacebookVideo.permalink_url + "&default_size=true&width=" + vSize.videoWidth);
                                // The iframe gets the parsed width and height, a wrapping div caps
                                // its width at the same number of pixels, and every inserted value
                                // is attribute-encoded.
                                mediaHtml = mediaHtml.Replace(str, "<div style=\"max-width:" + HttpUtility.HtmlAttributeEncode(vSize.videoWidth) + "px\"><iframe src=\"" + HttpUtility.HtmlAttributeEncode(fbURL) + "\" width=\"" + HttpUtility.HtmlAttributeEncode(vSize.videoWidth) +
                                                                   "\" height=\"" + HttpUtility.HtmlAttributeEncode(vSize.videoHeight) +
                                                                   "\" frameborder=\"0\" allowfullscreen=\"1\"></iframe></div>");
                            }
                            else
                            {
                                // An item without a video keeps whatever the block wraps: the
                                // opening marker is dropped and every ')]' in the HTML is removed,
                                // not only the one closing this block.
                                mediaHtml = mediaHtml.Replace("[CustomFormatEmbeddedFBVideo(", "").Replace(")]", "");
                            }
                        }
                        else
                        {
                            // Outside the Native cases the block is cut the same way as in the
                            // video branch and replaced with nothing; a missing marker skips the
                            // token.
                            if (!mediaHtml.Contains("[CustomFormatEmbeddedFBVideo(") || !mediaHtml.Contains(")]"))
                                continue;
                            var str = string.Empty;
                            str = mediaHtml.Substring(mediaHtml.IndexOf("[CustomFormatEmbeddedFBVideo("));
                            str = str.Substring(0, str.IndexOf(")]") + 18);
                            mediaHtml = mediaHtml.Replace(str, "");
                        }
                        break;
                    // Previous and next wrap around the list: before the first item comes the
                    // last, and after the last comes the first. Both links are built by
                    // convertLinkHref, so they take the same friendly or standard URL form as
                    // Gallery:ItemLinkHREF, and socialStreamMediaList must hold at least one item.
                    case "Gallery:PreviousItemPictureHREF":
                        var previousRecord = GetPreviousRecord(socialStreamMediaList, streamMedia);
                        mediaHtml = mediaHtml.Replace("[Gallery:PreviousItemPictureHREF]", convertLinkHref(portalSettings, socialMediaStreamSettings.ModuleId, tabId, previousRecord, useFriendlyUrls, socialMediaStreamSettings.DisplayAlbums, socialParams));
                        break;
                    case "Gallery:NextItemPictureHREF":
                        var nextRecord = GetNextRecord(socialStreamMediaList, streamMedia);
                        mediaHtml = mediaHtml.Replace("[Gallery:NextItemPictureHREF]", convertLinkHref(portalSettings, socialMediaStreamSettings.ModuleId, tabId, nextRecord, useFriendlyUrls, socialMediaStreamSettings.DisplayAlbums, socialParams));
                        break;
                    // As in the album method, names without a case, such as Localize:Key entries,
                    // pass through here untouched.
                    default:
                        continue;
                }
            }

            return mediaHtml;
        }

        /// <summary>
        /// Builds the link to one media item's details, carrying the module, the item and optional
        /// parent and video parts. The two URL forms differ: a Facebook item gets parent-id only in
        /// the friendly form, while a Flickr item gets it in both forms but only when albums are
        /// displayed.
        /// </summary>
        private static string convertLinkHref(PortalSettings portalSettings, int moduleId, int tabId, SocialStreamMedia streamMedia, bool useFriendlyUrls, bool displayAlbums, string socialParams)
        {
            var linkHref = "";
            if (useFriendlyUrls)
            {
                // For moduleId 412, a Facebook video with ParentId 7 and Id 9, and empty
                // socialParams, this gives /mid/412/parent-id/7/media-type/video/item-id/9; a
                // Flickr photo with displayAlbums off gives /mid/412/item-id/9.
                var postParams = "/mid/" + moduleId +
                                 ((streamMedia.StreamService == SocialMediaStreamService.Flickr && displayAlbums) || streamMedia.StreamService == SocialMediaStreamService.Facebook ? "/parent-id/" + streamMedia.ParentId : "") +
                                 (streamMedia.FacebookVideo != null ? "/media-type/video" : "") +
                                 "/item-id/" + streamMedia.Id + socialParams;
                linkHref = DotNetNuke.Services.Url.FriendlyUrl.FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(tabId, portalSettings.PortalId, false), "~/Default.aspx?tab=" + tabId.ToString() + postParams);
            }
            else
            {
                // Unmet conditions leave empty strings in the parameter array rather than dropping
                // those slots; socialParams has every '&' removed and must not be null.
                var arrParams = new string[] { "mid=" + moduleId.ToString(), streamMedia.StreamService == SocialMediaStreamService.Flickr && displayAlbums ? "parent-id=" + streamMedia.ParentId : "", streamMedia.FacebookVideo != null ? "media-type=video" : "", "item-id=" + streamMedia.Id, socialParams.Replace("&", "") };
                linkHref = DotNetNuke.Common.Globals.NavigateURL(tabId, "", arrParams);
            }

            return linkHref;
        }

        /// <summary>
        /// Finds currentMedia by Id, taking the first match, and returns the item after it; when it
        /// is the last item, or no item has that Id, the first item is returned. For Ids [a, b, c],
        /// b gives c and c gives a. An empty list throws ArgumentOutOfRangeException at index 0.
        /// </summary>
        public static SocialStreamMedia GetNextRecord(List<SocialStreamMedia> socialStreamMediaList, SocialStreamMedia currentMedia)
        {
            var nextMedia = socialStreamMediaList[0];
            var index = 0;
            foreach (var sM in socialStreamMediaList)
            {
                // The index check keeps index + 1 inside the list; a match on the last item lets
                // the loop run out and leaves the first item chosen.
                if (sM.Id == currentMedia.Id && index != socialStreamMediaList.Count - 1)
                {
                    nextMedia = socialStreamMediaList[index + 1];
                    break;
                }
                index++;
            }

            return nextMedia;
        }

        /// <summary>
        /// Works like GetNextRecord in reverse: it defaults to the last item, and for Ids [a, b,
        /// c], a gives c and b gives a. An empty list throws because Count - 1 is -1.
        /// </summary>
        public static SocialStreamMedia GetPreviousRecord(List<SocialStreamMedia> socialStreamMediaList, SocialStreamMedia currentMedia)
        {
            var previousMedia = socialStreamMediaList[socialStreamMediaList.Count - 1];
            var index = 0;
            foreach (var sM in socialStreamMediaList)
            {
                // A match at index 0 is passed over so that index - 1 never goes negative, which
                // leaves the last item as the answer.
                if (sM.Id == currentMedia.Id && index != 0)
                {
                    previousMedia = socialStreamMediaList[index - 1];
                    break;
                }
                index++;
            }

            return previousMedia;
        }

        /// <summary>
        /// Item-level twin of ReplaceGalleryHeaderFooterTokens with the same two tokens and rules:
        /// localization only when Global:ResourceFile was scanned, and [GalleryPagination:HTML]
        /// filled only when Gallery:PaginationMenu was.
        /// </summary>
        public static string ReplaceItemHeaderFooterTokens(string mediaHtml, List<string> tokensList, StringBuilder sbPageingHtml, string resourceFile)
        {
            foreach (var iToken in tokensList)
            {
                switch (iToken)
                {
                    case "Global:ResourceFile":
                        while (mediaHtml.Contains("[Localize:"))
                        {
                            var langToken = mediaHtml.Substring(mediaHtml.IndexOf("[Localize:") + 10);
                            langToken = langToken.Substring(0, langToken.IndexOf("]"));
                            var localizedText = DotNetNuke.Services.Localization.Localization.GetString(langToken, resourceFile);
                            mediaHtml = mediaHtml.Replace("[Localize:" + langToken + "]", localizedText);
                        }
                        break;
                    case "Gallery:PaginationMenu":
                        mediaHtml = mediaHtml.Replace("[GalleryPagination:HTML]", sbPageingHtml.ToString());
                        break;
                }
            }
            return mediaHtml;
        }
    }
    
}
