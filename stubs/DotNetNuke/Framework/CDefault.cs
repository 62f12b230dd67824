// Stand-in for DotNetNuke (DNN host): CDefault, the host's page class, written from the module's calls.
using System.Web.UI;

namespace DotNetNuke.Framework
{
    /// <summary>The host's main page (Default.aspx), in which module controls are placed.</summary>
    public class CDefault : Page
    {
    }
}
