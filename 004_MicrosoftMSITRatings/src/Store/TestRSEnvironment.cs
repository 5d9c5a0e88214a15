using System;


namespace Microsoft.MSIT.Ratings.Store
{
    /// <summary>
    /// Provides a set of parameters specific to the current site
    /// against which ratings are applied.
    /// </summary>
    public sealed class TestRSEnvironment: IRatingStoreEnvironment
    {
        private IDecorateAccount _propertyProvider;

        #region IRatingStoreEnvironment Members

        /// <summary>
        /// SitePath of site that is calling via the web service.
        /// </summary>
        public string SitePath
        {
            get { return "ratings-host.example"; }
        }

        #endregion

        string _connectionString = "Data Source=ratings-host.example;Initial Catalog=RatingStore;Integrated Security=SSPI";

        public TestRSEnvironment()
        {
            // Directory lookups are chained as a decorator under the base provider, so the base
            // provider decides when they run.
            _propertyProvider = new PropertyProvider();

            EDSPropertyProvider eds = new EDSPropertyProvider();
            // Set on the instance before it is added so the first lookup finds a connection
            // string.
            eds.Properties["connectionString"] =
             "Data Source=directory-host.example;Initial Catalog=EDS;Integrated Security=SSPI;";

            _propertyProvider.Decorators.Add(eds);
        }

        #region IRatingStoreEnvironment Members

        /// <summary>
        /// Name of class used to get the LOBUserId.
        /// </summary>
        public string LobUserProviderClass
        {
            get { return "Microsoft.MSIT.Ratings.Web.WebService.WindowsAuthLobUserIdProvider"; }
        }

        /// <summary>
        /// Name of the assembly for the LOBUserProvider class.
        /// </summary>
        public string LobUserProviderAssemblyName
        {
            get { return "Microsoft.MSIT.Ratings.Web, Version=1.0.0.0, Culture=neutral, PublicKeyToken=039e36666027bfc6"; }
        }

        /// <summary>
        /// Property bag for associating like properties in different
        /// sources. 
        /// </summary>
        public IDecorateAccount UserPropertyProvider
        {
            get { return _propertyProvider; }
        }

        /// <summary>
        /// Initializes a RatingStore object for the specified content source.
        /// </summary>
        /// <param name="contentSourceId"></param>
        /// <returns></returns>
        public RatingStore GetRatingStore(string contentSourceId)
        {
            // Each call returns a new store, so nothing is cached between content sources or
            // calls.
            return new RatingStore(contentSourceId, _connectionString);
        }

        /// <summary>
        /// Handler for logging rating engine messages.
        /// </summary>
        public Logger RatingEventLogger
        {
            // Returns null, so callers must check before writing through this logger.
            get { return null; }
        }


        #endregion
    }
}
