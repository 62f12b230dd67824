// Stand-in for DotNetNuke (DNN host): Host (host settings), written from the module's calls.
using System;
using DotNetNuke.Common;
using DotNetNuke.Entities.Controllers;

namespace DotNetNuke.Entities.Host
{
    public class Host
    {
        /// <summary>The HostSettings "PerformanceSetting" (name or number); ModerateCaching when unset.</summary>
        public static Globals.PerformanceSettings PerformanceSetting
        {
            get
            {
                string value = HostController.Instance.GetString("PerformanceSetting", null);
                Globals.PerformanceSettings setting;
                if (!string.IsNullOrEmpty(value) && Enum.TryParse(value, true, out setting)) return setting;
                return Globals.PerformanceSettings.ModerateCaching;
            }
        }

        public static bool UseFriendlyUrls
        {
            get { return HostController.Instance.GetBoolean("UseFriendlyUrls", false); }
        }

        public static string GUID
        {
            get { return HostController.Instance.GetString("GUID", string.Empty); }
        }

        public static string HostTitle
        {
            get { return HostController.Instance.GetString("HostTitle", string.Empty); }
        }

        public static string HostEmail
        {
            get { return HostController.Instance.GetString("HostEmail", string.Empty); }
        }

        public static string SMTPServer
        {
            get { return HostController.Instance.GetString("SMTPServer", string.Empty); }
        }

        public static int HostPortalID
        {
            get { return HostController.Instance.GetInteger("HostPortalId", 0); }
        }
    }
}
