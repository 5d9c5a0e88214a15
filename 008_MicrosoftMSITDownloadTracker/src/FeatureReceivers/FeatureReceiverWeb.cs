/*
 * On web feature activation or deactivation, adds or removes the WebMoved event receiver on that
 * web, but only when the cache check reports download tracking enabled for the web's site
 * collection. Both handlers pass the parent web to DisposeWeb in their finally blocks.
 */
using System.Security.Permissions;
using System.Web;
using Microsoft.MSIT.DownloadTracker.Configuration;
using Microsoft.MSIT.DownloadTracker.Global;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;
using System.Diagnostics;

namespace Microsoft.MSIT.DownloadTracker.FeatureReceivers
{
    class FeatureReceiverWeb : SPFeatureReceiver
    {
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            SPWeb web = null;
            try
            {
                // The parent is cast to SPWeb. For a non-web scope this gives null, and web.Site
                // then throws NullReferenceException.
                web = properties.Feature.Parent as SPWeb;
                bool isEnabled = Cache.IsSiteCollectionDownloadTrackerEnabled(web.Site, web);

                if (isEnabled)
                {
                    GlobalFunctions.WriteToLog("FeatureReceiverWeb.FeatureActivated adding WebMoved event receiver.", EventLogEntryType.Information);
                    GlobalFunctions.AddWebMovedEventReceiver(web);
                }
            }
            finally
            {
                GlobalFunctions.DisposeWeb(web);
            }
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            SPWeb web = null;
            try
            {
                web = properties.Feature.Parent as SPWeb;
                // Removal depends on the same enabled check. A receiver added while tracking was
                // enabled stays in place if tracking has been disabled since.
                if (Cache.IsSiteCollectionDownloadTrackerEnabled(web.Site, web))
                {
                    GlobalFunctions.RemoveWebMovedEventReceiver(web);
                }
            }
            finally
            {
                GlobalFunctions.DisposeWeb(web);
            }
        }

        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
        }

        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
        }
    }
}
