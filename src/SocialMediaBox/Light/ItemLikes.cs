/*
 * Pairs a like count with a flag for whether the user liked the item.
 */
namespace LanraVex.Modules.LanraVexGallery.SocialMediaBox.Light
{
    public class ItemLikes
    {
        public bool likedByUser;
        public int numOfLikes;
    }
}
