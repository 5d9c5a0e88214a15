using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.MSIT.DownloadTracker.Global;
using System.Web;

namespace Microsoft.MSIT.DownloadTracker.TrackingFilter.Filters
{
    class PageOrListItem : IFilter
    {
        /// <summary>
        /// Handles pages and list items resolved by SharePoint's own context. Lists with
        /// attachments enabled are left to ListAttachment.
        /// </summary>
        public SPListItem GetListItem()
        {
            SPListItem clientSolicitedListItem = null;

            if (SPContext.Current != null && SPContext.Current.ListItem != null)
            {
                //AbsolutePath can't be used because when http://website:WrongPort/List/file.ext
                //Having a wrong port causes that SPContext.Current becomes null
                clientSolicitedListItem = SPContext.Current.ListItem;
                //URL Exclusion
                if (clientSolicitedListItem != null
                    //Enabled List
                    && GlobalFunctions.ExistsInTheDownloadTrackerEnabledLists(clientSolicitedListItem.ParentList.RootFolder.ServerRelativeUrl, SPContext.Current.Site.ID)
                    //Only List Items outside the list attachments
                    && !clientSolicitedListItem.ParentList.EnableAttachments
                    && !GlobalFunctions.Exclude(HttpContext.Current.Request.Url))
                {
                    return clientSolicitedListItem;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
    }
}
