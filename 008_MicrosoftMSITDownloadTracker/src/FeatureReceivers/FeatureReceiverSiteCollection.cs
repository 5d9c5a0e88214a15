/*
 * Installs and removes download tracking for one site collection. Activation creates the tracker
 * list and adds the web-moved event receiver starting at the root web. When a context exists, it
 * also refreshes the cached enabled flag and seeds an empty URL list for the site. Deactivation
 * reverses these steps in order: it removes the receiver from every web, then deletes the tracking
 * columns from each list named in the tracker list, then deletes the tracker list and clears the
 * cached entries. The cache steps run only when SPContext.Current is present.
 */
using System;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using Microsoft.MSIT.DownloadTracker.Global;
using System.Collections.Generic;

namespace Microsoft.MSIT.DownloadTracker.FeatureReceivers
{
    class FeatureReceiverSiteCollection : SPFeatureReceiver
    {
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            SPSite site = properties.Feature.Parent as SPSite;

            #region Creating DownloadTracker list for site collection
            GlobalFunctions.CreateDownloadTrackerList(site);
            #endregion

            #region Event receiver Process for each web
            // AddWebMovedEventReceiver recurses into the sub-webs, so the root web reaches every web once.
            GlobalFunctions.AddWebMovedEventReceiver(site.RootWeb);
            #endregion

            #region Updating Cache of assets
            if (SPContext.Current != null)
            {
                //It's done because this is the first time creating the Catalog (list downloadTracker)
                Cache.IsDownloadTrackerEnabledOnSiteCollection(SPContext.Current.Site, true);

                // Seeding an empty list means GetCacheTrackingList finds the key and returns it
                // without rebuilding from the tracker list.
                if (!Cache.DownloadTrackerEnabedListsDictionary.ContainsKey(site.ID.ToString()))
                    Cache.DownloadTrackerEnabedListsDictionary[site.ID.ToString()] = new List<string>();
            }
            #endregion
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            SPSite site = properties.Feature.Parent as SPSite;

            #region Removing Event Receivers
            // Each web from AllWebs is disposed in the finally block, even when removing its
            // receiver throws.
            foreach (SPWeb web in site.AllWebs)
            {
                try
                {
                    GlobalFunctions.RemoveWebMovedEventReceiver(web);
                }
                finally
                {
                    GlobalFunctions.DisposeWeb(web);
                }
            }
            #endregion

            #region Removing Tracking Columns
            // This runs before the tracker list is deleted, while its entries can still be read.
            RemoveDownloadTrackerColumns(site);
            #endregion

            #region Deleting my DownloadTracker Tracking List
            SPWeb rootWeb = null;

            try
            {
                rootWeb = site.RootWeb;

                //It has to be done this way because at this point, site.Lists is not accessible anymore
                rootWeb.Lists["Download Tracker Lists Enabled"].Delete();
            }
            finally
            {
                GlobalFunctions.DisposeWeb(rootWeb);
            }
            #endregion

            #region Updating Cache of assets
            //It's done by "if" because when the solution is uninstalling, there is not SPContext.Current
            if (SPContext.Current != null)
            {
                // The dictionary property has a public setter, so it may have been set to null.
                if (Cache.DownloadTrackerEnabedListsDictionary != null)
                {
                    if (Cache.DownloadTrackerEnabedListsDictionary.ContainsKey(site.ID.ToString()))
                        Cache.DownloadTrackerEnabedListsDictionary.Remove(site.ID.ToString());
                }

                // Reset true forces a fresh lookup, so the cached flag for the context site
                // reflects the deleted list.
                Cache.IsDownloadTrackerEnabledOnSiteCollection(SPContext.Current.Site, true);
            }
            #endregion
        }

        /// <summary>
        /// Each entry reads "webId@listId". Sorting puts entries that share a web ID next to each
        /// other, so each web is opened once. For example, the entries A@1, A@2 and B@3 open A,
        /// clean lists 1 and 2, dispose A, and then open B.
        /// </summary>
        private static void RemoveDownloadTrackerColumns(SPSite site)
        {
            List<string> webIdlistIds = GlobalFunctions.GetDownloadTrackerListWebIdsListIds(site);

            if (webIdlistIds.Count > 0)
            {
                #region Sorting DownloadTrackerConfiguration list
                webIdlistIds.Sort();
                #endregion

                #region Deleting Columns
                string listWebId = null;
                string listId = null;
                // The first entry's web is opened before the loop, so the comparison at the top of
                // the loop only switches web when the ID changes.
                string lastListWebId = webIdlistIds[0].Split('@')[0];
                int entryIndex = 0;
                SPWeb web = null;

                try
                {
                    web = site.AllWebs[new Guid(lastListWebId)];
                    SPList list;

                    foreach (string listWebIdlistId in webIdlistIds)
                    {
                        // entryIndex advances with the foreach loop, so webIdlistIds[entryIndex]
                        // is the same entry as listWebIdlistId.
                        listWebId = webIdlistIds[entryIndex].Split('@')[0];
                        listId = webIdlistIds[entryIndex].Split('@')[1];

                        #region Optimizing SPWeb call
                        if (lastListWebId != listWebId)
                        {
                            GlobalFunctions.DisposeWeb(web);
                            lastListWebId = listWebId;
                            web = site.AllWebs[new Guid(lastListWebId)];
                        }
                        #endregion

                        // A list that cannot be found or updated is skipped, so the remaining
                        // lists are still cleaned.
                        try
                        {
                            list = web.Lists[new Guid(listId)];
                            GlobalFunctions.DeleteDownloadTrackerColumns(list);
                        }
                        catch { }

                        entryIndex++;
                    }
                }
                finally
                {
                    // Disposes whichever web was open last, including after an exception.
                    GlobalFunctions.DisposeWeb(web);
                }
                #endregion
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
