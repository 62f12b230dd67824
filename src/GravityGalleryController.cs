/*
 * Serves as a thin layer between a gallery module and GravityGalleryDataDB for settings, category
 * and gallery links, media, categories and thumbnail records, with most instance methods
 * forwarding their arguments plus the page locale. That locale is worked out once in the
 * constructor and stays an empty string unless the portal runs several languages and the page
 * culture is not the portal default. Static members cannot see it and either take a localeCode
 * argument or pass none. GetGravityThumbnail is the only method with real logic: it picks a folder
 * suffix from the resize method, generates a missing thumbnail, records it through DataAcess once
 * the file is on disk, and returns its virtual URL under the portal home path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.Configuration;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Globalization;

using DotNetNuke;
using DotNetNuke.Services;
using DotNetNuke.Common;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Roles;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Services.Localization;


namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// Deriving from PortalModuleBase gives the constructor the PortalSettings it reads to choose
    /// the locale.
    /// </summary>
    public class GravityGalleryController : PortalModuleBase
    {

        /// <summary>
        /// Culture name handed to every locale-aware data call; empty means the portal default
        /// language.
        /// </summary>
        private string locale;

        public void SaveSetting(GravityGallerySettings ggs)
        {
            GravityGalleryDataDB.SaveSettings(ggs);
        }

        public GravityGallerySettings LoadSettings(int ModuleID)
        {
            return GravityGalleryDataDB.LoadSettings(ModuleID);
        }
        /// <summary>
        /// Static, so it can run without a module instance; it only needs the module ID.
        /// </summary>
        public static void DeleteSettings(int ModuleID)
        {
            GravityGalleryDataDB.DeleteSettings(ModuleID);
        }

        public void SaveModuleCategory(int ModuleID, int CategoryID)
        {
            GravityGalleryDataDB.SaveModuleCategory(ModuleID, CategoryID);
        }

        public void DeleteModuleCategories(int ModuleID)
        {
            GravityGalleryDataDB.DeleteModuleCategories(ModuleID);
        }

        /// <summary>
        /// The locale is inserted between the settings and the page number, so callers never pass
        /// it themselves.
        /// </summary>
        public CategoryInfoPaggingResults LoadModuleCategoriesWithInfoAndPaging(int PortalID, int ModuleID, GravityGallerySettings ggs, int Page, int PageSize, bool AllGalleries, int UserId, int userDNNID, int groupDNNID, bool allowToUpload)
        {
            return GravityGalleryDataDB.LoadModuleCategoriesWithInfoAndPaging(PortalID, ModuleID, ggs, locale, Page, PageSize, AllGalleries, UserId, userDNNID, groupDNNID, allowToUpload);
        }

        public List<CategoryInfo> LoadModuleCategories(int ModuleID)
        {
            return GravityGalleryDataDB.LoadModuleCategories(ModuleID, locale);
        }

        public void SaveModuleGallery(int ModuleID, int GalleryID)
        {
            GravityGalleryDataDB.SaveModuleGallery(ModuleID, GalleryID);
        }

        public void DeleteModuleGalleries(int ModuleID)
        {
            GravityGalleryDataDB.DeleteModuleGalleries(ModuleID);
        }

        /// <summary>
        /// Forwards the parameter named PostalID as the first argument, in the same slot other
        /// methods use for the portal ID.
        /// </summary>
        public List<GalleryMedia> LoadMediaByModuleAndGalleryID(int PostalID, int ModuleID, int UserID, int GalleryID, GravityGallerySettings ggs, int NumberOfComments, bool checkNews, int userDNNID, bool isAdmin)
        {
            return GravityGalleryDataDB.LoadMediaByModuleAndGalleryID( PostalID,  ModuleID,  UserID,  GalleryID,  ggs, locale, NumberOfComments,  checkNews,  userDNNID, isAdmin);
        }

        public List<GalleryMedia> LoadMediaByModuleID(int PortalID, int ModuleID, int UserID, GravityGallerySettings ggs, bool AllGalleries, int NumberOfComments, bool checkNews, int userDNNID, bool isAdmin, int etag)
        {
            return GravityGalleryDataDB.LoadMediaByModuleID(PortalID,  ModuleID,  UserID,  ggs, locale,  AllGalleries,  NumberOfComments,  checkNews,  userDNNID, isAdmin, etag);
        }
        public GalleryMedia LoadSingleMediaWithInfo(int PortalID, int ModuleID, int PictureID, int Width, int Height, ResizeMethods resizeMethod, int UserID, int NumberOfUsersWhoLiked, bool checkNews, int userDNNID, bool isAdmin, bool isCommunityMode, bool webpSupport=false)
        {
            return GravityGalleryDataDB.LoadSingleMediaWithInfo(PortalID, ModuleID, PictureID, Width, Height, resizeMethod, UserID, locale, NumberOfUsersWhoLiked, checkNews, userDNNID, isAdmin, isCommunityMode, webpSupport);
        }


        public GalleryInfo LoadModuleGalleryInfo(int ModuleID)
        {
            return GravityGalleryDataDB.LoadModuleGalleryInfo(ModuleID, locale);
        }

        public GalleryInfo LoadGalleryInfoByGalleryID(int PortalId,int GalleryID, bool checkNews)
        {
            return GravityGalleryDataDB.LoadGalleryInfoByGalleryID(PortalId, GalleryID, locale ,checkNews);
        }

        public GalleryInfoPaggingResults LoadCategryGalleriesbyModuleWithPageingByCategoryID(int PortalID, int CategoryID, int ModuleID, GravityGallerySettings ggs, int Page, int PageSize, bool AllGalleries, int UserID, bool checkNews, int userDNNID, int groupDNNID, bool isAdmin)
        {
            return GravityGalleryDataDB.LoadCategryGalleriesbyModuleWithPageingByCategoryID(PortalID, CategoryID, ModuleID, ggs, locale, Page, PageSize, AllGalleries, UserID, checkNews, userDNNID, groupDNNID, isAdmin);
        }

        public GalleryInfoPaggingResults LoadCategoryGalleriesbyModuleWithPageing(int PortalID, int ModuleID, GravityGallerySettings ggs, int Page, int PageSize, bool AllGalleries, int UserID, bool checkNews, int userDNNID, int groupDNNID, bool isAdmin, ImageCountInfo imageCountInfo)
        {
            return GravityGalleryDataDB.LoadCategoryGalleriesbyModuleWithPageing(PortalID, ModuleID, ggs, locale, Page, PageSize, AllGalleries, UserID, checkNews, userDNNID, groupDNNID, isAdmin, imageCountInfo);
        }

        public GalleryInfoPaggingResults LoadGalleriesbyModuleWithPagging(int ModuleID, int Page, int PageSize)
        {
            return GravityGalleryDataDB.LoadGalleriesbyModuleWithPagging(ModuleID, locale, Page, PageSize);
        }
        public List<GalleryInfo> LoadGalleriesFromCategoryIDListwithPagging(string CategoryIDList, int startRowIndex, int maximumRows)
        {
            return GravityGalleryDataDB.LoadGalleriesFromCategoryIDListwithPagging(CategoryIDList, startRowIndex, maximumRows, locale);
        }

        public List<GalleryInfo> LoadGalleriesFromCategoryIDList(string CategoryIDList)
        {
            return GravityGalleryDataDB.LoadGalleriesFromCategoryIDList(CategoryIDList, locale);
        }
        public int GetCountForGalleriesFromCatIDListCategories(string CategoryIDList)
        {
            return GravityGalleryDataDB.GetCountForGalleriesFromCatIDListCategories(CategoryIDList);
        }
        public List<GalleryInfo> LoadGalleriesFromGalleryIDList(string GalleryIDList)
        {
            return GravityGalleryDataDB.LoadGalleriesFromGalleryIDList(GalleryIDList, locale);
        }

        public List<GalleryInfo> LoadGalleriesFromGalleryIDAndCategoryIDList(string GalleryIDList, string CategoryIDList)
        {
            return GravityGalleryDataDB.LoadGalleriesFromGalleryIDAndCategoryIDList(GalleryIDList, CategoryIDList, locale);
        }

        public List<int> LoadUserEditGalleriesByModuleByCategoryID(int CategoryID, int ModuleID, bool AllGalleries, int UserId)
        {
            return GravityGalleryDataDB.LoadUserEditGalleriesByModuleByCategoryID(CategoryID, ModuleID, AllGalleries, UserId);
        }

        /// <summary>
        /// Static, so the caller supplies the locale code instead of the instance field.
        /// </summary>
        public static List<GalleryInfo> LoadGalleriesByGalleryIDList(string IDList, string localeCode)
        {
            return GravityGalleryDataDB.LoadGalleriesByGalleryIDList(IDList, localeCode);
        }

        public CategoryInfo LoadCategoryInfo(int PortalId, int CategoryID)
        {
            return GravityGalleryDataDB.LoadCategoryInfo(PortalId, CategoryID, locale);
        }
        /// <summary>
        /// Counts one view of the gallery; the counter update itself happens in the data layer.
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
        /// Removes the stored record for one picture at one size and resize method; WebP thumbnails
        /// have their own record and delete call below.
        /// </summary>
        public void DeleteGravityThumbInfo(int PictureID, int Width, int Height, ResizeMethods ResizeMethod)
        {
            GravityGalleryDataDB.DeleteGravityThumbInfo(PictureID, Width, Height, ResizeMethod);
        }
        public void DeleteWebpGravityThumbInfo(int PictureID, int Width, int Height, ResizeMethods ResizeMethod)
        {
            GravityGalleryDataDB.DeleteWebpGravityThumbInfo(PictureID, Width, Height, ResizeMethod);
        }

        public List<CategoryInfo> LoadAllPortalCategories(int PortalID)
        {
            return GravityGalleryDataDB.LoadPortalCategories(PortalID, locale);
        }

        public List<CategoryInfo> GetCategoresbyBycategoryIDList(string CategoryIDList)
        {
            return GravityGalleryDataDB.GetCategoresbyBycategoryIDList(CategoryIDList, locale);
        }

        public List<CategoryInfo> LoadPortalCategorieswithPagging(int PortalID, int startRowIndex, int maximumRows)
        {
            return GravityGalleryDataDB.LoadPortalCategorieswithPagging(PortalID, startRowIndex, maximumRows, locale);
        }

        /// <summary>
        /// Unlike the other category loads, no locale is passed here or to the count below.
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
        /// Returns the virtual URL of a picture's thumbnail for the given size and resize method,
        /// creating the file first when ThumbCreated is false; supportsWebp switches both the
        /// generator output and the returned extension to .webp.
        /// </summary>
        public string GetGravityThumbnail(int ModuleID, int PictureID, bool ThumbCreated, string FileName, string ThumbUrl, string MediaType, ResizeMethods resizeImages, int thumbWidth, int thumbHeight, PortalSettings portalSettings, string portalHomePath, string portalHomeMapPath, bool supportsWebp=false, int webpImageQuality=95)
        {
            string thumbNailURL = string.Empty;
            string originalImageMapPath = string.Empty;
            string postFixAffix = string.Empty;

            // The suffix names the subfolder per resize method; any other enum value leaves it
            // empty, giving an empty path segment.
            switch (resizeImages)
            {
                case ResizeMethods.Proportional: // Proportional
                    postFixAffix = "_WX";
                    break;
                case ResizeMethods.Crop: // Cropping
                    postFixAffix = "_CP";
                    break;
                case ResizeMethods.ProportionalFixedWidth: // ProportionalFixedWidth
                    postFixAffix = "_PW";
                    break;
            }

            // Starts from the stored thumbnail URL, which stays the result if no generator branch
            // below runs or one throws.
            thumbNailURL = ThumbUrl.ToString();

            // Only "img" media have their own file; other media types such as external videos take
            // their preview image from ThumbUrl as the source.
            if (MediaType.ToString() != "img")  // if its video differnet media type, like yousiuff and vimeo.. we keep their Url
            {
                originalImageMapPath = ThumbUrl.ToString(); //if the media is a video
            }
            else
            {
                originalImageMapPath = FileName.ToString();// If the media is an image..      
            }

            if (!ThumbCreated)
            {
                // Any exception from generation or recording is swallowed, so the method still
                // returns a URL built from whatever thumbNailURL held at that point.
                try
                {
                    if (resizeImages == ResizeMethods.Crop)
                    {
                        // MapPath turns the virtual source path into the physical path the image
                        // routines read from.
                        thumbNailURL = ImageCreation.GravityGenerateCroppedThumb(PictureID, portalHomeMapPath, System.Web.Hosting.HostingEnvironment.MapPath(originalImageMapPath), thumbWidth, thumbHeight, postFixAffix, supportsWebp, webpImageQuality);
                    }
                    else if (resizeImages == ResizeMethods.Proportional)
                    {
                        thumbNailURL = ImageCreation.GravityGenerateProportionalThumb(PictureID, portalHomeMapPath, System.Web.Hosting.HostingEnvironment.MapPath(originalImageMapPath), thumbWidth, thumbHeight, postFixAffix, supportsWebp, webpImageQuality);
                    }
                    else if (resizeImages == ResizeMethods.ProportionalFixedWidth)
                    {
                        thumbNailURL = ImageCreation.GravityGenerateProportionalThumbFixedWidth(PictureID, portalHomeMapPath, System.Web.Hosting.HostingEnvironment.MapPath(originalImageMapPath), thumbWidth, thumbHeight, postFixAffix, supportsWebp, webpImageQuality);
                    }

                    // With PictureID 0 the file may still be generated, but no created-thumbnail
                    // row is written.
                    if (PictureID != 0) // Only insert the row for normal gallery pictures.
                    {
                        if (supportsWebp)
                        {
                            // The generator's returned name gets its extension swapped, e.g.
                            // "cat.jpg" becomes "cat.webp", before checking the disk.
                            thumbNailURL = Path.GetFileNameWithoutExtension(thumbNailURL) + ".webp";
                            // The row is written only when the file exists under galleries folder,
                            // picture ID and suffix, so a generation that produced nothing leaves
                            // no record.
                            if(File.Exists(portalHomeMapPath + Constants.ModuleGalleriesFolder + PictureID.ToString() + "/" + postFixAffix + "/" + thumbNailURL))
                            {
                                DataAcess.InsertGravityWebpThumbCreated(PictureID, thumbWidth, thumbHeight, resizeImages);
                            }
                            
                        }
                        else
                        {
                            if (File.Exists(portalHomeMapPath + Constants.ModuleGalleriesFolder + PictureID.ToString() + "/" + postFixAffix + "/" + thumbNailURL))
                            {
                                DataAcess.InsertGravityThumbCreated(PictureID, thumbWidth, thumbHeight, resizeImages);
                            }
                        }
                    }


                }
                catch (Exception) //A failed thumbnail creation is ignored
                {

                }

            }
            else
            {//The Thumb is already created..
                // Keeps the text from the last "/" on, e.g. "/Portals/0/cat.jpg" gives "/cat.jpg";
                // a path with no "/" makes Substring throw here, outside the try.
                originalImageMapPath = originalImageMapPath.Substring(originalImageMapPath.LastIndexOf(@"/"));
                // Rebuilds the expected name from size and source, e.g. 200 by 150 gives
                // "cat_200x150.jpg".
                thumbNailURL = Path.GetFileNameWithoutExtension(originalImageMapPath) + "_" + thumbWidth.ToString() + "x" + thumbHeight.ToString() + Path.GetExtension(originalImageMapPath);
            }


            // Asign a virtual url to the media
            if (supportsWebp)
            {
                // Builds home path, galleries folder, picture ID, suffix and name, e.g. picture 17
                // cropped gives ".../17/_CP/cat_200x150.webp".
                thumbNailURL = portalHomePath + Constants.ModuleGalleriesFolder + PictureID.ToString() + "/" + postFixAffix + "/" + Path.GetFileNameWithoutExtension(thumbNailURL) + ".webp";
            }
            else
            {
                // Same layout as above but keeps the name and extension as they are.
                thumbNailURL = portalHomePath + Constants.ModuleGalleriesFolder + PictureID.ToString() + "/" + postFixAffix + "/" + thumbNailURL;
            }
         
            return thumbNailURL;
        }

        public static List<GalleryInfo> LoadViewGalleriesbyModule(int PortalID, int ModuleID, GravityGallerySettings ggs, string localeCode, bool AllGalleries, int UserID, int userDNNID, int groupDNNID, bool isAdmin)
        {
            return GravityGalleryDataDB.LoadViewGalleriesbyModule(PortalID, ModuleID, ggs, localeCode, AllGalleries, UserID, userDNNID, groupDNNID, isAdmin);
        }

        /// <summary>
        /// Sets the locale before any data call can use it, so it must be built through this
        /// constructor.
        /// </summary>
        public GravityGalleryController()
        {
            locale = string.Empty;
            // With only one active language the page locale is never consulted and locale stays
            // empty.
            if (Localization.ActiveLanguagesByPortalID(PortalSettings.PortalId) > 1)
            {
                CultureInfo ci = Localization.GetPageLocale(PortalSettings);
                // A page in the default language also leaves it empty; e.g. default "en-US" with
                // page "de-DE" gives "de-DE", while page "en-US" gives an empty string.
                if (ci != null && ci.Name != PortalSettings.DefaultLanguage)
                {
                    locale = ci.Name;
                }
            }
        }
    }
}
