/*
 * Instance wrapper that forwards each call, with its arguments unchanged, to the static
 * PortfolioProDataDB methods: settings, module-to-gallery links, paged media lists with their
 * counts, and gallery info.
 */
using System.Collections.Generic;

namespace LanraVex.Modules.LanraVexGallery
{
    public class PortfolioProController
    {
        private string ModulePath = string.Empty;

        public void SaveSetting(PortfolioProSettings pps)
        {
            PortfolioProDataDB.SaveSettings(pps);
        }

        public PortfolioProSettings LoadSettings(int PortalId, int ModuleID)
        {
            // The third argument is always passed as false, so callers cannot choose it through
            // this wrapper.
            return PortfolioProDataDB.LoadSettings(PortalId, ModuleID, false);
        }

        public void DeleteModuleGalleries(int ModuleID)
        {
            PortfolioProDataDB.DeleteModuleGalleries(ModuleID);
        }

        public void SaveModuleGallery(int ModuleID, int GalleryID)
        {
            // Writes one module-to-gallery link. Any replacing or clearing of existing links is
            // done by DeleteModuleGalleries.
            PortfolioProDataDB.SaveModuleGallery(ModuleID, GalleryID);
        }


        /// LanraVex Gallery Media
        
        public List<GalleryMedia> LoadMediaByGalleryID(int PortalID, int GalleryID, string localCode, string OrderType, int Page, int PageSize)
        {
            // Page and PageSize go through untouched. LoadMediaByGalleryIDGetCount takes the same
            // PortalID, GalleryID and localCode, so the total count and the pages match.
            return  PortfolioProDataDB.LoadMediaByGalleryID(PortalID, GalleryID, localCode, OrderType, Page, PageSize);
        }

        public int LoadMediaByGalleryIDGetCount(int PortalID, int GalleryID, string localCode)
        {
            return PortfolioProDataDB.LoadMediaByGalleryIDGetCount(PortalID, GalleryID, localCode);
        }

        public List<GalleryMedia> LoadMediaByNestedGaleries(int PortalID, int ModuleID, string localCode, string OrderType, int Page, int PageSize, bool allNested, int NestedCategoryID)
        {
            // The allNested and NestedCategoryID arguments select which galleries' media are
            // included. The companion count method takes the same filters, with its category ID
            // argument named CategoryID.
            return PortfolioProDataDB.LoadMediaByNestedGaleries(PortalID, ModuleID, localCode, OrderType, Page, PageSize, allNested, NestedCategoryID);
        }

        public int LoadMediaByNestedGaleriesGetCount(int PortalID, int ModuleID, string localCode, bool allNested, int CategoryID)
        {
            return PortfolioProDataDB.LoadMediaByNestedGaleriesGetCount(PortalID, ModuleID, localCode, allNested, CategoryID);
        }

        public List<GalleryInfo> LoadModuleGalleryInfo(int PortalID, int ModuleID, string localeCode, string mediaTypeFilter="")
        {
            // mediaTypeFilter defaults to an empty string, which is forwarded as is.
            return PortfolioProDataDB.LoadModuleGalleryInfo(PortalID, ModuleID, localeCode, mediaTypeFilter);
        }

        public List<GalleryInfo> LoadCategryGalleries(int PortalID, int CategoryID, string localeCode, string mediaTypeFilter = "")
        {
            return PortfolioProDataDB.LoadCategryGalleries(PortalID, CategoryID, localeCode, mediaTypeFilter);
        }

        public GalleryMedia LoadSingleMediaWithInfo(int PictureID, string localCode)
        {
            return PortfolioProDataDB.LoadSingleMediaWithInfo(PictureID, localCode);
        }

        public GalleryInfo LoadGalleryInfoByGalleryID(int GalleryID, string localeCode)
        {
            return PortfolioProDataDB.LoadGalleryInfoByGalleryID(GalleryID, localeCode);
        }
    }
}
