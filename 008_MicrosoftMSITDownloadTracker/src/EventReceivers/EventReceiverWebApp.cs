using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Security.Permissions;
using Microsoft.MSIT.DownloadTracker.EventReceivers;
using Microsoft.MSIT.DownloadTracker.Global;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;

namespace Microsoft.MSIT.DownloadTracker.EventReceivers
{
    /// <summary>
    /// SPWebEventReceiver
    /// </summary>
    public class EventReceiverWebApp : SPWebEventReceiver
    {
        /// <summary>
        /// "WebMoved" event receiver
        /// </summary>
        /// <param name="SPWebEventProperties">Properties for the SPWeb object.</param>
        public override void WebMoved(SPWebEventProperties SPWebEventProperties)
        {
            try
            {
                // web url prior to move
                string oldWebUrl = SPWebEventProperties.ServerRelativeUrl;

                // new web url
                string newWebUrl = SPWebEventProperties.NewServerRelativeUrl;

                // Gets the tracking entries for the site collection so every entry under the old
                // URL can be rewritten.
                var webSite = SPWebEventProperties.Web.Site;

                //---MAINTAIN CACHE and MOSS Tracking List---
                // get list from Cached CSTrackingList
                List<string> cacheTrackingList = Cache.GetCacheTrackingList(webSite);

                // Work on a copy of the tracking list
                List<string> trackingListCopy = new List<string>();
                // A copy is enumerated because the update call below may change the cached list
                // during the loop.
                foreach (string item in cacheTrackingList)
                {
                    trackingListCopy.Add(item);
                }

                string updatedWebUrl = null;
                foreach (string item in trackingListCopy)
                {
                    // if the item is under the web's url
                    if (item.StartsWith(oldWebUrl + "/", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // move tracking to the new page
                        updatedWebUrl = newWebUrl + item.Substring(oldWebUrl.Length);

                        // write to log
                        GlobalFunctions.WriteToLog("\"WebMoved\" event receiver calling UpdateCacheAndMOSSTrackingList: oldWebUrl=" + oldWebUrl + ", newWebUrl=" + newWebUrl, EventLogEntryType.Information);

                        // update cache and MOSSTrackingList
                        Cache.UpdateCacheAndMOSSTrackingList(webSite, item, updatedWebUrl);
                    }
                }
            }
            catch (Exception ex)
            {
                try
                {
                    EnvironmentFactory.GetEnvironment().ErrorLogger.Write(EventLogEntryType.Error, ex.ToString());
                }
                catch
                {
                }

                // Rethrowing lets the move report failure after the error has been logged.
                throw ex;
            }
        }
    }
}
