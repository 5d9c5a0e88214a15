/*
 * Contract for a log sink that receives a source name, entry type and message.
 */
using System.Diagnostics;

namespace Microsoft.ALTAVEX
{
    public interface ILog
    {
        void Log(string source, EventLogEntryType entryType, string msg);
    }
}
