/*
 * Writes log entries to the ULS trace log through PortalLog, as one formatted string holding the
 * source, entry type and message.
 */
using Microsoft.Office.Server.Diagnostics;

namespace Microsoft.MSIT.NetworkFileStore.ErrorHandling
{
    public class ULSLog : ILog
    {
        #region ILog Members

        public void Log(string source, System.Diagnostics.EventLogEntryType entryType, string msg)
        {
            PortalLog.LogString("Source: {0}.  {1}.  {2}", new object[] {source, entryType, msg});
        }

        #endregion
    }
}
