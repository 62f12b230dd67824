// Stand-in for the ImageProcessor WebP plugin (not served here): the WebP format the gallery module
// calls, encoded and decoded with SkiaSharp (native libSkiaSharp.so from SkiaSharp.NativeAssets.Linux.NoDependencies).
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ImageProcessor.Imaging.Formats;
using SkiaSharp;

namespace ImageProcessor.Plugins.WebP.Imaging.Formats
{
    public class WebPFormat : ISupportedImageFormat
    {
        public WebPFormat()
        {
            this.Quality = 90;
        }

        public byte[][] FileHeaders
        {
            // "RIFF"; the "WEBP" tag at offset 8 is checked in Load.
            get { return new[] { new byte[] { 0x52, 0x49, 0x46, 0x46 } }; }
        }

        public string DefaultExtension
        {
            get { return "webp"; }
        }

        public string MimeType
        {
            get { return "image/webp"; }
        }

        public int Quality { get; set; }

        public Image Load(Stream stream)
        {
            using (SKBitmap decoded = Decode(stream))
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

        public void Save(Stream stream, Image image)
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
                    using (SKData encoded = skImage.Encode(SKEncodedImageFormat.Webp, Math.Max(0, Math.Min(100, this.Quality))))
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

        private static SKBitmap Decode(Stream stream)
        {
            var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            byte[] bytes = buffer.ToArray();
            if (bytes.Length < 12 || bytes[8] != 0x57 || bytes[9] != 0x45 || bytes[10] != 0x42 || bytes[11] != 0x50)
            {
                throw new ArgumentException("The stream does not hold a WebP image.");
            }

            SKBitmap decoded = SKBitmap.Decode(bytes);
            if (decoded == null)
            {
                throw new ArgumentException("The WebP image could not be decoded.");
            }

            return decoded;
        }
    }
}
