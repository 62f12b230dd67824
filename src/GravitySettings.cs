/*
 * Holds the exact token texts of the Gravity item templates as compile-time constants, grouped by
 * feature. It also holds the media type values with the words they become, and the parameter names
 * of the tag and gallery filter links. Nothing here runs. A const value is copied into each piece
 * of code that reads it when that code is compiled. So a changed text takes effect only after the
 * using code is rebuilt, and templates must be edited to the new text at the same time.
 */
namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// Tokens of the Gravity item templates and the values the item tokens compare against
    /// (GravityTokens.ReplaceItemTokens). A token is matched and replaced as the whole text below,
    /// so a template writes it exactly so, and the token list of an item template holds these
    /// same texts (each constant that the template contains). Sections are "[NAME]…[/NAME]"; where
    /// the code cuts a section by a fixed length, the closing text has that length. Three
    /// sections are written the other way round ("End" constant opens, "Start" constant closes):
    /// ItemTitleDiv, ItemDescriptionDiv and ItemsUserNameSpan. Tokens that take an argument end
    /// in =" and the argument runs to the next quote: [ITEMRESOURCEKEY]="key",
    /// [ITEMUPLOADDATEFORMAT]="dd.MM.yyyy". A tag list is written [TAGSLIST:separator|,].
    /// </summary>
    public static class GravitySettings
    {
        // Report and manage
        public const string UserReportImageToken = "[ITEMREPORTIMAGE]";
        /// <summary>
        /// A section's opening and closing texts differ only by the slash after the opening
        /// bracket, the pattern the section pairs below follow. Changing one side of a pair without
        /// the other leaves the section unmatched.
        /// </summary>
        public const string UserReportOpenImageToken = "[ITEMREPORTIMAGESPAN]";
        public const string UserReportEndImageToken = "[/ITEMREPORTIMAGESPAN]";
        public const string UserUpdateManageOpenToken = "[ITEMUSERMANAGEMENTSPAN]";
        public const string UserUpdateManageEndToken = "[/ITEMUSERMANAGEMENTSPAN]";
        public const string UpdateManageOptionsToken = "[ITEMMANAGEOPTIONS]";

        // Localized text and lightbox id
        public const string LocalizationToken = "[ITEMRESOURCEKEY]=\"";
        public const string ItemLightboxJavaScriptToken = "[ITEMLIGHTBOXID]";

        // Comments
        public const string NumberCommentsToken = "[ITEMNUMBEROFCOMMENTS]";
        public const string NumberCommentsSpanStartToken = "[IFDISPLAYNUMBEROFCOMMENTS]";
        /// <summary>
        /// [/IFDISPLAYNUMBEROFCOMMENTS] has 28 characters: 25 letters of the name, the slash and
        /// the two brackets. It is one character longer than its opening text, and renaming the
        /// section changes both counts.
        /// </summary>
        public const string NumberCommentsSpanEndToken = "[/IFDISPLAYNUMBEROFCOMMENTS]";
        public const string ItemTokenCommentsArea = "[ITEMCOMMENTS]";
        public const string ItemTokenCommentsAreaUnderEdition = "[ITEMCOMMENTSEDIT]";

        // Title, description, subtitle
        public const string ItemTokenTitle = "[ITEMTITLE]";
        public const string ItemTitleSpanStartToken = "[IFITEMTITLEEXISTS]";
        public const string ItemTitleSpanEndToken = "[/IFITEMTITLEEXISTS]";
        public const string ItemTitleDivEndToken = "[IFITEMTITLENOTEXISTS]";
        /// <summary>
        /// In this reversed pair the closing text [/IFITEMTITLENOTEXISTS] is held by the Start
        /// constant and has 23 characters. So a fixed-length cut of this section goes by this
        /// constant's length, not by that of ItemTitleDivEndToken above.
        /// </summary>
        public const string ItemTitleDivStartToken = "[/IFITEMTITLENOTEXISTS]";
        public const string ItemTokenDescription = "[ITEMDESCRIPTION]";
        public const string ItemDescriptionSpanStartToken = "[IFITEMDESCRIPTIONEXISTS]";
        public const string ItemDescriptionSpanEndToken = "[/IFITEMDESCRIPTIONEXISTS]";
        public const string ItemDescriptionDivEndToken = "[IFITEMDESCRIPTIONNOTEXISTS]";
        public const string ItemDescriptionDivStartToken = "[/IFITEMDESCRIPTIONNOTEXISTS]";
        public const string ItemTokenSubTitle = "[ITEMSUBTITLE]";
        public const string ItemSubtitleSpanStartToken = "[IFITEMSUBTITLEEXISTS]";
        public const string ItemSubtitleSpanEndToken = "[/IFITEMSUBTITLEEXISTS]";
        /// <summary>
        /// [ITEMTITLE] does not occur inside [ITEMTITLESTRIPHTML]: the shorter token's closing
        /// bracket stands where the longer one goes on with STRIPHTML, so replacing one whole text
        /// leaves the other intact. The same holds for [ITEMURL] and [ITEMURLWITHPARAMETERS],
        /// [ITEMLIKE] and [ITEMLIKEBUTTONS], and [ITEMCOMMENTS] and [ITEMCOMMENTSEDIT].
        /// </summary>
        public const string GalleryTokenTitleStripHtml = "[ITEMTITLESTRIPHTML]";

        // Gallery of the item
        public const string GalleryTokenTitle = "[ITEMGALLERYTITLE]";
        public const string GalleryTokenDescription = "[ITEMGALLERYDESCRIPTION]";
        public const string GalleryTokenThumbPosition = "[ITEMTHUMBNAIL]";
        public const string GalleryTokenPaging = "[ITEMSPAGING]";

        // Links and paths
        public const string ItemTokenLink = "[ITEMLINK]";
        public const string ItemHrefTarget = "[ITEMHREFTARGET]";
        public const string ItemTokenPath = "[ITEMPATH]";
        public const string ItemTokenUrl = "[ITEMURL]";
        public const string ItemToken_ImageUrl = "[ITEMIMAGEURL]";
        public const string ItemToken_UrlWithParameters = "[ITEMURLWITHPARAMETERS]";
        public const string ItemsSpanUrlStartToken = "[IFITEMHASEXTERNALLINK]";
        public const string ItemsSpanUrlEndToken = "[/IFITEMHASEXTERNALLINK]";
        public const string ItemsHrefUrlStartToken = "[IFITEMOPENSURL]";
        public const string ItemsHrefUrlEndToken = "[/IFITEMOPENSURL]";
        public const string ItemsNoHrefUrlStartToken = "[IFITEMNOTOPENSURL]";
        public const string ItemsNoHrefUrlEndToken = "[/IFITEMNOTOPENSURL]";
        public const string ItemsBackUrl = "[ITEMBACKURL]";
        public const string PreviousLink = "[ITEMPREVIOUSLINK]";
        public const string NextLink = "[ITEMNEXTLINK]";
        public const string ItemFirstLink = "[ITEMFIRSTLINK]";
        public const string ItemLastLink = "[ITEMLASTLINK]";
        public const string ItemToken_ItemRow = "[ITEMROW]";

        // Media type
        public const string ItemTokenMediaType = "[ITEMMEDIATYPE]";
        public const string ItemsSpanMediaTypeStartToken = "[IFDISPLAYITEMTYPE]";
        public const string ItemsSpanMediaTypeEndToken = "[/IFDISPLAYITEMTYPE]";

        // Rating
        public const string ItemTokenRatingValue = "[ITEMRATINGVALUE]";
        public const string ItemsSpanRatingValueStartToken = "[IFDISPLAYITEMRATINGVALUE]";
        public const string ItemsSpanRatingValueEndToken = "[/IFDISPLAYITEMRATINGVALUE]";
        public const string ItemTokenRating = "[ITEMRATING]";
        public const string ItemsSpanNumberRatingsStartToken = "[IFDISPLAYITEMRATINGSCOUNT]";
        public const string ItemsSpanNumberRatingsEndToken = "[/IFDISPLAYITEMRATINGSCOUNT]";
        public const string ItemsSpanActionRatingStartToken = "[IFDISPLAYITEMRATINGACTION]";
        public const string ItemsSpanActionRatingEndToken = "[/IFDISPLAYITEMRATINGACTION]";

        // Uploader
        public const string ItemTokenUploadDate = "[ITEMUPLOADDATE]";
        /// <summary>
        /// The text ends with the argument's opening quote, 24 characters in all, so the format
        /// begins right after it. In [ITEMUPLOADDATEFORMAT]="yyyy-MM-dd" the argument is
        /// yyyy-MM-dd. The plain [ITEMUPLOADDATE] above is not contained in this text, since its
        /// bracket falls where this one has FORMAT.
        /// </summary>
        public const string ItemToken_ImageUploadDate = "[ITEMUPLOADDATEFORMAT]=\"";
        public const string ItemTokenUploaderName = "[ITEMUPLOADERNAME]";
        public const string ItemTokenUploaderAvatar = "[ITEMUPLOADERAVATAR]";
        public const string UploaderLink = "[ITEMUPLOADERLINK]";
        public const string ItemsSpanUploaderInfoStartToken = "[IFDISPLAYUPLOADERDETAILS]";
        public const string ItemsSpanUploaderInfoEndToken = "[/IFDISPLAYUPLOADERDETAILS]";
        public const string ItemsUserNameSpanEndToken = "[IFUPLOADERAVATARSOURCE]";
        public const string ItemsUserNameSpanStartToken = "[/IFUPLOADERAVATARSOURCE]";
        public const string ItemsSpanEmailLinkStartToken = "[IFDISPLAYMAILLINK]";
        public const string ItemsSpanEmailLinkEndToken = "[/IFDISPLAYMAILLINK]";

        // Views, content, social media box
        public const string ItemTokenNumberOfViews = "[ITEMNUMBEROFVIEWS]";
        public const string ItemsSpanViewCountStartToken = "[IFDISPLAYITEMVIEWSCOUNTER]";
        public const string ItemsSpanViewCountEndToken = "[/IFDISPLAYITEMVIEWSCOUNTER]";
        public const string ItemsSpanContentStartToken = "[IFITEMCONTENTLINKED]";
        public const string ItemsSpanContentEndToken = "[/IFITEMCONTENTLINKED]";
        public const string ItemsSpanSocialMediaBoxStartToken = "[ITEMSOCIALMEDIA]";
        public const string ItemsSpanSocialMediaBoxEndToken = "[/ITEMSOCIALMEDIA]";

        // File, embed, sizes
        public const string ItemImageNameToken = "[ITEMFILENAME]";
        public const string ItemEmbed = "[ITEMEMBED]";
        public const string ItemTokenDownload = "[ITEMDOWNLOAD]";
        public const string ItemTokenSize = "[ITEMSIZE]";
        public const string ItemTokenFileNameB = "[ITEMDOWNLOADFILENAME]";
        public const string ItemTokenFileNameOnlyB = "[ITEMDOWNLOADFILEEXTENSION]";
        public const string ItemTokenNumberDownloads = "[ITEMNUMBEROFDOWNLOADS]";
        public const string ItemsSpanNumberDownloadsStartToken = "[IFDISPLAYNUMDOWNLOADS]";
        public const string ItemsSpanNumberDownloadsEndToken = "[/IFDISPLAYNUMDOWNLOADS]";
        public const string ItemImageSmallerWidth = "[ITEMTHUMBWIDTH]";
        public const string ItemImageLargerWidth = "[ITEMDETAILSWIDTH]";

        // Likes and sharing
        public const string ItemTokenNumberLikes = "[ITEMNUMBEROFLIKES]";
        public const string LikesSpanStartToken = "[IFDISPLAYLIKESCOUNTER]";
        public const string LikesSpanEndToken = "[/IFDISPLAYLIKESCOUNTER]";
        public const string ItemTokenLike = "[ITEMLIKE]";
        public const string ItemSharingButtons = "[ITEMSHARINGBUTTONS]";
        public const string ItemSharingButtonsSpanStartToken = "[IFDISPLAYITEMSHARINGBUTTONS]";
        public const string ItemSharingButtonsSpanEndToken = "[/IFDISPLAYITEMSHARINGBUTTONS]";
        public const string ItemsListItemLikeButtons = "[ITEMLISTLIKEBUTTONS]";
        public const string ItemsLikeListButtonsSpanStartToken = "[IFDISPLAYLISTITEMLIKEBUTTONS]";
        public const string ItemsLikeListButtonsSpanEndToken = "[/IFDISPLAYLISTITEMLIKEBUTTONS]";
        public const string ItemsLikeButtons = "[ITEMLIKEBUTTONS]";
        public const string ItemsLikeButtonsSpanStartToken = "[IFDISPLAYDETAILITEMLIKEBUTTONS]";
        public const string ItemsLikeButtonsSpanEndToken = "[/IFDISPLAYDETAILITEMLIKEBUTTONS]";
        public const string ItemToken_UsersLikedImage = "[ITEMUSERSWHOLIKED]";

        // EXIF and map
        public const string ItemToken_ExifMetaData = "[ITEMEXIFDATA]";
        public const string ItemToken_GoogleMaps = "[ITEMGOOGLEMAP]";
        public const string ItemsGoogleMapsStartToken = "[IFDISPLAYGOOGLEMAPS]";
        public const string ItemsGoogleMapsEndToken = "[/IFDISPLAYGOOGLEMAPS]";

        // News article
        public const string ItemsLinkNewsArticleStartToken = "[ITEMNEWSARTICLELINK]";
        /// <summary>
        /// ItemsLinkNewsArticleStartToken above has no closing constant in this class despite its
        /// name. It is a single text, [ITEMNEWSARTICLELINK], not one side of a pair.
        /// </summary>
        public const string ItemTokenNewsArticleTitle = "[ITEMNEWSARTICLETITLE]";
        public const string ItemsSpanLinkNewsArticleStartToken = "[IFDISPLAYLINKTONEWSITEM]";
        public const string ItemsSpanLinkNewsArticleEndToken = "[/IFDISPLAYLINKTONEWSITEM]";

        // Tags
        public const string TagsSectionStartToken = "[IFITEMHASTAGS]";
        public const string TagsSectionEndToken = "[/IFITEMHASTAGS]";
        /// <summary>
        /// Unlike the other tokens, this start text ends in a colon rather than a bracket. It is
        /// only the front of the tag list token, followed by the separator and the rest of the
        /// list.
        /// </summary>
        public const string TagSeparatedSectionStartToken = "[TAGSLIST:";
        /// <summary>
        /// The closing text is the single bracket that also ends every ordinary token. It marks the
        /// list's end only by coming after [TAGSLIST:, so the list's end is not told apart by its
        /// text alone.
        /// </summary>
        public const string TagSeparatedSectionEndToken = "]";
        /// <summary>
        /// Following the form [TAGSLIST:separator|,], in [TAGSLIST: - |,] the separator is the text
        /// between the colon and this bar, " - ".
        /// </summary>
        public const string TagSeparatedSectionSeparator = "|";

        // MediaType values of the media rows, and the words that [ITEMMEDIATYPE] becomes
        public const string MediaTypeImages = MediaDataManipulation.ImageType;
        /// <summary>
        /// A const may only be initialized from constant expressions. So the four
        /// MediaDataManipulation values must themselves stay const; making them static readonly
        /// would stop this class compiling.
        /// </summary>
        public const string MediaTypeVideos = MediaDataManipulation.EmbeddedVideoType;
        public const string MediaTypeVideosFlowPlayer = MediaDataManipulation.VideoType;
        public const string MediaTypeAudioFlowPlayer = MediaDataManipulation.AudioType;
        /// <summary>
        /// The words pair with the values above by name. MediaTypeImages gives image,
        /// MediaTypeVideos gives embeddedvideo, MediaTypeVideosFlowPlayer gives video and
        /// MediaTypeAudioFlowPlayer gives audio.
        /// </summary>
        public const string MediaTypeImagesText = "image";
        public const string MediaTypeVideosText = "embeddedvideo";
        public const string MediaTypeVideosFlowPlayerText = "video";
        public const string MediaTypeAudioFlowPlayerText = "audio";

        // Query and path parameters of the tag and gallery filter links
        public const string ModuleInstancePathParameterType = "mid";
        /// <summary>
        /// The path and query parameters share the text mid but are separate constants. Changing
        /// one leaves links built from the other as they were.
        /// </summary>
        public const string ModuleInstanceQueryParameterType = "mid";
        public const string PagingTagQueryParameterType = "filtertagged";
        public const string PagingGalleryQueryParameterType = "filtergallery";
    }
}
