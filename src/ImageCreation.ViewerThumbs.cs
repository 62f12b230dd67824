/*
 * Builds gallery thumbnails and resized copies of images with System.Drawing, and can also
 * re-encode them as WebP through ImageProcessor. Each resizing method reads the source size and
 * scales by the larger of the width and height ratios, so the result fits inside the target box
 * with its aspect ratio kept. It draws with high-quality settings, then saves as PNG when the
 * output name ends in .png and as JPEG with a quality parameter otherwise. Most methods copy an
 * image that already fits unchanged, or convert it straight from file to WebP; ResizeMainImage
 * instead returns "none". The viewer-thumbnail methods create their target folder under
 * portalHomeMap/ModId/DisplayType on demand and return a bare file name, while the gallery methods
 * return a path under portalHomeDir or a marker string.
 */
using System;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using DotNetNuke.Common;
using DotNetNuke.Entities.Users;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using DotNetNuke.Entities.Portals;

namespace LanraVex.Modules.LanraVexGallery
{
    public partial class ImageCreation
    {

        /// <summary>
        /// Returns a new bitmap of BottomRight.X by BottomRight.Y pixels, filled from the source
        /// starting at TopLeft, so BottomRight acts as the output size and not as a corner. For
        /// example, TopLeft (10,20) and BottomRight (100,50) copies the 100x50 block whose top-left
        /// is (10,20). Source and destination rectangles have the same size, so no scaling happens.
        /// The caller owns the returned bitmap.
        /// </summary>
        public static System.Drawing.Bitmap CropImage(System.Drawing.Bitmap OriginalImage, Point TopLeft, Point BottomRight)
        {
            System.Drawing.Bitmap NewImage = new System.Drawing.Bitmap(BottomRight.X, BottomRight.Y);
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(NewImage);

            g.DrawImage(OriginalImage, new Rectangle(0, 0, NewImage.Width, NewImage.Height)
                , TopLeft.X, TopLeft.Y, NewImage.Width, NewImage.Height, System.Drawing.GraphicsUnit.Pixel);
            // Only the Graphics is released; the bitmap it drew on stays valid and is returned.
            g.Dispose();

            return NewImage;
        }

        /// <summary>
        /// Converts an image file straight to WebP at the given quality and drops EXIF data. Any
        /// failure is logged through DataAcess.LogException with the current portal settings and
        /// then swallowed, so callers get no exception and cannot assume outFileName was written.
        /// </summary>
        public static void CreateWebPImage(string fileName, string outFileName, int webpImageQuality)
        {
            try
            {
                using (ImageProcessor.ImageFactory imageFactory = new ImageProcessor.ImageFactory(preserveExifData: false))
                {
                    imageFactory.Load(fileName).Format(new ImageProcessor.Plugins.WebP.Imaging.Formats.WebPFormat()).Quality(webpImageQuality).Save(outFileName);
                }
            }
            catch (Exception ex)
            {
                DataAcess.LogException(ex, "Error from ImageCreation CreateWebpImage", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// CreateWebPImage for a bitmap already in memory (a thumbnail just drawn): the same
        /// WebP encode at the given quality, through CreateWebPImagefromBitmap.
        /// </summary>
        public static void CreateWebPImage(Bitmap sourcebmp, string outFileName, int webpImageQuality)
        {
            CreateWebPImagefromBitmap(sourcebmp, outFileName, webpImageQuality);
        }

        /// <summary>
        /// Encodes an in-memory bitmap to WebP by first saving it as JPEG into a memory stream and
        /// loading that stream into ImageProcessor. The WebP is therefore made from a
        /// JPEG-compressed copy, and any transparency in the bitmap is lost. Errors are logged and
        /// swallowed as in the file overload. The bitmap is not disposed here, so the caller keeps
        /// ownership.
        /// </summary>
        static void CreateWebPImagefromBitmap(Bitmap sourcebmp, string outFileName, int webpImageQuality)
        {
            try
            {
                // Removes any earlier output first, so a failed encode afterwards leaves no stale
                // file from a previous run; File.Delete does nothing when the file is missing.
                File.Delete(outFileName);
                var mStream = new MemoryStream();
                sourcebmp.Save(mStream, System.Drawing.Imaging.ImageFormat.Jpeg);

                using (ImageProcessor.ImageFactory imageFactory = new ImageProcessor.ImageFactory(preserveExifData: false))
                {
                    imageFactory.Load(mStream).Format(new ImageProcessor.Plugins.WebP.Imaging.Formats.WebPFormat()).Quality(webpImageQuality).Save(outFileName);
                }
            }
            catch (Exception ex)
            {
                DataAcess.LogException(ex, "Error from ImageCreation CreateWebpImage", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Writes thumb_&lt;filename&gt; beside the original in portalHomeMap/CategoryID/GalleryID
        /// and returns the matching path under portalHomeDir, or "error" if anything in the try
        /// block throws. Unlike the viewer methods, it does not clamp ThumbWidth, ThumbHeight or
        /// the computed size. It also takes its JPEG quality from ImageCreation.quality, not from a
        /// parameter.
        /// </summary>
        public static string GenerateMainThumb(string portalHomeMap, string portalHomeDir, string filename, int CategoryID, int GalleryID, int ThumbWidth, int ThumbHeight)
        {
            // Both successful branches and the catch block overwrite this file-system path, so it
            // is never returned.
            string imgSrc = portalHomeMap + "/" + CategoryID.ToString() + "/" + GalleryID.ToString() + "/" + filename;
            try
            {
                System.Drawing.Bitmap MyBitmap;
                MyBitmap = new Bitmap(portalHomeMap + "/" + CategoryID.ToString() + "/" + GalleryID.ToString() + "/" + filename);

                // Only an image larger than the box in at least one dimension is redrawn; an image
                // that already fits is copied unchanged under the thumb_ name.
                if (MyBitmap.Width > ThumbWidth || MyBitmap.Height > ThumbHeight)
                {
                    //calculate aspect ratio
                    double wRatio = MyBitmap.Width / (double)ThumbWidth;
                    double hRatio = MyBitmap.Height / (double)ThumbHeight;
                    // The larger ratio decides the scale so that both sides fit. A 1600x1200 image
                    // into a 200x200 box gives ratios 8 and 6, so ratio 8 and a 200x150 thumbnail.
                    // The int cast truncates, so a side can come out one pixel short.
                    double ratio = Math.Max(wRatio, hRatio);
                    int nNewWidth = (int)(MyBitmap.Width / ratio);
                    int nNewHeight = (int)(MyBitmap.Height / ratio);

                    // copy image
                    System.Drawing.Image imgPhoto = System.Drawing.Image.FromFile(portalHomeMap + "/" + CategoryID.ToString() + "/" + GalleryID.ToString() + "/" + filename);

                    // create resized copy
                    System.Drawing.Bitmap bmPhotoNew = new System.Drawing.Bitmap(nNewWidth, nNewHeight);
                    System.Drawing.Graphics grPhoto = System.Drawing.Graphics.FromImage(bmPhotoNew);

                    grPhoto.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    grPhoto.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                    grPhoto.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;

                    System.Drawing.Rectangle to = new System.Drawing.Rectangle(0, 0, nNewWidth, nNewHeight);
                    // Drawing the whole source into the smaller destination rectangle is what
                    // performs the downscale.
                    grPhoto.DrawImage(imgPhoto, to, 0, 0, imgPhoto.Width, imgPhoto.Height, System.Drawing.GraphicsUnit.Pixel);
                    grPhoto.Dispose();

                    imgSrc = portalHomeDir + "/" + CategoryID.ToString() + "/" + GalleryID.ToString() + "/thumb_" + filename;

                    // The format follows the original name's extension, compared
                    // case-insensitively. A .png stays PNG, and every other extension is written
                    // as JPEG bytes under the original name.
                    if (filename.ToLower().EndsWith(".png"))
                    {
                        bmPhotoNew.Save(portalHomeMap + "/" + CategoryID.ToString() + "/" + GalleryID.ToString() + "/thumb_" + filename, System.Drawing.Imaging.ImageFormat.Png);
                    }
                    else
                    {

                        System.Drawing.Imaging.ImageCodecInfo myImageCodecInfo;
                        System.Drawing.Imaging.Encoder myEncoder;
                        System.Drawing.Imaging.EncoderParameter myEncoderParameter;
                        System.Drawing.Imaging.EncoderParameters myEncoderParameters;

                        // GetEncoderInfo looks the codec up by MIME type. The quality value placed
                        // in the single encoder parameter comes from ImageCreation.quality.
                        myImageCodecInfo = GetEncoderInfo("image/jpeg");

                        myEncoder = System.Drawing.Imaging.Encoder.Quality;
                        myEncoderParameters = new System.Drawing.Imaging.EncoderParameters(1);

                        myEncoderParameter = new System.Drawing.Imaging.EncoderParameter(myEncoder, ImageCreation.quality);
                        myEncoderParameters.Param[0] = myEncoderParameter;
                        bmPhotoNew.Save(portalHomeMap + "/" + CategoryID.ToString() + "/" + GalleryID.ToString() + "/thumb_" + filename, myImageCodecInfo, myEncoderParameters);
                    }


                    bmPhotoNew.Dispose();
                    imgPhoto.Dispose();
                }
                else
                {
                    string source_file = portalHomeMap + "/" + CategoryID.ToString() + "/" + GalleryID.ToString() + "/" + filename;
                    // The true argument lets this copy overwrite an existing thumbnail of the same
                    // name.
                    System.IO.File.Copy(source_file, portalHomeMap + "/" + CategoryID.ToString() + "/" + GalleryID.ToString() + "/thumb_" + filename, true);
                    imgSrc = portalHomeDir + "/" + CategoryID.ToString() + "/" + GalleryID.ToString() + "/thumb_" + filename;
                }

                // Disposing MyBitmap releases the lock GDI+ holds on a file opened through the
                // Bitmap constructor.
                MyBitmap.Dispose();
            }
            catch
            {
                // On any failure the source image itself is deleted, not just a partial thumbnail,
                // and "error" is reported. A caller seeing "error" has to treat the uploaded file
                // as gone.
                if (System.IO.File.Exists(portalHomeMap + "/" + CategoryID.ToString() + "/" + GalleryID.ToString() + "/" + filename))
                {
                    System.IO.File.Delete(portalHomeMap + "/" + CategoryID.ToString() + "/" + GalleryID.ToString() + "/" + filename);
                }
                imgSrc = "error";
            }
            return imgSrc;
        }

        /// <summary>
        /// Convenience overload. It uses "FFFFFF" (white) as the padding colour, old-style file names and a
        /// PictureId of 0.
        /// </summary>
        public static string GenerateViewerThumbSSTN(string portalHomeMap, string portalHomeDir, string URLfilename, int ModId, string DisplayType, int ThumbWidth, int ThumbHeight, bool AddWhiteSpace, int jpegquality, bool createWebp = false, int webpImageQuality = 95)
        {
            return GenerateViewerThumbSSTN(portalHomeMap, portalHomeDir, URLfilename, ModId, DisplayType, ThumbWidth, ThumbHeight, AddWhiteSpace, jpegquality, "FFFFFF", false, 0, createWebp, webpImageQuality);
        }

        /// <summary>
        /// Makes a viewer thumbnail under portalHomeMap/ModId/DisplayType and returns its file
        /// name. With AddWhiteSpace, the canvas is exactly ThumbWidth x ThumbHeight, filled with
        /// spaceColor, and the scaled image is centred on it; without it, the canvas is just the
        /// scaled size. With createWebp the picture is written as a .webp file instead of PNG or
        /// JPEG.
        /// </summary>
        public static string GenerateViewerThumbSSTN(string portalHomeMap, string portalHomeDir, string URLfilename, int ModId, string DisplayType, int ThumbWidth, int ThumbHeight, bool AddWhiteSpace, int jpegquality, string spaceColor, bool newThumbnails, int PictureId, bool createWebp = false, int webpImageQuality = 95)
        {
            // Clamping to at least 1 keeps the ratios below finite and the canvas sizes valid.
            if (ThumbWidth < 1) { ThumbWidth = 1; }
            if (ThumbHeight < 1) { ThumbHeight = 1; }

            // The name is the text after the last '/', so ".../photos/cat.jpg" becomes
            // "thumb_cat.jpg", and with newThumbnails and PictureId 42 it becomes
            // "42thumb_cat.jpg". With no '/', LastIndexOf gives -1 and the whole string is kept,
            // so a backslash path would end up inside the name.
            string newImgSrc = URLfilename.Substring(URLfilename.LastIndexOf('/') + 1);
            newImgSrc = "thumb_" + newImgSrc;
            if (newThumbnails) { newImgSrc = PictureId + newImgSrc; }
            string savePath = portalHomeMap + "/" + ModId.ToString() + "/" + DisplayType + "/";

            if (!Directory.Exists(savePath))
            {
                Directory.CreateDirectory(savePath);
            }

            System.Drawing.Bitmap MyBitmap;
            // MyBitmap only supplies the source dimensions; the pixels that get drawn come from
            // imgPhoto, which is loaded separately below.
            MyBitmap = new Bitmap(URLfilename);

            if (MyBitmap.Width > ThumbWidth || MyBitmap.Height > ThumbHeight)
            {
                // calculate aspect ratio
                double wRatio = MyBitmap.Width / (double)ThumbWidth;
                double hRatio = MyBitmap.Height / (double)ThumbHeight;
                double ratio = Math.Max(wRatio, hRatio);
                int nNewWidth = (int)(MyBitmap.Width / ratio);
                int nNewHeight = (int)(MyBitmap.Height / ratio);

                // Guards extreme aspect ratios. A 10000x10 image into a 100x100 box gives ratio
                // 100 and a height of 0, which is raised here to 1 so the Bitmap constructor gets
                // a valid size.
                if (nNewWidth < 1) { nNewWidth = 1; }
                if (nNewHeight < 1) { nNewHeight = 1; }

                // copy image
                System.Drawing.Image imgPhoto = System.Drawing.Image.FromFile(URLfilename);

                // create resized copy
                System.Drawing.Bitmap bmPhotoNew = AddWhiteSpace ? new System.Drawing.Bitmap(ThumbWidth, ThumbHeight) : new System.Drawing.Bitmap(nNewWidth, nNewHeight);

                System.Drawing.Graphics grPhoto = System.Drawing.Graphics.FromImage(bmPhotoNew);
                Rectangle to;

                if (AddWhiteSpace)
                {
                    // The fill covers the whole canvas before the photo is drawn over its centre,
                    // so the padding shows only around the scaled image.
                    to = new System.Drawing.Rectangle(0, 0, ThumbWidth, ThumbHeight);
                    // spaceColor is expected as hex digits without the leading '#', which is added
                    // here. A colour name such as "White" would arrive as "#White" and could not
                    // be parsed.
                    Color c = (Color)(new ColorConverter().ConvertFromString("#" + spaceColor));
                    Brush brs = new SolidBrush(c);
                    grPhoto.FillRectangle(brs, to);
                }

                grPhoto.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                grPhoto.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                grPhoto.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;


                // Although it is named from, this rectangle is the destination passed to
                // DrawImage. With padding it is centred by integer halving: a 200x150 image on a
                // 200x200 canvas sits at (0, 25), and an odd gap of 3 pixels puts 1 before and 2
                // after.
                Rectangle from = AddWhiteSpace ? new System.Drawing.Rectangle((ThumbWidth - nNewWidth) / 2, (ThumbHeight - nNewHeight) / 2, nNewWidth, nNewHeight)
                    : new System.Drawing.Rectangle(0, 0, nNewWidth, nNewHeight);

                grPhoto.DrawImage(imgPhoto, from, 0, 0, imgPhoto.Width, imgPhoto.Height, System.Drawing.GraphicsUnit.Pixel);
                grPhoto.Dispose();

                // WebP is checked before the extension, so a .png source with createWebp becomes a
                // .webp file. It is encoded through the JPEG-stream route in
                // CreateWebPImagefromBitmap, so padding and transparency are flattened.
                if (createWebp)
                {
                    // For example, newImgSrc "thumb_cat.jpg" is saved as thumb_cat.webp.
                    string saveFilenameStr = savePath + "/" + Path.GetFileNameWithoutExtension(newImgSrc) + ".webp";
                    CreateWebPImagefromBitmap(bmPhotoNew, saveFilenameStr, webpImageQuality);
                }
                else if (newImgSrc.ToLower().EndsWith(".png"))
                {
                    bmPhotoNew.Save(savePath + "/" + newImgSrc, System.Drawing.Imaging.ImageFormat.Png);
                }
                else
                {
                    System.Drawing.Imaging.ImageCodecInfo myImageCodecInfo;
                    System.Drawing.Imaging.Encoder myEncoder;
                    System.Drawing.Imaging.EncoderParameter myEncoderParameter;
                    System.Drawing.Imaging.EncoderParameters myEncoderParameters;

                    // Get an ImageCodecInfo object that represents the JPEG codec.
                    myImageCodecInfo = GetEncoderInfo("image/jpeg");

                    // Create an Encoder object based on the GUID

                    // for the Quality parameter category.
                    myEncoder = System.Drawing.Imaging.Encoder.Quality;

                    // Create an EncoderParameters object.
                    // An EncoderParameters object has an array of EncoderParameter
                    // objects. In this case, there is only one

                    // EncoderParameter object in the array.
                    myEncoderParameters = new System.Drawing.Imaging.EncoderParameters(1);

                    // Save the bitmap as a JPEG file with quality level jpegquality.                           
                    myEncoderParameter = new System.Drawing.Imaging.EncoderParameter(myEncoder, jpegquality);
                    myEncoderParameters.Param[0] = myEncoderParameter;
                    bmPhotoNew.Save(savePath + "/" + newImgSrc, myImageCodecInfo, myEncoderParameters);
                }

                bmPhotoNew.Dispose();
                imgPhoto.Dispose();
            }
            else
            {
                // An image that already fits is neither padded nor redrawn, even with
                // AddWhiteSpace, so such a thumbnail keeps its own size rather than ThumbWidth x
                // ThumbHeight.
                if (createWebp)
                {
                    string imgFN = savePath + "/" + Path.GetFileNameWithoutExtension(newImgSrc) + ".webp";                    
                    // Converting from the file directly skips the JPEG memory-stream step that
                    // drawn bitmaps go through.
                    CreateWebPImage(URLfilename, imgFN, webpImageQuality);
                }
                else
                {
                    string source_file = URLfilename;
                    // Overwrites an existing thumbnail of the same name.
                    System.IO.File.Copy(source_file, savePath + "/" + newImgSrc, true);
                }
            }
            MyBitmap.Dispose();

            // The returned name is the pre-WebP name, so when createWebp is set it does not match
            // the file written to disk.
            return newImgSrc;
        }

        /// <summary>
        /// Works like the viewer thumbnail but without padding or WebP. The file is saved as FNPref
        /// followed by thumb_&lt;name&gt;, yet the returned string leaves FNPref out. For example,
        /// FNPref "r7_" with ".../cat.jpg" writes r7_thumb_cat.jpg and returns thumb_cat.jpg, so
        /// the caller has to add the prefix back to locate the file.
        /// </summary>
        public static string GenerateViewerThumbSSTNRandom(string portalHomeMap, string portalHomeDir, string URLfilename, int ModId, string DisplayType, int ThumbWidth, int ThumbHeight, string FNPref, int jpegQuality)
        {
            if (ThumbWidth < 1) { ThumbWidth = 1; }
            if (ThumbHeight < 1) { ThumbHeight = 1; }

            string origNewImgSrc = URLfilename.Substring(URLfilename.LastIndexOf('/') + 1);
            string returnedstr = "thumb_" + origNewImgSrc;
            string newImgSrc = FNPref + "thumb_" + origNewImgSrc;
            string savePath = portalHomeMap + "/" + ModId.ToString() + "/" + DisplayType + "/";

            if (!Directory.Exists(savePath))
            {
                Directory.CreateDirectory(savePath);
            }

            System.Drawing.Bitmap MyBitmap;
            MyBitmap = new Bitmap(URLfilename);

            // Uses the same fit-inside scaling as GenerateViewerThumbSSTN, including the one-pixel
            // floor on each side.
            if (MyBitmap.Width > ThumbWidth || MyBitmap.Height > ThumbHeight)
            {
                // calculate aspect ratio
                double wRatio = MyBitmap.Width / (double)ThumbWidth;
                double hRatio = MyBitmap.Height / (double)ThumbHeight;
                double ratio = Math.Max(wRatio, hRatio);
                int nNewWidth = (int)(MyBitmap.Width / ratio);
                int nNewHeight = (int)(MyBitmap.Height / ratio);

                if (nNewWidth < 1) { nNewWidth = 1; }
                if (nNewHeight < 1) { nNewHeight = 1; }

                // copy image
                System.Drawing.Image imgPhoto = System.Drawing.Image.FromFile(URLfilename);

                // create resized copy
                System.Drawing.Bitmap bmPhotoNew = new System.Drawing.Bitmap(nNewWidth, nNewHeight);

                System.Drawing.Graphics grPhoto = System.Drawing.Graphics.FromImage(bmPhotoNew);

                grPhoto.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                grPhoto.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                grPhoto.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;

                Rectangle to = new System.Drawing.Rectangle(0, 0, nNewWidth, nNewHeight);
                grPhoto.DrawImage(imgPhoto, to, 0, 0, imgPhoto.Width, imgPhoto.Height, System.Drawing.GraphicsUnit.Pixel);
                grPhoto.Dispose();

                // The format is chosen from the prefixed name, which keeps the source's extension.
                if (newImgSrc.ToLower().EndsWith(".png"))
                {
                    bmPhotoNew.Save(savePath + "/" + newImgSrc, System.Drawing.Imaging.ImageFormat.Png);
                }
                else
                {

                    System.Drawing.Imaging.ImageCodecInfo myImageCodecInfo;
                    System.Drawing.Imaging.Encoder myEncoder;
                    System.Drawing.Imaging.EncoderParameter myEncoderParameter;
                    System.Drawing.Imaging.EncoderParameters myEncoderParameters;

                    // Get an ImageCodecInfo object that represents the JPEG codec.
                    myImageCodecInfo = GetEncoderInfo("image/jpeg");

                    // Create an Encoder object based on the GUID

                    // for the Quality parameter category.
                    myEncoder = System.Drawing.Imaging.Encoder.Quality;

                    // Create an EncoderParameters object.
                    // An EncoderParameters object has an array of EncoderParameter
                    // objects. In this case, there is only one

                    // EncoderParameter object in the array.
                    myEncoderParameters = new System.Drawing.Imaging.EncoderParameters(1);

                    // Save the bitmap as a JPEG file with quality level jpegquality.                           
                    myEncoderParameter = new System.Drawing.Imaging.EncoderParameter(myEncoder, jpegQuality);
                    myEncoderParameters.Param[0] = myEncoderParameter;
                    bmPhotoNew.Save(savePath + "/" + newImgSrc, myImageCodecInfo, myEncoderParameters);
                }
                bmPhotoNew.Dispose();
                imgPhoto.Dispose();
            }
            else
            {
                string source_file = URLfilename;
                // An image that already fits is copied byte for byte under the prefixed name,
                // overwriting any earlier copy.
                System.IO.File.Copy(source_file, savePath + "/" + newImgSrc, true);
            }

            MyBitmap.Dispose();

            // This is the unprefixed name, unlike the path written above.
            return returnedstr;
        }

        /// <summary>
        /// Produces a downscaled copy next to the original, with "_resized" inserted before the
        /// extension, and returns its path under portalHomeDir. When the image already fits, it
        /// writes nothing and returns "none". Nothing here catches exceptions, so load and save
        /// failures reach the caller. It uses HighQualityBicubic interpolation and takes its JPEG
        /// quality from ImageCreation.quality.
        /// </summary>
        public static string ResizeMainImage(string portalHomeMap, string portalHomeDir, string filename,
            int CategoryID, int GalleryID, int ThumbWidth, int ThumbHeight)
        {
            if (ThumbWidth < 1) { ThumbWidth = 1; }
            if (ThumbHeight < 1) { ThumbHeight = 1; }

            // Both branches overwrite this file-system path, so it is never returned.
            string imgSrc = portalHomeMap + "/" + CategoryID.ToString() + "/" + GalleryID.ToString() + "/" + filename;
            System.Drawing.Bitmap MyBitmap;
            MyBitmap = new Bitmap(portalHomeMap + "/" + CategoryID.ToString() + "/" + GalleryID.ToString() + "/" + filename);

            if (MyBitmap.Width > ThumbWidth || MyBitmap.Height > ThumbHeight)
            {
                //calculate aspect ratio
                double wRatio = MyBitmap.Width / (double)ThumbWidth;
                double hRatio = MyBitmap.Height / (double)ThumbHeight;
                double ratio = Math.Max(wRatio, hRatio);
                int nNewWidth = (int)(MyBitmap.Width / ratio);
                int nNewHeight = (int)(MyBitmap.Height / ratio);

                // copy image
                System.Drawing.Image imgPhoto = System.Drawing.Image.FromFile(portalHomeMap + "/" + CategoryID.ToString() + "/" + GalleryID.ToString() + "/" + filename);

                // create resized copy
                System.Drawing.Bitmap bmPhotoNew = new System.Drawing.Bitmap(nNewWidth, nNewHeight);
                System.Drawing.Graphics grPhoto = System.Drawing.Graphics.FromImage(bmPhotoNew);

                grPhoto.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                grPhoto.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                grPhoto.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

                System.Drawing.Rectangle to = new System.Drawing.Rectangle(0, 0, nNewWidth, nNewHeight);
                grPhoto.DrawImage(imgPhoto, to, 0, 0, imgPhoto.Width, imgPhoto.Height, System.Drawing.GraphicsUnit.Pixel);
                grPhoto.Dispose();

                // filename must contain a '.'; otherwise LastIndexOf returns -1 and string.Insert
                // throws ArgumentOutOfRangeException. Only the last dot counts, so cat.jpg becomes
                // cat_resized.jpg and my.photo.jpg becomes my.photo_resized.jpg.
                imgSrc = portalHomeDir + "/" + CategoryID.ToString() + "/" + GalleryID.ToString() + "/" + filename.Insert(filename.LastIndexOf('.'), "_resized");


                // As in the other methods, .png (in any case) is saved as PNG and every other
                // extension as JPEG bytes.
                if (filename.ToLower().EndsWith(".png"))
                {
                    bmPhotoNew.Save(portalHomeMap + "/" + CategoryID.ToString() + "/" + GalleryID.ToString() + "/" + filename.Insert(filename.LastIndexOf('.'), "_resized"), System.Drawing.Imaging.ImageFormat.Png);
                }
                else
                {

                    System.Drawing.Imaging.ImageCodecInfo myImageCodecInfo;
                    System.Drawing.Imaging.Encoder myEncoder;
                    System.Drawing.Imaging.EncoderParameter myEncoderParameter;
                    System.Drawing.Imaging.EncoderParameters myEncoderParameters;

                    // Get an ImageCodecInfo object that represents the JPEG codec.
                    myImageCodecInfo = GetEncoderInfo("image/jpeg");

                    // Create an Encoder object based on the GUID

                    // for the Quality parameter category.
                    myEncoder = System.Drawing.Imaging.Encoder.Quality;

                    // Create an EncoderParameters object.
                    // An EncoderParameters object has an array of EncoderParameter
                    // objects. In this case, there is only one

                    // EncoderParameter object in the array.
                    myEncoderParameters = new System.Drawing.Imaging.EncoderParameters(1);

                    // Save the bitmap as a JPEG file with quality level quality.                           
                    myEncoderParameter = new System.Drawing.Imaging.EncoderParameter(myEncoder, ImageCreation.quality);
                    myEncoderParameters.Param[0] = myEncoderParameter;
                    bmPhotoNew.Save(portalHomeMap + "/" + CategoryID.ToString() + "/" + GalleryID.ToString() + "/" + filename.Insert(filename.LastIndexOf('.'), "_resized"), myImageCodecInfo, myEncoderParameters);
                }
                bmPhotoNew.Dispose();
                imgPhoto.Dispose();
            }
            else
            {
                // The "none" marker signals that no resized copy was written for this image.
                imgSrc = "none";
            }
            MyBitmap.Dispose();
            return imgSrc;
        }

        /// <summary>
        /// Follows the same flow as GenerateViewerThumbSSTN but without padding. The output name is
        /// filenameprefix plus the last path segment of URLfilename; it is saved under
        /// portalHomeMap/ModId/DisplayType, and that name is returned. With createWebp a .webp file
        /// is written, while the returned name keeps the original extension.
        /// </summary>
        public static string GenerateViewerThumb(string portalHomeMap, string portalHomeDir, string URLfilename, int ModId, string DisplayType, int ThumbWidth, int ThumbHeight, string filenameprefix, int jpegQuality, bool createWebp = false, int webpImageQuality = 95)
        {
            if (ThumbWidth < 1) { ThumbWidth = 1; }
            if (ThumbHeight < 1) { ThumbHeight = 1; }

            string newImgSrc = URLfilename.Substring(URLfilename.LastIndexOf('/') + 1);
            
            // For example, prefix "sm_" with ".../cat.png" gives "sm_cat.png", which is saved as
            // PNG, or as sm_cat.webp with createWebp. An empty prefix keeps the source file name
            // unchanged.
            newImgSrc = filenameprefix + newImgSrc;

            string savePath = portalHomeMap + "/" + ModId.ToString() + "/" + DisplayType + "/";

            if (!Directory.Exists(savePath))
            {
                Directory.CreateDirectory(savePath);
            }

            System.Drawing.Bitmap MyBitmap;
            MyBitmap = new Bitmap(URLfilename);

            // Only an image larger than the box in at least one dimension is redrawn; smaller ones
            // are copied or converted as they are.
            if (MyBitmap.Width > ThumbWidth || MyBitmap.Height > ThumbHeight)
            {
                // calculate aspect ratio
                double wRatio = MyBitmap.Width / (double)ThumbWidth;
                double hRatio = MyBitmap.Height / (double)ThumbHeight;
                double ratio = Math.Max(wRatio, hRatio);
                int nNewWidth = (int)(MyBitmap.Width / ratio);
                int nNewHeight = (int)(MyBitmap.Height / ratio);

                if (nNewWidth < 1) { nNewWidth = 1; }
                if (nNewHeight < 1) { nNewHeight = 1; }

                // copy image
                System.Drawing.Image imgPhoto = System.Drawing.Image.FromFile(URLfilename);

                // create resized copy
                System.Drawing.Bitmap bmPhotoNew = new System.Drawing.Bitmap(nNewWidth, nNewHeight);

                System.Drawing.Graphics grPhoto = System.Drawing.Graphics.FromImage(bmPhotoNew);

                grPhoto.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                grPhoto.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                grPhoto.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;


                Rectangle to = new System.Drawing.Rectangle(0, 0, nNewWidth, nNewHeight);

                grPhoto.DrawImage(imgPhoto, to, 0, 0, imgPhoto.Width, imgPhoto.Height, System.Drawing.GraphicsUnit.Pixel);
                grPhoto.Dispose();

                // WebP is checked before the PNG test, so createWebp wins for every source format.
                if (createWebp)
                {
                    string saveFilenameStr = savePath + "/" + Path.GetFileNameWithoutExtension(newImgSrc) + ".webp";
                    CreateWebPImagefromBitmap(bmPhotoNew, saveFilenameStr, webpImageQuality);                    
                }                
                else if (newImgSrc.ToLower().EndsWith(".png"))
                {
                    bmPhotoNew.Save(savePath + "/" + newImgSrc, System.Drawing.Imaging.ImageFormat.Png);
                }
                else
                {

                    System.Drawing.Imaging.ImageCodecInfo myImageCodecInfo;
                    System.Drawing.Imaging.Encoder myEncoder;
                    System.Drawing.Imaging.EncoderParameter myEncoderParameter;
                    System.Drawing.Imaging.EncoderParameters myEncoderParameters;

                    // Get an ImageCodecInfo object that represents the JPEG codec.
                    myImageCodecInfo = GetEncoderInfo("image/jpeg");

                    // Create an Encoder object based on the GUID

                    // for the Quality parameter category.
                    myEncoder = System.Drawing.Imaging.Encoder.Quality;

                    // Create an EncoderParameters object.
                    // An EncoderParameters object has an array of EncoderParameter
                    // objects. In this case, there is only one

                    // EncoderParameter object in the array.
                    myEncoderParameters = new System.Drawing.Imaging.EncoderParameters(1);

                    // Save the bitmap as a JPEG file with quality level jpegQuality.                           
                    myEncoderParameter = new System.Drawing.Imaging.EncoderParameter(myEncoder, jpegQuality);
                    myEncoderParameters.Param[0] = myEncoderParameter;
                    bmPhotoNew.Save(savePath + "/" + newImgSrc, myImageCodecInfo, myEncoderParameters);
                }


                bmPhotoNew.Dispose();
                imgPhoto.Dispose();
            }
            else
            {
                // An image that already fits is converted straight from file when WebP is wanted
                // and copied unchanged otherwise.
                if (createWebp)
                {
                    string imgFN = savePath + "/" + Path.GetFileNameWithoutExtension(newImgSrc) + ".webp";
                    CreateWebPImage(URLfilename, imgFN, webpImageQuality);                    
                }
                else
                {
                    string source_file = URLfilename;
                    // Overwrites an existing file of the same name in the target folder.
                    System.IO.File.Copy(source_file, savePath + "/" + newImgSrc, true);
                }
            }

            // Disposing MyBitmap releases the GDI+ lock on URLfilename.
            MyBitmap.Dispose();

            return newImgSrc;
        }


    }
}
