// Stand-in for DotNetNuke (DNN host): ModuleController over Modules and TabModules, written from the module's calls.
using System.Data;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Data;

namespace DotNetNuke.Entities.Modules
{
    public class ModuleController
    {
        private const string ModuleSql =
            "SELECT m.ModuleID, m.PortalID, COALESCE(tm.TabID, m.TabID) AS TabID, COALESCE(tm.ModuleTitle, m.ModuleTitle) AS ModuleTitle " +
            "FROM {Modules} m LEFT OUTER JOIN {TabModules} tm ON tm.ModuleID = m.ModuleID ";

        /// <summary>The module with that id, on its first tab; null when unknown.</summary>
        public ModuleInfo GetModule(int moduleID)
        {
            return GetModule(moduleID, Null.NullInteger, false);
        }

        /// <summary>The module on that tab (any tab when tabID is Null.NullInteger); null when unknown.</summary>
        public ModuleInfo GetModule(int moduleID, int tabID)
        {
            return GetModule(moduleID, tabID, false);
        }

        public ModuleInfo GetModule(int moduleID, int tabID, bool ignoreCache)
        {
            DataRow row = tabID == Null.NullInteger
                ? HostData.Row(ModuleSql + "WHERE m.ModuleID = @ModuleID ORDER BY tm.TabModuleID", "@ModuleID", moduleID)
                : HostData.Row(ModuleSql + "WHERE m.ModuleID = @ModuleID AND tm.TabID = @TabID", "@ModuleID", moduleID, "@TabID", tabID);
            return row == null ? null : ModuleInfo.FromRow(row);
        }
    }
}
