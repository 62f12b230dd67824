using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Web.Hosting;
using System.Web.UI.WebControls;
using ExifLib;
using Newtonsoft.Json;

namespace LanraVex.Modules.LanraVexGallery.Exif
{
    public class ExifTagsManipulation
    {
        /// <summary>
        ///     Gets the image codec information.
        /// </summary>
        /// <param name="mimeType">type of the MIME.</param>
        /// <returns>ImageCodecInfo</returns>
        private static ImageCodecInfo GetImageCodecInfo(string mimeType)
        {
            var encoders = ImageCodecInfo.GetImageEncoders();
            for (var i = 0; i < encoders.Length; i++)
            {
                if (encoders[i].MimeType == mimeType)
                    return encoders[i];
            }
            // Null when no installed encoder has this MIME type.
            return null;
        }

        /// <summary>
        ///     Gets the exif and GPS metada.
        /// </summary>
        /// <param name="imageThumbPath">The image thumb path.</param>
        /// <returns></returns>
        public static string GetExifAndGPSMetada(string imageThumbPath, ref float flLatitude, ref float flLongitude)
        {
            var metaData = string.Empty;
            try
            {
                metaData = ReadExifData(HostingEnvironment.MapPath(imageThumbPath));
                var objItem = JsonConvert.DeserializeObject<ExifMetaData>(metaData);
                string[] lat;
                string[] lng;
                if (objItem.GPSLatitude != null && objItem.GPSLongitude != null)
                {
                    // Degrees, minutes and seconds may be separated by ':', ';' or '|' (as
                    // ReadExifData joins them), so each becomes ',' before splitting. Only exactly three parts are converted; otherwise the
                    // ref coordinates keep their incoming values.
                    objItem.GPSLatitude = objItem.GPSLatitude.Replace(':', ',').Replace(';', ',').Replace('|', ',');
                    objItem.GPSLongitude = objItem.GPSLongitude.Replace(':', ',').Replace(';', ',').Replace('|', ',');
                    lat = objItem.GPSLatitude.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    lng = objItem.GPSLongitude.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    if (lat.Length == 3 && lng.Length == 3)
                    {
                        flLatitude = (float) MapsManipulation.ConvertDegreeAngleToDouble(double.Parse(lat[0]),
                            double.Parse(lat[1]),
                            double.Parse(lat[2]), objItem.GPSLatitudeRef);
                        flLongitude = (float) MapsManipulation.ConvertDegreeAngleToDouble(double.Parse(lng[0]),
                            double.Parse(lng[1]),
                            double.Parse(lng[2]), objItem.GPSLongitudeRef);
                    }
                }
                var orientationValue = 0;
                // Orientation 1 needs no change, and values outside 2 to 8 are not valid
                // orientations, so only 2 to 8 rewrite the thumbnail.
                if (objItem != null && objItem.Orientation != null && int.TryParse(objItem.Orientation, out orientationValue) &&
                    orientationValue > 1 && orientationValue < 9)
                    FixImageOrientation(imageThumbPath, orientationValue);
            }
            catch
            {
            }
            return metaData;
        }

        /// <summary>
        ///     Reads the exif data.
        /// </summary>
        /// <param name="imageFilePath">The image file path.</param>
        /// <returns></returns>
        public static string ReadExifData(string imageFilePath)
        {
            // If the file cannot be read, the result is just "{}".
            var output = "{";
            try
            {
                using (var reader = new ExifReader(imageFilePath))
                {
                    // Parse the tags
                    var tags = Enum.GetValues(typeof (ExifTags)).Cast<ushort>()
                        .Select(tagID =>
                        {
                            object value;
                            if (!reader.GetTagValue(tagID, out value)) return null;
                            if (tagID == 0x9c9b)
                            {
                                //If the tag is the XP Title then we need to decode it to unicode
                                var array = value as byte[];
                                // XP tags hold UTF-16 text ending in a two-byte null terminator,
                                // which is cut off here. If the decoded text is empty, the raw
                                // byte array is formatted like any other tag.
                                var xpstring = System.Text.Encoding.Unicode.GetString(array, 0, array.Length - 2);
                                //Return if we got a valid string, otherwise continue with the tag
                                if (!string.IsNullOrEmpty(xpstring))
                                {
                                    return string.Format("\"{0}\":\"{1}\"", Enum.GetName(typeof (ExifTags), tagID),
                                        xpstring);
                                }
                            }
                            else
                            {
                                //For any other type of tag, check if it is a scaled tag and append its numerator and denominator
                                int[] data;
                                if (value is double && reader.GetTagValue(tagID, out data))
                                {
                                    // For a scaled tag, the entry holds the value, numerator and
                                    // denominator, e.g. 2.8 with {28,10} becomes "2.8,28,10".
                                    value = string.Format("{0},{1},{2}", value, data[0], data[1]);
                                }
                            }

                            //For all other situations, return the value of the tag
                            return string.Format("\"{0}\":\"{1}\"", Enum.GetName(typeof (ExifTags), tagID),
                                GetStringRepresentation(value));
                        })
                        .Where(c => c != null)
                        .ToArray();

                    output += string.Join(",", tags);
                }
            }
            catch
            {
            }
            if (output.EndsWith(","))
                output = output.Substring(0, output.Length - 1);
            output += "}";
            return output;
        }

        /// <summary>
        ///     Gets the string representation.
        /// </summary>
        /// <param name="c">The c.</param>
        /// <returns></returns>
        private static string GetStringRepresentation(object c)
        {
            // Array values are joined with '|', e.g. {0,2,2,0} becomes "0|2|2|0".
            var array = c as Array;
            if (array != null)
            {
                return string.Join("|", array.Cast<object>().Select(c1 => c1.ToString()).ToArray());
            }
            return c.ToString();
        }

        /// <summary>
        ///     Gets the selected exif meta data.
        /// </summary>
        /// <param name="exifMetaData">The exif meta data.</param>
        /// <param name="cblSelectedOptions">The CBL selected options.</param>
        /// <returns></returns>
        public static string GetSelectedExifMetaData(string exifMetaData, CheckBoxList cblSelectedOptions)
        {
            var objString = string.Empty;
            if (!string.IsNullOrEmpty(exifMetaData))
            {
                try
                {
                    var objItem = JsonConvert.DeserializeObject<ExifMetaData>(exifMetaData);
                    var objType = objItem.GetType();
                    objType.GetProperties();
                    foreach (ListItem objOption in cblSelectedOptions.Items)
                    {
                        // Each option's Value must name a property of ExifMetaData. An unknown
                        // name throws, which ends the loop and returns only the values gathered so
                        // far.
                        if (objOption.Selected &&
                            objItem.GetType().GetProperty(objOption.Value).GetValue(objItem, null) != null)
                            objString = objString + objItem.GetType().GetProperty(objOption.Value).GetValue(objItem, null) +
                                        ",";
                    }
                }
                catch
                {
                }
            }
            return objString;
        }

        /// <summary>
        ///     Gets the type of the rotate flip by exif orientation data.
        /// </summary>
        /// <param name="orientation">The orientation.</param>
        /// <returns></returns>
        public static RotateFlipType GetRotateFlipTypeByExifOrientationData(int orientation)
        {
            // Orientation 6 means the camera was turned 90° clockwise. Any value outside 1 to 8
            // leaves the image unchanged.
            switch (orientation)
            {
                case 1:
                    return RotateFlipType.RotateNoneFlipNone;
                case 2:
                    return RotateFlipType.RotateNoneFlipX;
                case 3:
                    return RotateFlipType.Rotate180FlipNone;
                case 4:
                    return RotateFlipType.Rotate180FlipX;
                case 5:
                    return RotateFlipType.Rotate90FlipX;
                case 6:
                    return RotateFlipType.Rotate90FlipNone;
                case 7:
                    return RotateFlipType.Rotate270FlipX;
                case 8:
                    return RotateFlipType.Rotate270FlipNone;
            }
            return RotateFlipType.RotateNoneFlipNone;
        }

        /// <summary>
        ///     Fixes the image orientation.
        /// </summary>
        /// <param name="thumbnailFilePath">The thumbnail file path.</param>
        /// <param name="orientationValue">The orientation value.</param>
        public static void FixImageOrientation(string thumbnailFilePath, int orientationValue)
        {
            var flip = GetRotateFlipTypeByExifOrientationData(orientationValue);
            System.Drawing.Image image;
            // Image.FromFile keeps the file locked until disposed, so the pixels are copied into a
            // new Bitmap and the original closed first; otherwise saving back to the same path
            // fails.
            using (var original = System.Drawing.Image.FromFile(HostingEnvironment.MapPath(thumbnailFilePath)))
                image = new Bitmap(original);

            using (image)
            {
                image.RotateFlip(flip);
                var myImageCodecInfo = GetImageCodecInfo("image/jpeg");
                var myEncoderParameters = new EncoderParameters(1);
                // Saves as JPEG at quality 99 to limit recompression loss, since the thumbnail is
                // overwritten in place.
                myEncoderParameters.Param[0] = new EncoderParameter(Encoder.Quality, (long) 99);
                image.Save(HostingEnvironment.MapPath(thumbnailFilePath), myImageCodecInfo, myEncoderParameters);
            }
        }
    }
}
