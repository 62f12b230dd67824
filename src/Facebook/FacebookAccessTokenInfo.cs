using System;

namespace LanraVex.Modules.LanraVexGallery.Facebook
{
    /// <summary>
    /// The Facebook access token kept in the stream settings: the id it belongs to and the token.
    /// </summary>
    [Serializable]
    public class FacebookAccessTokenInfo
    {
        public string Id { get; set; }
        public string Token { get; set; }
    }
}
