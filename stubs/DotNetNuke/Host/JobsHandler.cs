// Stand-in for DotNetNuke (DNN host): what DNN's admin pages and scheduler start, reduced to one handler
// (~/Host/Jobs.ashx), for a signed-in superuser or administrator:
//   job=schedule&type=TypeFullName   runs that scheduled job's DoWork once (Scheduler.RunOnce)
//   job=export&moduleId=N            IPortable.ExportModule of the module's business controller
//   job=import&moduleId=N            IPortable.ImportModule with the POST body as the content
//   job=search&moduleId=N            ISearchable.GetSearchItems, listed as XML
//   job=upgrade&version=V[&module=ModuleName]   IUpgradeable.UpgradeModule of the desktop module
//   job=copy&moduleId=N&pictureId=P&galleryId=G&categoryId=C   the module view's copy action, MediaController.CopyMedia
// The business controller is built, as DNN does, from DesktopModules.BusinessControllerClass.
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Compilation;
using System.Xml;
using DotNetNuke.Data;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Scheduling;
using DotNetNuke.Services.Search;

namespace DotNetNuke.Services.Install
{
    public class JobsHandler : IHttpHandler
    {
        private const string ControllerSql =
            "SELECT dm.BusinessControllerClass, dm.Version, dm.FolderName FROM {Modules} m " +
            "INNER JOIN {ModuleDefinitions} md ON md.ModuleDefID = m.ModuleDefID " +
            "INNER JOIN {DesktopModules} dm ON dm.DesktopModuleID = md.DesktopModuleID WHERE m.ModuleID = @ModuleID";

        private const string CopyMediaType = "LanraVex.Modules.LanraVexGallery.MediaController";

        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            HttpRequest request = context.Request;
            HttpResponse response = context.Response;
            response.ContentType = "text/plain";
            UserInfo user = UserController.GetCurrentUserInfo();
            if (user.UserID < 0 || !(user.IsSuperUser || user.IsAdmin))
            {
                response.StatusCode = 403;
                response.Write("Sign in as a superuser or administrator first (/Host/Login.ashx?user=host).\n");
                return;
            }
            int moduleId;
            int.TryParse(request.QueryString["moduleId"], out moduleId);
            try
            {
                switch (request.QueryString["job"])
                {
                    case "schedule":
                        ScheduleHistoryItem history = Scheduler.RunOnce(request.QueryString["type"]);
                        response.Write("Ran " + history.TypeFullName + " (ScheduleID " + history.ScheduleID + "): " +
                                       (history.Succeeded ? "succeeded" : "not succeeded") + "\n" + history.LogNotes + "\n");
                        break;
                    case "export":
                        response.ContentType = "text/xml";
                        response.Write(Controller<IPortable>(moduleId).ExportModule(moduleId));
                        break;
                    case "import":
                        string content = new StreamReader(request.InputStream).ReadToEnd();
                        object lastLog = HostData.Scalar("SELECT MAX(LogEventID) FROM {EventLog}");
                        Controller<IPortable>(moduleId).ImportModule(moduleId, content, Version(moduleId), user.UserID);
                        response.Write("ImportModule(" + moduleId + ") returned.\n" + LogsSince(lastLog));
                        break;
                    case "search":
                        ModuleInfo module = new ModuleController().GetModule(moduleId);
                        if (module == null) throw new ArgumentException("No module " + moduleId);
                        WriteSearchItems(response, Controller<ISearchable>(moduleId).GetSearchItems(module));
                        break;
                    case "upgrade":
                        string name = request.QueryString["module"] ?? "LanraVexGallery";
                        object type = HostData.Scalar("SELECT BusinessControllerClass FROM {DesktopModules} WHERE ModuleName = @ModuleName", "@ModuleName", name);
                        var upgradeable = Create(type as string) as IUpgradeable;
                        if (upgradeable == null) throw new ArgumentException(name + " has no IUpgradeable business controller");
                        string version = request.QueryString["version"];
                        object lastEntry = HostData.Scalar("SELECT MAX(LogEventID) FROM {EventLog}");
                        response.Write("UpgradeModule(\"" + version + "\") returned \"" + upgradeable.UpgradeModule(version) + "\".\n" + LogsSince(lastEntry));
                        break;
                    case "copy":
                        string modulePath = Common.Globals.ApplicationPath + "/DesktopModules/" + HostData.Str(HostData.Row(ControllerSql, "@ModuleID", moduleId), "FolderName") + "/";
                        object[] ids = { int.Parse(request.QueryString["pictureId"]), int.Parse(request.QueryString["galleryId"]), int.Parse(request.QueryString["categoryId"]) };
                        object lastCopyLog = HostData.Scalar("SELECT MAX(LogEventID) FROM {EventLog}");
                        FindType(CopyMediaType).GetMethod("CopyMedia").Invoke(null, new object[] { Entities.Portals.PortalSettings.Current, moduleId, user.UserID, modulePath, ids[0], ids[1], ids[2] });
                        response.Write("CopyMedia(" + string.Join(", ", ids) + ") returned.\n" + LogsSince(lastCopyLog));
                        break;
                    default:
                        response.StatusCode = 400;
                        response.Write("job=schedule&type=..., export&moduleId=N, import&moduleId=N (POST), search&moduleId=N, upgrade&version=V, copy&moduleId=N&pictureId=P&galleryId=G&categoryId=C\n");
                        break;
                }
            }
            catch (Exception ex)
            {
                response.Clear();
                response.ContentType = "text/plain";
                response.StatusCode = 500;
                response.Write(ex.ToString() + "\n");
            }
        }

        private static T Controller<T>(int moduleId) where T : class
        {
            DataRow row = HostData.Row(ControllerSql, "@ModuleID", moduleId);
            if (row == null) throw new ArgumentException("No module " + moduleId);
            var controller = Create(HostData.Str(row, "BusinessControllerClass")) as T;
            if (controller == null) throw new ArgumentException("Module " + moduleId + "'s business controller is not " + typeof(T).Name);
            return controller;
        }

        /// <summary>The event log entries written after the entry with that id (the module logs the errors it catches there).</summary>
        private static string LogsSince(object lastLogEventId)
        {
            var text = new System.Text.StringBuilder();
            foreach (DataRow row in HostData.Table("SELECT LogTypeKey, LogProperties FROM {EventLog} WHERE LogEventID > @Last ORDER BY LogEventID",
                "@Last", lastLogEventId == null ? 0L : Convert.ToInt64(lastLogEventId)).Rows)
            {
                text.Append("Event log ").Append(HostData.Str(row, "LogTypeKey")).Append(": ")
                    .Append(HttpUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(HostData.Str(row, "LogProperties"), "<[^>]+>", " ")).Trim()).Append("\n");
            }
            return text.ToString();
        }

        private static string Version(int moduleId)
        {
            return HostData.Str(HostData.Row(ControllerSql, "@ModuleID", moduleId), "Version");
        }

        private static object Create(string typeName)
        {
            if (string.IsNullOrEmpty(typeName)) return null;
            return Activator.CreateInstance(FindType(typeName));
        }

        private static Type FindType(string typeName)
        {
            Type type = BuildManager.GetType(typeName, false)
                        ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName.Split(',')[0].Trim(), false)).FirstOrDefault(t => t != null);
            if (type == null) throw new TypeLoadException("Type not found: " + typeName);
            return type;
        }

        private static void WriteSearchItems(HttpResponse response, SearchItemInfoCollection items)
        {
            response.ContentType = "text/xml";
            using (XmlWriter writer = XmlWriter.Create(response.Output, new XmlWriterSettings { Indent = true }))
            {
                writer.WriteStartElement("searchItems");
                writer.WriteAttributeString("count", (items == null ? 0 : items.Count).ToString());
                if (items != null)
                {
                    foreach (SearchItemInfo item in items)
                    {
                        writer.WriteStartElement("item");
                        writer.WriteAttributeString("moduleId", item.ModuleId.ToString());
                        writer.WriteAttributeString("searchKey", item.SearchKey ?? string.Empty);
                        writer.WriteAttributeString("author", item.Author.ToString());
                        writer.WriteAttributeString("pubDate", item.PubDate.ToString("s"));
                        writer.WriteElementString("title", item.Title ?? string.Empty);
                        writer.WriteElementString("description", item.Description ?? string.Empty);
                        writer.WriteElementString("content", item.Content ?? string.Empty);
                        writer.WriteElementString("guid", item.GUID ?? string.Empty);
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();
            }
        }
    }
}
