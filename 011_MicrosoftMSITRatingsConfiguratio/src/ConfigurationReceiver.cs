/*
 * Turns a feature's property bag into stored configuration entries when the feature is activated.
 * Activation resolves the site collection, makes sure the default configuration list exists,
 * copies every feature property into a dictionary, and pulls out the required ConfigurationName
 * and the optional ConfigurationListName. The remaining pairs go to
 * ConfigurationManager.SetConfiguration under that name. The deactivation, install and uninstall
 * handlers do nothing.
 */
using System.Collections.Generic;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;

namespace Microsoft.MSIT.Ratings.Configuration
{
    [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
    public class ConfigurationReceiver : Microsoft.SharePoint.SPFeatureReceiver
    {
        /// <summary>
        /// Uploads configuration information specified in the feature propertyBag to the ConfigurationData list in the RootWeb of
        /// the site collection in which this feature is scoped.
        /// </summary>
        /// <exception cref="SPException">Thrown if the ConfigurationName element is not specified.</exception>
        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        public override void FeatureActivated(Microsoft.SharePoint.SPFeatureReceiverProperties properties)
        {
            SPSite site = null;
            // A web-scoped feature writes into its site collection; for any other parent the cast
            // yields the parent as an SPSite, or null if it is not one.
            if (properties.Feature.Parent is SPWeb)
            {
                site = ((SPWeb)properties.Feature.Parent).Site;
            }
            else
            {
                site = properties.Feature.Parent as SPSite;
            }

            // Only the default list is checked here; a custom list named by ConfigurationListName
            // is created later by SetConfiguration if it is missing.
            CreateConfigurationList(properties, site);

            string configurationName = null;
            string listName = Constants.ConfigurationList;

            // Get the values from the propertyBag and add them to a Dictionary<string, string>
            Dictionary<string, string> configurationData = new Dictionary<string,string>();
            foreach (SPFeatureProperty prop in properties.Feature.Properties)
            {
                configurationData.Add(prop.Name, prop.Value);
            }

            // ensure the required element, ConfigurationName has been provided
            if (!configurationData.ContainsKey("ConfigurationName") || string.IsNullOrEmpty(configurationData["ConfigurationName"]))
            {
                throw new SPException("The ConfigurationName element must be set to use the ConfigurationReceiver.");
            }

            // Both control keys are removed so they are not stored as configuration entries
            // themselves.
            configurationName = configurationData["ConfigurationName"];
            configurationData.Remove("ConfigurationName");

            if (configurationData.ContainsKey("ConfigurationListName"))
            {
                if (!string.IsNullOrEmpty(configurationData["ConfigurationListName"]))
                {
                    // An empty ConfigurationListName falls back to the default list, but the key
                    // is still removed.
                    listName = configurationData["ConfigurationListName"];
                }
                configurationData.Remove("ConfigurationListName");
            }

            // save the configuration setting
            ConfigurationManager configResolver = new ConfigurationManager();
            // KeepCurrent leaves values that are already stored untouched on reactivation, so only
            // keys not yet in the list are added; true allows unsafe updates only for this write.
            configResolver.SetConfiguration(site, listName, configurationName, ConfigurationUpdateMode.KeepCurrent, configurationData, true);
        }

        private static void CreateConfigurationList(SPFeatureReceiverProperties properties, SPSite site)
        {
            try
            {
                // The web is opened only to probe for the list and is disposed right away; the
                // indexer throws when the list is absent.
                using (SPWeb rootWeb = site.OpenWeb())
                {
                    SPList list = rootWeb.Lists[Constants.ConfigurationList];
                }
            }
            catch
            {
                // Any exception from the lookup, not only a missing list, leads to a creation
                // attempt.
                ConfigurationManager.CreateConfigurationList(site, Constants.ConfigurationList);
            }
        }

        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        public override void FeatureDeactivating(Microsoft.SharePoint.SPFeatureReceiverProperties properties)
        {
        }

        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        public override void FeatureInstalled(Microsoft.SharePoint.SPFeatureReceiverProperties properties)
        {
        }

        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        public override void FeatureUninstalling(Microsoft.SharePoint.SPFeatureReceiverProperties properties)
        {
        }
    }
}
