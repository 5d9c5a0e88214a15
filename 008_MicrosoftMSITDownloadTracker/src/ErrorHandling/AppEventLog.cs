/*
 * Writes a message to the Windows event log under the given source. It runs inside
 * RunWithElevatedPrivileges, so the write uses the application pool identity rather than the
 * current user.
 */
using System.Diagnostics;
using Microsoft.MSIT.DownloadTracker.Global;
using Microsoft.SharePoint;

namespace Microsoft.MSIT.DownloadTracker.ErrorHandling
{
    public class AppEventLog : ILog
    {        
        #region ILog Members

        public void Log(string source, EventLogEntryType entryType, string msg)
        {            
            SPSecurity.RunWithElevatedPrivileges(delegate() 
            {
                using (EventLog log = new EventLog())
                {
                    log.Source = source;
                    log.WriteEntry(msg, entryType);
                }                    
            }
            );            
        }

        #endregion
    }
}
