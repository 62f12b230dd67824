/*
 * Holds the fields of an oEmbed-style media response. The lower-case, underscored property names
 * match the JSON keys, so a name-matching deserializer can fill them without any mapping.
 */
namespace LanraVex.Modules.LanraVexGallery
{
    public class WistiaMediaInfo
    {
        public string type { get; set; }
        public string html { get; set; }
        public int width { get; set; }
        public int height { get; set; }
        public string provider_name { get; set; }
        public string provider_url { get; set; }
        public string title { get; set; }
        public string thumbnail_url { get; set; }
        public int thumbnail_width { get; set; }
        public int thumbnail_height { get; set; }
        public double duration { get; set; }
    }
}
