/*
 * Carries four integer counts, for images, videos, audio and embedded videos, each starting at
 * zero. [Serializable] allows runtime serialization of instances.
 */
#region Usings

using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
#endregion

namespace LanraVex.Modules.LanraVexGallery
{
    [Serializable]
    public class GalleryMediaCount
    {
        public int ImageCount { get; set; }
        public int VideoCount { get; set; }
        public int AudioCount { get; set; }
        public int EmbededVideoCount { get; set; }
    }
}
