/*
 * Static helpers that write one log entry per call, with event id 100, the given message, a single
 * category and a priority.
 */
using System.Diagnostics;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace HcUtility.Logging
{
    public class LoggingUtil
    {
        /// <summary>
        /// 写日志
        /// </summary>
        /// <param name="message"></param>
        /// <param name="category"></param>
        /// <param name="priority"></param>
        /// <param name="traceeventtype"></param>
        public static void Write(string message, string category, int priority, TraceEventType traceeventtype)
        {
            // The Categories initializer adds the one category to the entry's existing collection
            // rather than replacing it.
            Logger.Write(new LogEntry()
            {
                EventId = 100,
                Message = message,
                Categories = { category },
                Severity = traceeventtype,
                Priority = priority
            });
        }

        /// <summary>
        /// 写日志
        /// </summary>
        /// <param name="message"></param>
        /// <param name="category"></param>
        /// <param name="priority"></param>
        public static void Write(string message, string category, int priority)
        {
            // Same entry without a severity, so LogEntry's default severity applies. ModelObjectDB
            // logs through this overload.
            Logger.Write(new LogEntry()
            {
                EventId = 100,
                Message = message,
                Categories = { category },
                Priority = priority
            });
        }
    }
}
