/*
 * Builds gallery thumbnails from an image file on disk and writes them under the portal's
 * gallery\ModId\DisplayType\Thumbs folder, plus one in-memory fill-and-crop helper. The three
 * SmartResize methods scale the source so it covers the target box and then crop it, from the
 * top-left corner or, in the carousel variant, from the centre; the grayscale variant adds a
 * GrayScaleBMP pass after the crop. GenerateCarouselViewerThumb instead fits the whole image
 * inside the box without cropping. Each file-writing method passes a source that already fits
 * straight through, by copy or WebP conversion of the original, and otherwise saves the new bitmap
 * as WebP, PNG or JPEG depending on the flag and the file extension. imageCrop works only on an
 * Image in memory, scaling it to cover a given size and trimming the overflow at an anchored side.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;

namespace LanraVex.Modules.LanraVexGallery
{
    public partial class ImageCreation
    {
        // JPEG quality used when saving thumbnails
        public static int quality;

        /// <summary>
        /// Produces a cover-and-crop thumbnail anchored at the top-left corner and returns the
        /// prefixed file name it was saved under. portalHomeDir is not read. The source file is
        /// opened twice, as sourceImage for its size and as src for drawing, and both are disposed
        /// near the end.
        /// </summary>
        public static string SmartResizeAndCrop2(string portalHomeMap, string portalHomeDir, string URLfilename, int ModId, string DisplayType, int ThumbWidth,
            int ThumbHeight, string filenameprefix, bool createWebp = false, int webpImageQuality = 95)
        {
            // create the new thumbnail file

            // 25/10/2010
            if (ThumbWidth < 1) {
                // A zero or negative target would make destP divide by zero below and give an
                // invalid Bitmap size, so both sides are forced to at least 1.
                ThumbWidth = 1;
            }
            if (ThumbHeight < 1) {
                ThumbHeight = 1;
            }

            // Keeps everything after the last backslash, so C:\img\a.jpg yields a.jpg; with no
            // backslash LastIndexOf returns -1 and the whole string is kept before the prefix is
            // added.
            var Filename = URLfilename.Substring(URLfilename.LastIndexOf("\\") + 1);
            Filename = filenameprefix + Filename;
            // Destination already ends in a backslash; the folder is created on demand just below.
            var Destination = portalHomeMap + @"gallery\" + ModId + @"\" + DisplayType + @"\Thumbs\";

            if (Directory.Exists(Destination) == false)
            {
                Directory.CreateDirectory(Destination);
            }

            // Used only for its width, height and aspect ratio; the drawing below works on a
            // second copy loaded from the same path.
            var sourceImage = new System.Drawing.Bitmap(URLfilename);
            // Aspect ratios as decimals; comparing them decides which side is scaled to match the
            // target exactly.
            var sourceP = (decimal) sourceImage.Width/sourceImage.Height;
            var destP = (decimal) ThumbWidth/ThumbHeight;

            // If sourceImage is smaller in either dimension than destination
            // scale tags here for crop

            if (sourceImage.Width > ThumbWidth || sourceImage.Height > ThumbHeight) {
                // Reached when the source is larger than the box in at least one dimension; a
                // source smaller on one side but larger on the other also comes here and gets
                // scaled up on its smaller side, e.g. 150x400 into 200x200 scales to 200x533.
                int tempWidth, tempHeight;
                // A source relatively taller than the target is scaled to the target width so its
                // height overshoots; otherwise it is scaled to the target height so its width
                // overshoots. Example: 800x600 into 200x200 has sourceP 1.33, not below destP 1,
                // so ratioT = 600/200 = 3 and the temp size truncates to 266x200.
                if (sourceP < destP) {
                    var ratioT = (decimal) sourceImage.Width/ThumbWidth;
                    tempWidth = (int) (sourceImage.Width/ratioT);
                    tempHeight = (int) (sourceImage.Height/ratioT);
                }
                else {
                    var ratioT = (decimal) sourceImage.Height/ThumbHeight;
                    tempWidth = (int) (sourceImage.Width/ratioT);
                    tempHeight = (int) (sourceImage.Height/ratioT);
                }

                // The int casts truncate, so a side that lands exactly one pixel short, such as
                // 299 for a 300 target, is snapped up to the target.
                if (tempWidth + 1 == ThumbWidth) {
                    tempWidth = ThumbWidth;
                }
                if (tempHeight + 1 == ThumbHeight) {
                    tempHeight = ThumbHeight;
                }

                // 25/10/2010
                if (tempWidth < 1) {
                    // Keeps the temp Bitmap size valid should either side reach zero.
                    tempWidth = 1;
                }
                if (tempHeight < 1) {
                    tempHeight = 1;
                }

                // Taken when either scaled side is still below the target after the fixes above.
                // The image is then redrawn at its original size rather than the scaled size, and
                // the crop is taken from that full-size copy.
                if (tempWidth < ThumbWidth || tempHeight < ThumbHeight) {
                    // upsample for crop
                    var src = System.Drawing.Image.FromFile(URLfilename);

                    // The canvas matches the source size, so DrawImage copies pixels one to one
                    // here.
                    var tb = new System.Drawing.Bitmap(sourceImage.Width, sourceImage.Height);
                    var g1 = System.Drawing.Graphics.FromImage(tb);

                    g1.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    g1.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                    g1.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;

                    var rect1 = new System.Drawing.Rectangle(0, 0, sourceImage.Width, sourceImage.Height);
                    g1.DrawImage(src, rect1, 0, 0, src.Width, src.Height, System.Drawing.GraphicsUnit.Pixel);
                    g1.Dispose();

                    // do optional crop here
                    tb = CropImage(tb, new System.Drawing.Point(0, 0), new System.Drawing.Point(ThumbWidth, ThumbHeight));

                    // tb now holds the bitmap returned by CropImage, started at (0,0) with
                    // ThumbWidth and ThumbHeight as the second point; it is what gets saved below.
                    if (createWebp)
                    {
                        // Only a .webp file is written in this case, named after the prefixed name
                        // with its extension replaced; no PNG or JPEG is made alongside it.
                        var webppath = Destination + "\\" + Path.GetFileNameWithoutExtension(Filename) + ".webp";
                        CreateWebPImage(tb, webppath, webpImageQuality);
                    }
                    else
                    {
                        // The extension test is case-insensitive, so .PNG also keeps PNG format
                        // and its transparency; every other extension, .gif or .bmp included, is
                        // re-encoded as JPEG while keeping its original name.
                        if (Filename.ToLower().EndsWith(".png")) {
                            tb.Save(Destination + "\\" + Filename, System.Drawing.Imaging.ImageFormat.Png);
                        }
                        else {
                            // The codec returned for image/jpeg plus one quality parameter, taken
                            // from the static field, drive the save.
                            var info = getEncoderInfo("image/jpeg");

                            var encParams = new System.Drawing.Imaging.EncoderParameters(1);
                            encParams.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality,
                                quality); //can lower quality

                            tb.Save(Destination + "\\" + Filename, info, encParams);
                        }
                    }


                    // Image.FromFile and the Bitmap constructor keep the source file locked until
                    // these objects and sourceImage are disposed.
                    tb.Dispose();
                    src.Dispose();
                    // end crop
                }
                else {
                    // regular resize
                    var src = System.Drawing.Image.FromFile(URLfilename);

                    // Regular path: the whole source is drawn scaled into the temp size, which
                    // covers the box, and the overflow is trimmed next.
                    var tb = new System.Drawing.Bitmap(tempWidth, tempHeight);

                    var g1 = System.Drawing.Graphics.FromImage(tb);

                    g1.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    g1.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                    g1.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;

                    var rect1 = new System.Drawing.Rectangle(0, 0, tempWidth, tempHeight);

                    g1.DrawImage(src, rect1, 0, 0, src.Width, src.Height, System.Drawing.GraphicsUnit.Pixel);
                    g1.Dispose();

                    // Trims from the top-left, so for the 266x200 example the rightmost 66 columns
                    // are dropped.
                    tb = CropImage(tb, new System.Drawing.Point(0, 0), new System.Drawing.Point(ThumbWidth, ThumbHeight));

                    if (createWebp)
                    {
                        var webppath = Destination + "\\" + Path.GetFileNameWithoutExtension(Filename) + ".webp";
                        CreateWebPImage(tb, webppath, webpImageQuality);
                    }
                    else
                    {// If png - save as png
                        if (Filename.ToLower().EndsWith(".png"))
                        {
                            tb.Save(Destination + "\\" + Filename, System.Drawing.Imaging.ImageFormat.Png);
                        }
                        else
                        // else save as jpg
                        {
                            var info = getEncoderInfo("image/jpeg");

                            var encParams = new System.Drawing.Imaging.EncoderParameters(1);
                            encParams.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality,
                                quality); //can lower quality

                            tb.Save(Destination + "\\" + Filename, info, encParams);
                        }
                    }
                    tb.Dispose();
                    src.Dispose();
                    // end regular resize
                }
            }
            else
            {           
                // The source already fits inside the box, so it is not scaled: it is converted to
                // WebP from its path or copied, overwriting any earlier thumbnail with the same
                // name.
                if (createWebp)
                {
                    var webppath = Destination + "\\" + Path.GetFileNameWithoutExtension(Filename) + ".webp";
                    CreateWebPImage(URLfilename, webppath, webpImageQuality);
                }
                else {
                    System.IO.File.Copy(URLfilename, Destination + "\\" + Filename, true);
                }
            }
            sourceImage.Dispose();

            // The prefixed name is returned, unlike the two carousel methods, which return the
            // unprefixed original name.
            return Filename;
        }

        /// <summary>
        /// Same sizing, crop and save steps as SmartResizeAndCrop2, with GrayScaleBMP applied to
        /// the cropped bitmap before saving. A source already inside the box takes the pass-through
        /// branch, which copies or converts the original, so those thumbnails keep their colour.
        /// </summary>
        public static string SmartResizeAndCrop2GrayScale(string portalHomeMap, string portalHomeDir, string URLfilename, int ModId, string DisplayType, int ThumbWidth,
            int ThumbHeight, string filenameprefix, bool createWebp = false, int webpImageQuality = 95)
        {
            // create the new thumbnail file

            // 25/10/2010
            if (ThumbWidth < 1)
            {
                // Forced to at least 1 so destP and the Bitmap sizes below never see zero.
                ThumbWidth = 1;
            }
            if (ThumbHeight < 1)
            {
                ThumbHeight = 1;
            }

            // Same naming as SmartResizeAndCrop2: the text after the last backslash, with the
            // prefix in front.
            var Filename = URLfilename.Substring(URLfilename.LastIndexOf("\\") + 1);
            Filename = filenameprefix + Filename;
            var Destination = portalHomeMap + @"gallery\" + ModId + @"\" + DisplayType + @"\Thumbs\";

            if (Directory.Exists(Destination) == false)
            {
                Directory.CreateDirectory(Destination);
            }

            // Read only for its dimensions; drawing uses a second copy loaded from the same path.
            var sourceImage = new System.Drawing.Bitmap(URLfilename);
            var sourceP = (decimal)sourceImage.Width / sourceImage.Height;
            var destP = (decimal)ThumbWidth / ThumbHeight;

            // If sourceImage is smaller in either dimension than destination
            // scale tags here for crop

            if (sourceImage.Width > ThumbWidth || sourceImage.Height > ThumbHeight)
            {
                int tempWidth, tempHeight;
                // Same cover scaling as SmartResizeAndCrop2: the relatively taller source matches
                // the width, the other matches the height, with the overshooting side truncated.
                if (sourceP < destP)
                {
                    var ratioT = (decimal)sourceImage.Width / ThumbWidth;
                    tempWidth = (int)(sourceImage.Width / ratioT);
                    tempHeight = (int)(sourceImage.Height / ratioT);
                }
                else
                {
                    var ratioT = (decimal)sourceImage.Height / ThumbHeight;
                    tempWidth = (int)(sourceImage.Width / ratioT);
                    tempHeight = (int)(sourceImage.Height / ratioT);
                }

                // Snaps a side truncated to one pixel short of the target back up to the target.
                if (tempWidth + 1 == ThumbWidth)
                {
                    tempWidth = ThumbWidth;
                }
                if (tempHeight + 1 == ThumbHeight)
                {
                    tempHeight = ThumbHeight;
                }

                // 25/10/2010
                if (tempWidth < 1)
                {
                    tempWidth = 1;
                }
                if (tempHeight < 1)
                {
                    tempHeight = 1;
                }

                // Taken when a scaled side remains below the target; the image is redrawn at
                // source size and cropped from there instead of from the scaled copy.
                if (tempWidth < ThumbWidth || tempHeight < ThumbHeight)
                {
                    // upsample for crop
                    var src = System.Drawing.Image.FromFile(URLfilename);

                    var tb = new System.Drawing.Bitmap(sourceImage.Width, sourceImage.Height);
                    var g1 = System.Drawing.Graphics.FromImage(tb);

                    g1.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    g1.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                    g1.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;

                    var rect1 = new System.Drawing.Rectangle(0, 0, sourceImage.Width, sourceImage.Height);
                    g1.DrawImage(src, rect1, 0, 0, src.Width, src.Height, System.Drawing.GraphicsUnit.Pixel);
                    g1.Dispose();

                    // do optional crop here
                    tb = CropImage(tb, new System.Drawing.Point(0, 0), new System.Drawing.Point(ThumbWidth, ThumbHeight));
                    // Grayscale runs after the crop, so only the kept region is converted; tb is
                    // replaced again by the returned bitmap.
                    tb = GrayScaleBMP(tb);

                    if (createWebp)
                    {
                        var webppath = Destination + "\\" + Path.GetFileNameWithoutExtension(Filename) + ".webp";
                        CreateWebPImage(tb, webppath, webpImageQuality);
                    }
                    else
                    {
                        // Case-insensitive PNG check; any other extension is saved as JPEG at the
                        // static quality under its original name.
                        if (Filename.ToLower().EndsWith(".png"))
                        {
                            tb.Save(Destination + "\\" + Filename, System.Drawing.Imaging.ImageFormat.Png);
                        }
                        else
                        {
                            var info = getEncoderInfo("image/jpeg");

                            var encParams = new System.Drawing.Imaging.EncoderParameters(1);
                            encParams.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality,
                                quality); //can lower quality

                            tb.Save(Destination + "\\" + Filename, info, encParams);
                        }
                    }


                    // Releasing these, and sourceImage below, frees the lock on the source file.
                    tb.Dispose();
                    src.Dispose();
                    // end crop
                }
                else
                {
                    // regular resize
                    var src = System.Drawing.Image.FromFile(URLfilename);

                    var tb = new System.Drawing.Bitmap(tempWidth, tempHeight);

                    var g1 = System.Drawing.Graphics.FromImage(tb);

                    g1.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    g1.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                    g1.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;

                    var rect1 = new System.Drawing.Rectangle(0, 0, tempWidth, tempHeight);

                    g1.DrawImage(src, rect1, 0, 0, src.Width, src.Height, System.Drawing.GraphicsUnit.Pixel);
                    g1.Dispose();

                    tb = CropImage(tb, new System.Drawing.Point(0, 0), new System.Drawing.Point(ThumbWidth, ThumbHeight));
                    // Same order as the crop branch: trim the top-left region first, then convert
                    // it to grayscale.
                    tb = GrayScaleBMP(tb);

                    if (createWebp)
                    {
                        var webppath = Destination + "\\" + Path.GetFileNameWithoutExtension(Filename) + ".webp";
                        CreateWebPImage(tb, webppath, webpImageQuality);
                    }
                    else
                    {// If png - save as png
                        if (Filename.ToLower().EndsWith(".png"))
                        {
                            tb.Save(Destination + "\\" + Filename, System.Drawing.Imaging.ImageFormat.Png);
                        }
                        else
                        // else save as jpg
                        {
                            var info = getEncoderInfo("image/jpeg");

                            var encParams = new System.Drawing.Imaging.EncoderParameters(1);
                            encParams.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality,
                                quality); //can lower quality

                            tb.Save(Destination + "\\" + Filename, info, encParams);
                        }
                    }
                    tb.Dispose();
                    src.Dispose();
                    // end regular resize
                }
            }
            else
            {
                // Images already inside the box skip GrayScaleBMP and are passed through in
                // colour.
                if (createWebp)
                {
                    var webppath = Destination + "\\" + Path.GetFileNameWithoutExtension(Filename) + ".webp";
                    CreateWebPImage(URLfilename, webppath, webpImageQuality);
                }
                else
                {
                    System.IO.File.Copy(URLfilename, Destination + "\\" + Filename, true);
                }
            }
            sourceImage.Dispose();

            // Returns the prefixed name, matching SmartResizeAndCrop2.
            return Filename;
        }        

        /// <summary>
        /// Fits the whole picture inside the canvas without cropping, so one side may end up
        /// smaller than the target. JPEG output is saved at jpegQuality.
        /// </summary>
        public static string GenerateCarouselViewerThumb(string portalHomeMap, string portalHomeDir, string URLfilename, int ModId, string DisplayType, int ThumbWidth,
            int ThumbHeight, string filenameprefix, int jpegQuality, bool createWebp = false, int webpImageQuality = 95)
        {
            // create the new thumbnail file that fits into the specified canvas

            // 22/10/2010
            if (ThumbWidth < 1) {
                // Keeps the ratio divisions below away from zero.
                ThumbWidth = 1;
            }
            if (ThumbHeight < 1) {
                ThumbHeight = 1;
            }

            // Kept apart from the prefixed name because it, not the prefixed name, is what this
            // method returns.
            var origFilename = URLfilename.Substring(URLfilename.LastIndexOf("\\") + 1);

            var Filename = origFilename;
            Filename = filenameprefix + Filename;
            var Destination = portalHomeMap + @"gallery\" + ModId + @"\" + DisplayType + @"\Thumbs\";

            if (Directory.Exists(Destination) == false)
            {
                Directory.CreateDirectory(Destination);
            }

            var sourceImage = new System.Drawing.Bitmap(URLfilename);

            // Only an image larger than the box in some dimension is resized; it is never
            // enlarged.
            if (sourceImage.Width > ThumbWidth || sourceImage.Height > ThumbHeight)
            {
                // Dividing by the larger of the two ratios makes both sides fit: 800x600 into
                // 200x200 gives ratioX 4, ratioY 3, ratio 4 and a 200x150 thumbnail, while 150x400
                // gives ratio 2 and 75x200.
                var ratioX = (double) sourceImage.Width/ThumbWidth;
                var ratioY = (double) sourceImage.Height/ThumbHeight;
                var ratio = Math.Max(ratioX, ratioY);

                var newWidth = (int) (sourceImage.Width/ratio);
                var newHeight = (int) (sourceImage.Height/ratio);

                // A very elongated source can truncate a side to 0, e.g. 1000x3 into 100x100 gives
                // ratio 10 and a height of 0.3 cast to 0, which is raised to 1.
                if (newWidth < 1) {
                    newWidth = 1;
                }
                if (newHeight < 1) {
                    newHeight = 1;
                }

                // regular resize
                var src = System.Drawing.Image.FromFile(URLfilename);

                var tb = new System.Drawing.Bitmap(newWidth, newHeight);

                var g1 = System.Drawing.Graphics.FromImage(tb);

                g1.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                g1.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                g1.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;

                // No crop follows, so the saved image keeps the source aspect ratio and can be
                // smaller than the box on one side.
                var rect1 = new System.Drawing.Rectangle(0, 0, newWidth, newHeight);
                g1.DrawImage(src, rect1, 0, 0, src.Width, src.Height, System.Drawing.GraphicsUnit.Pixel);
                g1.Dispose();
                // No crop

                if (createWebp)
                {
                    var webppath = Destination + "\\" + Path.GetFileNameWithoutExtension(Filename) + ".webp";
                    CreateWebPImage(tb, webppath, webpImageQuality);
                }
                else
                {
                    if (Filename.ToLower().EndsWith(".png"))
                    {
                        tb.Save(Destination + "\\" + Filename, System.Drawing.Imaging.ImageFormat.Png);
                    }
                    else
                    {
                        var info = getEncoderInfo("image/jpeg");

                        var encParams = new System.Drawing.Imaging.EncoderParameters(1);
                        // Uses the jpegQuality argument, not the shared static quality field.
                        encParams.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality,
                            jpegQuality); //can lower quality

                        tb.Save(Destination + "\\" + Filename, info, encParams);
                    }
                }                
                tb.Dispose();
                src.Dispose();
                // end regular resize
            }
            else
            {
                // Sources already inside the box are passed through unchanged by copy or WebP
                // conversion.
                if (createWebp)
                {
                    var webppath = Destination + "\\" + Path.GetFileNameWithoutExtension(Filename) + ".webp";
                    CreateWebPImage(URLfilename, webppath, webpImageQuality);
                }
                else
                {
                    System.IO.File.Copy(URLfilename, Destination + "\\" + Filename, true);
                }
            }
            sourceImage.Dispose();

            // The unprefixed original name is returned even though the saved file carries the
            // prefix.
            return origFilename;
        }

        /// <summary>
        /// Same cover scaling and save steps as SmartResizeAndCrop2, but the crop is centred
        /// instead of anchored at the top-left, and the unprefixed original name is returned.
        /// </summary>
        public static string SmartResizeAndCropCarousel(string portalHomeMap, string portalHomeDir, string URLfilename, int ModId, string DisplayType, int ThumbWidth,
            int ThumbHeight, string filenameprefix, bool createWebp = false, int webpImageQuality = 95)
        {
            // create the new thumbnail file

            if (ThumbWidth < 1) {
                // Forced to at least 1 so destP and the Bitmap sizes below never see zero.
                ThumbWidth = 1;
            }
            if (ThumbHeight < 1) {
                ThumbHeight = 1;
            }

            var origFilename = URLfilename.Substring(URLfilename.LastIndexOf("\\") + 1);

            var Filename = origFilename;
            Filename = filenameprefix + Filename;
            var Destination = portalHomeMap + @"gallery\" + ModId + @"\" + DisplayType + @"\Thumbs\";

            if (Directory.Exists(Destination) == false)
            {
                Directory.CreateDirectory(Destination);
            }

            var sourceImage = new System.Drawing.Bitmap(URLfilename);
            var sourceP = (decimal) sourceImage.Width/sourceImage.Height;
            var destP = (decimal) ThumbWidth/ThumbHeight;

            // If sourceImage is smaller in either dimension than destination
            // scale tags here for crop

            if (sourceImage.Width > ThumbWidth || sourceImage.Height > ThumbHeight) {
                int tempWidth, tempHeight;

                // The relatively taller source is scaled to the target width, the other to the
                // target height, so one side matches and the other overshoots.
                if (sourceP < destP) {
                    var ratioT = (decimal) sourceImage.Width/ThumbWidth;
                    tempWidth = (int) (sourceImage.Width/ratioT);
                    tempHeight = (int) (sourceImage.Height/ratioT);
                }
                else {
                    var ratioT = (decimal) sourceImage.Height/ThumbHeight;
                    tempWidth = (int) (sourceImage.Width/ratioT);
                    tempHeight = (int) (sourceImage.Height/ratioT);
                }

                // Snaps a side truncated to one pixel short of the target back up to the target.
                if (tempWidth + 1 == ThumbWidth) {
                    tempWidth = ThumbWidth;
                }
                if (tempHeight + 1 == ThumbHeight) {
                    tempHeight = ThumbHeight;
                }

                if (tempWidth < 1) {
                    tempWidth = 1;
                }
                if (tempHeight < 1) {
                    tempHeight = 1;
                }

                // Taken when a scaled side remains below the target; the crop then works on a
                // source-size copy.
                if (tempWidth < ThumbWidth || tempHeight < ThumbHeight) {
                    // upsample for crop
                    var src = System.Drawing.Image.FromFile(URLfilename);

                    var tb = new System.Drawing.Bitmap(sourceImage.Width, sourceImage.Height);

                    var g1 = System.Drawing.Graphics.FromImage(tb);

                    g1.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    g1.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                    g1.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;

                    var rect1 = new System.Drawing.Rectangle(0, 0, sourceImage.Width, sourceImage.Height);
                    g1.DrawImage(src, rect1, 0, 0, src.Width, src.Height, System.Drawing.GraphicsUnit.Pixel);
                    // The centring offset below comes from the source size because tb is still at
                    // source size here; integer division halves the excess, and Convert.ToInt16
                    // throws OverflowException for an offset beyond the short range.
                    g1.Dispose();

                    // do optional crop here                    
                    tb = CropImage(tb,
                        new System.Drawing.Point((int)(Convert.ToInt16(((sourceImage.Width) - ThumbWidth) / 2)),
                        (int)(Convert.ToInt16(((sourceImage.Height) - (ThumbHeight)) / 2))),
                        new System.Drawing.Point(ThumbWidth, ThumbHeight));
                    // end crop - 24/10/2010 - issue when ratios saying no crop needed when actually needed - so check for changes above before comparison on WxH

                    if (createWebp)
                    {
                        var webppath = Destination + "\\" + Path.GetFileNameWithoutExtension(Filename) + ".webp";
                        CreateWebPImage(tb, webppath, webpImageQuality);
                    }
                    else
                    {
                        if (Filename.ToLower().EndsWith(".png"))
                        {
                            tb.Save(Destination + "\\" + Filename, System.Drawing.Imaging.ImageFormat.Png);
                        }
                        else
                        {
                            var info = getEncoderInfo("image/jpeg");

                            var encParams = new System.Drawing.Imaging.EncoderParameters(1);
                            encParams.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality,
                                quality); //can lower quality

                            tb.Save(Destination + "\\" + Filename, info, encParams);
                        }
                    }
                    
                    tb.Dispose();
                    src.Dispose();
                }
                else
                {
                    // regular resize
                    var src = System.Drawing.Image.FromFile(URLfilename);

                    var tb = new System.Drawing.Bitmap(tempWidth, tempHeight);

                    var g1 = System.Drawing.Graphics.FromImage(tb);

                    g1.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    g1.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                    g1.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;

                    var rect1 = new System.Drawing.Rectangle(0, 0, tempWidth, tempHeight);

                    g1.DrawImage(src, rect1, 0, 0, src.Width, src.Height, System.Drawing.GraphicsUnit.Pixel);
                    // Offsets use tb's scaled size: 266x200 into 200x200 gives ((266-200)/2,
                    // (200-200)/2) = (33, 0), centring a 200-wide window in the 266-wide image.
                    g1.Dispose();

                    // do optional crop here
                    tb = CropImage(tb,
                        new System.Drawing.Point(Convert.ToInt16(((tb.Width) - ThumbWidth) / 2), Convert.ToInt16(((tb.Height) - ThumbHeight) / 2)),
                        new System.Drawing.Point(ThumbWidth, ThumbHeight));
                    // end crop

                    if (createWebp)
                    {
                        var webppath = Destination + "\\" + Path.GetFileNameWithoutExtension(Filename) + ".webp";
                        CreateWebPImage(tb, webppath, webpImageQuality);
                    }
                    else
                    {
                        // Case-insensitive PNG check; any other extension is saved as JPEG at the
                        // static quality under its original name.
                        if (Filename.ToLower().EndsWith(".png"))
                        {
                            tb.Save(Destination + "\\" + Filename, System.Drawing.Imaging.ImageFormat.Png);
                        }
                        else
                        {
                            var info = getEncoderInfo("image/jpeg");

                            var encParams = new System.Drawing.Imaging.EncoderParameters(1);
                            encParams.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality,
                                quality); //can lower quality

                            tb.Save(Destination + "\\" + Filename, info, encParams);
                        }
                    }
                    tb.Dispose();
                    src.Dispose();
                    // end regular resize
                }
            }
            else
            {
                // Sources already inside the box are copied or converted as they are, with no
                // centring crop.
                if (createWebp)
                {
                    var webppath = Destination + "\\" + Path.GetFileNameWithoutExtension(Filename) + ".webp";
                    CreateWebPImage(URLfilename, webppath, webpImageQuality);
                }
                else
                {
                    System.IO.File.Copy(URLfilename, Destination + "\\" + Filename, true);
                }
            }
            sourceImage.Dispose();

            // Returns the name without the prefix, matching GenerateCarouselViewerThumb.
            return origFilename;
        }

        /// <summary>
        /// Scales image to cover width x height and draws it into a new bitmap of exactly that
        /// size, using a negative offset so the overflow on one axis falls outside the canvas and
        /// is clipped; anchor chooses which edge stays. The input image is not disposed and the
        /// caller owns the returned bitmap.
        /// </summary>
        public static System.Drawing.Image imageCrop(System.Drawing.Image image, int width, int height, AnchorPosition anchor)
        {
            int originalW = image.Width;
            int originalH = image.Height;
            int resizedW = 0;
            int resizedH = 0;
            int cropX = 0;
            int cropY = 0;
            float ratio = 0;

            //*** Calculate Resized Width and Height
            float ratioW = Convert.ToSingle(width) / Convert.ToSingle(originalW);
            // ratioW and ratioH are the factors that would make each side match exactly; covering
            // needs the larger one.
            float ratioH = Convert.ToSingle(height) / Convert.ToSingle(originalH);

            //*** Calculate Ratio
            if (ratioH < ratioW)
            {
                // Width needs the larger factor, so the scaled height overshoots and only cropY is
                // set; Top and Bottom are honoured here, while Left, Right and any other anchor
                // centre vertically.
                ratio = ratioW;
                switch (anchor)
                {
                    case AnchorPosition.Top:
                        cropY = 0;
                        break;
                    case AnchorPosition.Bottom:
                        // Negative: the image moves up by its whole overflow so its bottom edge
                        // meets the canvas bottom.
                        cropY = Convert.ToInt32(height - (originalH * ratio));
                        break;
                    default:
                        // Half the overflow, rounded by Convert.ToInt32 to the nearest integer
                        // with ties to even.
                        cropY = Convert.ToInt32((height - (originalH * ratio)) / 2);
                        break;
                }
            }
            else
            {
                // Equal ratios also land here. Height needs the larger factor, so only cropX is
                // set and Top or Bottom fall to centring. Example: 800x600 into 200x200 gives
                // ratioW 0.25, ratioH 0.333, a scaled width of 266.67 and a centred cropX of
                // round(-33.33) = -33.
                ratio = ratioH;
                switch (anchor)
                {
                    case AnchorPosition.Left:
                        cropX = 0;
                        break;
                    case AnchorPosition.Right:
                        // For the same example, Right gives cropX = round(200 - 266.67) = -67,
                        // pinning the right edge.
                        cropX = Convert.ToInt32(width - (originalW * ratio));
                        break;
                    default:
                        cropX = Convert.ToInt32((width - (originalW * ratio)) / 2);
                        break;
                }
            }

            // Rounded rather than truncated, so 266.67 becomes 267; any pixel beyond the canvas is
            // simply clipped.
            resizedW = Convert.ToInt32(originalW * ratio);
            resizedH = Convert.ToInt32(originalH * ratio);

            // ***  Create the Final Image
            var bmp = new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            // The 24-bit format has no alpha channel, so transparent source pixels are not kept;
            // the source DPI is copied so the output reports the same resolution.
            bmp.SetResolution(image.HorizontalResolution, image.VerticalResolution);
            var g = System.Drawing.Graphics.FromImage(bmp);
            // Bicubic interpolation governs the scaling done by the DrawImage call below.
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

            // *** Start Cropping using a rectangle ( needs a Rectangle ) 
            g.DrawImage(image, new System.Drawing.Rectangle(cropX, cropY, resizedW, resizedH),
                new System.Drawing.Rectangle(0, 0, originalW, originalH), System.Drawing.GraphicsUnit.Pixel);

            g.Dispose();
            return bmp;
        }
    }
}
