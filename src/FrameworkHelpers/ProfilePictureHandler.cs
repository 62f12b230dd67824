using DotNetNuke.Application;
using System;
using System.Linq;
using System.Web;

namespace LanraVex.Modules.LanraVexGallery.FrameworkHelpers
{
    public class ProfilePictureHandler
    {
        private static string _sHandler;

        /// <summary>
        /// Builds an application-relative handler URL; the handler path is picked once per process
        /// and then reused.
        /// </summary>
        public static string GetProfilePictureHandler()
        {
            // A root application path is "/", which already ends in a slash; virtual directories
            // need one added.
            string root = HttpContext.Current.Request.ApplicationPath + (HttpContext.Current.Request.ApplicationPath.Length == 1 ? String.Empty : "/");

            int major, minor, build, revision;

            if (_sHandler == null && Common.General.SafeDNNVersion(out major,out minor, out build, out revision))
            {

                // Editions named "evoq" need major 8 and minor 3 or above; other editions need
                // only major 8. Minor is tested only when major is 8, so a version such as 9.1 passes the
                // evoq test.
                if ((DotNetNukeContext.Current.Application.Description.ToLowerInvariant().Contains("evoq") && (major > 8 || (major == 8 && minor >= 3))) || (!DotNetNukeContext.Current.Application.Description.ToLowerInvariant().Contains("evoq") && (major>=8)))
                {
                    _sHandler = "DesktopModules/LanraVexNews/newsArticleImageHandler.ashx";    
                }
                else
                {
                    _sHandler = "DesktopModules/LanraVexNews/PictureHandler.axd";
                }
            }

            return root + _sHandler;
        }

    }
}
