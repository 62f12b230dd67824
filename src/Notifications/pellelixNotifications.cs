/*
 * Sends portal notifications for gallery events: new media, reported media, new comments and
 * approved comments. Each static sender creates an instance. For most notification types, the
 * constructor loads the recipients configured for that type. For "BroadCast" it starts with empty
 * lists, and the caller adds the receiver. The sender then calls CheckHasDestination and, if
 * anyone is listed, builds a Notification. Its subject and body come from localized templates with
 * the link, thumbnail and HTML-encoded comment text filled in, plus a context string naming the
 * module, media and sender. SendNotification hands it to the platform controller and logs any
 * failure instead of throwing.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Collections.Generic;

using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Security.Roles;
using DotNetNuke.Framework;
using DotNetNuke.Services.Social.Notifications;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Log.EventLog;
using LanraVex.Modules.LanraVexGallery;
using DotNetNuke.Services.Localization;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Host;
using System.Web;

namespace LanraVex.Modules.LanraVexGallery.Notifications
{
    public class pellelixNotifications
    {
        /// <summary>
        /// Recipient roles and users for this instance. The static senders in this class append to
        /// Users directly before the destination check, so the order is construct, add, then check
        /// and send.
        /// </summary>
        private List<RoleInfo> Roles;
        private List<UserInfo> Users;
        private int PortalID;

        /// <summary>
        /// Except for "BroadCast", looks up the role IDs and user IDs configured for this module
        /// and notification type, and resolves each one in the given portal. IDs that return null
        /// are skipped, so a deleted role or user silently drops out of the recipient lists. For
        /// "BroadCast", both lists stay empty.
        /// </summary>
        public pellelixNotifications(int _PortalID, int ModuleID, string NotificationType)
        {
            Roles = new List<RoleInfo>();
            Users = new List<UserInfo>();

            PortalID = -1;

            PortalID = _PortalID;

            if (NotificationType != "BroadCast")
            {
                List<int> _Roles = DataAcess.GetRolesNotificationSettingsByNotificationType(ModuleID, NotificationType);
                List<int> _Users = DataAcess.GetUserNotificationSettingsByNotificationType(ModuleID, NotificationType);

                if (_Roles.Count > 0)
                {
                    DotNetNuke.Security.Roles.RoleController rc = new RoleController();
                    foreach (int r in _Roles)
                    {
                        RoleInfo ri = rc.GetRole(r, PortalID);
                        if (ri != null)
                        {
                            Roles.Add(ri);
                        }

                    }
                }

                if (_Users.Count > 0)
                {
                    DotNetNuke.Entities.Users.UserController uc = new UserController();

                    foreach (int u in _Users)
                    {
                        UserInfo ui = uc.GetUser(PortalID, u);
                        if (ui != null)
                        {
                            Users.Add(ui);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when at least one role or one user is listed. The senders call this before looking
        /// up the module or building any URL.
        /// </summary>
        public bool CheckHasDestination()
        {
            if ((Roles.Count > 0) || (Users.Count > 0))
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Empty lists are passed to the controller as null, not as empty collections. Any
        /// exception is caught and logged with a new PortalSettings, so callers never see a failed
        /// send.
        /// </summary>
        public void SendNotification(Notification notificationObject)
        {

            try
            {
                ServiceLocator<INotificationsController, NotificationsController>.Instance.SendNotification(notificationObject, PortalID, ((Roles.Count == 0) ? null : Roles), ((Users.Count == 0) ? null : Users));
            }
            catch (Exception ex)
            {
                DataAcess.LogException(ex, "SendNotification", 1, new PortalSettings());
            }


        }

        /// <summary>
        /// Notifies the recipients configured under "NewImage" about newly added media. The link
        /// built here opens the media in the viewOutsideWindow skin template on the module's own
        /// tab.
        /// </summary>
        public static void SendNewMediaNotification(int PortalId, UserInfo senderUserInfo, int ModuleID, int MediaID, string MediaTitle, string imageThumbnail)
        {
            pellelixNotifications notifiction = new pellelixNotifications(PortalId, ModuleID, "NewImage");
            if (notifiction.CheckHasDestination())
            {
                ModuleController mc = new ModuleController();
                ModuleInfo mi = mc.GetModule(ModuleID);
                // The module's shared resources hold the subject and body templates.
                string alt = Resources.SharedResources.ResourceFile;

                int TabId = mi.TabID;
                int modId = mi.ModuleID;
                string skinSrc = "[G]Skins/Lanravexgallery/Templates/viewOutsideWindow.ascx";
                List<string> Params = new List<string>();
                // The query parameters name the module and pass MediaID as mid. For example,
                // ModuleID 12 and MediaID 40 give "ModuleId=12" and "mid=40".
                Params.Add("ModuleId=" + ModuleID);
                Params.Add("mid=" + MediaID);
                string URL = LanraVex.Modules.LanraVexGallery.Common.General.GetNoSkinUrl(TabId,modId, skinSrc, Params);

                Notification n = new Notification();
                n.NotificationTypeID = 5;
                n.IncludeDismissAction = true;
                n.Subject = Localization.GetString("NWoutSkinlSubject",alt);
                // The [APPLICATIONPATH] placeholder gets the built URL, and [MEDIATHUMBNAIL] gets
                // the thumbnail string exactly as passed in.
                n.Body = Localization.GetString("NWoutSkinlBody", alt).Replace("[APPLICATIONPATH]", URL).Replace("[MEDIATHUMBNAIL]", imageThumbnail);
                n.SenderUserID = senderUserInfo.UserID;

                // With ModuleID 12, MediaID 40 and sender UserID 7, this yields
                // "ModuleId_12_MediaID_40_UserID_7". Every sender in this class builds the same
                // format.
                n.Context = "ModuleId_" + ModuleID.ToString() + "_MediaID_" + MediaID.ToString() + "_UserID_" + senderUserInfo.UserID.ToString();
                n.From = senderUserInfo.DisplayName;

                notifiction.SendNotification(n);
            }

        }

        /// <summary>
        /// Builds the same link as the new-media sender, plus reported=1, and resolves recipients
        /// from the "NewImage" settings. It then uses the NRoutSkinl subject and body templates.
        /// </summary>
        public static void SendMediaReportedNotification(int PortalId, UserInfo senderUserInfo, int ModuleID, int MediaID, string MediaTitle, string imageThumbnail)
        {
            pellelixNotifications notifiction = new pellelixNotifications(PortalId, ModuleID, "NewImage");
            if (notifiction.CheckHasDestination())
            {
                ModuleController mc = new ModuleController();
                ModuleInfo mi = mc.GetModule(ModuleID);
                string alt = Resources.SharedResources.ResourceFile;

                int TabId = mi.TabID;
                int modId = mi.ModuleID;
                string skinSrc= "[G]Skins/Lanravexgallery/Templates/viewOutsideWindow.ascx";
                List<string> Params = new List<string>();
                Params.Add("ModuleId=" + ModuleID);
                Params.Add("mid=" + MediaID);
                Params.Add("reported=1");
                string URL = LanraVex.Modules.LanraVexGallery.Common.General.GetNoSkinUrl(TabId, modId, skinSrc, Params);

                Notification n = new Notification();
                n.NotificationTypeID = 5;
                n.IncludeDismissAction = true;
                n.Subject = Localization.GetString("NRoutSkinlSubject", alt);
                n.Body = Localization.GetString("NRoutSkinlBody", alt).Replace("[APPLICATIONPATH]", URL).Replace("[MEDIATHUMBNAIL]", imageThumbnail);
                n.SenderUserID = senderUserInfo.UserID;

                n.Context = "ModuleId_" + ModuleID.ToString() + "_MediaID_" + MediaID.ToString() + "_UserID_" + senderUserInfo.UserID.ToString();
                n.From = senderUserInfo.DisplayName;

                notifiction.SendNotification(n);
            }

        }

        /// <summary>
        /// Notifies the recipients configured under "NewComment". When the comment is a reply, the
        /// parent comment's author can be added as well. The link and templates depend on whether
        /// the comment is already approved.
        /// </summary>
        public static void SendNewCommentNotification(int PortalId, UserInfo senderUserInfo, int ModuleID, int MediaID, int GalleryID, string MediaTitle, string imageThumbnail, bool commentApproved, int tabId, string commentText,int parentCommentUserId,int mediaUpladeruserId)
        {
            pellelixNotifications notifiction = new pellelixNotifications(PortalId, ModuleID, "NewComment");

            // A positive parentCommentUserId marks a reply. That author is added only if the user
            // resolves, is not already in Users, and is not the media uploader.
            if (parentCommentUserId > 0)
            {
                UserInfo parentCommentUserInfo=new UserController().GetUser(PortalId, parentCommentUserId);
                if (parentCommentUserInfo != null && !notifiction.Users.Contains(parentCommentUserInfo) && mediaUpladeruserId!=parentCommentUserInfo.UserID)
                {
                    notifiction.Users.Add(parentCommentUserInfo);
                }
            }

            if (notifiction.CheckHasDestination())
            {
                ModuleController mc = new ModuleController();
                ModuleInfo mi = mc.GetModule(ModuleID);
                string alt = Resources.SharedResources.ResourceFile;

                Notification n = new Notification();
                n.NotificationTypeID = 5;
                n.IncludeDismissAction = true;
                // An approved comment links to the public media page. An unapproved one links to
                // the editSMscomment template with type=mod and the gallery ID, and uses the
                // NcapTIN templates instead of NcapTOUT.
                if (commentApproved)
                {
                    string link = string.Empty;
                    if (Host.UseFriendlyUrls)
                    {
                        // With friendly URLs on, the path is "/t" plus the tab ID and then
                        // "Images/{module}/{media}". For example, tab 55, module 12 and media 40
                        // give "/t55Images/12/40", which goes to the friendly URL provider for
                        // that tab.
                        string ValidateFriendlyUrlPath = "Images/" + ModuleID.ToString() + "/" + MediaID;
                        link = DotNetNuke.Services.Url.FriendlyUrl.FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(tabId, PortalId, false), "/t" + tabId.ToString() + ValidateFriendlyUrlPath);
                    }
                    else
                    {

                        // Without friendly URLs, the platform's NavigateURL builds the link from
                        // the tab ID and the ModuleID and mid parameters.
                        string[] Prams = { "ModuleID=" + ModuleID.ToString(), "mid=" + MediaID };
                        link = DotNetNuke.Common.Globals.NavigateURL(tabId, "", Prams);
                    }

                    n.Subject = Localization.GetString("NcapTOUTsubject", alt);
                    // Only the comment text is HTML-encoded before it goes into the body. The link
                    // and thumbnail are inserted unchanged.
                    n.Body = Localization.GetString("NcapTOUTBody", alt).Replace("[APPLICATIONPATH]", link).Replace("[MEDIATHUMBNAIL]", imageThumbnail).Replace("[COMMENTTEXT]", HttpUtility.HtmlEncode(commentText));
                }
                else
                {
                    int TabId = mi.TabID;
                    int modId = mi.ModuleID;
                    string skinSrc = "[G]Skins/Lanravexgallery/Templates/editSMscomment.ascx";
                    List<string> Params = new List<string>();
                    Params.Add("type=mod");
                    Params.Add("ModuleId=" + ModuleID);
                    Params.Add("gid=" + GalleryID);
                    Params.Add("mid=" + MediaID);
                    string URL = LanraVex.Modules.LanraVexGallery.Common.General.GetNoSkinUrl(TabId, modId, skinSrc, Params);

                    n.Subject = Localization.GetString("NcapTINsubject", alt);
                    n.Body = Localization.GetString("NcapTINBody", alt).Replace("[APPLICATIONPATH]", URL).Replace("[MEDIATHUMBNAIL]", imageThumbnail).Replace("[COMMENTTEXT]", HttpUtility.HtmlEncode(commentText));
                }
                n.SenderUserID = senderUserInfo.UserID;

                n.Context = "ModuleId_" + ModuleID.ToString() + "_MediaID_" + MediaID.ToString() + "_UserID_" + senderUserInfo.UserID.ToString();
                n.From = senderUserInfo.DisplayName;

                notifiction.SendNotification(n);
            }
        }

        /// <summary>
        /// Sends the NcapTOUT new-comment message to one given user. "BroadCast" skips the settings
        /// lookup, so reciverUserInfo is the only recipient, and the destination check passes once
        /// it has been added.
        /// </summary>
        public static void SendNewCommentNotificationToMdiaUploader(int PortalId, UserInfo senderUserInfo, UserInfo reciverUserInfo, int ModuleID, int MediaID, int GalleryID, string MediaTitle, string imageThumbnail, int tabId, string commentText)
        {
            pellelixNotifications notifiction = new pellelixNotifications(PortalId, ModuleID, "BroadCast");
            notifiction.Users.Add(reciverUserInfo);

            if (notifiction.CheckHasDestination())
            {
                ModuleController mc = new ModuleController();
                ModuleInfo mi = mc.GetModule(ModuleID);
                string alt = Resources.SharedResources.ResourceFile;

                Notification n = new Notification();
                n.NotificationTypeID = 5;
                n.IncludeDismissAction = true;
                string link = string.Empty;
                // Same friendly and non-friendly link rules as the approved-comment branch of
                // SendNewCommentNotification.
                if (Host.UseFriendlyUrls)
                {
                    string ValidateFriendlyUrlPath = "Images/" + ModuleID.ToString() + "/" + MediaID;
                    link = DotNetNuke.Services.Url.FriendlyUrl.FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(tabId, PortalId, false), "/t" + tabId.ToString() + ValidateFriendlyUrlPath);
                }
                else
                {

                    string[] Prams = { "ModuleID=" + ModuleID.ToString(), "mid=" + MediaID };
                    link = DotNetNuke.Common.Globals.NavigateURL(tabId, "", Prams);
                }

                n.Subject = Localization.GetString("NcapTOUTsubject", alt);
                n.Body = Localization.GetString("NcapTOUTBody", alt).Replace("[APPLICATIONPATH]", link).Replace("[MEDIATHUMBNAIL]", imageThumbnail).Replace("[COMMENTTEXT]", HttpUtility.HtmlEncode(commentText));

                n.SenderUserID = senderUserInfo.UserID;

                n.Context = "ModuleId_" + ModuleID.ToString() + "_MediaID_" + MediaID.ToString() + "_UserID_" + senderUserInfo.UserID.ToString();
                n.From = senderUserInfo.DisplayName;

                notifiction.SendNotification(n);
            }
        }

        /// <summary>
        /// Tells one given user, with the NcomapTOUT templates, that a comment was approved.
        /// Recipients and link are chosen the same way as in
        /// SendNewCommentNotificationToMdiaUploader.
        /// </summary>
        public static void SendCommentApprovedNotification(int PortalId, UserInfo senderUserInfo, UserInfo reciverUserInfo, int ModuleID, int MediaID, string MediaTitle, string imageThumbnail, int tabId, string commentText)
        {
            pellelixNotifications notifiction = new pellelixNotifications(PortalId, ModuleID, "BroadCast");
            notifiction.Users.Add(reciverUserInfo);

            if (notifiction.CheckHasDestination())
            {
                ModuleController mc = new ModuleController();
                ModuleInfo mi = mc.GetModule(ModuleID);
                string alt = Resources.SharedResources.ResourceFile;

                Notification n = new Notification();
                n.NotificationTypeID = 5;
                n.IncludeDismissAction = true;

                string link = string.Empty;
                if (Host.UseFriendlyUrls)
                {
                    string ValidateFriendlyUrlPath = "Images/" + ModuleID.ToString() + "/" + MediaID;
                    link = DotNetNuke.Services.Url.FriendlyUrl.FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(tabId, PortalId, false), "/t" + tabId.ToString() + ValidateFriendlyUrlPath);
                }
                else
                {

                    string[] Prams = { "ModuleID=" + ModuleID.ToString(), "mid=" + MediaID };
                    link = DotNetNuke.Common.Globals.NavigateURL(tabId, "", Prams);
                }
                n.Subject = Localization.GetString("NcomapTOUTsubject", alt);
                n.Body = Localization.GetString("NcomapTOUTBody", alt).Replace("[APPLICATIONPATH]", link).Replace("[MEDIATHUMBNAIL]", imageThumbnail).Replace("[COMMENTTEXT]", HttpUtility.HtmlEncode(commentText));

                n.SenderUserID = senderUserInfo.UserID;

                n.Context = "ModuleId_" + ModuleID.ToString() + "_MediaID_" + MediaID.ToString() + "_UserID_" + senderUserInfo.UserID.ToString();
                n.From = senderUserInfo.DisplayName;

                notifiction.SendNotification(n);
            }
        }
    }
}
