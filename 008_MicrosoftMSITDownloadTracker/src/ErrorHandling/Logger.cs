/*
 * Sends one message to every registered ILog in the order they were added, tagged with the shared
 * event log source. With no logs added, Write does nothing.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.MSIT.DownloadTracker.Global;

namespace Microsoft.MSIT.DownloadTracker.ErrorHandling
{
    public class Logger
    {
        private List<ILog> logs = new List<ILog>();

        public void AddLog(ILog log)
        {
            logs.Add(log);
        }

        public void Write(EventLogEntryType eventType, string msg)
        {
            foreach (ILog log in logs)
            {
                log.Log(GlobalConstants.EVENT_LOG_SOURCE, eventType, msg);
            }
        }
    }
}
