/*
 * Fills HTML templates for gallery comments by swapping placeholder tokens for values taken from a
 * comment, the user's permissions, gallery and portal settings, and the DNN resource file. The
 * caller passes the template together with a list of token names. Each name picks one rewrite, and
 * the rewrites run in list order, each working on the string the previous one produced. Some
 * rewrites insert values or generated markup. Others keep or cut blocks bounded by paired marker
 * paragraphs, using the comment's approval state, the edit permission, the avatar and reCAPTCHA
 * settings, or a per-comment session flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Security;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Localization;

namespace LanraVex.Modules.LanraVexGallery
{
    public partial class GravityTokens : System.Web.SessionState.IRequiresSessionState
    {

        /// <summary>
        /// Convenience overload that forwards every argument to the full overload below and
        /// supplies a fixed uploader ID.
        /// </summary>
        public static string ReplaceSingleCommentTokens(string singleCommentHtml, List<string> tokensList, GravityGallerySettings gravitySettings,
            MediaComment mediaComment,  int PortalID, int ModuleID,  int PictureID,  UserPremissionClass userPermissions,
          DotNetNuke.Entities.Portals.PortalSettings portalSettings, string gravityResourceFile, GalleryPortalSettings gps)
        {
            // The literal 1 fills the UploaderID parameter.
            return ReplaceSingleCommentTokens(singleCommentHtml, tokensList, gravitySettings, mediaComment, PortalID, ModuleID, PictureID, userPermissions, 1, portalSettings, gravityResourceFile, gps);
        }

        /// <summary>
        /// Returns a copy of the template with the tokens applied, since strings are immutable and
        /// each case reassigns singleCommentHtml. A name in tokensList that matches no case falls
        /// to default and changes nothing. A case whose placeholder is absent from the template
        /// also changes nothing, because Replace finds no match.
        /// </summary>
        public static string ReplaceSingleCommentTokens(string singleCommentHtml, List<string> tokensList, GravityGallerySettings gravitySettings,
            MediaComment mediaComment, int PortalID, int ModuleID, int PictureID, UserPremissionClass userPermissions, int UploaderID, 
            DotNetNuke.Entities.Portals.PortalSettings portalSettings, string gravityResourceFile, GalleryPortalSettings gps)
        {


            // Order matters. Each case sees the output of the earlier cases, so markup inserted by
            // one case can be rewritten by a later one.
            foreach (string token in tokensList)
            {

                switch (token)
                {
                    case "globalResx": //This is for our global localization tokens

                        string resxTokenLookingfor;
                            // Each pass takes the first "#%...%#" pair, looks up the key between
                            // the markers, and replaces every copy of that marker. For "Hi
                            // #%Title.Text%# x", IndexOf("#%") is 3, the tail "Title.Text%# x" has
                            // "%#" at 10, and so the key is "Title.Text". If a "#%" has no later
                            // "%#", IndexOf returns -1 and Substring throws.
                            while (singleCommentHtml.Contains("#%"))
                            {
                                resxTokenLookingfor = singleCommentHtml.Substring(singleCommentHtml.IndexOf("#%") + 2);
                                resxTokenLookingfor = resxTokenLookingfor.Substring(0, resxTokenLookingfor.IndexOf("%#"));
                                string LocalizeShare = Localization.GetString(resxTokenLookingfor, gravityResourceFile);
                                // Replacing the whole "#%key%#" text, not only the first copy,
                                // lets repeated uses of the same key be filled in a single pass.
                                singleCommentHtml = singleCommentHtml.Replace("#%" + resxTokenLookingfor + "%#", LocalizeShare);
                            }
                        

                        break;

                    case "PortalID":
                        // Numeric IDs are written with ToString and no HTML encoding.
                        singleCommentHtml = singleCommentHtml.Replace("{gravityresources:PortalID}", PortalID.ToString());
                        break;

                    case "CommentID":
                        singleCommentHtml = singleCommentHtml.Replace("{gravityresources:CommentID}", mediaComment.CommentID.ToString());
                        break;

                    case "ModuleID":
                        singleCommentHtml = singleCommentHtml.Replace("{gravityresources:ModuleID}", ModuleID.ToString());
                        break;

                    case "PictureID":
                        singleCommentHtml = singleCommentHtml.Replace("{gravityresources:PictureID}", PictureID.ToString());
                        break;

                    case "GoodVotes":
                        singleCommentHtml = singleCommentHtml.Replace("{gravityresources:GoodVotes}", mediaComment.GoodVotes.ToString());
                        break;

                    case "BadVotes":
                        singleCommentHtml = singleCommentHtml.Replace("{gravityresources:BadVotes}", mediaComment.BadVotes.ToString());
                        break;

                    case "RawPhotoTitle":
                        // The RawPhotoTitle placeholder receives the comment's author name,
                        // HTML-encoded so that markup in the name appears as text.
                        singleCommentHtml = singleCommentHtml.Replace("{gravityresources:RawPhotoTitle}", HttpUtility.HtmlEncode(mediaComment.AuthorName.ToString()));
                        break;

                    case "Created":
                        // The stored UTC date is converted using the portal settings before it is
                        // turned into text.
                        singleCommentHtml = singleCommentHtml.Replace("{gravityresources:Created}", DateTimeHelpers.GetTimeFromUtc(mediaComment.DateAdded, portalSettings).ToString());
                        break;

                    case "Comment":
                        // The formatted comment goes through PortalSecurity.InputFilter with
                        // NoScripting and is wrapped in a paragraph. Other markup in the comment
                        // is kept to whatever degree the filter allows.
                        singleCommentHtml = singleCommentHtml.Replace("{gravityresources:Comment}", "<p>" + new DotNetNuke.Security.PortalSecurity().InputFilter(mediaComment.FormatedComment.ToString(), DotNetNuke.Security.PortalSecurity.FilterFlag.NoScripting) + "</p>");
                        break;

                    case "commentAvatarWrap":
                        #region Avatar Picture
                        // Avatar mode: 0 means no avatar, 1 means a Gravatar image from the
                        // author's email, and 2 means the site's profile-picture handler. Mode 2
                        // needs a user ID, so it is lowered to 1 for comments without one.
                        int useAvatar = gravitySettings.AvatarSource;

                        // A null UserID or -1 marks a comment with no account. Only mode 2 is
                        // changed here, so modes 0 and 1 pass through as they are.
                        if (mediaComment.UserID == null || mediaComment.UserID == -1)
                        {
                            if (gravitySettings.AvatarSource == 2)
                            {
                                useAvatar = 1;
                            }
                        }


                        if (useAvatar == 0)
                        {

                            // Mode 0 removes the placeholder, leaving no avatar markup in the
                            // comment.
                            singleCommentHtml = singleCommentHtml.Replace("{gravityresources:commentAvatarWrap}", "");
                        }
                        else if (useAvatar == 1)
                        {
                                                       
                            // Gravatar addresses images by the MD5 of the email.
                            // HashPasswordForStoringInConfigFile returns uppercase hex, so the
                            // hash is lowercased before use. The email is only trimmed here.
                            string emailHash = FormsAuthentication.HashPasswordForStoringInConfigFile(mediaComment.AuthorEmail.Trim(), "MD5").Trim().ToLower();

                            // Only a null UserID gets the image without a profile link. A UserID
                            // of -1 reaches the linked form in the else branch.
                            if (mediaComment.UserID == null)
                            {
                                singleCommentHtml = singleCommentHtml.Replace("{gravityresources:commentAvatarWrap}", "<div class=\"mediacomment-avatar-wrap\">" + String.Format("<img src=\"http://www.gravatar.com/avatar/{0}.jpg?s=54&d=identicon\" alt=\"\"/>", emailHash) + "</div>");
                            }
                            else
                            {
                                // A comment tied to a user gets a Gravatar wrapped in a link to
                                // that user's profile page.
                                singleCommentHtml = singleCommentHtml.Replace("{gravityresources:commentAvatarWrap}", "<div class=\"mediacomment-avatar-wrap\">" +
                                "<a href=\"" + DotNetNuke.Common.Globals.UserProfileURL(mediaComment.UserID.Value) + "\">" +
                                String.Format("<img src=\"http://www.gravatar.com/avatar/{0}.jpg?s=54&d=identicon\" alt=\"\"/>", emailHash) + "</div></a>");
                            }
                        }
                        else if (useAvatar == 2)
                        {
                            // This branch runs only when AvatarSource is 2 and UserID is neither
                            // null nor -1, because those cases were lowered to mode 1 above. That
                            // makes UserID.Value safe to read here. The handler URL carries the
                            // user ID and a 54x54 size, matching the Gravatar size.
                            singleCommentHtml = singleCommentHtml.Replace("{gravityresources:commentAvatarWrap}", "<div class=\"mediacomment-avatar-wrap\">" +
                            "<a href=\"" + DotNetNuke.Common.Globals.UserProfileURL(mediaComment.UserID.Value) + "\">" +
                            "<img src=\"" + FrameworkHelpers.ProfilePictureHandler.GetProfilePictureHandler() + "?UserId=" + mediaComment.UserID.ToString() + "&h=54&w=54\" /></div></a>");
                        }
                        #endregion
                        break;

                    case "Profile Url":
                        #region profile url
                        // Anonymous comments get "#" so that an href built from this placeholder
                        // still holds a value.
                        if (mediaComment.UserID.HasValue)
                        {
                            singleCommentHtml = singleCommentHtml.Replace("{gravityresources:Profile Url}", DotNetNuke.Common.Globals.UserProfileURL(mediaComment.UserID.Value));
                        }
                        else
                        {
                            singleCommentHtml = singleCommentHtml.Replace("{gravityresources:Profile Url}", "#");
                        }
                        #endregion
                        break;

                    case "commentControlButtons":
                        #region Comment Controls

                        // Starting from an empty string means a deleted comment, or a user without
                        // any of the permissions, replaces the placeholder with nothing.
                        string commentControlButtonHtml = "";

                        if (!mediaComment.IsDeleted)
                        {
                            
                            // The Reply and Edit buttons both require an approved comment, while
                            // Delete below does not. For example, a user with edit and delete
                            // rights who views an unapproved comment sees only Delete.
                            if (userPermissions.AllowToComment && mediaComment.Approved)
                            {
                                // Each button carries the comment ID in data-commentid and calls a
                                // named client-side script function, so these names must match the
                                // page scripts. The label comes from the resource file.
                                commentControlButtonHtml = "<div class=\"commentResponseWrap\"><a href=\"#\" data-commentid=\"" + mediaComment.CommentID.ToString() + "\" class=\"btn btn-default btn-xs\" onclick=\"returnFalseForLanraVexGalleryComments();newReply(this);\"><i class=\"fa fa-mail-reply\"></i> " + Localization.GetString("BtnReply.Text", gravityResourceFile) + "</a></div>";
                            }


                            // Buttons are appended in the fixed order Reply, Edit, Delete.
                            if(userPermissions.CommentEditing && mediaComment.Approved)
                            {
                                commentControlButtonHtml = commentControlButtonHtml + "<div class=\"commentResponseWrap\"> <a data-commentid=\"" + mediaComment.CommentID.ToString() + "\" class=\"btn btn-default btn-xs\" href=\"#\" onclick=\"returnFalseForLanraVexGalleryComments();editComment(this);\"><i class=\"fa fa-edit\"></i> " + Localization.GetString("BtnEdit.Text", gravityResourceFile) + "</a></div>";
                            }


                            if (userPermissions.CommentDeleting)
                            {
                               
                                commentControlButtonHtml = commentControlButtonHtml + "<div class=\"commentResponseWrap\"><a data-commentid=\"" + mediaComment.CommentID.ToString() + "\" class=\"btn btn-default btn-xs\" href=\"#\" onclick=\"returnFalseForLanraVexGalleryComments();deleteComment(this);\"><i class=\"fa fa-trash-o\"></i> " + Localization.GetString("BtnDelete.Text", gravityResourceFile) + "</a></div>";
                            }


                        }

                        // The placeholder is replaced even when no button applies, so the template
                        // never shows the raw token.
                        singleCommentHtml = singleCommentHtml.Replace("{gravityresources:commentControlButtons}", commentControlButtonHtml);

                        #endregion
                        break;

                    case "HideIfNotPrivateComment":
                        #region If Private or public show/hide

                        // Both marker paragraphs must be present, or the template is left
                        // untouched, raw markers included. The markers are matched as exact
                        // strings, so any difference in spacing or attributes in the template
                        // stops a match.
                        if (singleCommentHtml.Contains("<p class=\"gallPrivateComment\">{gravityresources:HideIfNotPrivateComment}</p>") && singleCommentHtml.Contains("<p class=\"gallPublicComment\">{gravityresources:HideIfPrivateComment}</p>"))
                        {
                            // Access to the private content is granted by a session entry keyed on
                            // this comment's ID that holds the text "true". The class implements
                            // IRequiresSessionState so that Session is available during the
                            // request.
                            if (System.Web.HttpContext.Current.Session["DNNgallDBlogEntryAuthOK" + mediaComment.CommentID.ToString()] != null && System.Web.HttpContext.Current.Session["DNNgallDBlogEntryAuthOK" + mediaComment.CommentID.ToString()].ToString() == "true")
                            {
                                // When access is granted, only the two marker paragraphs are
                                // removed. Everything between and around them stays.
                                singleCommentHtml = singleCommentHtml.Replace("<p class=\"gallPrivateComment\">{gravityresources:HideIfNotPrivateComment}</p>", "");
                                singleCommentHtml = singleCommentHtml.Replace("<p class=\"gallPublicComment\">{gravityresources:HideIfPrivateComment}</p>", "");
                            }
                            else
                            {
                                //Hide Restricted
                                string TokenResrictHide;
                                TokenResrictHide = string.Empty;
                                // Cuts from the public marker through the end of the private
                                // marker, then removes every copy of that span. If the private
                                // marker comes before the public one, IndexOf returns -1 and
                                // Substring throws.
                                TokenResrictHide = singleCommentHtml.Substring(singleCommentHtml.IndexOf("<p class=\"gallPublicComment\">{gravityresources:HideIfPrivateComment}</p>"));
                                // The end index is the private marker's offset inside the tail
                                // plus its length, so the cut includes that marker. For
                                // "A[pub]B[priv]C", the span "[pub]B[priv]" is cut, leaving "AC".
                                TokenResrictHide = TokenResrictHide.Substring(0, TokenResrictHide.IndexOf("<p class=\"gallPrivateComment\">{gravityresources:HideIfNotPrivateComment}</p>") + "<p class=\"gallPrivateComment\">{gravityresources:HideIfNotPrivateComment}</p>".Length);
                                singleCommentHtml = singleCommentHtml.Replace(TokenResrictHide, "");
                            }
                        }
                        #endregion
                        break;

                    case "HideIfPrivateComment":
                        #region If Private or public show/hide

                        // This case uses the opposite pairing from the one above: the
                        // private-class paragraph holds HideIfPrivateComment and the public-class
                        // paragraph holds HideIfNotPrivateComment.
                        if (singleCommentHtml.Contains("<p class=\"gallPrivateComment\">{gravityresources:HideIfPrivateComment}</p>") && singleCommentHtml.Contains("<p class=\"gallPublicComment\">{gravityresources:HideIfNotPrivateComment}</p>"))
                        {
                            // This is the inverse of the session test above. Without the "true"
                            // flag, both markers are dropped and the content stays. With the flag,
                            // the block is cut.
                            if (System.Web.HttpContext.Current.Session["DNNgallDBlogEntryAuthOK" + mediaComment.CommentID.ToString()] == null || System.Web.HttpContext.Current.Session["DNNgallDBlogEntryAuthOK" + mediaComment.CommentID.ToString()].ToString() != "true")
                            {
                                singleCommentHtml = singleCommentHtml.Replace("<p class=\"gallPrivateComment\">{gravityresources:HideIfPrivateComment}</p>", "");
                                singleCommentHtml = singleCommentHtml.Replace("<p class=\"gallPublicComment\">{gravityresources:HideIfNotPrivateComment}</p>", "");
                            }
                            else
                            {
                                //Hide Restricted
                                string TokenIfPublicBlock;
                                TokenIfPublicBlock = string.Empty;
                                // The cut runs from the public-class marker through the end of the
                                // private-class marker. It assumes the public marker comes first
                                // in the template.
                                TokenIfPublicBlock = singleCommentHtml.Substring(singleCommentHtml.IndexOf("<p class=\"gallPublicComment\">{gravityresources:HideIfNotPrivateComment}</p>"));
                                TokenIfPublicBlock = TokenIfPublicBlock.Substring(0, TokenIfPublicBlock.IndexOf("<p class=\"gallPrivateComment\">{gravityresources:HideIfPrivateComment}</p>") + "<p class=\"gallPrivateComment\">{gravityresources:HideIfPrivateComment}</p>".Length);
                                singleCommentHtml = singleCommentHtml.Replace(TokenIfPublicBlock, "");
                            }
                        }

                        #endregion
                        break;

                    case "HideIfApprovedComment":
                        #region If Approved or not Approved show/hide

                        if (singleCommentHtml.Contains("<p class=\"gallUnapprovedComment\">{gravityresources:HideIfApprovedComment}</p>") && singleCommentHtml.Contains("<p class=\"gallApprovedComment\">{gravityresources:HideIfNotApprovedComment}</p>"))
                        {
                            // An unapproved comment takes the first branch, which keeps both
                            // blocks. An approved one takes the cutting branch.
                            if (!mediaComment.Approved)
                            {
                                singleCommentHtml = singleCommentHtml.Replace("<p class=\"gallUnapprovedComment\">{gravityresources:HideIfApprovedComment}</p>", "");
                                singleCommentHtml = singleCommentHtml.Replace("<p class=\"gallApprovedComment\">{gravityresources:HideIfNotApprovedComment}</p>", "");
                            }
                            else
                            {
                                //Hide Restricted
                                string TokenIfApprovedBlock;
                                TokenIfApprovedBlock = string.Empty;
                                // An approved comment loses the span from the approved-class
                                // marker through the end of the unapproved-class marker, including
                                // everything between them.
                                TokenIfApprovedBlock = singleCommentHtml.Substring(singleCommentHtml.IndexOf("<p class=\"gallApprovedComment\">{gravityresources:HideIfNotApprovedComment}</p>"));
                                TokenIfApprovedBlock = TokenIfApprovedBlock.Substring(0, TokenIfApprovedBlock.IndexOf("<p class=\"gallUnapprovedComment\">{gravityresources:HideIfApprovedComment}</p>") + "<p class=\"gallUnapprovedComment\">{gravityresources:HideIfApprovedComment}</p>".Length);
                                singleCommentHtml = singleCommentHtml.Replace(TokenIfApprovedBlock, "");
                            }
                        }
                        #endregion
                        break;

                    case "HideIfNotApprovedComment":
                        #region If Approved or not Approved show/hide

                        if (singleCommentHtml.Contains("<p class=\"gallUnapprovedComment\">{gravityresources:HideIfNotApprovedComment}</p>") && singleCommentHtml.Contains("<p class=\"gallApprovedComment\">{gravityresources:HideIfApprovedComment}</p>"))
                        {
                            // This is the inverse test of the approved case above: an approved
                            // comment takes the first branch.
                            if (mediaComment.Approved)
                            {
                                singleCommentHtml = singleCommentHtml.Replace("<p class=\"gallUnapprovedComment\">{gravityresources:HideIfNotApprovedComment}</p>", "");
                                singleCommentHtml = singleCommentHtml.Replace("<p class=\"gallApprovedComment\">{gravityresources:HideIfApprovedComment}</p>", "");
                            }
                            else
                            {
                                //Hide Restricted
                                string TokenIfApprovedBlock;
                                TokenIfApprovedBlock = string.Empty;
                                // An unapproved comment loses the span from the approved-class
                                // marker through the unapproved-class marker. This is the mirror
                                // of the case above, with its marker texts swapped.
                                TokenIfApprovedBlock = singleCommentHtml.Substring(singleCommentHtml.IndexOf("<p class=\"gallApprovedComment\">{gravityresources:HideIfApprovedComment}</p>"));
                                TokenIfApprovedBlock = TokenIfApprovedBlock.Substring(0, TokenIfApprovedBlock.IndexOf("<p class=\"gallUnapprovedComment\">{gravityresources:HideIfNotApprovedComment}</p>") + "<p class=\"gallUnapprovedComment\">{gravityresources:HideIfNotApprovedComment}</p>".Length);
                                singleCommentHtml = singleCommentHtml.Replace(TokenIfApprovedBlock, "");
                            }
                        }
                        #endregion
                        break;

                    case "HideIfEditable":
                        #region if Comment editing or not

                        // Unlike the comment-control buttons, this check uses only the user's
                        // CommentEditing permission. It ignores the comment's approval and
                        // deletion state.
                        if (singleCommentHtml.Contains("<p class=\"commentNotEditable\">{gravityresources:HideIfEditable}</p>") && singleCommentHtml.Contains("<p class=\"commentEditable\">{gravityresources:HideIfNotEditable}</p>"))
                        {
                            if (userPermissions.CommentEditing)
                            {
                                // With edit rights, both marker paragraphs are dropped and the
                                // content between them is shown.
                                singleCommentHtml = singleCommentHtml.Replace("<p class=\"commentNotEditable\">{gravityresources:HideIfEditable}</p>", "");
                                singleCommentHtml = singleCommentHtml.Replace("<p class=\"commentEditable\">{gravityresources:HideIfNotEditable}</p>", "");
                            }
                            else
                            {
                                //Hide Control
                                string TokenIfEditableBlock;
                                TokenIfEditableBlock = string.Empty;
                                // Without edit rights, the span from the editable-class marker
                                // through the end of the not-editable-class marker is cut.
                                TokenIfEditableBlock = singleCommentHtml.Substring(singleCommentHtml.IndexOf("<p class=\"commentEditable\">{gravityresources:HideIfNotEditable}</p>"));
                                TokenIfEditableBlock = TokenIfEditableBlock.Substring(0, TokenIfEditableBlock.IndexOf("<p class=\"commentNotEditable\">{gravityresources:HideIfEditable}</p>") + "<p class=\"commentNotEditable\">{gravityresources:HideIfEditable}</p>".Length);
                                singleCommentHtml = singleCommentHtml.Replace(TokenIfEditableBlock, "");
                            }
                        }

                        #endregion
                        break;

                    case "hideifavatarnotinuse":
                        #region if avatars not used

                        // The block is only touched when both the opening and closing markers
                        // exist. When AvatarSource is 0, the span from the opening through the
                        // closing marker is removed.
                        if (singleCommentHtml.Contains("{hideifavatarnotinuse}") && singleCommentHtml.Contains("{endhideifavatarnotinuse}"))
                        {
                            // Any non-zero AvatarSource keeps the wrapped block and removes only
                            // the two brace markers. The check reads the setting directly, not the
                            // per-comment useAvatar computed in the avatar case.
                            if (gravitySettings.AvatarSource != 0)
                            {
                                singleCommentHtml = singleCommentHtml.Replace("{hideifavatarnotinuse}", "");
                                singleCommentHtml = singleCommentHtml.Replace("{endhideifavatarnotinuse}", "");
                            }
                            else
                            {
                                //Hide Control
                                string TokenIfEditableBlock;
                                // Only the first opening marker and the first closing marker after
                                // it bound the cut. Replace then removes every identical copy of
                                // that span elsewhere in the template.
                                TokenIfEditableBlock = singleCommentHtml.Substring(singleCommentHtml.IndexOf("{hideifavatarnotinuse}"));
                                TokenIfEditableBlock = TokenIfEditableBlock.Substring(0, TokenIfEditableBlock.IndexOf("{endhideifavatarnotinuse}") + "{endhideifavatarnotinuse}".Length);
                                singleCommentHtml = singleCommentHtml.Replace(TokenIfEditableBlock, "");
                            }
                        }

                        #endregion
                        break;

                    case "ReCaptcha":
                        // reCAPTCHA is considered active only when the gallery setting is on and
                        // the portal has a non-empty site key. The placeholder becomes an empty
                        // wrapper div for client script to fill. Otherwise it is removed.
                        if (gravitySettings.UseGoogleRecaptchaOnComments && !string.IsNullOrEmpty(gps.GoogleReCaptchaSiteKey))
                        {
                            singleCommentHtml = singleCommentHtml.Replace("{gravityresources:ReCaptcha}", "<div class=\"gallCommentReCaptchaWrap\"></div>");
                        }
                        else
                        {
                            singleCommentHtml = singleCommentHtml.Replace("{gravityresources:ReCaptcha}", "");
                        }
                        break;

                    case "hideifusingcaptcha":
                        #region if captcha not used

                        // Uses the inverse of the ReCaptcha case condition, so this wrapped
                        // block shows only when the captcha placeholder does not.
                        if (!(gravitySettings.UseGoogleRecaptchaOnComments && !string.IsNullOrEmpty(gps.GoogleReCaptchaSiteKey)))
                        {
                            // With the captcha inactive, the wrapped content stays and only its
                            // two markers are removed.
                            singleCommentHtml = singleCommentHtml.Replace("{hideifusingcaptcha}", "");
                            singleCommentHtml = singleCommentHtml.Replace("{endhideifusingcaptcha}", "");
                        }
                        else
                        {
                            //Hide Control
                            string TokenIfEditableBlock;
                            // There is no presence check here, unlike the avatar block. If the
                            // template lacks "{hideifusingcaptcha}", IndexOf returns -1 and
                            // Substring throws.
                            TokenIfEditableBlock = singleCommentHtml.Substring(singleCommentHtml.IndexOf("{hideifusingcaptcha}"));
                            // With the captcha active, the cut runs from the opening marker
                            // through the end of the closing marker.
                            TokenIfEditableBlock = TokenIfEditableBlock.Substring(0, TokenIfEditableBlock.IndexOf("{endhideifusingcaptcha}") + "{endhideifusingcaptcha}".Length);
                            singleCommentHtml = singleCommentHtml.Replace(TokenIfEditableBlock, "");
                        }

                        #endregion
                        break;

                    default:
                        break;
                }

            }

            // Tokens not named in tokensList keep their raw placeholder text in the result.
            return singleCommentHtml;
        }


        /// <summary>
        /// Applies header and footer tokens to the comment-list template. It works the same way as
        /// the single-comment method: the list of token names decides which rewrites run, and in
        /// what order.
        /// </summary>
        public static string ReplaceCommentListHeaderFooterTokens(string CommentListHeaderFooterTHtml, List<string> tokensList, int NumberOfcomments, string gravityResourceFile)
        {
       
            foreach (string token in tokensList)
            {
                switch (token)
                {
                    case "globalResx": //This is for our global localization tokens

                        string resxTokenLookingfor;
                        // This is the same "#%key%#" lookup loop as in the single-comment method,
                        // with the same edge cases for an unmatched "#%".
                        while (CommentListHeaderFooterTHtml.Contains("#%"))
                            {
                                resxTokenLookingfor = CommentListHeaderFooterTHtml.Substring(CommentListHeaderFooterTHtml.IndexOf("#%") + 2);
                                resxTokenLookingfor = resxTokenLookingfor.Substring(0, resxTokenLookingfor.IndexOf("%#"));
                                string LocalizeShare = Localization.GetString(resxTokenLookingfor, gravityResourceFile);
                                CommentListHeaderFooterTHtml = CommentListHeaderFooterTHtml.Replace("#%" + resxTokenLookingfor + "%#", LocalizeShare);
                            }


                        break;

                    case "gravityresources": // these are the toknes unique to Gallery Comments list items
                        // The token name "gravityresources" controls only the comment-count
                        // placeholder. The count is wrapped in its own header div and paragraph,
                        // so templates should place it where a block element is allowed.
                        CommentListHeaderFooterTHtml = CommentListHeaderFooterTHtml.Replace("{gravityresources:numberofcomments}", "<div class=\"mediacomment-header-wrap\"><p class=\"mediacomment-count\">" + NumberOfcomments.ToString() + "</p></div>");
                        break;

                    default:
                        break;
                }

            }

            // The caller receives the rewritten template. Placeholders whose tokens were not
            // listed are left as they were.
            return CommentListHeaderFooterTHtml;
        }
    }
}
