/*
 * Holds five markup fragments for a carousel gallery layout as public string fields: header, item,
 * footer, paging and navigation. The constructor sets each field to an empty string, so reading or
 * appending to one never meets null.
 */
using System.Dynamic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using ExifLib;
using System.Drawing.Imaging;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security;
using DotNetNuke.Security.Roles;
using ImageProcessor;

namespace LanraVex.Modules.LanraVexGallery
{
    public class CarouselGalleryTemplate
    {
        public string Header;
        public string Item;
        public string Footer;
        public string Paging;
        public string Navigation;

        public CarouselGalleryTemplate()
        {
            Header = string.Empty;
            Item = string.Empty;
            Footer = string.Empty;
            Paging = string.Empty;
            Navigation = string.Empty;
        }
    }
}
