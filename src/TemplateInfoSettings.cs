/*
 * Maps a TemplateInfo XML element with InfoText1, InfoText2 and ControlsToDisable children through
 * XmlSerializer; a missing child leaves its property null.
 */
using System.Web;
using System.Xml.Serialization;

namespace LanraVex.Modules.LanraVexGallery
{
    [XmlRoot(ElementName = "TemplateInfo")]
    public class TemplateInfoSettings
    {
        [XmlElement(ElementName = "InfoText1")]
        public string InfoText1 {get;set;}

        [XmlElement(ElementName = "InfoText2")]
        public string InfoText2 { get; set; }

        [XmlElement(ElementName = "ControlsToDisable")]
        public string ControlsToDisable { get; set; }
    }
}
