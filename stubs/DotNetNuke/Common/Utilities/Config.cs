// Stand-in for DotNetNuke (DNN host): Config, written from the module's calls.
using System.Configuration;

namespace DotNetNuke.Common.Utilities
{
    public class Config
    {
        /// <summary>The site's connection string: connectionStrings "SiteSqlServer", else appSettings "SiteSqlServer".</summary>
        public static string GetConnectionString()
        {
            return GetConnectionString("SiteSqlServer");
        }

        public static string GetConnectionString(string name)
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[name];
            if (settings != null && !string.IsNullOrEmpty(settings.ConnectionString))
            {
                return settings.ConnectionString;
            }
            return ConfigurationManager.AppSettings[name] ?? string.Empty;
        }
    }
}
