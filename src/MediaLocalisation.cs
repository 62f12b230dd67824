using DotNetNuke;
using Newtonsoft.Json;

namespace LanraVex.Modules.LanraVexGallery
{
    //notice we declare the class as public. 
    /// <summary>
    /// Properties class to hold the localised data of a gallery media item.
    /// </summary>
    public class MediaLocalisation
    {
       
        public MediaLocalisation()
        {
            // Text fields start empty rather than null so pages can show them without null checks;
            // LocaleCode and LocaleString are not set here and stay null until assigned.
            this.Title = string.Empty;
            this.Description = string.Empty;
            this.MediaUrl = string.Empty;
            this.Subtitle = string.Empty;
        }
        public string LocaleCode { get; set; }
        public string LocaleString { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string MediaUrl { get; set; }
        public string Subtitle { get; set; }
    }
}
