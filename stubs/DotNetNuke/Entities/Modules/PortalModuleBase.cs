// Stand-in for DotNetNuke (DNN host): PortalModuleBase, the base of a module's user controls, written from the module's calls.
using System.Web.UI;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;

namespace DotNetNuke.Entities.Modules
{
    /// <summary>A module control: it knows the request's portal and user, and the module it shows (set by the page that loads it).</summary>
    public class PortalModuleBase : UserControl
    {
        public ModuleInfo ModuleConfiguration { get; set; }

        public int ModuleId
        {
            get { return ModuleConfiguration != null ? ModuleConfiguration.ModuleID : -1; }
        }

        public int TabId
        {
            get { return ModuleConfiguration != null ? ModuleConfiguration.TabID : -1; }
        }

        /// <summary>The control's folder as a URL path with a trailing slash: "/DesktopModules/LanraVexGallery/".</summary>
        public string ControlPath
        {
            get { return TemplateSourceDirectory + "/"; }
        }

        public UserInfo UserInfo
        {
            get { return UserController.GetCurrentUserInfo(); }
        }

        public int PortalId
        {
            get { return PortalSettings != null ? PortalSettings.PortalId : -1; }
        }

        public PortalSettings PortalSettings
        {
            get { return PortalController.GetCurrentPortalSettings(); }
        }
    }
}
