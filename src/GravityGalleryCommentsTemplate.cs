/*
 * Holds the text fragments that frame a comments section: the wrapper and list headers and
 * footers, the piece repeated for each comment, and an add form plus a variant for unregistered
 * users.
 */
using System.Web;

namespace LanraVex.Modules.LanraVexGallery
{
    public class GravityGalleryCommentsTemplate
    {
        public string CommentsSectionWrapperHeader;
        public string CommentsListHeader;
        public string SingleCommentInList;
        public string CommentsListFooter;
        public string CommentsSectionWrapperFooter;
        public string CommentsAddForm;
        public string CommentsAddFormUnregisteredUser;

        /// <summary>
        /// Every fragment starts as an empty string, never null.
        /// </summary>
        public GravityGalleryCommentsTemplate()
        {
            this.CommentsSectionWrapperHeader = string.Empty;
            this.CommentsListHeader = string.Empty;
            this.SingleCommentInList = string.Empty;
            this.CommentsListFooter = string.Empty;
            this.CommentsSectionWrapperFooter = string.Empty;
            this.CommentsAddForm = string.Empty;
            this.CommentsAddFormUnregisteredUser = string.Empty;
        }
    }
}
