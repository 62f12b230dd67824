/*
 * Produces cached resized copies of a source image and returns the name of the file written. There
 * are three sizing rules: fit inside a box, fill a box and crop, or fix only the width. Each
 * method clamps the requested size, builds the folder portalHomeMap +
 * "cached/{PictureID}/{folderResizeName}" and loads the source. It then either redraws the image
 * at a new size or, when the source is already small enough, copies or re-encodes it unchanged.
 * Output names follow base_W_H plus either ".webp" or the source extension, so callers can rebuild
 * the cached path from the returned name and the same folder arguments.
 */
using System;
using System.Linq;

using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using FileInfo = System.IO.FileInfo;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Users;
using DotNetNuke.Common;


namespace LanraVex.Modules.LanraVexGallery
{
    public partial class ImageCreation
    {
        /// <summary>
        /// Fits the image inside ThumbWidth x ThumbHeight without cropping or distortion, and only
        /// ever shrinks. Unlike the other two methods it has no outer try/catch, so a load, draw or
        /// save failure propagates to the caller.
        /// </summary>
        public static string GravityGenerateProportionalThumb(int PictureID, string portalHomeMap,string URLfilename, int ThumbWidth, int ThumbHeight, string folderResizeName, bool supportsWebp = false, int webpImageQuality = 95)
        {
            // Clamping both sizes to at least 1 keeps the ratio divisions below from dividing by
            // zero and keeps the name suffix positive.
            if (ThumbWidth < 1)
            {
                ThumbWidth = 1;
            }
            if (ThumbHeight < 1)
            {
                ThumbHeight = 1;
            }
            // When there is no "/", LastIndexOf returns -1, so the +1 makes Substring start at 0
            // and the whole string is kept as the name.
            string filename = URLfilename.Substring(URLfilename.LastIndexOf("/") + 1);
            string filenameBase = Path.GetFileNameWithoutExtension(filename);
            // Each picture gets its own subfolder per size preset, so different presets of the
            // same picture never overwrite each other.
            string destinationpath = portalHomeMap + "cached/" + PictureID.ToString() + "/" + folderResizeName;
            if (!Directory.Exists(destinationpath))
            {
                Directory.CreateDirectory(destinationpath);
            }
            // The Bitmap is only used here to read the source dimensions for the size decision;
            // the actual drawing uses a separate Image loaded from the same file.
            Bitmap bmp1 = new Bitmap(URLfilename);
            // Resizing happens when either side is too large; otherwise the else branch passes the
            // source through at its own size.
            if (bmp1.Width > ThumbWidth || bmp1.Height > ThumbHeight)
            {

                // The larger of the two ratios makes the limiting side land exactly on its bound.
                // For 4000x3000 into 400x400, the ratios are 10 and 7.5, so 10 is used and the
                // result is 400x300.
                double ratio = (double)bmp1.Width / ThumbWidth;
                double ratioH = (double)bmp1.Height / ThumbHeight;
                // ...And use the larger of the two...
                double ratiotouse = Math.Max(ratio, ratioH);
                // Use ratioToUse to figure out what size the new, proportionally correct dimensions should be
                int newWidth = (int)(bmp1.Width / ratiotouse);
                int newHeight = (int)(bmp1.Height / ratiotouse);

                // A very thin source, such as 4000x2 scaled by 10, truncates to a height of 0, and
                // a zero-sized Bitmap cannot be created, so both sides are forced to at least 1.
                if (newWidth < 1)
                {
                    newWidth = 1;
                }
                if (newHeight < 1)
                {
                    newHeight = 1;
                }

                System.Drawing.Image oldimage = System.Drawing.Image.FromFile(URLfilename);
                Bitmap bmPhoto = new Bitmap(newWidth, newHeight);
                Graphics grPhoto = Graphics.FromImage(bmPhoto);
                grPhoto.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                grPhoto.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                grPhoto.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                Rectangle to = new Rectangle(0, 0, newWidth, newHeight);
                // Drawing the full source rectangle into the target rectangle does the scaling in
                // one step with the high-quality settings set just above.
                grPhoto.DrawImage(oldimage, to, 0, 0, oldimage.Width, oldimage.Height, GraphicsUnit.Pixel);
                grPhoto.Dispose();
                // With WebP the extension is replaced by ".webp" and encoding is handed to
                // CreateWebPImage with the in-memory bitmap; otherwise the encoder is chosen from
                // the source extension.
                if (supportsWebp)
                {
                    filename = filenameBase + "_" + ThumbWidth.ToString() + "_" + ThumbHeight.ToString() + ".webp";
                    string absoluteDestinationFile = destinationpath + "/" + filename;
                    CreateWebPImage(bmPhoto, absoluteDestinationFile, webpImageQuality);
                }
                else
                {
                    // The extension is lowercased, so ".JPG" and ".jpg" take the same case; the
                    // saved name keeps the source extension in its original case.
                    switch (Path.GetExtension(filename).ToLower())
                    {
                        case ".jpg":
                        case ".jpeg":
                            // JPEG output uses the encoder found by MIME type, with the shared
                            // quality value as its Quality parameter; the other known formats save
                            // with default settings.
                            System.Drawing.Imaging.ImageCodecInfo ici = getEncoderInfo("image/jpeg");
                            System.Drawing.Imaging.EncoderParameters ep = new System.Drawing.Imaging.EncoderParameters(1);
                            ep.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                            filename = filenameBase + "_" + ThumbWidth.ToString() + "_" + ThumbHeight.ToString() + Path.GetExtension(filename);


                            bmPhoto.Save(destinationpath + "/" + filename, ici, ep);
                            break;
                        case ".gif":
                            filename = filenameBase + "_" + ThumbWidth.ToString() + "_" + ThumbHeight.ToString() + Path.GetExtension(filename);
                            bmPhoto.Save(destinationpath + "/" + filename, System.Drawing.Imaging.ImageFormat.Gif);
                            break;
                        case ".bmp":
                            filename = filenameBase + "_" + ThumbWidth.ToString() + "_" + ThumbHeight.ToString() + Path.GetExtension(filename);
                            bmPhoto.Save(destinationpath + "/" + filename, System.Drawing.Imaging.ImageFormat.Bmp);
                            break;
                        case ".png":
                            filename = filenameBase + "_" + ThumbWidth.ToString() + "_" + ThumbHeight.ToString() + Path.GetExtension(filename);
                            bmPhoto.Save(destinationpath + "/" + filename, System.Drawing.Imaging.ImageFormat.Png);
                            break;
                        // Unknown extensions still get JPEG-encoded bytes, but the name keeps the
                        // original extension. Any save error is swallowed, and filename has
                        // already been renamed by then, so the returned name may point to a file
                        // that was not written.
                        default:
                            //
                            // Other formats try default to Jpeg image
                            //
                            try
                            {
                                ici = getEncoderInfo("image/jpeg");
                                ep = new System.Drawing.Imaging.EncoderParameters(1);
                                ep.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                filename = filenameBase + "_" + ThumbWidth.ToString() + "_" + ThumbHeight.ToString() + Path.GetExtension(filename);
                                bmPhoto.Save(destinationpath + "/" + filename, ici, ep);

                            }
                            catch
                            {

                            }
                            break;


                    }
                }
                    
                //
                // Clear handle to JPG. Needed to write same directory.
                //

                bmPhoto.Dispose();


                oldimage.Dispose();

            }

            else
            {
                // The source is no larger than the target, so no scaling is done.
                if (supportsWebp)
                {
                    // The Bitmap is disposed before CreateWebPImage reopens the source by path, so
                    // the open Bitmap no longer holds the file.
                    bmp1.Dispose();
                    filename = filenameBase + "_" + ThumbWidth.ToString() + "_" + ThumbHeight.ToString() + ".webp";

                    CreateWebPImage(URLfilename, destinationpath + "/" + filename, webpImageQuality);
                }
                else
                {
                    // Copying gives the untouched source bytes the same base_W_H naming as a
                    // resized output, so callers look it up the same way; overwrite is true, so a
                    // repeated call replaces the earlier cached file.
                    filename = filenameBase + "_" + ThumbWidth.ToString() + "_" + ThumbHeight.ToString() + Path.GetExtension(filename);
                    
                    File.Copy(URLfilename, destinationpath + "/" + filename,true);

                }
                
            }
            // This second Dispose also covers the resize path, where bmp1 stayed open throughout.
            // In the WebP pass-through path it was already disposed.
            bmp1.Dispose();
            return filename;
        }

        /// <summary>
        /// Fills the whole ThumbWidth x ThumbHeight box by scaling the source until the box is
        /// covered, then trimming the overhang with CropImage. All work sits inside a try whose
        /// catch discards every exception, so failures only show up as a missing output file.
        /// </summary>
        public static string GravityGenerateCroppedThumb(int PictureID, string portalHomeMap, string URLfilename, int ThumbWidth, int ThumbHeight, string folderResizeName, bool supportsWebp = false, int webpImageQuality = 95)
        {
            if (ThumbWidth < 1)
            {
                ThumbWidth = 1;
            }
            if (ThumbHeight < 1)
            {
                ThumbHeight = 1;
            }
            // filename is set before the try, so even if everything inside fails, the method still
            // returns at least the source file name.
            string filename = URLfilename.Substring(URLfilename.LastIndexOf("/") + 1);
            try
            {

                string filenameBase = Path.GetFileNameWithoutExtension(filename);
                string destinationpath = portalHomeMap + "cached/" + PictureID.ToString() + "/" + folderResizeName;
                if (!Directory.Exists(destinationpath))
                {
                    Directory.CreateDirectory(destinationpath);
                }
                Bitmap bmp1 = new Bitmap(URLfilename);

                // Decimal ratios compare the shapes of the source and the box. A taller-than-box
                // source has the smaller width/height ratio.
                decimal aspectRatioOriginal = (decimal)bmp1.Width / bmp1.Height;
                decimal aspectRatioThumb = (decimal)ThumbWidth / ThumbHeight;
                decimal ratio = 0;
                // Only a source larger than the box on some side is redrawn; a source that fits on
                // both sides is passed through at its own size, so no crop happens.
                if (bmp1.Width > ThumbWidth || bmp1.Height > ThumbHeight)
                {

                    int newWidth, newHeight;



                    // A source narrower in shape than the box is scaled to match the box width, so
                    // the height overshoots and is cropped. For 3000x4000 into 400x400, the ratio
                    // is 7.5, giving 400x533.
                    if (aspectRatioOriginal < aspectRatioThumb)
                    {
                        ratio = (decimal)bmp1.Width / ThumbWidth;
                        newWidth = (int)((decimal)bmp1.Width / ratio);
                        newHeight = (int)((decimal)bmp1.Height / ratio);
                    }
                    else
                    {
                        // A source wider in shape than the box (or the same shape) is scaled to
                        // match the box height. For 4000x3000 into 400x400, the ratio is 7.5,
                        // giving 533x400.
                        ratio = (decimal)bmp1.Height / ThumbHeight;
                        newWidth = (int)((decimal)bmp1.Width / ratio);
                        newHeight = (int)((decimal)bmp1.Height / ratio);
                    }

                    // Casting the decimal quotient to int truncates, so a value like 399.9999
                    // becomes 399. A side one pixel short of the box is snapped up to the box size
                    // so the crop still gets a full-size image.
                    if (newWidth + 1 == ThumbWidth)
                    {
                        newWidth = ThumbWidth;
                    }

                    if (newHeight + 1 == ThumbHeight)
                    {
                        newHeight = ThumbHeight;
                    }

                    Bitmap bmPhoto;
                    System.Drawing.Image oldimage;
                    ImageAttributes imageAttr;
                    Graphics grPhoto;


                    // If a side still falls short of the box after that correction, the source is
                    // redrawn at its own pixel size instead of the computed one, then cropped.
                    if (newWidth < ThumbWidth || newHeight < ThumbHeight)
                    {
                        oldimage = System.Drawing.Image.FromFile(URLfilename);
                        // The drawing surface matches the source dimensions, so this branch copies
                        // at original scale rather than shrinking.
                        bmPhoto = new Bitmap(bmp1.Width, bmp1.Height);
                        imageAttr = new ImageAttributes();
                        imageAttr.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);


                        grPhoto = Graphics.FromImage(bmPhoto);
                        grPhoto.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                        grPhoto.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                        grPhoto.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        grPhoto.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                        Rectangle to2 = new Rectangle(0, 0, bmp1.Width, bmp1.Height);
                        grPhoto.DrawImage(oldimage, to2, 0, 0, oldimage.Width, oldimage.Height, GraphicsUnit.Pixel);
                        // CropImage receives the origin and the box size as two points, and the
                        // cropped bitmap takes the place of the full-size drawing.
                        bmPhoto = CropImage(bmPhoto, new Point(0, 0), new Point(ThumbWidth, ThumbHeight));
                    }
                    else
                    {
                        oldimage = System.Drawing.Image.FromFile(URLfilename);
                        bmPhoto = new Bitmap(newWidth, newHeight);
                        imageAttr = new ImageAttributes();
                        imageAttr.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);


                        grPhoto = Graphics.FromImage(bmPhoto);
                        grPhoto.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                        grPhoto.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                        grPhoto.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        grPhoto.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                        Rectangle to2 = new Rectangle(0, 0, newWidth, newHeight);
                        grPhoto.DrawImage(oldimage, to2, 0, 0, oldimage.Width, oldimage.Height, GraphicsUnit.Pixel);
                        // The drawing here is newWidth x newHeight, with one side equal to the box
                        // and the other at least as large, so the crop only removes the overhang.
                        bmPhoto = CropImage(bmPhoto, new Point(0, 0), new Point(ThumbWidth, ThumbHeight));
                    }

                    // Saving follows the same extension rules as the proportional method; the name
                    // suffix always uses the requested box size.
                    if (supportsWebp)
                    {
                        filename = filenameBase + "_" + ThumbWidth.ToString() + "_" + ThumbHeight.ToString() + ".webp";
                        string absoluteDestinationFile = destinationpath + "/" + filename;
                        CreateWebPImage(bmPhoto, absoluteDestinationFile, webpImageQuality);
                    }
                    else
                    {
                        switch (Path.GetExtension(filename).ToLower())
                        {
                            case ".jpg":
                            case ".jpeg":
                                System.Drawing.Imaging.ImageCodecInfo ici = getEncoderInfo("image/jpeg");
                                System.Drawing.Imaging.EncoderParameters ep = new System.Drawing.Imaging.EncoderParameters(1);
                                ep.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                filename = filenameBase + "_" + ThumbWidth.ToString() + "_" + ThumbHeight.ToString() + Path.GetExtension(filename);


                                bmPhoto.Save(destinationpath + "/" + filename, ici, ep);
                                break;
                            case ".gif":
                                filename = filenameBase + "_" + ThumbWidth.ToString() + "_" + ThumbHeight.ToString() + Path.GetExtension(filename);
                                bmPhoto.Save(destinationpath + "/" + filename, System.Drawing.Imaging.ImageFormat.Gif);
                                break;
                            case ".bmp":
                                filename = filenameBase + "_" + ThumbWidth.ToString() + "_" + ThumbHeight.ToString() + Path.GetExtension(filename);
                                bmPhoto.Save(destinationpath + "/" + filename, System.Drawing.Imaging.ImageFormat.Bmp);
                                break;
                            case ".png":
                                filename = filenameBase + "_" + ThumbWidth.ToString() + "_" + ThumbHeight.ToString() + Path.GetExtension(filename);
                                bmPhoto.Save(destinationpath + "/" + filename, System.Drawing.Imaging.ImageFormat.Png);
                                break;
                            default:
                                //
                                // Other formats try default to Jpeg image
                                //
                                try
                                {
                                    ici = getEncoderInfo("image/jpeg");
                                    ep = new System.Drawing.Imaging.EncoderParameters(1);
                                    ep.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                    filename = filenameBase + "_" + ThumbWidth.ToString() + "_" + ThumbHeight.ToString() + Path.GetExtension(filename);
                                    bmPhoto.Save(destinationpath + "/" + filename, ici, ep);
                                }
                                catch
                                {

                                }
                                break;
                        }
                    }
                        
                    //
                    // Clear handle to JPG. Needed to write same directory.
                    //
                    imageAttr.Dispose();
                    // The Graphics is disposed only after saving and after the image it drew into,
                    // which is the reverse of the order used in the proportional method.
                    bmPhoto.Dispose();


                    oldimage.Dispose();
                    grPhoto.Dispose();

                }
                // image is lower resolution than proportinal thumbnail size required
                else 
                {
                    // Nothing is cropped here, so the cached file keeps the source size even
                    // though its name carries the box size.
                    if (supportsWebp)
                    {
                        // The source Bitmap is released before CreateWebPImage reads the same file
                        // by path.
                        bmp1.Dispose();
                        filename = filenameBase + "_" + ThumbWidth.ToString() + "_" + ThumbHeight.ToString() + ".webp";

                        CreateWebPImage(URLfilename, destinationpath + "/" + filename, webpImageQuality);
                    }
                    else
                    {
                        filename = filenameBase + "_" + ThumbWidth.ToString() + "_" + ThumbHeight.ToString() + Path.GetExtension(filename);

                        File.Copy(URLfilename, destinationpath + "/" + filename, true);

                    }
                    
                }
                // In the WebP pass-through branch, bmp1 was already disposed above, so this is a
                // second Dispose on the same bitmap.
                bmp1.Dispose();
            }
            catch (Exception)
            {

            }
            // After a swallowed error, this is whatever name was last assigned: the source name,
            // or the renamed output if the failure came after renaming.
            return filename;
        }


        /// <summary>
        /// Scales only by width. Any source wider than ThumbWidth becomes exactly ThumbWidth wide
        /// with height in proportion, and no height limit is applied. ThumbHeight is used only in
        /// the output name.
        /// </summary>
        public static string GravityGenerateProportionalThumbFixedWidth(int PictureID, string portalHomeMap,string URLfilename, int ThumbWidth, int ThumbHeight, string folderResizeName, bool supportsWebp = false, int webpImageQuality = 95)
        {
            if (ThumbWidth < 1)
            {
                ThumbWidth = 1;
            }
            if (ThumbHeight < 1)
            {
                ThumbHeight = 1;
            }
            // The name and folder are prepared outside the try, so a failure creating the
            // directory propagates, while a failure loading or saving the image is logged instead.
            string filename = URLfilename.Substring(URLfilename.LastIndexOf("/") + 1);
            string filenameBase = Path.GetFileNameWithoutExtension(filename);
            string destinationpath = portalHomeMap + "cached/" + PictureID.ToString() + "/" + folderResizeName;
            if (!Directory.Exists(destinationpath))
            {
                Directory.CreateDirectory(destinationpath);
            }

            try
            {
                Bitmap bmp1 = new Bitmap(URLfilename);

                // A source no wider than ThumbWidth is passed through even if it is very tall,
                // because height is not checked.
                if (bmp1.Width > ThumbWidth)
                {

                    // The width ratio alone sets the scale. For 1200x900 with ThumbWidth 300, the
                    // ratio is 4 and the result is 300x225.
                    double ratio = (double)bmp1.Width / ThumbWidth;

                    int newWidth = ThumbWidth;
                    int newHeight = (int)(bmp1.Height / ratio);

                    // Very wide, flat sources can truncate to height 0, so height is forced to at
                    // least 1; width is already at least 1 from the clamp above.
                    if (newHeight < 1)
                    {
                        newHeight = 1;
                    }

                    
                    

                    System.Drawing.Image oldimage = System.Drawing.Image.FromFile(URLfilename);
                    Bitmap bmPhoto = new Bitmap(newWidth, newHeight);
                    Graphics grPhoto = Graphics.FromImage(bmPhoto);
                    grPhoto.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    grPhoto.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                    grPhoto.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                    Rectangle to = new Rectangle(0, 0, newWidth, newHeight);
                    grPhoto.DrawImage(oldimage, to, 0, 0, oldimage.Width, oldimage.Height, GraphicsUnit.Pixel);
                    grPhoto.Dispose();

                    // WebP or per-extension saving works as in the other two methods, including
                    // the JPEG fallback for unknown extensions that ignores its own errors.
                    if (supportsWebp)
                    {
                        filename = filenameBase + "_" + ThumbWidth.ToString() + "_" + ThumbHeight.ToString() + ".webp";
                        string absoluteDestinationFile = destinationpath + "/" + filename;
                        CreateWebPImage(bmPhoto, absoluteDestinationFile, webpImageQuality);
                    }
                    else
                    {
                        switch (Path.GetExtension(filename).ToLower())
                        {
                            case ".jpg":
                            case ".jpeg":
                                System.Drawing.Imaging.ImageCodecInfo ici = getEncoderInfo("image/jpeg");
                                System.Drawing.Imaging.EncoderParameters ep = new System.Drawing.Imaging.EncoderParameters(1);
                                ep.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                filename = filenameBase + "_" + ThumbWidth.ToString() + "_" + ThumbHeight.ToString() + Path.GetExtension(filename);


                                bmPhoto.Save(destinationpath + "/" + filename, ici, ep);
                                break;
                            case ".gif":
                                filename = filenameBase + "_" + ThumbWidth.ToString() + "_" + ThumbHeight.ToString() + Path.GetExtension(filename);
                                bmPhoto.Save(destinationpath + "/" + filename, System.Drawing.Imaging.ImageFormat.Gif);
                                break;
                            case ".bmp":
                                filename = filenameBase + "_" + ThumbWidth.ToString() + "_" + ThumbHeight.ToString() + Path.GetExtension(filename);
                                bmPhoto.Save(destinationpath + "/" + filename, System.Drawing.Imaging.ImageFormat.Bmp);
                                break;
                            case ".png":
                                filename = filenameBase + "_" + ThumbWidth.ToString() + "_" + ThumbHeight.ToString() + Path.GetExtension(filename);
                                bmPhoto.Save(destinationpath + "/" + filename, System.Drawing.Imaging.ImageFormat.Png);
                                break;
                            default:
                                //
                                // Other formats try default to Jpeg image
                                //
                                try
                                {
                                    ici = getEncoderInfo("image/jpeg");
                                    ep = new System.Drawing.Imaging.EncoderParameters(1);
                                    ep.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                    filename = filenameBase + "_" + ThumbWidth.ToString() + "_" + ThumbHeight.ToString() + Path.GetExtension(filename);
                                    bmPhoto.Save(destinationpath + "/" + filename, ici, ep);

                                }
                                catch
                                {

                                }
                                break;
                        }
                    }
                        
                    //
                    // Clear handle to JPG. Needed to write same directory.
                    //

                    bmPhoto.Dispose();


                    oldimage.Dispose();
                }
                else
                {
                    // The width already fits, so the source is copied or re-encoded at its own
                    // size under the base_W_H name.
                    if (supportsWebp)
                    {
                        // The Bitmap is disposed before CreateWebPImage opens the source file by
                        // path.
                        bmp1.Dispose();
                        filename = filenameBase + "_" + ThumbWidth.ToString() + "_" + ThumbHeight.ToString() + ".webp";
  
                        CreateWebPImage(URLfilename, destinationpath + "/" + filename, webpImageQuality);
                    }
                    else
                    {
                        filename = filenameBase + "_" + ThumbWidth.ToString() + "_" + ThumbHeight.ToString() + Path.GetExtension(filename);

                        File.Copy(URLfilename, destinationpath + "/" + filename, true);
                    }
                    
                }
                bmp1.Dispose();
            }
            catch (Exception ex)
            {
                // Errors are sent to the module's exception log with the picture id and the
                // current portal settings, instead of being rethrown.
                DataAcess.LogException(ex, "Caching image error - PictureID: " + PictureID, 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }
            // The returned name is the output name only if renaming was reached; after an early
            // failure it is still the plain source file name.
            return filename;
        }

    }
}
