// Stand-in for DotNetNuke (DNN host): JournalController (save and read journal items), written from the module's calls.
// Items live in DNN's Journal table; an item's body and likes live as XML in Journal_Data.
using System;
using System.Data;
using System.Xml;
using DotNetNuke.Data;
using DotNetNuke.Framework;

namespace DotNetNuke.Services.Journal
{
    public interface IJournalController
    {
        void SaveJournalItem(JournalItem journalItem, int tabId);

        JournalItem GetJournalItem(int portalId, int currentUserId, int journalId);
    }

    public class JournalController : ServiceLocator<IJournalController, JournalController>, IJournalController
    {
        /// <summary>Adds the item (JournalId 0) or updates it; sets JournalId and the dates.</summary>
        public void SaveJournalItem(JournalItem journalItem, int tabId)
        {
            // This stub accepts any UserId, including 0 and negative values. DNN's
            // JournalController rejects an item whose UserId is below 1 by throwing an
            // ArgumentException.
            if (journalItem == null) throw new ArgumentNullException("journalItem");
            DateTime now = DateTime.Now;
            if (journalItem.DateCreated == DateTime.MinValue) journalItem.DateCreated = now;
            journalItem.DateUpdated = now;
            string itemData = journalItem.ItemData == null ? null : journalItem.ItemData.ToJson();
            string imageUrl = journalItem.ItemData == null ? null : journalItem.ItemData.ImageUrl;
            int profileId = journalItem.ProfileId > 0 ? journalItem.ProfileId : -1;
            object groupId = journalItem.SocialGroupId > 0 ? (object)journalItem.SocialGroupId : null;

            if (journalItem.JournalId <= 0)
            {
                object id = HostData.Scalar(
                    "INSERT INTO {Journal} (JournalTypeId, PortalId, UserId, ProfileId, GroupId, SocialGroupId, Title, Summary, ItemData, ImageURL, SecuritySet, DateCreated, DateUpdated) " +
                    "VALUES (@JournalTypeId, @PortalId, @UserId, @ProfileId, @GroupId, @GroupId, @Title, @Summary, @ItemData, @ImageURL, @SecuritySet, @DateCreated, @DateUpdated); SELECT SCOPE_IDENTITY()",
                    "@JournalTypeId", journalItem.JournalTypeId, "@PortalId", journalItem.PortalId, "@UserId", journalItem.UserId,
                    "@ProfileId", profileId, "@GroupId", groupId, "@Title", journalItem.Title, "@Summary", journalItem.Summary,
                    "@ItemData", itemData, "@ImageURL", imageUrl, "@SecuritySet", journalItem.SecuritySet,
                    "@DateCreated", journalItem.DateCreated, "@DateUpdated", journalItem.DateUpdated);
                journalItem.JournalId = Convert.ToInt32(id);
            }
            else
            {
                HostData.Execute(
                    "UPDATE {Journal} SET JournalTypeId = @JournalTypeId, PortalId = @PortalId, UserId = @UserId, ProfileId = @ProfileId, GroupId = @GroupId, SocialGroupId = @GroupId, " +
                    "Title = @Title, Summary = @Summary, ItemData = @ItemData, ImageURL = @ImageURL, SecuritySet = @SecuritySet, DateUpdated = @DateUpdated WHERE JournalId = @JournalId",
                    "@JournalTypeId", journalItem.JournalTypeId, "@PortalId", journalItem.PortalId, "@UserId", journalItem.UserId,
                    "@ProfileId", profileId, "@GroupId", groupId, "@Title", journalItem.Title, "@Summary", journalItem.Summary,
                    "@ItemData", itemData, "@ImageURL", imageUrl, "@SecuritySet", journalItem.SecuritySet,
                    "@DateUpdated", journalItem.DateUpdated, "@JournalId", journalItem.JournalId);
            }

            if (!string.IsNullOrEmpty(journalItem.Body))
            {
                XmlDocument xml = journalItem.JournalXML ?? JournalXml.Read(journalItem.JournalId) ?? JournalXml.New();
                JournalXml.Child(xml, "body").InnerText = journalItem.Body;
                journalItem.JournalXML = xml;
                JournalXml.Write(journalItem.JournalId, xml);
            }
        }

        /// <summary>The item, or null when there is none with this id in the portal.</summary>
        public JournalItem GetJournalItem(int portalId, int currentUserId, int journalId)
        {
            // This stub ignores currentUserId and reads the row by id and portal alone, so the
            // item's SecuritySet never hides it from a caller. DNN passes the current user to its
            // data layer, which performs a security check.
            DataRow row = HostData.Row("SELECT * FROM {Journal} WHERE JournalId = @JournalId AND PortalId = @PortalId",
                "@JournalId", journalId, "@PortalId", portalId);
            if (row == null) return null;
            var item = new JournalItem
            {
                JournalId = HostData.Int(row, "JournalId"),
                JournalTypeId = HostData.Int(row, "JournalTypeId"),
                PortalId = HostData.Int(row, "PortalId"),
                UserId = HostData.Int(row, "UserId"),
                ProfileId = HostData.Int(row, "ProfileId"),
                SocialGroupId = HostData.Int(row, "GroupId"),
                Title = HostData.Str(row, "Title"),
                Summary = HostData.Str(row, "Summary"),
                ItemData = ItemData.FromJson(HostData.Str(row, "ItemData")),
                SecuritySet = HostData.Str(row, "SecuritySet"),
                DateCreated = HostData.Date(row, "DateCreated"),
                DateUpdated = HostData.Date(row, "DateUpdated"),
                JournalXML = JournalXml.Read(journalId)
            };
            if (item.JournalXML != null)
            {
                XmlNode body = item.JournalXML.DocumentElement.SelectSingleNode("body");
                if (body != null) item.Body = body.InnerText;
            }
            return item;
        }
    }

    /// <summary>The XML data of a journal item (Journal_Data.JournalXML): &lt;root&gt;&lt;body/&gt;&lt;likes&gt;&lt;like .../&gt;&lt;/likes&gt;&lt;/root&gt;.</summary>
    internal static class JournalXml
    {
        internal static XmlDocument New()
        {
            var xml = new XmlDocument();
            xml.AppendChild(xml.CreateElement("root"));
            return xml;
        }

        internal static XmlElement Child(XmlDocument xml, string name)
        {
            var child = xml.DocumentElement.SelectSingleNode(name) as XmlElement;
            if (child == null)
            {
                child = xml.CreateElement(name);
                xml.DocumentElement.AppendChild(child);
            }
            return child;
        }

        internal static XmlDocument Read(int journalId)
        {
            object text = HostData.Scalar("SELECT JournalXML FROM {Journal_Data} WHERE JournalId = @JournalId", "@JournalId", journalId);
            if (text == null || string.IsNullOrEmpty(text.ToString())) return null;
            var xml = new XmlDocument();
            xml.LoadXml(text.ToString());
            return xml;
        }

        internal static void Write(int journalId, XmlDocument xml)
        {
            int updated = HostData.Execute("UPDATE {Journal_Data} SET JournalXML = @JournalXML WHERE JournalId = @JournalId",
                "@JournalXML", xml.OuterXml, "@JournalId", journalId);
            if (updated == 0)
            {
                HostData.Execute("INSERT INTO {Journal_Data} (JournalId, JournalXML) VALUES (@JournalId, @JournalXML)",
                    "@JournalId", journalId, "@JournalXML", xml.OuterXml);
            }
        }
    }
}
