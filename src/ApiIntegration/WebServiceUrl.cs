using System.Configuration;

namespace LanraVex.Modules.LanraVexGallery.ApiIntegration
{
    /// <summary>
    /// Where an outside web service is reached: the address written in the code, unless the
    /// appSetting "LanraVexGallery.{service}Url" names another place (a base URL such as
    /// "http://127.0.0.1:8100/wistia"), which then takes the place of the address's scheme and host.
    /// </summary>
    public static class WebServiceUrl
    {
        public static string Of(string service, string url)
        {
            string setting = ConfigurationManager.AppSettings["LanraVexGallery." + service + "Url"];
            if (string.IsNullOrEmpty(setting))
            {
                return url;
            }
            int path = url.IndexOf('/', url.IndexOf("://") + 3);
            return setting.TrimEnd('/') + (path < 0 ? "/" : url.Substring(path));
        }
    }
}
