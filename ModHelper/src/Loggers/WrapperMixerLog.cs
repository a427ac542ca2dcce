/*
 * Fans each log call out to a fixed list of loggers in the order they were supplied, so one
 * ILogger can feed several outputs. The list is copied once at construction. An exception from one
 * logger is not caught, so it ends the call before the later loggers run.
 */
using System.Collections.Generic;
using System.Linq;
using ModHelper.Interfaces;

namespace ModHelper.Loggers
{
    public class WrapperMixerLog : ILogger
    {
        private readonly ILogger[] loggers;

        public WrapperMixerLog(IEnumerable<ILogger> loggers)
        {
            // The copy means later changes to the source collection have no effect; a null
            // sequence throws here.
            this.loggers = loggers.ToArray();
        }
        
        public virtual void Log(object obj)
        {
            foreach (var logger in loggers)
            {
                logger.Log(obj);
            }
        }

        public virtual void LogDebug(object obj)
        {
            foreach (var logger in loggers)
            {
                logger.LogDebug(obj);
            }
        }

        public virtual void LogInfo(object obj)
        {
            foreach (var logger in loggers)
            {
                logger.LogInfo(obj);
            }
        }

        public virtual void LogWarn(object obj)
        {
            foreach (var logger in loggers)
            {
                logger.LogWarn(obj);
            }
        }

        public virtual void LogError(object obj)
        {
            foreach (var logger in loggers)
            {
                logger.LogError(obj);
            }
        }

        public virtual void LogWarning(object obj) => LogWarn(obj);

        /// <summary>
        /// Passes a null error callback through ClearLog to every logger.
        /// </summary>
        public virtual void LogClear() => ClearLog(null);

        public virtual void ClearLog(System.Action<string> onError)
        {
            foreach (var logger in loggers)
            {
                logger.ClearLog(onError);
            }
        }

        public virtual void ClearLogBySize(int fileSizeInBytes, System.Action<string> onError)
        {
            foreach (var logger in loggers)
            {
                logger.ClearLogBySize(fileSizeInBytes, onError);
            }
        }
    }
}
