// Stand-in for the ImageProcessor library (not served here): the members the gallery module calls, over System.Drawing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ImageProcessor.Imaging.Formats;
using ImageProcessor.Plugins.WebP.Imaging.Formats;

namespace ImageProcessor.Configuration
{
    /// <summary>
    /// Holds the formats that ImageFactory recognises when it loads an image.
    /// </summary>
    public sealed class ImageProcessorBootstrapper
    {
        private static readonly Lazy<ImageProcessorBootstrapper> Lazy = new Lazy<ImageProcessorBootstrapper>(() => new ImageProcessorBootstrapper());

        private ImageProcessorBootstrapper()
        {
            this.SupportedImageFormats = new List<Type> { typeof(JpegFormat), typeof(PngFormat), typeof(GifFormat), typeof(BitmapFormat), typeof(WebPFormat) };
        }

        public static ImageProcessorBootstrapper Instance
        {
            get { return Lazy.Value; }
        }

        /// <summary>The format types tried, in order, against an image's leading bytes.</summary>
        public IList<Type> SupportedImageFormats { get; private set; }

        /// <summary>
        /// Returns a new instance of the format whose file header the bytes start with, or null.
        /// </summary>
        public ISupportedImageFormat DetectFormat(byte[] bytes)
        {
            foreach (Type type in this.SupportedImageFormats)
            {
                var format = (ISupportedImageFormat)Activator.CreateInstance(type);
                foreach (byte[] header in format.FileHeaders)
                {
                    if (bytes.Length >= header.Length && bytes.Take(header.Length).SequenceEqual(header))
                    {
                        return format;
                    }
                }
            }

            return null;
        }
    }
}
