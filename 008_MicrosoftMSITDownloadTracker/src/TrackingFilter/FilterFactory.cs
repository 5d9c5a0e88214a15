using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.SharePoint;
using Microsoft.MSIT.DownloadTracker.Global;
using Microsoft.SharePoint.Administration;
using System.Web;
using Microsoft.MSIT.DownloadTracker.TrackingFilter.Filters;
using System.Diagnostics;

namespace Microsoft.MSIT.DownloadTracker.TrackingFilter
{
    public class FilterFactory
    {
        /// <summary>
        /// Returns the tracked item behind the current request, or null if it should not be
        /// counted.
        /// </summary>
        public static SPListItem IsValidRequest()
        {
            //Do not track if the use is browsing the site
            if (HttpContext.Current.Request.Url.AbsolutePath.EndsWith("owssvr.dll", StringComparison.InvariantCultureIgnoreCase))
            {
                return null;
            }

            //If the file is stored in the database:
            //any request without a could not mislead the result since the existed file will be retrieved
            //any request with a correct ID will be tracked returning a valid result
            //then there is no need to validate if the valid is 
            //Note MOSS urls is case insensisites. Html o HTML and so on

            //Checking if my extension is excluded
            if (EnvironmentFactory.GetEnvironment().OptOutFileExtensions != null)
            {
                //Using CurrentExecutionFilePath to avoid checking for a wrong extensions
                //like when files are stored in the database having an url like:
                //http://MOSS/_layouts/WSSDownloadTracker/GetFile.aspx?siteId={471910DD-6B20-481C-8500-967138EB05BF}&path=Shared%20Documents/DS-20-05-18-001.pdf&readbinary=0
                //If '.pdf' is not excluded the file would be tracked in addition to DownloadTracker table. 
                string[] excludedExtenstions = EnvironmentFactory.GetEnvironment().OptOutFileExtensions.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (string excludedExtension in excludedExtenstions)
                {
                    // The last URL segment is decoded before its extension is taken. For example,
                    // "a%20b.PDF" gives ".PDF", which matches ".pdf" because the comparison
                    // ignores case.
                    string[] segments = HttpContext.Current.Request.Url.Segments;

                    if (string.Equals(Path.GetExtension(
                        HttpUtility.UrlDecode(
                        segments[segments.Length - 1]
                        ))
                        , excludedExtension,
                        StringComparison.InvariantCultureIgnoreCase))
                        return null;
                }
            }

            SPListItem clientSolicitedListItem = null;

            #region adding normal tracking behavior
            //Task 28980: Document Item tracker            
            List<IFilter> filters = new List<IFilter>();
            // Order matters: the first filter that returns an item wins, so the network-file-store
            // path is checked before the generic document lookup.
            filters.Add(new NetworkFileStore());
            filters.Add(new PageOrListItem());
            filters.Add(new ListAttachment());
            filters.Add(new DocumentOrPictureLibrary());

            foreach (IFilter filter in filters)
            {
                try
                {
                    clientSolicitedListItem = filter.GetListItem();

                    if (clientSolicitedListItem != null)
                    {
                        break;
                    }
                }
                catch (Exception ex)
                {
                    EnvironmentFactory.GetEnvironment().ErrorLogger.Write(EventLogEntryType.Error, ex.ToString());
                }
            }
            #endregion

            return clientSolicitedListItem;

        }
    }
}
