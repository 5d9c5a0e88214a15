using System.Collections.Generic;
using System;
using System.Reflection;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.MSIT.Ratings.Configuration;

namespace Microsoft.MSIT.Ratings.Store
{
    /// <summary>
    /// Reads its settings from the central administration site when constructed, so it needs a
    /// current SharePoint request context (SPContext.Current) to exist.
    /// </summary>
    public class RatingStoreEnvironment : IRatingStoreEnvironment
    {
        private string _connectionString;
        private IDecorateAccount _propertyProvider;

        public string SitePath
        {
            get { return GetSitePath(); }
        }

        private string _lobUserProviderAssemblyName;
        private string _lobUserProviderClass;


        public RatingStoreEnvironment()
        {
            Dictionary<string, string> configurations = GetConfiguration(Strings.RatingStoreConfigurationListName, Strings.RatingStoreConfigurationName);
            _connectionString = configurations[Strings.ConnectionString];
            // The LOB user provider setting is "class;assembly", so it needs at least one
            // semicolon; the class name comes first and the assembly name second.
            string[] splitString = configurations[Strings.LobUserProvider].Split(';');

            _lobUserProviderAssemblyName = splitString[1].Trim();
            _lobUserProviderClass = splitString[0].Trim();

            // Every entry in the user property provider configuration becomes one decorator on the
            // aggregate provider.
            configurations = GetConfiguration(Strings.RatingStoreConfigurationListName, Strings.UserPropertyProvider);
            LoadProviders(configurations);
        }

        /// <summary>
        /// Retrieve the specified configuration from the configuration List
        /// </summary>
        /// <param name="listName">Name of the configuration list on the admin site</param>
        /// <param name="configurationName">Name of the configuration to retrieve</param>
        /// <returns>A Dictionary of key/values representing the configuration</returns>
        private Dictionary<string, string> GetConfiguration(string listName, string configurationName)
        {
            Dictionary<string, string> configuration = null;

            SPSite site = SPContext.Current.Site;
            // The central administration site is read under elevated privileges, so the
            // configuration lookup does not depend on the current user's rights.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                // The site opened for the lookup belongs to this method and is disposed after it.
                using (SPSite rootAdminSite = GetCentralAdminRootSite(site))
                {
                    ConfigurationManager config = new ConfigurationManager();
                    configuration = config.GetConfiguration(rootAdminSite, listName, configurationName);
                }
            });

            // Stays null when no configuration was assigned inside the elevated delegate.
            return configuration;
        }

        /// <summary>
        /// Gets the current path of the site
        /// </summary>
        /// <returns>The site URL without its scheme</returns>
        private static string GetSitePath()
        {
            string url = SPContext.Current.Site.Url;

            if (url.IndexOf("https", StringComparison.InvariantCultureIgnoreCase) > -1)
            {
                return (url.Substring(8));
            }
            else
            {
                return url.Substring(7);
            }
        }

        #region Provider Loader

        /// <summary>
        /// Load all the configured providers into the decorators of the property provider
        /// </summary>
        /// <param name="config">The Configuration Dictionary</param>
        private void LoadProviders(Dictionary<string, string> config)
        {
            // Built fresh on each load, so the decorators always match the current configuration
            // and never build up from earlier loads.
            _propertyProvider = new PropertyProvider();
            foreach (string key in config.Keys)
            {
                _propertyProvider.Decorators.Add(CreateProvider(config[key]));
            }
        }

        /// <summary>
        /// Instantiate a provider and ready it for use 
        /// </summary>
        /// <param name="p">A configuration string from the base property provider</param>
        /// <returns>An IDecorateAccount instance</returns>
        private static IDecorateAccount CreateProvider(string p)
        {
            // Split the rawString - it's composed of multiple lines separated by the \n character
            string[] configString = p.Split(new char[]{'\n'}, StringSplitOptions.RemoveEmptyEntries);
            
            // Split the first string in this array into the name of the provider class and assembly
            string[] className = configString[0].Split(';');
            
            // Build a valid AssemblyString
            AssemblyName assemblyName = new AssemblyName(className[1]);

            // Load the assembly into memory
            Assembly assembly = Assembly.Load(assemblyName);

            // Instantiate the provider
            IDecorateAccount provider = assembly.CreateInstance(className[0], true, BindingFlags.CreateInstance, null, null, null, null) as IDecorateAccount;

            // Process all the properties
            SetProviderProperties(provider, configString);
            
            // pass it back to the caller
            return provider;
        }
        
        /// <summary>
        /// Sets the properties of a given provider
        /// </summary>
        /// <param name="provider">The provider instance</param>
        /// <param name="properties">The list of properties to be set</param>
        private static void SetProviderProperties(IDecorateAccount provider, string[] properties)
        {
            // Index 0 holds the "class;assembly" line, so properties start at the second line.
            for (int i = 1; i < properties.Length; i++)
            {
                // Each property line is "name|value"; a name that repeats makes Dictionary.Add
                // throw.
                string[] nameValuePair = properties[i].Split('|');

                provider.Properties.Add(nameValuePair[0], nameValuePair[1]);
            }
        }

        #endregion

        #region IRatingsEnvironment Members

        public string LobUserProviderClass
        {
            get { return _lobUserProviderClass; }
        }

        public string LobUserProviderAssemblyName
        {
            get { return _lobUserProviderAssemblyName; }
        }

        /// <summary>
        /// The property provider - this is simply an aggregator of one provider on a
        /// number of child providers.
        /// </summary>
        public IDecorateAccount UserPropertyProvider
        {
            get { return _propertyProvider; }
        }

        /// <summary>
        /// Create an instance of a RatingStore persistence class that's dedicated to the content source
        /// </summary>
        /// <param name="contentSourceId">A content source id</param>
        /// <returns>An instance of a RatingStore object</returns>
        public RatingStore GetRatingStore(string contentSourceId)
        {
            // Identifiers of the form "{a}@{b}" get a MossRatingStore built from both parts;
            // anything else gets a plain RatingStore.
            if (contentSourceId.IndexOf("}@{", StringComparison.Ordinal) > -1)
            {
                var contentSourceKeys = contentSourceId.Split('@');

                // The part after '@' goes in as the third argument and the part before '@' as the
                // fourth.
                return new MossRatingStore(contentSourceId, _connectionString, contentSourceKeys[1], contentSourceKeys[0]);
            }
            else
            {
                return new RatingStore(contentSourceId, _connectionString);
            }
        }

        #endregion


        #region Retrieve Central Admin Site
        
        /// <summary>
        /// Retrieve the Central Admin Site
        /// </summary>
        /// <param name="site">Any site collection in the farm</param>
        /// <returns>SPSite of the root site collection on the central admin web application of the farm.</returns>
        private static SPSite GetCentralAdminRootSite(SPSite site)
        {
            SPSite centralAdminSite = null;

            // Get access to the same WebApplication and Farm that the site actually resides in.
            SPWebApplication webApplication = site.WebApplication;
            SPFarm farm = webApplication.Farm;

            // Inspect all the servers in the farm looking for the CentralAdmin web application
            // once we find it, get access to the SPSite object
            foreach (SPServer server in farm.Servers)
            {
                string doNothingWithNameButItIsUsefullToInspectDuringInteractiveDebugging = server.Name;
                // Only web service instances are checked, since the administration web application
                // is found among their web applications.
                foreach (SPServiceInstance serviceInstance in server.ServiceInstances)
                {
                    if (serviceInstance.Service is SPWebService)
                    {
                        foreach (SPWebApplication webApp in ((SPWebService)serviceInstance.Service).WebApplications)
                        {
                            if (webApp.IsAdministrationWebApplication)
                            {
                                // Each later match replaces this value, so the last administration
                                // web application found wins; the site opened for an earlier match
                                // is disposed first. null comes back if none is found.
                                if (centralAdminSite != null)
                                {
                                    centralAdminSite.Dispose();
                                }
                                centralAdminSite = webApp.Sites[0];
                            }
                        }
                    }
                }
            }

            return centralAdminSite;
        }
        #endregion
    }
}
