namespace LanraVex.Modules.LanraVexGallery.GravityGallery.Helpers
{
    /// <summary>
    /// Named LightBoxType values used by the carousel tokens.
    /// </summary>
    public static class LightBoxTypes
    {
        /// <summary>The module's own popup box, the carousel's default lightbox.</summary>
        public const LightBoxType USEMODALPOPUP = LightBoxType.SocialMediaBox;
    }
}
