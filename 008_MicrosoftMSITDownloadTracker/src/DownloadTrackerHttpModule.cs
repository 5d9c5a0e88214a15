/*
 * Runs at the end of every request and records a download when the request maps to a tracked list
 * item. It goes on only when there is a SharePoint context and the cached check says the site
 * collection is enabled. FilterFactory then picks the requested item, and LogComponent records the
 * download under the current user name. Any exception goes to the environment's error logger, and
 * a failure of that logger is swallowed.
 */
using System;
using System.Web.SessionState;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.MSIT.DownloadTracker.Global;
using System.Diagnostics;
using Microsoft.MSIT.DownloadTracker.TrackingFilter;
using System.Web;
using Microsoft.MSIT.DownloadTracker.Configuration;
using Microsoft.MSIT.DownloadTracker.Logger;

namespace Microsoft.MSIT.DownloadTracker
{
    class DownloadTrackerHttpModule : IHttpModule
    {
        public void Dispose()
        {

        }

        public void Init(HttpApplication httpApplication)
        {
            // EndRequest fires after the handler has produced the response, so tracking never
            // delays or changes the content served.
            httpApplication.EndRequest += new EventHandler(httpApplication_EndRequest);
        }

        void httpApplication_EndRequest(object sender, EventArgs e)
        {
            try
            {
                HttpApplication httpApp = (HttpApplication)sender;
                HttpContext httpContext = httpApp.Context;

                SPListItem listItem = null;

                if (SPContext.Current != null)
                {
                    // With reset false, the site collection is checked once and later requests
                    // read the cached answer.
                    bool result = Cache.IsDownloadTrackerEnabledOnSiteCollection(SPContext.Current.Site, false);

                    if (result)
                    {
                        listItem = FilterFactory.IsValidRequest();

                        // An item with ID 0 is not logged.
                        if (listItem != null && listItem.ID != 0)
                        {
                            SPWeb web = null;

                            try
                            {
                                web = SPContext.Current.Web;
                                // The flag is cleared again in the finally block so the context
                                // web does not keep accepting unsafe updates for the rest of the
                                // request.
                                web.AllowUnsafeUpdates = true;
                                LogComponent.LogDownload(SPContext.Current.Site,
                                    listItem,
                                    HttpContext.Current.User.Identity.Name,
                                    string.Empty);
                            }
                            finally
                            {
                                if (web != null)
                                    web.AllowUnsafeUpdates = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This nested try keeps a logger failure from escaping the EndRequest handler.
                try
                {
                    EnvironmentFactory.GetEnvironment().ErrorLogger.Write(EventLogEntryType.Error, ex.ToString());
                }
                catch 
                {
                }
            }
        }
    }
}
