// Stand-in for DotNetNuke (DNN host): DNN's install step, as an HTTP module. On the first request, when the
// database has no Portals table, it runs DNN's script (~/Providers/DataProviders/SqlDataProvider/*.SqlDataProvider),
// then each module's install scripts (~/DesktopModules/<Folder>/Providers/DataProviders/SqlDataProvider/), then the
// site's plain data (~/App_Data/site-data.sql), all through DataProvider.ExecuteScript. Errors go to
// ~/App_Data/Install.log. Register it in web.config before the MembershipModule.
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using DotNetNuke.Data;

namespace DotNetNuke.Services.Install
{
    public class InstallModule : IHttpModule
    {
        private static readonly object Lock = new object();
        private static bool _checked;

        public void Init(HttpApplication application)
        {
            application.BeginRequest += (sender, e) => EnsureInstalled();
        }

        public void Dispose()
        {
        }

        /// <summary>Installs the database once, when it has no Portals table.</summary>
        public static void EnsureInstalled()
        {
            if (_checked) return;
            lock (Lock)
            {
                if (_checked) return;
                if (!IsInstalled())
                {
                    Install();
                }
                _checked = true;
            }
        }

        private static bool IsInstalled()
        {
            object count = HostData.Scalar("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @Name",
                "@Name", DataProvider.Instance().ObjectQualifier + "Portals");
            return Convert.ToInt32(count) > 0;
        }

        private static void Install()
        {
            string root = HostingEnvironment.MapPath("~/");
            var log = new StringWriter();
            log.WriteLine("Install " + DateTime.Now.ToString("s"));
            RunScripts(Path.Combine(root, "Providers/DataProviders/SqlDataProvider"), log);
            string modules = Path.Combine(root, "DesktopModules");
            if (Directory.Exists(modules))
            {
                foreach (string folder in Directory.GetDirectories(modules).OrderBy(f => f, StringComparer.Ordinal))
                {
                    RunScripts(Path.Combine(folder, "Providers/DataProviders/SqlDataProvider"), log);
                }
            }
            RunScript(Path.Combine(root, "App_Data/site-data.sql"), log);
            Directory.CreateDirectory(Path.Combine(root, "App_Data"));
            File.AppendAllText(Path.Combine(root, "App_Data/Install.log"), log.ToString());
        }

        /// <summary>The folder's version scripts (NN.NN.NN.SqlDataProvider) in version order; not the uninstall script.</summary>
        private static void RunScripts(string folder, TextWriter log)
        {
            if (!Directory.Exists(folder)) return;
            foreach (string file in Directory.GetFiles(folder, "*.SqlDataProvider")
                .Where(f => !Path.GetFileName(f).StartsWith("Uninstall", StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal))
            {
                RunScript(file, log);
            }
        }

        private static void RunScript(string file, TextWriter log)
        {
            if (!File.Exists(file)) return;
            string errors = DataProvider.Instance().ExecuteScript(File.ReadAllText(file));
            log.WriteLine(file + (errors.Length == 0 ? ": ok" : ": errors"));
            if (errors.Length > 0) log.WriteLine(errors);
        }
    }
}
