// Stand-in for the ImageProcessor library (not served here): the members the gallery module calls, over System.Drawing.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace ImageProcessor.Imaging.Formats
{
    /// <summary>
    /// A format that System.Drawing (GDI+, libgdiplus under Mono) encodes and decodes itself.
    /// </summary>
    public abstract class FormatBase : ISupportedImageFormat
    {
        protected FormatBase()
        {
            this.Quality = 90;
        }

        public abstract byte[][] FileHeaders { get; }

        public abstract string DefaultExtension { get; }

        public abstract string MimeType { get; }

        /// <summary>The GDI+ format used to save.</summary>
        public abstract ImageFormat ImageFormat { get; }

        public int Quality { get; set; }

        public virtual Image Load(Stream stream)
        {
            // The decoded image stays tied to its stream in GDI+, so the pixels are copied into a
            // bitmap of their own.
            using (Image decoded = Image.FromStream(stream))
            {
                return new Bitmap(decoded);
            }
        }

        public virtual void Save(Stream stream, Image image)
        {
            image.Save(stream, this.ImageFormat);
        }
    }

    public class JpegFormat : FormatBase
    {
        public override byte[][] FileHeaders
        {
            get { return new[] { new byte[] { 0xFF, 0xD8, 0xFF } }; }
        }

        public override string DefaultExtension
        {
            get { return "jpg"; }
        }

        public override string MimeType
        {
            get { return "image/jpeg"; }
        }

        public override ImageFormat ImageFormat
        {
            get { return ImageFormat.Jpeg; }
        }

        public override void Save(Stream stream, Image image)
        {
            ImageCodecInfo codec = null;
            foreach (ImageCodecInfo encoder in ImageCodecInfo.GetImageEncoders())
            {
                if (encoder.MimeType == this.MimeType)
                {
                    codec = encoder;
                }
            }

            if (codec == null)
            {
                image.Save(stream, ImageFormat.Jpeg);
                return;
            }

            using (var parameters = new EncoderParameters(1))
            {
                parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)System.Math.Max(0, System.Math.Min(100, this.Quality)));
                image.Save(stream, codec, parameters);
            }
        }
    }

    public class PngFormat : FormatBase
    {
        public override byte[][] FileHeaders
        {
            get { return new[] { new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A } }; }
        }

        public override string DefaultExtension
        {
            get { return "png"; }
        }

        public override string MimeType
        {
            get { return "image/png"; }
        }

        public override ImageFormat ImageFormat
        {
            get { return ImageFormat.Png; }
        }
    }

    public class GifFormat : FormatBase
    {
        public override byte[][] FileHeaders
        {
            get { return new[] { System.Text.Encoding.ASCII.GetBytes("GIF87a"), System.Text.Encoding.ASCII.GetBytes("GIF89a") }; }
        }

        public override string DefaultExtension
        {
            get { return "gif"; }
        }

        public override string MimeType
        {
            get { return "image/gif"; }
        }

        public override ImageFormat ImageFormat
        {
            get { return ImageFormat.Gif; }
        }
    }

    public class BitmapFormat : FormatBase
    {
        public override byte[][] FileHeaders
        {
            get { return new[] { System.Text.Encoding.ASCII.GetBytes("BM") }; }
        }

        public override string DefaultExtension
        {
            get { return "bmp"; }
        }

        public override string MimeType
        {
            get { return "image/bmp"; }
        }

        public override ImageFormat ImageFormat
        {
            get { return ImageFormat.Bmp; }
        }
    }
}
