using System.Web;
using DotNetNuke.Entities.Content.Workflow.Entities;
using DotNetNuke.Services.Scheduling;
using DotNetNuke.Instrumentation;
using DotNetNuke.Services.Log.EventLog;

namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// Scheduled job; the scheduler builds it through the constructor taking the history item.
    /// </summary>
    public class RSSFeedImporter : SchedulerClient
    {
        public RSSFeedImporter(ScheduleHistoryItem scheduleHistoryItem)
        {
            // Keeps the scheduler's run record so this run's progress and outcome are reported on
            // it.
            this.ScheduleHistoryItem = scheduleHistoryItem;
        }
    }
}
