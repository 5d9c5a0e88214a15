/*
 * Handles requests under the network file store upload path, whose URLs take the form
 * UploadFolder/webId/listId/itemId/file. The segments before the last two form the tracked URL,
 * and the site comes from the siteId query value or the context. The item is loaded through a site
 * opened with the system account. A malformed GUID or ID throws, and FilterFactory catches and
 * logs it per filter.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.MSIT.DownloadTracker.Global;
using System.Web;
using System.Xml.XPath;
using System.Web.Hosting;
using System.Data.Linq;
using Microsoft.MSIT.DownloadTracker.DataAccess;
using Microsoft.MSIT.DownloadTracker.Logger;
using System.Xml.Linq;

namespace Microsoft.MSIT.DownloadTracker.TrackingFilter.Filters
{
    class NetworkFileStore : IFilter
    {
        public SPListItem GetListItem()
        {
            if (HttpContext.Current.Request.Url.AbsolutePath.StartsWith(
                GlobalConstants.NFS_UPLOAD_URL_PATH,
                StringComparison.InvariantCultureIgnoreCase))
            {
                #region Checking if NetworkFileStore is Enabled for the list
                string[] segments = HttpContext.Current.Request.Url.Segments;
                int max = segments.Length;
                string filePath = null;
                int i = 0;

                // For "/_layouts/NetworkFileStore/UploadFolder/W/L/7/f.doc", there are 8 segments.
                // The loop stops with i at 6, building ".../UploadFolder/W/L/", which is trimmed
                // to match the URL stored by AddToCacheTrackingList.
                for (; i < max - 2; i++)
                {
                    filePath += segments[i];
                }

                //Quitting the last / character
                filePath = filePath.Remove(filePath.Length - 1);

                Guid siteId = Guid.Empty;

                if (HttpContext.Current.Request.QueryString["siteId"] != null)
                {
                    siteId = new Guid(HttpContext.Current.Request.QueryString["siteId"].ToString());
                }
                else
                {
                    siteId = SPContext.Current.Site.ID;
                }

                if (GlobalFunctions.ExistsInTheDownloadTrackerEnabledLists(filePath, siteId))
                {
                    #region Getting the tracked file information
                    // With i at 6 in that example, segment 5 gives list ID L, segment 4 gives web
                    // ID W, and segment 6 gives item ID 7.
                    string listId = segments[i - 1].Remove(segments[i - 1].Length - 1);
                    string listWebId = segments[i - 2].Remove(segments[i - 2].Length - 1);
                    int fileId = int.Parse(segments[i].Remove(segments[i].Length - 1));
                    #endregion

                    #region Getting SPListItem            
                    SPWeb web = null;
                    SPSite elevatedSite = null;

                    try
                    {
                        // The system account token lets the item be read even when the requesting
                        // user cannot open the list directly.
                        elevatedSite = new SPSite(siteId, SPContext.Current.Site.SystemAccount.UserToken);
                        web = elevatedSite.AllWebs[new Guid(listWebId)];

                        return web.Lists[new Guid(listId)].GetItemById(fileId);
                    }
                    finally
                    {
                        GlobalFunctions.DisposeWeb(web);
                        GlobalFunctions.DisposeSite(elevatedSite);
                    }
                    #endregion
                }
                #endregion
            }
            return null;
        }
    }
}
