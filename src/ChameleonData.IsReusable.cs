/*
 * Reports the ChameleonData handler as not reusable, so ASP.NET creates a new instance for each
 * request.
 */
using System.Web;
using DotNetNuke.Common.Utilities;
using Newtonsoft.Json.Linq;

namespace LanraVex.Modules.LanraVexGallery
{
    public partial class ChameleonData : IHttpHandler
    {        

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
