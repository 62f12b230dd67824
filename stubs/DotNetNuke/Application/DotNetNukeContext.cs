// Stand-in for DotNetNuke (DNN host): Application and DotNetNukeContext, written from the module's calls.
using System;

namespace DotNetNuke.Application
{
    /// <summary>What the running host is: its name, description and version (the version of this assembly).</summary>
    public class Application
    {
        public string Name { get { return "DNNCORP.CE"; } }
        public string Title { get { return "DNN Platform"; } }
        public string Description { get { return "DNN Platform"; } }
        public string Company { get { return "DNN"; } }
        public string Type { get { return "Framework"; } }
        public Version Version { get { return typeof(Application).Assembly.GetName().Version; } }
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
