/*
 * A contract for writing a message under a source name with an event-log entry type.
 */
using System.Diagnostics;

namespace Microsoft.MSIT.DownloadTracker.ErrorHandling
{
    public interface ILog
    {
        void Log(string source, EventLogEntryType entryType, string msg);
    }
}
