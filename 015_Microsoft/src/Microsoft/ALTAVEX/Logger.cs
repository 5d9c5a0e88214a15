/*
 * Fans each message out to every sink registered through AddLog, stamping it with the source given
 * at construction; CreateDefaultLogger builds one with a single ULSLog sink.
 */
using System.Diagnostics;
using System.Collections.Generic;

namespace Microsoft.ALTAVEX
{
    public class Logger
    {
        string source = null;

        public Logger(string source)
        {
            this.source = source;
        }

        public void AddLog(ILog log)
        {
            logs.Add(log);
        }

        List<ILog> logs = new List<ILog>();

        /// <summary>
        /// With no sinks nothing is written, and a sink added twice receives each message twice.
        /// </summary>
        public void Write(EventLogEntryType eventType, string msg)
        {
            foreach (ILog log in this.logs)
            {
                log.Log(source, eventType, msg);
            }
        }

        public static Logger CreateDefaultLogger(string source)
        {
            Logger logger = new Logger(source);

            ULSLog ulsLog = new ULSLog();
            logger.AddLog(ulsLog);

            return logger;
        }
    }
}
