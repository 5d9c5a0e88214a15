/*
 * Declares a sink that records a message with a source and an event-log severity.
 */
namespace Microsoft.MSIT.NetworkFileStore.ErrorHandling
{
    public interface ILog
    {
        void Log(string source, System.Diagnostics.EventLogEntryType entryType, string msg);
    }
}
