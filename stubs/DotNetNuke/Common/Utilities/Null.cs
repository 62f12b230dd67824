// Stand-in for DotNetNuke (DNN host): Null, written from the module's calls.

namespace DotNetNuke.Common.Utilities
{
    /// <summary>The "no value" marker DNN uses for integers.</summary>
    public class Null
    {
        public const int NullInteger = -1;
    }
}
