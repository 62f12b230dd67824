/*
 * Fills a category's HTML template by replacing placeholder tokens with category data, localized
 * strings, links and CSS class names. It also keeps or cuts marked sections according to gallery
 * settings, portal settings and the caller's admin flag. ReplaceCategoryItemTokens walks a
 * caller-supplied list of token names and runs one replacement step per name, each step rewriting
 * the whole string and passing the result to the next. Paging HTML and rendered gallery items
 * arrive as pre-built StringBuilders, so those parts must be rendered before this call.
 * Description text goes through FilterDescriptionMarkup before it is inserted.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Web;
using System.Web.Caching;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DotNetNuke;
using DotNetNuke.Common;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Services.Localization;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Host;
using DotNetNuke.Security;
using ImageProcessor;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using ExifLib;
using Newtonsoft.Json;
using ImageProcessor.Plugins.WebP.Imaging.Formats;
using Path = System.IO.Path;

namespace LanraVex.Modules.LanraVexGallery
{
    public partial class GravityTokens : System.Web.SessionState.IRequiresSessionState
    {
        /// <summary>
        /// Only tokens named in tokensList are handled, and they are handled in list order. A token
        /// present in mediaHtml but absent from the list stays in the output, and a list entry with
        /// no matching case is ignored. sbgalleryItemsOutputHtml defaults to null, so a caller
        /// whose list includes [GALLERYITEMSOUTPUT] must pass it, and sbPageingHtml must be
        /// non-null for [NUMPAGES]. numberOfGalleries and activeCategory default to 0, which hides
        /// the images section and marks no category active unless a category has ID 0.
        /// </summary>
        public static string ReplaceCategoryItemTokens(string mediaHtml, CategoryInfo categoryInfo, List<string> tokensList, StringBuilder sbPageingHtml, GravityGallerySettings gravitySettings, UserPremissionClass userPermissions, string socialParams, int UserID, int userDNNID, bool isAdmin, GalleryPortalSettings gps, string gravityResourceFile, StringBuilder sbgalleryItemsOutputHtml = null, int numberOfGalleries = 0, int activeCategory = 0, bool categoryOpened = false)
        {
            #region Gravity Specific Tokens
            // Each pass reassigns mediaHtml, so later steps see the output of earlier ones. A
            // {TITLE} placeholder inside a title-visible section is either filled and then kept or
            // cut, or cut first, so the final text is the same whichever of the two comes first in
            // the list.
            foreach (string token in tokensList)
            {
                switch (token)
                {
                    case "[RESX:]":

                        // Resolves every [RESX:key:RESX] marker against gravityResourceFile. Each
                        // pass takes the first marker found and replaces all copies of that exact
                        // marker, so a key used many times costs one lookup.
                        while (mediaHtml.Contains("[RESX:"))
                        {
                            // 6 is the length of "[RESX:". For "x [RESX:Close:RESX] y" this yields
                            // "Close:RESX] y", and the next line trims it to "Close". A "[RESX:"
                            // with no ":RESX]" after it makes IndexOf return -1, and Substring
                            // then throws.
                            string localizationKeyString = mediaHtml.Substring(mediaHtml.IndexOf("[RESX:") + 6);
                            localizationKeyString = localizationKeyString.Substring(0, localizationKeyString.IndexOf(":RESX]"));
                            string replacementText = Localization.GetString(localizationKeyString, gravityResourceFile);
                            mediaHtml = mediaHtml.Replace("[RESX:" + localizationKeyString + ":RESX]", replacementText);
                        }

                        break;

                    case "[GALLERYGRIDVIEW]":
                        // This case is keyed by [GALLERYGRIDVIEW] in the token list but acts on
                        // the list-view markers. Admins keep the enclosed content with only the
                        // markers stripped, and everyone else loses the whole span.
                        if (mediaHtml.Contains("[GALLERYLISTVIEWSTART]") && mediaHtml.Contains("[GALLERYLISTVIEWEND]"))
                        {
                            if (isAdmin)
                            {
                                mediaHtml = mediaHtml.Replace("[GALLERYLISTVIEWEND]", "");
                                mediaHtml = mediaHtml.Replace("[GALLERYLISTVIEWSTART]", "");
                            }
                            else
                            {
                                // Cuts from the first START marker through the following END
                                // marker. Replace then removes every identical copy of that exact
                                // span, not only the first.
                                string tmpString = mediaHtml.Substring(mediaHtml.IndexOf("[GALLERYLISTVIEWSTART]"));
                                tmpString = tmpString.Substring(0, tmpString.IndexOf("[GALLERYLISTVIEWEND]") + "[GALLERYLISTVIEWEND]".Length);
                                mediaHtml = mediaHtml.Replace(tmpString, "");
                            }
                        }
                        break;
                    case "[GALLERYSETTINGS]":
                        if (isAdmin)
                        {
                            // The popup link passes the category ID, the module ID and the EGKey
                            // string from the resource file as query parameters to the settings
                            // page. Non-admins get the token removed instead.
                            mediaHtml = mediaHtml.Replace("[GALLERYSETTINGS]", "<div style=\"float:right;padding:6px;\"><a href=\"javascript: void window.open('/DesktopModules/LanraVexGallery/SettingsPopup.aspx?CatID=" + categoryInfo.CategoryID + "&EGKey=" + DotNetNuke.Services.Localization.Localization.GetString("EGKey", gravityResourceFile) + "&CatID=" + categoryInfo.CategoryID + "&ModuleID=" + gravitySettings.ModuleID + "','Popup','width=700,height=648,left=150,top=50,location=no,status=no,scrollbars=1, resizable=yes');\" title=\"Edit Gallery User Settings\"><img src=\"/Icon/GravityArrow.png\" alt=\"\" /></a></div>");
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("[GALLERYSETTINGS]", "");
                        }
                        break;
                    case "[TABID]":
                        mediaHtml = mediaHtml.Replace("[TABID]", gravitySettings.TabID.ToString());
                        break;
                    case "{TITLE}":
                        if (gravitySettings.CategoryDisplayTitle)
                        {
                            // A limit of 0 or less means no limit, so the full title is used. A
                            // positive limit shortens it with StringHelpers.stringCut before
                            // encoding.
                            if (gravitySettings.CategoryTitleLimit > 0)
                            {
                                // HTML-encoding makes a title containing markup show as literal
                                // text. The description, by contrast, keeps filtered markup.
                                mediaHtml = mediaHtml.Replace("{TITLE}", HttpUtility.HtmlEncode(StringHelpers.stringCut(categoryInfo.Title, gravitySettings.CategoryTitleLimit)));
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace("{TITLE}", HttpUtility.HtmlEncode(categoryInfo.Title));
                            }
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("{TITLE}", "");
                        }
                        break;
                    case "[TITLEVISIBLESTART]":
                        if (mediaHtml.Contains("[TITLEVISIBLESTART]") && mediaHtml.Contains("[TITLEVISIBLEEND]"))
                        {
                            // The title counts as missing when display is off or when it is blank
                            // after trimming, e.g. "   ". Title must not be null here, since Trim
                            // is called on it.
                            if (!gravitySettings.CategoryDisplayTitle || string.IsNullOrEmpty(categoryInfo.Title.Trim()))
                            {
                                string tmpString = string.Empty;
                                // The span removed here runs from the first "[TITLEVISIBLESTART]" up
                                // to and including the next "[TITLEVISIBLEEND]". This needs a
                                // START marker with an END marker after it. Otherwise IndexOf
                                // returns -1 and Substring throws.
                                tmpString = mediaHtml.Substring(mediaHtml.IndexOf("[TITLEVISIBLESTART]"));
                                tmpString = tmpString.Substring(0, tmpString.IndexOf("[TITLEVISIBLEEND]") + "[TITLEVISIBLEEND]".Length);
                                mediaHtml = mediaHtml.Replace(tmpString, "");
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace("[TITLEVISIBLESTART]", "");
                                mediaHtml = mediaHtml.Replace("[TITLEVISIBLEEND]", "");
                            }
                        }
                        break;
                    case "[TITLEINVISIBLESTART]":
                        if (mediaHtml.Contains("[TITLEINVISIBLESTART]") && mediaHtml.Contains("[TITLEINVISIBLEEND]"))
                        {
                            // This is the inverse of the visible section: its content shows only
                            // when the title is hidden or blank, and it is cut when a title is
                            // shown.
                            if (!gravitySettings.CategoryDisplayTitle || string.IsNullOrEmpty(categoryInfo.Title.Trim()))
                            {
                                mediaHtml = mediaHtml.Replace("[TITLEINVISIBLESTART]", "");
                                mediaHtml = mediaHtml.Replace("[TITLEINVISIBLEEND]", "");
                            }
                            else
                            {
                                string tmpString = string.Empty;
                                // The same START-to-END span rule applies here. The cut runs from
                                // the first START marker through the following END marker, and
                                // both markers must be present in that order.
                                tmpString = mediaHtml.Substring(mediaHtml.IndexOf("[TITLEINVISIBLESTART]"));
                                tmpString = tmpString.Substring(0, tmpString.IndexOf("[TITLEINVISIBLEEND]") + "[TITLEINVISIBLEEND]".Length);
                                mediaHtml = mediaHtml.Replace(tmpString, "");
                            }
                        }
                        break;
                    case "{DESCRIPTION}":
                        if (gravitySettings.CategoryDisplayDescription)
                        {
                            if (gravitySettings.CategoryDescriptionLimit > 0)
                            {
                                // The description is cut to the limit before filtering, so the
                                // filter sees the shortened text. A limit of 0 or less keeps it
                                // whole.
                                mediaHtml = mediaHtml.Replace("{DESCRIPTION}", FilterDescriptionMarkup(StringHelpers.stringCut(categoryInfo.Description, gravitySettings.CategoryDescriptionLimit)));
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace("{DESCRIPTION}", FilterDescriptionMarkup(categoryInfo.Description));
                            }
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("{DESCRIPTION}", "");
                        }
                        break;
                    case "[DESCRIPTIONVISIBLESTART]":
                        if (mediaHtml.Contains("[DESCRIPTIONVISIBLESTART]") && mediaHtml.Contains("[DESCRIPTIONVISIBLEEND]"))
                        {
                            // As with the title, Description must be non-null for Trim. A blank
                            // description removes the visible section just as a disabled setting
                            // does.
                            if (!gravitySettings.CategoryDisplayDescription || string.IsNullOrEmpty(categoryInfo.Description.Trim()))
                            {
                                string tmpString = string.Empty;
                                tmpString = mediaHtml.Substring(mediaHtml.IndexOf("[DESCRIPTIONVISIBLESTART]"));
                                tmpString = tmpString.Substring(0, tmpString.IndexOf("[DESCRIPTIONVISIBLEEND]") + "[DESCRIPTIONVISIBLEEND]".Length);
                                mediaHtml = mediaHtml.Replace(tmpString, "");
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace("[DESCRIPTIONVISIBLESTART]", "");
                                mediaHtml = mediaHtml.Replace("[DESCRIPTIONVISIBLEEND]", "");
                            }
                        }
                        break;
                    case "[DESCRIPTIONINVISIBLESTART]":
                        if (mediaHtml.Contains("[DESCRIPTIONINVISIBLESTART]") && mediaHtml.Contains("[DESCRIPTIONINVISIBLEEND]"))
                        {
                            if (!gravitySettings.CategoryDisplayDescription || string.IsNullOrEmpty(categoryInfo.Description.Trim()))
                            {
                                mediaHtml = mediaHtml.Replace("[DESCRIPTIONINVISIBLESTART]", "");
                                mediaHtml = mediaHtml.Replace("[DESCRIPTIONINVISIBLEEND]", "");
                            }
                            else
                            {
                                string tmpString = string.Empty;
                                tmpString = mediaHtml.Substring(mediaHtml.IndexOf("[DESCRIPTIONINVISIBLESTART]"));
                                tmpString = tmpString.Substring(0, tmpString.IndexOf("[DESCRIPTIONINVISIBLEEND]") + "[DESCRIPTIONINVISIBLEEND]".Length);
                                mediaHtml = mediaHtml.Replace(tmpString, "");
                            }
                        }
                        break;
                    case "[IMGURL]":
                        // The category image's ThumbToView value is inserted as-is, with no
                        // encoding.
                        mediaHtml = mediaHtml.Replace("[IMGURL]", categoryInfo.CatetoryImage.ThumbToView);
                        break;
                    case "[GALLERYLINK]":
                        mediaHtml = mediaHtml.Replace("[GALLERYLINK]", categoryInfo.CategoryLink);
                        break;
                    case "[NUMITEMS]":
                        if (gravitySettings.CategoryDisplayNumberOfGalleries)
                        {
                            // Inserts the category's GalleriesToDisplay count. The
                            // numberOfGalleries parameter is read only by the images section.
                            mediaHtml = mediaHtml.Replace("[NUMITEMS]", categoryInfo.GalleriesToDisplay.ToString());
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("[NUMITEMS]", "");
                        }
                        break;
                    case "[TOTALNUMITEMSVISIBLESTART]":
                        if (mediaHtml.Contains("[TOTALNUMITEMSVISIBLESTART]") && mediaHtml.Contains("[TOTALNUMITEMSVISIBLEEND]"))
                        {
                            if (gravitySettings.CategoryDisplayNumberOfGalleries)
                            {
                                mediaHtml = mediaHtml.Replace("[TOTALNUMITEMSVISIBLESTART]", "");
                                mediaHtml = mediaHtml.Replace("[TOTALNUMITEMSVISIBLEEND]", "");
                            }
                            else
                            {
                                // When the count is hidden, this removes the span from the first
                                // START marker through the next END marker. Both markers must
                                // appear in that order.
                                string tmpString = mediaHtml.Substring(mediaHtml.IndexOf("[TOTALNUMITEMSVISIBLESTART]"));
                                tmpString = tmpString.Substring(0, tmpString.IndexOf("[TOTALNUMITEMSVISIBLEEND]") + "[TOTALNUMITEMSVISIBLEEND]".Length);
                                mediaHtml = mediaHtml.Replace(tmpString, "");
                            }
                        }
                        break;
                    case "[NUMPAGES]":
                        // Paging markup built by the caller is inserted verbatim.
                        mediaHtml = mediaHtml.Replace("[NUMPAGES]", sbPageingHtml.ToString());
                        break;
                    case "[GALLERYWIDTH]":
                        mediaHtml = mediaHtml.Replace("[GALLERYWIDTH]", gravitySettings.CategoryThumbnailWidth.ToString());
                        break;
                    case "[ADDTHIS]":
                        // Sharing buttons need both the module setting on and the portal-wide
                        // DisableSharingButtons off. The same two-part test decides the
                        // [ADDTHISVISIBLESTART] sections below, so the buttons and their wrapper
                        // appear or vanish together.
                        if (gravitySettings.CategoryDisplaySharingButtons && !gps.DisableSharingButtons)
                        {
                            mediaHtml = mediaHtml.Replace("[ADDTHIS]", MediaDataManipulation.generateAddThisShareButtons(categoryInfo.CategoryLink, categoryInfo.Title, gps.AddThisProfileID));
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("[ADDTHIS]", "");
                        }
                        break;
                    case "[ADDTHISVISIBLESTART]":
                        // A loop is used here where the title and description cases use a single
                        // if. On the show path both markers go in one pass, so the loop ends. On
                        // the hide path each pass removes one START-to-END span, which lets
                        // several such sections in one template all be cleared.
                        while (mediaHtml.Contains("[ADDTHISVISIBLESTART]") && mediaHtml.Contains("[ADDTHISVISIBLEEND]"))
                        {
                            if (gravitySettings.CategoryDisplaySharingButtons && !gps.DisableSharingButtons)
                            {
                                mediaHtml = mediaHtml.Replace("[ADDTHISVISIBLESTART]", "");
                                mediaHtml = mediaHtml.Replace("[ADDTHISVISIBLEEND]", "");
                            }
                            else
                            {
                                string tmpString = mediaHtml.Substring(mediaHtml.IndexOf("[ADDTHISVISIBLESTART]"));
                                tmpString = tmpString.Substring(0, tmpString.IndexOf("[ADDTHISVISIBLEEND]") + "[ADDTHISVISIBLEEND]".Length);
                                mediaHtml = mediaHtml.Replace(tmpString, "");
                            }
                        }
                        break;
                    case "[ADDGALLERYVISIBLESTART]":
                        // This list entry drives the [ADDGALLERYVISIBILITY] placeholder, which is
                        // swapped for a CSS class name rather than cut. The add-gallery markup
                        // therefore stays in the HTML, and its visibility depends on the
                        // stylesheet.
                        if (categoryInfo.CanUserEdit)
                        {
                            mediaHtml = mediaHtml.Replace("[ADDGALLERYVISIBILITY]", "addgallery-visible");
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("[ADDGALLERYVISIBILITY]", "addgallery-hidden");
                        }
                        break;
                    case "[SUBSCRIBERSSLINK]":
                        if (gravitySettings.CategoryDisplayShowRss)
                        {
                            // Builds a DNN friendly URL for the module's RssFeed control on the
                            // current tab. With TabID 5, ModuleID 12 and CategoryID 3, the path is
                            // "/TabId/5/ctl/RssFeed/mid/12/CatID/3" followed by socialParams,
                            // which is appended unchanged.
                            mediaHtml = mediaHtml.Replace("[SUBSCRIBERSSLINK]", DotNetNuke.Services.Url.FriendlyUrl.FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(gravitySettings.TabID, gravitySettings.PortalID, false), "/TabId/" + gravitySettings.TabID.ToString() + "/ctl/RssFeed/mid/" + gravitySettings.ModuleID.ToString() + "/CatID/" + categoryInfo.CategoryID.ToString() + socialParams));
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("[SUBSCRIBERSSLINK]", "");
                        }
                        break;
                    case "[SUBSCRIBERSSVISIBLESTART]":
                        // Uses the same loop as the sharing sections, keyed on the RSS setting
                        // alone, so every RSS section in the template is kept or cleared.
                        while (mediaHtml.Contains("[SUBSCRIBERSSVISIBLESTART]") && mediaHtml.Contains("[SUBSCRIBERSSVISIBLEEND]"))
                        {
                            if (gravitySettings.CategoryDisplayShowRss)
                            {
                                mediaHtml = mediaHtml.Replace("[SUBSCRIBERSSVISIBLESTART]", "");
                                mediaHtml = mediaHtml.Replace("[SUBSCRIBERSSVISIBLEEND]", "");
                            }
                            else
                            {
                                string tmpString = mediaHtml.Substring(mediaHtml.IndexOf("[SUBSCRIBERSSVISIBLESTART]"));
                                tmpString = tmpString.Substring(0, tmpString.IndexOf("[SUBSCRIBERSSVISIBLEEND]") + "[SUBSCRIBERSSVISIBLEEND]".Length);
                                mediaHtml = mediaHtml.Replace(tmpString, "");
                            }
                        }
                        break;
                    case "[IMAGESVISIBLESTART]":
                        while (mediaHtml.Contains("[IMAGESVISIBLESTART]") && mediaHtml.Contains("[IMAGESVISIBLEEND]"))
                        {
                            // The section shows only when galleries are enabled and the caller
                            // reports at least one. With the default numberOfGalleries of 0, e.g.
                            // in a call that omits it, every such section is cut.
                            if (gravitySettings.DisplayGalleries && numberOfGalleries > 0)
                            {
                                mediaHtml = mediaHtml.Replace("[IMAGESVISIBLESTART]", "");
                                mediaHtml = mediaHtml.Replace("[IMAGESVISIBLEEND]", "");
                            }
                            else
                            {
                                string tmpString = mediaHtml.Substring(mediaHtml.IndexOf("[IMAGESVISIBLESTART]"));
                                tmpString = tmpString.Substring(0, tmpString.IndexOf("[IMAGESVISIBLEEND]") + "[IMAGESVISIBLEEND]".Length);
                                mediaHtml = mediaHtml.Replace(tmpString, "");
                            }
                        }
                        break;
                    case "[GALLERYITEMSOUTPUT]":
                        // The rendered gallery items are inserted verbatim. This throws if
                        // sbgalleryItemsOutputHtml was left at its null default.
                        mediaHtml = mediaHtml.Replace("[GALLERYITEMSOUTPUT]", sbgalleryItemsOutputHtml.ToString());
                        break;
                    case "[ACTIVECLASS]":
                        // Only the category whose ID equals activeCategory gets a class, "active"
                        // when closed and "activeshown" when categoryOpened is true. All other
                        // categories get an empty string.
                        if (categoryInfo.CategoryID == activeCategory)
                        {
                            mediaHtml = mediaHtml.Replace("[ACTIVECLASS]", "active" + (categoryOpened ? "shown" : ""));
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("[ACTIVECLASS]", "");
                        }
                        break;

                }
            }
            #endregion

            return mediaHtml;
        }

        /// <summary>
        /// Keeps markup in category descriptions but passes it through DNN's
        /// PortalSecurity.InputFilter with the NoScripting flag. Both {DESCRIPTION} branches call
        /// it.
        /// </summary>
        private static string FilterDescriptionMarkup(string description)
        {
            // Null and empty input is returned unchanged, so no PortalSecurity object is created.
            // Replacing {DESCRIPTION} with a null result still removes the token, because
            // string.Replace treats a null new value as empty.
            if (string.IsNullOrEmpty(description))
            {
                return description;
            }
            return new PortalSecurity().InputFilter(description, PortalSecurity.FilterFlag.NoScripting);
        }
    }
}
