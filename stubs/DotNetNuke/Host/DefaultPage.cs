// Stand-in for DotNetNuke (DNN host): DNN's page (~/Default.aspx?tabid=N), reduced to loading each module of the tab
// through its view control (the ModuleControls row of the module's definition with no ControlKey), in module order,
// into the page's one pane. No skin, container, permission check or edit mode.
using System.Data;
using System.Web.UI.WebControls;
using DotNetNuke.Data;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;

namespace DotNetNuke.Framework
{
    public class DefaultPage : CDefault
    {
        private const string TabModulesSql =
            "SELECT tm.ModuleID, tm.TabID, m.PortalID, tm.ModuleTitle, mc.ControlSrc FROM {TabModules} tm " +
            "INNER JOIN {Modules} m ON m.ModuleID = tm.ModuleID " +
            "INNER JOIN {ModuleControls} mc ON mc.ModuleDefID = m.ModuleDefID AND mc.ControlKey IS NULL " +
            "WHERE tm.TabID = @TabID AND tm.IsDeleted = 0 AND m.IsDeleted = 0 ORDER BY tm.ModuleOrder, tm.TabModuleID";

        protected PlaceHolder ContentPane;

        protected override void OnInit(System.EventArgs e)
        {
            base.OnInit(e);
            int tabId = PortalSettings.Current.ActiveTab.TabID;
            foreach (DataRow row in HostData.Table(TabModulesSql, "@TabID", tabId).Rows)
            {
                var control = (PortalModuleBase)LoadControl("~/" + HostData.Str(row, "ControlSrc"));
                control.ModuleConfiguration = ModuleInfo.FromRow(row);
                control.ID = "ctr" + control.ModuleId;
                ContentPane.Controls.Add(control);
            }
        }
    }
}
