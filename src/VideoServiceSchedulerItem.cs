/*
 * Plain record that ties a picture ID to a video ID, an upload time and a VideoServices value; it
 * has public fields only and no behavior.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Data.SqlClient;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Host;
using DotNetNuke.Web.Client.ClientResourceManagement;
using DotNetNuke.Web.Client;
using DotNetNuke.Security;


namespace LanraVex.Modules.LanraVexGallery
{
    public class VideoServiceSchedulerItem
    {
        public int PictureID;
        public string VideoID;
        public DateTime DateUploaded;
        public VideoServices VideoService;
    }
}
