// Stand-in for the ImageProcessor library (not served here): the members the gallery module calls, over System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using ImageProcessor.Imaging;

namespace ImageProcessor.Processors
{
    /// <summary>
    /// Works out and draws a resize as a ResizeLayer asks for it.
    /// </summary>
    public static class Resizer
    {
        /// <summary>
        /// Returns a new bitmap holding the resized image, or null when the image is to stay as it is.
        /// </summary>
        public static Bitmap Resize(Image source, ResizeLayer layer, Color backgroundColor)
        {
            int sourceWidth = source.Width;
            int sourceHeight = source.Height;
            int width = layer.Size.Width;
            int height = layer.Size.Height;
            if (width <= 0 && height <= 0)
            {
                return null;
            }

            double ratioX = width > 0 ? (double)width / sourceWidth : 0;
            double ratioY = height > 0 ? (double)height / sourceHeight : 0;

            // A missing side follows from the ratio of the other; then there is nothing to pad or crop.
            if (width <= 0)
            {
                width = Math.Max(1, (int)Math.Round(sourceWidth * ratioY));
                ratioX = ratioY;
            }
            else if (height <= 0)
            {
                height = Math.Max(1, (int)Math.Round(sourceHeight * ratioX));
                ratioY = ratioX;
            }

            int canvasWidth = width;
            int canvasHeight = height;
            int drawWidth = width;
            int drawHeight = height;
            ResizeMode mode = layer.ResizeMode;

            if (mode == ResizeMode.BoxPad && sourceWidth <= width && sourceHeight <= height)
            {
                // Smaller than the box: placed as it is on the canvas.
                drawWidth = sourceWidth;
                drawHeight = sourceHeight;
            }
            else if (mode == ResizeMode.Pad || mode == ResizeMode.BoxPad)
            {
                double ratio = Math.Min(ratioX, ratioY);
                drawWidth = Math.Max(1, (int)Math.Round(sourceWidth * ratio));
                drawHeight = Math.Max(1, (int)Math.Round(sourceHeight * ratio));
            }
            else if (mode == ResizeMode.Crop)
            {
                double ratio = Math.Max(ratioX, ratioY);
                drawWidth = Math.Max(1, (int)Math.Round(sourceWidth * ratio));
                drawHeight = Math.Max(1, (int)Math.Round(sourceHeight * ratio));
            }
            else if (mode == ResizeMode.Max)
            {
                double ratio = Math.Min(ratioX, ratioY);
                canvasWidth = drawWidth = Math.Max(1, (int)Math.Round(sourceWidth * ratio));
                canvasHeight = drawHeight = Math.Max(1, (int)Math.Round(sourceHeight * ratio));
            }
            else if (mode == ResizeMode.Min)
            {
                if (sourceWidth <= width || sourceHeight <= height)
                {
                    return null;
                }

                double ratio = Math.Max(ratioX, ratioY);
                canvasWidth = drawWidth = Math.Max(1, (int)Math.Round(sourceWidth * ratio));
                canvasHeight = drawHeight = Math.Max(1, (int)Math.Round(sourceHeight * ratio));
            }

            if (!layer.Upscale && (drawWidth > sourceWidth || drawHeight > sourceHeight))
            {
                return null;
            }

            int x = 0;
            int y = 0;
            AnchorPosition anchor = layer.AnchorPosition;
            if (canvasWidth != drawWidth)
            {
                x = IsLeft(anchor) ? 0 : IsRight(anchor) ? canvasWidth - drawWidth : (canvasWidth - drawWidth) / 2;
            }

            if (canvasHeight != drawHeight)
            {
                y = IsTop(anchor) ? 0 : IsBottom(anchor) ? canvasHeight - drawHeight : (canvasHeight - drawHeight) / 2;
            }

            var result = new Bitmap(canvasWidth, canvasHeight, PixelFormat.Format32bppArgb);
            CopyResolution(source, result);
            using (Graphics graphics = Graphics.FromImage(result))
            {
                graphics.Clear(backgroundColor);
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                graphics.CompositingQuality = CompositingQuality.HighQuality;
                using (var attributes = new ImageAttributes())
                {
                    // Stops the edge pixels from blending with the transparent outside.
                    attributes.SetWrapMode(WrapMode.TileFlipXY);
                    graphics.DrawImage(source, new Rectangle(x, y, drawWidth, drawHeight), 0, 0, sourceWidth, sourceHeight, GraphicsUnit.Pixel, attributes);
                }
            }

            return result;
        }

        /// <summary>Gives the bitmap the source's DPI, when the source has one (libgdiplus may report 0).</summary>
        public static void CopyResolution(Image source, Bitmap target)
        {
            if (source.HorizontalResolution > 0 && source.VerticalResolution > 0)
            {
                target.SetResolution(source.HorizontalResolution, source.VerticalResolution);
            }
        }

        private static bool IsLeft(AnchorPosition anchor)
        {
            return anchor == AnchorPosition.Left || anchor == AnchorPosition.TopLeft || anchor == AnchorPosition.BottomLeft;
        }

        private static bool IsRight(AnchorPosition anchor)
        {
            return anchor == AnchorPosition.Right || anchor == AnchorPosition.TopRight || anchor == AnchorPosition.BottomRight;
        }

        private static bool IsTop(AnchorPosition anchor)
        {
            return anchor == AnchorPosition.Top || anchor == AnchorPosition.TopLeft || anchor == AnchorPosition.TopRight;
        }

        private static bool IsBottom(AnchorPosition anchor)
        {
            return anchor == AnchorPosition.Bottom || anchor == AnchorPosition.BottomLeft || anchor == AnchorPosition.BottomRight;
        }
    }
}
