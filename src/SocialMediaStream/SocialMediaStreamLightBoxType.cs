namespace LanraVex.Modules.LanraVexGallery.SocialMediaStream
{
    /// <summary>
    /// Named LightBoxType values of the social media stream (its settings hold a LightBoxType).
    /// </summary>
    public static class SocialMediaStreamLightBoxType
    {
        /// <summary>
        /// No lightbox script: the stream shows items itself (links to details, inline players).
        /// </summary>
        public const LightBoxType Native = LightBoxType.None;
    }
}
