/*
 * Per-module display settings for the gallery: the module id, switches for the details panel,
 * title, description, thumbnails, sharing buttons, uploader info and email and download links,
 * whether comments go to the journal, and an avatar provider number. Only the constructor sets a
 * value; every other member keeps its type default.
 */
using System.Data.SqlClient;
using System.Xml.Serialization;
using System.Web;
using System.Web.Security;
using DotNetNuke.Security.Roles;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Host;

using System.Web.Script.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace LanraVex.Modules.LanraVexGallery
{
    public class SmbSettings
    {
        public int ModuleID { get; set; }

        public bool showDetailsPanel { get; set; }

        public bool ShowTitle { get; set; }


        public bool ShowDescription { get; set; }


        public bool ShowThumbnails { get; set; }


        public bool ShowSocialSharing { get; set; }


        public bool ShowFacbook { get; set; }


        public bool ShowTwitter { get; set; }


        public bool ShowGooglePlus { get; set; }


        public bool ShowPinterst { get; set; }


        public bool ShowLinkedin { get; set; }


        public bool ShowUploaderInfo { get; set; }


        public bool ShowEmailLink { get; set; }

        public int AvatarProvider { get; set; }

        /// <summary>
        /// Every bool switch starts false and ModuleID starts at zero until assigned, while
        /// AvatarProvider starts at 1 rather than 0.
        /// </summary>
        public SmbSettings()
        {

            AvatarProvider = 1;
        }

        public bool PostCommentToJournal { get; set; }

        public bool ShowDownloadLink { get; set; }
    }
    
}
