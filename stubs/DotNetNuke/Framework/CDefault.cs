// Stand-in for DotNetNuke (DNN host): PageBase and CDefault, the host's page classes, written from the module's calls.
using System.Web.UI;
using DotNetNuke.Entities.Portals;

namespace DotNetNuke.Framework
{
    /// <summary>A page of the host: it knows the request's portal.</summary>
    public class PageBase : Page
    {
        public PortalSettings PortalSettings
        {
            get { return PortalController.GetCurrentPortalSettings(); }
        }
    }

    /// <summary>The host's main page (Default.aspx), in which module controls are placed.</summary>
    public class CDefault : PageBase
    {
        /// <summary>Adds a stylesheet link to the page header.</summary>
        public void AddStyleSheet(string id, string href)
        {
            if (Header == null || Header.FindControl(id) != null) return;
            var link = new System.Web.UI.HtmlControls.HtmlLink { ID = id, Href = href };
            link.Attributes["rel"] = "stylesheet";
            link.Attributes["type"] = "text/css";
            Header.Controls.Add(link);
        }
    }
}
