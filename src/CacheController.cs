/*
 * Caches gallery module data in the DotNetNuke DataCache, loading it from the data layer or a
 * controller on a miss and storing the result. Each getter builds a string key from a shared
 * leading literal, the portal id, a segment literal and the request's ids. It reads the cache, and
 * on a null entry calls the loader and stores the result with an expiry of 20 minutes times the
 * host performance setting. Most listing getters cache only when the module settings allow it, the
 * visitor is anonymous or the caller is a widget, and the page is early; other calls go straight
 * to the loader. The clear methods rebuild leading parts of those keys and pass them to
 * ClearCache, ranging from one module's segments up to the whole shared literal.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// Holds no fields, and every method is static. Methods share state only through the keys they
    /// write to DataCache, so a getter and the clear method meant for it must build matching key
    /// starts.
    /// </summary>
    public class CacheController
    {
        /// <summary>
        /// The expiry grows with the host performance setting converted to an integer: a setting of
        /// 1 gives 20 minutes and a setting of 3 gives 60. The activation getters use this helper,
        /// while the other getters repeat the same expiry expression inline.
        /// </summary>
        public static void SetCache(string cacheKey, object cacheValue)
        {           
            DotNetNuke.Common.Utilities.DataCache.SetCache(cacheKey, cacheValue, TimeSpan.FromMinutes(20 * Convert.ToInt32(DotNetNuke.Entities.Host.Host.PerformanceSetting)));
        }       
        public static string[] GetInstallActivationCachedData()
        {
            // This key does not begin with the literal shared by the portal keys, so
            // ClearGalleryCache and ClearGalleryCacheByPortal leave it in place.
            string cacheKey = "OTI2";
            object cachedData = DotNetNuke.Common.Utilities.DataCache.GetCache(cacheKey);
            // On a miss the array is reloaded from DataAcess and cached as returned; on a hit the
            // stored object is cast back to string[].
            if (cachedData == null)
            {
                string[] settings = DataAcess.SelectInstallSettingsData();
                SetCache(cacheKey, settings);
                return settings;
            }
            else
            {
                return (string[])cachedData;
            }
        }
        public static string GetPortalActivationDataFromCache(int portalId, string codeData)
        {
            // The key holds only the portal id and not codeData, so until the entry expires every
            // call for a portal returns the data loaded for the first codeData seen.
            string cacheKey = "OTM=" + portalId + "QURBVFRBRQ==";
            object cachedData = DotNetNuke.Common.Utilities.DataCache.GetCache(cacheKey);
            if (cachedData == null)
            {
                string data =  DataAcess.GetInfoData(codeData);
                SetCache(cacheKey, data);
                return data;
            }
            else
            {
                return (string)cachedData;
            }
        }
        public static string GetDemoActivationDataFromCache()
        {
            // Like the install key, this key sits outside the shared portal prefix and survives
            // the portal and global clears.
            string cacheKey = "VElNRU9VVA==";
            string cachedData = (string) DotNetNuke.Common.Utilities.DataCache.GetCache(cacheKey);
            // A missing entry and an empty cached string both count as a miss.
            if (String.IsNullOrEmpty(cachedData))
            {
                cachedData =  DataAcess.SelectSettingsData(5);
                // A null or empty load is not stored, so the next call queries DataAcess again
                // rather than serving a cached empty value.
                if (!String.IsNullOrEmpty(cachedData))
                {
                    SetCache(cacheKey, cachedData);
                }
            }           
            return cachedData;
        }

        /// <summary>
        /// Returns the module's settings through the ref parameter. Unlike the listing getters, it
        /// caches whatever UseCache says and whoever the visitor is.
        /// ClearGravitySettingsCacheByModuleID removes the entry.
        /// </summary>
        public static void GetGravitySettingsFromCache( int PortalId, int ModuleId, ref GravityGallerySettings gravitySettings, GravityGalleryController ggConttroler)
        {
            // The key ends at ModuleId, so the prefix built in ClearGravitySettingsCacheByModuleID
            // matches it.
            string cacheKey = "OTM=" + PortalId + "UkdfU0VUVElOR1M=" + ModuleId;
            gravitySettings = (GravityGallerySettings)DotNetNuke.Common.Utilities.DataCache.GetCache(cacheKey);
            if (gravitySettings == null)
            {
                gravitySettings = gravitySettings = ggConttroler.LoadSettings(ModuleId);
                DotNetNuke.Common.Utilities.DataCache.SetCache(cacheKey, gravitySettings, TimeSpan.FromMinutes(20 * Convert.ToInt32(DotNetNuke.Entities.Host.Host.PerformanceSetting)));
            }

        }

        /// <summary>
        /// Fills CategoriesToDisplay with one page of categories. gravitySettings and userInfo must
        /// be non-null, because their flags and user id are read before anything else.
        /// </summary>
        public static void GetCategoriesDisplayLevelDataFromCache( int PortalId, int ModuleId, ref CategoryInfoPaggingResults CategoriesToDisplay, GravityGalleryController ggConttroler, GravityGallerySettings gravitySettings, DotNetNuke.Entities.Users.UserInfo userInfo, int page, int groupDNNID, int userDNNID, bool allowToUpload, bool isWidget = false)
        {
            // default data is cached only during anonymous visits or in widgets, and up to 20 pages
            if (!gravitySettings.EnableCommunityMode && gravitySettings.UseCache && (userInfo.UserID == -1 || isWidget ==true))
            {
               // Page 21 or higher skips the cache and falls through to the direct load at the end
               // of the method.
               if (page <= 20)
               {
                  // The key includes the user, group and upload flag, so callers share one entry
                  // only when these and the page all match.
                  string cacheKey = "OTM="  +PortalId + "RksxX0NBVEVHT1JJRVM="  +ModuleId + "QUxMMV9DQVRFR09SSUVTX1BBR0U=" + page + "_" + userInfo.UserID + "_" + userDNNID + "_" + groupDNNID + "_" + allowToUpload;
                  CategoriesToDisplay = (CategoryInfoPaggingResults)DotNetNuke.Common.Utilities.DataCache.GetCache(cacheKey);
                  if (CategoriesToDisplay == null)
                  {
                    // The page size comes from Numberofcategoryitemsperpage in the settings.
                    CategoriesToDisplay = ggConttroler.LoadModuleCategoriesWithInfoAndPaging(PortalId, ModuleId, gravitySettings, page, gravitySettings.Numberofcategoryitemsperpage, gravitySettings.CategoryDisplayAllGalleries, userInfo.UserID, userDNNID, groupDNNID, allowToUpload);
                    DotNetNuke.Common.Utilities.DataCache.SetCache(cacheKey, CategoriesToDisplay, TimeSpan.FromMinutes(20 * Convert.ToInt32(DotNetNuke.Entities.Host.Host.PerformanceSetting)));                  
                  }
                  // Returning here stops the direct load below from running a second time after a
                  // cache hit or fill.
                  return;
               }
            }

            // This line is reached for signed-in visitors outside widgets, in community mode, when
            // UseCache is off, or for pages above 20.
            CategoriesToDisplay = ggConttroler.LoadModuleCategoriesWithInfoAndPaging(PortalId, ModuleId, gravitySettings, page, gravitySettings.Numberofcategoryitemsperpage, gravitySettings.CategoryDisplayAllGalleries, userInfo.UserID, userDNNID, groupDNNID, allowToUpload);

        }

        public static void GetGalleriesDisplayLevelDataByCategoryFromCache( int PortalId, int ModuleId, ref GalleryInfoPaggingResults GalleriesToDisplay, GravityGalleryController ggConttroler, GravityGallerySettings gravitySettings, DotNetNuke.Entities.Users.UserInfo userInfo, int page, int groupDNNID, int userDNNID, int ecategory, bool isAdmin)
        {
            // default data is cached only during anonymous visits and up to 10 pages

            if (!gravitySettings.EnableCommunityMode && gravitySettings.UseCache && userInfo.UserID == -1 && page <= 10)
            {
                // The key holds the category and page but not userDNNID, groupDNNID or isAdmin, so
                // anonymous calls that differ only in those values share one entry.
                string cacheKey = "OTM=" +  PortalId + "RksxX0NBVEVHT1JJRVM=" + ModuleId + "R0FMTDFfQ0FURUdPUllfR0FMTDFfUEFHRQ==" + ecategory + "QVAxX0NBVEVHT1JZX1BBR0U=" + page;
                GalleriesToDisplay = (GalleryInfoPaggingResults)DotNetNuke.Common.Utilities.DataCache.GetCache(cacheKey);
                if (GalleriesToDisplay == null)
                {

                    // The news-link argument is true only when GalleryDisplayNewsLink is set and
                    // both news module ids are non-null.
                    GalleriesToDisplay = ggConttroler.LoadCategryGalleriesbyModuleWithPageingByCategoryID( PortalId, ecategory, ModuleId, gravitySettings, page, gravitySettings.Numberofgalleryitemsperpage, gravitySettings.CategoryDisplayAllGalleries, userInfo.UserID, (gravitySettings.GalleryDisplayNewsLink && gravitySettings.NewsModuleModuleId != null && gravitySettings.NewsModuleTabId != null), userDNNID, groupDNNID, isAdmin);
                    DotNetNuke.Common.Utilities.DataCache.SetCache(cacheKey, GalleriesToDisplay, TimeSpan.FromMinutes(20 * Convert.ToInt32(DotNetNuke.Entities.Host.Host.PerformanceSetting)));
                }
            }
            else
            {
                // Signed-in visitors, community mode, UseCache off, or page 11 and up load
                // directly on every call.
                GalleriesToDisplay = ggConttroler.LoadCategryGalleriesbyModuleWithPageingByCategoryID( PortalId, ecategory, ModuleId, gravitySettings, page, gravitySettings.Numberofgalleryitemsperpage, gravitySettings.CategoryDisplayAllGalleries, userInfo.UserID, (gravitySettings.GalleryDisplayNewsLink && gravitySettings.NewsModuleModuleId != null && gravitySettings.NewsModuleTabId != null), userDNNID, groupDNNID, isAdmin);
            }

        }

        /// <summary>
        /// A pagesize of 0 means the gallery page size from the settings; a widget may pass its own
        /// size instead.
        /// </summary>
        public static void GetGalleriesDisplayLevelDataAllGaleriesFromCache( int PortalId, int ModuleId, ref GalleryInfoPaggingResults GalleriesToDisplay, GravityGalleryController ggConttroler, GravityGallerySettings gravitySettings, DotNetNuke.Entities.Users.UserInfo userInfo, int page, int groupDNNID, int userDNNID, bool isAdmin, ImageCountInfo imageCountInfo, int pagesize = 0, bool isWidget = false)
        {
            // default data is cached only during anonymous visits or in widgets, and up to 10 pages

            if (!gravitySettings.EnableCommunityMode && gravitySettings.UseCache && (userInfo.UserID == -1 || isWidget == true))
            {
                if (page <= 10)
                {
                    // The key includes the page size, the user, group and admin flag, so a widget
                    // that passes its own pagesize keeps a separate entry.
                    string cacheKey = "OTM=" +  PortalId + "RksxX0NBVEVHT1JJRVM=" + ModuleId + "QUxMQ0FURQ==" + page + "_" + pagesize + "_" + userInfo.UserID + "_" + userDNNID + "_" + groupDNNID + "_" + isAdmin;
                    GalleriesToDisplay = (GalleryInfoPaggingResults)DotNetNuke.Common.Utilities.DataCache.GetCache(cacheKey);
                    if (GalleriesToDisplay == null)
                    {
                        // The key holds the raw pagesize, so with Numberofgalleryitemsperpage at
                        // 12, passing 0 and passing 12 load pages of the same size but store them
                        // under two keys. imageCountInfo is not part of the key.
                        GalleriesToDisplay = ggConttroler.LoadCategoryGalleriesbyModuleWithPageing(PortalId, ModuleId, gravitySettings, page, (pagesize == 0 ? gravitySettings.Numberofgalleryitemsperpage : pagesize), gravitySettings.CategoryDisplayAllGalleries, userInfo.UserID, (gravitySettings.GalleryDisplayNewsLink && gravitySettings.NewsModuleModuleId != null && gravitySettings.NewsModuleTabId != null), userDNNID, groupDNNID, isAdmin, imageCountInfo);
                        DotNetNuke.Common.Utilities.DataCache.SetCache(cacheKey, GalleriesToDisplay, TimeSpan.FromMinutes(20 * Convert.ToInt32(DotNetNuke.Entities.Host.Host.PerformanceSetting)));
                    }
                    // Returning here keeps the direct load below from repeating the work after a
                    // hit or fill.
                    return;
                }
            }

            GalleriesToDisplay = ggConttroler.LoadCategoryGalleriesbyModuleWithPageing(PortalId, ModuleId, gravitySettings, page, (pagesize == 0 ? gravitySettings.Numberofgalleryitemsperpage : pagesize), gravitySettings.CategoryDisplayAllGalleries, userInfo.UserID, (gravitySettings.GalleryDisplayNewsLink && gravitySettings.NewsModuleModuleId != null && gravitySettings.NewsModuleTabId != null), userDNNID, groupDNNID, isAdmin, imageCountInfo);                
        }

        public static void GetItemsDisplayLevelDataByGalleryFromCache( int PortalId, int ModuleId, ref List<GalleryMedia> displayMediaList, GravityGalleryController ggConttroler, GravityGallerySettings gravitySettings, DotNetNuke.Entities.Users.UserInfo userInfo, int page, int groupDNNID, int userDNNID, int egallery, bool isAdmin)
        {


            // default data is cached only during anonymous visits and up to 10 pages

            if (!gravitySettings.EnableCommunityMode && gravitySettings.UseCache && userInfo.UserID == -1 && page <= 10)
            {
                // The key includes the page, but the loader takes no page argument, so each page's
                // entry is filled from the same call for that gallery.
                string cacheKey = "OTM=" + PortalId + "RksxX0NBVEVHT1JJRVM=" + ModuleId + "SVRFTVNfMV9HQUxMRVJZX1BBR0U=" + egallery + "QVAxX0NBVEVHT1JZX1BBR0U=" + page;
                displayMediaList = (List<GalleryMedia>)DotNetNuke.Common.Utilities.DataCache.GetCache(cacheKey);
                if (displayMediaList == null)
                {                    
                    // Unlike the gallery listings, this news flag ignores GalleryDisplayNewsLink
                    // and checks only that both news ids are non-null.
                    displayMediaList = ggConttroler.LoadMediaByModuleAndGalleryID(PortalId, ModuleId, userInfo.UserID, egallery, gravitySettings, gravitySettings.ItemsListNumberOfCommentsToDisplay, (gravitySettings.NewsModuleModuleId != null && gravitySettings.NewsModuleTabId != null), userDNNID, isAdmin);               
                    DotNetNuke.Common.Utilities.DataCache.SetCache(cacheKey, displayMediaList, TimeSpan.FromMinutes(20 * Convert.ToInt32(DotNetNuke.Entities.Host.Host.PerformanceSetting)));                 
                }
            }
            else
            {
               displayMediaList = ggConttroler.LoadMediaByModuleAndGalleryID(PortalId, ModuleId, userInfo.UserID, egallery, gravitySettings, gravitySettings.ItemsListNumberOfCommentsToDisplay, (gravitySettings.NewsModuleModuleId != null && gravitySettings.NewsModuleTabId != null), userDNNID, isAdmin);
            }

        }

        public static void GetItemsDisplayLevelDataByAllGaleriesFromCache( int PortalId, int ModuleId, ref List<GalleryMedia> displayMediaList, GravityGalleryController ggConttroler, GravityGallerySettings gravitySettings, DotNetNuke.Entities.Users.UserInfo userInfo, int page, int groupDNNID, int userDNNID, bool isAdmin, int etag)
        {


            // default data is cached only during anonymous visits and up to 10 pages

            if (!gravitySettings.EnableCommunityMode && gravitySettings.UseCache && userInfo.UserID == -1 && page <= 10)
            {
                // etag goes into both the key and the loader, so every etag and page pair has its
                // own entry.
                string cacheKey = "OTM=" +  PortalId + "RksxX0NBVEVHT1JJRVM=" + ModuleId + "SVRFTVNfMV9BTExfR0FMTEVSSUVTX1BBR0U=" + etag + "QUxMX0dBTExFUklFU19QQUdF" + page;
                displayMediaList = (List<GalleryMedia>)DotNetNuke.Common.Utilities.DataCache.GetCache(cacheKey);
                if (displayMediaList == null)
                {                    
                    displayMediaList = ggConttroler.LoadMediaByModuleID(PortalId, ModuleId, userInfo.UserID, gravitySettings, gravitySettings.CategoryDisplayAllGalleries, gravitySettings.ItemsListNumberOfCommentsToDisplay, (gravitySettings.NewsModuleModuleId != null && gravitySettings.NewsModuleTabId != null), userDNNID, isAdmin, etag);              
                    DotNetNuke.Common.Utilities.DataCache.SetCache(cacheKey, displayMediaList, TimeSpan.FromMinutes(20 * Convert.ToInt32(DotNetNuke.Entities.Host.Host.PerformanceSetting)));                  
                }
            }
            else
            {
               displayMediaList = ggConttroler.LoadMediaByModuleID(PortalId, ModuleId, userInfo.UserID, gravitySettings, gravitySettings.CategoryDisplayAllGalleries, gravitySettings.ItemsListNumberOfCommentsToDisplay, (gravitySettings.NewsModuleModuleId != null && gravitySettings.NewsModuleTabId != null), userDNNID, isAdmin, etag);
            }

        }

        /// <summary>
        /// There is no page limit here: anonymous visitors get one cached entry per gallery.
        /// </summary>
        public static void GetDetailsDisplayLevelSMBDataByGalleryFromCache(int PortalId, int ModuleId, ref List<GalleryMedia> displayMediaList, GravityGalleryController ggConttroler, GravityGallerySettings gravitySettings, DotNetNuke.Entities.Users.UserInfo userInfo, int groupDNNID, int userDNNID, int egallery, bool isAdmin)
        {


            // default data is cached only during anonymous visits

            if (!gravitySettings.EnableCommunityMode && gravitySettings.UseCache && userInfo.UserID == -1)
            {
                // ClearGravityDataCacheByModule and ClearCommentsCahceByModule both clear this
                // segment.
                string cacheKey = "OTM=" + PortalId + "RksxX0NBVEVHT1JJRVM=" + ModuleId + "REVUQUlMU19CWV9HQUxMRVJZX1BBR0U=" + egallery;
                displayMediaList = (List<GalleryMedia>)DotNetNuke.Common.Utilities.DataCache.GetCache(cacheKey);
                if (displayMediaList == null)
                {                 
                    displayMediaList = ggConttroler.LoadMediaByModuleAndGalleryID( PortalId, ModuleId, userInfo.UserID, egallery, gravitySettings, gravitySettings.ItemsListNumberOfCommentsToDisplay, (gravitySettings.NewsModuleModuleId != null && gravitySettings.NewsModuleTabId != null), userDNNID, isAdmin);             
                    DotNetNuke.Common.Utilities.DataCache.SetCache(cacheKey, displayMediaList, TimeSpan.FromMinutes(20 * Convert.ToInt32(DotNetNuke.Entities.Host.Host.PerformanceSetting)));                  
                }
            }
            else
            {              
               displayMediaList = ggConttroler.LoadMediaByModuleAndGalleryID(PortalId, ModuleId, userInfo.UserID, egallery, gravitySettings, gravitySettings.ItemsListNumberOfCommentsToDisplay, (gravitySettings.NewsModuleModuleId != null && gravitySettings.NewsModuleTabId != null), userDNNID, isAdmin);
            }

        }

        public static void GetDetailsDisplayLevelSMBDataByAllGaleriesFromCache( int PortalId, int ModuleId, ref List<GalleryMedia> displayMediaList, GravityGalleryController ggConttroler, GravityGallerySettings gravitySettings, DotNetNuke.Entities.Users.UserInfo userInfo, int groupDNNID, int userDNNID, bool isAdmin)
        {

            // default data is cached only during anonymous visits

            if (!gravitySettings.EnableCommunityMode && gravitySettings.UseCache && userInfo.UserID == -1)
            {
                // This key has no page or gallery part. ClearGravityDataCacheByModule clears its
                // segment, as do the portal and global clears.
                string cacheKey = "OTM=" +  PortalId + "RksxX0NBVEVHT1JJRVM=" + ModuleId + "REVUQUlMU19CWV9BTExfR0FMTEVSSUVT"; 
                displayMediaList = (List<GalleryMedia>)DotNetNuke.Common.Utilities.DataCache.GetCache(cacheKey);
                if (displayMediaList == null)
                {                
                    // Passes 0 as the last loader argument in the position where the all-galleries
                    // item getter passes etag.
                    displayMediaList = ggConttroler.LoadMediaByModuleID(PortalId, ModuleId, userInfo.UserID, gravitySettings, gravitySettings.CategoryDisplayAllGalleries, gravitySettings.ItemsListNumberOfCommentsToDisplay, (gravitySettings.NewsModuleModuleId != null && gravitySettings.NewsModuleTabId != null), userDNNID, isAdmin, 0);               
                    DotNetNuke.Common.Utilities.DataCache.SetCache(cacheKey, displayMediaList, TimeSpan.FromMinutes(20 * Convert.ToInt32(DotNetNuke.Entities.Host.Host.PerformanceSetting)));
                }
            }
            else
            {
                displayMediaList = ggConttroler.LoadMediaByModuleID(PortalId, ModuleId, userInfo.UserID, gravitySettings, gravitySettings.CategoryDisplayAllGalleries, gravitySettings.ItemsListNumberOfCommentsToDisplay, (gravitySettings.NewsModuleModuleId != null && gravitySettings.NewsModuleTabId != null), userDNNID, isAdmin, 0);
            }

        }
        /// <summary>
        /// Holds one portal-wide entry, cached regardless of visitor or module settings. The portal
        /// and global clears reach it.
        /// </summary>
        public static void GetGalleryPortalSettingsFromCache(int PortalId, ref GalleryPortalSettings galleryPortalSettings)
        {
            string cacheKey = "OTM=" + PortalId + "R0FMTEVSWV9QT1JUQUxfU0VUVElOR1M=";
            galleryPortalSettings = (GalleryPortalSettings)DotNetNuke.Common.Utilities.DataCache.GetCache(cacheKey);
            if (galleryPortalSettings == null)
            {
                galleryPortalSettings = PortalSettingsDataDB.LoadSettings(PortalId);
                DotNetNuke.Common.Utilities.DataCache.SetCache(cacheKey, galleryPortalSettings, TimeSpan.FromMinutes(20 * Convert.ToInt32(DotNetNuke.Entities.Host.Host.PerformanceSetting)));
            }

        }


        public static void GetCarouselGallerySettingsFromCache( int PortalId, int ModuleId, CarouselGallery.CarouselGalleryController carouselGalleryController, ref CarouselGallery.Models.CarouselGallerySettings carouselGallerySettings)
        {
            // This key continues past ModuleId with a further literal, so the carousel clear
            // prefix also matches it.
            string cacheKey = "OTM=" + PortalId + "Q0FST1VTRUxfR0FMTEVSWV9TRVRUSU5HUw==" + ModuleId + "SEVSRV9TRVRUSU5HUw==";
            carouselGallerySettings = (CarouselGallery.Models.CarouselGallerySettings)DotNetNuke.Common.Utilities.DataCache.GetCache(cacheKey);
            if (carouselGallerySettings == null)
            {
                carouselGallerySettings = carouselGalleryController.LoadSettings(ModuleId);
                DotNetNuke.Common.Utilities.DataCache.SetCache(cacheKey, carouselGallerySettings, TimeSpan.FromMinutes(20 * Convert.ToInt32(DotNetNuke.Entities.Host.Host.PerformanceSetting)));
            }

        }

        /// <summary>
        /// Checks UseCache and anonymity but, unlike the gravity getters, not EnableCommunityMode,
        /// and has no page limit.
        /// </summary>
        public static void GetCarouselGalleryDataFromCache( int PortalId, int ModuleId, CarouselGallery.CarouselGalleryController carouselGalleryController, ref List<GalleryMedia> galleryMedias, CarouselGallery.Models.CarouselGallerySettings carouselGallerySettings, DotNetNuke.Entities.Users.UserInfo userInfo, bool isAdmin)
        {

            // default data is cached only during anonymous visits
            if (carouselGallerySettings.UseCache && userInfo.UserID == -1)
            {
                // The controller's LocaleCode is part of the key, so each locale gets its own
                // cached media list.
                string cacheKey = "OTM=" + PortalId + "Q0FST1VTRUxfR0FMTEVSWV9TRVRUSU5HUw==" + ModuleId + "SVRFTVNfREFUQQ==" + carouselGalleryController.LocaleCode;
                galleryMedias = (List<GalleryMedia>)DotNetNuke.Common.Utilities.DataCache.GetCache(cacheKey);
                if (galleryMedias == null)
                {                   

                    // Both branches pass the same fixed argument values, so cached and direct
                    // loads return the same query.
                    galleryMedias = carouselGalleryController.LoadMediaByModuleID(PortalId, ModuleId, userInfo.UserID, carouselGallerySettings, 0, false, 0, isAdmin, 0);
                    DotNetNuke.Common.Utilities.DataCache.SetCache(cacheKey, galleryMedias, TimeSpan.FromMinutes(20 * Convert.ToInt32(DotNetNuke.Entities.Host.Host.PerformanceSetting)));
                }
            }
            else
            {
                galleryMedias = carouselGalleryController.LoadMediaByModuleID(PortalId, ModuleId, userInfo.UserID, carouselGallerySettings, 0, false, 0, isAdmin, 0);
            }

        }

        /// <summary>
        /// The prefix ends at ModuleId, so it matches both the carousel settings key and the
        /// carousel media key for that module.
        /// </summary>
        public static void ClearCarouselSettingsCacheByModuleID(int PortalId, int ModuleId)
        {
            string cacheKey = "OTM=" + PortalId + "Q0FST1VTRUxfR0FMTEVSWV9TRVRUSU5HUw==" + ModuleId;
            DotNetNuke.Common.Utilities.DataCache.ClearCache(cacheKey);
        }
        public static void ClearGravitySettingsCacheByModuleID(int PortalId, int ModuleId)
        {
            string cacheKey = "OTM=" + PortalId + "UkdfU0VUVElOR1M=" + ModuleId;
            DotNetNuke.Common.Utilities.DataCache.ClearCache(cacheKey);
        }
        /// <summary>
        /// Each appended segment is the leading part of one listing getter's key, so it covers
        /// every page, user and id suffix built after it. Gravity settings and carousel entries use
        /// other segments and are left alone.
        /// </summary>
        public static void ClearGravityDataCacheByModule( int PortalId, int ModuleId)
        {
            string cacheKey = "OTM=" + PortalId + "RksxX0NBVEVHT1JJRVM=" + ModuleId;
            // This segment is a leading part of the category listing's segment, so it reaches
            // every cached page of that listing.
            DotNetNuke.Common.Utilities.DataCache.ClearCache(cacheKey + "QUxMMV9DQVRFR09SSUVT");
            DotNetNuke.Common.Utilities.DataCache.ClearCache(cacheKey + "R0FMTDFfQ0FURUdPUllfR0FMTDFfUEFHRQ==");
            DotNetNuke.Common.Utilities.DataCache.ClearCache(cacheKey + "SVRFTVNfMV9HQUxMRVJZX1BBR0U=");
            DotNetNuke.Common.Utilities.DataCache.ClearCache(cacheKey + "REVUQUlMU19CWV9HQUxMRVJZX1BBR0U=");
            // The all-categories galleries listing and the details-for-all-galleries entry use
            // different segments, so they are cleared separately here.
            DotNetNuke.Common.Utilities.DataCache.ClearCache(cacheKey + "SVRFTVNfMV9BTExfR0FMTEVSSUVT");
            DotNetNuke.Common.Utilities.DataCache.ClearCache(cacheKey + "QUxMQ0FURQ==");
            DotNetNuke.Common.Utilities.DataCache.ClearCache(cacheKey + "REVUQUlMU19CWV9BTExfR0FMTEVSSUVT");
        }
        /// <summary>
        /// This clears the same segments as ClearGravityDataCacheByModule, except the all-galleries
        /// item lists, galleries listing and details.
        /// </summary>
        public static void ClearCommentsCahceByModule(int PortalId, int ModuleId)
        {
            // Builds the same module prefix as ClearGravityDataCacheByModule; gravity settings and
            // carousel entries fall outside it.
            string cacheKey = "OTM=" + PortalId + "RksxX0NBVEVHT1JJRVM=" + ModuleId;
            DotNetNuke.Common.Utilities.DataCache.ClearCache(cacheKey + "QUxMMV9DQVRFR09SSUVT");
            DotNetNuke.Common.Utilities.DataCache.ClearCache(cacheKey + "R0FMTDFfQ0FURUdPUllfR0FMTDFfUEFHRQ==");
            DotNetNuke.Common.Utilities.DataCache.ClearCache(cacheKey + "SVRFTVNfMV9HQUxMRVJZX1BBR0U=");
            DotNetNuke.Common.Utilities.DataCache.ClearCache(cacheKey + "REVUQUlMU19CWV9HQUxMRVJZX1BBR0U=");
        }
        /// <summary>
        /// Matches every key built with this portal id after the shared literal, which covers
        /// settings, listings, carousel data and portal activation data for the portal.
        /// </summary>
        public static void ClearGalleryCacheByPortal(int portalId)
        {
            string cacheKey = "OTM=" + portalId;
            DotNetNuke.Common.Utilities.DataCache.ClearCache(cacheKey);
        }
        /// <summary>
        /// Passes only the shared leading literal, so it reaches every portal's entries but not the
        /// install and demo activation keys, which begin differently.
        /// </summary>
        public static void ClearGalleryCache()
        {
            string cacheKey = "OTM=";
            DotNetNuke.Common.Utilities.DataCache.ClearCache(cacheKey);
        }



    }
}
