// Stand-in for DotNetNuke (DNN host): ServiceLocator<TContract, TSelf>, written from the module's calls.
using System;

namespace DotNetNuke.Framework
{
    /// <summary>One shared instance per controller type: Instance is built on first use by GetFactory.</summary>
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
                            _instance = new TSelf().GetFactory()();
                            _created = true;
                        }
                    }
                }
                return _instance;
            }
        }

        public static void SetTestableInstance(TContract instance)
        {
            lock (_lock)
            {
                _instance = instance;
                _created = true;
            }
        }

        public static void ClearInstance()
        {
            lock (_lock)
            {
                _instance = default(TContract);
                _created = false;
            }
        }

        /// <summary>Builds the instance; by default the TSelf object itself, which must implement TContract.</summary>
        protected virtual Func<TContract> GetFactory()
        {
            return () => (TContract)(object)new TSelf();
        }
    }
}
