// Stand-in for DotNetNuke (DNN host): the interfaces a module's business controller implements
// (IPortable, ISearchable, IUpgradeable), written from the module's calls.
using DotNetNuke.Services.Search;

namespace DotNetNuke.Entities.Modules
{
    /// <summary>Export and import of a module's content as XML.</summary>
    public interface IPortable
    {
        string ExportModule(int ModuleID);
        void ImportModule(int ModuleID, string Content, string Version, int UserID);
    }

    /// <summary>Search items of a module for the host's search index.</summary>
    public interface ISearchable
    {
        SearchItemInfoCollection GetSearchItems(ModuleInfo ModInfo);
    }

    /// <summary>Upgrade step that the host runs for each installed version.</summary>
    public interface IUpgradeable
    {
        string UpgradeModule(string Version);
    }
}
