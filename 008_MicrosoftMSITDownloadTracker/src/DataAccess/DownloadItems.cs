/*
 * Records a download through the data context's RegisterDownload call, using the environment's
 * connection string, and returns the first row it yields.
 */
using System;
using System.Linq;
using System.Data.Linq.Mapping;
using Microsoft.MSIT.DownloadTracker.Global;

namespace Microsoft.MSIT.DownloadTracker.DataAccess
{
    public static class DownloadItems
    {
        public static DownloadItem RegisterItem(string userId, Guid listId, int itemId, string itemUrl, string siteUrl, string transferMode)
        {
            DownloadItem item = null;
            using (DownloadItemsDataContext dc = new DownloadItemsDataContext(EnvironmentFactory.GetEnvironment().ConnectionString))
            {
                var results = dc.RegisterDownload(userId, itemUrl, siteUrl, listId, itemId, transferMode).ToList();
                // Throws ArgumentOutOfRangeException if RegisterDownload returns no rows.
                item = results[0];
            }
            return item;
        }
    }
}
