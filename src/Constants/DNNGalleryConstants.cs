namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// Request keys and values of the ChameleonData handler.
    /// </summary>
    public static class DNNGalleryConstants
    {
        // Request keys: module id, user parameters (the locale), hidden portal id, culture and
        // tab id of the page, and the responsive flag ("1" switches to WebP names).
        public const string ParamIDitemid = "itemid";
        public const string ParamUserparams = "userparams";
        public const string ParamHiddenPortalId = "hiddenportalid";
        public const string ParamHiddenCulture = "hiddenculture";
        public const string ParamHiddenTabId = "hiddentabid";
        public const string ParameterResponsive3Query = "responsive3";

        // Culture value meaning "no particular language".
        public const string CultureCodeNeutral = "neutral";
        // MediaType of an image row (the views give the type in lower case).
        public const string MediaTypeImage = "image";
        // Prefix of embedded players, rewritten to the page's own scheme.
        public const string ExternalTubeHTTPS = "https://";
        public const string ApplicationJs = "application/javascript";
    }
}
