/*
 * Fills per-item HTML for the carousel gallery by swapping placeholder tokens for media data,
 * settings values and localized text. ScanTemplateGravitiyGalleryTokens walks a template and
 * collects the text of conditional hide blocks into a caller-owned list. ReplaceItemTokens takes a
 * token list and applies one rewrite of the item HTML per entry, in list order. The settings
 * object controls which fields are shown and how long they may be. Entries that match no known
 * name leave the HTML unchanged, so any placeholder without a matching list entry stays in the
 * output as literal text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using DotNetNuke.Entities.Portals;
using LanraVex.Modules.LanraVexGallery.Common;
using LanraVex.Modules.LanraVexGallery.CarouselGallery.Models;
using LanraVex.Modules.LanraVexGallery.GravityGallery.Helpers;
using DotNetNuke.Entities.Users;
using DotNetNuke.Common;
using DotNetNuke.Services.Localization;
using LanraVex.Modules.LanraVexGallery.Models;

namespace LanraVex.Modules.LanraVexGallery.CarouselGallery
{
    /// <summary>
    /// Holds only static methods and no fields, so calls share no state beyond the list and strings
    /// passed in.
    /// </summary>
    public class CarouselGalleryTokens
    {
        #region "High level tokens"

        /// <summary>
        /// Collects at most one hide block per call and recurses while any start marker remains.
        /// Because htmlTemplate is passed by value, cutting a block out only changes this call's
        /// copy, which the next recursive call then scans. tokensList is passed by ref and only
        /// appended to, so entries pile up across the recursion in template order of handling: a
        /// title block is always taken before a subtitle block, and a subtitle block before a
        /// description block.
        /// </summary>
        public static void ScanTemplateGravitiyGalleryTokens(string htmlTemplate, ref List<string> tokensList)
        {
            //high level tokens:
            //[MEDIA_START_HIDE_IF_NO_TITLE][MEDIA_END_HIDE_IF_NO_TITLE]
            if (htmlTemplate.Contains("[MEDIA_START_HIDE_IF_NO_TITLE]"))
            {
                // Takes the template from the first title start marker to its end, then cuts that
                // down to end one character past the start of the closing marker.
                string tokenValue = htmlTemplate.Substring(htmlTemplate.IndexOf("[MEDIA_START_HIDE_IF_NO_TITLE]"));
                tokenValue = tokenValue.Substring(0, tokenValue.IndexOf("[/MEDIA_END_HIDE_IF_NO_TITLE]") +1);
                // Replace removes every occurrence of the cut slice here, while the subtitle and
                // description branches go through StringHelpers.ReplaceFirstOccurrence.
                htmlTemplate = htmlTemplate.Replace(tokenValue, "");
                // Strips the start marker and the closing marker so that only the block's inner
                // text is kept.
                tokenValue = tokenValue.Replace("[MEDIA_START_HIDE_IF_NO_TITLE]", "").Replace("[/MEDIA_END_HIDE_IF_NO_TITLE]", "");
                if (tokenValue.Contains("[MEDIA_END_HIDE_IF_NO_TITLE]]")) //this operation remove some undesired characters in html template
                    tokenValue = tokenValue.Substring(0, tokenValue.IndexOf("[MEDIA_END_HIDE_IF_NO_TITLE]]"));

                // Title entries are stored as bare inner text with no prefix, unlike the subtitle
                // and description entries below.
                tokensList.Add(tokenValue);
            }

            //[MEDIA_START_HIDE_IF_NO_SUBTITLE][MEDIA_END_HIDE_IF_NO_SUBTITLE]
            else if (htmlTemplate.Contains("[MEDIA_START_HIDE_IF_NO_SUBTITLE]"))
            {
                string tokenValue = htmlTemplate.Substring(htmlTemplate.IndexOf("[MEDIA_START_HIDE_IF_NO_SUBTITLE]"));
                int endIndex = tokenValue.IndexOf("[/MEDIA_END_HIDE_IF_NO_SUBTITLE]");
                // With no closing marker, the slice is just the start marker's own length, so only
                // the marker itself is cut from the template.
                tokenValue = tokenValue.Substring(0, endIndex >= 0 ? endIndex + 1 : "[MEDIA_START_HIDE_IF_NO_SUBTITLE]".Length);
                htmlTemplate = StringHelpers.ReplaceFirstOccurrence(htmlTemplate, tokenValue, "");
                tokenValue = tokenValue.Replace("[MEDIA_START_HIDE_IF_NO_SUBTITLE]", "").Replace("[/MEDIA_END_HIDE_IF_NO_TITLE]", "");
                if (tokenValue.Contains("[MEDIA_END_HIDE_IF_NO_TITLE]]")) //this operation remove some undesired characters in html template
                    tokenValue = tokenValue.Substring(0, tokenValue.IndexOf("[MEDIA_END_HIDE_IF_NO_TITLE]]"));

                // The entry is the literal prefix followed by the block text. ReplaceItemTokens
                // compares entries to whole case names, so this entry reaches the
                // MEDIA_HIDE_IF_NO_SUBTITLE handling only when the inner text is empty.
                tokensList.Add("MEDIA_HIDE_IF_NO_SUBTITLE" + tokenValue);
            }

            //[MEDIA_START_HIDE_IF_NO_DESCRIPTION][MEDIA_END_HIDE_IF_NO_DESCRIPTION]
            else if (htmlTemplate.Contains("[MEDIA_START_HIDE_IF_NO_DESCRIPTION]"))
            {
                string tokenValue = htmlTemplate.Substring(htmlTemplate.IndexOf("[MEDIA_START_HIDE_IF_NO_DESCRIPTION]"));
                int endIndex = tokenValue.IndexOf("[/MEDIA_END_HIDE_IF_NO_DESCRIPTION]");
                // Same slicing as the subtitle branch: it ends one character past the closing
                // marker's start, or covers just the start marker when the closing marker is
                // absent.
                tokenValue = tokenValue.Substring(0, endIndex >= 0 ? endIndex + 1 : "[MEDIA_START_HIDE_IF_NO_DESCRIPTION]".Length);
                htmlTemplate = StringHelpers.ReplaceFirstOccurrence(htmlTemplate, tokenValue, "");
                tokenValue = tokenValue.Replace("[MEDIA_START_HIDE_IF_NO_DESCRIPTION]", "").Replace("[/MEDIA_END_HIDE_IF_NO_TITLE]", "");
                if (tokenValue.Contains("[MEDIA_END_HIDE_IF_NO_TITLE]]")) //this operation remove some undesired characters in html template
                    tokenValue = tokenValue.Substring(0, tokenValue.IndexOf("[MEDIA_END_HIDE_IF_NO_TITLE]]"));

                // Gets a prefix like the subtitle entry; with empty inner text it equals the
                // MEDIA_HIDE_IF_NO_DESCRIPTION case name exactly.
                tokensList.Add("MEDIA_HIDE_IF_NO_DESCRIPTION" + tokenValue);
            }

            // Checks the shortened template, not the original, so recursion stops once every start
            // marker has been cut out.
            if (htmlTemplate.Contains("[MEDIA_START_HIDE_IF_NO_TITLE]") ||
                htmlTemplate.Contains("[MEDIA_START_HIDE_IF_NO_SUBTITLE]") ||
                htmlTemplate.Contains("[MEDIA_START_HIDE_IF_NO_DESCRIPTION]"))
                 ScanTemplateGravitiyGalleryTokens(htmlTemplate, ref tokensList);
        }

        #endregion

        /// <summary>
        /// Returns the rewritten copy of mediaHtml. mediaCounter fills [ITEM_COUNTER],
        /// portalSettings converts the upload date, and carouselResourceFile is the resource file
        /// used for [GET_TEXT:key] and the "NoTitle" fallback.
        /// </summary>
        public static string ReplaceItemTokens(string mediaHtml, GalleryMedia mediaInfo, List<string> tokensList, CarouselGallerySettings carouselGallerySettings, PortalSettings portalSettings, int mediaCounter, string carouselResourceFile)
        {
            // Each entry triggers one rewrite, and later entries see the output of earlier ones,
            // so list order can matter where token texts overlap.
            foreach (var item in tokensList)
            {
                // The switch needs an exact match on the whole string; entries with extra text
                // fall to default and do nothing.
                switch (item)
                {
                    case "GET_TEXT":
                        // Loops until no "[GET_TEXT:" opener is left. Each pass resolves the first
                        // one and replaces every copy of that exact placeholder, so a key used
                        // twice is looked up only once.
                        while (mediaHtml.Contains("[GET_TEXT:"))
                        {
                            string resKEY = mediaHtml.Substring(mediaHtml.IndexOf("[GET_TEXT:") + "[GET_TEXT:".Length);
                            // Each key must be closed by "]". For example, "[GET_TEXT:Next]" gives
                            // the key "Next", whose localized value then replaces
                            // "[GET_TEXT:Next]".
                            resKEY = resKEY.Substring(0, resKEY.IndexOf("]"));
                            string resValue = Localization.GetString(resKEY, carouselResourceFile);
                            mediaHtml = mediaHtml.Replace("[GET_TEXT:" + resKEY + "]", resValue);
                        }
                        break;
                    case "CAROUSEL_ID":
                        // Matches the bare text CAROUSEL_ID, with no brackets, so every occurrence
                        // anywhere in the HTML becomes the module id.
                        mediaHtml = mediaHtml.Replace("CAROUSEL_ID", carouselGallerySettings.ModuleID.ToString());
                        break;
                    case "ITEM_COUNTER":
                        mediaHtml = mediaHtml.Replace("[ITEM_COUNTER]", mediaCounter.ToString());
                        break;
                    case "ITEM_TITLE":
                        string mediaTitle = StringHelpers.DecodeAndCleanHtml(mediaInfo.Title);
                        // A null result from DecodeAndCleanHtml is turned into an empty string, so
                        // the placeholder is removed rather than left in.
                        if (string.IsNullOrEmpty(mediaTitle))
                            mediaTitle = "";
                        mediaHtml = mediaHtml.Replace("[ITEM_TITLE]", mediaTitle);
                        break;
                    case "ITEM_TITLE_SHORT":
                        // Three outcomes. If titles are shown and the limit is positive, the title
                        // goes through stringCut with that limit and is HTML-encoded. If titles
                        // are shown with a limit of 0 or less, the full title is encoded. If
                        // titles are hidden, the placeholder becomes empty.
                        if (carouselGallerySettings.DisplayTitle && carouselGallerySettings.ItemTitleLimit > 0)
                            mediaHtml = mediaHtml.Replace("[ITEM_TITLE_SHORT]", HttpUtility.HtmlEncode(StringHelpers.stringCut(mediaInfo.Title, carouselGallerySettings.ItemTitleLimit)));
                        else if (carouselGallerySettings.DisplayTitle)
                            mediaHtml = mediaHtml.Replace("[ITEM_TITLE_SHORT]", HttpUtility.HtmlEncode(mediaInfo.Title));
                        else
                            mediaHtml = mediaHtml.Replace("[ITEM_TITLE_SHORT]", "");
                        break;
                    case "MEDIA_START_HIDE_IF_NO_TITLE":
                        string mediaItemTitle = mediaInfo.Title;
                        // Hiding titles in settings is handled as if the title were empty, so the
                        // block gets removed.
                        if (!carouselGallerySettings.DisplayTitle)
                            mediaItemTitle = string.Empty;
                        // Acts only when both comment-wrapped markers are present; otherwise the
                        // HTML is left unchanged for this entry.
                        if (mediaHtml.Contains("<!--[MEDIA_START_HIDE_IF_NO_TITLE]-->") && mediaHtml.Contains("<!--[/MEDIA_END_HIDE_IF_NO_TITLE]-->"))
                        {
                            if (string.IsNullOrEmpty(mediaItemTitle.Trim()))
                            {
                                string tokenValue = mediaHtml.Substring(mediaHtml.IndexOf("<!--[MEDIA_START_HIDE_IF_NO_TITLE]-->"));
                                // The removed slice runs from the start marker through 20
                                // characters past the start of the closing marker, and Replace
                                // removes every copy of that slice.
                                tokenValue = tokenValue.Substring(0, tokenValue.IndexOf("<!--[/MEDIA_END_HIDE_IF_NO_TITLE]-->") + 20);
                                mediaHtml = mediaHtml.Replace(tokenValue, "");
                            }
                            else
                            {
                                // With a title present, only the two markers are removed, so the
                                // content between them stays visible.
                                mediaHtml = mediaHtml.Replace("<!--[/MEDIA_END_HIDE_IF_NO_TITLE]-->", "");
                                mediaHtml = mediaHtml.Replace("<!--[MEDIA_START_HIDE_IF_NO_TITLE]-->", "");
                            }
                        }
                        break;
                    // Works the opposite way from the start/end pair above: content between the
                    // markers stays only when the title is empty or hidden.
                    case "MEDIA_HIDE_IF_NO_TITLE":
                        string mediaTitle2 = mediaInfo.Title;
                        if (!carouselGallerySettings.DisplayTitle)
                            mediaTitle2 = string.Empty;

                        if (mediaHtml.Contains("<!--[MEDIA_HIDE_IF_NO_TITLE]-->") && mediaHtml.Contains("<!--[/MEDIA_END_HIDE_IF_NO_TITLE]-->"))
                        {
                            if (string.IsNullOrEmpty(mediaTitle2.Trim()))
                            {
                                mediaHtml = mediaHtml.Replace("<!--[MEDIA_HIDE_IF_NO_TITLE]-->", "");
                                mediaHtml = mediaHtml.Replace("<!--[/MEDIA_END_HIDE_IF_NO_TITLE]-->", "");
                            }
                            else
                            {
                                string tokenValue = string.Empty;
                                tokenValue = mediaHtml.Substring(mediaHtml.IndexOf("<!--[/MEDIA_END_HIDE_IF_NO_TITLE]-->"));
                                // The slice starts at the first closing marker and runs to 23
                                // characters past the first opening marker found after it. Replace
                                // removes every copy of that slice.
                                tokenValue = tokenValue.Substring(0, tokenValue.IndexOf("<!--[MEDIA_HIDE_IF_NO_TITLE]-->") + 23);
                                mediaHtml = mediaHtml.Replace(tokenValue, "");
                            }
                        }
                        break;
                    case "ITEM_SUBTITLE":
                        // Same three-way rule as ITEM_TITLE_SHORT, driven by DisplaySubtitle and
                        // ItemSubtitleLimit.
                        if (carouselGallerySettings.DisplaySubtitle && carouselGallerySettings.ItemSubtitleLimit > 0)
                            mediaHtml = mediaHtml.Replace("[ITEM_SUBTITLE]", HttpUtility.HtmlEncode(StringHelpers.stringCut(mediaInfo.Subtitle, carouselGallerySettings.ItemSubtitleLimit)));
                        else if (carouselGallerySettings.DisplaySubtitle)
                            mediaHtml = mediaHtml.Replace("[ITEM_SUBTITLE]", HttpUtility.HtmlEncode(mediaInfo.Subtitle));
                        else
                            mediaHtml = mediaHtml.Replace("[ITEM_SUBTITLE]", "");
                        break;
                    case "MEDIA_START_HIDE_IF_NO_SUBTITLE":
                        string mediaSubtitle = mediaInfo.Subtitle;
                        if (!carouselGallerySettings.DisplaySubtitle)
                            mediaSubtitle = string.Empty;

                        if (mediaHtml.Contains("<!--[MEDIA_START_HIDE_IF_NO_SUBTITLE]-->") && mediaHtml.Contains("<!--[/MEDIA_END_HIDE_IF_NO_SUBTITLE]-->"))
                        {
                            if (string.IsNullOrEmpty(mediaSubtitle.Trim()))
                            {
                                string tokenValue = string.Empty;
                                tokenValue = mediaHtml.Substring(mediaHtml.IndexOf("<!--[MEDIA_START_HIDE_IF_NO_SUBTITLE]-->"));
                                // For an empty or hidden subtitle, the slice runs from the start
                                // marker to 23 characters past the start of the closing marker and
                                // is removed.
                                tokenValue = tokenValue.Substring(0, tokenValue.IndexOf("<!--[/MEDIA_END_HIDE_IF_NO_SUBTITLE]-->") + 23);
                                mediaHtml = mediaHtml.Replace(tokenValue, "");
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace("<!--[/MEDIA_END_HIDE_IF_NO_SUBTITLE]-->", "");
                                mediaHtml = mediaHtml.Replace("<!--[MEDIA_START_HIDE_IF_NO_SUBTITLE]-->", "");
                            }
                        }
                        break;
                    case "ITEM_DESCRIPTION":
                        // Same three-way rule, driven by DisplayDescription and
                        // ItemDescriptionLimit; a limit of 0 or less means no cut.
                        if (carouselGallerySettings.DisplayDescription && carouselGallerySettings.ItemDescriptionLimit > 0)
                            mediaHtml = mediaHtml.Replace("[ITEM_DESCRIPTION]", HttpUtility.HtmlEncode(StringHelpers.stringCut(mediaInfo.Description, carouselGallerySettings.ItemDescriptionLimit)));
                        else if (carouselGallerySettings.DisplayDescription)
                            mediaHtml = mediaHtml.Replace("[ITEM_DESCRIPTION]", HttpUtility.HtmlEncode(mediaInfo.Description));
                        else
                            mediaHtml = mediaHtml.Replace("[ITEM_DESCRIPTION]", "");
                        break;
                    case "MEDIA_START_HIDE_IF_NO_DESCRIPTION":
                        string mediaDescription = mediaInfo.Description;
                        if (!carouselGallerySettings.DisplayDescription)
                            mediaDescription = string.Empty;

                        if (mediaHtml.Contains("<!--[MEDIA_START_HIDE_IF_NO_DESCRIPTION]-->") && mediaHtml.Contains("<!--[/MEDIA_END_HIDE_IF_NO_DESCRIPTION]-->"))
                        {
                            if (string.IsNullOrEmpty(mediaDescription.Trim()))
                            {
                                string tokenValue = string.Empty;
                                tokenValue = mediaHtml.Substring(mediaHtml.IndexOf("<!--[MEDIA_START_HIDE_IF_NO_DESCRIPTION]-->"));
                                // For an empty or hidden description, the slice ends 26 characters
                                // past the start of the closing marker.
                                tokenValue = tokenValue.Substring(0, tokenValue.IndexOf("<!--[/MEDIA_END_HIDE_IF_NO_DESCRIPTION]-->") + 26);
                                mediaHtml = mediaHtml.Replace(tokenValue, "");
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace("<!--[/MEDIA_END_HIDE_IF_NO_DESCRIPTION]-->", "");
                                mediaHtml = mediaHtml.Replace("<!--[MEDIA_START_HIDE_IF_NO_DESCRIPTION]-->", "");
                            }
                        }
                        break;
                    // Like MEDIA_HIDE_IF_NO_TITLE, this keeps the wrapped content only when the
                    // description is empty or hidden.
                    case "MEDIA_HIDE_IF_NO_DESCRIPTION":
                        string mediaDescription2 = mediaInfo.Description;
                        if (!carouselGallerySettings.DisplayDescription)
                            mediaDescription2 = string.Empty;

                        if (mediaHtml.Contains("<!--[MEDIA_HIDE_IF_NO_DESCRIPTION]-->") && mediaHtml.Contains("<!--[/MEDIA_END_HIDE_IF_NO_DESCRIPTION]-->"))
                        {
                            if (string.IsNullOrEmpty(mediaDescription2.Trim()))
                            {
                                mediaHtml = mediaHtml.Replace("<!--[MEDIA_HIDE_IF_NO_DESCRIPTION]-->", "");
                                mediaHtml = mediaHtml.Replace("<!--[/MEDIA_END_HIDE_IF_NO_DESCRIPTION]-->", "");
                            }
                            else
                            {
                                string tokenValue = mediaHtml.Substring(mediaHtml.IndexOf("<!--[/MEDIA_END_HIDE_IF_NO_DESCRIPTION]-->"));
                                // The slice starts at the closing marker and runs to 29 characters
                                // past the next opening marker.
                                tokenValue = tokenValue.Substring(0, tokenValue.IndexOf("<!--[MEDIA_HIDE_IF_NO_DESCRIPTION]-->") + 29);
                                mediaHtml = mediaHtml.Replace(tokenValue, "");
                            }
                        }
                        break;
                    case "GALLERY_NAME":
                        // The gallery name is HTML-encoded before insertion.
                        mediaHtml = mediaHtml.Replace("[GALLERY_NAME]", HttpUtility.HtmlEncode(mediaInfo.GalleryName));
                        break;
                    case "GALLERY_DESCRIPTION":
                        // The gallery description is inserted as stored, with no encoding, unlike
                        // the gallery name.
                        mediaHtml = mediaHtml.Replace("[GALLERY_DESCRIPTION]", mediaInfo.GalleryDescription);
                        break;
                    case "MEDIA_SRC":
                        // Like CAROUSEL_ID, this matches unbracketed text, so every occurrence of
                        // MEDIA_SRC becomes the thumbnail path.
                        mediaHtml = mediaHtml.Replace("MEDIA_SRC", mediaInfo.ThumbToView);
                        break;
                    case "MEDIA_TYPE":
                        // VIDEO, IMAGE and VIDEOCLIP map to their own labels, and any other media
                        // type is written as "IMAGE".
                        switch (mediaInfo.MediaType)
                        {
                            case Common.MediaTypes.VIDEO:
                                mediaHtml = mediaHtml.Replace("[MEDIA_TYPE]", "VIDEO");
                                break;
                            case Common.MediaTypes.IMAGE:
                                mediaHtml = mediaHtml.Replace("[MEDIA_TYPE]", "IMAGE");
                                break;
                            case Common.MediaTypes.VIDEOCLIP:
                                mediaHtml = mediaHtml.Replace("[MEDIA_TYPE]", "VIDEOCLIP");
                                break;
                            default:
                                mediaHtml = mediaHtml.Replace("[MEDIA_TYPE]", "IMAGE");
                                break;
                        }
                        break;
                    case "MEDIA_DATE":
                        // The upload time is converted with the portal settings, then formatted by
                        // DateTime.ToString in the current culture.
                        mediaHtml = mediaHtml.Replace("[MEDIA_DATE]", DateTimeHelpers.GetTimeFromUtc(mediaInfo.DateUploaded,portalSettings).ToString());
                        break;
                    case "MEDIA_UPLOADER":
                        mediaHtml = mediaHtml.Replace("[MEDIA_UPLOADER]", HttpUtility.HtmlEncode(mediaInfo.ItemUploader.DisplayName));
                        break;
                    case "MEDIA_UPLOADER_PROFILE_URL":
                        // The profile link is built from the uploader's user id by the DNN
                        // Globals.UserProfileURL helper.
                        mediaHtml = mediaHtml.Replace("[MEDIA_UPLOADER_PROFILE_URL]", DotNetNuke.Common.Globals.UserProfileURL(mediaInfo.UploaderUserID));
                        break;
                    case "THUMB_WIDTH":
                        mediaHtml = mediaHtml.Replace("[THUMB_WIDTH]", carouselGallerySettings.ThumbnailWidth.ToString());
                        break;

                    case "IF_MEDIA_TITLE":
                        // Despite the entry name, this fills [MEDIA_IMAGE] with the image URL, or
                        // with an empty string when no URL is set.
                        if (!string.IsNullOrEmpty(mediaInfo.ImageUrl))
                            mediaHtml = mediaHtml.Replace("[MEDIA_IMAGE]", mediaInfo.ImageUrl);
                        else
                            mediaHtml = mediaHtml.Replace("[MEDIA_IMAGE]", "");
                        break;
                    case "MEDIA_TITLE":

                        // A null or empty title is replaced by the localized "NoTitle" text; any
                        // other title goes through DecodeAndCleanHtml.
                        if (!string.IsNullOrEmpty(mediaInfo.Title))
                            mediaHtml = mediaHtml.Replace("[MEDIA_TITLE]", StringHelpers.DecodeAndCleanHtml(mediaInfo.Title));
                        else
                            mediaHtml = mediaHtml.Replace("[MEDIA_TITLE]", Localization.GetString("NoTitle", carouselResourceFile));
                        break;
                    case "MEDIA_START_HIDE_IF_NO_IMAGE":
                        // These markers are bare words with no comment wrapper or brackets, so the
                        // Contains checks match them anywhere in the HTML.
                        if (mediaHtml.Contains("MEDIA_START_HIDE_IF_NO_IMAGE") && mediaHtml.Contains("MEDIA_END_HIDE_IF_NO_IMAGE"))
                        {
                            if (string.IsNullOrEmpty(mediaInfo.ImageUrl))
                            {
                                string tokenValue = string.Empty;
                                tokenValue = mediaHtml.Substring(mediaHtml.IndexOf("MEDIA_START_HIDE_IF_NO_IMAGE"));
                                // With no image URL, the slice runs from the start word through 24
                                // characters past the start of the end word and is removed.
                                tokenValue = tokenValue.Substring(0, tokenValue.IndexOf("MEDIA_END_HIDE_IF_NO_IMAGE") + 24);
                                mediaHtml = mediaHtml.Replace(tokenValue, "");
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace("MEDIA_END_HIDE_IF_NO_IMAGE", "");
                                mediaHtml = mediaHtml.Replace("MEDIA_START_HIDE_IF_NO_IMAGE", "");
                            }
                        }
                        break;
                    case "MEDIA_HIDE_IF_NO_IMAGE":
                        // This is the reverse pair: content is kept only when the item has no
                        // image URL.
                        if (mediaHtml.Contains("MEDIA_HIDE_IF_NO_IMAGE") && mediaHtml.Contains("MEDIA_END_HIDE_IF_NO_IMAGE"))
                        {
                            if (string.IsNullOrEmpty(mediaInfo.ImageUrl))
                            {
                                mediaHtml = mediaHtml.Replace("MEDIA_HIDE_IF_NO_IMAGE", "");
                                mediaHtml = mediaHtml.Replace("MEDIA_END_HIDE_IF_NO_IMAGE", "");
                            }
                            else
                            {
                                string tokenValue = string.Empty;
                                tokenValue = mediaHtml.Substring(mediaHtml.IndexOf("MEDIA_END_HIDE_IF_NO_IMAGE"));
                                // When an image exists, the slice runs from the end word to 27
                                // characters past the next MEDIA_HIDE_IF_NO_IMAGE after it.
                                tokenValue = tokenValue.Substring(0, tokenValue.IndexOf("MEDIA_HIDE_IF_NO_IMAGE") + 27);
                                mediaHtml = mediaHtml.Replace(tokenValue, "");
                            }
                        }
                        break;
                    case "END_VIDEO_TOKENS":
                        // The modal popup type just removes the placeholder. Every other lightbox
                        // type replaces it with data-lightbox="lightbox[carousel]"
                        // data-lightbox-type="iframe", so the link opens in an iframe lightbox.
                        if (carouselGallerySettings.LightboxType == LightBoxTypes.USEMODALPOPUP)
                            mediaHtml = mediaHtml.Replace("MEDIA_HREF_PLACE_VIDEO_HREF_HERE", "");
                        else if (carouselGallerySettings.LightboxType != LightBoxTypes.USEMODALPOPUP)
                            mediaHtml = mediaHtml.Replace("MEDIA_HREF_PLACE_VIDEO_HREF_HERE", "data-lightbox=\"lightbox[carousel]\" data-lightbox-type=\"iframe\"");
                        break;
                    default:
                        break;
                }

            }
            // Placeholders whose token was missing from tokensList are returned as literal text.
            return mediaHtml;
        }

    }
}
