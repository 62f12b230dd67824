// Stand-in for DotNetNuke (DNN host): FileOrder, the priorities used when registering client resources.
namespace DotNetNuke.Web.Client
{
    public class FileOrder
    {
        public enum Css
        {
            DefaultPriority = 200
        }
    }
}
