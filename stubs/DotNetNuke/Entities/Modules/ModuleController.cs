// Stand-in for DotNetNuke (DNN host): ModuleController over Modules, TabModules, ModuleSettings and
// TabModuleSettings, written from the module's calls.
using System;
using System.Collections;
using System.Data;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Data;

namespace DotNetNuke.Entities.Modules
{
    public class ModuleController
    {
        private const string ModuleSql =
            "SELECT m.ModuleID, m.PortalID, m.ModuleDefID, m.AllTabs, m.IsDeleted, m.InheritViewPermissions, " +
            "tm.TabModuleID, COALESCE(tm.TabID, m.TabID) AS TabID, COALESCE(tm.ModuleTitle, m.ModuleTitle) AS ModuleTitle, " +
            "tm.PaneName, tm.ModuleOrder, tm.CultureCode " +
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

        /// <summary>The modules placed on a tab, ordered by pane order.</summary>
        public ArrayList GetTabModulesByTab(int tabID)
        {
            return new ArrayList(HostData.List(ModuleInfo.FromRow, ModuleSql + "WHERE tm.TabID = @TabID AND m.IsDeleted = 0 ORDER BY tm.ModuleOrder", "@TabID", tabID));
        }

        /// <summary>SettingName to SettingValue of ModuleSettings for a module.</summary>
        public Hashtable GetModuleSettings(int moduleId)
        {
            return ReadSettings("SELECT SettingName, SettingValue FROM {ModuleSettings} WHERE ModuleID = @ID", moduleId);
        }

        /// <summary>SettingName to SettingValue of TabModuleSettings for a module placement.</summary>
        public Hashtable GetTabModuleSettings(int tabModuleId)
        {
            return ReadSettings("SELECT SettingName, SettingValue FROM {TabModuleSettings} WHERE TabModuleID = @ID", tabModuleId);
        }

        public void UpdateModuleSetting(int moduleId, string settingName, string settingValue)
        {
            WriteSetting("ModuleSettings", "ModuleID", moduleId, settingName, settingValue);
        }

        public void UpdateTabModuleSetting(int tabModuleId, string settingName, string settingValue)
        {
            WriteSetting("TabModuleSettings", "TabModuleID", tabModuleId, settingName, settingValue);
        }

        public void DeleteModuleSetting(int moduleId, string settingName)
        {
            HostData.Execute("DELETE FROM {ModuleSettings} WHERE ModuleID = @ID AND SettingName = @SettingName", "@ID", moduleId, "@SettingName", settingName);
        }

        private static Hashtable ReadSettings(string sql, int id)
        {
            var settings = new Hashtable(StringComparer.OrdinalIgnoreCase);
            if (id < 0) return settings;
            foreach (DataRow row in HostData.Table(sql, "@ID", id).Rows)
            {
                settings[HostData.Str(row, "SettingName")] = HostData.Str(row, "SettingValue");
            }
            return settings;
        }

        private static void WriteSetting(string table, string idColumn, int id, string settingName, string settingValue)
        {
            int updated = HostData.Execute("UPDATE {" + table + "} SET SettingValue = @SettingValue, LastModifiedOnDate = @Now WHERE " + idColumn + " = @ID AND SettingName = @SettingName",
                "@SettingValue", settingValue, "@Now", DateTime.Now, "@ID", id, "@SettingName", settingName);
            if (updated == 0)
            {
                HostData.Execute("INSERT INTO {" + table + "} (" + idColumn + ", SettingName, SettingValue, CreatedOnDate, LastModifiedOnDate) VALUES (@ID, @SettingName, @SettingValue, @Now, @Now)",
                    "@ID", id, "@SettingName", settingName, "@SettingValue", settingValue, "@Now", DateTime.Now);
            }
        }
    }
}
