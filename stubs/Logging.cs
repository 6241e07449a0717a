// Stand-in for Enterprise Library's Logging block (Microsoft.Practices.EnterpriseLibrary.Logging):
// only the members HcUtility calls. Each entry goes to the System.Diagnostics TraceSource named
// after each of its categories; the caller's App.config decides where each source writes.
using System.Collections.Generic;
using System.Diagnostics;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    public class LogEntry
    {
        private readonly ICollection<string> categories = new List<string>();

        public int EventId { get; set; }
        public string Message { get; set; }
        public ICollection<string> Categories { get { return categories; } }
        public TraceEventType Severity { get; set; } = TraceEventType.Information;
        public int Priority { get; set; }
    }

    public static class Logger
    {
        private static readonly Dictionary<string, TraceSource> sources = new Dictionary<string, TraceSource>();

        public static void Write(LogEntry log)
        {
            lock (sources)
            {
                foreach (string category in log.Categories)
                {
                    TraceSource source;
                    if (!sources.TryGetValue(category, out source))
                    {
                        source = new TraceSource(category);
                        sources.Add(category, source);
                    }
                    source.TraceEvent(log.Severity, log.EventId, "Priority {0}: {1}", log.Priority, log.Message);
                    source.Flush();
                }
            }
        }
    }
}
