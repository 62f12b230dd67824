// Stand-in for DotNetNuke (DNN host): ILog and LoggerSource, the host's diagnostic logger (here written to
// System.Diagnostics.Trace), for the module's scheduled tasks.
using System;
using System.Diagnostics;

namespace DotNetNuke.Instrumentation
{
    public interface ILog
    {
        void Debug(object message);
        void Info(object message);
        void Warn(object message);
        void Error(object message);
        void Error(object message, Exception exception);
    }

    public interface ILoggerSource
    {
        ILog GetLogger(Type type);
        ILog GetLogger(string name);
    }

    public class LoggerSource
    {
        private static readonly ILoggerSource _instance = new TraceLoggerSource();

        public static ILoggerSource Instance
        {
            get { return _instance; }
        }

        private sealed class TraceLoggerSource : ILoggerSource
        {
            public ILog GetLogger(Type type)
            {
                return new TraceLog(type == null ? "DotNetNuke" : type.FullName);
            }

            public ILog GetLogger(string name)
            {
                return new TraceLog(name);
            }
        }

        private sealed class TraceLog : ILog
        {
            private readonly string _name;

            public TraceLog(string name)
            {
                _name = name;
            }

            private void Write(string level, object message, Exception exception)
            {
                Trace.WriteLine(DateTime.Now.ToString("s") + " [" + level + "] " + _name + " - " + message + (exception == null ? string.Empty : Environment.NewLine + exception));
            }

            public void Debug(object message) { Write("DEBUG", message, null); }
            public void Info(object message) { Write("INFO", message, null); }
            public void Warn(object message) { Write("WARN", message, null); }
            public void Error(object message) { Write("ERROR", message, null); }
            public void Error(object message, Exception exception) { Write("ERROR", message, exception); }
        }
    }
}
