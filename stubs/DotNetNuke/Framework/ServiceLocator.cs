// Stand-in for DotNetNuke (DNN host): ServiceLocator<TContract, TSelf>, written from the module's calls.

namespace DotNetNuke.Framework
{
    /// <summary>One shared instance per controller type: Instance is the TSelf object (which implements TContract), built on first use.</summary>
    public abstract class ServiceLocator<TContract, TSelf> where TSelf : ServiceLocator<TContract, TSelf>, new()
    {
        private static readonly object _lock = new object();
        private static TContract _instance;
        private static bool _created;

        public static TContract Instance
        {
            get
            {
                if (!_created)
                {
                    lock (_lock)
                    {
                        if (!_created)
                        {
                            _instance = (TContract)(object)new TSelf();
                            _created = true;
                        }
                    }
                }
                return _instance;
            }
        }
    }
}
