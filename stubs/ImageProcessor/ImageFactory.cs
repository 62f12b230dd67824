// Stand-in for the ImageProcessor library (not served here): the members the gallery module calls, over System.Drawing.
using System;
using System.Drawing;
using System.IO;
using ImageProcessor.Plugins.WebP.Imaging.Formats;

namespace ImageProcessor
{
    /// <summary>
    /// Loads an image, sets the format and quality it is saved in (each step returns the factory) and saves it.
    /// </summary>
    public class ImageFactory : IDisposable
    {
        private Image image;

        private WebPFormat format;

        private int quality = 90;

        /// <param name="preserveExifData">Whether EXIF data is kept; the WebP written here carries none either way.</param>
        public ImageFactory(bool preserveExifData = false)
        {
        }

        public ImageFactory Load(string imagePath)
        {
            return this.Load(File.ReadAllBytes(imagePath));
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

        /// <summary>Sets the format the image is saved in.</summary>
        public ImageFactory Format(WebPFormat format)
        {
            this.EnsureLoaded();
            this.format = format;
            return this;
        }

        /// <summary>Sets the encoding quality, 0 to 100.</summary>
        public ImageFactory Quality(int percentage)
        {
            this.EnsureLoaded();
            this.quality = percentage;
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
            if (this.format == null)
            {
                throw new InvalidOperationException("No format to save in: call Format first.");
            }

            this.format.Save(stream, this.image, this.quality);
            return this;
        }

        public void Dispose()
        {
            if (this.image != null)
            {
                this.image.Dispose();
                this.image = null;
            }
        }

        private ImageFactory Load(byte[] bytes)
        {
            Image loaded;
            if (WebPFormat.IsWebP(bytes))
            {
                loaded = WebPFormat.Load(bytes);
            }
            else
            {
                // Any format GDI+ reads (JPEG, PNG, GIF, BMP, TIFF...). The decoded image stays tied
                // to its stream, so the pixels are copied into a bitmap of their own.
                using (var stream = new MemoryStream(bytes))
                using (Image decoded = Image.FromStream(stream))
                {
                    loaded = new Bitmap(decoded);
                }
            }

            this.Dispose();
            this.image = loaded;
            return this;
        }

        private void EnsureLoaded()
        {
            if (this.image == null)
            {
                throw new InvalidOperationException("No image is loaded: call Load first.");
            }
        }
    }
}
