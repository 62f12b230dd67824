// Stand-in for DotNetNuke (DNN host): PortalInfo and PortalAliasInfo, written from the module's calls.
using System;
using System.Data;
using System.IO;
using DotNetNuke.Common;
using DotNetNuke.Data;

namespace DotNetNuke.Entities.Portals
{
    public class PortalInfo
    {
        public PortalInfo()
        {
            DefaultLanguage = "en-US";
            HomeDirectory = "Portals/0";
        }

        public int PortalID { get; set; }
        public string PortalName { get; set; }
        public Guid GUID { get; set; }
        public string DefaultLanguage { get; set; }
        public string CultureCode { get; set; }
        public int AdministratorId { get; set; }
        public int AdministratorRoleId { get; set; }
        public string AdministratorRoleName { get; set; }
        public int UserTabId { get; set; }

        /// <summary>The portal's folder relative to the site root, as stored: "Portals/0".</summary>
        public string HomeDirectory { get; set; }

        /// <summary>The portal folder's physical path, with a trailing separator.</summary>
        public string HomeDirectoryMapPath
        {
            get
            {
                string relative = (HomeDirectory ?? string.Empty).Replace('\\', '/').Trim('/').Replace('/', Path.DirectorySeparatorChar);
                return Path.Combine(Globals.ApplicationMapPath, relative) + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>Fills a PortalInfo from a Portals row (columns absent from the row keep their defaults).</summary>
        internal static PortalInfo FromRow(DataRow row)
        {
            var portal = new PortalInfo();
            portal.PortalID = HostData.Int(row, "PortalID");
            portal.PortalName = HostData.Str(row, "PortalName");
            portal.GUID = HostData.Guid(row, "GUID");
            string language = HostData.Str(row, "DefaultLanguage");
            if (language != string.Empty) portal.DefaultLanguage = language;
            portal.CultureCode = HostData.Str(row, "CultureCode");
            if (portal.CultureCode == string.Empty) portal.CultureCode = portal.DefaultLanguage;
            portal.AdministratorId = HostData.Int(row, "AdministratorId");
            portal.AdministratorRoleId = HostData.Int(row, "AdministratorRoleId");
            portal.UserTabId = HostData.Int(row, "UserTabId");
            string home = HostData.Str(row, "HomeDirectory");
            portal.HomeDirectory = home != string.Empty ? home : "Portals/" + portal.PortalID;
            return portal;
        }
    }

    public class PortalAliasInfo
    {
        public int PortalID { get; set; }
        public string HTTPAlias { get; set; }

        internal static PortalAliasInfo FromRow(DataRow row)
        {
            return new PortalAliasInfo
            {
                PortalID = HostData.Int(row, "PortalID"),
                HTTPAlias = HostData.Str(row, "HTTPAlias")
            };
        }
    }
}
