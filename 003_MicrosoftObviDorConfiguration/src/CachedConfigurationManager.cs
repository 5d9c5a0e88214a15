using System.Collections.Generic;
using Microsoft.SharePoint;
using System.Web;
using System;
using System.Web.Caching;

namespace Microsoft.ObviDor.Configuration {
    /// <summary>
    /// Manages configuration values from a SharePoint list, caching results.
    /// </summary>
    public class CachedConfigurationManager : ConfigurationManager {

        /// <summary>
        /// Retrieves configuration settings from a SharePoint list.
        /// </summary>
        /// <param name="site">The SharePoint site in which the configuration list is located.</param>
        /// <param name="listName">The name of the configuration list to use.</param>
        /// <param name="configurationName">The name of the configuration setting to retrieve.</param>
        /// <returns>A dictionary containing the settings stored in the list where the key value is the setting name and dictionary
        /// value is the setting value.</returns>
        public override Dictionary<string, string> GetConfiguration(SPSite site, string listName, string configurationName) {
            if (HttpContext.Current != null) {

                // The cache key includes the list name, so the same configuration name in
                // different lists is cached separately.
                string cacheKey = GetCacheKey(listName, configurationName);

                Dictionary<string, string> configurationData = HttpContext.Current.Cache[cacheKey] as Dictionary<string, string>;

                // A miss, expiry or eviction reloads from the list. The cached dictionary instance
                // itself is returned, so callers share it.
                if (configurationData == null) {
                    configurationData = base.GetConfiguration(site, listName, configurationName);

                    int duration = Constants.DefaultCacheDurationMinutes;
                    // The lifetime can be set by a setting in the same configuration, e.g. "30"
                    // caches it for 30 minutes. Text that does not parse falls back to 10 minutes.
                    if (configurationData.ContainsKey(Constants.ConfigurationCacheDurationKey)) {
                        if (!int.TryParse(configurationData[Constants.ConfigurationCacheDurationKey], out duration)) {
                            duration = Constants.DefaultCacheDurationMinutes;
                        }
                    }

                    // Add leaves an existing entry untouched if another request cached the same
                    // key in the meantime.
                    HttpContext.Current.Cache.Add(cacheKey,
                                    configurationData,
                                    null,
                                    DateTime.Now.AddMinutes(duration),
                                    Cache.NoSlidingExpiration,
                                    CacheItemPriority.Low, null);

                }

                return configurationData;
            }
            else {
                // Without an HTTP context, as in timer jobs or feature receivers, every call reads
                // the list directly.
                return base.GetConfiguration(site, listName, configurationName);
            }
        }


        /// <summary>
        /// Updates configuration settings in a SharePoint list.
        /// </summary>
        /// <param name="site">The SharePoint site in which the configuration list is located.</param>
        /// <param name="listName">The name of the configuration list to update.</param>
        /// <param name="configurationName">The name of the configuration setting to update.</param>
        /// <param name="updateMode">A <see cref="ConfigurationUpdateMode"/> enumeration specifying how the list should be updated.</param>
        /// <param name="configurationData">The list of settings to update.</param>
        public override void SetConfiguration(SPSite site, string listName, string configurationName, ConfigurationUpdateMode updateMode, Dictionary<string, string> configurationData) {
            if (HttpContext.Current != null) {
                string cacheKey = GetCacheKey(listName, configurationName);
                // The entry is removed before writing, so the next read in this web application
                // reloads it. Caches in other processes expire only when their lifetime ends.
                HttpContext.Current.Cache.Remove(cacheKey);
            }

            base.SetConfiguration(site, listName, configurationName, updateMode, configurationData);
        }

        /// <summary>
        /// Retrieves the key by which a given configuration is stored in the HttpContext.Current.Cache object.
        /// </summary>
        /// <param name="listName">The configuration list that contains the configuration.</param>
        /// <param name="configurationName">The name of the stored configuration.</param>
        private static string GetCacheKey(string listName, string configurationName) {
            return string.Format("ConfigurationData_{0}_ConfigurationName_{1}", listName, configurationName);
        }
    }
}
