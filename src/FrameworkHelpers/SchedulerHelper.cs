/*
 * Reads and builds DNN scheduler entries: GetSchedulerId queries the portal's Schedule table
 * directly for the ID registered under a task type name, and CreateScheduleItem fills a new
 * enabled ScheduleItem whose run and retry intervals are both counted in minutes.
 */
using System;

using System.Data.SqlClient;
using System.Data;

using DotNetNuke.Services.Scheduling;
namespace LanraVex.Modules.LanraVexGallery.FrameworkHelpers
{
    /// <summary>
    /// Helper class to set up DNN Scheduler and get the schedulerId
    /// </summary>
    public static class SchedulerHelper
    { 

        public static int GetSchedulerId(string typeFullName)
        {
            int schedulerId = 0;
            using (SqlConnection connection = ConnectionManager.GetDBConnection())
            {
                // The table name is built from the object qualifier so prefixed installs resolve,
                // while only the type name travels as a parameter.
                using (SqlCommand command = new SqlCommand("SELECT [ScheduleID] FROM [dbo].[" + ConnectionManager.GetObjectQualifier() + "Schedule] WHERE ([TypeFullName] = @TypeFullName)", connection))
                {
                    command.CommandType = CommandType.Text;
                    // A null type name is sent as DBNull; an equality test against NULL matches no
                    // row, so the method returns 0.
                    command.Parameters.AddWithValue("@TypeFullName", (object)typeFullName ?? DBNull.Value);
                    // ExecuteScalar gives the first row's ID, or null when no schedule matches,
                    // which Convert.ToInt32 turns into 0.
                    schedulerId = Convert.ToInt32(command.ExecuteScalar());
                }
            }
            return schedulerId;
        }


        public static ScheduleItem CreateScheduleItem(string typeFullName, string friendlyName, int timeLapse, int retryTimeLapse)
        {
            ScheduleItem scheduleItem = new ScheduleItem();    
            scheduleItem.TypeFullName = typeFullName;
            scheduleItem.FriendlyName = friendlyName;
            scheduleItem.TimeLapse = timeLapse;
            // Both intervals use the "m" unit, so timeLapse 30 means a run every 30 minutes.
            scheduleItem.TimeLapseMeasurement = "m";
            scheduleItem.RetryTimeLapse = retryTimeLapse;
            scheduleItem.RetryTimeLapseMeasurement = "m";
            scheduleItem.RetainHistoryNum = 50;
            scheduleItem.Enabled = true;
            return scheduleItem;
        }

    }
}
