namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// Cache key formats of DataAcess, in the style of Common.CacheKeys.
    /// </summary>
    public class CachingKeys
    {
        /// <summary>{0} portal, {1} module, {2} locale.</summary>
        public const string GALLERYLISTING = "pellelix_edg_{0}_gallerylisting_{1}_{2}";
        /// <summary>{0} portal, {1} gallery.</summary>
        public const string MEDIACOUNT = "pellelix_edg_{0}_mediacount_{1}";
    }
}
