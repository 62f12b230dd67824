using System;

namespace LanraVex.Modules.LanraVexGallery.Models
{
    /// <summary>
    /// A user in the "liked by" lists of a media item: GalleryAuthorInfo's UserID, DisplayName
    /// and Email under the name those lists use, with a constructor that sets all three.
    /// </summary>
    [Serializable]
    public class UserData : GalleryAuthorInfo
    {
        public UserData()
        {
        }

        public UserData(int userID, string displayName, string email)
        {
            UserID = userID;
            DisplayName = displayName;
            Email = email;
        }
    }
}
