using System.Globalization;
using DotNetNuke.Common;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Localization;

namespace LanraVex.Modules.LanraVexGallery.Common
{
    /// <summary>
    /// Contains common proerties and methods for all View layer user controls.
    /// </summary>
    public class ViewModuleBase : PortalModuleBase
    {
        /// <summary>
        /// Set by Page_Init. It is true only when the portal has more than one locale and the page
        /// culture differs from the default language.
        /// </summary>
        public bool EnableLocalization;
        /// <summary>
        /// Holds the page culture name, such as "fr-FR", when EnableLocalization is true. Otherwise
        /// it is left empty.
        /// </summary>
        public string localecode = string.Empty;

        /// <summary>
        /// Provides logic common to all View layer user controls.
        /// </summary>
        protected void Page_Init()
        {

            // Locales business logic
            if (new LocaleController().GetLocales(PortalId).Count > 1)
            {
                //Get the current culture of the page
                CultureInfo _PageCulture = Localization.GetPageLocale(PortalSettings);
                // If the page culture is null or equals the default language, both fields keep
                // their initial values: false and empty.
                if (_PageCulture != null)
                {
                    //If the culture of the page is different than default language we need to localize content
                    if (_PageCulture.Name != PortalSettings.DefaultLanguage)
                    {
                        EnableLocalization = true;
                        localecode = _PageCulture.Name;
                    }
                }
            }
            else
            {
                EnableLocalization = false;
                localecode = string.Empty;
            }

            // Runs last, so overrides already see the localization fields.
            On_Page_Init();
        }

        /// <summary>
        /// Hook for derived controls. It does nothing by default.
        /// </summary>
        protected virtual void On_Page_Init()
        {

        }

    }
}
