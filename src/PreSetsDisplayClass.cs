/*
 * Holds the name, description, image URL and file name of one preset as four settable strings,
 * filled in through the constructor and changeable afterwards.
 */
namespace LanraVex.Modules.LanraVexGallery
{
    using System;

    public class PreSetsDisplayClass
    {
        /// <summary>
        /// The constructor assigns every field from its arguments, so these String.Empty
        /// initializers are always replaced, and a null argument leaves that property null.
        /// </summary>
        private string msName = String.Empty;
        private string msDescription = String.Empty;
        private string msImageUrl = String.Empty;
        private string msFileName = String.Empty;

        public PreSetsDisplayClass(string name, string description, string imageUrl, string fileName)
        {
            this.msName = name;
            this.msDescription = description;
            this.msImageUrl = imageUrl;
            this.msFileName = fileName;
        }

        public string Name
        {
            get { return msName; }
            set { msName = value; }
        }
        public string Description
        {
            get { return msDescription; }
            set { msDescription = value; }
        }
        public string ImageUrl
        {
            get { return msImageUrl; }
            set { msImageUrl = value; }
        }
        public string FileName
        {
            get { return msFileName; }
            set { msFileName = value; }
        }
    }
}
