// Stand-in for DotNetNuke (DNN host): the scheduler's ScheduleItem, ScheduleHistoryItem, SchedulerClient and SchedulingProvider, written from the module's calls.
// Schedules are rows of DNN's Schedule table, runs are rows of ScheduleHistory. There is no timer: the host runs
// a job once with Scheduler.RunOnce(typeFullName).
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using DotNetNuke.Data;
using DotNetNuke.Services.Log.EventLog;

namespace DotNetNuke.Services.Scheduling
{
    public class ScheduleItem
    {
        public ScheduleItem()
        {
            ScheduleID = -1;
            TimeLapseMeasurement = "d";
            RetryTimeLapseMeasurement = "d";
        }

        public int ScheduleID { get; set; }
        /// <summary>"Namespace.Class" or "Namespace.Class, Assembly" of the SchedulerClient to run.</summary>
        public string TypeFullName { get; set; }
        public string FriendlyName { get; set; }
        public int TimeLapse { get; set; }
        /// <summary>"s", "m", "h" or "d".</summary>
        public string TimeLapseMeasurement { get; set; }
        public int RetryTimeLapse { get; set; }
        public string RetryTimeLapseMeasurement { get; set; }
        public int RetainHistoryNum { get; set; }
        public bool Enabled { get; set; }
    }

    /// <summary>One run of a schedule: its times, outcome and notes.</summary>
    public class ScheduleHistoryItem : ScheduleItem
    {
        private readonly StringBuilder _logNotes = new StringBuilder();

        public ScheduleHistoryItem()
        {
            ScheduleHistoryID = -1;
        }

        public ScheduleHistoryItem(ScheduleItem item) : this()
        {
            ScheduleID = item.ScheduleID;
            TypeFullName = item.TypeFullName;
            FriendlyName = item.FriendlyName;
            TimeLapse = item.TimeLapse;
            TimeLapseMeasurement = item.TimeLapseMeasurement;
            RetryTimeLapse = item.RetryTimeLapse;
            RetryTimeLapseMeasurement = item.RetryTimeLapseMeasurement;
            RetainHistoryNum = item.RetainHistoryNum;
            Enabled = item.Enabled;
        }

        public int ScheduleHistoryID { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public bool Succeeded { get; set; }
        public string LogNotes { get { return _logNotes.ToString(); } }

        public void AddLogNote(string notes)
        {
            _logNotes.Append(notes);
        }
    }

    /// <summary>Base of a scheduled job: the scheduler builds it with its ScheduleHistoryItem and calls DoWork.</summary>
    public abstract class SchedulerClient
    {
        public ScheduleHistoryItem ScheduleHistoryItem { get; set; }

        public abstract void DoWork();

        /// <summary>Reports progress; nothing reads it here.</summary>
        public void Progressing()
        {
        }

        /// <summary>Marks the run failed, notes the exception on it and writes it to the event log.</summary>
        public void Errored(ref Exception objException)
        {
            if (ScheduleHistoryItem != null)
            {
                ScheduleHistoryItem.Succeeded = false;
            }
            if (objException != null)
            {
                new EventLogController().AddLog("Scheduler Exception " + GetType().FullName,
                    objException.ToString(), EventLogController.EventLogType.SCHEDULER_EXCEPTION);
            }
        }
    }

    public abstract class SchedulingProvider
    {
        /// <summary>
        /// Always the table-backed provider defined below. DNN instead gives the scheduling
        /// provider that the site has configured.
        /// </summary>
        private static readonly SchedulingProvider _instance = new TableSchedulingProvider();

        public static SchedulingProvider Instance()
        {
            return _instance;
        }

        /// <summary>Stores a new schedule and returns its ScheduleID.</summary>
        public abstract int AddSchedule(ScheduleItem scheduleItem);
    }

    internal class TableSchedulingProvider : SchedulingProvider
    {
        public override int AddSchedule(ScheduleItem scheduleItem)
        {
            object id = HostData.Scalar(
                "INSERT INTO {Schedule} (TypeFullName, TimeLapse, TimeLapseMeasurement, RetryTimeLapse, RetryTimeLapseMeasurement, RetainHistoryNum, Enabled, FriendlyName) " +
                "VALUES (@TypeFullName, @TimeLapse, @TimeLapseMeasurement, @RetryTimeLapse, @RetryTimeLapseMeasurement, @RetainHistoryNum, @Enabled, @FriendlyName); SELECT SCOPE_IDENTITY()",
                "@TypeFullName", scheduleItem.TypeFullName, "@TimeLapse", scheduleItem.TimeLapse, "@TimeLapseMeasurement", scheduleItem.TimeLapseMeasurement,
                "@RetryTimeLapse", scheduleItem.RetryTimeLapse, "@RetryTimeLapseMeasurement", scheduleItem.RetryTimeLapseMeasurement,
                "@RetainHistoryNum", scheduleItem.RetainHistoryNum, "@Enabled", scheduleItem.Enabled, "@FriendlyName", scheduleItem.FriendlyName);
            scheduleItem.ScheduleID = Convert.ToInt32(id);
            return scheduleItem.ScheduleID;
        }
    }

    /// <summary>The host's way to run one scheduled job once.</summary>
    public static class Scheduler
    {
        /// <summary>
        /// Runs the job of the Schedule row with this TypeFullName (a row is added, enabled, daily, when there is
        /// none) and returns its history item.
        /// </summary>
        public static ScheduleHistoryItem RunOnce(string typeFullName)
        {
            ScheduleItem item = Find(typeFullName);
            if (item == null)
            {
                item = new ScheduleItem { TypeFullName = typeFullName, FriendlyName = typeFullName, TimeLapse = 1, RetryTimeLapse = 1, RetainHistoryNum = 10, Enabled = true };
                SchedulingProvider.Instance().AddSchedule(item);
            }
            return Run(item);
        }

        internal static ScheduleItem Find(string typeFullName)
        {
            DataRow row = HostData.Row("SELECT * FROM {Schedule} WHERE TypeFullName = @TypeFullName", "@TypeFullName", typeFullName);
            if (row == null) return null;
            return new ScheduleItem
            {
                ScheduleID = HostData.Int(row, "ScheduleID"),
                TypeFullName = HostData.Str(row, "TypeFullName"),
                FriendlyName = HostData.Str(row, "FriendlyName"),
                TimeLapse = HostData.Int(row, "TimeLapse", 0),
                TimeLapseMeasurement = HostData.Str(row, "TimeLapseMeasurement"),
                RetryTimeLapse = HostData.Int(row, "RetryTimeLapse", 0),
                RetryTimeLapseMeasurement = HostData.Str(row, "RetryTimeLapseMeasurement"),
                RetainHistoryNum = HostData.Int(row, "RetainHistoryNum", 0),
                Enabled = HostData.Bool(row, "Enabled")
            };
        }

        /// <summary>Builds the job (its constructor takes the ScheduleHistoryItem), calls DoWork and stores the run.</summary>
        internal static ScheduleHistoryItem Run(ScheduleItem item)
        {
            var history = new ScheduleHistoryItem(item) { StartDate = DateTime.Now };
            history.ScheduleHistoryID = Convert.ToInt32(HostData.Scalar(
                "INSERT INTO {ScheduleHistory} (ScheduleID, StartDate, Server) VALUES (@ScheduleID, @StartDate, @Server); SELECT SCOPE_IDENTITY()",
                "@ScheduleID", item.ScheduleID, "@StartDate", history.StartDate, "@Server", Environment.MachineName));
            try
            {
                Type type = FindType(item.TypeFullName);
                if (type == null)
                {
                    throw new TypeLoadException("Scheduled job type not found: " + item.TypeFullName);
                }
                var client = (SchedulerClient)Activator.CreateInstance(type, history);
                client.ScheduleHistoryItem = history;
                client.DoWork();
            }
            catch (Exception ex)
            {
                Exception inner = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                history.Succeeded = false;
                history.AddLogNote("Exception: " + inner.Message);
                new EventLogController().AddLog("Scheduler Exception " + item.TypeFullName, inner.ToString(), EventLogController.EventLogType.SCHEDULER_EXCEPTION);
            }
            history.EndDate = DateTime.Now;
            HostData.Execute("UPDATE {ScheduleHistory} SET EndDate = @EndDate, Succeeded = @Succeeded, LogNotes = @LogNotes, NextStart = @NextStart WHERE ScheduleHistoryID = @ScheduleHistoryID",
                "@EndDate", history.EndDate, "@Succeeded", history.Succeeded, "@LogNotes", history.LogNotes,
                "@NextStart", NextStart(history), "@ScheduleHistoryID", history.ScheduleHistoryID);
            return history;
        }

        private static DateTime NextStart(ScheduleHistoryItem history)
        {
            int lapse = history.Succeeded ? history.TimeLapse : history.RetryTimeLapse;
            string unit = history.Succeeded ? history.TimeLapseMeasurement : history.RetryTimeLapseMeasurement;
            switch (unit)
            {
                case "s": return history.EndDate.AddSeconds(lapse);
                case "m": return history.EndDate.AddMinutes(lapse);
                case "h": return history.EndDate.AddHours(lapse);
                default: return history.EndDate.AddDays(lapse);
            }
        }

        private static Type FindType(string typeFullName)
        {
            if (string.IsNullOrEmpty(typeFullName)) return null;
            Type type = Type.GetType(typeFullName, false);
            if (type != null) return type;
            string[] parts = typeFullName.Split(new[] { ',' }, 2);
            string name = parts[0].Trim();
            if (parts.Length > 1)
            {
                try
                {
                    type = Assembly.Load(parts[1].Trim()).GetType(name, false);
                    if (type != null) return type;
                }
                catch (System.IO.IOException)
                {
                    // Not loadable by that name: look through the loaded assemblies.
                }
            }
            return AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(name, false))
                .FirstOrDefault(t => t != null);
        }
    }
}
