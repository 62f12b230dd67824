/*
 * Scales an uploaded image so it covers a target box, cuts out a centred region of the thumbnail
 * size, and writes the result as WebP, PNG or JPEG with a set quality. The output goes to a folder
 * per module and display type under the portal home. A grayscale variant does the same but turns
 * the cropped image gray before saving. Small helpers report an image's orientation and find GDI+
 * encoders by MIME type or by format. CreateThumbsForGalleries reads settings rows for one gallery
 * and, for each row, runs this partial class's other resize routines on one source file, chosen by
 * flag and text columns. It then returns a portal-relative path built from the last generated
 * name.
 */
#region Usings

using System;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.IO;
using System.Web;
using DotNetNuke.Services.Localization;
using DotNetNuke.Entities.Controllers;
using System.Text;
using DotNetNuke.Entities.Users;

using DotNetNuke.Security;
using DotNetNuke.Security.Permissions;
using System.Web.UI;
using System.Linq.Expressions;
using System.Xml.Linq;

#endregion
namespace LanraVex.Modules.LanraVexGallery
{
    public partial class ImageCreation
    {

        /// <summary>
        /// Writes one thumbnail of exactly ThumbWidth by ThumbHeight when the source reaches that
        /// size on at least one side. The image is first scaled so it covers the box, then
        /// CropImage gets the centred start point and the thumbnail size. A source smaller on both
        /// sides is copied, or converted to WebP, without scaling. The return value is the prefixed
        /// source file name with its original extension, even when a .webp file was written
        /// instead.
        /// </summary>
        public static string SmartResizeAndCrop4(string portalHomeMap, string portalHomeDir, string URLfilename, int ModId, string DisplayType, int ThumbWidth, int ThumbHeight, string filenameprefix, int jpegQuality, bool createWebp = false, int webpImageQuality = 95)
        {
            // Both sizes are forced to at least 1, so the ratio and divider divisions below never
            // divide by zero. A size of 0 or a negative size becomes a 1-pixel side.
            if (ThumbWidth < 1 )
            {
                ThumbWidth = 1;
            }
            if (ThumbHeight < 1 )
            {
                ThumbHeight = 1;
            }
            // Keeps only the part after the last backslash. A path with no backslash gives
            // LastIndexOf -1, so the whole string is used. The prefix then goes in front, e.g.
            // prefix th_ and C:\img\a.jpg give th_a.jpg.
            string filename = URLfilename.Substring(URLfilename.LastIndexOf(@"\") + 1);
            filename = filenameprefix + filename;

            // Output goes to Uploads\ModId\DisplayType\ under the portal home map path, and
            // CreateDirectory also builds any missing parent folders.
            string strTargetFolderPath;
            //changes on 23 oct 2016 to use new smart upload
            strTargetFolderPath = portalHomeMap + @"\Uploads\" + ModId.ToString() + @"\" + DisplayType + @"\";

            if (!Directory.Exists(strTargetFolderPath))
            {
                Directory.CreateDirectory(strTargetFolderPath);
            }

            // This Bitmap is read only for its size and stays open until the end of the method.
            // The pixels that get drawn come from a second load of the same file.
            System.Drawing.Bitmap OriginalImage = new Bitmap(URLfilename);
            decimal origImageRatio = (decimal)OriginalImage.Width / (decimal)OriginalImage.Height;
            decimal targetImageRatio = (decimal)ThumbWidth / (decimal)ThumbHeight;
            // Scaling happens when either side reaches the target, so a source narrower than the
            // box but taller than it is enlarged. E.g. 100x500 into 200x200 has ratio 0.2, below
            // 1, so the divider is 0.5 and the image becomes 200x1000 before cropping.
            if ((OriginalImage.Width >= ThumbWidth) || (OriginalImage.Height >= ThumbHeight))
            {
                int origImageWidth, origImageHeight;
                // A source relatively taller than the box is scaled by its width, so the width
                // becomes ThumbWidth and the height ends at or above ThumbHeight. E.g. 600x1200
                // into 300x200 has ratio 0.5, below 1.5, so the divider is 2 and the result is
                // 300x600.
                if (origImageRatio < targetImageRatio)
                {
                    decimal tmpExpWidthDivider = (decimal)OriginalImage.Width / (decimal)ThumbWidth;

                    origImageWidth = (int)((decimal)OriginalImage.Width / tmpExpWidthDivider);
                    origImageHeight = (int)((decimal)OriginalImage.Height / tmpExpWidthDivider);
                }
                else
                {
                    // Otherwise the height is matched and the width overshoots. E.g. 1600x900 into
                    // 400x400 has ratio about 1.78 and divider 2.25, giving 711x400, because the
                    // int cast truncates 711.11.
                    decimal tmpExpHeightDevider = (decimal)OriginalImage.Height / (decimal)ThumbHeight;
                    origImageWidth = (int)((decimal)OriginalImage.Width / tmpExpHeightDevider);
                    origImageHeight = (int)((decimal)OriginalImage.Height / tmpExpHeightDevider);


                }

                // The int casts truncate, so a division landing just under the target, such as
                // 299.99 for 300, leaves a side one pixel short. This raises it back to the target
                // so the normal path below is taken.
                if(origImageWidth+1 == ThumbWidth)
                {
                    origImageWidth = ThumbWidth;
                }
                if(origImageHeight+1 == ThumbHeight)
                {
                    origImageHeight = ThumbHeight;
                }

                // A very thin source can scale one side below a pixel, and the Bitmap constructor
                // needs sizes of at least 1.
                if (origImageWidth < 1)
                {
                    origImageWidth = 1;
                }
                if (origImageHeight < 1)
                {
                    origImageHeight = 1;
                }

                // Reached only if a scaled side is still below the target after the one-pixel
                // correction. The source is then redrawn at its own size instead of the scaled one
                // and cropped from there.
                if (origImageWidth < ThumbWidth || origImageHeight < ThumbHeight) //changed on 22  oct 2016 to use ee7 smart upload method
                {
                    System.Drawing.Image Thumbnailimageorig = System.Drawing.Image.FromFile(URLfilename);
                    // The canvas has the source's own size, so this draw copies the image
                    // unscaled, using the high-quality settings.
                    Bitmap target1 = new Bitmap(OriginalImage.Width, OriginalImage.Height);
                    Graphics g1 = Graphics.FromImage(target1);
                    g1.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    g1.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                    g1.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                    Rectangle rect = new System.Drawing.Rectangle(0, 0, OriginalImage.Width, OriginalImage.Height);
                    g1.DrawImage(Thumbnailimageorig, rect, 0, 0, Thumbnailimageorig.Width, Thumbnailimageorig.Height, GraphicsUnit.Pixel);
                    g1.Dispose();

                    // The start point centres the box with integer division, so an odd leftover
                    // drops the extra pixel on the right or bottom. When a source side is smaller
                    // than the target, the offset is negative, and the result is then whatever
                    // CropImage makes of it. The returned bitmap replaces target1 for saving.
                    target1 = CropImage(target1, new Point(Convert.ToInt32((OriginalImage.Width - ThumbWidth) / 2), Convert.ToInt32((OriginalImage.Height - ThumbHeight) / 2)), new Point(ThumbWidth, ThumbHeight));

                    // WebP takes precedence over the file extension. The output keeps the prefixed
                    // base name with a .webp extension and uses webpImageQuality, so jpegQuality
                    // plays no part.
                    if (createWebp)
                    {
                        var path = strTargetFolderPath + @"\" + Path.GetFileNameWithoutExtension(filename) + ".webp";

                        CreateWebPImage(target1, path, webpImageQuality);
                    }
                    else if (filename.ToLower().EndsWith(".png"))
                    {
                        // Only a name ending in .png, checked case-insensitively through ToLower,
                        // is saved as PNG.
                        target1.Save(strTargetFolderPath + @"\" + filename, System.Drawing.Imaging.ImageFormat.Png);
                    }
                    else
                    {
                        // Every other extension, such as .jpg or .gif, is encoded as JPEG under
                        // its original name, with jpegQuality passed to the encoder unchanged.
                        ImageCodecInfo myImageCodecInfo;
                        System.Drawing.Imaging.Encoder myEncoder;
                        EncoderParameter myEncoderParameter;
                        EncoderParameters myEncoderParameters;

                        // Get an ImageCodecInfo object that represents the JPEG codec.
                        myImageCodecInfo = GetEncoderInfo("image/jpeg");
                        // Create an Encoder object based on the GUID
                        // for the Quality parameter category.
                        myEncoder = System.Drawing.Imaging.Encoder.Quality;
                        // Create an EncoderParameters object.
                        // An EncoderParameters object has an array of EncoderParameter
                        // objects. In this case, there is only one
                        // EncoderParameter object in the array.
                        myEncoderParameters = new EncoderParameters(1);

                        // Save the bitmap as a JPEG file with the configured quality level.
                        myEncoderParameter = new EncoderParameter(myEncoder, (long)jpegQuality);
                        myEncoderParameters.Param[0] = myEncoderParameter;
                        target1.Save(strTargetFolderPath + @"\" + filename, myImageCodecInfo, myEncoderParameters);
                    }

                    // Releases the cropped result and the second load of the source. OriginalImage
                    // stays open until the method ends.
                    target1.Dispose();
                    Thumbnailimageorig.Dispose();
                }
                else
                {
                    System.Drawing.Image Thumbnailimage = System.Drawing.Image.FromFile(URLfilename);

                    // Normal path: the source is drawn scaled into a canvas of the computed
                    // covering size, so one side equals the target and the other is at least as
                    // large.
                    Bitmap target = new Bitmap(origImageWidth, origImageHeight);
                    Graphics g = Graphics.FromImage(target);
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                    Rectangle rect = new System.Drawing.Rectangle(0, 0, origImageWidth, origImageHeight);
                    g.DrawImage(Thumbnailimage, rect, 0, 0, Thumbnailimage.Width, Thumbnailimage.Height, GraphicsUnit.Pixel);
                    g.Dispose();

                    // Offsets come from the scaled canvas. In the 1600x900 into 400x400 case, the
                    // start point is ((711-400)/2, (400-400)/2) = (155, 0).
                    target = CropImage(target, new Point(Convert.ToInt32((target.Width - ThumbWidth) / 2), Convert.ToInt32((target.Height - ThumbHeight) / 2)), new Point(ThumbWidth, ThumbHeight));

                    if (createWebp)
                    {
                        var path = strTargetFolderPath + @"\" + Path.GetFileNameWithoutExtension(filename) + ".webp";

                        CreateWebPImage(target, path, webpImageQuality);
                    }
                    else if (filename.ToLower().EndsWith(".png"))
                    {
                        target.Save(strTargetFolderPath + @"\" + filename, System.Drawing.Imaging.ImageFormat.Png);
                    }
                    else
                    {

                        ImageCodecInfo myImageCodecInfo;
                        System.Drawing.Imaging.Encoder myEncoder;
                        EncoderParameter myEncoderParameter;
                        EncoderParameters myEncoderParameters;

                        // Get an ImageCodecInfo object that represents the JPEG codec.
                        myImageCodecInfo = GetEncoderInfo("image/jpeg");
                        // Create an Encoder object based on the GUID
                        // for the Quality parameter category.
                        myEncoder = System.Drawing.Imaging.Encoder.Quality;
                        // Create an EncoderParameters object.
                        // An EncoderParameters object has an array of EncoderParameter
                        // objects. In this case, there is only one
                        // EncoderParameter object in the array.
                        myEncoderParameters = new EncoderParameters(1);

                        // Save the bitmap as a JPEG file with the configured quality level.
                        myEncoderParameter = new EncoderParameter(myEncoder, (long)jpegQuality);
                        myEncoderParameters.Param[0] = myEncoderParameter;
                        target.Save(strTargetFolderPath + @"\" + filename, myImageCodecInfo, myEncoderParameters);
                    }

                    target.Dispose();
                    Thumbnailimage.Dispose();
                }
            }
            else
            {
                // Source smaller than the box on both sides: nothing is scaled or cropped, so the
                // output keeps the source's own dimensions. Without WebP the file is copied with
                // overwrite on, replacing any earlier output of the same name.
                if (createWebp)
                {
                    // This CreateWebPImage overload takes the source path rather than a bitmap.
                    var path = strTargetFolderPath + @"\" + Path.GetFileNameWithoutExtension(filename) + ".webp";

                    // Convert image to webp
                    CreateWebPImage(URLfilename, path, webpImageQuality);
                }
                else
                {
                    //original image size smaller that thumbnail change settings by administration!
                    File.Copy(URLfilename, strTargetFolderPath + @"\" + filename, true);
                }

            }
            // Releases the size-probe bitmap last, after every branch has finished with the source
            // file.
            OriginalImage.Dispose();
            // When WebP was written, the file on disk ends in .webp, while this returned name
            // keeps the source's extension.
            return filename;
        }

        /// <summary>
        /// Follows the same steps as SmartResizeAndCrop4, but GrayScaleBMP turns the cropped result
        /// gray before it is saved. The scaling test here uses strict greater-than, so a source
        /// exactly the thumbnail size goes to the copy branch instead.
        /// </summary>
        public static string SmartResizeAndCrop4GrayScale(string portalHomeMap, string portalHomeDir, string URLfilename, int ModId, string DisplayType, int ThumbWidth, int ThumbHeight, string filenameprefix, int jpegQuality, bool createWebp = false, int webpImageQuality = 95)
        {
            // Clamped as in the colour version so the ratio divisions below stay defined.
            if (ThumbWidth < 1)
            {
                ThumbWidth = 1;
            }
            if (ThumbHeight < 1)
            {
                ThumbHeight = 1;
            }

            string filename = URLfilename.Substring(URLfilename.LastIndexOf(@"\") + 1);
            filename = filenameprefix + filename;
            string strTargetFolderPath;
            //changes on 23 oct 2016 to use new smart upload
            strTargetFolderPath = portalHomeMap + @"\Uploads\" + ModId.ToString() + @"\" + DisplayType + @"\";

            if (!Directory.Exists(strTargetFolderPath))
            {
                Directory.CreateDirectory(strTargetFolderPath);
            }

            // Kept open only for its size, until the end of the method.
            System.Drawing.Bitmap OriginalImage = new Bitmap(URLfilename);
            decimal origImageRatio = (decimal)OriginalImage.Width / (decimal)OriginalImage.Height;
            decimal targetImageRatio = (decimal)ThumbWidth / (decimal)ThumbHeight;
            // Strictly larger on at least one side is required here. A source equal to or smaller
            // than the box on both sides is copied or converted unchanged below.
            if ((OriginalImage.Width > ThumbWidth) || (OriginalImage.Height > ThumbHeight))
            {
                int origImageWidth, origImageHeight;
                // Same covering scale as the colour version: width matched when the source is
                // relatively taller, height matched otherwise.
                if (origImageRatio < targetImageRatio)
                {
                    decimal tmpExpWidthDivider = (decimal)OriginalImage.Width / (decimal)ThumbWidth;

                    origImageWidth = (int)((decimal)OriginalImage.Width / tmpExpWidthDivider);
                    origImageHeight = (int)((decimal)OriginalImage.Height / tmpExpWidthDivider);
                }
                else
                {
                    decimal tmpExpHeightDevider = (decimal)OriginalImage.Height / (decimal)ThumbHeight;
                    origImageWidth = (int)((decimal)OriginalImage.Width / tmpExpHeightDevider);
                    origImageHeight = (int)((decimal)OriginalImage.Height / tmpExpHeightDevider);


                }

                // Same one-pixel correction for truncation by the int casts.
                if (origImageWidth + 1 == ThumbWidth)
                {
                    origImageWidth = ThumbWidth;
                }
                if (origImageHeight + 1 == ThumbHeight)
                {
                    origImageHeight = ThumbHeight;
                }

                if (origImageWidth < 1)
                {
                    origImageWidth = 1;
                }
                if (origImageHeight < 1)
                {
                    origImageHeight = 1;
                }

                // Fallback when a scaled side is still short of the target: redraw at the source's
                // own size and crop from that.
                if (origImageWidth < ThumbWidth || origImageHeight < ThumbHeight) //changed on 22  oct 2016 to use ee7 smart upload method
                {
                    System.Drawing.Image Thumbnailimageorig = System.Drawing.Image.FromFile(URLfilename);
                    Bitmap target1 = new Bitmap(OriginalImage.Width, OriginalImage.Height);
                    Graphics g1 = Graphics.FromImage(target1);
                    g1.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    g1.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                    g1.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                    Rectangle rect = new System.Drawing.Rectangle(0, 0, OriginalImage.Width, OriginalImage.Height);
                    g1.DrawImage(Thumbnailimageorig, rect, 0, 0, Thumbnailimageorig.Width, Thumbnailimageorig.Height, GraphicsUnit.Pixel);
                    g1.Dispose();
                    target1 = CropImage(target1, new Point(Convert.ToInt32((OriginalImage.Width - ThumbWidth) / 2), Convert.ToInt32((OriginalImage.Height - ThumbHeight) / 2)), new Point(ThumbWidth, ThumbHeight));
                    // Gray conversion runs after the crop, so it works on the cropped bitmap
                    // rather than the full source. GrayScaleBMP changes the bitmap in place and
                    // returns the same object.
                    target1 = GrayScaleBMP(target1);
                    // Saving follows the colour version: WebP if asked, PNG by extension,
                    // otherwise JPEG with jpegQuality.
                    if (createWebp)
                    {
                        var path = strTargetFolderPath + @"\" + Path.GetFileNameWithoutExtension(filename) + ".webp";

                        CreateWebPImage(target1, path, webpImageQuality);
                    }
                    else if (filename.ToLower().EndsWith(".png"))
                    {
                        target1.Save(strTargetFolderPath + @"\" + filename, System.Drawing.Imaging.ImageFormat.Png);
                    }
                    else
                    {
                        ImageCodecInfo myImageCodecInfo;
                        System.Drawing.Imaging.Encoder myEncoder;
                        EncoderParameter myEncoderParameter;
                        EncoderParameters myEncoderParameters;

                        // Get an ImageCodecInfo object that represents the JPEG codec.
                        myImageCodecInfo = GetEncoderInfo("image/jpeg");
                        // Create an Encoder object based on the GUID
                        // for the Quality parameter category.
                        myEncoder = System.Drawing.Imaging.Encoder.Quality;
                        // Create an EncoderParameters object.
                        // An EncoderParameters object has an array of EncoderParameter
                        // objects. In this case, there is only one
                        // EncoderParameter object in the array.
                        myEncoderParameters = new EncoderParameters(1);

                        // Save the bitmap as a JPEG file with the configured quality level.
                        myEncoderParameter = new EncoderParameter(myEncoder, (long)jpegQuality);
                        myEncoderParameters.Param[0] = myEncoderParameter;
                        target1.Save(strTargetFolderPath + @"\" + filename, myImageCodecInfo, myEncoderParameters);
                    }

                    target1.Dispose();
                    Thumbnailimageorig.Dispose();
                }
                else
                {
                    System.Drawing.Image Thumbnailimage = System.Drawing.Image.FromFile(URLfilename);

                    Bitmap target = new Bitmap(origImageWidth, origImageHeight);
                    Graphics g = Graphics.FromImage(target);
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                    Rectangle rect = new System.Drawing.Rectangle(0, 0, origImageWidth, origImageHeight);
                    g.DrawImage(Thumbnailimage, rect, 0, 0, Thumbnailimage.Width, Thumbnailimage.Height, GraphicsUnit.Pixel);
                    g.Dispose();

                    target = CropImage(target, new Point(Convert.ToInt32((target.Width - ThumbWidth) / 2), Convert.ToInt32((target.Height - ThumbHeight) / 2)), new Point(ThumbWidth, ThumbHeight));
                    // As in the fallback branch, the conversion runs on the cropped, scaled bitmap
                    // just before saving.
                    target = GrayScaleBMP(target);
                    if (createWebp)
                    {
                        var path = strTargetFolderPath + @"\" + Path.GetFileNameWithoutExtension(filename) + ".webp";

                        CreateWebPImage(target, path, webpImageQuality);
                    }
                    else if (filename.ToLower().EndsWith(".png"))
                    {
                        target.Save(strTargetFolderPath + @"\" + filename, System.Drawing.Imaging.ImageFormat.Png);
                    }
                    else
                    {

                        ImageCodecInfo myImageCodecInfo;
                        System.Drawing.Imaging.Encoder myEncoder;
                        EncoderParameter myEncoderParameter;
                        EncoderParameters myEncoderParameters;

                        // Get an ImageCodecInfo object that represents the JPEG codec.
                        myImageCodecInfo = GetEncoderInfo("image/jpeg");
                        // Create an Encoder object based on the GUID
                        // for the Quality parameter category.
                        myEncoder = System.Drawing.Imaging.Encoder.Quality;
                        // Create an EncoderParameters object.
                        // An EncoderParameters object has an array of EncoderParameter
                        // objects. In this case, there is only one
                        // EncoderParameter object in the array.
                        myEncoderParameters = new EncoderParameters(1);

                        // Save the bitmap as a JPEG file with the configured quality level.
                        myEncoderParameter = new EncoderParameter(myEncoder, (long)jpegQuality);
                        myEncoderParameters.Param[0] = myEncoderParameter;
                        target.Save(strTargetFolderPath + @"\" + filename, myImageCodecInfo, myEncoderParameters);
                    }

                    target.Dispose();
                    Thumbnailimage.Dispose();
                }
            }
            else
            {
                // This branch writes the source as it is, so output produced here is not converted
                // to gray.
                if (createWebp)
                {
                    var path = strTargetFolderPath + @"\" + Path.GetFileNameWithoutExtension(filename) + ".webp";

                    // Convert image to webp
                    CreateWebPImage(URLfilename, path, webpImageQuality);
                }
                else
                {
                    //original image size smaller that thumbnail change settings by administration!
                    File.Copy(URLfilename, strTargetFolderPath + @"\" + filename, true);
                }
            }
            OriginalImage.Dispose();
            // Returns the prefixed source name with its original extension, as the colour version
            // does.
            return filename;
        }

        /// <summary>
        /// Turns a bitmap gray in place by giving each pixel the integer mean of its red, green and
        /// blue values. E.g. (200, 100, 50) becomes 350 / 3 = 116 on all three channels.
        /// Color.FromArgb with three values sets alpha to 255, so any transparency is lost. The
        /// same instance is returned, at the cost of one GetPixel and one SetPixel call per pixel.
        /// </summary>
        public static Bitmap GrayScaleBMP(Bitmap Bmp)
        {
            Color c;
            int i;
            for (int Y = 0; Y < Bmp.Height; Y++)
            {
                for (int X = 0; X < Bmp.Width; X++)
                {
                    c = Bmp.GetPixel(X, Y);
                    i = (int)((c.R + c.G + c.B) / 3);
                    Bmp.SetPixel(X, Y, Color.FromArgb(i, i, i));
                }
            }
            return Bmp;
        }

        /// <summary>
        /// Reports orientation by loading the whole image: vert when it is strictly narrower than
        /// tall, otherwise dummy, which includes square images. The bitmap is opened and disposed
        /// within the call.
        /// </summary>
        public static String CheckForVertical(string URLfilename)
        {
            string filename = URLfilename.Substring(URLfilename.LastIndexOf(@"\") + 1);
            string isvertical = "dummy";
            System.Drawing.Bitmap OriginalImage = new Bitmap(URLfilename);
            if (OriginalImage.Width < OriginalImage.Height)
            {
                isvertical = "vert";
            }

            OriginalImage.Dispose();
            return isvertical;
        }



        /// <summary>
        /// Scans the installed GDI+ encoders for an exact, case-sensitive MIME type match and
        /// returns null when none matches.
        /// </summary>
        private static ImageCodecInfo GetEncoderInfo(String mimeType)
        {
            int j;
            ImageCodecInfo[] encoders;
            encoders = ImageCodecInfo.GetImageEncoders();
            for (j = 0; j < encoders.Length; ++j)
            {
                if (encoders[j].MimeType == mimeType)
                    return encoders[j];
            }
            return null;
        }

        /// <summary>
        /// Other name of GetEncoderInfo, used by the thumbnail and resize code.
        /// </summary>
        private static ImageCodecInfo getEncoderInfo(String mimeType)
        {
            return GetEncoderInfo(mimeType);
        }

        /// <summary>
        /// GetEncoderInfo for an ImageFormat: the first encoder of that format, or null.
        /// </summary>
        private static ImageCodecInfo GetEncoder(ImageFormat format)
        {
            // Matches on the format GUID rather than the MIME string, so ImageFormat.Jpeg finds
            // the JPEG encoder just as image/jpeg does.
            foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageEncoders())
            {
                if (codec.FormatID == format.Guid)
                    return codec;
            }
            return null;
        }

        /// <summary>
        /// Regenerates the images for one gallery. Each row from DataAcess.GetThumbs decides which
        /// resize routines run on the single source file at thumbUrlPath, with sizes and switches
        /// read by column position. Returns the name from the last row's first GenerateViewerThumb
        /// call, prefixed with the portal home directory, category and gallery. With no rows, the
        /// input path itself gets that prefix, and after an error the value comes back without it.
        /// </summary>
        public static string CreateThumbsForGalleries(int PortalID, int CategoryID, int GalleryID, string thumbUrlPath)
        {
            string ThumbnailImage=thumbUrlPath;
            try
            {
                DotNetNuke.Entities.Portals.PortalController portalController = new DotNetNuke.Entities.Portals.PortalController();
                DotNetNuke.Entities.Portals.PortalInfo currentPortalInfo = new DotNetNuke.Entities.Portals.PortalInfo();
                currentPortalInfo = portalController.GetPortal(PortalID);
                // These defaults are replaced by columns 3 and 4 of each row before any use.
                int width = 150;
                int height = 150;
                DataSet thumbsds = new DataSet();

                // Only the first table of the returned DataSet is read.
                thumbsds = DataAcess.GetThumbs(GalleryID);

                string absolutePortalHome;
                string portalAbsolutePath;
                int photoId;

                foreach (DataRow drow in thumbsds.Tables[0].Rows)
                {
                    // Recomputed per row with the same portal values. The home directory is
                    // wrapped in forward slashes for URL use, while the map path is the
                    // file-system location.
                    absolutePortalHome = @"/" + currentPortalInfo.HomeDirectory + @"/";
                    portalAbsolutePath = currentPortalInfo.HomeDirectoryMapPath;
                    // Columns 0, 3 and 4 must hold integer text, because int.Parse throws
                    // otherwise and the catch below then ends the whole loop.
                    photoId = int.Parse(drow.ItemArray[0].ToString());
                    width = int.Parse(drow.ItemArray[3].ToString());
                    height = int.Parse(drow.ItemArray[4].ToString());

                    //changed for ee7 smart upload method
                    ThumbnailImage = GenerateViewerThumb(portalAbsolutePath, absolutePortalHome, System.Web.Hosting.HostingEnvironment.MapPath(thumbUrlPath), int.Parse(drow.ItemArray[0].ToString()), drow.ItemArray[2].ToString(), width, height, "", Convert.ToInt32(drow["GalleryID"]), false, 95);
                    // Loaded only to compare width and height for the portrait checks below, and
                    // disposed at the end of the row.
                    Bitmap target1 = new Bitmap(System.Web.Hosting.HostingEnvironment.MapPath(thumbUrlPath));
                    // Column 8 is cast to bool here but compared to "True" as text below.
                    // It must be a bit column for this cast not to throw.
                    if ((bool)drow.ItemArray[8] && target1.Height >= target1.Width)
                    {
                        // Portrait or square sources in rows with column 8 set go through
                        // CropVerticalImage. All other rows get GenerateViewerThumb again, so for
                        // them it runs twice with the same arguments.
                        CropVerticalImage(portalAbsolutePath, absolutePortalHome, System.Web.Hosting.HostingEnvironment.MapPath(thumbUrlPath), photoId, drow.ItemArray[2].ToString(), width, height, "", Convert.ToInt32(drow["GalleryID"]), false, 95);
                    }
                    else
                    {
                        GenerateViewerThumb(portalAbsolutePath, absolutePortalHome, System.Web.Hosting.HostingEnvironment.MapPath(thumbUrlPath), photoId, drow.ItemArray[2].ToString(), width, height, "", Convert.ToInt32(drow["GalleryID"]), false, 95);
                    }

                    //moved before logo processing to avoid replace background transparent problem
                    if ((bool)drow.ItemArray[9])
                    {
                        // Only the exact value bw in column 13 selects the grayscale variant; any
                        // other value, empty included, uses the colour one.
                        if (drow.ItemArray[13].ToString() != "" && drow.ItemArray[13].ToString() == "bw")
                        {
                            SmartResizeAndCrop2GrayScale(portalAbsolutePath, absolutePortalHome, System.Web.Hosting.HostingEnvironment.MapPath(thumbUrlPath), photoId, drow.ItemArray[2].ToString(), width, height, "", false, 95);
                        }
                        else
                        {
                            SmartResizeAndCrop2(portalAbsolutePath, absolutePortalHome, System.Web.Hosting.HostingEnvironment.MapPath(thumbUrlPath), photoId, drow.ItemArray[2].ToString(), width, height, "", false, 95);
                        }
                    }

                    //process featured images
                    if (drow.ItemArray[7].ToString() == "thfprt" || drow.ItemArray[7].ToString() == "spotlight")
                    {
                        // Featured rows, chosen by column 7, get a th_-prefixed image sized by
                        // columns 5 and 6. The same SmartResizeAndCrop2 variant as above then runs
                        // again at the row's base width and height.
                        SmartResizeAndCrop(portalAbsolutePath, absolutePortalHome, System.Web.Hosting.HostingEnvironment.MapPath(thumbUrlPath), photoId, drow.ItemArray[2].ToString(), int.Parse(drow.ItemArray[5].ToString()), int.Parse(drow.ItemArray[6].ToString()), "th_", Convert.ToInt32(drow["GalleryID"]), false, 95);
                        if (drow.ItemArray[13].ToString() != "" && drow.ItemArray[13].ToString() == "bw")
                        {
                            SmartResizeAndCrop2GrayScale(portalAbsolutePath, absolutePortalHome, System.Web.Hosting.HostingEnvironment.MapPath(thumbUrlPath), photoId, drow.ItemArray[2].ToString(), width, height, "", false, 95);
                        }
                        else
                        {
                            SmartResizeAndCrop2(portalAbsolutePath, absolutePortalHome, System.Web.Hosting.HostingEnvironment.MapPath(thumbUrlPath), photoId, drow.ItemArray[2].ToString(), width, height, "", false, 95);
                        }

                        //changed for ee7 smart upload method
                        if (drow.ItemArray[2].ToString() == "spotlight")
                        {
                            // Only when column 2 is spotlight, width and height take columns 5 and
                            // 6. Nothing later in this row reads them, and the next row resets
                            // them from columns 3 and 4.
                            width = int.Parse(drow.ItemArray[5].ToString());
                            height = int.Parse(drow.ItemArray[6].ToString());
                            // SmartResizeAndCropRandom receives the gallery ID where the other
                            // calls pass the photo ID, plus the text of column 10.
                            string ThumbnailImageTest = SmartResizeAndCropRandom(portalAbsolutePath, absolutePortalHome, System.Web.Hosting.HostingEnvironment.MapPath(thumbUrlPath), Convert.ToInt32(drow["GalleryID"]), drow.ItemArray[2].ToString(), width, height, "th_", drow.ItemArray[10].ToString(), Convert.ToInt32(drow["GalleryID"]));
                        }
                    }

                    //process selected images
                    if (drow.ItemArray[9].ToString() == "True")
                    {
                        // Selected rows get GenerateViewerThumbSSTN at the sizes in columns 5 and
                        // 6. This test checks column 2 for thfprt and column 7 for spotlight.
                        if (drow.ItemArray[2].ToString() == "thfprt" || drow.ItemArray[7].ToString() == "spotlight")
                        {
                            GenerateViewerThumbSSTN(portalAbsolutePath, absolutePortalHome, System.Web.Hosting.HostingEnvironment.MapPath(thumbUrlPath), photoId, drow.ItemArray[2].ToString(), int.Parse(drow.ItemArray[5].ToString()), int.Parse(drow.ItemArray[6].ToString()), false, Convert.ToInt32(drow["GalleryID"]), false, 95);
                            //changed for ee7 smart upload method
                            if (drow.ItemArray[2].ToString() == "spotlight")
                            {
                                width = int.Parse(drow.ItemArray[5].ToString());
                                height = int.Parse(drow.ItemArray[6].ToString());
                                // Same spotlight pattern as above: the gallery ID and column 10 go
                                // to the SSTN random variant.
                                string ThumbnailImageTest = GenerateViewerThumbSSTNRandom(portalAbsolutePath, absolutePortalHome, System.Web.Hosting.HostingEnvironment.MapPath(thumbUrlPath), Convert.ToInt32(drow["GalleryID"]), drow.ItemArray[2].ToString(), width, height, drow.ItemArray[10].ToString(), Convert.ToInt32(drow["GalleryID"]));

                            }
                        }
                    }

                    //process albums logo
                    if (drow.ItemArray[2].ToString() == "album" && drow.ItemArray[9].ToString() == "True" && drow.ItemArray[8].ToString() == "True")
                    {
                        // Album rows with both column 9 and column 8 reading True get an extra
                        // SSTN image at the column 5 and 6 size.
                        GenerateViewerThumbSSTN(portalAbsolutePath, absolutePortalHome, System.Web.Hosting.HostingEnvironment.MapPath(thumbUrlPath), photoId, drow.ItemArray[2].ToString(), int.Parse(drow.ItemArray[5].ToString()), int.Parse(drow.ItemArray[6].ToString()), false, Convert.ToInt32(drow["GalleryID"]), false, 95);

                    }
                    // Album rows marked bw whose source is strictly taller than wide get the same
                    // SSTN call, so a row meeting both album tests runs it twice.
                    if (drow.ItemArray[2].ToString() == "album" && drow.ItemArray[13].ToString() == "bw" && target1.Height > target1.Width)
                    {
                        GenerateViewerThumbSSTN(portalAbsolutePath, absolutePortalHome, System.Web.Hosting.HostingEnvironment.MapPath(thumbUrlPath), photoId, drow.ItemArray[2].ToString(), int.Parse(drow.ItemArray[5].ToString()), int.Parse(drow.ItemArray[6].ToString()), false, Convert.ToInt32(drow["GalleryID"]), false, 95);

                    }
                    // Releases the orientation probe before the next row loads the source again.
                    target1.Dispose();
                }
                // Builds /HomeDirectory/CategoryID/GalleryID/name from the last row's name. E.g.
                // home, 3, 12 and a.jpg give /home/3/12/a.jpg.
                ThumbnailImage = "/" + currentPortalInfo.HomeDirectory + @"/" + CategoryID.ToString() + @"/" + GalleryID + @"/" + ThumbnailImage;

            }
            catch (Exception exc)
            {
                // A failure in any row skips all remaining rows. The exception is logged with a
                // new PortalSettings object, and the method still returns normally.
                DataAcess.LogException(exc, "On CheckForThumbsByGalleryID", 1, new DotNetNuke.Entities.Portals.PortalSettings());
            }
            return ThumbnailImage;
        }

    }

}
