namespace LanraVex.Logging
{
    /// <summary>
    /// Kinds and levels of log messages; callers pass them to DataAcess.LogMessage as numbers.
    /// </summary>
    public class LanraVexLogController
    {
        public enum LogType
        {
            INFO,
            WARNING,
            ERROR
        }

        public enum LogLevel
        {
            LOW,
            MEDIUM,
            HIGH
        }
    }
}
