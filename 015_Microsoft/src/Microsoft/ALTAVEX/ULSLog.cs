/*
 * Sink that folds source, entry type and message into one formatted string for PortalLog.
 */
using System.Diagnostics;
using Microsoft.Office.Server.Diagnostics;


namespace Microsoft.ALTAVEX
{
    public class ULSLog : ILog
    {
        #region ILog Members

        public void Log(string source, EventLogEntryType entryType, string msg)
        {
            // The entry type is passed only as a format argument, so it shows up as text inside
            // the line.
            PortalLog.LogString("Source: {0}.  {1}.  {2}", source, entryType, msg);
        }

        #endregion
    }
}
