// Stand-in for DotNetNuke (DNN host): EventLogController (AddLog into DNN's EventLog table), written from the module's calls.
// When the site has no database (no SiteSqlServer connection string) or the insert fails, the entry is appended
// to App_Data/Logs/EventLog.log under the site root instead.
using System;
using System.IO;
using System.Web;
using System.Xml;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Data;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;

namespace DotNetNuke.Services.Log.EventLog
{
    public class EventLogController
    {
        /// <summary>
        /// Only two of DNN's many EventLogType values are defined in this stub, so a module call
        /// that passes any other value does not compile against it.
        /// </summary>
        public enum EventLogType
        {
            ADMIN_ALERT,
            SCHEDULER_EXCEPTION
        }

        private static readonly object FileLock = new object();

        /// <summary>Writes one entry of the given type with one property (name: value), for the current portal and user.</summary>
        public void AddLog(string propertyName, string propertyValue, EventLogType logType)
        {
            int portalId = -1, userId = -1;
            string portalName = string.Empty, userName = string.Empty;
            HttpContext context = HttpContext.Current;
            if (context != null)
            {
                var portal = context.Items["PortalSettings"] as PortalSettings;
                if (portal != null) { portalId = portal.PortalId; portalName = portal.PortalName; }
                var user = context.Items["UserInfo"] as UserInfo;
                if (user != null) { userId = user.UserID; userName = user.Username; }
            }
            DateTime now = DateTime.Now;
            string properties = Properties(propertyName, propertyValue);

            if (!string.IsNullOrEmpty(Config.GetConnectionString()))
            {
                try
                {
                    HostData.Execute(
                        "INSERT INTO {EventLog} (LogGUID, LogTypeKey, LogUserID, LogUserName, LogPortalID, LogPortalName, LogCreateDate, LogServerName, LogProperties, LogNotificationPending) " +
                        "VALUES (@LogGUID, @LogTypeKey, @LogUserID, @LogUserName, @LogPortalID, @LogPortalName, @LogCreateDate, @LogServerName, @LogProperties, @LogNotificationPending)",
                        "@LogGUID", Guid.NewGuid().ToString(), "@LogTypeKey", logType.ToString(), "@LogUserID", userId, "@LogUserName", userName,
                        "@LogPortalID", portalId, "@LogPortalName", portalName, "@LogCreateDate", now, "@LogServerName", Environment.MachineName,
                        "@LogProperties", properties, "@LogNotificationPending", false);
                    return;
                }
                catch (Exception)
                {
                    // Falls through to the file, so the entry is not lost.
                }
            }
            WriteToFile(now, logType, portalId, userId, propertyName, propertyValue);
        }

        private static string Properties(string name, string value)
        {
            var xml = new XmlDocument();
            XmlElement root = xml.CreateElement("LogProperties");
            XmlElement property = xml.CreateElement("LogProperty");
            XmlElement nameNode = xml.CreateElement("PropertyName");
            nameNode.InnerText = name ?? string.Empty;
            XmlElement valueNode = xml.CreateElement("PropertyValue");
            valueNode.InnerText = value ?? string.Empty;
            property.AppendChild(nameNode);
            property.AppendChild(valueNode);
            root.AppendChild(property);
            xml.AppendChild(root);
            return xml.OuterXml;
        }

        private static void WriteToFile(DateTime when, EventLogType logType, int portalId, int userId, string name, string value)
        {
            string root = HttpRuntime.AppDomainAppPath ?? AppDomain.CurrentDomain.BaseDirectory;
            string folder = Path.Combine(root, "App_Data", "Logs");
            lock (FileLock)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, "EventLog.log"),
                    when.ToString("yyyy-MM-dd HH:mm:ss") + " " + logType + " portal=" + portalId + " user=" + userId + " " + name + ": " + value + Environment.NewLine);
            }
        }
    }
}
