/*
 * Acts as the module's data facade. It is a DNN PortalModuleBase whose constructor derives
 * LocaleCode from the page culture, and whose instance methods forward their arguments to
 * CarouselGalleryDataDB or GravityGalleryDataDB, adding LocaleCode wherever the data layer takes a
 * locale. The static methods cannot see that field, so their callers either pass a locale or need
 * none. GetGravityThumbnail is the only member with logic of its own: it picks a folder segment
 * from the resize method, then either generates and records a missing thumbnail or derives the
 * name of an existing one, and finally builds the URL it returns.
 */
using DotNetNuke.Entities.Modules;
using System.Collections.Generic;
using System;
using LanraVex.Modules.LanraVexGallery.CarouselGallery.Models;
using System.Globalization;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Localization;
using System.Web;
using System.Web.UI;
using System.Web.Hosting;
using DotNetNuke.Entities.Users;
using Newtonsoft.Json;
using LanraVex.Core;
using DotNetNuke.Framework;

namespace LanraVex.Modules.LanraVexGallery.CarouselGallery
{
    public class CarouselGalleryController : PortalModuleBase
    {
        /// <summary>
        /// Locale handed to the data layer by the instance loaders. It stays empty unless the
        /// portal has several active languages and the page culture differs from the portal
        /// default; in that case it holds the culture name, such as de-DE.
        /// </summary>
        public string LocaleCode;

        /// <summary>
        /// Reads PortalSettings while the object is being constructed, so the locale is fixed for
        /// the life of the instance. Example: on a portal with default en-US and two active
        /// languages, a German page yields de-DE, while an en-US page leaves the code empty.
        /// </summary>
        public CarouselGalleryController()
        {
            LocaleCode = string.Empty;
            // A single-language portal skips the page-locale lookup and keeps the empty code.
            if (Localization.ActiveLanguagesByPortalID(PortalSettings.PortalId) > 1)
            {
                CultureInfo pageLocale = Localization.GetPageLocale(PortalSettings);
                // A null page locale, or one equal to the default language, also keeps the empty
                // code, so default-language content is requested without a locale.
                if (pageLocale != null && pageLocale.Name != PortalSettings.DefaultLanguage)
                {
                    LocaleCode = pageLocale.Name;
                }
            }
        }

        #region AdminSettings

        /// <summary>
        /// The settings and link methods in this region pass their arguments straight through, and
        /// none of them adds LocaleCode.
        /// </summary>
        public void SaveSetting(CarouselGallerySettings cgs)
        {
            CarouselGalleryDataDB.SaveSettings(cgs);
        }

        public CarouselGallerySettings LoadSettings(int ModuleID)
        {
            return CarouselGalleryDataDB.LoadSettings(ModuleID);
        }

        /// <summary>
        /// Static, so it runs without a module instance and without the constructor's locale
        /// lookup.
        /// </summary>
        public static void DeleteSettings(int ModuleID)
        {
            CarouselGalleryDataDB.DeleteSettings(ModuleID);
        }

        public void SaveModuleCategory(int ModuleID, int CategoryID)
        {
            CarouselGalleryDataDB.SaveModuleCategory(ModuleID, CategoryID);
        }

        public void DeleteModuleCategories(int ModuleID)
        {
            CarouselGalleryDataDB.DeleteModuleCategories(ModuleID);
        }

        /// <summary>
        /// LocaleCode is inserted after the settings object, and Page with PageSize selects which
        /// page the data layer returns.
        /// </summary>
        public CategoryInfoPaggingResults LoadModuleCategoriesWithInfoAndPaging(int PortalID, int ModuleID, GravityGallerySettings ggs, int Page, int PageSize, bool AllGalleries, int UserId, int userDNNID, int groupDNNID, bool allowToUpload)
        {
            return GravityGalleryDataDB.LoadModuleCategoriesWithInfoAndPaging(PortalID, ModuleID, ggs, LocaleCode, Page, PageSize, AllGalleries, UserId, userDNNID, groupDNNID, allowToUpload);
        }

        public List<CategoryInfo> LoadModuleCategories(int ModuleID)
        {
            return GravityGalleryDataDB.LoadModuleCategories(ModuleID, LocaleCode);
        }

        public void SaveModuleGallery(int ModuleID, int GalleryID)
        {
            CarouselGalleryDataDB.SaveModuleGallery(ModuleID, GalleryID);
        }

        public void DeleteModuleGalleries(int ModuleID)
        {
            GravityGalleryDataDB.DeleteModuleGalleries(ModuleID);
        }

        #endregion

        #region ModuleGalleries

        /// <summary>
        /// Adds LocaleCode between the settings object and NumberOfComments; every other argument
        /// is forwarded in its original order.
        /// </summary>
        public List<GalleryMedia> LoadMediaByModuleAndGalleryID(int PostalID, int ModuleID, int UserID, int GalleryID, CarouselGallerySettings cgs, int NumberOfComments, bool checkNews, int userDNNID, bool isAdmin)
        {
            return CarouselGalleryDataDB.LoadMediaByModuleAndGalleryID(PostalID, ModuleID, UserID, GalleryID, cgs, LocaleCode, NumberOfComments, checkNews, userDNNID, isAdmin);
        }

        /// <summary>
        /// Forwards the same way for all galleries of the module; etag is passed through unchanged
        /// as the last argument.
        /// </summary>
        public List<GalleryMedia> LoadMediaByModuleID(int PortalID, int ModuleID, int UserID, CarouselGallerySettings cgs, int NumberOfComments, bool checkNews, int userDNNID, bool isAdmin, int etag)
        {
            return CarouselGalleryDataDB.LoadMediaByModuleID(PortalID, ModuleID, UserID, cgs, LocaleCode, NumberOfComments, checkNews, userDNNID, isAdmin, etag);
        }

        public GalleryMedia LoadSingleMediaWithInfo(int PortalID, int ModuleID, int PictureID, int Width, int Height, ResizeMethods resizeMethod, int UserID, int NumberOfUsersWhoLiked, bool checkNews, int userDNNID, bool isAdmin, bool isCommunityMode)
        {
            // The trailing false is fixed here, so callers of this wrapper cannot set that last
            // data-layer flag.
            return GravityGalleryDataDB.LoadSingleMediaWithInfo(PortalID, ModuleID, PictureID, Width, Height, resizeMethod, UserID, LocaleCode, NumberOfUsersWhoLiked, checkNews, userDNNID, isAdmin, isCommunityMode, false);
        }
        #endregion

        public GalleryInfo LoadModuleGalleryInfo(int ModuleID)
        {
            return GravityGalleryDataDB.LoadModuleGalleryInfo(ModuleID, LocaleCode);
        }

        public GalleryInfo LoadGalleryInfoByGalleryID(int PortalId, int GalleryID, bool checkNews)
        {
            return GravityGalleryDataDB.LoadGalleryInfoByGalleryID(PortalId, GalleryID,LocaleCode, checkNews);
        }


        public GalleryInfoPaggingResults LoadCategryGalleriesbyModuleWithPageingByCategoryID(int PortalID, int CategoryID, int ModuleID, GravityGallerySettings ggs, int Page, int PageSize, bool AllGalleries, int UserID, bool checkNews, int userDNNID, int groupDNNID, bool isAdmin)
        {
            return GravityGalleryDataDB.LoadCategryGalleriesbyModuleWithPageingByCategoryID(PortalID, CategoryID, ModuleID, ggs, LocaleCode, Page, PageSize, AllGalleries, UserID, checkNews, userDNNID, groupDNNID, isAdmin);
        }


        /// <summary>
        /// A new, empty ImageCountInfo is created on every call and handed to the data layer; only
        /// the paging result is returned to the caller.
        /// </summary>
        public GalleryInfoPaggingResults LoadCategoryGalleriesbyModuleWithPageing(int PortalID, int ModuleID, GravityGallerySettings ggs, int Page, int PageSize, bool AllGalleries, int UserID, bool checkNews, int userDNNID, int groupDNNID, bool isAdmin)
        {
            ImageCountInfo ic = new ImageCountInfo();
            return GravityGalleryDataDB.LoadCategoryGalleriesbyModuleWithPageing(PortalID, ModuleID, ggs, LocaleCode, Page, PageSize, AllGalleries, UserID, checkNews, userDNNID, groupDNNID, isAdmin, ic);
        }

        public GalleryInfoPaggingResults LoadGalleriesbyModuleWithPagging(int ModuleID, int Page, int PageSize)
        {
            return GravityGalleryDataDB.LoadGalleriesbyModuleWithPagging(ModuleID, LocaleCode, Page, PageSize);
        }

        /// <summary>
        /// Paging here uses a starting row index and a row count, not the Page and PageSize pair
        /// used by the module loaders.
        /// </summary>
        public List<GalleryInfo> LoadGalleriesFromCategoryIDListwithPagging(string CategoryIDList, int startRowIndex, int maximumRows)
        {
            return GravityGalleryDataDB.LoadGalleriesFromCategoryIDListwithPagging(CategoryIDList, startRowIndex, maximumRows, LocaleCode);
        }
        
        public List<GalleryInfo> LoadGalleriesFromCategoryIDList(string CategoryIDList)
        {
            return GravityGalleryDataDB.LoadGalleriesFromCategoryIDList(CategoryIDList,LocaleCode);
        }

        /// <summary>
        /// Counts without a locale, so its result can be paired with the paged list above to work
        /// out the number of pages.
        /// </summary>
        public int GetCountForGalleriesFromCatIDListCategories(string CategoryIDList)
        {
            return GravityGalleryDataDB.GetCountForGalleriesFromCatIDListCategories(CategoryIDList);
        }

        public List<GalleryInfo> LoadGalleriesFromGalleryIDList(string GalleryIDList)
        {
            return GravityGalleryDataDB.LoadGalleriesFromGalleryIDList(GalleryIDList, LocaleCode);
        }
        
        public List<GalleryInfo> LoadGalleriesFromGalleryIDAndCategoryIDList(string GalleryIDList, string CategoryIDList)
        {
            return GravityGalleryDataDB.LoadGalleriesFromGalleryIDAndCategoryIDList(GalleryIDList, CategoryIDList, LocaleCode);
        }

        public List<int> LoadUserEditGalleriesByModuleByCategoryID(int CategoryID, int ModuleID, bool AllGalleries, int UserId)
        {
            return GravityGalleryDataDB.LoadUserEditGalleriesByModuleByCategoryID(CategoryID, ModuleID, AllGalleries, UserId);
        }

        /// <summary>
        /// Static, so the caller must supply the locale, since LocaleCode is not available here.
        /// </summary>
        public static List<GalleryInfo> LoadGalleriesByGalleryIDList(string IDList, string localeCode)
        {
            return GravityGalleryDataDB.LoadGalleriesByGalleryIDList(IDList, localeCode);
        }

        public CategoryInfo LoadCategoryInfo(int PortalId, int CategoryID)
        {
            return GravityGalleryDataDB.LoadCategoryInfo(PortalId, CategoryID, LocaleCode);
        }

        /// <summary>
        /// The view counters forward only the id, and the data layer performs the increment.
        /// </summary>
        public void IncreaseGalleryNumberOfViews(int GalleryID)
        {
            GravityGalleryDataDB.IncreaseGalleryNumberOfViews(GalleryID);
        }

        public void IncreaseMediaNumberOfViews(int PictureID)
        {
            GravityGalleryDataDB.IncreaseMediaNumberOfViews(PictureID);
        }


        public List<GravityThumbInfo> LoadModuleGravityThumbInfo(int ModuleID)
        {
            return GravityGalleryDataDB.LoadModuleGravityThumbInfo(ModuleID);
        }

        public List<GravityThumbInfo> LoadOtherModuleGravityThumbInfo(int ModuleID, int PortalID)
        {
            return GravityGalleryDataDB.LoadOtherModuleGravityThumbInfo(ModuleID, PortalID);
        }

        /// <summary>
        /// PictureID, width, height and resize method together identify one thumbnail record, and
        /// these are the same four values GetGravityThumbnail stores when it creates a thumbnail.
        /// </summary>
        public void DeleteGravityThumbInfo(int PictureID, int Width, int Height, ResizeMethods ResizeMethod)
        {
            GravityGalleryDataDB.DeleteGravityThumbInfo(PictureID, Width, Height, ResizeMethod);
        }

        /// <summary>
        /// Forwards to LoadPortalCategories with the current LocaleCode.
        /// </summary>
        public List<CategoryInfo> LoadAllPortalCategories(int PortalID)
        {
            return GravityGalleryDataDB.LoadPortalCategories(PortalID, LocaleCode);
        }

        public List<CategoryInfo> GetCategoresbyBycategoryIDList(string CategoryIDList)
        {
            return GravityGalleryDataDB.GetCategoresbyBycategoryIDList(CategoryIDList, LocaleCode);
        }

        public List<CategoryInfo> LoadPortalCategorieswithPagging(int PortalID, int startRowIndex, int maximumRows)
        {
            return GravityGalleryDataDB.LoadPortalCategorieswithPagging(PortalID, startRowIndex, maximumRows, LocaleCode);
        }

        /// <summary>
        /// Community-mode categories and the category count are loaded without a locale.
        /// </summary>
        public List<CategoryInfo> LoadCommunityModeCategories(int PortalID)
        {
            return GravityGalleryDataDB.LoadCommunityModeCategories(PortalID);
        }

        public int GetPortalCategoriesCount(int PortalID)
        {
            return GravityGalleryDataDB.GetPortalCategoriesCount(PortalID);
        }        

        /// <summary>
        /// Returns a portal-relative URL for a thumbnail of the given size and resize method. When
        /// ThumbCreated is false, the image is generated from the source file under
        /// portalHomeMapPath and recorded; when it is true, only the expected file name is derived.
        /// ThumbUrl and MediaType must not be null, because ToString is called on both of them.
        /// </summary>
        public string GetGravityThumbnail(int ModuleID, int PictureID, bool ThumbCreated, string FileName, string ThumbUrl, string MediaType, ResizeMethods resizeImages, int thumbWidth, int thumbHeight, PortalSettings portalSettings, string portalHomePath, string portalHomeMapPath)
        {
            string thumbFile = string.Empty;
            string fileUrl = string.Empty;
            string strWatermarkPath = string.Empty;
            // Each of the three resize methods maps to its own folder segment, which is passed to
            // the generator and placed in the final path; any other value leaves the segment
            // empty.
            switch (resizeImages)
            {
                case ResizeMethods.Proportional:
                    strWatermarkPath = ProtectedStrings.Get(111550);
                    break;
                case ResizeMethods.Crop:
                    strWatermarkPath = ProtectedStrings.Get(111578);
                    break;
                case ResizeMethods.ProportionalFixedWidth:
                    strWatermarkPath = ProtectedStrings.Get(111590);
                    break;
            }

            // Starts from ThumbUrl, and this value remains in place if generation throws.
            thumbFile = ThumbUrl.ToString();

            // A MediaType other than the string under key 1056 uses ThumbUrl as the source image;
            // a matching MediaType uses FileName.
            if (MediaType.ToString() != ProtectedStrings.Get(1056))
            {
                fileUrl = ThumbUrl.ToString();
            }
            else
            {
                fileUrl = FileName.ToString();
            }
            if (ThumbCreated == false)
            {

                // Generation and recording share one try block. If a generator throws, no record
                // is inserted, the exception is discarded, and thumbFile keeps the ThumbUrl value
                // for the path built at the end.
                try
                {
                    if (resizeImages == ResizeMethods.Crop)
                    {
                        // Each generator receives the physical path of the source from
                        // HostingEnvironment.MapPath, along with the target size and folder
                        // segment, and returns the file name that is later appended to the path.
                        thumbFile = ImageCreation.GravityGenerateCroppedThumb(PictureID, portalHomeMapPath, HostingEnvironment.MapPath(fileUrl), thumbWidth, thumbHeight, strWatermarkPath, false, 95);
                    }
                    else if (resizeImages == ResizeMethods.Proportional)
                    {
                        thumbFile = ImageCreation.GravityGenerateProportionalThumb(PictureID, portalHomeMapPath, HostingEnvironment.MapPath(fileUrl), thumbWidth, thumbHeight, strWatermarkPath, false, 95);

                    }
                    else if (resizeImages == ResizeMethods.ProportionalFixedWidth)
                    {
                        thumbFile = ImageCreation.GravityGenerateProportionalThumbFixedWidth(PictureID, portalHomeMapPath, HostingEnvironment.MapPath(fileUrl), thumbWidth, thumbHeight, strWatermarkPath, false, 95);

                    }


                    // A PictureID of 0 still gets a generated file, but no record is inserted for
                    // it.
                    if (PictureID != 0)
                    {
                        DataAcess.InsertGravityThumbCreated(PictureID, thumbWidth, thumbHeight, resizeImages);
                    }

                }
                catch (System.Exception) { }
            }
            else
            {
                // An existing thumbnail is not reopened; its name is rebuilt from the source URL,
                // which is cut at the last occurrence of the string under key 84. That string must
                // be present: otherwise LastIndexOf returns -1, and Substring throws outside the
                // try block.
                fileUrl = fileUrl.Substring(fileUrl.LastIndexOf(ProtectedStrings.Get(84)));
                // The size is placed between the base name and the extension, joined by the string
                // under key 1432. For photo.jpg at 200 by 150 this gives photo, the joiner, 200,
                // the joiner, 150, then .jpg.
                thumbFile = System.IO.Path.GetFileNameWithoutExtension(fileUrl) + ProtectedStrings.Get(1432) + thumbWidth.ToString() + ProtectedStrings.Get(1432) + thumbHeight.ToString() + System.IO.Path.GetExtension(fileUrl);

            }
            // Final URL: portalHomePath, then the string under key 111670, then the PictureID,
            // then the folder segment and the file name, each of these last two preceded by the
            // string under key 84. Each picture therefore gets its own part of the path.
            thumbFile = portalHomePath + ProtectedStrings.Get(111670) + PictureID.ToString() + ProtectedStrings.Get(84) + strWatermarkPath + ProtectedStrings.Get(84) + thumbFile;
            return thumbFile;
        }

        /// <summary>
        /// Static counterpart that forwards to CarouselGalleryDataDB with a locale supplied by the
        /// caller.
        /// </summary>
        public static List<GalleryInfo> LoadViewGalleriesbyModule(int PortalID, int ModuleID, string localeCode, bool AllGalleries, int UserID, int userDNNID, int groupDNNID, bool isAdmin)
        {
            return CarouselGalleryDataDB.LoadViewGalleriesbyModule(PortalID, ModuleID, localeCode, AllGalleries,  UserID,  userDNNID,  groupDNNID, isAdmin);
        }
    }
}
