/*
 * Scheduled job class for gallery journal work. It is built from the ScheduleHistoryItem that the
 * DotNetNuke scheduler passes in, and its nested ItemData holds an item's image URL, link, title,
 * description and cacheability.
 */
using DotNetNuke.Services.Journal;
using DotNetNuke.Services.Scheduling;

namespace LanraVex.Modules.LanraVexGallery
{
    public partial class LanraVexGalleryJournalScheduler : SchedulerClient
    {
        public class ItemData
        {
            public string ImageUrl { get; set; }
            public string Url { get; set; }
            public string Title { get; set; }
            public string Description { get; set; }
            public int Cacheability { get; set; }
        }

        public LanraVexGalleryJournalScheduler(ScheduleHistoryItem scheduleHistoryItem)
        {
            ScheduleHistoryItem = scheduleHistoryItem;
        }
    }
}
