// Stand-in for DotNetNuke (DNN host): FileOrder, the priorities used when registering client resources.
namespace DotNetNuke.Web.Client
{
    public class FileOrder
    {
        public enum Js
        {
            DefaultPriority = 100,
            jQuery = 5,
            jQueryUI = 10
        }

        public enum Css
        {
            DefaultPriority = 200,
            DefaultCss = 5,
            ModuleCss = 10,
            SkinCss = 15,
            ContainerCss = 25,
            PortalCss = 35
        }
    }
}
