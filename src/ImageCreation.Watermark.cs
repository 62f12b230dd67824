/*
 * Stamps a watermark image onto an image file under the web app and overwrites that file with the
 * result as a JPEG. The method splits the original into a three-by-three grid and uses the chosen
 * position to pick a cell's top-left corner. It copies the original onto a fresh 24-bit canvas and
 * then blends the watermark over it at the given opacity. In Auto size mode it shrinks an
 * oversized watermark to fit one grid cell. Errors are logged and swallowed, and a finally block
 * disposes the GDI+ objects.
 */
using System;

using System.Drawing;
using System.Drawing.Imaging;

using System.Web;
using System.Web.Caching;
using System.Web.Hosting;


using DotNetNuke.Entities.Tabs;
using DotNetNuke.Common;
using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Portals;

namespace LanraVex.Modules.LanraVexGallery
{
    public partial class ImageCreation
    {
        public enum AnchorPosition { Top = 0, Center = 1, Bottom = 2, Left = 3, Right = 4 }
        public enum Dimensions { Width = 0, Height = 1 }
        /// <summary>
        /// Both paths are app-relative and resolved through HostingEnvironment.MapPath.
        /// watermarkOpacity becomes the alpha scale applied to the watermark, so 1 keeps its own
        /// transparency and 0.5 halves it. The caller gets no exception on failure, only a log
        /// entry.
        /// </summary>
        public static void AddWatermark(string originalImageReltivePath, string watermarkImageRelativePath, float watermarkOpacity, WaterMarkPosition waterMarkPosition, WaterMarkSize waterMarkSize)
        {
            //Create objects
            Bitmap myBitmap = null;
            // These are declared outside the try so the finally block can dispose whichever of
            // them were created before any failure.
            Graphics objectDraw = null;
            Bitmap bmpWatermarkImage = null;
            // Both offsets start at 0, so any position the switch leaves out keeps the left or top
            // edge on that axis; TopLeft, for example, draws at (0, 0).
            int intXPos = 0;
            int intYPos = 0;

            try
            {

                using (Bitmap originalBitmap = new Bitmap(HostingEnvironment.MapPath(originalImageReltivePath)))
                {
                    switch (waterMarkPosition)
                    {
                        case WaterMarkPosition.TopCenter:
                            // Width / 3 divides integers before Decimal.Round sees it, so a
                            // 1000-pixel width gives 333. The second column starts at 333 and the
                            // third, below, at 666.
                            intXPos = (Convert.ToInt32(Decimal.Round((originalBitmap.Width / 3), 0)));
                            break;
                        case WaterMarkPosition.TopRight:
                            intXPos = ((Convert.ToInt32(Decimal.Round((originalBitmap.Width / 3), 0))) * 2);
                            break;
                        case WaterMarkPosition.MiddleLeft:
                            intYPos = (Convert.ToInt32(Decimal.Round((originalBitmap.Height / 3), 0)));
                            break;
                        case WaterMarkPosition.MiddleCenter:
                            intYPos = (Convert.ToInt32(Decimal.Round((originalBitmap.Height / 3), 0)));
                            intXPos = (Convert.ToInt32(Decimal.Round((originalBitmap.Width / 3), 0)));
                            break;
                        case WaterMarkPosition.MiddleRight:
                            intYPos = (Convert.ToInt32(Decimal.Round((originalBitmap.Height / 3), 0)));
                            intXPos = ((Convert.ToInt32(Decimal.Round((originalBitmap.Width / 3), 0))) * 2);
                            break;
                        case WaterMarkPosition.BottomLeft:
                            intYPos = (Convert.ToInt32(Decimal.Round((originalBitmap.Height / 3), 0)) * 2);
                            break;
                        case WaterMarkPosition.BottomCenter:
                            intYPos = (Convert.ToInt32(Decimal.Round((originalBitmap.Height / 3), 0))) * 2;
                            intXPos = (Convert.ToInt32(Decimal.Round((originalBitmap.Width / 3), 0)));
                            break;
                        case WaterMarkPosition.BottomRight:
                            intYPos = (Convert.ToInt32(Decimal.Round((originalBitmap.Height / 3), 0))) * 2;
                            intXPos = (Convert.ToInt32(Decimal.Round((originalBitmap.Width / 3), 0))) * 2;
                            break;
                    }

                    //Set transparent
                    ColorMatrix cm = new ColorMatrix();
                    // Matrix33 scales the alpha channel; the rest of the matrix stays identity, so
                    // colours are unchanged.
                    cm.Matrix33 = watermarkOpacity;
                    ImageAttributes ia = new ImageAttributes();
                    ia.SetColorMatrix(cm, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

                    //Set-up the background image

                    myBitmap = new Bitmap(originalBitmap.Width, originalBitmap.Height, PixelFormat.Format24bppRgb);
                    objectDraw = Graphics.FromImage(myBitmap);
                    objectDraw.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                    Rectangle rctDest = new Rectangle(0, 0, originalBitmap.Width, originalBitmap.Height);
                    objectDraw.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    objectDraw.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                    objectDraw.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                    objectDraw.DrawImage(originalBitmap, rctDest, 0, 0, originalBitmap.Width, originalBitmap.Height, GraphicsUnit.Pixel);
                    objectDraw.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;


                    //Set up the watermark image
                    bmpWatermarkImage = new Bitmap(HostingEnvironment.MapPath(watermarkImageRelativePath));
                    int newWatermarkHeight = bmpWatermarkImage.Width;
                    int newWatermarkWidth = bmpWatermarkImage.Height;
                    int originalWatermarkWidth = bmpWatermarkImage.Width;
                    int originalWatermarkHeight = bmpWatermarkImage.Height;
                    int normalImageHeight = bmpWatermarkImage.Height;
                    int normalImageWidth = bmpWatermarkImage.Width;

                    // The cell size, a third of the original on each axis, is the limit the
                    // watermark must fit inside.
                    if (waterMarkSize == WaterMarkSize.Auto)
                    {
                        //watermarkwidth
                        newWatermarkHeight = (Convert.ToInt32(Decimal.Round((originalBitmap.Width / 3), 0)));
                        //watermarkheight
                        newWatermarkWidth = Convert.ToInt32(Decimal.Round((originalBitmap.Height / 3), 0));
                        //normalwidth
                        normalImageWidth = (Convert.ToInt32(Decimal.Round((originalBitmap.Width / 3), 0)));
                        //normalHeight
                        normalImageHeight = (Convert.ToInt32(Decimal.Round((originalBitmap.Height / 3), 0)));

                        // The watermark is only ever shrunk, never enlarged; one that already fits
                        // is drawn at its own size by the else branch.
                        if ((bmpWatermarkImage.Width > newWatermarkHeight) || (bmpWatermarkImage.Height > newWatermarkWidth))
                        {
                            double wDiv = (double)bmpWatermarkImage.Width / (double)newWatermarkHeight;
                            double hDiv = (double)bmpWatermarkImage.Height / (double)newWatermarkWidth;

                            // Dividing by the larger ratio keeps the aspect ratio and makes both
                            // sides fit. Example: a 900x600 original gives a 300x200 cell. A
                            // 600x100 watermark gives ratios 2 and 0.5, so the divisor is 2 and
                            // the new size is 301x51 after the +1 on each side.
                            double divsor = Math.Max(wDiv, hDiv);

                            originalWatermarkWidth = (int)(bmpWatermarkImage.Width / divsor) + 1;
                            originalWatermarkHeight = (int)(bmpWatermarkImage.Height / divsor) + 1;

                            // The watermark file is loaded a second time here as the source for
                            // the scaled copy; it is disposed after drawing.
                            Image watermarkImage = Image.FromFile(HostingEnvironment.MapPath(watermarkImageRelativePath));
                            Bitmap resizedBitmap = new Bitmap(originalWatermarkWidth, originalWatermarkHeight);
                            Graphics watermarkGraphics = Graphics.FromImage(resizedBitmap);

                            watermarkGraphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                            watermarkGraphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                            watermarkGraphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;

                            // The scaled watermark is centred inside its cell only when more than
                            // 2 pixels are left over. In the 301x51 example the width is not
                            // smaller than 300, so X stays put, while the height leaves 149 pixels
                            // and Y moves down 74.
                            if (originalWatermarkWidth < normalImageWidth)
                            {
                                int widthDif = normalImageWidth - originalWatermarkWidth;
                                if (widthDif > 2)
                                {
                                    intXPos += widthDif / 2;
                                }
                            }
                            if (originalWatermarkHeight < normalImageHeight)
                            {
                                int heightDif = normalImageHeight - originalWatermarkHeight;
                                if (heightDif > 2)
                                {
                                    intYPos += heightDif / 2;
                                }
                            }

                            Rectangle destRect = new Rectangle(0, 0, originalWatermarkWidth, originalWatermarkHeight);
                            watermarkGraphics.DrawImage(watermarkImage, destRect, 0, 0, watermarkImage.Width, watermarkImage.Height, GraphicsUnit.Pixel);
                            watermarkGraphics.Dispose();
                            Rectangle destRect2 = new Rectangle(intXPos, intYPos, originalWatermarkWidth, originalWatermarkHeight);
                            // The opacity attributes are applied only in this final draw onto the
                            // canvas, not in the resize step.
                            objectDraw.DrawImage(resizedBitmap, destRect2, 0, 0, originalWatermarkWidth, originalWatermarkHeight, GraphicsUnit.Pixel, ia);

                            //clean up
                            resizedBitmap.Dispose();
                            watermarkImage.Dispose();
                        }
                        else
                        {
                            // A watermark that fits is drawn at its native size at the cell's
                            // corner, without centring.
                            Rectangle destRect2 = new Rectangle(intXPos, intYPos, originalWatermarkWidth, originalWatermarkHeight);
                            objectDraw.DrawImage(bmpWatermarkImage, destRect2, 0, 0, originalWatermarkWidth, originalWatermarkHeight, GraphicsUnit.Pixel, ia);
                        }
                    }
                    else
                    {
                        // In every size mode other than Auto, the watermark keeps its native size
                        // and may run past the canvas edge, where it is clipped.
                        Rectangle destRect2 = new Rectangle(intXPos, intYPos, originalWatermarkWidth, originalWatermarkHeight);
                        objectDraw.DrawImage(bmpWatermarkImage, destRect2, 0, 0, originalWatermarkWidth, originalWatermarkHeight, GraphicsUnit.Pixel, ia);
                    }
                }

                //Output to file
                myBitmap.Save(HostingEnvironment.MapPath(originalImageReltivePath), ImageFormat.Jpeg);

            }
            catch (Exception exc)
            {
                // The exception is logged rather than rethrown; if it happens before the save, the
                // original file is left as it was.
                DataAcess.LogException(exc, "Creating an Image Watermark", 1, new PortalSettings());
            }
            finally
            {
                // The canvas, its Graphics and the first watermark bitmap are released here on
                // both success and failure.
                if (objectDraw != null)
                {
                    objectDraw.Dispose();
                }
                if (myBitmap != null)
                {
                    myBitmap.Dispose();
                }
                if (bmpWatermarkImage != null)
                {
                    bmpWatermarkImage.Dispose();
                }
            }
        }
    }
}
