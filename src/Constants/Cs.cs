/*
 * Holds the fixed strings of a JSON command handler for media, galleries and categories: the
 * request field names it reads, the command names it switches on, the pieces it concatenates into
 * replies, the gallery sharing keys and the folder and resource paths. Replies are built by string
 * concatenation rather than a serializer, so every piece carries its own quotes, colons and
 * commas, and the order in which pieces are joined decides whether the result is valid JSON.
 * Success replies are assembled from fragments, while each error constant is already a complete
 * object.
 */
namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// Request keys, command names, JSON pieces, sharing keys and messages of the EditMediaData
    /// handler. A reply is a JSON object: json_open + json_success + "key":value pairs +
    /// json_close, or one of the complete error replies below ({"success":false,"message":…}).
    /// </summary>
    public static class Cs
    {
        // Request keys
        public const string command = "command";
        /// <summary>
        /// Each id key has a matching complete error reply below that names the same id, so adding
        /// a new id key usually means adding its error text too.
        /// </summary>
        public const string moduleId = "moduleId";
        public const string mediaId = "mediaId";
        public const string galleryId = "galleryId";
        public const string categoryId = "categoryId";
        public const string qs_viewMode = "viewMode";
        public const string title = "title";
        public const string description = "description";
        public const string tags = "tags";
        public const string groupBox = "groupBox";
        public const string dropDownSocialGroups = "dropDownSocialGroups";
        public const string repOptId = "repOptId";

        // Commands
        public const string commandGetMediaData = "GetMediaData";
        /// <summary>
        /// Media has Get, Save, Delete and Report commands, while galleries and categories each
        /// have Get, Save, Delete and Create, so there is no command for creating a media item.
        /// </summary>
        public const string commandSaveMediaData = "SaveMediaData";
        public const string commandDeleteMediaData = "DeleteMediaData";
        public const string commandReportMedia = "ReportMedia";
        public const string commandGetGalleryData = "GetGalleryData";
        public const string commandSaveGalleryData = "SaveGalleryData";
        public const string commandDeleteGalleryData = "DeleteGalleryData";
        public const string commandCreateGallery = "CreateGallery";
        public const string commandGetCategoryData = "GetCategoryData";
        public const string commandSaveCategoryData = "SaveCategoryData";
        public const string commandDeleteCategoryData = "DeleteCategoryData";
        public const string commandCreateCategory = "CreateCategory";

        // Host objects and permissions
        public const string portal_settings = "PortalSettings";
        public const string user_info = "UserInfo";
        /// <summary>
        /// Name of the module permission that is checked as the edit right.
        /// </summary>
        public const string editPermissionKeyName = "EDIT";

        // Reply
        public const string json = "application/json";
        /// <summary>
        /// For example, json_open + json_success + media_saved_success + json_close gives
        /// {"success":true,"message":"The media item was saved."}.
        /// </summary>
        public const string json_open = "{";
        public const string json_close = "}";
        /// <summary>
        /// The trailing comma means at least one pair must follow before json_close; joining
        /// json_open, json_success and json_close alone gives {"success":true,} which is not valid
        /// JSON.
        /// </summary>
        public const string json_success = "\"success\":true,";
        /// <summary>
        /// Wraps string values, as in json_title + quote + text + quote; the text still needs its
        /// own quotes and backslashes escaped for the reply to stay valid JSON.
        /// </summary>
        public const string quote = "\"";
        public const string json_title = "\"title\":";
        public const string json_message = "\"message\":";
        public const string json_tags = "\"tags\":";
        public const string json_mediaUrl = "\"mediaUrl\":";
        public const string json_gallery_title = "\"galleryTitle\":";
        public const string json_description = "\"description\":";
        public const string json_checkbox = "\"checkbox\":";
        public const string json_mediacount = "\"mediaCount\":";
        public const string json_category_title = "\"categoryTitle\":";
        public const string json_category_description = "\"categoryDescription\":";
        public const string json_galleryCount = "\"galleryCount\":";
        // Followed by the localized text and a closing quote.
        public const string json_report_message = "\"reportMessage\":\"";

        // Success messages (one "message" pair after json_success)
        public const string media_saved_success = "\"message\":\"The media item was saved.\"";
        /// <summary>
        /// Each success constant is a whole "message" pair with no trailing comma, so it either
        /// comes last before json_close or needs a comma added after it.
        /// </summary>
        public const string media_deleted_success = "\"message\":\"The media item was deleted.\"";
        public const string gallery_saved_success = "\"message\":\"The gallery was saved.\"";
        public const string gallery_created_success = "\"message\":\"The gallery was created.\"";
        public const string category_saved_success = "\"message\":\"The category was saved.\"";
        public const string category_deleted_success = "\"message\":\"The category was deleted.\"";
        public const string category_created_success = "\"message\":\"The category was created.\"";

        // Complete error replies
        public const string gallery_not_deleted_success = "{\"success\":false,\"message\":\"The gallery still holds media and was not deleted.\"}";
        /// <summary>
        /// Error replies are complete objects that already hold the braces and "success":false, so
        /// nothing else may be added before or after them.
        /// </summary>
        public const string error_ID_is_zero = "{\"success\":false,\"message\":\"No media id was given.\"}";
        public const string error_gallery_ID_is_zero = "{\"success\":false,\"message\":\"No gallery id was given.\"}";
        public const string error_category_ID_is_zero = "{\"success\":false,\"message\":\"No category id was given.\"}";
        public const string error_gallery_category_ID_is_zero = "{\"success\":false,\"message\":\"No category id was given for the new gallery.\"}";
        public const string error_report_option_ID_is_zero = "{\"success\":false,\"message\":\"No report reason was given.\"}";
        public const string error_no_title = "{\"success\":false,\"message\":\"A title is required.\"}";
        public const string error_no_category_title = "{\"success\":false,\"message\":\"A category title is required.\"}";
        public const string error_no_permissions = "{\"success\":false,\"message\":\"You do not have permission to edit this media item.\"}";
        public const string error_no_gallery_permissions = "{\"success\":false,\"message\":\"You do not have permission to edit this gallery.\"}";
        public const string error_no_category_permissions = "{\"success\":false,\"message\":\"You do not have permission to edit this category.\"}";
        public const string error_no_create_category_permissions = "{\"success\":false,\"message\":\"You do not have permission to create a category.\"}";
        public const string error_incorrect_module_config = "{\"success\":false,\"message\":\"The module settings were not found.\"}";
        public const string error_no_module_configuration = "{\"success\":false,\"message\":\"No module id was given.\"}";
        public const string error_no_portal_configuration = "{\"success\":false,\"message\":\"The portal settings were not found.\"}";
        public const string error_no_user = "{\"success\":false,\"message\":\"You must be logged in.\"}";
        /// <summary>
        /// Two separate texts exist for an unknown command, so a client can tell which of the two
        /// replies it received.
        /// </summary>
        public const string error_unsupported_command = "{\"success\":false,\"message\":\"Unsupported command.\"}";
        public const string error_unsupported_command_text = "{\"success\":false,\"message\":\"The command is not handled.\"}";
        // Followed by the serialized exception message and json_close.
        public const string error_server_error = "{\"success\":false,\"message\":";

        // Gallery sharing: the groupBox option sent, and the SecurityKey stored per gallery (the
        // owner, shared and registered keys also get the user id appended). No key is part of
        // another, because the keys read back are tested with Contains.
        public const string securityKey = "SecurityKey";
        /// <summary>
        /// Value of the groupBox option that means no sharing choice was made.
        /// </summary>
        public const string optionNA = "NA";
        public const string gallery_owner = "OwnerOnly";
        public const string gallery_shared = "SharedWith";
        public const string authenticated = "Registered";
        public const string everybody = "Everybody";
        public const string owner_oauth = "OwnerAuth";

        // Tags are sent as one comma-separated string.
        public const string tag_separator = ",";

        // Gallery folder under the portal home: Gallery/{categoryId}/{galleryId}.
        public const string upload_root = "Gallery/";
        /// <summary>
        /// Joins folder parts: for category 5 and gallery 12, upload_root + "5" + db2fs + "12"
        /// gives Gallery/5/12.
        /// </summary>
        public const string db2fs = "/";

        // Reports: resource file of the report replies, and the title sent in the notification.
        public const string thumbnail = "~/DesktopModules/LanraVexGallery/App_LocalResources/GravityGallery.ascx";
        /// <summary>
        /// Title sent with a report about a media item.
        /// </summary>
        public const string report_type_Media = "Media";
    }
}
