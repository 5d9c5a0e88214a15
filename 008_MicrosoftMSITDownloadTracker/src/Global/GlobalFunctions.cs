/*
 * SharePoint helpers for download tracking. A root-web list titled "Download Tracker Lists
 * Enabled" holds one entry per tracked list: its root folder URL and a WebId@ListId key. The
 * methods here create that list and add, rename, delete and read its entries. Each of these list
 * methods takes an SPSite, works on its RootWeb, and passes the web to DisposeWeb in a finally
 * block. EnableDownloadTracking and DisableDownloadTracking add or drop the two count columns on a
 * tracked list and update the Cache registrations. The WebMoved receiver helpers walk a web and,
 * recursively, its sub-webs. Log entries go to the Application event log under elevated
 * privileges.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Web;

using Microsoft.Office.Server;
using Microsoft.Office.Server.Diagnostics;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;

using Microsoft.MSIT.DownloadTracker.EventReceivers;

namespace Microsoft.MSIT.DownloadTracker.Global
{
	public class GlobalFunctions
	{
        /// <summary>
        /// Holds the Central Administration root site once GetCentralAdminRootSite has found it,
        /// and is shared by every later call.
        /// </summary>
        private static SPSite _centralAdminRootSite = null;

        /// <summary>
        /// Opens the site by its GUID, gets the tracked root folder URLs from Cache, and returns
        /// true when one of them equals the URL-decoded argument, ignoring case. A null list from
        /// Cache gives false. For example, "/sites/a/Shared%20Documents" matches a stored
        /// "/sites/a/shared documents".
        /// </summary>
        public static bool ExistsInTheDownloadTrackerEnabledLists(string listItemRootFolderServerRelativeUrl, Guid siteGuid)
        {
            SPSite site = null;

            try
            {
                // This method creates the SPSite, so the finally block disposes it.
                site = new SPSite(siteGuid);
                List<string> cacheTrackingLists = Cache.GetCacheTrackingList(site);

                if (cacheTrackingLists != null)
                {
                    // Only the argument is decoded; stored entries are compared as they are, so
                    // they must already be in decoded form.
                    return (cacheTrackingLists.Exists(s => (string.Equals(s, HttpUtility.UrlDecode(listItemRootFolderServerRelativeUrl), StringComparison.InvariantCultureIgnoreCase) == true)) == true);
                }

                return false;
            }
            finally
            {
                DisposeSite(site);
            }
        }

        /// <summary>
        /// The title given to Lists.Add here is the title every other method in this class uses to
        /// look the list up, so the strings must stay identical.
        /// </summary>
        public static void CreateDownloadTrackerList(SPSite site)
        {
            SPWeb web = null;
            const string WEBID_LISTID = "WebId@ListId";
            const string TITLE = "Title";
            const string LIST_ROOT_FOLDER_RELATIVE_URL = "ListRootFolderServerRelativeUrl";

            try
            {
                web = site.RootWeb;
                Guid listId = web.Lists.Add("Download Tracker Lists Enabled", "To store download tracker urls", SPListTemplateType.GenericList);
                SPList list = web.Lists[listId];

                list.EnableAttachments = false;

                // Reuses the built-in Title column to hold the root folder URL. Only its display
                // title and static name change, so the CAML queries below still refer to it by the
                // internal name Title, while item indexers use the new display name.
                list.Fields[TITLE].Title = LIST_ROOT_FOLDER_RELATIVE_URL;
                list.Fields[TITLE].StaticName = LIST_ROOT_FOLDER_RELATIVE_URL;
                list.Fields[TITLE].Update();

                // Adds a required multi-line text field. SharePoint encodes the '@' in its
                // internal name, which is why DeleteEntryDownloadTrackerList queries
                // WebId_x0040_ListId.
                list.Fields.Add(WEBID_LISTID, SPFieldType.Note, true);
                SPFieldMultiLineText field = list.Fields[WEBID_LISTID] as SPFieldMultiLineText;
                field.AppendOnly = false;
                field.RichText = false;
                field.Required = true;
                field.Update();

                SPView view = list.DefaultView;
                view.ViewFields.Add(WEBID_LISTID);
                view.Update();
            }
            finally
            {
                DisposeWeb(web);
            }
        }

        /// <summary>
        /// Adds one entry pairing a root folder URL with its WebId@ListId key. It does not check
        /// for an existing entry, so two calls for the same list leave two entries.
        /// </summary>
        public static void AddToDownloadTrackerList(SPSite site, string url, string webIdListId, bool allowUnsafeUpdates)
        {
            SPWeb web = null;

            try
            {
                web = site.RootWeb;
                // The caller's AllowUnsafeUpdates choice applies only to this write. The finally
                // block resets it to false whatever was passed.
                web.AllowUnsafeUpdates = allowUnsafeUpdates;
                SPList list = web.Lists["Download Tracker Lists Enabled"];
                SPListItem item = list.Items.Add();
                item["ListRootFolderServerRelativeUrl"] = url;
                item["WebId@ListId"] = webIdListId;
                item.Update();
            }
            finally
            {
                if (web != null)
                {
                    web.AllowUnsafeUpdates = false;
                }

                DisposeWeb(web);
            }

        }

        /// <summary>
        /// Finds entries whose Title equals the old URL exactly and rewrites only the first one.
        /// With no match, nothing changes.
        /// </summary>
        public static void UpdateListRootFolderServerRelativeUrls(SPSite site, string oldListRootFolderServerRelativeUrl, string newListRootFolderServerRelativeUrl, bool allowUnsafeUpdates)
        {
            SPWeb web = null;

            try
            {
                web = site.RootWeb;
                web.AllowUnsafeUpdates = allowUnsafeUpdates;

                SPList list = web.Lists["Download Tracker Lists Enabled"];
                SPQuery query = new SPQuery();
                // SecurityElement.Escape keeps the URL from breaking the CAML XML; for example,
                // "/sites/a&b/Docs" is embedded as "/sites/a&amp;b/Docs".
                query.Query = string.Format(CultureInfo.InvariantCulture, "<Where><Eq><FieldRef Name=\"{0}\" /><Value Type=\"Text\">{1}</Value></Eq></Where>", "Title", System.Security.SecurityElement.Escape(oldListRootFolderServerRelativeUrl));
                SPListItemCollection items = list.GetItems(query);

                foreach (SPListItem item in items)
                {
                    item["ListRootFolderServerRelativeUrl"] = newListRootFolderServerRelativeUrl;
                    item.Update();
                    break;
                }
            }
            finally
            {
                if (web != null)
                {
                    web.AllowUnsafeUpdates = false;
                }

                DisposeWeb(web);
            }
        }

        /// <summary>
        /// Deletes the first entry whose Title equals the given root folder URL. Any further
        /// matches stay in the list.
        /// </summary>
        public static void RemoveListRootFolderServerRelativeUrls(SPSite site, string listRootFolderServerRelativeUrl, bool allowUnsafeUpdates)
        {
            SPWeb web = null;

            try
            {
                web = site.RootWeb;
                web.AllowUnsafeUpdates = allowUnsafeUpdates;
                SPList list = web.Lists["Download Tracker Lists Enabled"];
                SPQuery query = new SPQuery();
                query.Query = string.Format(CultureInfo.InvariantCulture, "<Where><Eq><FieldRef Name=\"{0}\" /><Value Type=\"Text\">{1}</Value></Eq></Where>", "Title", System.Security.SecurityElement.Escape(listRootFolderServerRelativeUrl));
                SPListItemCollection items = list.GetItems(query);

                foreach (SPListItem item in items)
                {
                    item.Delete();
                    break;
                }
            }
            finally
            {
                if (web != null)
                {
                    web.AllowUnsafeUpdates = false;
                }

                DisposeWeb(web);
            }
        }

        /// <summary>
        /// Disposes a site the caller opened, but leaves alone a site equal to
        /// SPContext.Current.Site, because that object belongs to the request context. A null site
        /// is ignored.
        /// </summary>
        public static void DisposeSite(SPSite site)
        {
            if (site != null)
            {
                if (SPContext.Current == null || (SPContext.Current != null && (!site.Equals(SPContext.Current.Site))))
                {
                    site.Dispose();
                }
            }
        }

        /// <summary>
        /// An SPQuery with no Query text applies no filter, so every entry's root folder URL is
        /// collected.
        /// </summary>
        public static List<string> GetListRootFolderServerRelativeUrls(SPSite site)
        {
            SPWeb web = null;
            try
            {
                web = site.RootWeb;
                SPList list = web.Lists["Download Tracker Lists Enabled"];
                List<string> listRootFolderServerRelativeUrls = new List<string>();

                SPQuery query = new SPQuery();
                SPListItemCollection items = list.GetItems(query);
                foreach (SPListItem item in items)
                {
                    listRootFolderServerRelativeUrls.Add(item["ListRootFolderServerRelativeUrl"].ToString());
                }
                return listRootFolderServerRelativeUrls;
            }
            finally
            {
                DisposeWeb(web);
            }
        }

        /// <summary>
        /// Deletes the first entry whose WebId@ListId key equals the argument, then updates the
        /// list. Unlike the other writers, it always turns AllowUnsafeUpdates on, and it resets it
        /// to false afterwards.
        /// </summary>
        public static void DeleteEntryDownloadTrackerList(SPSite site, string WebIdListId)
        {
            SPWeb web = null;

            try
            {
                web = site.RootWeb;
                web.AllowUnsafeUpdates = true;
                SPList list = web.Lists["Download Tracker Lists Enabled"];
                SPQuery query = new SPQuery();
                // Refers to the field by its encoded internal name, with '@' written as _x0040_.
                query.Query = string.Format(CultureInfo.InvariantCulture, "<Where><Eq><FieldRef Name=\"{0}\" /><Value Type=\"Text\">{1}</Value></Eq></Where>", "WebId_x0040_ListId", System.Security.SecurityElement.Escape(WebIdListId));
                SPListItemCollection items = list.GetItems(query);
                SPListItem foundItem = null;

                foreach (SPListItem item in items)
                {
                    foundItem = item;
                    break;
                }

                if (foundItem != null)
                {
                    foundItem.Delete();
                    foundItem.ParentList.Update();
                }
            }
            finally
            {
                if (web != null)
                {
                    web.AllowUnsafeUpdates = false;
                }

                DisposeWeb(web);
            }
        }

        /// <summary>
        /// Reads every entry the same way as GetListRootFolderServerRelativeUrls, but collects the
        /// WebId@ListId key instead.
        /// </summary>
        public static List<string> GetDownloadTrackerListWebIdsListIds(SPSite site)
        {
            SPWeb web = null;

            try
            {
                web = site.RootWeb;
                SPList list = web.Lists["Download Tracker Lists Enabled"];
                List<string> listWebsIdslistIds = new List<string>();

                SPQuery query = new SPQuery();
                SPListItemCollection items = list.GetItems(query);
                foreach (SPListItem item in items)
                {
                    listWebsIdslistIds.Add(item["WebId@ListId"].ToString());
                }
                return listWebsIdslistIds;
            }
            finally
            {
                DisposeWeb(web);
            }
        }

        /// <summary>
        /// Applies the DisposeSite rule to webs: a web equal to SPContext.Current.Web is kept, and
        /// null is ignored.
        /// </summary>
        public static void DisposeWeb(SPWeb web)
        {
            if (web != null)
            {
                if (SPContext.Current == null || (SPContext.Current != null && (!web.Equals(SPContext.Current.Web))))
                {
                    web.Dispose();
                }
            }
        }

        /// <summary>
        /// Searches each server's service instances for the first web application flagged as
        /// administration, caches its first site collection, and returns it. Once cached, later
        /// calls return that site without looking at the farm argument. If no administration
        /// application is found, it returns null and searches again on the next call.
        /// </summary>
        public static SPSite GetCentralAdminRootSite(SPFarm sPFarm)
        {
            if (_centralAdminRootSite == null)
            {
                foreach (SPServer server in sPFarm.Servers)
                {
                    foreach (SPServiceInstance si in server.ServiceInstances)
                    {
                        if (si.Service is SPWebService)
                        {
                            foreach (SPWebApplication w in ((SPWebService)si.Service).WebApplications)
                            {
                                if (w.IsAdministrationWebApplication)
                                {
                                    _centralAdminRootSite = w.Sites[0];
                                    return _centralAdminRootSite;
                                }
                            }
                        }
                    }
                }
            }

            return _centralAdminRootSite;
        }

        /// <summary>
        /// Uses the presence of the "Total Downloads" column as the marker that both count columns
        /// exist, and adds them only when it is missing. It then registers the list with both Cache
        /// methods, passing an extra true when the list has an "NFS Xml Blob" field. A current
        /// SPContext is required, because the site comes from it.
        /// </summary>
        public static void EnableDownloadTracking(SPList list)
        {
            if (!list.Fields.ContainsField("Total Downloads"))
            {
                // The unique-count column is added first, so it appears ahead of Total Downloads
                // in the default view.
                AddTotalUniqueDownloadsColumn(list);
                AddTotalDownloadsColumn(list);
            }
            if (list.Fields.ContainsField(("NFS Xml Blob")))
            {
                Cache.AddToCacheTrackingList(SPContext.Current.Site, list, true);
                Cache.AddToMOSSTrackingList(SPContext.Current.Site, list, true);
            }
            else
            {
                Cache.AddToCacheTrackingList(SPContext.Current.Site, list);
                Cache.AddToMOSSTrackingList(SPContext.Current.Site, list);
            }

        }

        /// <summary>
        /// Drops the count columns that are present, then removes the list from both Cache
        /// registrations. Like EnableDownloadTracking, it requires SPContext.Current.
        /// </summary>
        public static void DisableDownloadTracking(SPList list)
        {
            DeleteDownloadTrackerColumns(list);
            Cache.RemoveCacheEntryList(SPContext.Current.Site, list);
            Cache.RemoveMOSSEntryList(SPContext.Current.Site, list);
        }

        /// <summary>
        /// Each delete is guarded, so running this on a list without the columns does nothing.
        /// </summary>
        public static void DeleteDownloadTrackerColumns(SPList list)
        {
            if (list.Fields.ContainsField("Total Downloads"))
            {
                list.Fields.Delete("Total Downloads");
            }
            if (list.Fields.ContainsField("Total Unique Downloads"))
            {
                list.Fields.Delete(("Total Unique Downloads"));
            }
        }

        /// <summary>
        /// Creates the field with type name "TotalDownloadsField". It is hidden from the new and
        /// edit forms and from list settings, shown in views and the display form, and appended to
        /// the default view.
        /// </summary>
        private static void AddTotalDownloadsColumn(SPList list)
        {
            SPField field = new SPField(list.Fields, "TotalDownloadsField", "Total Downloads");
            field.ShowInEditForm = false;
            field.ShowInNewForm = false;
            field.ShowInViewForms = true;
            field.ShowInDisplayForm = true;
            field.ShowInListSettings = false;

            list.Fields.Add(field);

            SPView view = list.DefaultView;
            view.ViewFields.Add("Total Downloads");
            view.Update();
        }

        private static void AddTotalUniqueDownloadsColumn(SPList list)
        {
            // The type name passed here is overridden on the next line, which makes this column a
            // Number field.
            SPField field = new SPField(list.Fields, "TotalUniqueDownloads", "Total Unique Downloads");
            field.Type = SPFieldType.Number;
            field.ShowInEditForm = false;
            field.ShowInNewForm = false;
            field.ShowInViewForms = true;
            field.ShowInDisplayForm = true;
            field.ShowInListSettings = false;

            list.Fields.Add(field);

            SPView view = list.DefaultView;
            view.ViewFields.Add(("Total Unique Downloads"));
            view.Update();
        }

        /// <summary>
        /// Registers a WebMoved receiver with sequence number 6000, pointing at
        /// EventReceiverWebApp, then recurses into each sub-web. It does not check for an existing
        /// definition, so repeated calls add more definitions.
        /// </summary>
        public static void AddWebMovedEventReceiver(SPWeb web)
        {
            SPEventReceiverDefinition eventReceiver = null;
            eventReceiver = web.EventReceivers.Add();
            eventReceiver.Name = GlobalConstants.DT_TRACKER_WEB_MOVED_EVENTRECEIVER_NAME;
            eventReceiver.SequenceNumber = 6000;
            eventReceiver.Type = SPEventReceiverType.WebMoved;
            eventReceiver.Assembly = typeof(EventReceiverWebApp).Assembly.FullName;
            eventReceiver.Class = typeof(EventReceiverWebApp).FullName;
            eventReceiver.Update();
            GlobalFunctions.WriteToLog("GlobalFunctions.AddWebMovedEventReceiver - Adding \"WebMoved\" event receiver to web (ID): " + web.ID, EventLogEntryType.Information);

            // Each sub-web from Webs is a new instance, disposed once its own sub-webs are done.
            foreach (SPWeb subWeb in web.Webs)
            {
                try
                {
                    AddWebMovedEventReceiver(subWeb);
                }
                finally
                {
                    DisposeWeb(subWeb);
                }
            }
        }

        /// <summary>
        /// Deletes only the first receiver with the tracker's name on each web, then recurses into
        /// each sub-web. A web without such a receiver is only logged.
        /// </summary>
        public static void RemoveWebMovedEventReceiver(SPWeb web)
        {
            SPEventReceiverDefinitionCollection collection = web.EventReceivers;

            foreach (SPEventReceiverDefinition definition in collection)
            {
                if (definition.Name == GlobalConstants.DT_TRACKER_WEB_MOVED_EVENTRECEIVER_NAME)
                {
                    definition.Delete();
                    break;
                }
            }

            GlobalFunctions.WriteToLog("GlobalFunctions.AddWebMovedEventReceiver - Removing \"WebMoved\" event receiver from web (ID): " + web.ID, EventLogEntryType.Information);

            // Each sub-web from Webs is a new instance, disposed once its own sub-webs are done.
            foreach (SPWeb subWeb in web.Webs)
            {
                try
                {
                    RemoveWebMovedEventReceiver(subWeb);
                }
                finally
                {
                    DisposeWeb(subWeb);
                }
            }
        }

        /// <summary>
        /// Runs the event-log write with elevated privileges and discards any exception it throws,
        /// so logging never fails the caller.
        /// </summary>
        public static void WriteToLog(string message, EventLogEntryType eventLogEntryType)
        {
            try
            {
                SPSecurity.RunWithElevatedPrivileges(delegate { GlobalFunctions.WriteToLogElevated(message, eventLogEntryType); });
            }
            catch (Exception e)
            {
                string error = e.Message;
            }
        }

        /// <summary>
        /// Maps the entry type to an event ID: Error gives 1000, Warning gives 2000, and every
        /// other type gives 3000.
        /// </summary>
        private static void WriteToLogElevated(string message, EventLogEntryType eventLogEntryType)
        {
            Int32 eventID;
            switch (eventLogEntryType)
            {
                case EventLogEntryType.Error:
                    eventID = 1000;
                    break;
                case EventLogEntryType.Warning:
                    eventID = 2000;
                    break;
                default:
                    eventID = 3000;
                    break;
            }
            try
            {
                // Registers the DownloadTracker source under the Application log the first time it
                // is missing. This runs under the elevated identity set up by WriteToLog.
                if (!EventLog.SourceExists("DownloadTracker"))
                {
                    EventLog.CreateEventSource("DownloadTracker", "Application");
                    PortalLog.LogString("Successfully created the Event Source {0} with Log Name {1}", "DownloadTracker", "Application");
                }

                using (EventLog ApplicationLog = new EventLog())
                {
                    ApplicationLog.Source = "DownloadTracker";
                    ApplicationLog.WriteEntry(message, eventLogEntryType, eventID);
                }
            }
            catch (ArgumentException argEx)
            {
                // Argument errors from the event log API are written to PortalLog together with
                // the event ID and message. Other exceptions propagate to WriteToLog, which
                // discards them.
                PortalLog.LogString("An Error occured while writing to the log from DownloadTracker solution. EventID {0} {1}. Actual error message is {2}", eventID, argEx, message);
            }
        }

        /// <summary>
        /// Returns true only when the last two URL segments decode to "forms/" and "editform.aspx",
        /// ignoring case. For example, "/sites/a/Docs/Forms/EditForm.aspx" ends in "Forms/",
        /// "EditForm.aspx" and is excluded, while "/EditForm.aspx" has segments "/" and
        /// "EditForm.aspx" and is not.
        /// </summary>
        internal static bool Exclude(Uri uri)
        {
            int lastSegmentIndex = uri.Segments.Length;
            if (lastSegmentIndex >= 2 && String.Equals(HttpUtility.UrlDecode(uri.Segments[lastSegmentIndex - 2]), "forms/", StringComparison.InvariantCultureIgnoreCase) && String.Equals(HttpUtility.UrlDecode(uri.Segments[lastSegmentIndex - 1]), "editform.aspx", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            return false;

        }
	}
}
