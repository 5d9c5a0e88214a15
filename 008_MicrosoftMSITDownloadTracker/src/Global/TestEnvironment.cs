/*
 * Supplies an IEnvironment with a fixed connection string for use without SharePoint, exposed as a
 * lazily created shared instance.
 */
using System;

using Microsoft.MSIT.DownloadTracker.ErrorHandling;

namespace Microsoft.MSIT.DownloadTracker.Global
{
    public class TestEnvironment : IEnvironment
    {
        private string _connectionString = @"Data Source=dbserver.example;Initial Catalog=RatingStore;Integrated Security=True";
        /// <summary>
        /// Never assigned, so OptOutFileExtensions always returns null.
        /// </summary>
        private string _optOutFileExtensions;
        private static TestEnvironment _instance;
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

        /// <summary>
        /// Uses the same double-checked lock as SPEnvironment.Instance.
        /// </summary>
        public static TestEnvironment Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                            _instance = new TestEnvironment();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// This environment has no logger; reading ErrorLogger throws NotSupportedException, so
        /// code running under it cannot log through this property.
        /// </summary>
        public ErrorHandling.Logger ErrorLogger
        {
            get { throw new NotSupportedException(); }
        }
        #endregion
    }
}
