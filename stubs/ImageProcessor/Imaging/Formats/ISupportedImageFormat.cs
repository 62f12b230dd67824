// Stand-in for the ImageProcessor library (not served here): the members the gallery module calls, over System.Drawing.
using System.Drawing;
using System.IO;

namespace ImageProcessor.Imaging.Formats
{
    /// <summary>
    /// An image format that ImageFactory can read and write.
    /// </summary>
    public interface ISupportedImageFormat
    {
        /// <summary>Leading bytes that identify a file of this format.</summary>
        byte[][] FileHeaders { get; }

        /// <summary>Extension without the dot, e.g. "jpg".</summary>
        string DefaultExtension { get; }

        string MimeType { get; }

        /// <summary>Encoding quality, 0 to 100 (ignored by lossless formats).</summary>
        int Quality { get; set; }

        /// <summary>Decodes an image from the stream.</summary>
        Image Load(Stream stream);

        /// <summary>Encodes the image to the stream.</summary>
        void Save(Stream stream, Image image);
    }
}
