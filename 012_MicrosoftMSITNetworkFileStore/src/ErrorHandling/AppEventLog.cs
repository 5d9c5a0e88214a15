/*
 * Writes log entries to the Windows event log under the given source. It runs with elevated
 * privileges, since the current user may not be allowed to write there.
 */
using System.Diagnostics;
using Microsoft.SharePoint;

namespace Microsoft.MSIT.NetworkFileStore.ErrorHandling
{
    public class AppEventLog : ILog
    {
        #region ILog Members

        public void Log(string source, EventLogEntryType entryType, string msg)
        {
            // The EventLog is disposed after each single entry.
            SPSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    using (EventLog eventLog = new EventLog())
                    {
                        eventLog.Source = source;
                        eventLog.WriteEntry(msg, entryType);
                    }
                });
        }

        #endregion
    }
}
