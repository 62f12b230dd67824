// Stand-in for the ImageProcessor WebP plugin (not served here): the WebP format the gallery module
// calls, encoded and decoded with SkiaSharp (native libSkiaSharp.so from SkiaSharp.NativeAssets.Linux.NoDependencies).
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using SkiaSharp;

namespace ImageProcessor.Plugins.WebP.Imaging.Formats
{
    /// <summary>The WebP format, for ImageFactory.Format; ImageFactory.Load also reads it.</summary>
    public class WebPFormat
    {
        /// <summary>Whether the bytes start as a WebP file does: "RIFF", a size, "WEBP".</summary>
        internal static bool IsWebP(byte[] bytes)
        {
            return bytes.Length >= 12
                && bytes[0] == 0x52 && bytes[1] == 0x49 && bytes[2] == 0x46 && bytes[3] == 0x46
                && bytes[8] == 0x57 && bytes[9] == 0x45 && bytes[10] == 0x42 && bytes[11] == 0x50;
        }

        internal static Image Load(byte[] bytes)
        {
            using (SKBitmap decoded = SKBitmap.Decode(bytes))
            {
                if (decoded == null)
                {
                    throw new ArgumentException("The WebP image could not be decoded.");
                }

                using (SKBitmap bgra = new SKBitmap(new SKImageInfo(decoded.Width, decoded.Height, SKColorType.Bgra8888, SKAlphaType.Unpremul)))
                {
                    if (!decoded.CopyTo(bgra, SKColorType.Bgra8888))
                    {
                        // Fall back to drawing when a direct pixel conversion is not offered.
                        using (var canvas = new SKCanvas(bgra))
                        {
                            canvas.Clear(SKColors.Transparent);
                            canvas.DrawBitmap(decoded, 0, 0);
                        }
                    }

                    var bitmap = new Bitmap(bgra.Width, bgra.Height, PixelFormat.Format32bppArgb);
                    BitmapData data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                    try
                    {
                        byte[] row = new byte[bgra.Width * 4];
                        for (int y = 0; y < bgra.Height; y++)
                        {
                            System.Runtime.InteropServices.Marshal.Copy(bgra.GetPixels() + (y * bgra.RowBytes), row, 0, row.Length);
                            System.Runtime.InteropServices.Marshal.Copy(row, 0, data.Scan0 + (y * data.Stride), row.Length);
                        }
                    }
                    finally
                    {
                        bitmap.UnlockBits(data);
                    }

                    return bitmap;
                }
            }
        }

        /// <summary>Encodes the image as WebP at the quality, 0 to 100.</summary>
        internal void Save(Stream stream, Image image, int quality)
        {
            using (var source = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb))
            {
                using (Graphics graphics = Graphics.FromImage(source))
                {
                    graphics.DrawImage(image, 0, 0, image.Width, image.Height);
                }

                BitmapData data = source.LockBits(new Rectangle(0, 0, source.Width, source.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                try
                {
                    // GDI+'s 32bpp ARGB is B, G, R, A in memory, not premultiplied.
                    var info = new SKImageInfo(source.Width, source.Height, SKColorType.Bgra8888, SKAlphaType.Unpremul);
                    using (SKImage skImage = SKImage.FromPixelCopy(info, data.Scan0, data.Stride))
                    using (SKData encoded = skImage.Encode(SKEncodedImageFormat.Webp, Math.Max(0, Math.Min(100, quality))))
                    {
                        if (encoded == null)
                        {
                            throw new NotSupportedException("The native SkiaSharp library could not encode WebP.");
                        }

                        encoded.SaveTo(stream);
                    }
                }
                finally
                {
                    source.UnlockBits(data);
                }
            }
        }
    }
}
