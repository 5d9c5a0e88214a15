using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.MSIT.NetworkFileStore.Global;

namespace Microsoft.MSIT.NetworkFileStore.ErrorHandling
{
    public class Logger
    {
        private List<ILog> logs = new List<ILog>();

        /// <summary>
        /// Register log to write to.
        /// </summary>
        public void AddLog(ILog log)
        {
            this.logs.Add(log);
        }

        /// <summary>
        /// The function logs the error.
        /// </summary>
        public void Write(EventLogEntryType eventType, string msg)
        {
            // Logs are called in registration order. An exception from one skips the rest and
            // reaches the caller. With no logs nothing is written.
            foreach (ILog log in logs)
            {
                log.Log(Constants.EVENT_LOG_SOURCE, eventType, msg);
            }         
        }
    }
}
