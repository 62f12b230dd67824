/*
 * Static pass-through that forwards save, list and delete calls for queued video thumbnail items
 * to VideoServiceSchedulerDataDB. It also registers the scheduled job that works through that
 * queue.
 */
using System.Collections.Generic;
using DotNetNuke.Services.Scheduling;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Portals;
using SchedulerHelper = LanraVex.Modules.LanraVexGallery.FrameworkHelpers.SchedulerHelper;

namespace LanraVex.Modules.LanraVexGallery
{
    public class VideoServiceSchedulerController
    {
        #region PUBLIC METHODS

        #region videoService Item

        public static void SaveVideoServiceSchedulerItem(VideoServiceSchedulerItem videoServiceSchedulerItem)
        {
            VideoServiceSchedulerDataDB.SaveVideoServiceSchedulerItem(videoServiceSchedulerItem);

        }

        public static List<VideoServiceSchedulerItem> GetVideoServiceSchedulerItems()
        {
            return VideoServiceSchedulerDataDB.GetVideoServiceSchedulerItems();
        }

        public static void DeleteVideoServiceSchedulerItem(int PictureID)
        {
            VideoServiceSchedulerDataDB.DeleteVideoServiceSchedulerItem(PictureID);
        }

        public static void CheckAndAddScheduler()
        {
            // The type name matches the full name of VideoServiceScheduler, which the scheduler
            // looks up to run the job.
            int schedulerId = SchedulerHelper.GetSchedulerId("LanraVex.Modules.LanraVexGallery.VideoServiceScheduler");

            // A schedule is added only when the lookup returns 0; any other id leaves the existing
            // registration untouched.
            if (schedulerId == 0)
            {
                ScheduleItem schedulerItem = SchedulerHelper.CreateScheduleItem("LanraVex.Modules.LanraVexGallery.VideoServiceScheduler", da9ppXZmLtJx6BPDX4.QKNelhCHb4dSwiyVMA.Gt5sXFukE4(0), 60, 30);

                SchedulingProvider.Instance().AddSchedule(schedulerItem);
            }
        }

        #endregion


        #endregion
    }
}
