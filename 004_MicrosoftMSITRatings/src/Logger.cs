/*
 * Sends each message to every registered ILog, in the order the logs were added, under the fixed
 * source "SPP Ratings".
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace Microsoft.MSIT.Ratings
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
                log.Log("SPP Ratings", eventType, msg);
            }
        }
    }
}
