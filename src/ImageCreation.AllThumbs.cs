/*
 * Builds every derived image for one uploaded picture, once for each thumbnail-settings row that
 * DataAcess.GetThumbs returns for the gallery, and then stores the chosen thumbnail file name. For
 * each row the loop finds the portal's web and physical home folders and makes a base viewer
 * thumb. It reads optional values from a per-gallery XML settings file and opens the source bitmap
 * so that branches can test its orientation. It then branches on the row's MediaType and
 * ThumbCreation values to the carousel, zoomcrop, png24, advs or atca generators. The three out
 * values are overwritten as rows are processed, so the last row that writes one decides it. After
 * the loop, only the last path segment of thumbUrlPath is saved for PictureID.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Hosting;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace LanraVex.Modules.LanraVexGallery
{
    public partial class ImageCreation
    {
        #region "Thumbs & Image Resize"

        /// <summary>
        /// imageURL must be a virtual path that HostingEnvironment.MapPath can resolve to an
        /// existing image file, because each row opens it as a Bitmap. When GetThumbs returns no
        /// rows, thumbUrlPath keeps imageURL and its file name alone is stored. For example,
        /// "/Portals/0/Gallery/b.jpg" is stored as "b.jpg", while GallerificThumb and shortEmbed
        /// stay "".
        /// </summary>
        public static void GenerateAllThumbsForImage(int PortalId, string ModulePath, int GalleryID, int PictureID, string imageURL, out string GallerificThumb, out string thumbUrlPath, out string shortEmbed)
        {
            GallerificThumb = "";
            int imageWidth = 150;
            int imageHeight = 150;
            // Seeding with the source URL means the final UpdateViewerThumb still has a file name
            // to store when no row replaces it.
            thumbUrlPath = imageURL;
            shortEmbed = "";
            // Only the first table is read. Its rows must supply every column used below, such as
            // PortalID, ModuleID, DefaultThumbWidth, ThumbCreation, AlbumID, MediaType,
            // CroppedPortrait and CreateThumbnails. The DataSet is disposed only after the loop
            // ends.
            System.Data.DataSet MyData = DataAcess.GetThumbs(GalleryID);
            foreach (System.Data.DataRow row in MyData.Tables[0].Rows)
            {
                string MapPath = "";
                string ApplicationPath;

                DotNetNuke.Entities.Portals.PortalController pController = new DotNetNuke.Entities.Portals.PortalController();
                // The portal comes from each row's PortalID column, not from the PortalId
                // parameter. That parameter is used only to load the PortfolioPro settings in the
                // zoomcrop branch.
                DotNetNuke.Entities.Portals.PortalInfo pInfo = pController.GetPortal(Convert.ToInt32(row["PortalID"]));

                // The home directory is wrapped in slashes, so a HomeDirectory of "Portals/0"
                // gives "/Portals/0/".
                ApplicationPath = "/" + pInfo.HomeDirectory + "/";

                // The physical folder (MapPath) and the web folder (ApplicationPath) are passed as
                // a pair to every generator call for this row.
                MapPath = pInfo.HomeDirectoryMapPath;

                // A DBNull column turns into "" through ToString, and int.Parse then throws a
                // FormatException. Nothing in this method catches it, so it ends the whole method,
                // including any rows still to come.
                int moduleId = int.Parse(row["ModuleID"].ToString());
                // These values replace any size left over from an earlier row before the row uses
                // them. The png24wp and atca branches may change them again later in the same row.
                imageWidth = int.Parse(row["DefaultThumbWidth"].ToString());
                imageHeight = int.Parse(row["DefaultThumbHeight"].ToString());

                // The base viewer thumb is made for every row, whatever its media type. Its result
                // stays in thumbUrlPath unless a later branch in this or a later row replaces it.
                thumbUrlPath = GenerateViewerThumb(MapPath, ApplicationPath, HostingEnvironment.MapPath(imageURL), moduleId, row["ThumbCreation"].ToString(), imageWidth, imageHeight, "", Convert.ToInt32(row["AlbumID"]), false, 95);

                // For example, a ModulePath of "/DesktopModules/G/" with GalleryID 12 gives
                // "/DesktopModules/G/XMLGallerySettings/settings_12.config". The gallery id is
                // taken from the row, not from the GalleryID parameter.
                string gallerySettingsPath = string.Format("{0}XMLGallerySettings/settings_{1}.config", ModulePath, row["GalleryID"].ToString());

                // These defaults stay in force when the file or its nodes are missing. The png24
                // branch further down also reads them. So with no settings file, tntCache is "yes"
                // and the second passes there run with an iteration count of 1.
                string tntCache = "yes";
                string tntIterations = "1";

                if (File.Exists(HostingEnvironment.MapPath(gallerySettingsPath)))
                {
                    XmlDocument settingsXMLDocument = new XmlDocument();
                    // With a null resolver, Load does not fetch any external DTD or entity that
                    // the settings file points to.
                    settingsXMLDocument.XmlResolver = null;
                    settingsXMLDocument.Load(HostingEnvironment.MapPath(gallerySettingsPath));
                    XmlNode root2 = settingsXMLDocument.DocumentElement;

                    // The value is the first child node's Value, taken exactly as written. The
                    // comparison with "yes" is therefore case-sensitive, so "Yes" leaves the
                    // second pass off.
                    if (root2.SelectSingleNode("tntcache") != null && root2.SelectSingleNode("tntcache").HasChildNodes)
                    {
                        tntCache = root2.SelectSingleNode("tntcache").ChildNodes[0].Value.ToString();
                    }

                    if (root2.SelectSingleNode("nbtntvalues") != null && root2.SelectSingleNode("nbtntvalues").HasChildNodes)
                    {
                        tntIterations = root2.SelectSingleNode("nbtntvalues").ChildNodes[0].Value.ToString();
                    }

                    // This repeats the base thumb with the flag set to true and the nbtntvalues
                    // count. Convert.ToInt32 throws on text that is not numeric, and nothing here
                    // catches that.
                    if (tntCache == "yes")
                    {
                        GenerateViewerThumb(MapPath, ApplicationPath, HostingEnvironment.MapPath(imageURL), moduleId, row["ThumbCreation"].ToString(), imageWidth, imageHeight, "", Convert.ToInt32(row["AlbumID"]), true, Convert.ToInt32(tntIterations));
                    }
                }

                // The bitmap is opened only to read Width and Height for the portrait and ratio
                // tests below. It is disposed at the end of each row.
                System.Drawing.Bitmap myImage = new System.Drawing.Bitmap(HostingEnvironment.MapPath(imageURL));

                // Rows with MediaType "V" are handled only by the carousel path, which uses the
                // carousel module settings. Every other media type goes to the else branch.
                if (row["MediaType"].ToString() == "V")
                {
                    string imageName = string.Empty;  
                    LanraVex.Modules.LanraVexGallery.CarouselGallery.CarouselGalleryController controller = new LanraVex.Modules.LanraVexGallery.CarouselGallery.CarouselGalleryController();
                    LanraVex.Modules.LanraVexGallery.CarouselGallery.Models.CarouselGallerySettings settings = controller.LoadSettings(moduleId);

                    // The media item is loaded separately by PictureID. Its own MediaType picks
                    // the source file: FileName when it is "V", ThumbUrl otherwise.
                    GalleryMedia item = DataAcess.LoadSingleMediaWithInfo(PictureID, "");

                        // Any exception from the carousel generators is logged with the picture id
                        // and swallowed. The loop then goes on to the next row, and this row's
                        // bitmap is still disposed.
                        try
                        {
                            // Proportional fixed height passes a width of 10000 alongside the
                            // configured ThumbnailHeight. The other branch passes both configured
                            // dimensions to SmartResizeAndCropCarousel.
                            if (settings.ResiznigMethod == ResizeMethods.ProportionalFixedHeight)
                            {
                                if (item.MediaType == "V")
                                {
                                    // The target is "images/{GalleryID}/original/{UID}.jpg". For
                                    // example, gallery 7 with UID "abc" gives
                                    // "images/7/original/abc.jpg".
                                    imageName = GenerateCarouselViewerThumb(MapPath, ApplicationPath, HostingEnvironment.MapPath(item.FileName), settings.ModuleID, "V", 10000, settings.ThumbnailHeight, "images/" + item.GalleryID + "/original/" + settings.UID + ".jpg", 97, false, 95);
                                    // The second call, with the flag set to true and
                                    // WebpImageQuality, runs only when EnableWebpImages is set.
                                    // Its result is discarded, so imageName keeps the first call's
                                    // value.
                                    if (settings.EnableWebpImages)
                                    {
                                        GenerateCarouselViewerThumb(MapPath, ApplicationPath, HostingEnvironment.MapPath(item.FileName), settings.ModuleID, "V", 10000, settings.ThumbnailHeight, "images/" + item.GalleryID + "/original/" + settings.UID + ".jpg", 97, true, settings.WebpImageQuality);
                                    }
                                }
                                else
                                {
                                    imageName = GenerateCarouselViewerThumb(MapPath, ApplicationPath, HostingEnvironment.MapPath(item.ThumbUrl), settings.ModuleID, "V", 10000, settings.ThumbnailHeight, "images/" + item.GalleryID + "/original/" + settings.UID + ".jpg", 97, false, 95);
                                    if (settings.EnableWebpImages)
                                    {
                                        GenerateCarouselViewerThumb(MapPath, ApplicationPath, HostingEnvironment.MapPath(item.ThumbUrl), settings.ModuleID, "V", 10000, settings.ThumbnailHeight, "images/" + item.GalleryID + "/original/" + settings.UID + ".jpg", 97, true, settings.WebpImageQuality);
                                    }
                                }

                                // The final UpdateViewerThumb at the end of the method writes
                                // thumbUrlPath for PictureID. For that same id, the final write is
                                // the one that remains.
                                DataAcess.UpdateViewerThumb(item.PictureID, imageName);

                            }
                            else
                            {
                                if (item.MediaType == "V")
                                {
                                    // This branch covers every resize method other than
                                    // ProportionalFixedHeight and passes both ThumbnailWidth and
                                    // ThumbnailHeight.
                                    imageName = SmartResizeAndCropCarousel(MapPath, ApplicationPath, HostingEnvironment.MapPath(item.FileName), settings.ModuleID, "V", settings.ThumbnailWidth, settings.ThumbnailHeight, "images/" + item.GalleryID + "/original/" + settings.UID + ".jpg", false, 95);
                                    if (settings.EnableWebpImages)
                                    {
                                        SmartResizeAndCropCarousel(MapPath, ApplicationPath, HostingEnvironment.MapPath(item.FileName), settings.ModuleID, "V", settings.ThumbnailWidth, settings.ThumbnailHeight, "images/" + item.GalleryID + "/original/" + settings.UID + ".jpg", true, settings.WebpImageQuality);
                                    }
                                }
                                else
                                {
                                    imageName = SmartResizeAndCropCarousel(MapPath, ApplicationPath, HostingEnvironment.MapPath(item.ThumbUrl), settings.ModuleID, "V", settings.ThumbnailWidth, settings.ThumbnailHeight, "images/" + item.GalleryID + "/original/" + settings.UID + ".jpg", false, 95);
                                    if (settings.EnableWebpImages)
                                    {
                                        SmartResizeAndCropCarousel(MapPath, ApplicationPath, HostingEnvironment.MapPath(item.ThumbUrl), settings.ModuleID, "V", settings.ThumbnailWidth, settings.ThumbnailHeight, "images/" + item.GalleryID + "/original/" + settings.UID + ".jpg", true, settings.WebpImageQuality);
                                    }
                                }

                                DataAcess.UpdateViewerThumb(item.PictureID, imageName);
                            }

                            // The SocialMediaBox lightbox gets one more fixed 500 by 150 image,
                            // named "_lightbox.jpg", in the same folder. It is always built from
                            // ThumbUrl, whatever the item's media type.
                            if (settings.LightboxType == LightBoxType.SocialMediaBox)
                            {
                                GenerateCarouselViewerThumb(MapPath, ApplicationPath, HostingEnvironment.MapPath(item.ThumbUrl), settings.ModuleID, "V", 500, 150, "images/" + item.GalleryID + "/original/_lightbox.jpg", 97, false, 95);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A newly constructed PortalSettings object is passed to the logger,
                            // not the settings of the row's portal.
                            DataAcess.LogException(ex, "Error on Resizing: " + item.PictureID.ToString(), 1, new DotNetNuke.Entities.Portals.PortalSettings());
                        }

                }
                else
                {
                    // The (bool) cast requires a non-null bit column; DBNull throws an
                    // InvalidCastException. Square and portrait images qualify: 800x1200 and
                    // 1000x1000 are cropped, 1200x800 is not.
                    if ((bool)row["CroppedPortrait"] == true)
                    {
                        if (myImage.Height >= myImage.Width)
                        {
                            thumbUrlPath = CropVerticalImage(MapPath, ApplicationPath, HostingEnvironment.MapPath(imageURL), moduleId, row["ThumbCreation"].ToString(), imageWidth, imageHeight, "", Convert.ToInt32(row["AlbumID"]), false, 95);
                        }
                    }

                    // In zoomcrop mode the PictureID text is passed where other calls pass "" or
                    // "transparence", and the result becomes shortEmbed.
                    if (row["ThumbCreation"].ToString() == "zoomcrop")
                    {
                        shortEmbed = SmartResizeAndCrop(MapPath, ApplicationPath, HostingEnvironment.MapPath(imageURL), moduleId, row["ThumbCreation"].ToString(), int.Parse(row["DefaultThumbWidth"].ToString()), int.Parse(row["DefaultThumbHeight"].ToString()), PictureID.ToString(), Convert.ToInt32(row["AlbumID"]), false, 95);
                        // The PortfolioPro settings are loaded with the PortalId parameter and the
                        // row's module id. Only its WebP switch and quality are used, for the
                        // second call below.
                        PortfolioProSettings settings = new PortfolioProController().LoadSettings(PortalId , moduleId);
                        if (settings.EnableWebpImages)
                            SmartResizeAndCrop(MapPath, ApplicationPath, HostingEnvironment.MapPath(imageURL), moduleId, row["ThumbCreation"].ToString(), int.Parse(row["DefaultThumbWidth"].ToString()), int.Parse(row["DefaultThumbHeight"].ToString()), PictureID.ToString(), Convert.ToInt32(row["AlbumID"]), true, settings.WebpImageQuality);
                    }

                    if ((bool)row["CreateThumbnails"] == true)
                    {
                        // When RandomCrop is "yes", the GrayScale variant replaces thumbUrlPath,
                        // and this block makes no second pass for it.
                        if (row["RandomCrop"].ToString() != "" && row["RandomCrop"].ToString() == "yes")
                        {
                            thumbUrlPath = SmartResizeAndCrop2GrayScale(MapPath, ApplicationPath, HostingEnvironment.MapPath(imageURL), moduleId, row["ThumbCreation"].ToString(), imageWidth, imageHeight, "", false, 95);
                        }
                        else
                        {
                            thumbUrlPath = SmartResizeAndCrop2(MapPath, ApplicationPath, HostingEnvironment.MapPath(imageURL), moduleId, row["ThumbCreation"].ToString(), imageWidth, imageHeight, "", false, 95);

                            // This branch reads the same settings file again into its own
                            // variables, with the same defaults of "yes" and "1". It does not use
                            // the tntCache and tntIterations values read above.
                            string gallerySettingsPath2 = string.Format("{0}XMLGallerySettings/settings_{1}.config", ModulePath, row["GalleryID"].ToString());

                            if (File.Exists(HostingEnvironment.MapPath(gallerySettingsPath2)))
                            {
                                XmlDocument settingsXMLDocument2 = new XmlDocument();
                                settingsXMLDocument2.XmlResolver = null;
                                settingsXMLDocument2.Load(HostingEnvironment.MapPath(gallerySettingsPath2));
                                XmlNode root3 = settingsXMLDocument2.DocumentElement;
                                string tntCache2 = "yes";
                                string tntIterations2 = "1";

                                if (root3.SelectSingleNode("tntcache") != null && root3.SelectSingleNode("tntcache").HasChildNodes)
                                {
                                    tntCache2 = root3.SelectSingleNode("tntcache").ChildNodes[0].Value.ToString();
                                }

                                if (root3.SelectSingleNode("nbtntvalues") != null && root3.SelectSingleNode("nbtntvalues").HasChildNodes)
                                {
                                    tntIterations2 = root3.SelectSingleNode("nbtntvalues").ChildNodes[0].Value.ToString();
                                }

                                if (tntCache2 == "yes")
                                {
                                    SmartResizeAndCrop2(MapPath, ApplicationPath, HostingEnvironment.MapPath(imageURL), moduleId, row["ThumbCreation"].ToString(), imageWidth, imageHeight, "", true, Convert.ToInt32(tntIterations2));
                                }
                            }
                        }
                    }

                    // The png24 media types reuse tntCache and tntIterations from the first
                    // settings read. For example, with no settings file, both second passes here
                    // run with an iteration count of 1.
                    if (row["MediaType"].ToString() == "png24np" || row["MediaType"].ToString() == "png24wp")
                    {
                        // shortEmbed is built at the TransparentPNGWidth and TransparentPNGHeight
                        // size with the name argument "transparence". It replaces any zoomcrop
                        // value set earlier in this row.
                        shortEmbed = SmartResizeAndCrop(MapPath, ApplicationPath, HostingEnvironment.MapPath(imageURL), moduleId, row["ThumbCreation"].ToString(), int.Parse(row["TransparentPNGWidth"].ToString()), int.Parse(row["TransparentPNGHeight"].ToString()), "transparence", Convert.ToInt32(row["AlbumID"]), false, 95);

                        if (tntCache == "yes")
                        {
                            SmartResizeAndCrop(MapPath, ApplicationPath, HostingEnvironment.MapPath(imageURL), moduleId, row["ThumbCreation"].ToString(), int.Parse(row["TransparentPNGWidth"].ToString()), int.Parse(row["TransparentPNGHeight"].ToString()), "transparence", Convert.ToInt32(row["AlbumID"]), true, Convert.ToInt32(tntIterations));
                        }

                        // thumbUrlPath is overwritten once more, which replaces any value from the
                        // portrait crop or the CreateThumbnails block above.
                        if (row["RandomCrop"].ToString() != "" && row["RandomCrop"].ToString() == "yes")
                        {
                            thumbUrlPath = SmartResizeAndCrop2GrayScale(MapPath, ApplicationPath, HostingEnvironment.MapPath(imageURL), moduleId, row["ThumbCreation"].ToString(), imageWidth, imageHeight, "", false, 95);
                        }
                        else
                        {
                            thumbUrlPath = SmartResizeAndCrop2(MapPath, ApplicationPath, HostingEnvironment.MapPath(imageURL), moduleId, row["ThumbCreation"].ToString(), imageWidth, imageHeight, "", false, 95);

                            if (tntCache == "yes")
                            {
                                SmartResizeAndCrop2(MapPath, ApplicationPath, HostingEnvironment.MapPath(imageURL), moduleId, row["ThumbCreation"].ToString(), imageWidth, imageHeight, "", true, Convert.ToInt32(tntIterations));
                            }
                        }

                        // Only the png24wp thumbnail mode goes on to build GallerificThumb, using
                        // the transparent PNG size.
                        if (row["ThumbCreation"].ToString() == "png24wp" && row["ThumbCreation"].ToString() == "png24wp")
                        {
                            imageWidth = int.Parse(row["TransparentPNGWidth"].ToString());
                            imageHeight = int.Parse(row["TransparentPNGHeight"].ToString());
                            int intModuleID = int.Parse(row["ModuleID"].ToString());

                            // row.ItemArray[10] reads the eleventh column by position, so this
                            // call depends on the column order that GetThumbs returns.
                            GallerificThumb = SmartResizeAndCropRandom(MapPath, ApplicationPath, HostingEnvironment.MapPath(imageURL), intModuleID, row["ThumbCreation"].ToString(), imageWidth, imageHeight, "transparence", row.ItemArray[10].ToString(), Convert.ToInt32(row["AlbumID"]));
                        }
                    }

                    if ((bool)row["CreateThumbnails"] == true)
                    {
                        // This test mixes the two columns: it passes when the thumbnail mode is
                        // png24np or when the media type is png24wp.
                        if (row["ThumbCreation"].ToString() == "png24np" || row["MediaType"].ToString() == "png24wp")
                        {
                            // This overload takes a bool fourth from last, false here. The advs
                            // branch calls an overload that also takes advTnt, advSetting and
                            // PictureID.
                            shortEmbed = GenerateViewerThumbSSTN(MapPath, ApplicationPath, HostingEnvironment.MapPath(imageURL), moduleId, row["ThumbCreation"].ToString(), int.Parse(row["TransparentPNGWidth"].ToString()), int.Parse(row["TransparentPNGHeight"].ToString()), false, Convert.ToInt32(row["AlbumID"]), false, 95);
                            if (row["ThumbCreation"].ToString() == "png24wp" && row["ThumbCreation"].ToString() == "png24wp")
                            {
                                imageWidth = int.Parse(row["TransparentPNGWidth"].ToString());
                                imageHeight = int.Parse(row["TransparentPNGHeight"].ToString());

                                GallerificThumb = GenerateViewerThumbSSTNRandom(MapPath, ApplicationPath, HostingEnvironment.MapPath(imageURL), Convert.ToInt32(row["ModuleID"]), row["ThumbCreation"].ToString(), imageWidth, imageHeight, row.ItemArray[10].ToString(), Convert.ToInt32(row["AlbumID"]));
                            }
                        }
                    }

                    // The advs mode reads its own settings. Unlike the other branches,
                    // advSettingTnt defaults to false, so a file without a tntcache node makes no
                    // second passes here.
                    if (row["ThumbCreation"].ToString() == "advs")
                    {
                        string gallerySettingsPath2 = string.Format("{0}XMLGallerySettings/settings_{1}.config", ModulePath, row["GalleryID"].ToString());

                        if (File.Exists(HostingEnvironment.MapPath(gallerySettingsPath2)))
                        {
                            XmlDocument settingsXMLDocument2 = new XmlDocument();
                            settingsXMLDocument2.XmlResolver = null;
                            settingsXMLDocument2.Load(HostingEnvironment.MapPath(gallerySettingsPath2));
                            XmlNode root3 = settingsXMLDocument2.DocumentElement;
                            bool advSetting = false;
                            bool advSettingTnt = false;
                            int advTntValue = 95;

                            if (root3.SelectSingleNode("tntcache") != null && root3.SelectSingleNode("tntcache").HasChildNodes)
                            {
                                // Accepts "yes", as the other branches expect, as well as "true"
                                // or "false" in any case.
                                string advTntCacheValue = root3.SelectSingleNode("tntcache").ChildNodes[0].Value.ToString();
                                bool advTntCacheParsed;
                                // For example, "yes" and "TRUE" turn the second passes on, while
                                // "1", "no" or any other text leaves them off.
                                advSettingTnt = advTntCacheValue == "yes" || (bool.TryParse(advTntCacheValue, out advTntCacheParsed) && advTntCacheParsed);
                            }

                            if (root3.SelectSingleNode("nbtntvalues") != null && root3.SelectSingleNode("nbtntvalues").HasChildNodes)
                            {
                                // The count falls back to 95 when the node is absent. Text that is
                                // not numeric makes Convert.ToInt32 throw.
                                advTntValue = Convert.ToInt32(root3.SelectSingleNode("nbtntvalues").ChildNodes[0].Value.ToString());
                            }

                            string advDirection = "random";
                            string advPositionX = "50";
                            string advPositionY = "50";
                            string advSizeType = "square";
                            string advTnt = "normal";

                            if (root3.SelectSingleNode("advdirection") != null && root3.SelectSingleNode("advdirection").HasChildNodes)
                            {
                                // Every adv value is lowercased as it is read, so the direction
                                // and size-type tests below do not depend on letter case.
                                advDirection = root3.SelectSingleNode("advdirection").ChildNodes[0].Value.ToString().ToLower();
                            }
                            if (root3.SelectSingleNode("advpositionx") != null && root3.SelectSingleNode("advpositionx").HasChildNodes)
                            {
                                advPositionX = root3.SelectSingleNode("advpositionx").ChildNodes[0].Value.ToString().ToLower();
                            }

                            if (root3.SelectSingleNode("advpositiony") != null && root3.SelectSingleNode("advpositiony").HasChildNodes)
                            {
                                advPositionY = root3.SelectSingleNode("advpositiony").ChildNodes[0].Value.ToString().ToLower();
                            }

                            if (root3.SelectSingleNode("advsizetype") != null && root3.SelectSingleNode("advsizetype").HasChildNodes)
                            {
                                advSizeType = root3.SelectSingleNode("advsizetype").ChildNodes[0].Value.ToString().ToLower();
                            }

                            if (root3.SelectSingleNode("advtnt") != null && root3.SelectSingleNode("advtnt").HasChildNodes)
                            {
                                advTnt = root3.SelectSingleNode("advtnt").ChildNodes[0].Value.ToString().ToLower();
                            }

                            if (root3.SelectSingleNode("advset") != null && root3.SelectSingleNode("advset").HasChildNodes)
                            {
                                // advset decides the name argument for SmartResizeAndCrop4:
                                // PictureID plus "transparence" when true, plain "transparence"
                                // when false.
                                advSetting = DataAcess.ConvertToBoolean(root3.SelectSingleNode("advset").ChildNodes[0].Value.ToString().ToLower());
                            }

                            // The transparent-size image is always made here, named by PictureID.
                            // For example, picture 42 gives "42transparence". The return value is
                            // not kept.
                            SmartResizeAndCrop(MapPath, ApplicationPath, HostingEnvironment.MapPath(imageURL), moduleId, row["ThumbCreation"].ToString(), int.Parse(row["TransparentPNGWidth"].ToString()), int.Parse(row["TransparentPNGHeight"].ToString()), PictureID + "transparence", Convert.ToInt32(row["AlbumID"]), false, 95);

                            if (advSettingTnt)
                            {
                                SmartResizeAndCrop(MapPath, ApplicationPath, HostingEnvironment.MapPath(imageURL), moduleId, row["ThumbCreation"].ToString(), int.Parse(row["TransparentPNGWidth"].ToString()), int.Parse(row["TransparentPNGHeight"].ToString()), PictureID + "transparence", Convert.ToInt32(row["AlbumID"]), true, advTntValue);
                            }

                            // Any direction other than "random" passes the parsed advpositionx and
                            // advpositiony values where the other calls pass width and height. The
                            // defaults give 50 and 50. Text that is not numeric throws.
                            if (advDirection != "random")
                            {
                                int advPositionXIn = Convert.ToInt32(advPositionX);
                                int advPositionYIn = Convert.ToInt32(advPositionY);

                                // The size type picks the generator. "low" uses the SSTN overload.
                                // "square" uses SmartResizeAndCrop4. "ratio" uses
                                // SmartResizeAndCrop4 for landscape or square images and the SSTN
                                // overload for portrait ones. Any other value produces nothing in
                                // this block.
                                if (advSizeType.ToLowerInvariant() == "low")
                                {
                                    GenerateViewerThumbSSTN(MapPath, ApplicationPath, HostingEnvironment.MapPath(imageURL), moduleId, row["ThumbCreation"].ToString(), advPositionXIn, advPositionYIn, true, Convert.ToInt32(row["AlbumID"]), advTnt, advSetting, PictureID, false, 95);

                                    if (advSettingTnt)
                                    {
                                        GenerateViewerThumbSSTN(MapPath, ApplicationPath, HostingEnvironment.MapPath(imageURL), moduleId, row["ThumbCreation"].ToString(), advPositionXIn, advPositionYIn, true, Convert.ToInt32(row["AlbumID"]), advTnt, advSetting, PictureID, true, advTntValue);
                                    }

                                }
                                //Square size
                                else if (advSizeType.ToLowerInvariant() == "square")
                                {
                                    SmartResizeAndCrop4(MapPath, ApplicationPath, HostingEnvironment.MapPath(imageURL), moduleId, row["ThumbCreation"].ToString(), advPositionXIn, advPositionYIn, advSetting ? PictureID.ToString() + "transparence" : "transparence", Convert.ToInt32(row["AlbumID"]), false, 95);

                                    if (advSettingTnt)
                                    {
                                        SmartResizeAndCrop4(MapPath, ApplicationPath, HostingEnvironment.MapPath(imageURL), moduleId, row["ThumbCreation"].ToString(), advPositionXIn, advPositionYIn, advSetting ? PictureID.ToString() + "transparence" : "transparence", Convert.ToInt32(row["AlbumID"]), true, advTntValue);
                                    }
                                }
                                //Ratio
                                else if (advSizeType.ToLowerInvariant() == "ratio")
                                {
                                    //Horizontal
                                    if (myImage.Height <= myImage.Width)
                                    {
                                        // Height <= Width sends 1200x800 and 1000x1000 images
                                        // here, while an 800x1200 image falls to the SSTN call
                                        // below.
                                        SmartResizeAndCrop4(MapPath, ApplicationPath, HostingEnvironment.MapPath(imageURL), moduleId, row["ThumbCreation"].ToString(), advPositionXIn, advPositionYIn, advSetting ? PictureID.ToString() + "transparence" : "transparence", Convert.ToInt32(row["AlbumID"]), false, 95);

                                        if (advSettingTnt)
                                        {
                                            SmartResizeAndCrop4(MapPath, ApplicationPath, HostingEnvironment.MapPath(imageURL), moduleId, row["ThumbCreation"].ToString(), advPositionXIn, advPositionYIn, advSetting ? PictureID.ToString() + "transparence" : "transparence", Convert.ToInt32(row["AlbumID"]), true, advTntValue);
                                        }
                                    }
                                    else
                                    {
                                        //Vertical

                                        GenerateViewerThumbSSTN(MapPath, ApplicationPath, HostingEnvironment.MapPath(imageURL), moduleId, row["ThumbCreation"].ToString(), advPositionXIn, advPositionYIn, true, Convert.ToInt32(row["AlbumID"]), advTnt, advSetting, PictureID, false, 95);

                                        if (advSettingTnt)
                                        {
                                            GenerateViewerThumbSSTN(MapPath, ApplicationPath, HostingEnvironment.MapPath(imageURL), moduleId, row["ThumbCreation"].ToString(), advPositionXIn, advPositionYIn, true, Convert.ToInt32(row["AlbumID"]), advTnt, advSetting, PictureID, true, advTntValue);
                                        }
                                    }
                                }
                            }
                            else if ((bool)row["CreateThumbnails"] == true && (bool)row["CroppedPortrait"] == true)
                            {
                                // This is reached only when direction is "random". It reads the
                                // columns with the same boolean cast used earlier in the row.
                                shortEmbed = GenerateViewerThumbSSTN(MapPath, ApplicationPath, HostingEnvironment.MapPath(imageURL), moduleId, row["ThumbCreation"].ToString(), int.Parse(row["TransparentPNGWidth"].ToString()), int.Parse(row["TransparentPNGHeight"].ToString()), false, Convert.ToInt32(row["AlbumID"]), false, 95);

                                // This second pass uses the count from nbtntvalues, or 95 when
                                // that node is absent.
                                if (advSettingTnt)
                                {
                                    GenerateViewerThumbSSTN(MapPath, ApplicationPath, HostingEnvironment.MapPath(imageURL), moduleId, row["ThumbCreation"].ToString(), int.Parse(row["TransparentPNGWidth"].ToString()), int.Parse(row["TransparentPNGHeight"].ToString()), false, Convert.ToInt32(row["AlbumID"]), true, advTntValue);
                                }
                            }
                            else if ((bool)row["CroppedPortrait"] == true && myImage.Height >= myImage.Width)
                            {
                                // This is reached with a random direction when CroppedPortrait is
                                // set but CreateThumbnails is not, and the image is portrait or
                                // square.
                                shortEmbed = GenerateViewerThumbSSTN(MapPath, ApplicationPath, HostingEnvironment.MapPath(imageURL), moduleId, row["ThumbCreation"].ToString(), int.Parse(row["TransparentPNGWidth"].ToString()), int.Parse(row["TransparentPNGHeight"].ToString()), false, Convert.ToInt32(row["AlbumID"]), false, 95);

                                if (advSettingTnt)
                                {
                                    GenerateViewerThumbSSTN(MapPath, ApplicationPath, HostingEnvironment.MapPath(imageURL), moduleId, row["ThumbCreation"].ToString(), int.Parse(row["TransparentPNGWidth"].ToString()), int.Parse(row["TransparentPNGHeight"].ToString()), false, Convert.ToInt32(row["AlbumID"]), true, advTntValue);
                                }
                            }


                            // These passes run after any of the branches above, for every
                            // direction. imageWidth and imageHeight still hold this row's
                            // DefaultThumbWidth and DefaultThumbHeight, because only the png24wp
                            // and atca branches change them.
                            if (advSettingTnt)
                            {
                                if (row["RandomCrop"].ToString() != "" && row["RandomCrop"].ToString() == "yes")
                                {
                                    SmartResizeAndCrop2GrayScale(MapPath, ApplicationPath, HostingEnvironment.MapPath(imageURL), moduleId, row["ThumbCreation"].ToString(), imageWidth, imageHeight, "", true, advTntValue);
                                }
                                else
                                {
                                    SmartResizeAndCrop2(MapPath, ApplicationPath, HostingEnvironment.MapPath(imageURL), moduleId, row["ThumbCreation"].ToString(), imageWidth, imageHeight, "", true, advTntValue);
                                }
                            }
                        }
                    }
                    else if (row["ThumbCreation"].ToString() == "atca" && row["MediaType"].ToString() == "atca")
                    {
                        string gallerySettingsPath2 = string.Format("{0}XMLGallerySettings/settings_{1}.config", ModulePath, row["GalleryID"].ToString());

                        if (File.Exists(HostingEnvironment.MapPath(gallerySettingsPath2)))
                        {
                            XmlDocument settingsXMLDocument2 = new XmlDocument();
                            settingsXMLDocument2.XmlResolver = null;
                            settingsXMLDocument2.Load(HostingEnvironment.MapPath(gallerySettingsPath2));
                            XmlNode root3 = settingsXMLDocument2.DocumentElement;

                            string atcWidth = "random";

                            if (root3.SelectSingleNode("advdirection") != null && root3.SelectSingleNode("advdirection").HasChildNodes)
                            {
                                atcWidth = root3.SelectSingleNode("advdirection").ChildNodes[0].Value.ToString().ToLower();
                            }

                            if (atcWidth != "random")
                            {
                                // Images narrower than 1920 get one pixel less than their own
                                // width, and wider ones are capped. For example, 1600 gives 1599
                                // and 2500 gives 1920. The height stays at DefaultThumbHeight.
                                if (myImage.Width < 1920)
                                {
                                    imageWidth = myImage.Width - 1;
                                }
                                else
                                {
                                    imageWidth = 1920;
                                }

                                // This call passes the row's GalleryID where the other calls pass
                                // the module id.
                                string newImageURL = SmartResizeAndCrop(MapPath, ApplicationPath, HostingEnvironment.MapPath(imageURL), Convert.ToInt32(row["GalleryID"].ToString()), row["ThumbCreation"].ToString(), imageWidth, imageHeight, "", Convert.ToInt32(row["AlbumID"]), false, 95);
                                // The result is stored at once. The final UpdateViewerThumb at the
                                // end of the method writes thumbUrlPath for the same PictureID
                                // afterwards.
                                DataAcess.UpdateViewerThumb(PictureID, newImageURL);
                            }

                            string atcCache = "yes";

                            string atcIterations = "1";

                            if (root3.SelectSingleNode("tntcache") != null && root3.SelectSingleNode("tntcache").HasChildNodes)
                            {
                                atcCache = root3.SelectSingleNode("tntcache").ChildNodes[0].Value.ToString();
                            }

                            if (root3.SelectSingleNode("nbtntvalues") != null && root3.SelectSingleNode("nbtntvalues").HasChildNodes)
                            {
                                atcIterations = root3.SelectSingleNode("nbtntvalues").ChildNodes[0].Value.ToString();
                            }

                            // This second pass also runs when the direction is "random". In that
                            // case imageWidth is still the row's DefaultThumbWidth.
                            if (atcCache == "yes")
                            {
                                SmartResizeAndCrop(MapPath, ApplicationPath, HostingEnvironment.MapPath(imageURL), Convert.ToInt32(row["GalleryID"].ToString()), row["ThumbCreation"].ToString(), imageWidth, imageHeight, "", Convert.ToInt32(row["AlbumID"]), true, Convert.ToInt32(atcIterations));
                            }
                        }
                    }
                }
                // Disposing the bitmap at the end of each row releases the handle on the source
                // file before the next row opens it again.
                myImage.Dispose();
            }

            MyData.Dispose();

            // Only the part after the last "/" is kept. For example, "/Portals/0/a/t.jpg" becomes
            // "t.jpg", and a value with no slash is left as it is.
            if (thumbUrlPath.Contains("/"))
            {
                thumbUrlPath = thumbUrlPath.Substring(thumbUrlPath.LastIndexOf("/") + 1);
            }

            // This write runs once, after every row, and stores the last thumbUrlPath that any row
            // produced.
            DataAcess.UpdateViewerThumb(PictureID, thumbUrlPath);
        }
        #endregion
    }
}
