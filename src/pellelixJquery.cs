/*
 * Adds a script tag for jquery-1.10.1.js from the module folder to the page header, at most once
 * per page.
 */
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace LanraVex.Modules.LanraVexGallery
{
    public class pellelixJquery
    {
        public static string jQVersion;

        static pellelixJquery()
        {
            jQVersion = "pellelixJQuery";
        }

        public static void loadPellelixJquery1_10(Page page, string ModulePath)
        {
            // The lookup uses the ID set below, so later calls on the same page find the tag and
            // add nothing. The cast throws if a control of another type already uses that ID.
            var cs = (HtmlGenericControl)page.Header.FindControl("pellelixJQuery");
            if (cs == null)
            {
                var jQ = new HtmlGenericControl("script");
                // ModulePath must end with a slash, because the file path is appended directly.
                jQ.Attributes.Add("src", (ModulePath + "js/jquery-1.10.1.js"));
                jQ.Attributes.Add("type", "text/javascript");
                jQ.ID = "pellelixJQuery";
                jQ.Attributes.Add("data-createdby", "lanravex");
                page.Header.Controls.Add(jQ);
            }
        }
    }
}
