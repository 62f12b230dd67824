/*
 * Base for DotNetNuke module settings controls: page init and load forward to virtual hooks for
 * subclasses, and resourceManager is built from the page just before On_Page_Load, so it is still
 * unset inside On_Page_Init.
 */
using DotNetNuke.Entities.Modules;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace LanraVex.Modules.LanraVexGallery.Common
{
    public class SettingsModuleBase : PortalModuleBase
    {

        protected ResourceManager resourceManager;

        protected void Page_Init()
        {
            On_Page_Init();
        }
        protected virtual void On_Page_Init()
        {
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            resourceManager = new ResourceManager(this.Page);
            On_Page_Load(sender, e);
        }
        protected  virtual void On_Page_Load(object sender, EventArgs e)
        {
        }
    }
}
