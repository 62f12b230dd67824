/*
 * Fills one gallery's HTML template by replacing bracketed tokens with values from the gallery,
 * the module settings, the portal and the current user, and returns the finished string. The
 * caller passes the template and the list of tokens to handle, and a single static method walks
 * that list in order, rewriting the same string at each step. There are three kinds of token:
 * plain value tokens swapped for text, paired markers of the form [X]...[/X] whose content is kept
 * or cut by a setting or permission check, and localized tokens that carry a resource key. The
 * method keeps no state between calls; everything it reads arrives as parameters.
 */
using DotNetNuke.Common;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Url.FriendlyUrl;
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Linq;
using System.Linq.Expressions;
using DotNetNuke.Entities.Host;
using DotNetNuke.Common.Utilities;
using Newtonsoft.Json;
using System.Web.UI.WebControls;
using System.Data;
using System.Web.UI;
using DotNetNuke.Services.Scheduling;
using DotNetNuke.Security.Permissions;
using DotNetNuke.Security;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Framework;

namespace LanraVex.Modules.LanraVexGallery
{
    public partial class GravityTokens : IRequiresSessionState
    {

        /// <summary>
        /// Each case changes the template only if its token's name is in tokensList, so a token
        /// missing from the list stays in the output as literal text. The activeGallery default of
        /// 0 marks a gallery as active only when its ID equals 0. groupDNNID of 0 means there is no
        /// group, and the role lookup is then skipped.
        /// </summary>
        public static string ReplaceGalleryItemTokens(string mediaHtml, GalleryInfo galInfo, List<string> tokensList, GravityGallerySettings gravitySettings, StringBuilder sbPageingHtml, PortalSettings portalSettings, UserPremissionClass userPermissions, string socialParams, LightBoxType gravityLightboxType, Boolean isAdmin, int UserID, int userDNNID, int groupDNNID, GalleryPortalSettings gps, String gravityResourceFile, UserInfo userInfo, Int32 activeGallery = 0) 
        {
            // Tokens are applied in list order, and each case works on the string left by the
            // cases before it. A name that appears twice is handled twice, which changes nothing
            // more once its token is gone.
            foreach (string token in tokensList)
            {
                // Names with no matching case fall through to the empty default branch.
                switch (token)
                {
                    case "[LOCALIZEDTOKEN:":
                        // The loop runs until no opening marker is left, so every localized token
                        // is handled, not only the first one. Each marker needs a closing bracket
                        // after it, or the Substring call below throws.
                        while (mediaHtml.Contains("[LOCALIZEDTOKEN:"))
                        {
                            // 16 is the length of "[LOCALIZEDTOKEN:", so the remaining text starts
                            // at the key; for "x[LOCALIZEDTOKEN:Save]y" that leaves "Save]y".
                            string localizedKey = mediaHtml.Substring(mediaHtml.IndexOf("[LOCALIZEDTOKEN:") + 16);
                            // The key runs up to the first "]", which gives "Save" in the example
                            // above.
                            localizedKey = localizedKey.Substring(0, localizedKey.IndexOf("]"));

                            // The key is looked up in the module's resource file, and Replace then
                            // swaps every copy of the full marker at once.
                            string localizedValue = Localization.GetString(localizedKey, gravityResourceFile);
                            mediaHtml = mediaHtml.Replace("[LOCALIZEDTOKEN:" + localizedKey + "]", localizedValue);
                        }
                        break;

                    case "[SHAREIFALLOWED]":
                        // The while condition needs both markers present. When sharing is allowed,
                        // the first pass strips every marker and the loop ends. When it is not,
                        // each pass cuts one block.
                        while (mediaHtml.Contains("[/SHAREIFALLOWED]") && mediaHtml.Contains("[SHAREIFALLOWED]"))
                        {
                            // Sharing needs both the module setting turned on and the portal-wide
                            // flag left off.
                            if (gravitySettings.GalleryDisplaySharingButtons && !gps.DisableSharingButtons)
                            {
                                mediaHtml = mediaHtml.Replace("[SHAREIFALLOWED]", "");
                                mediaHtml = mediaHtml.Replace("[/SHAREIFALLOWED]", "");
                            }
                            else
                            {
                                var afterReplace = string.Empty;

                                // This takes the text from the first opening marker to the end of
                                // the string.
                                afterReplace = mediaHtml.Substring(mediaHtml.IndexOf("[SHAREIFALLOWED]"));
                                // The cut ends at the first closing marker plus 17, the length of
                                // "[/SHAREIFALLOWED]", so the block and both markers are removed.
                                // Identical copies of the block go with it in the same Replace.
                                afterReplace = afterReplace.Substring(0, afterReplace.IndexOf("[/SHAREIFALLOWED]") + 17);

                                mediaHtml = mediaHtml.Replace(afterReplace, "");
                            }
                        }
                        break;

                    case "[EDITGALLERYIFALLOWED]":
                        // Unlike the loop above, this block is handled once. Keeping the block
                        // strips every marker, but cutting it removes only the first block and its
                        // exact copies.
                        if (mediaHtml.Contains("[EDITGALLERYIFALLOWED]") && mediaHtml.Contains("[/EDITGALLERYIFALLOWED]"))
                        {
                            // The block is kept for admins, for users who may upload when upload
                            // and gallery creation are both enabled, or in community mode with the
                            // inline or combined upload interface when the two user IDs match or
                            // the user holds the role of the given group.
                            if ((isAdmin || (gravitySettings.EnableUpload && userPermissions.AllowToUpload && gravitySettings.EnableGalleryCreation)
                                    || (gravitySettings.EnableCommunityMode && ((gravitySettings.UserUploadInterface == UserAdminInterface.Both || gravitySettings.UserUploadInterface == UserAdminInterface.InlineInterface)) && (userDNNID == UserID || (groupDNNID != 0 && (userInfo.IsInRole(new RoleController().GetRole(groupDNNID, portalSettings.PortalId).RoleName)))))))
                            {
                                mediaHtml = mediaHtml.Replace("[/EDITGALLERYIFALLOWED]", string.Empty);
                                mediaHtml = mediaHtml.Replace("[EDITGALLERYIFALLOWED]", string.Empty);
                            }
                            else
                            {
                                string afterReplace = mediaHtml.Substring(mediaHtml.IndexOf("[EDITGALLERYIFALLOWED]"));
                                // 23 is the length of "[/EDITGALLERYIFALLOWED]", so the cut text
                                // ends just after the closing marker.
                                afterReplace = afterReplace.Substring(0, afterReplace.IndexOf("[/EDITGALLERYIFALLOWED]") + 23);

                                mediaHtml = mediaHtml.Replace(afterReplace, "");
                            }
                        }
                        break;

                    case "[EDITGALLERYLINK]":
                        // The rule matches the one for the edit block, except that the upload path
                        // also needs the current user to own the gallery.
                        if (isAdmin || (gravitySettings.EnableUpload && userPermissions.AllowToUpload && gravitySettings.EnableGalleryCreation && UserID == galInfo.GalleryOwner.UserID)
                             || (gravitySettings.EnableCommunityMode && ((gravitySettings.UserUploadInterface == UserAdminInterface.Both || gravitySettings.UserUploadInterface == UserAdminInterface.InlineInterface)) && (userDNNID == UserID || (groupDNNID != 0 && (userInfo.IsInRole(new RoleController().GetRole(groupDNNID, portalSettings.PortalId).RoleName))))))
                        {
                            // The anchor has no visible text and carries the gallery ID and module
                            // ID as data attributes. Its title is the localized "EditGallery"
                            // string.
                            mediaHtml = mediaHtml.Replace("[EDITGALLERYLINK]", "<a class=\"edit_gallery\" href=\"#\" data-galleryid=\"" + galInfo.GalleryID + "\" title=\"" + Localization.GetString("EditGallery", gravityResourceFile) + "\" id=\"editGallery" + galInfo.GalleryID + "\" data-moduleid=\"" + gravitySettings.ModuleID + "\"></a>");
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("[EDITGALLERYLINK]", "");
                        }
                        break;

                    case "[MODULEID]":
                        mediaHtml = mediaHtml.Replace("[MODULEID]", gravitySettings.ModuleID.ToString());
                        break;

                    case "[GALLERYNAME]":
                        // When the title is turned off, the token is replaced with nothing instead
                        // of being left in place.
                        if (gravitySettings.GalleryDisplayTitle)
                        {
                            // The title is cut to the limit before it is encoded, so the limit
                            // counts raw characters, not entity text. A limit of 0 or less means
                            // no cut.
                            if (gravitySettings.GalleryTitleLimit > 0)
                                mediaHtml = mediaHtml.Replace("[GALLERYNAME]", HttpUtility.HtmlEncode(StringHelpers.stringCut(galInfo.Title, gravitySettings.GalleryTitleLimit)));
                            else
                                mediaHtml = mediaHtml.Replace("[GALLERYNAME]", HttpUtility.HtmlEncode(galInfo.Title));
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("[GALLERYNAME]", "");
                        }
                        break;

                    case "[DYNDISPLAYTITLE]":
                        if (mediaHtml.Contains("[DYNDISPLAYTITLE]") && mediaHtml.Contains("[/DYNDISPLAYTITLE]"))
                        {
                            // The DYNDISPLAYTITLE block is cut when titles are off or the title is
                            // blank after trimming. Otherwise only its markers are stripped and
                            // the content is kept.
                            if (gravitySettings.GalleryDisplayTitle == false ||
                                String.IsNullOrEmpty(galInfo.Title.Trim()))
                            {
                                var afterReplace = String.Empty;

                                afterReplace = mediaHtml.Substring(mediaHtml.IndexOf("[DYNDISPLAYTITLE]"));
                                // 18 is the length of "[/DYNDISPLAYTITLE]".
                                afterReplace = afterReplace.Substring(0, afterReplace.IndexOf("[/DYNDISPLAYTITLE]") + 18);
                                mediaHtml = mediaHtml.Replace(afterReplace, "");
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace("[DYNDISPLAYTITLE]", "");
                                mediaHtml = mediaHtml.Replace("[/DYNDISPLAYTITLE]", "");
                            }
                        }
                        break;

                    case "[IFDISPLAYTITLE]":
                        if (mediaHtml.Contains("[IFDISPLAYTITLE]") && mediaHtml.Contains("[/IFDISPLAYTITLE]"))
                        {
                            // This is the reverse of DYNDISPLAYTITLE: the IFDISPLAYTITLE content
                            // is kept only when the title is hidden or blank, and it is cut when a
                            // title will be shown.
                            if (gravitySettings.GalleryDisplayTitle == false ||
                                String.IsNullOrEmpty(galInfo.Title.Trim()))
                            {
                                mediaHtml = mediaHtml.Replace("[IFDISPLAYTITLE]", "");
                                mediaHtml = mediaHtml.Replace("[/IFDISPLAYTITLE]", "");
                            }
                            else
                            {
                                var afterReplace = String.Empty;

                                afterReplace = mediaHtml.Substring(mediaHtml.IndexOf("[IFDISPLAYTITLE]"));
                                // 17 is the length of "[/IFDISPLAYTITLE]".
                                afterReplace = afterReplace.Substring(0, afterReplace.IndexOf("[/IFDISPLAYTITLE]") + 17);
                                mediaHtml = mediaHtml.Replace(afterReplace, "");
                            }
                        }
                        break;

                    // The description goes through the portal's input filter with the NoScripting
                    // flag instead of being HTML-encoded, so its markup is kept apart from what
                    // the filter strips.
                    case "[GALLERYDESCRIPTION]":
                        if (gravitySettings.GalleryDisplayDescription)
                        {
                            if (gravitySettings.GalleryTitleLimit > 0)
                                mediaHtml = mediaHtml.Replace("[GALLERYDESCRIPTION]", new PortalSecurity().InputFilter(StringHelpers.stringCut(galInfo.Description, gravitySettings.GalleryDescriptionLimit), PortalSecurity.FilterFlag.NoScripting));
                            else
                                mediaHtml = mediaHtml.Replace("[GALLERYDESCRIPTION]", new PortalSecurity().InputFilter(galInfo.Description, PortalSecurity.FilterFlag.NoScripting));
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("[GALLERYDESCRIPTION]", "");
                        }
                        break;

                    case "[DYNDISPLAYDESCRIPTION]":
                        if (mediaHtml.Contains("[DYNDISPLAYDESCRIPTION]") && mediaHtml.Contains("[/DYNDISPLAYDESCRIPTION]"))
                        {
                            // The DYNDISPLAYDESCRIPTION block is cut when descriptions are off or
                            // the description is blank after trimming. Otherwise its content is
                            // kept.
                            if (gravitySettings.GalleryDisplayDescription == false ||
                                String.IsNullOrEmpty(galInfo.Description.Trim()))
                            {
                                var afterReplace = String.Empty;

                                afterReplace = mediaHtml.Substring(mediaHtml.IndexOf("[DYNDISPLAYDESCRIPTION]"));
                                // 24 is the length of "[/DYNDISPLAYDESCRIPTION]".
                                afterReplace = afterReplace.Substring(0, afterReplace.IndexOf("[/DYNDISPLAYDESCRIPTION]") + 24);
                                mediaHtml = mediaHtml.Replace(afterReplace, "");
                            }
                            else
                            {
                                mediaHtml = mediaHtml.Replace("[/DYNDISPLAYDESCRIPTION]", "");
                                mediaHtml = mediaHtml.Replace("[DYNDISPLAYDESCRIPTION]", "");
                            }
                        }
                        break;

                    case "[IFDISPLAYDESCRIPTION]":
                        if (mediaHtml.Contains("[IFDISPLAYDESCRIPTION]") && mediaHtml.Contains("[/IFDISPLAYDESCRIPTION]"))
                        {
                            // This is the reverse of DYNDISPLAYDESCRIPTION: the
                            // IFDISPLAYDESCRIPTION content stays only when no description will be
                            // shown.
                            if (gravitySettings.GalleryDisplayDescription == false ||
                                String.IsNullOrEmpty(galInfo.Description.Trim()))
                            {
                                mediaHtml = mediaHtml.Replace("[IFDISPLAYDESCRIPTION]", "");
                                mediaHtml = mediaHtml.Replace("[/IFDISPLAYDESCRIPTION]", "");
                            }
                            else
                            {
                                var afterReplace = String.Empty;

                                afterReplace = mediaHtml.Substring(mediaHtml.IndexOf("[IFDISPLAYDESCRIPTION]"));
                                // 23 is the length of "[/IFDISPLAYDESCRIPTION]".
                                afterReplace = afterReplace.Substring(0, afterReplace.IndexOf("[/IFDISPLAYDESCRIPTION]") + 23);
                                mediaHtml = mediaHtml.Replace(afterReplace, "");
                            }
                        }
                        break;

                    case "[GALLERYTHUMBNAIL]":
                        // The thumbnail value is inserted as it stands, with no encoding.
                        mediaHtml = mediaHtml.Replace("[GALLERYTHUMBNAIL]", (galInfo.GalleryImage).ThumbToView);
                        break;

                    case "[GALLERYLINK]":
                        // In widget mode the stored gallery link is always used, whatever the last
                        // display level. The break inside the if leaves the switch, so the checks
                        // below are skipped.
                        if (gravitySettings.DisplayMode == GravityDisplayMode.Widget)
                        {
                            mediaHtml = mediaHtml.Replace("[GALLERYLINK]", galInfo.GalleryLink);//cannot use DNN friendlyUrl
                            break;
                        }
                        // When galleries are the deepest level shown, the link becomes a script
                        // no-op, so a click does not navigate anywhere.
                        if (gravitySettings.LastDisplayLevel == DisplayLevel.Galleries)
                        {
                            mediaHtml = mediaHtml.Replace("[GALLERYLINK]", "javascript:void(0)");
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("[GALLERYLINK]", galInfo.GalleryLink);
                        }
                        break;

                    case "[GALLERYMEDIATOTALCOUNT]":
                        // The count is written only when the setting is on; otherwise the token is
                        // cleared. The IFGALLERYMEDIATOTALCOUNT block below follows the same
                        // setting.
                        if (gravitySettings.GalleryDisplayNumberOfGalleryItems)
                        {
                            mediaHtml = mediaHtml.Replace("[GALLERYMEDIATOTALCOUNT]", galInfo.MediaToDisplay.ToString());
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("[GALLERYMEDIATOTALCOUNT]", "");
                        }
                        break;

                    case "[IFGALLERYMEDIATOTALCOUNT]":
                        if (mediaHtml.Contains("[IFGALLERYMEDIATOTALCOUNT]") && mediaHtml.Contains("[/IFGALLERYMEDIATOTALCOUNT]"))
                        {
                            if (gravitySettings.GalleryDisplayNumberOfGalleryItems)
                            {
                                mediaHtml = mediaHtml.Replace("[/IFGALLERYMEDIATOTALCOUNT]", "");
                                mediaHtml = mediaHtml.Replace("[IFGALLERYMEDIATOTALCOUNT]", "");
                            }
                            else
                            {
                                var afterReplace = String.Empty;

                                afterReplace = mediaHtml.Substring(mediaHtml.IndexOf("[IFGALLERYMEDIATOTALCOUNT]"));
                                // 27 is the length of "[/IFGALLERYMEDIATOTALCOUNT]"; the closing
                                // markers for images, videos and audio below are 27 characters
                                // long as well.
                                afterReplace = afterReplace.Substring(0, afterReplace.IndexOf("[/IFGALLERYMEDIATOTALCOUNT]") + 27);
                                mediaHtml = mediaHtml.Replace(afterReplace, "");
                            }
                        }
                        break;

                    case "[IMAGEITEMSCOUNT]":
                        // The image, video and audio counts each follow their own display setting,
                        // and each has a matching block token below.
                        if (gravitySettings.GalleryDisplayNumberOfGalleryImages)
                        {
                            mediaHtml = mediaHtml.Replace("[IMAGEITEMSCOUNT]", galInfo.ImagesToDisplay.ToString());
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("[IMAGEITEMSCOUNT]", "");
                        }
                        break;

                    case "[IFGALLERYIMAGEITEMSCOUNT]":
                        if (mediaHtml.Contains("[IFGALLERYIMAGEITEMSCOUNT]") && mediaHtml.Contains("[/IFGALLERYIMAGEITEMSCOUNT]"))
                        {
                            // The IFGALLERYIMAGEITEMSCOUNT content stays when the image count is
                            // shown and is cut when it is hidden.
                            if (gravitySettings.GalleryDisplayNumberOfGalleryImages)
                            {
                                mediaHtml = mediaHtml.Replace("[/IFGALLERYIMAGEITEMSCOUNT]", "");
                                mediaHtml = mediaHtml.Replace("[IFGALLERYIMAGEITEMSCOUNT]", "");
                            }
                            else
                            {
                                var afterReplace = String.Empty;

                                afterReplace = mediaHtml.Substring(mediaHtml.IndexOf("[IFGALLERYIMAGEITEMSCOUNT]"));
                                afterReplace = afterReplace.Substring(0, afterReplace.IndexOf("[/IFGALLERYIMAGEITEMSCOUNT]") + 27);
                                mediaHtml = mediaHtml.Replace(afterReplace, "");
                            }
                        }

                        break;

                    case "[VIDEOITEMSCOUNT]":
                        if (gravitySettings.GalleryDisplayNumberOfGalleryVideos)
                        {
                            mediaHtml = mediaHtml.Replace("[VIDEOITEMSCOUNT]", galInfo.VideosToDisplay.ToString());
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("[VIDEOITEMSCOUNT]", "");
                        }
                        break;

                    case "[IFGALLERYVIDEOITEMSCOUNT]":
                        if (mediaHtml.Contains("[IFGALLERYVIDEOITEMSCOUNT]") && mediaHtml.Contains("[/IFGALLERYVIDEOITEMSCOUNT]"))
                        {
                            // The IFGALLERYVIDEOITEMSCOUNT block is kept or cut by the video count
                            // setting, just like the image block above.
                            if (gravitySettings.GalleryDisplayNumberOfGalleryVideos)
                            {
                                mediaHtml = mediaHtml.Replace("[/IFGALLERYVIDEOITEMSCOUNT]", "");
                                mediaHtml = mediaHtml.Replace("[IFGALLERYVIDEOITEMSCOUNT]", "");
                            }
                            else
                            {
                                var afterReplace = String.Empty;

                                afterReplace = mediaHtml.Substring(mediaHtml.IndexOf("[IFGALLERYVIDEOITEMSCOUNT]"));
                                afterReplace = afterReplace.Substring(0, afterReplace.IndexOf("[/IFGALLERYVIDEOITEMSCOUNT]") + 27);
                                mediaHtml = mediaHtml.Replace(afterReplace, "");
                            }
                        }

                        break;

                    case "[AUDIOITEMSCOUNT]":
                        if (gravitySettings.GalleryDisplayNumberOfGalleryAudios)
                        {
                            mediaHtml = mediaHtml.Replace("[AUDIOITEMSCOUNT]", galInfo.AudiosToDisplay.ToString());
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("[AUDIOITEMSCOUNT]", "");
                        }
                        break;

                    case "[IFGALLERYAUDIOITEMSCOUNT]":
                        if (mediaHtml.Contains("[IFGALLERYAUDIOITEMSCOUNT]") && mediaHtml.Contains("[/IFGALLERYAUDIOITEMSCOUNT]"))
                        {
                            // The IFGALLERYAUDIOITEMSCOUNT block is kept or cut by the audio count
                            // setting.
                            if (gravitySettings.GalleryDisplayNumberOfGalleryAudios)
                            {
                                mediaHtml = mediaHtml.Replace("[/IFGALLERYAUDIOITEMSCOUNT]", "");
                                mediaHtml = mediaHtml.Replace("[IFGALLERYAUDIOITEMSCOUNT]", "");
                            }
                            else
                            {
                                var afterReplace = String.Empty;

                                afterReplace = mediaHtml.Substring(mediaHtml.IndexOf("[IFGALLERYAUDIOITEMSCOUNT]"));
                                afterReplace = afterReplace.Substring(0, afterReplace.IndexOf("[/IFGALLERYAUDIOITEMSCOUNT]") + 27);
                                mediaHtml = mediaHtml.Replace(afterReplace, "");
                            }
                        }
                        break;

                    case "[GALLERYDATECREATED]":
                        // The stored UTC time is converted to portal time and then formatted with
                        // the current culture's default date and time pattern.
                        mediaHtml = mediaHtml.Replace("[GALLERYDATECREATED]", DateTimeHelpers.GetTimeFromUtc(galInfo.DateCreated, portalSettings).ToString());
                        break;

                    case "[GALLERYDATEUPDATED]":
                        mediaHtml = mediaHtml.Replace("[GALLERYDATEUPDATED]", DateTimeHelpers.GetTimeFromUtc(galInfo.DateLastModified, portalSettings).ToString());
                        break;

                    case "[GALLERYOWNER]":
                        // The owner's display name is HTML-encoded. The avatar, profile link and
                        // owner block below all depend on the same author-info setting.
                        if (gravitySettings.GalleryDisplayAutorInfo)
                        {
                            mediaHtml = mediaHtml.Replace("[GALLERYOWNER]", HttpUtility.HtmlEncode(galInfo.GalleryOwner.DisplayName));
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("[GALLERYOWNER]", "");
                        }
                        break;
                    case "[GALLERYOWNERAVATAR]":
                        if (gravitySettings.GalleryDisplayAutorInfo)
                        {
                            int avatarSource = gravitySettings.AvatarSource;
                            // A profile picture needs a real user, so an owner with ID -1 is moved
                            // from source 2 (profile) to source 1 (the hashed-email avatar
                            // service).
                            if (galInfo.GalleryOwner.UserID == -1 && gravitySettings.AvatarSource == 2) avatarSource = 1;

                            // A source value other than 0, 1 or 2 matches no case, and the token
                            // is then left in the output.
                            switch (avatarSource)
                            {
                                case 0: // no avatar
                                    mediaHtml = mediaHtml.Replace("[GALLERYOWNERAVATAR]", string.Empty);
                                    break;
                                case 1: // Gravatar
                                    string _singleImageReplace = @"<img src=""https://www.gravatar.com/avatar/XXXXX.jpg"" alt=""authors avatar"">";
                                    // The avatar service looks images up by an MD5 hash of the
                                    // trimmed email. This helper returns uppercase hex, so the
                                    // result is lowercased before it goes into the URL.
                                    string hashCode = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(galInfo.GalleryOwner.Email.Trim(), "MD5").Trim().ToLower();
                                    _singleImageReplace = _singleImageReplace.Replace("XXXXX", string.Format("{0}", hashCode));
                                    mediaHtml = mediaHtml.Replace("[GALLERYOWNERAVATAR]", _singleImageReplace);
                                    break;
                                case 2: // user's profile
                                    // The profile picture handler gets the owner's ID and a fixed
                                    // 400 by 400 size. The ampersands are written as entities
                                    // because the URL sits inside an HTML attribute.
                                    mediaHtml = mediaHtml.Replace("[GALLERYOWNERAVATAR]", @"<img src='" + FrameworkHelpers.ProfilePictureHandler.GetProfilePictureHandler() +
                                                        @"?userid=" + galInfo.GalleryOwner.UserID.ToString() + @"&amp;h=400&amp;w=400' alt='authors avatar'>");
                                    break;
                            }
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("[GALLERYOWNERAVATAR]", "");
                        }

                        break;

                    case "[USERPROFILELINK]":
                        // This case has no else branch, so with author info turned off the profile
                        // link token stays in the output as is.
                        if (gravitySettings.GalleryDisplayAutorInfo)
                        {
                            mediaHtml = mediaHtml.Replace("[USERPROFILELINK]", DotNetNuke.Common.Globals.UserProfileURL(galInfo.GalleryOwner.UserID));
                        }
                        break;

                    case "[IFGALLERYOWNER]":
                        if (mediaHtml.Contains("[IFGALLERYOWNER]") && mediaHtml.Contains("[/IFGALLERYOWNER]"))
                        {
                            // The IFGALLERYOWNER block is kept or cut by the same author-info
                            // setting as the owner tokens.
                            if (gravitySettings.GalleryDisplayAutorInfo)
                            {
                                mediaHtml = mediaHtml.Replace("[/IFGALLERYOWNER]", "");
                                mediaHtml = mediaHtml.Replace("[IFGALLERYOWNER]", "");
                            }
                            else
                            {
                                var afterReplace = String.Empty;

                                afterReplace = mediaHtml.Substring(mediaHtml.IndexOf("[IFGALLERYOWNER]"));
                                // 17 is the length of "[/IFGALLERYOWNER]".
                                afterReplace = afterReplace.Substring(0, afterReplace.IndexOf("[/IFGALLERYOWNER]") + 17);

                                mediaHtml = mediaHtml.Replace(afterReplace, "");
                            }
                        }
                        break;

                    case "[GALLERYVIEWSCOUNT]":
                        // The view count follows its own display setting, as does the
                        // IFGALLERYVIEWSCOUNT block below.
                        if (gravitySettings.GalleryDisplayNumberOfGalleryViews)
                        {
                            mediaHtml = mediaHtml.Replace("[GALLERYVIEWSCOUNT]", galInfo.NumberOfViews.ToString());
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("[GALLERYVIEWSCOUNT]", "");
                        }
                        break;

                    case "[IFGALLERYVIEWSCOUNT]":
                        if (mediaHtml.Contains("[IFGALLERYVIEWSCOUNT]") && mediaHtml.Contains("[/IFGALLERYVIEWSCOUNT]"))
                        {
                            if (gravitySettings.GalleryDisplayNumberOfGalleryViews)
                            {
                                mediaHtml = mediaHtml.Replace("[/IFGALLERYVIEWSCOUNT]", "");
                                mediaHtml = mediaHtml.Replace("[IFGALLERYVIEWSCOUNT]", "");
                            }
                            else
                            {
                                var afterReplace = String.Empty;

                                afterReplace = mediaHtml.Substring(mediaHtml.IndexOf("[IFGALLERYVIEWSCOUNT]"));
                                // 22 is the length of "[/IFGALLERYVIEWSCOUNT]".
                                afterReplace = afterReplace.Substring(0, afterReplace.IndexOf("[/IFGALLERYVIEWSCOUNT]") + 22);
                                mediaHtml = mediaHtml.Replace(afterReplace, "");
                            }
                        }
                        break;

                    case "[GLRSSLINK]":
                        if (gravitySettings.GalleryDisplayShowRss)
                        {
                            // The feed URL targets the module's tab with ctl=feed, the module ID
                            // and the gallery ID, and then goes through the friendly-URL provider.
                            // socialParams is appended as is, so any separator it needs must
                            // already be part of it.
                            mediaHtml = mediaHtml.Replace("[GLRSSLINK]", FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(gravitySettings.TabID, gravitySettings.PortalID, false), "~/" + DotNetNuke.Common.Globals.glbDefaultPage + "?TabId=" + gravitySettings.TabID.ToString() + "&ctl=feed&mid=" + gravitySettings.ModuleID.ToString() + "&AlbumId=" + galInfo.GalleryID + socialParams));
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("[GLRSSLINK]", "");
                        }
                        break;

                    case "[IFGALLERYRSSLINK]":
                        if (mediaHtml.Contains("[IFGALLERYRSSLINK]") && mediaHtml.Contains("[/IFGALLERYRSSLINK]"))
                        {
                            // The IFGALLERYRSSLINK block follows the same RSS setting as the link
                            // token.
                            if (gravitySettings.GalleryDisplayShowRss)
                            {
                                mediaHtml = mediaHtml.Replace("[/IFGALLERYRSSLINK]", "");
                                mediaHtml = mediaHtml.Replace("[IFGALLERYRSSLINK]", "");
                            }
                            else
                            {
                                var afterReplace = String.Empty;

                                afterReplace = mediaHtml.Substring(mediaHtml.IndexOf("[IFGALLERYRSSLINK]"));
                                // 19 is the length of "[/IFGALLERYRSSLINK]".
                                afterReplace = afterReplace.Substring(0, afterReplace.IndexOf("[/IFGALLERYRSSLINK]") + 19);
                                mediaHtml = mediaHtml.Replace(afterReplace, "");
                            }
                        }
                        break;

                    case "[ALLRESULTSFOUND]":
                        // The paging or results markup built by the caller is copied in as is.
                        mediaHtml = mediaHtml.Replace("[ALLRESULTSFOUND]", sbPageingHtml.ToString());
                        break;

                    case "[GALLERYTHUMBWIDTH]":
                        mediaHtml = mediaHtml.Replace("[GALLERYTHUMBWIDTH]", gravitySettings.GalleryThumbnailWidth.ToString());
                        break;

                    case "[GALLERYSHAREIFALLOWED]":
                        // The share markup uses the same two-flag check as the SHAREIFALLOWED
                        // block, and it is built from the gallery link, the title and the portal's
                        // share profile ID.
                        if (gravitySettings.GalleryDisplaySharingButtons && !gps.DisableSharingButtons)
                        {
                            mediaHtml = mediaHtml.Replace("[GALLERYSHAREIFALLOWED]", MediaDataManipulation.generateAddThisShareButtons(galInfo.GalleryLink, galInfo.Title, gps.AddThisProfileID));
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("[GALLERYSHAREIFALLOWED]", "");
                        }
                        break;

                    case "[GALLERYEDITPERMISSION]":
                        // Writes the lowercase literal true or false taken from the gallery's edit
                        // flag, not from the permission rules used above.
                        if (galInfo.CanUserEdit)
                        {
                            mediaHtml = mediaHtml.Replace("[GALLERYEDITPERMISSION]", "true");
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("[GALLERYEDITPERMISSION]", "false");
                        }
                        break;

                    case "[IFGALLERYNEWSLINK]":
                        // The news link is built only when the news link setting is on, both news
                        // module IDs are set and the gallery has an article ID. The nullable
                        // values are read with .Value only after these checks.
                        if (gravitySettings.GalleryDisplayNewsLink && gravitySettings.NewsModuleModuleId != null && gravitySettings.NewsModuleTabId != null && galInfo.NewsArticleID.HasValue)
                        {
                            mediaHtml = mediaHtml.Replace("[GALLERYNEWSLINK]", NewsIntegration.CreateNewsLink(gravitySettings.PortalID, true, galInfo.NewsArticleTitleLink, gravitySettings.NewsModuleTabId.Value, gravitySettings.NewsModuleModuleId.Value, galInfo.NewsArticleID.Value));
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("[GALLERYNEWSLINK]", "");
                        }
                        break;

                    case "[GALLERYNEWSTITLE]":
                        // The article title is inserted without encoding.
                        mediaHtml = mediaHtml.Replace("[GALLERYNEWSTITLE]", galInfo.NewsArticleTitle);
                        break;

                    case "[IFGALLERYLINKNEWS]":
                        if (mediaHtml.Contains("[IFGALLERYLINKNEWS]") && mediaHtml.Contains("[/IFGALLERYLINKNEWS]"))
                        {
                            // The IFGALLERYLINKNEWS block is kept under the same four conditions
                            // as the news link, and 20 below is the length of its closing marker.
                            if (gravitySettings.GalleryDisplayNewsLink && gravitySettings.NewsModuleModuleId != null && gravitySettings.NewsModuleTabId != null && galInfo.NewsArticleID.HasValue)
                            {
                                mediaHtml = mediaHtml.Replace("[/IFGALLERYLINKNEWS]", "");
                                mediaHtml = mediaHtml.Replace("[IFGALLERYLINKNEWS]", "");
                            }
                            else
                            {
                                var afterReplace = String.Empty;

                                afterReplace = mediaHtml.Substring(mediaHtml.IndexOf("[IFGALLERYLINKNEWS]"));
                                afterReplace = afterReplace.Substring(0, afterReplace.IndexOf("[/IFGALLERYLINKNEWS]") + 20);
                                mediaHtml = mediaHtml.Replace(afterReplace, "");
                            }
                        }
                        break;

                    case "[IFGALLERYAVATAR]":
                        if (mediaHtml.Contains("[IFGALLERYAVATAR]") && mediaHtml.Contains("[/IFGALLERYAVATAR]"))
                        {
                            // The IFGALLERYAVATAR block is kept for any avatar source other than
                            // 0. It does not check the author-info setting that the avatar token
                            // itself uses.
                            if (gravitySettings.AvatarSource != 0) // 0 - no avatar
                            {
                                mediaHtml = mediaHtml.Replace("[/IFGALLERYAVATAR]", "");
                                mediaHtml = mediaHtml.Replace("[IFGALLERYAVATAR]", "");
                            }
                            else
                            {
                                var afterReplace = String.Empty;

                                afterReplace = mediaHtml.Substring(mediaHtml.IndexOf("[IFGALLERYAVATAR]"));
                                // 18 is the length of "[/IFGALLERYAVATAR]".
                                afterReplace = afterReplace.Substring(0, afterReplace.IndexOf("[/IFGALLERYAVATAR]") + 18);
                                mediaHtml = mediaHtml.Replace(afterReplace, "");
                            }
                        }
                        break;

                    case "[GALLERYACTIVECLASS]":
                        // Only the gallery whose ID equals activeGallery gets the "active" class;
                        // every other gallery gets an empty string.
                        if (galInfo.GalleryID == activeGallery)
                        {
                            mediaHtml = mediaHtml.Replace("[GALLERYACTIVECLASS]", "active");
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("[GALLERYACTIVECLASS]", "");
                        }
                        break;

                    default:
                        break;
                }

            }

            // The result has had every listed token applied. Tokens that were not in the list, and
            // markers that no case consumed, remain as literal text.
            return mediaHtml;

        }
    }
}
