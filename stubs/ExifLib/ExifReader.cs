// Stand-in for the ExifLib library (not served here): the tags and reader the gallery module calls, over MetadataExtractor.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;
using MetadataDirectory = MetadataExtractor.Directory;

namespace ExifLib
{
    /// <summary>
    /// Reads the EXIF tags of an image file. Values come back as: string for text; DateTime for
    /// DateTime, DateTimeOriginal and DateTimeDigitized; ushort, uint, short or int for integers
    /// (arrays when the tag holds several); double for a rational, double[] for several (GPS
    /// latitude and longitude are degrees, minutes, seconds); byte[] for bytes and undefined data.
    /// A single rational asked for as int[] or uint[] gives its numerator and denominator.
    /// </summary>
    public class ExifReader : IDisposable
    {
        private readonly IList<MetadataDirectory> directories;

        public ExifReader(string fileName)
            : this(File.OpenRead(fileName), false)
        {
        }

        public ExifReader(Stream stream)
            : this(stream, true)
        {
        }

        public ExifReader(Stream stream, bool leaveOpen)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            try
            {
                this.directories = ImageMetadataReader.ReadMetadata(stream).ToList();
            }
            catch (ImageProcessingException ex)
            {
                throw new ExifLibException("The file's metadata could not be read: " + ex.Message, ex);
            }
            finally
            {
                if (!leaveOpen)
                {
                    stream.Dispose();
                }
            }
        }

        public bool GetTagValue<T>(ExifTags tag, out T result)
        {
            return this.GetTagValue((ushort)tag, out result);
        }

        /// <summary>
        /// Gives the tag's value as T; false when the image has no such tag or the value is not a T.
        /// </summary>
        public bool GetTagValue<T>(ushort tagID, out T result)
        {
            result = default(T);
            object raw = this.FindRawValue(tagID);
            if (raw == null)
            {
                return false;
            }

            object value;
            if (typeof(T) == typeof(int[]) || typeof(T) == typeof(uint[]))
            {
                value = ToIntegerArray(raw, typeof(T));
                if (value == null)
                {
                    return false;
                }
            }
            else
            {
                value = ToExifValue(tagID, raw);
            }

            if (value is T)
            {
                result = (T)value;
                return true;
            }

            if (typeof(T) == typeof(string))
            {
                result = (T)(object)ToText(value);
                return true;
            }

            try
            {
                Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                {
                    result = (T)Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
                    return true;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        public void Dispose()
        {
            this.directories.Clear();
        }

        private object FindRawValue(ushort tagID)
        {
            // GPS tags are numbered from 0 in their own IFD; the others sit in IFD0 or the EXIF sub-IFD.
            IEnumerable<MetadataDirectory> candidates = tagID < 0x100
                ? this.directories.OfType<GpsDirectory>().Cast<MetadataDirectory>()
                : this.directories.OfType<ExifIfd0Directory>().Cast<MetadataDirectory>()
                    .Concat(this.directories.OfType<ExifSubIfdDirectory>());
            foreach (MetadataDirectory directory in candidates)
            {
                if (directory.ContainsTag(tagID))
                {
                    return directory.GetObject(tagID);
                }
            }

            return null;
        }

        private static object ToExifValue(ushort tagID, object raw)
        {
            if (raw is StringValue)
            {
                string text = ((StringValue)raw).ToString().TrimEnd('\0', ' ');
                if (tagID == (ushort)ExifTags.DateTime || tagID == (ushort)ExifTags.DateTimeOriginal || tagID == (ushort)ExifTags.DateTimeDigitized)
                {
                    DateTime date;
                    if (System.DateTime.TryParseExact(text, "yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                    {
                        return date;
                    }
                }

                return text;
            }

            if (raw is StringValue[])
            {
                return string.Join(" ", ((StringValue[])raw).Select(s => s.ToString().TrimEnd('\0')));
            }

            if (raw is string)
            {
                return ((string)raw).TrimEnd('\0');
            }

            if (raw is Rational)
            {
                return ((Rational)raw).ToDouble();
            }

            if (raw is Rational[])
            {
                return ((Rational[])raw).Select(r => r.ToDouble()).ToArray();
            }

            if (raw is sbyte[])
            {
                return ((sbyte[])raw).Select(b => (byte)b).ToArray();
            }

            return raw;
        }

        private static object ToIntegerArray(object raw, Type arrayType)
        {
            long[] parts;
            if (raw is Rational)
            {
                var rational = (Rational)raw;
                parts = new[] { rational.Numerator, rational.Denominator };
            }
            else if (raw is Rational[])
            {
                parts = ((Rational[])raw).SelectMany(r => new[] { r.Numerator, r.Denominator }).ToArray();
            }
            else if (raw is Array && !(raw is byte[]))
            {
                parts = ((Array)raw).Cast<object>().Select(o => Convert.ToInt64(o, CultureInfo.InvariantCulture)).ToArray();
            }
            else
            {
                return null;
            }

            if (arrayType == typeof(uint[]))
            {
                return parts.Select(p => unchecked((uint)p)).ToArray();
            }

            return parts.Select(p => unchecked((int)p)).ToArray();
        }

        private static string ToText(object value)
        {
            var array = value as Array;
            if (array != null)
            {
                return string.Join(" ", array.Cast<object>().Select(o => Convert.ToString(o, CultureInfo.InvariantCulture)));
            }

            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>Thrown when a file's metadata cannot be read.</summary>
    public class ExifLibException : Exception
    {
        public ExifLibException(string message)
            : base(message)
        {
        }

        public ExifLibException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
