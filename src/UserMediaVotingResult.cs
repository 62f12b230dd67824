/*
 * Holds a media item's like count and the current user's vote, which starts at 1.
 */
namespace LanraVex.Modules.LanraVexGallery
{
    public class UserMediaVotingResult
    {
        public int mediaLikes;
        public int userVote;

        public UserMediaVotingResult()
        {
            userVote = 1;
        }
    }
}
