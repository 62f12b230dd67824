/*
 * Defines string.Format templates for cache keys. Each constant starts with "pellelix_edg_" and a
 * {0} slot, then a word segment and further numbered slots, so each combination of values gives
 * its own key. Callers must pass one more argument than the highest slot number, or string.Format
 * throws a FormatException.
 */
namespace LanraVex.Modules.LanraVexGallery.Common
{

    /// <summary>
    /// Holds only const strings. C# copies their values into referencing code at compile time, so a
    /// change here reaches other assemblies only after they are rebuilt.
    /// </summary>
    public class CacheKeys
    {
        public const string ViewerControl = "pellelix_edg_{0}_viewercontrol_{1}";
        /// <summary>
        /// Three slots. For example, string.Format(UserPermissions, 0, 12, 34) gives
        /// "pellelix_edg_0_userpermissions_12_userid_34".
        /// </summary>
        public const string UserPermissions = "pellelix_edg_{0}_userpermissions_{1}_userid_{2}";
        public const string CategoryInfo = "pellelix_edg_{0}_categoryinfo_{1}_locale_{2}";
        /// <summary>
        /// Four placeholders. For example, string.Format(GalleryInfo, 0, 5, "en-US", true) gives
        /// "pellelix_edg_0_galleryinfo_5_locale_en-US_checknews_True".
        /// </summary>
        public const string GalleryInfo = "pellelix_edg_{0}_galleryinfo_{1}_locale_{2}_checknews_{3}";
        public const string NestedmediaComments = "pellelix_edg_{0}_nestedmediacomments_{1}";
        public const string NestedmediaCommentsDataset = "pellelix_edg_{0}_nestedmediacommentsdataset_{1}";
        /// <summary>
        /// The stored key is the literal text, not the constant's name. Editing a literal makes
        /// entries written under the old text unreachable, while renaming the constant changes no
        /// key.
        /// </summary>
        public const string SmbListeSettings = "pellelix_edg_{0}_socoalmediaboxlitesettings_{1}";
        public const string SMBSettings = "pellelix_edg_{0}_smbsettings_{1}";
        /// <summary>
        /// The slots after the segment are joined by bare underscores with no labels, so only
        /// argument order tells the values apart. string.Format(LocalizedGalleryDataSet, 0, 5,
        /// "de-DE") gives "pellelix_edg_0_localizedgallerydataset_5_de-DE", and swapping 5 and
        /// "de-DE" gives a different key.
        /// </summary>
        public const string LocalizedGalleryDataSet = "pellelix_edg_{0}_localizedgallerydataset_{1}_{2}";
        public const string LocalizedMediaWithPermissionsDataSet = "pellelix_edg_{0}_localizedmediawithpermissionsdataset_{1}_{2}_{3}_{4}";
        public const string LocalizedRandomMediaWithDataSet = "pellelix_edg_{0}_localizedrandommediawithdataset_{1}_{2}_{3}_{4}";
        public const string LocalizedImagesRandomMediaWithDataSet = "pellelix_edg_{0}_localizedimagesrandommediawithdataset_{1}_{2}_{3}_{4}";
        public const string LocalizedAudioRandomMediaWithDataSet = "pellelix_edg_{0}_localizedaudiorandommediawithdataset_{1}_{2}_{3}_{4}";
        public const string LocalizedVideosnadImagesRandomMediaWithDataSet = "pellelix_edg_{0}_localizedvideosandimagesrandommediawithdataset_{1}_{2}_{3}_{4}";
        public const string VideosAndImagesFromGallery = "pellelix_edg_{0}_videosandimagesfromgallery_{1}_{2}_{3}";
        public const string VideosFromGalleryLocalized = "pellelix_edg_{0}_videosfromgallerylocalized_{1}_{2}_{3}_{4}";
        public const string LocalizedCategoryTitleDescription = "pellelix_edg_{0}_localizedcategorytitledescription_{1}_{2}";
        public const string LocalizedAllMediaWithPermissionsDataSet = "pellelix_edg_{0}_localizedallmediawithpermissionsdataset_{1}_{2}";
        public const string PortfolioProSettings = "pellelix_edg_{0}_portfolioprosettings_{1}";
        public const string PortfolioProMediaByGalleryID = "pellelix_edg_{0}_portfoliopromediabygalleryid_{1}_{2}_{3}_{4}_{5}";
        /// <summary>
        /// Eight slots, {0} through {7}, the most of any key here.
        /// </summary>
        public const string PortfolioProNestedMedia = "pellelix_edg_{0}_portfolioprnestedmedia_{1}_{2}_{3}_{4}_{5}_{6}_{7}";
        public const string PortfolioProGalleryMediaCount = "pellelix_edg_{0}_portfolioprogallerymediacount_{1}_{2}";
        public const string PortfolioProNestedMediaCount = "pellelix_edg_{0}_portfoliopronestedmediacount_{1}_{2}_{3}_{4}";
        public const string PortfolioProModuleGalleryInfo = "pellelix_edg_{0}_portfoliopromodulegalleryinfo_{1}_{2}";
        public const string PortfolioProCategoryGalleryInfo = "pellelix_edg_{0}_portfolioprocaetgorygalleryinfo_{1}_{2}";
        public const string GalleryMediaCount = "pellelix_edg_{0}_gallerymediacount_{1}";
        public const string CategoryGelleries = "pellelix_edg_{0}_categorygalleries_{1}_{2}_{3}";
        public const string CategoryGelleryList = "pellelix_edg_{0}_categorygallerylist_{1}_{2}";
        public const string CategoryIdbyGalleryID = "pellelix_edg_{0}_categoryidnygalleryid_{1}";
        public const string TopMediaByGallery = "pellelix_edg_{0}_topmediabygallery_{1}";
        public const string ModuleUploadRoles = "pellelix_edg_{0}_moduleuploadroles_{1}";
        public const string GalleryVideos = "pellelix_edg_{0}_galleryvideos_{1}";
        public const string GalleryVideosAndImages = "pellelix_edg_{0}_galleryvideosandimages_{1}";
        public const string GalleryTitleDescriptionInfo = "pellelix_edg_{0}gallerytitledescription_{1}_{2}";
        public const string MediaInfoDataset = "pellelix_edg_{0}_mediainfodataset_{1}_{2}";
        public const string GalleryAudioMedia = "pellelix_edg_{0}_galleryaudiomedia_{1}";
        public const string GalleryAudio = "pellelix_edg_{0}_galleryaudio_{1}";
        public const string SingleAudio = "pellelix_edg_{0}_singleaudio{1}";
    }

}
