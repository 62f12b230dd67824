namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// Request keys, messages and paths of the gallery HTML handler (loadmediahtmldata) and the
    /// Gravity thumbnail folder.
    /// </summary>
    public static class Constants
    {
        // Folder under the portal home where the Gravity thumbnails are written:
        // cached/{PictureID}/{size folder}/ (see ImageCreation.GravityGenerate*).
        public const string ModuleGalleriesFolder = "cached/";

        // Request keys
        public const string GalleryConstants_ModuleId = "ModuleId";
        public const string GalleryConstants_TabId = "TabId";
        public const string GalleryConstants_MediaFolderId = "MediaFolderId";
        public const string GalleryConstants_LoadJGalleryDataOnly = "LoadJGalleryDataOnly";
        public const string GalleryConstants_Paramter_True = "true";

        // Element names of the reply
        public const string GalleryConstants_Pages = "Pages";
        public const string GalleryConstants_Items = "Items";
        // Start of a closing tag: "</" + "noitems>".
        public const string Script_EndName = "</";

        // Keys of HttpContext.Items set by the host
        public const string PortalSettings = "PortalSettings";
        public const string CurrentUser = "UserInfo";

        // Module path: PortalRootPath + GalleryModuleName
        public const string PortalRootPath = "~/";
        public const string GalleryModuleName = "DesktopModules/LanraVexGallery/";

        public const string ContentType_TextPlain = "text/plain";

        // Messages
        public const string GalleryStrings_GallerySettingsMissing = "Gallery settings are missing: no module id was given.";
        public const string GalleryStrings_GallerySettingsMissingTabId = "Gallery settings are missing: no tab id was given.";
        public const string GalleryStrings_GallerySettingsMissingMediaFolderId = "Gallery settings are missing: no media folder id was given.";
        public const string GalleryStrings_NotAbleToGetPortalSettingsFromParentPage = "Not able to get the portal settings from the parent page.";
        public const string GalleryStrings_NotAbleToGetCurrentUserFromParentPage = "Not able to get the current user from the parent page.";
        public const string GalleryStrings_MediaItemsIDsEmpty = "";
    }
}
