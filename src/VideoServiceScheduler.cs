using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Content;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Instrumentation;
using DotNetNuke.Services.Scheduling;

namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// The scheduling framework constructs this job with its history item, so the constructor must
    /// keep this signature.
    /// </summary>
    public class VideoServiceScheduler : SchedulerClient
    {
        public VideoServiceScheduler(ScheduleHistoryItem scheduleHistoryItem)
        {
            // Stored so the run's progress and outcome land on this history entry.
            this.ScheduleHistoryItem = scheduleHistoryItem;
        }
    }
}
