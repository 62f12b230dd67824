/*
 * Static facade for a module's social media stream settings and its saved Facebook album IDs. Each
 * method forwards its arguments to SocialMediaStreamDataDB and returns that class's result
 * unchanged, without validation or caching.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using LanraVex.Modules.LanraVexGallery;
using LanraVex.Modules.LanraVexGallery.Common;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;

namespace LanraVex.Modules.LanraVexGallery.SocialMediaStream
{
    public class SocialMediaStreamController
    {
        // read, insert and update settings
        public static void SaveSettings(SocialMediaStreamSettings socialMediaFacebookSettings)
        {
            SocialMediaStreamDataDB.SaveSettings(socialMediaFacebookSettings);
        }

        public static SocialMediaStreamSettings LoadSettings(int PortalID, int ModuleID)
        {
            return SocialMediaStreamDataDB.LoadSettings(PortalID, ModuleID);
        }

        public static void DeleteSettings(int ModuleID)
        {
            SocialMediaStreamDataDB.DeleteSettings( ModuleID);
        }

        /// <summary>
        /// Stores one album ID against the module. Reading the list back goes through
        /// LoadFacebookAlbumList, and DeleteFacebookAlbum removes all of the module's albums by
        /// module ID alone.
        /// </summary>
        public static void SaveFacebookAlbum(int moduleId, string albumId)
        {
            SocialMediaStreamDataDB.SaveFacebookAlbum(moduleId, albumId);
        }

        public static void DeleteFacebookAlbum(int moduleId)
        {
            SocialMediaStreamDataDB.DeleteFacebookAlbum(moduleId);
        }

        public static List<string> LoadFacebookAlbumList(int moduleId)
        {
            return SocialMediaStreamDataDB.LoadFacebookAlbumList(moduleId);
        }
    }
}
