using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DotNetNuke.Web.Client.ClientResourceManagement;
using DotNetNuke.Framework;

namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// Registers module scripts and stylesheets on a page. Each call without an explicit priority
    /// takes the next value from a counter that starts at 100, so files keep the order in which
    /// they were registered.
    /// </summary>
    public class ResourceManager
    {
        #region Private Fields

        public Page Page;

        public CDefault Cdefault;

        private int _jsRegisteredIndex = 100;

        private int _cssRegisteredIndex = 100;

        #endregion

        #region Constructors

        public ResourceManager(Page page)
        {
            _jsRegisteredIndex = 100;
            _cssRegisteredIndex = 100;
            this.Page = page;
            // The page must be a CDefault; any other page type makes this cast throw.
            this.Cdefault = ((CDefault)page);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Matches on file name only. For "~/js/a.js" it checks whether any registered include path
        /// contains "a.js" and also contains "lanravexgallery" in any letter case. The header
        /// provider control must be present on the page.
        /// </summary>
        public static bool IsScriptRegistered(Page page, string path)
        {
            string pathToCheckInUrl = path;
            if (path.StartsWith("~"))
            {
                pathToCheckInUrl = path.TrimStart(new char[] { '~' });
            }
            if (pathToCheckInUrl.Contains("/"))
            {
                pathToCheckInUrl = pathToCheckInUrl.Substring(pathToCheckInUrl.LastIndexOf("/") + 1);
            }
            Control head = page.FindControl("DnnPageHeaderProvider");
            foreach (Control ct in head.Controls)
            {
                if (ct.GetType().Name == "DnnJsInclude")
                {
                    var jsFile = ((DotNetNuke.Web.Client.ClientResourceManagement.DnnJsInclude)ct);
                    if (jsFile.FilePath.ToLowerInvariant().Contains("lanraVexGallery".ToLowerInvariant()) && jsFile.FilePath.ToLowerInvariant().Contains(pathToCheckInUrl.ToLowerInvariant()))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        //To check whether the script is registered in the DNN combined js list
        public bool IsScriptRegistered(string path)
        {
            return ResourceManager.IsScriptRegistered(this.Page, path);
        }
        //Explicitly include the script with the mentioned path
        public void ExplicitlyRegisterScript(string file)
        {
            ResourceManager.ExplicitlyRegisterScript(this.Page, file);
        }
        //Explicitly include the script with the mentioned path, otherwise this script will be consolidated in the DNN Js file
        public static void ExplicitlyRegisterScript(Page page, string file)
        {
            string key = file;
            if (file.StartsWith("~"))
            {
                key = file.TrimStart(new char[] { '~' });
                file = page.Request.ApplicationPath.TrimEnd(new char[] { '/' }) + key;
            }
            ((CDefault)page).ClientScript.RegisterClientScriptInclude(key, file);
        }


        #endregion
        public static void RegisterScriptWithoutCheckup(Page page, string file, int priority)
        {
            // Checked before the call so that a missing page fails with a clear message.
            if (page == null)
            {
                throw new Exception("This method's second argument cannot be the Page object, null, or value other than Page object.");
            }
            ClientResourceManager.RegisterScript((Page)page, file, priority);
        }
        public void RegisterScriptWithoutCheckup(string file)
        {
            // The counter increments on every call, so later files always get a higher priority
            // value than earlier ones.
            RegisterScriptWithoutCheckup(this.Page, file, _jsRegisteredIndex++);
        }
        //To Register a script with precision to DNN. 
        public static void RegisterScript(Page page, string file, int priority)
        {
            if (page == null)
            {
                throw new Exception("This method's second argument cannot be the Page object, null, or value other than Page object.");
            }

            ClientResourceManager.RegisterScript((Page)page, file, priority);
        }
        //To Register a script with precision to DNN. 
        public void RegisterScript(string file)
        {
            if (!this.IsScriptRegistered(file))
            {
                RegisterScriptWithoutCheckup(file);
            }

        }
        public void RegisterJqueryScript(string scriptKey, string file)
        {
            // The check uses scriptKey, not file. Priority 5 at the form bottom places the file
            // before the module's scripts, which start at 100.
            if (!this.IsScriptRegistered(scriptKey))
            {
                DotNetNuke.Web.Client.ClientResourceManagement.ClientResourceManager.RegisterScript(this.Page, file, 5, "DnnFormBottomProvider");
            }
        }
        //To Register a css with precision to DNN. 
        public static void RegisterStyleSheet(Page page, string file)
        {
            if (page == null)
            {
                throw new Exception("This method's second argument cannot be the Page object, null, or value other than Page object.");
            }
            ClientResourceManager.RegisterStyleSheet((Page)page, file);
        }
        //To Register a css with precision to DNN. 
        public static void RegisterStyleSheet(Page page, string file, int priority)
        {
            if (page == null)
            {
                throw new Exception("This method's second argument cannot be the Page object, null, or value other than Page object.");
            }
            ClientResourceManager.RegisterStyleSheet((Page)page, file, priority);
        }
        //To Register a css with precision to DNN. 
        public void RegisterStyleSheet(string file)
        {
            RegisterStyleSheet(this.Page, file, _cssRegisteredIndex++);
        }

        //To Register a css with precision to DNN.Also with the specified Priority given 
        public void RegisterStyleSheet(string file, int priority)
        {
            RegisterStyleSheet(this.Page, file, priority);
        }
    }
}
