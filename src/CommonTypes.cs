/*
 * Plain data holders for the gallery module, with no logic beyond constructor defaults.
 * SmbItemInitOptions carries everything known about one media item: ids, size strings, texts,
 * rating state, links and optional journal ids. SmbScriptInitOptions holds a few client start-up
 * switches. FriendRelatios pairs an uploader and a visitor with a DotNetNuke UserRelationship.
 * LikeMessageLocalization supplies English default texts for like counts.
 */
using System;
using System.IO.Compression;

using System.Web;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Web.Script.Serialization;
using System.Runtime.Serialization.Json;

using DotNetNuke;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DotNetNuke.Entities.Users;

using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Data;
using DotNetNuke.Framework;
using DotNetNuke.Services.Social.Notifications;
using DotNetNuke.Services.Log.EventLog;
using System.Data.SqlClient;
using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users.Social;
namespace LanraVex.Modules.LanraVexGallery
{
    public class SmbItemInitOptions
    {
        public int tabID;
        public int portalID;
        public int moduleID;
        public int mediaID;
        public int galleryId;
        public int userIDUploader;
        public int userIDVisitor;
        public string itemResource;
        public string videoType;
        public int mediaPosition;
        public string mWidth;
        public string mHeight;
        public string thumbnailPath;
        public string title;
        public string description;
        public string type;
        public string ratingValue;
        public string downloadUrl;
        public string mediaBackURL;
        public string isRatedByCurrentUser;
        /// <summary>
        /// Nullable, so a missing journal link stays distinct from id zero; journalModuleId below
        /// works the same way.
        /// </summary>
        public Nullable<int> journaID;
        public DateTime DateUploaded;
        public Nullable<int> journalModuleId;
        /// <summary>
        /// Only three string fields get values here; every other string starts null and every int
        /// starts at zero.
        /// </summary>
        public SmbItemInitOptions()
        {

            downloadUrl = string.Empty;
            mediaBackURL = string.Empty;
            // Held as the string "0" rather than a bool, so a new instance with nothing else set
            // reports the item as not rated by the current user.
            isRatedByCurrentUser = "0";
        }
    }

    public class SmbScriptInitOptions
    {
        public int moduleID;
        public string containerID;
        public bool requireAuthorInfo;
        public bool notifySocialGroup;
        public bool autoplayVideo;
    }
    public class FriendRelatios
    {
        public int userIDUploader;
        public int userIDVisitor;
        /// <summary>
        /// Carries a DotNetNuke social relationship type next to the two raw user ids.
        /// </summary>
        public UserRelationship usersRaltionShip;
    }

    public class LikeMessageLocalization
    {
        public string Nobodylikedthisitem;
        public string Youlikedthisitem;
        public string Youandoneotherperson;
        public string Onepersonlikedthisitem;
        public string Youand;
        public string Otherpeoplelikedthisitem;
        public string Peoplelikedthisitem;

        /// <summary>
        /// Every message field gets an English default, so a new instance is usable before any
        /// localized text is assigned.
        /// </summary>
        public LikeMessageLocalization()
        {
            Nobodylikedthisitem = "Nobody likes this item yet";
            Youlikedthisitem = "You like it but nobody else does";
            Youandoneotherperson = "You and one other person like this item";
            Onepersonlikedthisitem = "One person like this item";
            // Ends in a space, so text appended directly after it stays separated.
            Youand = "You and ";
            Otherpeoplelikedthisitem = "other people like this";
            // Composite format string, for example string.Format with 5 gives "<b>5</b> people
            // like this item".
            Peoplelikedthisitem = "<b>{0}</b> people like this item";

        }
    }
}
