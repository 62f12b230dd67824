// Stand-in for DotNetNuke (DNN host): Notification and NotificationsController.SendNotification, written from the module's calls.
// A notification is a row of DNN's CoreMessaging_Messages with one CoreMessaging_MessageRecipients row per recipient
// (the users given plus the members of the roles given).
using System;
using System.Collections.Generic;
using System.Data;
using DotNetNuke.Data;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Security.Roles;

namespace DotNetNuke.Services.Social.Notifications
{
    public class Notification
    {
        public int NotificationID { get; set; }
        public int NotificationTypeID { get; set; }
        public string To { get; set; }
        public string From { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public int SenderUserID { get; set; }
        public string Context { get; set; }
        public bool IncludeDismissAction { get; set; }
    }

    public interface INotificationsController
    {
        void SendNotification(Notification notification, int portalId, IList<RoleInfo> roles, IList<UserInfo> users);
    }

    public class NotificationsController : ServiceLocator<INotificationsController, NotificationsController>, INotificationsController
    {
        /// <summary>Stores the notification and its recipients; sets NotificationID and To. roles or users may be null.</summary>
        public void SendNotification(Notification notification, int portalId, IList<RoleInfo> roles, IList<UserInfo> users)
        {
            if (notification == null) throw new ArgumentNullException("notification");
            var names = new List<string>();
            var recipients = new List<int>();
            // Roles and users may both be null here, which stores a notification with no
            // recipients; DNN's own SendNotification throws an ArgumentException when neither is
            // given.
            if (roles != null)
            {
                foreach (RoleInfo role in roles)
                {
                    names.Add(role.RoleName);
                    DataTable members = HostData.Table("SELECT UserID FROM {UserRoles} WHERE RoleID = @RoleID", "@RoleID", role.RoleID);
                    foreach (DataRow member in members.Rows)
                    {
                        int userId = HostData.Int(member, "UserID");
                        if (!recipients.Contains(userId)) recipients.Add(userId);
                    }
                }
            }
            if (users != null)
            {
                foreach (UserInfo user in users)
                {
                    names.Add(user.DisplayName);
                    if (!recipients.Contains(user.UserID)) recipients.Add(user.UserID);
                }
            }
            if (string.IsNullOrEmpty(notification.To))
            {
                notification.To = string.Join(",", names);
            }

            DateTime now = DateTime.Now;
            notification.NotificationID = Convert.ToInt32(HostData.Scalar(
                "INSERT INTO {CoreMessaging_Messages} (PortalID, NotificationTypeID, [To], [From], Subject, Body, SenderUserID, Context, IncludeDismissAction, CreatedByUserID, CreatedOnDate) " +
                "VALUES (@PortalID, @NotificationTypeID, @To, @From, @Subject, @Body, @SenderUserID, @Context, @IncludeDismissAction, @SenderUserID, @CreatedOnDate); SELECT SCOPE_IDENTITY()",
                "@PortalID", portalId, "@NotificationTypeID", notification.NotificationTypeID, "@To", notification.To, "@From", notification.From,
                "@Subject", notification.Subject, "@Body", notification.Body, "@SenderUserID", notification.SenderUserID,
                "@Context", notification.Context, "@IncludeDismissAction", notification.IncludeDismissAction, "@CreatedOnDate", now));

            foreach (int userId in recipients)
            {
                HostData.Execute(
                    "INSERT INTO {CoreMessaging_MessageRecipients} (MessageID, UserID, [Read], Archived, CreatedByUserID, CreatedOnDate) VALUES (@MessageID, @UserID, 0, 0, @CreatedByUserID, @CreatedOnDate)",
                    "@MessageID", notification.NotificationID, "@UserID", userId, "@CreatedByUserID", notification.SenderUserID, "@CreatedOnDate", now);
            }
        }
    }
}
