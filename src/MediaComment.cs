/*
 * Plain record for one comment on a picture: author details, raw and formatted text, vote counts,
 * approval and deletion flags, and an optional parent comment with a nesting level.
 */
using System;

namespace LanraVex.Modules.LanraVexGallery
{
    public class MediaComment
    {
        public int CommentID;
        public int PortalID;
        public int PictureID;
        public int? UserID;
        public bool IsAuthorRegistrated;
        public string AuthorIP;
        public string AuthorName;
        public string AuthorEmail;
        public string RawComment;
        public string FormatedComment;
        public DateTime DateAdded;
        public int GoodVotes;
        public int BadVotes;
        public bool Approved;
        public int? ParentCommentID;
        public int NestedLevel;
        public bool IsDeleted;

        public MediaComment()
        {
            // Text fields start empty rather than null, and the nullable ids start null; all other
            // fields keep their type defaults.
            UserID = null;
            AuthorName = "";
            AuthorEmail = "";
            RawComment = "";
            FormatedComment = "";
            ParentCommentID = null;
        }
    }
}
