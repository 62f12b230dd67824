// Stand-in for DotNetNuke (DNN host): PortalModuleBase, the base of a module's user controls, written from the module's calls.
using System.Web.UI;
using DotNetNuke.Entities.Portals;

namespace DotNetNuke.Entities.Modules
{
    /// <summary>A module control: it knows the request's portal.</summary>
    public class PortalModuleBase : UserControl
    {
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
