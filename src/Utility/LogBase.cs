using System.Diagnostics;
using NLog;

namespace CALNELIA.Utility
{
    /// <summary>Base of classes (jobs) that log through NLog under their own type name.</summary>
    public abstract class LogBase
    {
        protected LogBase()
        {
            Log = LogManager.GetLogger(GetType().FullName);
        }

        protected Logger Log { get; }
    }

    /// <summary>Writes a run of log lines that share one group id, with the elapsed time at the end.</summary>
    public class LogByGroup
    {
        private readonly Logger _logger;
        private readonly string _group;
        private readonly Stopwatch _watch = new Stopwatch();

        public LogByGroup(Logger logger, string group)
        {
            _logger = logger;
            _group = group;
        }

        public LogByGroup Start()
        {
            _watch.Restart();
            Log("Start");
            return this;
        }

        public void Log(string message, LogLevel level = null)
        {
            _logger.Log(level ?? LogLevel.Info, $"[{_group}] {message}");
        }

        public void End()
        {
            _watch.Stop();
            Log($"End, {_watch.ElapsedMilliseconds} ms");
        }
    }
}
