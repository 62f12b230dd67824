// Stand-in for DotNetNuke (DNN host): PortalModuleBase, the base of a module's user controls, written from the module's calls.
using System;
using System.Collections;
using System.IO;
using System.Web.UI;
using DotNetNuke.Common;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Permissions;

namespace DotNetNuke.Entities.Modules
{
    /// <summary>
    /// A module control: it knows its module (ModuleConfiguration, set by the host when it loads the control),
    /// the request's portal and user, its settings and its resource file.
    /// </summary>
    public class PortalModuleBase : UserControl
    {
        private ModuleInfo _moduleConfiguration;
        private Hashtable _settings;
        private string _localResourceFile;

        public ModuleInfo ModuleConfiguration
        {
            get { return _moduleConfiguration ?? (_moduleConfiguration = new ModuleInfo()); }
            set { _moduleConfiguration = value; _settings = null; }
        }

        public int ModuleId
        {
            get { return ModuleConfiguration.ModuleID; }
            set { ModuleConfiguration.ModuleID = value; }
        }

        public int TabId
        {
            get { return ModuleConfiguration.TabID; }
        }

        public int TabModuleId
        {
            get { return ModuleConfiguration.TabModuleID; }
            set { ModuleConfiguration.TabModuleID = value; }
        }

        public int PortalId
        {
            get { return PortalSettings != null ? PortalSettings.PortalId : ModuleConfiguration.PortalID; }
        }

        public PortalSettings PortalSettings
        {
            get { return PortalController.GetCurrentPortalSettings(); }
        }

        public PortalAliasInfo PortalAlias
        {
            get { return PortalSettings != null ? PortalSettings.PortalAlias : null; }
        }

        public UserInfo UserInfo
        {
            get { return UserController.GetCurrentUserInfo(); }
        }

        public int UserId
        {
            get { return UserInfo.UserID; }
        }

        /// <summary>Module settings overlaid by the placement's tab-module settings.</summary>
        public Hashtable Settings
        {
            get
            {
                if (_settings == null)
                {
                    _settings = new Hashtable(StringComparer.OrdinalIgnoreCase);
                    if (ModuleId > -1)
                    {
                        foreach (DictionaryEntry entry in ModuleConfiguration.ModuleSettings) _settings[entry.Key] = entry.Value;
                        foreach (DictionaryEntry entry in ModuleConfiguration.TabModuleSettings) _settings[entry.Key] = entry.Value;
                    }
                }
                return _settings;
            }
        }

        /// <summary>The control's folder as an application-relative path with a trailing slash.</summary>
        public string ControlPath
        {
            get
            {
                string path = TemplateSourceDirectory ?? string.Empty;
                return path.EndsWith("/") ? path : path + "/";
            }
        }

        public string ControlName
        {
            get { return Path.GetFileNameWithoutExtension(AppRelativeVirtualPath ?? GetType().Name); }
        }

        /// <summary>"{ControlPath}App_LocalResources/{control file name}" unless set.</summary>
        public string LocalResourceFile
        {
            get
            {
                if (_localResourceFile == null)
                {
                    string file = Path.GetFileName(AppRelativeVirtualPath ?? string.Empty);
                    _localResourceFile = ControlPath + "App_LocalResources/" + file;
                }
                return _localResourceFile;
            }
            set { _localResourceFile = value; }
        }

        /// <summary>True when the current user may edit this module's content.</summary>
        public bool IsEditable
        {
            get { return ModulePermissionController.CanEditModuleContent(ModuleConfiguration); }
        }

        public string EditUrl()
        {
            return EditUrl("Edit");
        }

        public string EditUrl(string controlKey)
        {
            return EditUrl(string.Empty, string.Empty, controlKey);
        }

        public string EditUrl(string keyName, string keyValue)
        {
            return EditUrl(keyName, keyValue, "Edit");
        }

        public string EditUrl(string keyName, string keyValue, string controlKey)
        {
            return EditUrl(keyName, keyValue, controlKey, new string[0]);
        }

        /// <summary>The tab's URL with ctl=controlKey, mid=ModuleId, keyName=keyValue and further parameters.</summary>
        public string EditUrl(string keyName, string keyValue, string controlKey, params string[] additionalParameters)
        {
            var parameters = new ArrayList { "mid=" + ModuleId };
            if (!string.IsNullOrEmpty(keyName) && !string.IsNullOrEmpty(keyValue)) parameters.Add(keyName + "=" + keyValue);
            if (additionalParameters != null) parameters.AddRange(additionalParameters);
            return Globals.NavigateURL(TabId, string.IsNullOrEmpty(controlKey) ? "Edit" : controlKey, (string[])parameters.ToArray(typeof(string)));
        }
    }
}
