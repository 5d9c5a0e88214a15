/*
 * Per-process static caches keyed by the site collection ID string. One cache holds whether the
 * tracker list exists, and the other holds the URLs of tracked lists. The Add, Remove and Update
 * methods change the cached URLs, the tracker list through GlobalFunctions, or both. Writes to the
 * dictionaries take _cacheLock.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;

namespace Microsoft.MSIT.DownloadTracker.Global
{
    public class Cache
    {
        /// <summary>
        /// Holds, per site ID, the tracked list URLs. GetCacheTrackingList builds an entry the
        /// first time it is asked and returns the stored List itself, so changes made by callers
        /// change the cache.
        /// </summary>
        private static Dictionary<string, List<string>> _downloadTrackerEnabedListsDictionary = new Dictionary<string, List<string>>();
        private static Dictionary<string, string> _dummyLock = new Dictionary<string, string>();
        /// <summary>
        /// Holds, per site ID, whether the tracker list existed when last checked.
        /// </summary>
        private static Dictionary<string, bool> _isDownloadTrackerEnabledOnSite = new Dictionary<string, bool>();
        // Requests run on several threads at once; the dictionaries above are written under this lock.
        private static readonly object _cacheLock = new object();

        /// <summary>
        /// A cache hit is read without the lock. A miss, or reset true, queries the root web and
        /// stores the result. For example, the first call for a site queries SharePoint, and later
        /// calls with reset false return the stored value.
        /// </summary>
        public static bool IsDownloadTrackerEnabledOnSiteCollection(SPSite site, bool reset)
        {
            if (_isDownloadTrackerEnabledOnSite.ContainsKey(site.ID.ToString()) && !reset)
            {
                return _isDownloadTrackerEnabledOnSite[site.ID.ToString()];
            }
            else
            {
                lock (_cacheLock)
                {
                    _isDownloadTrackerEnabledOnSite[site.ID.ToString()] = IsSiteCollectionDownloadTrackerEnabled(site);
                    return _isDownloadTrackerEnabledOnSite[site.ID.ToString()];
                }
            }
        }

        private static bool IsSiteCollectionDownloadTrackerEnabled(SPSite site)
        {
            return IsSiteCollectionDownloadTrackerEnabled(site, null);
        }

        /// <summary>
        /// Existence is tested by indexing the list by title, which throws for a missing list. The
        /// root web is disposed unless it is the caller's currentWeb, which the caller still owns.
        /// </summary>
        public static bool IsSiteCollectionDownloadTrackerEnabled(SPSite site, SPWeb currentWeb)
        {
            SPWeb rootWeb = null;

            try
            {
                rootWeb = site.RootWeb;

                //There is no version id Site Collection
                SPList trackerList = rootWeb.Lists[GlobalConstants.DT_TRACKER_LIST_NAME];

                return true;
            }
            catch (ArgumentException)
            {
                // The indexer throws ArgumentException for a missing list, with a message in the
                // server's UI language, so the type alone is checked.
                return false;
            }
            finally
            {
                if (currentWeb == null)
                {
                    GlobalFunctions.DisposeWeb(rootWeb);
                }
                else if (!currentWeb.Equals(rootWeb))
                {
                    GlobalFunctions.DisposeWeb(rootWeb);
                }
            }
        }

        public static Dictionary<string, List<string>> DownloadTrackerEnabedListsDictionary
        {
            get
            {
                return Cache._downloadTrackerEnabedListsDictionary;
            }
            set
            {
                Cache._downloadTrackerEnabedListsDictionary = value;
            }
        }

        /// <summary>
        /// A site without an entry is built from the tracker list and sorted once, under the lock.
        /// </summary>
        public static List<string> GetCacheTrackingList(SPSite site)
        {
            lock (_cacheLock)
            {
                if (!_dummyLock.ContainsKey(site.ID.ToString()))
                    _dummyLock[site.ID.ToString()] = "lock";

                if (!_downloadTrackerEnabedListsDictionary.ContainsKey(site.ID.ToString()))
                    BuildCacheTrackingList(site);

                return _downloadTrackerEnabedListsDictionary[site.ID.ToString()];
            }
        }

        /// <summary>
        /// Removes the URL that TrackingUrl computes, so it matches the string used when the list
        /// was added.
        /// </summary>
        public static void RemoveCacheEntryList(SPSite site, SPList list)
        {
            GetCacheTrackingList(site).Remove(TrackingUrl(list));
        }

        public static void RemoveMOSSEntryList(SPSite site, SPList list)
        {
            RemoveMOSSEntryList(site, TrackingUrl(list));
        }

        /// <summary>The URL a list is tracked under, as EnableDownloadTracking added it: the root folder, or
        /// NFS_UPLOAD_URL_PATH/{webId}/{listId} for a network-file-store list.</summary>
        private static string TrackingUrl(SPList list)
        {
            return list.Fields.ContainsField(GlobalConstants.NFS_XML_BLOB_COLUMN_NAME) ? string.Format(GlobalConstants.NFS_UPLOAD_URL_PATH + "/{0}/{1}", list.ParentWeb.ID, list.ID) : list.RootFolder.ServerRelativeUrl;
        }

        private static void RemoveMOSSEntryList(SPSite site, string listRootFolderServerRelativeUrl)
        {
            GlobalFunctions.RemoveListRootFolderServerRelativeUrls(
                site, listRootFolderServerRelativeUrl, true);
        }

        /// <summary>
        /// Swaps the old URL for the new one in the cached list first, then in the tracker list.
        /// </summary>
        public static void UpdateCacheAndMOSSTrackingList(SPSite site, string oldListRootFolderServerRelativeUrl, string newListRootFolderServerRelativeUrl)
        {
            List<string> listRootFolderUrls = GetCacheTrackingList(site);
            listRootFolderUrls.Remove(oldListRootFolderServerRelativeUrl);
            listRootFolderUrls.Add(newListRootFolderServerRelativeUrl);

            GlobalFunctions.UpdateListRootFolderServerRelativeUrls(
                site,
                oldListRootFolderServerRelativeUrl,
                newListRootFolderServerRelativeUrl
                , true);
        }

        /// <summary>
        /// A network file store list is keyed by a synthetic URL. For example, web W and list L
        /// give "/_layouts/NetworkFileStore/UploadFolder/W/L", the prefix the NetworkFileStore
        /// filter checks for.
        /// </summary>
        public static void AddToCacheTrackingList(SPSite site, SPList list, bool isNetworkFileStoreEnabledList)
        {
            string listRootFolderServerRelativeUrl;

            if (!isNetworkFileStoreEnabledList)
            {
                listRootFolderServerRelativeUrl = list.RootFolder.ServerRelativeUrl;
            }
            else
            {
                listRootFolderServerRelativeUrl = string.Format(GlobalConstants.NFS_UPLOAD_URL_PATH + "/{0}/{1}", list.ParentWeb.ID.ToString(), list.ID.ToString()); 
            }

            string webIdListNameGuids = list.ParentWeb.ID + GlobalConstants.GUID_SEPARATOR + list.ID;

            // The same lock as GetCacheTrackingList's, so the dictionaries are written under one lock.
            lock (_cacheLock)
            {
                // GetCacheTrackingList takes _cacheLock again on the same thread, which Monitor
                // allows.
                _dummyLock[site.ID.ToString()] = "lock";
                List<string> currentCache = GetCacheTrackingList(site);

                // No duplicate check is made, so adding the same list twice stores its URL twice.
                currentCache.Add(listRootFolderServerRelativeUrl);
                _downloadTrackerEnabedListsDictionary[site.ID.ToString()] = currentCache;
            }
        }

        public static void AddToCacheTrackingList(SPSite site, SPList list)
        {
            AddToCacheTrackingList(site, list, false);
        }

        public static void AddToMOSSTrackingList(SPSite site, SPList list, bool isNetworkFileStoreEnabledList)
        {
            string listRootFolderServerRelativeUrl;

            if (!isNetworkFileStoreEnabledList)
            {
                listRootFolderServerRelativeUrl = list.RootFolder.ServerRelativeUrl;
            }
            else
            {
                listRootFolderServerRelativeUrl = string.Format(GlobalConstants.NFS_UPLOAD_URL_PATH + "/{0}/{1}", list.ParentWeb.ID.ToString(), list.ID.ToString());
            }

            // The "webId@listId" pair is the form that RemoveDownloadTrackerColumns later splits
            // on '@'.
            string webIdListNameGuids = list.ParentWeb.ID + GlobalConstants.GUID_SEPARATOR + list.ID;

            GlobalFunctions.AddToDownloadTrackerList(site,
                listRootFolderServerRelativeUrl,
                webIdListNameGuids, false);
        }

        public static void AddToMOSSTrackingList(SPSite site, SPList list)
        {
            AddToMOSSTrackingList(site, list, false);
        }

        /// <summary>
        /// Replaces the site's entry with the URLs read from the tracker list and sorts them. This
        /// method does not lock, but GetCacheTrackingList calls it under _cacheLock.
        /// </summary>
        public static void BuildCacheTrackingList(SPSite site)
        {
            _downloadTrackerEnabedListsDictionary[site.ID.ToString()] = GlobalFunctions.GetListRootFolderServerRelativeUrls(site);
            _downloadTrackerEnabedListsDictionary[site.ID.ToString()].Sort();
        }

        public static void RemoveCacheTrackingList(SPSite site)
        {
        }        
    }
}
