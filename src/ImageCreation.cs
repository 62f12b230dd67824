/*
 * Makes resized and cropped thumbnail copies of an image file and saves them under
 * portalHomeMap\GalleryImages\<ModId>\<DisplayType>\ with filenameprefix added to the source file
 * name. The first two methods can write WebP instead, with the same name and a .webp extension.
 * Each method reads the source twice: a Bitmap used for its dimensions, and an Image that is drawn
 * into the output. Each method then scales the image and passes it to the shared CropImage helper.
 * The result is saved as PNG when the output name ends in .png, and as JPEG otherwise. When no
 * scaling is needed, the file is copied unchanged and the output file name (not the full path) is
 * returned.
 */
using System;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.IO;


namespace LanraVex.Modules.LanraVexGallery
{
    public partial class ImageCreation
    {
        /// <summary>
        /// Scales an image down to ThumbWidth while keeping its aspect ratio, then crops it from
        /// the top-left corner to a height derived from the scaled size. Images no wider than
        /// ThumbWidth are copied or converted to WebP without resizing. After clamping, ThumbHeight
        /// plays no part in the output size.
        /// </summary>
        public static string CropVerticalImage(string portalHomeMap, string portalHomeDir, string URLfilename,
            int ModId, string DisplayType, int ThumbWidth, int ThumbHeight, string filenameprefix,
            int jpegQuality, bool createWebp = false, int webpImageQuality = 95)
        {
            // Clamping to 1 keeps the divisions below away from zero and keeps the Bitmap
            // constructors from getting non-positive sizes.
            if (ThumbWidth < 1) ThumbWidth = 1;
            if (ThumbHeight < 1) ThumbHeight = 1;

            // Keeps only the text after the last forward slash, so "a/b/photo.jpg" becomes
            // "photo.jpg". With no slash, LastIndexOf gives -1 and the whole string is kept, and
            // backslash-separated paths are not split.
            String URLfilenameDest = URLfilename.Substring(URLfilename.LastIndexOf("/") + 1);
            URLfilenameDest = filenameprefix + URLfilenameDest;

            // The target directory is built from the map path, the module id and the display type,
            // so each module and display type gets its own folder.
            string DestDir = portalHomeMap + "\\GalleryImages\\" + ModId.ToString() + "\\" + DisplayType + "\\";

            if (!Directory.Exists(DestDir))
            {
                Directory.CreateDirectory(DestDir);
            }
            // This bitmap is used only to read the dimensions and is disposed at the end. The
            // drawn pixels come from the separate ImageToResize load below.
            Bitmap OriginalBMP = new Bitmap(URLfilename);
            // Only images wider than the target are scaled. Narrower or equal images skip to the
            // copy or WebP branch, whatever their height.
            if (OriginalBMP.Width > ThumbWidth)
            {
                // The width divided by its own scale factor always lands on ThumbWidth. For
                // example, 1000x2000 with ThumbWidth 200 gives helper1 5 and a 200x400 result.
                double helper1 = ((double)(OriginalBMP.Width) / (double)ThumbWidth);
                int DestinationImageWidth = (int)(OriginalBMP.Width / helper1);
                int DestinationImageHeight = (int)(OriginalBMP.Height / helper1);
                if (DestinationImageWidth < 1) DestinationImageWidth = 1;
                if (DestinationImageHeight < 1) DestinationImageHeight = 1;

                // The file is decoded a second time so that it can be drawn at the new size with
                // high-quality interpolation.
                System.Drawing.Image ImageToResize = System.Drawing.Image.FromFile(URLfilename);
                Bitmap DestinationIMG = new Bitmap(DestinationImageWidth, DestinationImageHeight);
                Graphics g = Graphics.FromImage((System.Drawing.Image)DestinationIMG);

                g.SmoothingMode = SmoothingMode.HighQuality;
                g.CompositingQuality = CompositingQuality.HighQuality;
                g.InterpolationMode = InterpolationMode.High;
                Rectangle rectDestination = new Rectangle(0, 0, DestinationImageWidth, DestinationImageHeight);
                g.DrawImage(ImageToResize, rectDestination, 0, 0, ImageToResize.Width, ImageToResize.Height, GraphicsUnit.Pixel);
                g.Dispose();

                // The crop height is width divided by (height/width), which is width squared over
                // height. For 200x400 that gives helper 2, then 200/2 = 100, so the crop becomes
                // 200x100.
                decimal helper = (decimal)DestinationImageHeight / (decimal)DestinationImageWidth;
                helper = (decimal)DestinationImageWidth / helper;

                // The crop starts at the top-left corner, with ThumbWidth and the derived height
                // as the second point. The variable now holds the bitmap that CropImage returns.
                DestinationIMG = CropImage(DestinationIMG, new Point(0, 0), new Point(ThumbWidth,(int)helper));

                // WebP takes priority over the extension check. The .webp file replaces the
                // extension, but the name returned below keeps the original extension.
                if (createWebp)
                {
                    string destinationWebp = DestDir + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(URLfilenameDest) + ".webp";
                    CreateWebPImage(DestinationIMG, destinationWebp, webpImageQuality);
                }
                else if (URLfilenameDest.ToLower().EndsWith(".png"))
                {
                    // The extension test ignores case, so .PNG also gets the PNG encoder.
                    DestinationIMG.Save(DestDir + Path.DirectorySeparatorChar + URLfilenameDest, ImageFormat.Png);
                }
                else
                {
                    // Every extension other than .png, including .gif or .bmp, is written with the
                    // JPEG encoder under its original name, using jpegQuality as the Quality
                    // parameter.
                    ImageCodecInfo jgpEncoder = GetEncoder(ImageFormat.Jpeg);
                    EncoderParameters EncoderParams = new EncoderParameters(1);
                    EncoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)jpegQuality);
                    DestinationIMG.Save(DestDir + Path.DirectorySeparatorChar + URLfilenameDest, jgpEncoder, EncoderParams);
                }
                // Both GDI+ objects are disposed only on this path. The narrower-image branches
                // have only OriginalBMP to release.
                DestinationIMG.Dispose();
                ImageToResize.Dispose();
            }
            else if (createWebp)
            {
                // No scaling is needed here, so the WebP is made from the source path instead of a
                // bitmap.
                string destinationWebp = DestDir + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(URLfilenameDest) + ".webp";
                CreateWebPImage(URLfilename, destinationWebp, webpImageQuality);
            }
            else
            {
                // The true argument overwrites any earlier output with the same name.
                File.Copy(URLfilename, DestDir + Path.DirectorySeparatorChar + URLfilenameDest, true);
            }
            OriginalBMP.Dispose();
            // Callers get the prefixed file name with its original extension, even when a .webp
            // file was written.
            return URLfilenameDest;

        }

        /// <summary>
        /// Makes a thumbnail of exactly ThumbWidth x ThumbHeight by scaling so that both sides
        /// cover the target, then cropping from the center. For the "Thumb" display type, images
        /// smaller than the target on either side are first enlarged so that they can still be
        /// cropped to full size.
        /// </summary>
        public static string SmartResizeAndCrop(string portalHomeMap, string portalHomeDir, string URLfilename, 
            int ModId, string DisplayType, int ThumbWidth, int ThumbHeight, string filenameprefix,
            int jpegQuality, bool createWebp = false, int webpImageQuality = 95)
        {
            if (ThumbWidth < 1) ThumbWidth = 1;
            if (ThumbHeight < 1) ThumbHeight = 1;

            String URLfilenameDest = URLfilename.Substring(URLfilename.LastIndexOf("/") + 1);
            URLfilenameDest = filenameprefix + URLfilenameDest;
            // This uses the same folder layout as CropVerticalImage: GalleryImages, then ModId,
            // then DisplayType.
            string DestDir = portalHomeMap + "\\GalleryImages\\" + ModId.ToString() + "\\" + DisplayType + "\\";
            if (!Directory.Exists(DestDir))
            {
                Directory.CreateDirectory(DestDir);
            }

            Bitmap OriginalBMP = new Bitmap(URLfilename);
            // Both ratios are taken before any padding. Padding keeps the proportions close enough
            // that the later ratio test still holds.
            decimal OriginalRatio = (decimal)OriginalBMP.Width/
                (decimal)OriginalBMP.Height;
            decimal ThumbRatio = (decimal)ThumbWidth/
                (decimal)ThumbHeight;

            //pad image
            if (DisplayType == "Thumb")
            {
                // Padding runs when either side is at or below the target. It scales by the larger
                // of the two ratios so that both sides reach the target. For example, 100x300 with
                // a 200x200 target gives ratios 2 and 0.667, so the image becomes 200x600.
                if ((OriginalBMP.Width <= ThumbWidth) || (OriginalBMP.Height <= ThumbHeight))
                {
                    double paddingw = (double)ThumbWidth / (double)OriginalBMP.Width;
                    double paddingh = (double)ThumbHeight / (double)OriginalBMP.Height;

                    double padding = Math.Max(paddingw, paddingh);

                    int newW = (int)(OriginalBMP.Width * padding);
                    int newH = (int)(OriginalBMP.Height * padding);

                    System.Drawing.Image ImageToResize = System.Drawing.Image.FromFile(URLfilename);
                    Bitmap DestinationIMG = new Bitmap(newW, newH);
                    Graphics g = Graphics.FromImage((System.Drawing.Image)DestinationIMG);
                    g.SmoothingMode = SmoothingMode.HighQuality;
                    g.CompositingQuality = CompositingQuality.HighQuality;
                    g.InterpolationMode = InterpolationMode.High;
                    Rectangle rectDestination = new Rectangle(0, 0, newW, newH);
                    g.DrawImage(ImageToResize, rectDestination, 0, 0, ImageToResize.Width, ImageToResize.Height, GraphicsUnit.Pixel);
                    g.Dispose();
                    OriginalBMP.Dispose();
                    // OriginalBMP is replaced by a copy of the enlarged bitmap. From here on, its
                    // width and height are the padded sizes, and the size checks and crop offsets
                    // below use them.
                    OriginalBMP = (Bitmap)DestinationIMG.Clone();
                    DestinationIMG.Dispose();
                }
            }

            //resize so that the image will fit within the cropped dimensions of the thumbnail
            if (OriginalBMP.Width >= ThumbWidth || OriginalBMP.Height >= ThumbHeight)
            {
                // This block is reached when either side is at least the target; the other methods
                // require strictly larger. Only when both sides are smaller does the code fall
                // through to copy or WebP.
                int DestinationImageWidth;
                int DestinationImageHeight;
                // A relatively taller source, with a smaller width-to-height ratio, is scaled so
                // that its width matches ThumbWidth, leaving the height too large. For example,
                // 800x1200 against 200x200 gives helper1 4 and 200x300. Wider sources are scaled
                // by height instead.
                if (OriginalRatio < ThumbRatio)
                {
                    decimal helper1 = ((decimal)OriginalBMP.Width / (decimal)ThumbWidth);
                    DestinationImageWidth = (int)((decimal)OriginalBMP.Width / helper1);
                    DestinationImageHeight = (int)((decimal)OriginalBMP.Height / helper1);
                }
                else
                {
                    decimal helper1 = ((decimal)OriginalBMP.Height / (decimal)ThumbHeight);
                    DestinationImageWidth = (int)((decimal)OriginalBMP.Width / helper1);
                    DestinationImageHeight = (int)((decimal)OriginalBMP.Height / helper1);
                }

                // Casting to int truncates, so a side that comes out one pixel short is set to the
                // exact target.
                if (DestinationImageWidth + 1 == ThumbWidth) DestinationImageWidth = ThumbWidth;
                if (DestinationImageHeight + 1 == ThumbHeight) DestinationImageHeight = ThumbHeight;
                if (DestinationImageWidth < 1) DestinationImageWidth = 1;
                if (DestinationImageHeight < 1) DestinationImageHeight = 1;

                // The ratio choice makes both scaled sides cover the target up to rounding. This
                // branch catches the cases where a side still falls short after the one-pixel
                // snap. It draws the source at its current size and crops the center without
                // scaling to fit.
                if (DestinationImageWidth < ThumbWidth || DestinationImageHeight < ThumbHeight)
                {
                    System.Drawing.Image ImageToResize = System.Drawing.Image.FromFile(URLfilename);
                    Bitmap DestinationIMG = new Bitmap(OriginalBMP.Width, OriginalBMP.Height);
                    Graphics g = Graphics.FromImage((System.Drawing.Image)DestinationIMG);
                    g.SmoothingMode = SmoothingMode.HighQuality;
                    g.CompositingQuality = CompositingQuality.HighQuality;
                    g.InterpolationMode = InterpolationMode.High;
                    Rectangle rectDestination = new Rectangle(0, 0, OriginalBMP.Width, OriginalBMP.Height);
                    g.DrawImage(ImageToResize, rectDestination, 0, 0, ImageToResize.Width, ImageToResize.Height, GraphicsUnit.Pixel);
                    g.Dispose();

                    // The offsets center the crop using integer halves of the size difference. For
                    // example, a 300x500 bitmap with a 200x200 target starts at (50,150).
                    DestinationIMG = CropImage(DestinationIMG, new Point(Convert.ToInt32((OriginalBMP.Width - ThumbWidth) / 2),
                    Convert.ToInt32((OriginalBMP.Height - ThumbHeight) / 2)),
                    new Point(ThumbWidth, ThumbHeight));

                    // This follows the same output choice as the other paths: WebP first, then PNG
                    // by extension, then JPEG.
                    if (createWebp)
                    {
                        string destinationWebp = DestDir + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(URLfilenameDest) + ".webp";
                        CreateWebPImage(DestinationIMG, destinationWebp, webpImageQuality);
                    }
                    else if (URLfilenameDest.ToLower().EndsWith(".png"))
                    {
                        DestinationIMG.Save(DestDir + Path.DirectorySeparatorChar + URLfilenameDest, ImageFormat.Png);
                    }
                    else
                    {
                        //use the jpegencoder
                        ImageCodecInfo jgpEncoder = GetEncoder(ImageFormat.Jpeg);
                        EncoderParameters EncoderParams = new EncoderParameters(1);
                        EncoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)jpegQuality);
                        DestinationIMG.Save(DestDir + Path.DirectorySeparatorChar + URLfilenameDest, jgpEncoder, EncoderParams);
                    }
                    DestinationIMG.Dispose();
                    ImageToResize.Dispose();
                }
                else
                {
                    //otherwise simply resize the image
                    System.Drawing.Image ImageToResize = System.Drawing.Image.FromFile(URLfilename);
                    // This is the usual path. The source is scaled to the computed size, which
                    // covers the target on both sides.
                    Bitmap DestinationIMG = new Bitmap(DestinationImageWidth, DestinationImageHeight);
                    Graphics g = Graphics.FromImage((System.Drawing.Image)DestinationIMG);
                    g.SmoothingMode = SmoothingMode.HighQuality;
                    g.CompositingQuality = CompositingQuality.HighQuality;
                    g.InterpolationMode = InterpolationMode.High;
                    Rectangle rectDestination = new Rectangle(0, 0, DestinationImageWidth, DestinationImageHeight);
                    g.DrawImage(ImageToResize, rectDestination, 0, 0, ImageToResize.Width, ImageToResize.Height, GraphicsUnit.Pixel);
                    g.Dispose();

                    // The offsets are taken from the scaled bitmap before it is reassigned. For
                    // example, 200x300 gives (0,50), which removes 50 pixels from the top and the
                    // bottom.
                    DestinationIMG = CropImage(DestinationIMG, new Point(Convert.ToInt32((DestinationIMG.Width - ThumbWidth) / 2),
                        Convert.ToInt32((DestinationIMG.Height - ThumbHeight) / 2)),
                        new Point(ThumbWidth, ThumbHeight));
                    if (createWebp)
                    {
                        string destinationWebp = DestDir + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(URLfilenameDest) + ".webp";
                        CreateWebPImage(DestinationIMG, destinationWebp, webpImageQuality);
                    }
                    else if (URLfilenameDest.ToLower().EndsWith(".png"))
                    {

                        DestinationIMG.Save(DestDir + Path.DirectorySeparatorChar + URLfilenameDest, ImageFormat.Png);
                    }
                    else
                    {
                        //use the jpegencoder
                        ImageCodecInfo jgpEncoder = GetEncoder(ImageFormat.Jpeg);
                        EncoderParameters EncoderParams = new EncoderParameters(1);
                        EncoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long) jpegQuality);
                        DestinationIMG.Save(DestDir + Path.DirectorySeparatorChar + URLfilenameDest, jgpEncoder, EncoderParams);
                    }
                    // The cropped bitmap and the second decode of the source are released here.
                    // The original bitmap, or its padded copy, is released at the end.
                    DestinationIMG.Dispose();
                    ImageToResize.Dispose();
                }
            }
            else if (createWebp)
            {
                // The image is below the target on both sides, so the source file is converted
                // directly with no crop.
                string destinationWebp = DestDir + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(URLfilenameDest) + ".webp";
                CreateWebPImage(URLfilename, destinationWebp, webpImageQuality);
            }
            else
            {
                // The unmodified file is copied, so the output can be smaller than ThumbWidth x
                // ThumbHeight.
                File.Copy(URLfilename, DestDir + Path.DirectorySeparatorChar + URLfilenameDest, true);
            }
            OriginalBMP.Dispose();
            // The returned name keeps the source extension, even when only a .webp file was
            // written.
            return URLfilenameDest;
        }
        /// <summary>
        /// Works like SmartResizeAndCrop without the padding step or the WebP option. It passes
        /// each cropped result through GrayScaleBMP before saving it.
        /// </summary>
        public static string SmartResizeAndCropGrayScale(string portalHomeMap, string portalHomeDir, string URLfilename, int ModId, string DisplayType, int ThumbWidth, int ThumbHeight, string filenameprefix)
        {
            //make sure that ThumbWidth and ThumbHeight are valid

            if (ThumbWidth < 1) ThumbWidth = 1;
            if (ThumbHeight < 1) ThumbHeight = 1;

            String URLfilenameDest = URLfilename.Substring(URLfilename.LastIndexOf("/") + 1);
            URLfilenameDest = filenameprefix + URLfilenameDest;
            string DestDir = portalHomeMap + "\\GalleryImages\\" + ModId.ToString() + "\\" + DisplayType + "\\";
            if (!Directory.Exists(DestDir))
            {
                Directory.CreateDirectory(DestDir);
            }

            Bitmap OriginalBMP = new Bitmap(URLfilename);
            decimal OriginalRatio = (decimal)OriginalBMP.Width /
                (decimal)OriginalBMP.Height;
            decimal ThumbRatio = (decimal)ThumbWidth / (decimal)ThumbHeight;

            // Scaling runs only when a side is strictly larger than the target. An image that
            // exactly matches the target size is copied unchanged and is never converted to
            // grayscale.
            if (OriginalBMP.Width > ThumbWidth || OriginalBMP.Height > ThumbHeight)
            {
                int DestinationImageWidth;
                int DestinationImageHeight;
                if (OriginalRatio < ThumbRatio)
                {
                    decimal helper1 = ((decimal)OriginalBMP.Width / (decimal)ThumbWidth);
                    DestinationImageWidth = (int)((decimal)OriginalBMP.Width / helper1);
                    DestinationImageHeight = (int)((decimal)OriginalBMP.Height / helper1);
                }
                else
                {
                    decimal helper1 = ((decimal)OriginalBMP.Height / (decimal)ThumbHeight);
                    DestinationImageWidth = (int)((decimal)OriginalBMP.Width / helper1);
                    DestinationImageHeight = (int)((decimal)OriginalBMP.Height / helper1);
                }

                if (DestinationImageWidth + 1 == ThumbWidth) DestinationImageWidth = ThumbWidth;
                if (DestinationImageHeight + 1 == ThumbHeight) DestinationImageHeight = ThumbHeight;
                if (DestinationImageWidth < 1) DestinationImageWidth = 1;
                if (DestinationImageHeight < 1) DestinationImageHeight = 1;

                if (DestinationImageWidth < ThumbWidth || DestinationImageHeight < ThumbHeight)
                {
                    System.Drawing.Image ImageToResize = System.Drawing.Image.FromFile(URLfilename);
                    Bitmap DestinationIMG = new Bitmap(OriginalBMP.Width, OriginalBMP.Height);
                    Graphics g = Graphics.FromImage((System.Drawing.Image)DestinationIMG);

                    g.SmoothingMode = SmoothingMode.HighQuality;
                    g.CompositingQuality = CompositingQuality.HighQuality;
                    g.InterpolationMode = InterpolationMode.High;
                    Rectangle rectDestination = new Rectangle(0, 0, OriginalBMP.Width, OriginalBMP.Height);
                    g.DrawImage(ImageToResize, rectDestination, 0, 0, ImageToResize.Width, ImageToResize.Height, GraphicsUnit.Pixel);
                    g.Dispose();

                    DestinationIMG = CropImage(DestinationIMG, new Point(Convert.ToInt32((OriginalBMP.Width - ThumbWidth) / 2), Convert.ToInt32((OriginalBMP.Height - ThumbHeight) / 2)), new Point(ThumbWidth, ThumbHeight));
                    // The conversion runs after cropping, so only the thumbnail-sized bitmap is
                    // processed. The variable then holds the bitmap that GrayScaleBMP returns.
                    DestinationIMG = ImageCreation.GrayScaleBMP(DestinationIMG);

                    if (URLfilenameDest.ToLower().EndsWith(".png"))
                    {
                        DestinationIMG.Save(DestDir + Path.DirectorySeparatorChar + URLfilenameDest, ImageFormat.Png);
                    }
                    else
                    {
                        //use the jpegencoder
                        ImageCodecInfo jgpEncoder = GetEncoder(ImageFormat.Jpeg);
                        EncoderParameters EncoderParams = new EncoderParameters(1);
                        // The JPEG quality comes from quality, which this method does not take as
                        // a parameter.
                        EncoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
                        DestinationIMG.Save(DestDir + Path.DirectorySeparatorChar + URLfilenameDest, jgpEncoder, EncoderParams);
                    }
                    DestinationIMG.Dispose();
                    ImageToResize.Dispose();
                }
                else
                {
                    //otherwise simply resize the image
                    System.Drawing.Image ImageToResize = System.Drawing.Image.FromFile(URLfilename);
                    Bitmap DestinationIMG = new Bitmap(DestinationImageWidth, DestinationImageHeight);
                    Graphics g = Graphics.FromImage((System.Drawing.Image)DestinationIMG);
                    g.SmoothingMode = SmoothingMode.HighQuality;
                    g.CompositingQuality = CompositingQuality.HighQuality;
                    g.InterpolationMode = InterpolationMode.High;
                    Rectangle rectDestination = new Rectangle(0, 0, DestinationImageWidth, DestinationImageHeight);
                    g.DrawImage(ImageToResize, rectDestination, 0, 0, ImageToResize.Width, ImageToResize.Height, GraphicsUnit.Pixel);
                    g.Dispose();

                    DestinationIMG = CropImage(DestinationIMG, new Point(Convert.ToInt32((DestinationIMG.Width - ThumbWidth) / 2), Convert.ToInt32((DestinationIMG.Height - ThumbHeight) / 2)), new Point(ThumbWidth, ThumbHeight));
                    // The grayscale step follows the same order here as in the crop-from-original
                    // branch: crop first, then convert.
                    DestinationIMG = ImageCreation.GrayScaleBMP(DestinationIMG);
                    if (URLfilenameDest.ToLower().EndsWith(".png"))
                    {

                        DestinationIMG.Save(DestDir + Path.DirectorySeparatorChar + URLfilenameDest, ImageFormat.Png);
                    }
                    else
                    {
                        //use the jpegencoder
                        ImageCodecInfo jgpEncoder = GetEncoder(ImageFormat.Jpeg);
                        EncoderParameters EncoderParams = new EncoderParameters(1);
                        EncoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
                        DestinationIMG.Save(DestDir + Path.DirectorySeparatorChar + URLfilenameDest, jgpEncoder, EncoderParams);
                    }
                    DestinationIMG.Dispose();
                    ImageToResize.Dispose();
                }
            }
            else
            {
                // A copied file keeps its original colors, because GrayScaleBMP is only applied on
                // the scaling paths.
                File.Copy(URLfilename, DestDir + Path.DirectorySeparatorChar + URLfilenameDest, true);
            }
            OriginalBMP.Dispose();
            return URLfilenameDest;
        }

        /// <summary>
        /// Applies the same scale-and-center-crop logic as SmartResizeAndCropGrayScale, without
        /// grayscale, and uses jpegQuality. It saves the file under a name with FNPref added in
        /// front, but returns the name without FNPref.
        /// </summary>
        public static string SmartResizeAndCropRandom(string portalHomeMap, string portalHomeDir, string URLfilename, int ModId, string DisplayType, int ThumbWidth, int ThumbHeight, string filenameprefix, string FNPref , int jpegQuality)
        {
            //make sure that ThumbWidth and ThumbHeight are valid

            if (ThumbWidth < 1) ThumbWidth = 1;
            if (ThumbHeight < 1) ThumbHeight = 1;

            String URLfilenameDest = URLfilename.Substring(URLfilename.LastIndexOf("/") + 1);
            // Two names are kept. URLfilenameDestOrg, which is prefix plus file name, is returned.
            // URLfilenameDest, which is FNPref plus prefix plus file name, is the one written to
            // disk. For example, FNPref "r1_" and prefix "t_" give "r1_t_photo.jpg" on disk but
            // return "t_photo.jpg".
            String URLfilenameDestOrg = filenameprefix + URLfilenameDest;
            URLfilenameDest = FNPref + filenameprefix + URLfilenameDest;
            string DestDir = portalHomeMap + "\\GalleryImages\\" + ModId.ToString() + "\\" + DisplayType + "\\";
            if (!Directory.Exists(DestDir))
            {
                Directory.CreateDirectory(DestDir);
            }

            Bitmap OriginalBMP = new Bitmap(URLfilename);
            decimal OriginalRatio = (decimal)OriginalBMP.Width /
                (decimal)OriginalBMP.Height;
            decimal ThumbRatio = (decimal)ThumbWidth / (decimal)ThumbHeight;

            // As in the grayscale method, the strict greater-than means an image of exactly the
            // target size is only copied.
            if (OriginalBMP.Width > ThumbWidth || OriginalBMP.Height > ThumbHeight)
            {
                int DestinationImageWidth;
                int DestinationImageHeight;
                if (OriginalRatio < ThumbRatio)
                {
                    decimal helper1 = ((decimal)OriginalBMP.Width / (decimal)ThumbWidth);
                    DestinationImageWidth = (int)((decimal)OriginalBMP.Width / helper1);
                    DestinationImageHeight = (int)((decimal)OriginalBMP.Height / helper1);
                }
                else
                {
                    decimal helper1 = ((decimal)OriginalBMP.Height / (decimal)ThumbHeight);
                    DestinationImageWidth = (int)((decimal)OriginalBMP.Width / helper1);
                    DestinationImageHeight = (int)((decimal)OriginalBMP.Height / helper1);
                }

                if (DestinationImageWidth + 1 == ThumbWidth) DestinationImageWidth = ThumbWidth;
                if (DestinationImageHeight + 1 == ThumbHeight) DestinationImageHeight = ThumbHeight;
                if (DestinationImageWidth < 1) DestinationImageWidth = 1;
                if (DestinationImageHeight < 1) DestinationImageHeight = 1;

                if (DestinationImageWidth < ThumbWidth || DestinationImageHeight < ThumbHeight)
                {
                    System.Drawing.Image ImageToResize = System.Drawing.Image.FromFile(URLfilename);
                    Bitmap DestinationIMG = new Bitmap(OriginalBMP.Width, OriginalBMP.Height);
                    Graphics g = Graphics.FromImage((System.Drawing.Image)DestinationIMG);
                    g.SmoothingMode = SmoothingMode.HighQuality;
                    g.CompositingQuality = CompositingQuality.HighQuality;
                    g.InterpolationMode = InterpolationMode.High;
                    Rectangle rectDestination = new Rectangle(0, 0, OriginalBMP.Width, OriginalBMP.Height);
                    g.DrawImage(ImageToResize, rectDestination, 0, 0, ImageToResize.Width, ImageToResize.Height, GraphicsUnit.Pixel);
                    g.Dispose();

                    // This centers the crop on the unscaled source, using the same offset
                    // arithmetic as the other methods.
                    DestinationIMG = CropImage(DestinationIMG, new Point(Convert.ToInt32((OriginalBMP.Width - ThumbWidth) / 2), Convert.ToInt32((OriginalBMP.Height - ThumbHeight) / 2)), new Point(ThumbWidth, ThumbHeight));

                    //make sure the destination directory exists
                    if (Directory.Exists(DestDir))
                    {
                        // The directory was created at the start, so this check passes unless the
                        // folder has been removed since. Both bitmaps in this branch are disposed
                        // only inside the check.
                        if (URLfilenameDest.ToLower().EndsWith(".png"))
                        {
                            DestinationIMG.Save(DestDir + Path.DirectorySeparatorChar + URLfilenameDest, ImageFormat.Png);
                        }
                        else
                        {
                            //use the jpegencoder
                            ImageCodecInfo jgpEncoder = GetEncoder(ImageFormat.Jpeg);
                            EncoderParameters EncoderParams = new EncoderParameters(1);
                            EncoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)jpegQuality);
                            DestinationIMG.Save(DestDir + Path.DirectorySeparatorChar + URLfilenameDest, jgpEncoder, EncoderParams);
                        }
                        // Unlike the resize branch below, the disposal happens inside the
                        // directory check.
                        DestinationIMG.Dispose();
                        ImageToResize.Dispose();
                    }
                }
                else
                {
                    //otherwise simply resize the image
                    System.Drawing.Image ImageToResize = System.Drawing.Image.FromFile(URLfilename);
                    Bitmap DestinationIMG = new Bitmap(DestinationImageWidth, DestinationImageHeight);
                    Graphics g = Graphics.FromImage((System.Drawing.Image)DestinationIMG);
                    g.SmoothingMode = SmoothingMode.HighQuality;
                    g.CompositingQuality = CompositingQuality.HighQuality;
                    g.InterpolationMode = InterpolationMode.High;
                    Rectangle rectDestination = new Rectangle(0, 0, DestinationImageWidth, DestinationImageHeight);
                    g.DrawImage(ImageToResize, rectDestination, 0, 0, ImageToResize.Width, ImageToResize.Height, GraphicsUnit.Pixel);
                    g.Dispose();

                    DestinationIMG = CropImage(DestinationIMG, new Point(Convert.ToInt32((DestinationIMG.Width - ThumbWidth) / 2), Convert.ToInt32((DestinationIMG.Height - ThumbHeight) / 2)), new Point(ThumbWidth, ThumbHeight));
                    // The same directory guard is used here, but this branch disposes of the
                    // bitmaps after the guard, so they are released either way.
                    if (Directory.Exists(DestDir))
                    {
                        if (URLfilenameDest.ToLower().EndsWith(".png"))
                        {

                            DestinationIMG.Save(DestDir + Path.DirectorySeparatorChar + URLfilenameDest, ImageFormat.Png);
                        }
                        else
                        {
                            //use the jpegencoder
                            ImageCodecInfo jgpEncoder = GetEncoder(ImageFormat.Jpeg);
                            EncoderParameters EncoderParams = new EncoderParameters(1);
                            EncoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)jpegQuality);
                            DestinationIMG.Save(DestDir + Path.DirectorySeparatorChar + URLfilenameDest, jgpEncoder, EncoderParams);
                        }
                    }
                    DestinationIMG.Dispose();
                    ImageToResize.Dispose();
                }
            }
            else
            {
                // The copy is written under the FNPref name, which matches what the scaling
                // branches write.
                File.Copy(URLfilename, DestDir + Path.DirectorySeparatorChar + URLfilenameDest, true);
            }
            OriginalBMP.Dispose();
            // This returns the name without FNPref, so callers receive a different name from the
            // file just written.
            return URLfilenameDestOrg;
        }
    }

}
