/*
 * Holds four string settings in a plain property bag that XmlSerializer can write to XML and read
 * back. Each property stores to its own private field with no checks, so null or empty values pass
 * through as given.
 */
namespace LanraVex.Modules.LanraVexGallery
{
    using System.Xml.Serialization;

    /// <summary>
    /// The root element name differs from the class name, so the XML must use a GallerySettins root
    /// element or XmlSerializer will reject it when reading.
    /// </summary>
    [XmlRoot(ElementName = "GallerySettins")]
    public class GalleryGeneralSettins
    {
        private string msjQuery;
        private string mjQueryNoConflict;
        private string msManageContentRoles;
        private string msGallerySettingsRoles;

        [XmlElement(ElementName = "jQuery")]
        public string jQuery
        {
            get { return msjQuery; }
            set { msjQuery = value; }
        }
        [XmlElement(ElementName = "jQueryNoConflict")]
        public string jQueryNoConflict
        {
            get { return mjQueryNoConflict; }
            set { mjQueryNoConflict = value; }
        }
        [XmlElement(ElementName = "ManageContentRoles")]
        public string ManageContentRoles
        {
            get { return msManageContentRoles; }
            set { msManageContentRoles = value; }
        }
        [XmlElement(ElementName = "GallerySettingsRoles")]
        public string GallerySettingsRoles
        {
            get { return msGallerySettingsRoles; }
            set { msGallerySettingsRoles = value; }
        }
    }
}
