/*
 * Treats every URL segment except the last as the list's folder URL. If that URL, without its
 * trailing slash, is tracked for the context site, the file is fetched by path and its item is
 * returned when the file exists. For example, the segments "/", "Docs/" and "a.pdf" check "/Docs"
 * and fetch "/Docs/a.pdf". A file inside a subfolder yields a folder URL that is not a list root,
 * so it does not match.
 */
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.MSIT.DownloadTracker.TrackingFilter.Filters;
using Microsoft.MSIT.DownloadTracker.Global;
using System.Web;

namespace Microsoft.MSIT.DownloadTracker.TrackingFilter.Filters
{
    class DocumentOrPictureLibrary : IFilter
    {
        public SPListItem GetListItem()
        {
            int max = HttpContext.Current.Request.Url.Segments.Length;

            string[] segments = HttpContext.Current.Request.Url.Segments;

            string list = null;

            // The loop runs through max - 2, leaving out only the file name segment.
            for (int i = 0; i <= max - 2; i++)
            {
                list += segments[i];
            }

            if (list != null)
            {
                //Quitting the last '/' character
                if (GlobalFunctions.ExistsInTheDownloadTrackerEnabledLists(
                    list.Remove(list.Length - 1),
                    SPContext.Current.Site.ID))
                {
                    string fileUrl = list + segments[max - 1];

                    //This works for NFS modification when SPList.Url is empty
                    SPFile file = SPContext.Current.Web.GetFile(fileUrl);

                    if (file.Exists)
                    {
                        return file.Item;
                    }
                }
            }
            return null;
        }
    }
}
