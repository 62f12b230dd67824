/*
 * Holds a backend string that starts empty rather than null, and a count starting at zero.
 */
namespace LanraVex.Modules.LanraVexGallery.SocialMediaBox.Light
{
    public class ItemComment
    {
        public string backend = "";
        public int count;

        public ItemComment()
        {
        }
    }
}
