/*
 * Returns the process-wide SPEnvironment singleton, whose logger writes to both ULS and the event
 * log.
 */
using Microsoft.SharePoint.Administration;
using Microsoft.Office.Server.ServerRedirector;
using Microsoft.MSIT.NetworkFileStore.ErrorHandling;
using Microsoft.SharePoint;

namespace Microsoft.MSIT.NetworkFileStore.Global
{
    public static class EnvironmentFactory
    {
        public static IEnvironment GetEnvironment()
        {
            return SPEnvironment.Instance;
        }
    }
}
