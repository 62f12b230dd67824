// Stand-in for DotNetNuke (DNN host): Application and DotNetNukeContext, written from the module's calls.

namespace DotNetNuke.Application
{
    /// <summary>What the running host is: its description.</summary>
    public class Application
    {
        public string Description { get { return "DNN Platform"; } }
    }

    public class DotNetNukeContext
    {
        private static readonly DotNetNukeContext _current = new DotNetNukeContext();
        private readonly Application _application = new Application();

        public static DotNetNukeContext Current
        {
            get { return _current; }
        }

        public Application Application
        {
            get { return _application; }
        }
    }
}
