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
    }
}
