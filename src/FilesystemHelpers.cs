/*
 * Builds file names that the file system accepts. One method replaces invalid characters, and the
 * other finds a name not yet present in a directory by adding a numeric suffix.
 */
using System;
using System.Web;
using System.IO;

namespace LanraVex.Modules.LanraVexGallery
{
    public class FilesystemHelpers
    {
        public static string SanitizeFilename(string filename)
        {
            return SanitizeFilename(filename, "-");
        }

        public static string SanitizeFilename(string filename, string replaceWith)
        {
            filename = filename.Normalize(System.Text.NormalizationForm.FormD);

            // Each run of invalid characters becomes a single replacement, as do trailing dots
            // together with any invalid characters just before them; "%" counts as invalid too.
            // Example: "a:b.." becomes "a-b-".
            string invalidRegStr = string.Format(@"([{0}]*\.+$)|([{0}]+)",
                              System.Text.RegularExpressions.Regex.Escape(new string(Path.GetInvalidFileNameChars())
                                + new string(Path.GetInvalidPathChars()) + "%"));
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(invalidRegStr);
            return r.Replace(filename, replaceWith);
        }

        public static string GenerateAvalibleFilename(string directory, string filenamePartOne, string filenamePartTwo)
        {
            return GenerateAvalibleFilename(directory, filenamePartOne, filenamePartTwo, 0);
        }

        public static string GenerateAvalibleFilename(string directory, string filenamePartOne, string filenamePartTwo, int counter)
        {
            if (counter < 0)
            {
                counter = 0;
            }

            string filename = filenamePartOne + (counter > 0 ? "-" + counter : "") + filenamePartTwo;

            // The directory is prefixed by concatenation, so it needs a trailing separator. For
            // "photo" and ".jpg" the tries are photo.jpg, then photo-1.jpg, then photo-2.jpg, with
            // one recursion per taken name.
            if (File.Exists(directory + filename))
            {
                return GenerateAvalibleFilename(directory, filenamePartOne, filenamePartTwo, counter + 1);
            }
            else
            {
                return filename;
            }
        }
    }
}
