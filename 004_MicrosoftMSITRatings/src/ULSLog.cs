/*
 * Implements ILog by formatting source, entry type and message into one string for
 * PortalLog.LogString.
 */
using System.Diagnostics;
using Microsoft.Office.Server.Diagnostics;

namespace Microsoft.MSIT.Ratings
{
    public class ULSLog: ILog
    {
        public void Log(string source, EventLogEntryType entryType, string msg)
        {
            PortalLog.LogString("Source: {0}.  {1}.  {2}", source, entryType, msg);
        }
    }
}
