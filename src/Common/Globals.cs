namespace LanraVex.Modules.LanraVexGallery.Common
{
    /// <summary>
    /// Module-wide values of the upload role settings.
    /// </summary>
    public class Globals
    {
        /// <summary>Cache key format of a module's upload roles: {0} portal, {1} module.</summary>
        public const string glbCacheRoleKey = "pellelix_edg_{0}_uploadroles_{1}";
        /// <summary>TypeToUpload value of the roles allowed to upload files.</summary>
        public const string glbDBRoleFiles = "Files";
    }
}
