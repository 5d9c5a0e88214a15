using System.Diagnostics;
using Microsoft.SharePoint;

namespace Microsoft.MSIT.Ratings
{
    public class AppEventLog: ILog
    {
        #region Public Methods

        /// <summary>
        /// Adds the supplied message to the application event log.
        /// </summary>
        /// <param name="source">Source of the log event. Often the current executing code.</param>
        /// <param name="msg">Message to add to event log.</param>
        public void Log(string source, EventLogEntryType entryType, string msg)
        {
            // Writing to the event log and setting a source needs rights the request account may
            // lack, so it runs under the elevated application pool identity.
            SPSecurity.RunWithElevatedPrivileges(
                delegate()
                {
                    using (EventLog appEventLog = new EventLog())
                    {
                        // If the source is not yet registered, writing may try to create it, which
                        // needs administrative rights.
                        appEventLog.Source = source;
        
                        appEventLog.WriteEntry(msg, entryType);
                    }
                }
            );

            return;
        }
        #endregion
    }
}
