/*
 * Provides one lazily built environment read from SharePoint. On first access it locates the
 * Central Administration root site and reads the connectionString and OptOutFileExtensions
 * settings from the configuration list there. It then builds a Logger that writes to both a ULSLog
 * and an AppEventLog.
 */
using System;
using System.Collections.Generic;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

using Microsoft.MSIT.DownloadTracker.Configuration;
using Microsoft.MSIT.DownloadTracker.ErrorHandling;

namespace Microsoft.MSIT.DownloadTracker.Global
{
    public class SPEnvironment : IEnvironment
    {
        private string _connectionString;
        private string _optOutFileExtensions;
        private ErrorHandling.Logger _errorLogger;
        /// <summary>
        /// If construction throws, this stays null, so the next Instance call tries again.
        /// </summary>
        private static SPEnvironment _instance;
        private static object _syncRoot = new Object();

        #region Public Properties

        public string ConnectionString
        {
            get
            {
                return _connectionString;
            }
        }

        public string OptOutFileExtensions
        {
            get
            {
                return _optOutFileExtensions;
            }
        }

        public ErrorHandling.Logger ErrorLogger
        {
            get
            {
                return _errorLogger;
            }
        }
        #endregion

        #region Public Constructors
        /// <summary>
        /// The second null check inside the lock stops two threads that both saw null from each
        /// creating an instance.
        /// </summary>
        public static SPEnvironment Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                            _instance = new SPEnvironment();
                    }
                }
                return _instance;
            }
        }
        #endregion

        #region Private Constructors
        /// <summary>
        /// Requires a current SPContext, because the farm and the system account token both come
        /// from SPContext.Current.Site.
        /// </summary>
        private SPEnvironment()
        {
            SPSite siteCentralAdmin = null;
            SPSite site = null;

            try
            {
                siteCentralAdmin = GlobalFunctions.GetCentralAdminRootSite(SPContext.Current.Site.WebApplication.Farm);
                // Reopens the Central Administration site with the system account's token, so the
                // configuration list is read with that account's rights.
                site = new SPSite(siteCentralAdmin.Url, SPContext.Current.Site.SystemAccount.UserToken);
                ConfigurationManager configMgr = new ConfigurationManager();
                Dictionary<string, string> settings = configMgr.GetConfiguration(site, GlobalConstants.DT_CONFIG_LIST_NAME, GlobalConstants.DT_CONFIGURATION_NAME);

                // The Dictionary indexer throws KeyNotFoundException when either key is missing,
                // which aborts construction before the logger is built.
                _connectionString = settings["connectionString"];
                _optOutFileExtensions = settings["OptOutFileExtensions"];
            }
            finally
            {
                GlobalFunctions.DisposeSite(site);
                GlobalFunctions.DisposeSite(siteCentralAdmin);
            }

            _errorLogger = new ErrorHandling.Logger();
            _errorLogger.AddLog(new ULSLog());
            _errorLogger.AddLog(new AppEventLog());
        }
        #endregion
    }

}
