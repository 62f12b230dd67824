// Stand-in for DotNetNuke (DNN host): InternalJournalController (journal comments and likes), written from the module's calls.
// The module finds these methods by name through reflection; their argument lists are the ones it passes.
// Comments live in DNN's Journal_Comments table, likes in the item's XML (Journal_Data).
using System;
using System.Data;
using System.Xml;
using DotNetNuke.Data;
using DotNetNuke.Framework;

namespace DotNetNuke.Services.Journal.Internal
{
    public interface IInternalJournalController
    {
    }

    public class InternalJournalController : ServiceLocator<IInternalJournalController, InternalJournalController>, IInternalJournalController
    {
        /// <summary>Adds the comment (CommentId 0) or updates its text; sets CommentId.</summary>
        public void SaveComment(CommentInfo comment)
        {
            if (comment == null) throw new ArgumentNullException("comment");
            if (comment.DateCreated == DateTime.MinValue) comment.DateCreated = DateTime.Now;
            if (comment.DateUpdated == DateTime.MinValue) comment.DateUpdated = comment.DateCreated;
            if (comment.CommentId <= 0)
            {
                object id = HostData.Scalar(
                    "INSERT INTO {Journal_Comments} (JournalId, UserId, Comment, DateCreated, DateUpdated) VALUES (@JournalId, @UserId, @Comment, @DateCreated, @DateUpdated); SELECT SCOPE_IDENTITY()",
                    "@JournalId", comment.JournalId, "@UserId", comment.UserId, "@Comment", comment.Comment,
                    "@DateCreated", comment.DateCreated, "@DateUpdated", comment.DateUpdated);
                comment.CommentId = Convert.ToInt32(id);
            }
            else
            {
                HostData.Execute("UPDATE {Journal_Comments} SET Comment = @Comment, DateUpdated = @DateUpdated WHERE CommentId = @CommentId",
                    "@Comment", comment.Comment, "@DateUpdated", comment.DateUpdated, "@CommentId", comment.CommentId);
            }
        }

        /// <summary>The comment, or null when there is none with this id.</summary>
        public CommentInfo GetComment(int commentId)
        {
            DataRow row = HostData.Row("SELECT * FROM {Journal_Comments} WHERE CommentId = @CommentId", "@CommentId", commentId);
            if (row == null) return null;
            return new CommentInfo
            {
                CommentId = HostData.Int(row, "CommentId"),
                JournalId = HostData.Int(row, "JournalId"),
                UserId = HostData.Int(row, "UserId"),
                Comment = HostData.Str(row, "Comment"),
                DateCreated = HostData.Date(row, "DateCreated"),
                DateUpdated = HostData.Date(row, "DateUpdated")
            };
        }

        public void DeleteComment(int journalId, int commentId)
        {
            HostData.Execute("DELETE FROM {Journal_Comments} WHERE JournalId = @JournalId AND CommentId = @CommentId",
                "@JournalId", journalId, "@CommentId", commentId);
        }

        /// <summary>Adds the user's like to the item, or takes it away when the user already likes it.</summary>
        public void LikeJournalItem(int journalId, int userId, string displayName)
        {
            XmlDocument xml = JournalXml.Read(journalId) ?? JournalXml.New();
            XmlElement likes = JournalXml.Child(xml, "likes");
            XmlNode existing = likes.SelectSingleNode("like[@UserId='" + userId + "']");
            if (existing != null)
            {
                likes.RemoveChild(existing);
            }
            else
            {
                XmlElement like = xml.CreateElement("like");
                like.SetAttribute("UserId", userId.ToString());
                like.SetAttribute("DisplayName", displayName ?? string.Empty);
                likes.AppendChild(like);
            }
            JournalXml.Write(journalId, xml);
        }
    }
}
