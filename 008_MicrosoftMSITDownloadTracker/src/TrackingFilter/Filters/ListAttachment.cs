/*
 * Matches attachment URLs of the form list/Attachments/id/file. For
 * "/Lists/Tasks/Attachments/5/a.doc", there are six segments, and segment 3 is "Attachments/". The
 * prefix "/Lists/Tasks/" is checked as "/Lists/Tasks", and the item is loaded from
 * "/Lists/Tasks/5_.000", the ID segment with its slash replaced.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.MSIT.DownloadTracker.Global;
using System.Web;

namespace Microsoft.MSIT.DownloadTracker.TrackingFilter.Filters
{
    class ListAttachment : IFilter
    {
        public SPListItem GetListItem()
        {
            int max = HttpContext.Current.Request.Url.Segments.Length;

            // Requiring max - 3 > 0 ensures at least one segment comes before "Attachments/". The
            // segment is URL-decoded before the case-insensitive comparison.
            if (max - 3 > 0
                && string.Equals(
                HttpUtility.UrlDecode(
                HttpContext.Current.Request.Url.Segments[max - 3])
                , "Attachments/",
                StringComparison.InvariantCultureIgnoreCase))
            {
                string listAttachmentUrl = null;

                for (int i = 0; i < max - 3; i++)
                {
                    listAttachmentUrl += HttpContext.Current.Request.Url.Segments[i];
                }

                //Existing List Attachment                
                if (GlobalFunctions.ExistsInTheDownloadTrackerEnabledLists(listAttachmentUrl.Remove(listAttachmentUrl.Length - 1), SPContext.Current.Site.ID))
                {
                    //Getting SPListItem                    
                    return SPContext.Current.Web.GetListItem(listAttachmentUrl
                              + HttpContext.Current.Request.Url.Segments[max - 2].Replace("/", "_.000"));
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
