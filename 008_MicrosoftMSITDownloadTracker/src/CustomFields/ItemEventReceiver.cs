/*
 * Acts before a delete, only when the event carries no list item. It removes the list's row from
 * the download tracking list and its cache entry. Errors are logged and do not stop the delete.
 */
using System;
using System.Diagnostics;
using Microsoft.MSIT.DownloadTracker.Global;
using Microsoft.SharePoint;

namespace Microsoft.MSIT.DownloadTracker.CustomFields
{
    class ItemEventReceiver : SPItemEventReceiver
    {
        public override void ItemDeleting(SPItemEventProperties properties)
        {            
            try
            {
                SPListItem item = properties.ListItem;
                // Deletes that carry a list item skip this block and go straight to the base call.
                if(item == null)                
                {                                        
                    // The site and web are opened from the event's ids and disposed by the using
                    // blocks.
                    using(SPSite site = new SPSite(properties.SiteId))                    
                    using(SPWeb web = site.OpenWeb(properties.RelativeWebUrl))
                    {                        
                        //Remove from the tracking list
                        GlobalFunctions.DeleteEntryDownloadTrackerList(site, web.ID.ToString() + "@" + properties.ListId.ToString());

                        //Remove the list's cache entry
                        Cache.RemoveCacheEntryList(site, web.Lists[properties.ListId]);
                    }                    
                }                
            }
            catch (Exception ex)
            {
                EnvironmentFactory.GetEnvironment().ErrorLogger.Write(EventLogEntryType.Error, ex.ToString());
            }
            
            base.ItemDeleting(properties);
        }
    }
}
