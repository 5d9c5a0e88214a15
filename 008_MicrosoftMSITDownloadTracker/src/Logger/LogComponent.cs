/*
 * Records one download of a list item, unless its file is checked out other than to a local copy.
 * Under elevated privileges, it registers the download with DownloadItems using the user, list ID,
 * item ID, item URL, site URL and the "mode" query value. It then writes the returned totals into
 * the item's count fields. If the list no longer has the Total Downloads field, the list is
 * instead dropped from both the cache and the tracker list.
 */
using System.Data.Linq;
using Microsoft.SharePoint;
using Microsoft.MSIT.DownloadTracker.DataAccess;
using Microsoft.MSIT.DownloadTracker.Global;
using System.Web;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.MSIT.DownloadTracker.Logger
{
    public class LogComponent
    {
        public static void LogDownload(SPSite site, SPListItem listItem, string userId, string transferMode)
        {
            #region Clients accesses the document
            //otherwise, that means the client has requested the document and it will not track the document that has been checked out
            if (listItem.File == null || listItem.File.CheckOutStatus == SPFile.SPCheckOutStatus.None || listItem.File.CheckOutStatus == SPFile.SPCheckOutStatus.CheckedOutToLocal)
            {
                // The delegate runs with the application pool identity, and the site and web
                // opened inside it are disposed before it returns.
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    string mode = string.Empty;

                    if (HttpContext.Current.Request.QueryString["mode"] != null)
                        mode = HttpContext.Current.Request.QueryString["mode"].ToString();

                    var downloadItem = DownloadItems.RegisterItem(userId, listItem.ParentList.ID, listItem.ID, listItem.Url,
                        site.Url, mode);

                    SPSite elevatedSite = null;
                    SPWeb elevatedWeb = null;

                    try
                    {
                        // Opening a new SPSite with the system account token lets the item update
                        // succeed regardless of the requesting user's rights.
                        elevatedSite = new SPSite(listItem.ParentList.ParentWeb.Url, site.SystemAccount.UserToken);
                        elevatedWeb = elevatedSite.AllWebs[listItem.ParentList.ParentWeb.ID];
                        elevatedWeb.AllowUnsafeUpdates = true;

                        //It's done because we can't access to the file or list item in an elevated web
                        //A file object sotored in other object is a read only object
                        listItem = elevatedWeb.GetListItem(listItem.ParentList.ParentWeb.Url + "/" + listItem.Url);
                        if (listItem.ParentList.Fields.ContainsField("Total Downloads"))
                        {
                            listItem["Total Downloads"] = downloadItem.TotalDownloads;
                            listItem["Total Unique Downloads"] = downloadItem.UniqueDownloads;
                            // SystemUpdate saves the counts without changing the item's Modified
                            // or Editor values.
                            listItem.SystemUpdate();
                        }
                        else
                        {
                            Cache.RemoveCacheEntryList(elevatedSite, listItem.ParentList);
                            Cache.RemoveMOSSEntryList(elevatedSite, listItem.ParentList);
                        }                        
                    }
                    finally
                    {
                        // The flag is reset before disposal so that it is always cleared, even
                        // when the update throws.
                        if (elevatedWeb != null)
                            elevatedWeb.AllowUnsafeUpdates = false;

                        GlobalFunctions.DisposeWeb(elevatedWeb);
                        GlobalFunctions.DisposeSite(elevatedSite);
                    }
                });
            }
            #endregion
        }
    }
}
