// Stand-in for DotNetNuke (DNN host): LocaleController and Locale (a portal's languages), written from the module's calls.
using System;
using System.Collections.Generic;
using System.Data;
using DotNetNuke.Data;

namespace DotNetNuke.Services.Localization
{
    public class Locale
    {
        /// <summary>Culture code, e.g. "en-US".</summary>
        public string Code { get; set; }
    }

    public class LocaleController
    {
        /// <summary>The portal's languages (PortalLanguages joined with Languages) by culture code; all languages for portalId -1.</summary>
        public Dictionary<string, Locale> GetLocales(int portalID)
        {
            var locales = new Dictionary<string, Locale>(StringComparer.OrdinalIgnoreCase);
            DataTable rows = portalID < 0
                ? HostData.Table("SELECT L.CultureCode FROM {Languages} L")
                : HostData.Table("SELECT L.CultureCode FROM {Languages} L INNER JOIN {PortalLanguages} PL ON PL.LanguageID = L.LanguageID WHERE PL.PortalID = @PortalID",
                    "@PortalID", portalID);
            foreach (DataRow row in rows.Rows)
            {
                var locale = new Locale { Code = HostData.Str(row, "CultureCode") };
                locales[locale.Code] = locale;
            }
            return locales;
        }
    }
}
