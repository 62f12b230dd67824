/*
 * Option sets for a social media stream's source, service and thumbnail size, each marked with a
 * DefaultValue attribute that names its first, zero-valued member.
 */
using System.ComponentModel;
using System.Web;

namespace LanraVex.Modules.LanraVexGallery.SocialMediaStream
{
    [DefaultValue(SocialMediaStreamDataSource.Page)]
    public enum SocialMediaStreamDataSource
    {
        Page,
        User,
        Group
    }
    [DefaultValue(SocialMediaStreamService.Facebook)]
    public enum SocialMediaStreamService
    {
        Facebook,
        Flickr
    }

    [DefaultValue(SocialMediaStreamThumbnailSize.Samll)]
    public enum SocialMediaStreamThumbnailSize
    {
        Samll,
        Medium,
        Large,
        Original
    }
}
