// Stand-in for DotNetNuke (DNN host): ClientResourceManager, DnnJsInclude and DnnCssInclude, written from the
// module's calls. Scripts and stylesheets go into the page's provider placeholders (controls with the ids
// "DnnPageHeaderProvider", "DnnBodyProvider", "DnnFormBottomProvider"), ordered by priority, once per file;
// a page without them gets script includes and header links instead.
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using DotNetNuke.Common;

namespace DotNetNuke.Web.Client.ClientResourceManagement
{
    /// <summary>A file to include in the page, placed in a provider placeholder.</summary>
    public abstract class ClientResourceInclude : Control
    {
        public string FilePath { get; set; }
        public int Priority { get; set; }
        public string ForceProvider { get; set; }

        protected string ResolvedPath
        {
            get { return Globals.ResolveUrl(FilePath); }
        }
    }

    public class DnnJsInclude : ClientResourceInclude
    {
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<script src=\"" + HttpUtility.HtmlAttributeEncode(ResolvedPath) + "\" type=\"text/javascript\"></script>");
        }
    }

    public class DnnCssInclude : ClientResourceInclude
    {
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<link href=\"" + HttpUtility.HtmlAttributeEncode(ResolvedPath) + "\" type=\"text/css\" rel=\"stylesheet\" />");
        }
    }

    public class ClientResourceManager
    {
        /// <summary>
        /// In this stub, scripts registered without a provider go to the page header placeholder;
        /// DNN's own RegisterScript puts them in DnnBodyProvider by default.
        /// </summary>
        public const string DefaultScriptProvider = "DnnPageHeaderProvider";
        public const string DefaultCssProvider = "DnnPageHeaderProvider";

        public static void RegisterScript(Page page, string filePath, int priority)
        {
            RegisterScript(page, filePath, priority, DefaultScriptProvider);
        }

        public static void RegisterScript(Page page, string filePath, int priority, string provider)
        {
            if (page == null || string.IsNullOrEmpty(filePath)) return;
            if (!Add(page, new DnnJsInclude { FilePath = filePath, Priority = priority, ForceProvider = provider }))
            {
                page.ClientScript.RegisterClientScriptInclude(typeof(ClientResourceManager), filePath, Globals.ResolveUrl(filePath));
            }
        }

        public static void RegisterStyleSheet(Page page, string filePath)
        {
            RegisterStyleSheet(page, filePath, (int)FileOrder.Css.DefaultPriority);
        }

        public static void RegisterStyleSheet(Page page, string filePath, int priority)
        {
            RegisterStyleSheet(page, filePath, priority, DefaultCssProvider);
        }

        public static void RegisterStyleSheet(Page page, string filePath, int priority, string provider)
        {
            if (page == null || string.IsNullOrEmpty(filePath)) return;
            if (!Add(page, new DnnCssInclude { FilePath = filePath, Priority = priority, ForceProvider = provider }) && page.Header != null)
            {
                if (page.Header.Controls.OfType<HtmlLink>().Any(l => l.Href == Globals.ResolveUrl(filePath))) return;
                var link = new HtmlLink { Href = Globals.ResolveUrl(filePath) };
                link.Attributes["rel"] = "stylesheet";
                link.Attributes["type"] = "text/css";
                page.Header.Controls.Add(link);
            }
        }

        /// <summary>Puts the include into its provider placeholder in priority order; false when the page has none.</summary>
        private static bool Add(Page page, ClientResourceInclude include)
        {
            Control holder = Find(page, include.ForceProvider);
            if (holder == null) return false;
            var existing = holder.Controls.OfType<ClientResourceInclude>().ToList();
            if (existing.Any(c => c.GetType() == include.GetType() && string.Equals(c.FilePath, include.FilePath, System.StringComparison.OrdinalIgnoreCase))) return true;
            int index = holder.Controls.Count;
            for (int i = 0; i < holder.Controls.Count; i++)
            {
                var other = holder.Controls[i] as ClientResourceInclude;
                if (other != null && other.Priority > include.Priority) { index = i; break; }
            }
            holder.Controls.AddAt(index, include);
            return true;
        }

        private static Control Find(Control root, string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            Control found = root.FindControl(id);
            if (found != null) return found;
            foreach (Control child in root.Controls)
            {
                found = Find(child, id);
                if (found != null) return found;
            }
            return null;
        }
    }
}
