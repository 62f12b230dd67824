// Stand-in for the ImageProcessor library (not served here): the members the gallery module calls, over System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ImageProcessor.Configuration;
using ImageProcessor.Imaging;
using ImageProcessor.Imaging.Formats;
using ImageProcessor.Processors;

namespace ImageProcessor
{
    /// <summary>
    /// Loads an image, changes it step by step (each step returns the factory) and saves it.
    /// </summary>
    public class ImageFactory : IDisposable
    {
        private Color backgroundColor = Color.Transparent;

        /// <param name="preserveExifData">Whether the EXIF property items of the loaded image are kept.</param>
        public ImageFactory(bool preserveExifData = false)
        {
            this.PreserveExifData = preserveExifData;
        }

        public bool PreserveExifData { get; set; }

        /// <summary>The image as it stands after the steps so far.</summary>
        public Image Image { get; private set; }

        /// <summary>The format the image will be saved in: that of the loaded file unless Format was called.</summary>
        public ISupportedImageFormat CurrentImageFormat { get; private set; }

        /// <summary>The path the image was loaded from, if any.</summary>
        public string ImagePath { get; private set; }

        public ImageFactory Load(string imagePath)
        {
            byte[] bytes = File.ReadAllBytes(imagePath);
            this.ImagePath = imagePath;
            return this.Load(bytes);
        }

        public ImageFactory Load(Stream stream)
        {
            // A stream just written to is read from its start.
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }

            var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            return this.Load(buffer.ToArray());
        }

        public ImageFactory Load(byte[] bytes)
        {
            ISupportedImageFormat format = ImageProcessorBootstrapper.Instance.DetectFormat(bytes);
            Image loaded;
            using (var stream = new MemoryStream(bytes))
            {
                if (format == null)
                {
                    // Not a known header: GDI+ may still read it (TIFF, ICO...); it is saved as PNG unless Format is called.
                    format = new PngFormat();
                    using (Image decoded = Image.FromStream(stream))
                    {
                        loaded = this.CopyImage(decoded);
                    }
                }
                else if (format is FormatBase)
                {
                    using (Image decoded = Image.FromStream(stream))
                    {
                        loaded = this.CopyImage(decoded);
                    }
                }
                else
                {
                    loaded = format.Load(stream);
                }
            }

            this.SetImage(loaded);
            this.CurrentImageFormat = format;
            return this;
        }

        /// <summary>Sets the format the image is saved in; the quality set so far carries over.</summary>
        public ImageFactory Format(ISupportedImageFormat format)
        {
            this.EnsureLoaded();
            if (this.CurrentImageFormat != null)
            {
                format.Quality = this.CurrentImageFormat.Quality;
            }

            this.CurrentImageFormat = format;
            return this;
        }

        /// <summary>Sets the encoding quality, 0 to 100.</summary>
        public ImageFactory Quality(int percentage)
        {
            this.EnsureLoaded();
            this.CurrentImageFormat.Quality = percentage;
            return this;
        }

        /// <summary>Sets the colour used for padding and, in formats without transparency, under transparent pixels.</summary>
        public ImageFactory BackgroundColor(Color color)
        {
            this.EnsureLoaded();
            this.backgroundColor = color;
            return this;
        }

        /// <summary>Resizes to the size keeping the ratio (a zero side follows from the other).</summary>
        public ImageFactory Resize(Size size)
        {
            return this.Resize(new ResizeLayer(size));
        }

        public ImageFactory Resize(ResizeLayer resizeLayer)
        {
            this.EnsureLoaded();
            Bitmap resized = Resizer.Resize(this.Image, resizeLayer, this.backgroundColor);
            if (resized != null)
            {
                this.CopyExif(this.Image, resized);
                this.SetImage(resized);
            }

            return this;
        }

        public ImageFactory Save(string filePath)
        {
            this.EnsureLoaded();
            string directory = Path.GetDirectoryName(Path.GetFullPath(filePath));
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Encoded in memory first, so that a failed encode leaves no partial file.
            using (var buffer = new MemoryStream())
            {
                this.Save(buffer);
                File.WriteAllBytes(filePath, buffer.ToArray());
            }

            return this;
        }

        public ImageFactory Save(Stream stream)
        {
            this.EnsureLoaded();
            if (this.CurrentImageFormat is JpegFormat || this.CurrentImageFormat is BitmapFormat)
            {
                // No transparency in these formats: transparent pixels go onto the background colour, or white.
                Color under = this.backgroundColor.A == 0 ? Color.White : this.backgroundColor;
                using (var flat = new Bitmap(this.Image.Width, this.Image.Height, PixelFormat.Format24bppRgb))
                {
                    Resizer.CopyResolution(this.Image, flat);
                    using (Graphics graphics = Graphics.FromImage(flat))
                    {
                        graphics.Clear(under);
                        graphics.DrawImage(this.Image, 0, 0, this.Image.Width, this.Image.Height);
                    }

                    this.CopyExif(this.Image, flat);
                    this.CurrentImageFormat.Save(stream, flat);
                }
            }
            else
            {
                this.CurrentImageFormat.Save(stream, this.Image);
            }

            return this;
        }

        public void Dispose()
        {
            if (this.Image != null)
            {
                this.Image.Dispose();
                this.Image = null;
            }
        }

        private Image CopyImage(Image decoded)
        {
            var copy = new Bitmap(decoded.Width, decoded.Height, PixelFormat.Format32bppArgb);
            Resizer.CopyResolution(decoded, copy);
            using (Graphics graphics = Graphics.FromImage(copy))
            {
                graphics.DrawImage(decoded, 0, 0, decoded.Width, decoded.Height);
            }

            this.CopyExif(decoded, copy);
            return copy;
        }

        private void CopyExif(Image from, Image to)
        {
            if (!this.PreserveExifData)
            {
                return;
            }

            try
            {
                foreach (PropertyItem item in from.PropertyItems)
                {
                    to.SetPropertyItem(item);
                }
            }
            catch (Exception)
            {
                // Some decoders offer no property items; the image is kept without them.
            }
        }

        private void SetImage(Image image)
        {
            if (this.Image != null && !ReferenceEquals(this.Image, image))
            {
                this.Image.Dispose();
            }

            this.Image = image;
        }

        private void EnsureLoaded()
        {
            if (this.Image == null)
            {
                throw new InvalidOperationException("No image is loaded: call Load first.");
            }
        }
    }
}
