namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// SQL pieces, parameter names, table names and cache key formats of the media queries in
    /// DataAcess.MediaQueries.cs. Each query is built as piece + object qualifier + piece (+ qualifier +
    /// piece), so every piece that is followed by the qualifier ends just where a table name
    /// begins. Values always travel as parameters; only the fixed media type codes below are
    /// written into the text.
    /// </summary>
    public partial class DataAcess
    {
        // MediaApproved values: uploads store (!ApproveUploadedImages).ToString(), so "True" for an
        // approved item and "False" for one waiting for approval; an admin's approval stores "YES".
        public const string pendingStatus = "False";
        public const string approvedStatus = "True";
        public const string adminApprovedStatus = "YES";

        // MediaType values of LanraVexGallery_Items ("Image", "Video", "Audio", "Embeded_Video").
        public const string imageMediaType = "Image";
        public const string audioMediaType = "Audio";

        // The status parameters are generic slots: the callers bind them in the order of their
        // locals Status1, Status2, Status3 (one of them binds the audio type to the first slot).
        public const string approvedStatusParameter = "@Status1";
        public const string pendingStatusParameter = "@Status2";
        public const string adminApprovedStatusParameter = "@Status3";
        public const string galleryIdParameter = "@GalleryID";
        public const string pictureIdParameter = "@PictureID";
        public const string userIdParameter = "@UserID";
        public const string mediaTypeParameter = "@MediaType";
        public const string localeCodeParameter = "@LocaleCode";
        public const string titleParameter = "@Title";
        public const string descriptionParameter = "@Description";
        public const string positionParameter = "@Position";
        public const string reportReasonIdParameter = "@ReasonID";
        public const string startRowIndexParameter = "@StartRowIndex";
        public const string maximumRowsParameter = "@MaximumRows";

        // Names of the DataSet tables that Fill creates.
        public const string mediaTableName = "Media";
        public const string singleMediaTableName = "SingleMedia";
        public const string mediaReportsTableName = "MediaReports";

        // ORDER BY pieces: column + orderByKeyword + direction, or one of the fixed orders.
        public const string orderByKeyword = " ";
        public const string orderByRandom = "NEWID()";
        public const string orderByDescending = "PictureID DESC";

        // Cache key formats, in the style of Common.CacheKeys.
        public const string galleriesWithLocalCachingKey = "pellelix_edg_{0}_galleryvideosandimageslocalized_{1}_{2}_{3}_{4}";
        public const string galleriesCachingKey = "pellelix_edg_{0}_galleryvideosandimagessorted_{1}_{2}_{3}";
        public const string singleMediaLocalCachingKey = "pellelix_edg_{0}_singlemedialocalized_{1}_{2}";
        public const string defimageCachingKey = "pellelix_edg_{0}_galleryaudiofiles_{1}";
        public const string singleAudioCachingKey = "pellelix_edg_{0}_singleaudiofile_{1}";
        public const string audioPortalGalleryCachingKey = "pellelix_edg_{0}_galleryaudiorandom_{1}";
        public const string audioGalleriesWithLocalCachingKey = "pellelix_edg_{0}_galleryaudiolocalized_{1}_{2}_{3}_{4}";

        // Columns of a media row; the aliases at the end are the names DeleteManager reads (it
        // switches on the lower-case type name: "image", "audio", ...).
        private const string mediaColumns = "PictureID, GalleryID, CategoryID, Title, Description, FileName, FileSize, ThumbUrl, ViewerThumb, GallerificThumb, HiResVersion, ShortEmbedUrl, MediaType, MediaApproved, Position, "
            + "LOWER(MediaType) AS MediaTypeName, FileName AS MediaPath, ThumbUrl AS ThumbnailPath, FileExtension AS MediaFileExtention";
        // The same with the title and description of the requested language when there is one.
        private const string localizedMediaColumns = "P.PictureID, P.GalleryID, P.CategoryID, ISNULL(L.Title, P.Title) AS Title, ISNULL(L.Description, P.Description) AS Description, P.FileName, P.FileSize, P.ThumbUrl, P.ViewerThumb, P.GallerificThumb, P.HiResVersion, P.ShortEmbedUrl, P.MediaType, P.MediaApproved, P.Position, "
            + "LOWER(P.MediaType) AS MediaTypeName, P.FileName AS MediaPath, P.ThumbUrl AS ThumbnailPath, P.FileExtension AS MediaFileExtention";
        private const string localizationJoin = "LanraVexGallery_Items AS P LEFT OUTER JOIN ";
        private const string localizationOn = "LanraVexGallery_PictureLocales AS L ON L.PictureID = P.PictureID AND L.LocaleCode = @LocaleCode ";

        // SELECT ... FROM + qualifier + one of the WHERE pieces below.
        public const string selectAllMediaFromGallery = "SELECT " + mediaColumns + " FROM ";
        // Approved, waiting and admin-approved items of a gallery, in the caller's order.
        public const string selectAllMediaFromGalleryOrderBy = "LanraVexGallery_Items WHERE GalleryID = @GalleryID AND MediaApproved IN (@Status1, @Status2, @Status3) ORDER BY ";
        // One item, waiting or approved.
        public const string selectSingleMediaFromGalleryWhere = "LanraVexGallery_Items WHERE PictureID = @PictureID AND MediaApproved IN (@Status1, @Status2)";
        // One item by id, whatever its state.
        public const string selectSingleMedia = "LanraVexGallery_Items WHERE PictureID = @PictureID";
        // Every item of a gallery with the media type bound to the first slot, approved or not.
        public const string selectAllMediaFromGalleryUnapprovedWhere = "LanraVexGallery_Items WHERE GalleryID = @GalleryID AND MediaType = @Status1 ORDER BY Position";
        public const string selectAllAudioFromGalleryWhere = "LanraVexGallery_Items WHERE GalleryID = @GalleryID AND MediaType = '" + audioMediaType + "' ORDER BY Position";
        public const string selectSingleAudioFromGalleryWhere = "LanraVexGallery_Items WHERE PictureID = @PictureID AND MediaType = '" + audioMediaType + "'";
        public const string selectRandomAudioFromGalleryWhere = "LanraVexGallery_Items WHERE GalleryID = @GalleryID AND MediaType = '" + audioMediaType + "' ORDER BY ";

        // The first image of a gallery in the given state, by position.
        public const string selectFirstSingleMediaFromGallery = "SELECT TOP 1 " + mediaColumns + " FROM ";
        public const string selectFirstSingleMediaFromGalleryWhere = "LanraVexGallery_Items WHERE GalleryID = @GalleryID AND MediaApproved = @Status1 AND MediaType = '" + imageMediaType + "' ORDER BY Position";

        // Localized: SELECT ... FROM + qualifier + media table JOIN + qualifier + locale table ON ... WHERE ...
        public const string selectAllMediaFromGalleryWithLocalization = "SELECT " + localizedMediaColumns + " FROM ";
        public const string selectAllMediaFromGalleryWithLocalizationJoin = localizationJoin;
        public const string selectAllMediaFromGalleryWithLocalizationOrderBy = localizationOn + "WHERE P.GalleryID = @GalleryID AND P.MediaApproved IN (@Status1, @Status2, @Status3) ORDER BY ";
        public const string selectSingleMediaFromGalleryWithLocalization = "SELECT " + localizedMediaColumns + " FROM ";
        public const string selectSingleMediaFromGalleryWithLocalizationJoin = localizationJoin;
        public const string selectSingleMediaFromGalleryWithLocalizationWhere = localizationOn + "WHERE P.PictureID = @PictureID AND P.MediaApproved IN (@Status1, @Status2, @Status3)";
        // Audio of a gallery (the audio type is bound to the first slot), localized.
        public const string selectAllAudioFromGalleriesWithLocalizationFromGallery = "SELECT " + localizedMediaColumns + " FROM ";
        public const string selectAllAudioFromGalleryWithLocalization = localizationJoin;
        public const string selectAllAudioFromGalleriesWithLocalizationOrderBy = localizationOn + "WHERE P.GalleryID = @GalleryID AND P.MediaType = @Status1 ORDER BY ";

        // Stored procedure calls: EXEC + qualifier + procedure name and its arguments.
        public const string updateStoredProcedureCommand = "EXEC ";
        public const string updateMediaItemData = "LanraVexGallery_UpdateMediaItemData @PictureID, @Title, @Description, @Position";
        public const string updateMediaData = "LanraVexGallery_UpdateMediaData @PictureID, @Title, @Description";

        // Reports of a media item, with the reporting user's name, paged by row number.
        public const string getNumberOfMediaReports = "SELECT COUNT(*) FROM ";
        public const string mediaReportsJoin = "LanraVexGalleryMediaReports AS R LEFT OUTER JOIN ";
        public const string getNumberOfMediaReportsWhere = "Users AS U ON U.UserID = R.UserID WHERE R.PictureID = @PictureID";
        public const string selectMediaReports = "SELECT * FROM (SELECT ROW_NUMBER() OVER (ORDER BY R.DateReported DESC) AS RowNumber, R.PictureID, R.UserID, R.ReasonID, R.DateReported, U.DisplayName FROM ";
        public const string selectMediaReportsWhere = "Users AS U ON U.UserID = R.UserID WHERE R.PictureID = @PictureID) AS Reports WHERE RowNumber BETWEEN @StartRowIndex AND @MaximumRows ORDER BY RowNumber";

        // Report an item once per user: 2 when this user already reported it, else 1 after the insert.
        public const string reportMediaItem = "IF EXISTS (SELECT 1 FROM ";
        public const string reportMediaItemJoin = "LanraVexGalleryMediaReports WHERE PictureID = @PictureID AND UserID = @UserID) SELECT 2 ELSE BEGIN INSERT INTO ";
        public const string reportMediaItemEnd = "LanraVexGalleryMediaReports (PictureID, UserID, ReasonID, DateReported) VALUES (@PictureID, @UserID, @ReasonID, GETDATE()); SELECT 1 END";
    }
}
