/*
 * Writes the source, entry type and message as one formatted line to the SharePoint diagnostics
 * log through PortalLog.
 */
using System.Diagnostics;
using Microsoft.SharePoint.Administration;
using Microsoft.Office.Server.Diagnostics;

namespace Microsoft.MSIT.DownloadTracker.ErrorHandling
{
    public class ULSLog : ILog
    {
        #region ILog Members

        public void Log(string source, EventLogEntryType entryType, string msg)
        {
            PortalLog.LogString("Source: {0}.  {1}.  {2}", source, entryType, msg);
        }

        #endregion
    }
}
