using System;
using Newtonsoft.Json;

namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// The EXIF data of a media item as stored in JSON: one "TagName":"value" pair per tag, with
    /// the names of ExifLib's ExifTags (ExifTagsManipulation.ReadExifData). The properties are
    /// read by name (reflection) for display, each titled by the resource "gvMetaData_{name}_Title";
    /// ISO and DateTimeEx are the display names of ISOSpeedRatings and DateTime. Unknown tags are
    /// ignored.
    /// </summary>
    [Serializable]
    public class ExifMetaData
    {
        public string Make { get; set; }
        public string Model { get; set; }
        public string ExposureTime { get; set; }
        public string FNumber { get; set; }
        [JsonProperty("ISOSpeedRatings")]
        public string ISO { get; set; }
        public string DateTimeDigitized { get; set; }
        public string DateTimeOriginal { get; set; }
        [JsonProperty("DateTime")]
        public string DateTimeEx { get; set; }

        public string Orientation { get; set; }
        public string ImageDescription { get; set; }
        public string Artist { get; set; }
        public string Copyright { get; set; }
        public string Software { get; set; }
        public string ExposureProgram { get; set; }
        public string ExposureBiasValue { get; set; }
        public string MaxApertureValue { get; set; }
        public string MeteringMode { get; set; }
        public string LightSource { get; set; }
        public string Flash { get; set; }
        public string FocalLength { get; set; }
        public string FocalLengthIn35mmFilm { get; set; }
        public string WhiteBalance { get; set; }
        public string PixelXDimension { get; set; }
        public string PixelYDimension { get; set; }

        public string GPSLatitudeRef { get; set; }
        public string GPSLatitude { get; set; }
        public string GPSLongitudeRef { get; set; }
        public string GPSLongitude { get; set; }
        public string GPSAltitude { get; set; }
    }
}
