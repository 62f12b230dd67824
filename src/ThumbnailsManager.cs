/*
 * Rebuilds the resized copies of a module's media from each item's local picture. Every classic
 * display has a small public entry point that turns its string settings into pixel sizes with
 * ToInt and passes them to CreateClassicThumbnails. That method clears the display's old folders,
 * walks the galleries from GetModuleGalleries, finds each item's source with SourceImageMapPath,
 * has ImageCreation write the files, and then records the sizes for each gallery. PortfolioPro
 * follows its own path through PortfolioProController. Both paths set the static
 * ImageCreation.quality before they start writing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Web.Hosting;
using DotNetNuke.Entities.Portals;

namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// Rebuilds the pre-sized pictures a module's display needs, for example after a module is
    /// imported. The classic displays (settings in SSSettings) keep them under
    /// &lt;portal home&gt;/&lt;ModuleID&gt;/&lt;display type&gt;/: the main picture under the media's
    /// file name and the strip thumbnail as "thumb_" + that name (cropped pictures go under
    /// GalleryImages/, where ImageCreation.SmartResizeAndCrop writes). PortfolioPro keeps its
    /// thumbnails under &lt;portal home&gt;/LanraVexGallery/&lt;ModuleID&gt;/thumb/ as PictureID +
    /// file name, where PortfolioProHtmlOutput.GetThumbPath looks. Each build also records its
    /// sizes in the module's viewer-thumb settings. Errors are logged, not thrown, so an import
    /// goes on without its thumbnails.
    /// </summary>
    public class ThumbnailsManager
    {
        #region PortfolioPro

        /// <summary>
        /// Empties the module's PortfolioPro thumb folder and then rebuilds one thumbnail per media
        /// item from the module's gallery, or from its nested galleries. It records the thumbnail
        /// size once for the module's GalleryID.
        /// </summary>
        public static void CreatePortfolioProThumbnails(PortalSettings settings, int ModuleID, PortfolioProSettings portfolioProSettings, int UserID)
        {
            try
            {
                // The same root goes to GenerateViewerThumb below together with ModuleID and
                // "thumb", so the folder removed here is the one the new thumbnails are written
                // into.
                string thumbRootMap = settings.HomeDirectoryMapPath + "LanraVexGallery";
                string thumbFolderMap = Path.Combine(thumbRootMap, ModuleID.ToString(), "thumb");
                // Deleting the whole folder first means thumbnails of removed media, or thumbnails
                // at an old size, do not survive the rebuild.
                if (Directory.Exists(thumbFolderMap))
                {
                    Directory.Delete(thumbFolderMap, true);
                }

                PortfolioProController ppController = new PortfolioProController();
                // The order string is the sorting field followed by its direction, joined by one
                // space, and both loaders receive it unchanged.
                string order = portfolioProSettings.MediaSorting + " " + portfolioProSettings.MediaSortingAscType;
                List<GalleryMedia> media;
                if (portfolioProSettings.DisplayNestedGalleries)
                {
                    // The count is fetched first so that all media can be loaded as a single page
                    // starting at 1. Math.Max keeps the page size at least 1, so an empty gallery
                    // asks for a page of 1 rather than 0.
                    int count = ppController.LoadMediaByNestedGaleriesGetCount(settings.PortalId, ModuleID, "", portfolioProSettings.DisplayAllNestedGalleries, portfolioProSettings.CategoryID);
                    media = ppController.LoadMediaByNestedGaleries(settings.PortalId, ModuleID, "", order, 1, Math.Max(count, 1), portfolioProSettings.DisplayAllNestedGalleries, portfolioProSettings.CategoryID);
                }
                else
                {
                    int count = ppController.LoadMediaByGalleryIDGetCount(settings.PortalId, portfolioProSettings.GalleryID, "");
                    media = ppController.LoadMediaByGalleryID(settings.PortalId, portfolioProSettings.GalleryID, "", order, 1, Math.Max(count, 1));
                }

                // A quality of 0 or less in the settings falls back to 90.
                int jpegQuality = portfolioProSettings.JpegQuality > 0 ? portfolioProSettings.JpegQuality : 90;
                // The static quality is shared by every ImageCreation call, so it is set before
                // any thumbnail is written.
                ImageCreation.quality = jpegQuality;
                foreach (GalleryMedia item in media)
                {
                    // Items without a local picture on disk, such as remote links, are skipped and
                    // get no thumbnail.
                    string source = SourceImageMapPath(item.FileName, item.ThumbUrl);
                    if (source == null)
                    {
                        continue;
                    }
                    // Each item has its own try, so one unreadable file is logged with its
                    // PictureID and the loop moves on to the next item.
                    try
                    {
                        ImageCreation.GenerateViewerThumb(thumbRootMap, settings.HomeDirectory + "LanraVexGallery", source, ModuleID, "thumb",
                            portfolioProSettings.ThumbnailWidth, portfolioProSettings.ThumbnailHeight, item.PictureID.ToString(), jpegQuality);
                        // With WebP on, the same source is written a second time with the WebP
                        // flag and quality, which gives a WebP thumbnail next to the JPEG one.
                        if (portfolioProSettings.EnableWebpImages)
                        {
                            ImageCreation.GenerateViewerThumb(thumbRootMap, settings.HomeDirectory + "LanraVexGallery", source, ModuleID, "thumb",
                                portfolioProSettings.ThumbnailWidth, portfolioProSettings.ThumbnailHeight, item.PictureID.ToString(), jpegQuality, true, portfolioProSettings.WebpImageQuality);
                        }
                    }
                    catch (Exception itemEx)
                    {
                        DataAcess.LogException(itemEx, "ThumbnailsManager.CreatePortfolioProThumbnails: " + item.PictureID, UserID, settings);
                    }
                }

                // The update reports 0 when no row exists yet for this module, gallery and display
                // type, and only then is a row inserted. The main sizes are stored as 0 because
                // only thumbnails are built here.
                if (DataAcess.UpdateViewerThumbData(ModuleID, portfolioProSettings.GalleryID, portfolioProSettings.DisplayType, portfolioProSettings.ThumbnailWidth, portfolioProSettings.ThumbnailHeight, 0, 0, "", false, false, jpegQuality) == 0)
                {
                    // The PortfolioPro insert also stores the category and the
                    // all-nested-galleries flag, which the update call does not take.
                    DataAcess.InsertViewerThumbDataPortfolioPro(ModuleID, portfolioProSettings.GalleryID, portfolioProSettings.DisplayType, portfolioProSettings.ThumbnailWidth, portfolioProSettings.ThumbnailHeight, 0, 0, "", false, false, jpegQuality, portfolioProSettings.CategoryID, portfolioProSettings.DisplayAllNestedGalleries);
                }
            }
            catch (Exception ex)
            {
                // A failure outside the item loop, for example while deleting the folder or
                // loading media, ends the build after logging it. Thumbnails already written stay
                // in place.
                DataAcess.LogException(ex, "ThumbnailsManager.CreatePortfolioProThumbnails", UserID, settings);
            }
        }

        #endregion

        #region Classic displays

        /// <summary>
        /// The main picture fills the image panel: the responsive panel size when the layout is
        /// responsive, else the fixed panel size the caller passes; the strip uses the slide show
        /// thumbnail size.
        /// </summary>
        public static void CreateChameleonThumbnails(PortalSettings settings, int ModuleID, bool responsive, int panelWidth, int panelHeight, SSSettings ssSettings, int UserID)
        {
            // When the responsive size is empty or not a number, ToInt falls back to the fixed
            // panel size. For example, "" with panelWidth 600 gives 600.
            int mainWidth = responsive ? ToInt(ssSettings.ChameleonResponsiveImageWidth, panelWidth) : panelWidth;
            int mainHeight = responsive ? ToInt(ssSettings.ChameleonResponsiveImageHeight, panelHeight) : panelHeight;
            CreateClassicThumbnails(settings, ModuleID, ssSettings, UserID, DisplayType.DisplayTypeChameleon, mainWidth, mainHeight,
                ToInt(ssSettings.SSThumbImageWidth, 0), ToInt(ssSettings.SSThumbImageHeight, 0), false);
        }

        /// <summary>
        /// Film strip and slide show with thumbnails: slide pictures and their strip.
        /// </summary>
        public static void CreateCarouselThumbnails(PortalSettings settings, int ModuleID, SSSettings ssSettings, int UserID)
        {
            // This uses the module's own display type rather than a fixed one, so film strip and
            // slide show modules each write into their own folder.
            CreateClassicThumbnails(settings, ModuleID, ssSettings, UserID, ssSettings.DisplayType, ToInt(ssSettings.SSImageWidth, 0), ToInt(ssSettings.SSImageHeight, 0),
                ToInt(ssSettings.SSThumbImageWidth, 0), ToInt(ssSettings.SSThumbImageHeight, 0), false);
        }

        /// <summary>
        /// Slider pictures only, cut to the slide size when smart crop is on.
        /// </summary>
        public static void CreateImageSliderThumbnails(PortalSettings settings, int ModuleID, SSSettings ssSettings, int UserID)
        {
            // Thumb sizes of 0 make CreateClassicThumbnails skip the strip thumbnail and write
            // only the slide pictures.
            CreateClassicThumbnails(settings, ModuleID, ssSettings, UserID, DisplayType.ImageSlider, ToInt(ssSettings.SSImageWidth, 0), ToInt(ssSettings.SSImageHeight, 0),
                0, 0, false);
        }

        /// <summary>
        /// Cover thumbnails of the audio items, at the grid size.
        /// </summary>
        public static void CreateAudioGallery2Thumbnails(PortalSettings settings, int ModuleID, SSSettings ssSettings, int UserID)
        {
            // Main sizes of 0 skip the full picture, so only the grid-sized covers are written.
            CreateClassicThumbnails(settings, ModuleID, ssSettings, UserID, DisplayType.AudioGallery, 0, 0,
                ToInt(ssSettings.TGImageWidth, 0), ToInt(ssSettings.TGImageHeight, 0), false);
        }

        /// <summary>
        /// Video gallery and full screen slide show: the full-size picture and the grid thumbnail.
        /// </summary>
        public static void CreateVideoGalleryThumbnails(PortalSettings settings, int ModuleID, SSSettings ssSettings, int UserID)
        {
            // The folder follows the module's display type, so the video gallery and the full
            // screen slide show each write into their own folder.
            CreateClassicThumbnails(settings, ModuleID, ssSettings, UserID, ssSettings.DisplayType, ToInt(ssSettings.SSImageWidth, 0), ToInt(ssSettings.SSImageHeight, 0),
                ToInt(ssSettings.TGImageWidth, 0), ToInt(ssSettings.TGImageHeight, 0), false);
        }

        /// <summary>
        /// Takes the same settings as the slide show with thumbnails, so only the display type
        /// folder is different.
        /// </summary>
        public static void CreateAdvancedSlideShowThumbnails(PortalSettings settings, int ModuleID, SSSettings ssSettings, int UserID)
        {
            CreateClassicThumbnails(settings, ModuleID, ssSettings, UserID, DisplayType.AdvancedSlideShow, ToInt(ssSettings.SSImageWidth, 0), ToInt(ssSettings.SSImageHeight, 0),
                ToInt(ssSettings.SSThumbImageWidth, 0), ToInt(ssSettings.SSThumbImageHeight, 0), false);
        }

        public static void CreateSlideShow3Thumbnails(PortalSettings settings, int ModuleID, SSSettings ssSettings, int UserID)
        {
            CreateClassicThumbnails(settings, ModuleID, ssSettings, UserID, DisplayType.SlideShow3, ToInt(ssSettings.SSImageWidth, 0), ToInt(ssSettings.SSImageHeight, 0),
                ToInt(ssSettings.SSThumbImageWidth, 0), ToInt(ssSettings.SSThumbImageHeight, 0), false);
        }

        public static void CreateSlideShow2Thumbnails(PortalSettings settings, int ModuleID, SSSettings ssSettings, int UserID)
        {
            CreateClassicThumbnails(settings, ModuleID, ssSettings, UserID, DisplayType.SlideShow2, ToInt(ssSettings.SSImageWidth, 0), ToInt(ssSettings.SSImageHeight, 0),
                ToInt(ssSettings.SSThumbImageWidth, 0), ToInt(ssSettings.SSThumbImageHeight, 0), false);
        }

        /// <summary>
        /// Slide show with the media navigator: slide pictures and navigator thumbnails.
        /// </summary>
        public static void CreateSlideShowWithThumbnails(PortalSettings settings, int ModuleID, SSSettings ssSettings, int UserID)
        {
            CreateClassicThumbnails(settings, ModuleID, ssSettings, UserID, DisplayType.SlideShowMediaNavigator, ToInt(ssSettings.SSImageWidth, 0), ToInt(ssSettings.SSImageHeight, 0),
                ToInt(ssSettings.SSThumbImageWidth, 0), ToInt(ssSettings.SSThumbImageHeight, 0), false);
        }

        /// <summary>
        /// The plain slide show has no strip, so the thumb sizes are 0.
        /// </summary>
        public static void CreateSlideShowThumbnails(PortalSettings settings, int ModuleID, SSSettings ssSettings, int UserID)
        {
            CreateClassicThumbnails(settings, ModuleID, ssSettings, UserID, DisplayType.SlideShow, ToInt(ssSettings.SSImageWidth, 0), ToInt(ssSettings.SSImageHeight, 0),
                0, 0, false);
        }

        /// <summary>
        /// Grid thumbnails of the portfolio, cut to size when the grid's smart resize is on.
        /// </summary>
        public static void CreatePortfolioThumbnails(PortalSettings settings, int ModuleID, SSSettings ssSettings, int UserID)
        {
            // The setting must read exactly "True"; any other text, including "true", leaves the
            // thumbnails uncropped.
            CreateClassicThumbnails(settings, ModuleID, ssSettings, UserID, DisplayType.Portfolio, 0, 0,
                ToInt(ssSettings.TGImageWidth, 0), ToInt(ssSettings.TGImageHeight, 0), false, ssSettings.TGSmartResize == "True");
        }

        /// <summary>
        /// Light box and image viewer: the grid thumbnails; with nestedGalleries, and when the
        /// module shows nested galleries, also one cover per gallery at the nested gallery size.
        /// </summary>
        public static void CreateLightBoxThumbnails(PortalSettings settings, int ModuleID, SSSettings ssSettings, int UserID, bool nestedGalleries)
        {
            // The nestedGalleries flag becomes nestedCovers, so only callers that pass true also
            // get gallery covers.
            CreateClassicThumbnails(settings, ModuleID, ssSettings, UserID, ssSettings.DisplayType, 0, 0,
                ToInt(ssSettings.TGImageWidth, 0), ToInt(ssSettings.TGImageHeight, 0), nestedGalleries, ssSettings.TGSmartResize == "True");
        }

        /// <summary>
        /// Removes the pre-sized pictures of one display type of the module, from both places
        /// ImageCreation writes them.
        /// </summary>
        public static void DeletePreviousThumbnails(string homeDirectoryMapPath, int ModuleID, string displayType, PortalSettings settings, int UserID)
        {
            try
            {
                // An empty display type would make Path.Combine return the module folder itself,
                // and that would delete the pictures of every display type of the module.
                if (string.IsNullOrEmpty(displayType))
                {
                    return;
                }
                // The first folder holds the fitted pictures and the second holds the ones
                // SmartResizeAndCrop writes under GalleryImages.
                string[] folders =
                {
                    Path.Combine(homeDirectoryMapPath, ModuleID.ToString(), displayType),
                    Path.Combine(homeDirectoryMapPath, "GalleryImages", ModuleID.ToString(), displayType)
                };
                foreach (string folder in folders)
                {
                    if (Directory.Exists(folder))
                    {
                        Directory.Delete(folder, true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged. When this runs inside CreateClassicThumbnails, a failed
                // delete still lets the rebuild go ahead over the existing files.
                DataAcess.LogException(ex, "ThumbnailsManager.DeletePreviousThumbnails", UserID, settings);
            }
        }

        /// <summary>
        /// The common build of the classic displays: the old pictures of the display type go,
        /// then for every gallery the module shows, each media gets its main picture (when
        /// mainWidth is set) and its strip or grid thumbnail (when thumbWidth is set), and the
        /// sizes are recorded for the gallery.
        /// </summary>
        private static void CreateClassicThumbnails(PortalSettings settings, int ModuleID, SSSettings ssSettings, int UserID, string displayType,
            int mainWidth, int mainHeight, int thumbWidth, int thumbHeight, bool nestedCovers, bool cropThumbs = false)
        {
            try
            {
                // Old files are cleared first so that pictures made at earlier sizes, or for media
                // no longer present, do not linger.
                DeletePreviousThumbnails(settings.HomeDirectoryMapPath, ModuleID, displayType, settings, UserID);

                // Flags are stored as text and count only when they equal "True" exactly. Defaults
                // are JPEG quality 90, WebP quality 95 and white fill.
                bool smartCrop = ssSettings.SmartCrop == "True";
                int jpegQuality = ToInt(ssSettings.JpegQuality, 90);
                bool webp = ssSettings.EnableWebpImages == "True";
                int webpQuality = ToInt(ssSettings.WebpImageQuality, 95);
                bool whiteSpace = ssSettings.SSTNProportionally == "True";
                string spaceColor = string.IsNullOrEmpty(ssSettings.AddedSpaceColor) ? "FFFFFF" : ssSettings.AddedSpaceColor;
                bool newThumbnails = ssSettings.NewThumbnails == "True";
                // Set before the gallery loop because ImageCreation reads this shared static in
                // addition to the quality passed to each call.
                ImageCreation.quality = jpegQuality;

                // When GetModuleGalleries returns no ids, nothing is built and no size record is
                // written.
                foreach (int galleryId in GetModuleGalleries(settings.PortalId, ssSettings))
                {
                    DataSet images = DataAcess.GetImagesFromGallery(galleryId);
                    foreach (DataRow row in images.Tables[0].Rows)
                    {
                        // Rows without a local picture file are skipped. The source is either the
                        // media file or its stored thumbnail.
                        string source = SourceImageMapPath(row["FileName"].ToString(), row["ThumbUrl"].ToString());
                        if (source == null)
                        {
                            continue;
                        }
                        try
                        {
                            // Both sides must be positive. For example, SSImageWidth "800" with
                            // SSImageHeight "" gives 800 by 0, so no main picture is made.
                            if (mainWidth > 0 && mainHeight > 0)
                            {
                                // Smart crop cuts the picture to exactly the main size. Otherwise
                                // GenerateViewerThumb writes under the media's own name, since the
                                // prefix is "".
                                if (smartCrop)
                                {
                                    ImageCreation.SmartResizeAndCrop(settings.HomeDirectoryMapPath, settings.HomeDirectory, source, ModuleID, displayType, mainWidth, mainHeight, "", jpegQuality, webp, webpQuality);
                                }
                                else
                                {
                                    ImageCreation.GenerateViewerThumb(settings.HomeDirectoryMapPath, settings.HomeDirectory, source, ModuleID, displayType, mainWidth, mainHeight, "", jpegQuality, webp, webpQuality);
                                }
                            }
                            if (thumbWidth > 0 && thumbHeight > 0)
                            {
                                // Cropped thumbnails go through SmartResizeAndCrop with the
                                // "thumb_" prefix. Uncropped ones use the SSTN variant, which also
                                // takes the padding, fill colour, newThumbnails flag and
                                // PictureID.
                                if (cropThumbs)
                                {
                                    ImageCreation.SmartResizeAndCrop(settings.HomeDirectoryMapPath, settings.HomeDirectory, source, ModuleID, displayType, thumbWidth, thumbHeight, "thumb_", jpegQuality, webp, webpQuality);
                                }
                                else
                                {
                                    ImageCreation.GenerateViewerThumbSSTN(settings.HomeDirectoryMapPath, settings.HomeDirectory, source, ModuleID, displayType, thumbWidth, thumbHeight, whiteSpace, jpegQuality, spaceColor, newThumbnails, Convert.ToInt32(row["PictureID"]), webp, webpQuality);
                                }
                            }
                        }
                        catch (Exception itemEx)
                        {
                            // A failure on one picture is logged with the display type and
                            // PictureID, and the remaining rows still run.
                            DataAcess.LogException(itemEx, "ThumbnailsManager " + displayType + ": " + row["PictureID"], UserID, settings);
                        }
                    }

                    // A gallery cover for the nested galleries view: its first picture, named
                    // after the gallery.
                    if (nestedCovers && ssSettings.DisplayNestedGalleries == "True" && images.Tables[0].Rows.Count > 0)
                    {
                        // Cover sizes come from the nested gallery settings, and a cover is
                        // skipped when either size is 0 or not a number.
                        int coverWidth = ToInt(ssSettings.NGThumbWidth, 0);
                        int coverHeight = ToInt(ssSettings.NGThumbHeight, 0);
                        // The cover is made from the gallery's first row as returned by
                        // GetImagesFromGallery, and that row's source must also exist on disk.
                        string coverSource = SourceImageMapPath(images.Tables[0].Rows[0]["FileName"].ToString(), images.Tables[0].Rows[0]["ThumbUrl"].ToString());
                        if (coverWidth > 0 && coverHeight > 0 && coverSource != null)
                        {
                            // The prefix "gallery_" + id + "_" keeps each gallery's cover apart
                            // from the media pictures in the same folder. For example, gallery 12
                            // gives "gallery_12_".
                            ImageCreation.GenerateViewerThumb(settings.HomeDirectoryMapPath, settings.HomeDirectory, coverSource, ModuleID, displayType, coverWidth, coverHeight, "gallery_" + galleryId + "_", jpegQuality, webp, webpQuality);
                        }
                    }

                    // The sizes are recorded per gallery with an update-then-insert, so running
                    // this again does not add duplicate rows. A null lightbox selection is stored
                    // as "".
                    if (DataAcess.UpdateViewerThumbData(ModuleID, galleryId, displayType, thumbWidth, thumbHeight, mainWidth, mainHeight, ssSettings.LightboxSelection ?? "", false, smartCrop, jpegQuality) == 0)
                    {
                        DataAcess.InsertViewerThumbData(ModuleID, galleryId, displayType, thumbWidth, thumbHeight, mainWidth, mainHeight, ssSettings.LightboxSelection ?? "", false, smartCrop, jpegQuality);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors outside the per-picture try, such as a failed gallery query, stop the
                // remaining galleries and are logged under the display type.
                DataAcess.LogException(ex, "ThumbnailsManager " + displayType, UserID, settings);
            }
        }

        /// <summary>
        /// The galleries a classic module shows: its gallery, or with nested galleries every
        /// gallery of that gallery's category or the listed ones (';'-separated ids).
        /// </summary>
        private static List<int> GetModuleGalleries(int PortalID, SSSettings ssSettings)
        {
            // Ids are gathered without duplicates, and only positive ids are kept.
            List<int> galleries = new List<int>();
            int galleryId = ToInt(ssSettings.GalleryID, 0);

            if (ssSettings.DisplayNestedGalleries == "True")
            {
                if (ssSettings.NGShowAllGalleries == "True")
                {
                    // The category comes from the module's gallery when one is set, otherwise from
                    // the CategoryID setting. For example, GalleryID "0" with CategoryID "5" uses
                    // category 5.
                    int categoryId = galleryId > 0 ? DataAcess.SelectCategoryId(PortalID, galleryId) : ToInt(ssSettings.CategoryID, 0);
                    DataSet dsCatGalleries = DataAcess.GetCatGalleries(categoryId);
                    foreach (DataRow row in dsCatGalleries.Tables[0].Rows)
                    {
                        // The gallery id is read from the first column of each category row, and a
                        // value that is not a number becomes 0 and is dropped.
                        int id = ToInt(row.ItemArray[0].ToString(), 0);
                        if (id > 0 && !galleries.Contains(id))
                        {
                            galleries.Add(id);
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(ssSettings.NGGalleriesToShow))
                {
                    // Entries that are empty, not numbers or repeated are dropped. For example,
                    // "3;7;;3;x" gives 3 and 7.
                    foreach (string galStringID in ssSettings.NGGalleriesToShow.Split(';'))
                    {
                        int id = ToInt(galStringID, 0);
                        if (id > 0 && !galleries.Contains(id))
                        {
                            galleries.Add(id);
                        }
                    }
                }
            }

            // When nested galleries are off, or gave no ids, the module's single gallery is used.
            // With no gallery set either, the list stays empty.
            if (galleries.Count == 0 && galleryId > 0)
            {
                galleries.Add(galleryId);
            }
            return galleries;
        }

        #endregion

        /// <summary>
        /// The local picture to resize: the media file when it is a picture on disk, else its
        /// stored thumbnail (videos, audio, links); null when neither is on disk.
        /// </summary>
        private static string SourceImageMapPath(string fileName, string thumbUrl)
        {
            // The media file is tried first, so a picture upload is resized from the original, and
            // the stored thumbnail is used only when the file does not qualify.
            foreach (string candidate in new string[] { fileName, thumbUrl })
            {
                // Remote URLs and values holding markup, such as embed code, cannot be mapped to a
                // local file.
                if (string.IsNullOrEmpty(candidate) || candidate.Contains("://") || candidate.Contains("<"))
                {
                    continue;
                }
                string path = candidate;
                // A query string is cut off before the extension is read. For example,
                // "/Portals/0/a.jpg?v=2" becomes "/Portals/0/a.jpg".
                if (path.Contains("?"))
                {
                    path = path.Substring(0, path.IndexOf("?"));
                }
                // The extension is compared in lower case, so ".JPG" is accepted, while ".svg" or
                // a missing extension is skipped.
                string ext = Path.GetExtension(path).ToLower();
                if (ext != ".jpg" && ext != ".jpeg" && ext != ".png" && ext != ".gif" && ext != ".webp" && ext != ".bmp")
                {
                    continue;
                }
                // Only site-rooted ("/") or application-relative ("~") paths are passed to
                // MapPath, and bare relative names are skipped.
                if (!path.StartsWith("/") && !path.StartsWith("~"))
                {
                    continue;
                }
                // The candidate counts only if MapPath gives a path and the file exists. Otherwise
                // the next candidate is tried, and null is returned after both fail.
                string mapPath = HostingEnvironment.MapPath(path);
                if (mapPath != null && File.Exists(mapPath))
                {
                    return mapPath;
                }
            }
            return null;
        }

        /// <summary>
        /// Null, empty or non-numeric text returns the default, because int.TryParse fails on all
        /// of them. For example, ToInt(null, 90) gives 90.
        /// </summary>
        private static int ToInt(string value, int defaultValue)
        {
            int result;
            return int.TryParse(value, out result) ? result : defaultValue;
        }
    }
}
