using System.IO;

namespace LanraVex.Modules.LanraVexGallery.Common
{
    public class FileManagment
    {
        /// <summary>
        /// Returns fileName, or the first of name1.ext, name2.ext, … that does not exist yet in
        /// the folder (a physical path), the way the uploader numbers repeated names.
        /// </summary>
        public static string GetAvailableFilename(string fileName, string folderMapPath)
        {
            string name = Path.GetFileNameWithoutExtension(fileName);
            string ext = Path.GetExtension(fileName);
            string available = fileName;
            int i = 1;
            while (File.Exists(Path.Combine(folderMapPath, available)))
            {
                available = name + i.ToString() + ext;
                i++;
            }
            return available;
        }
    }
}
