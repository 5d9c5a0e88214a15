/*
 * On feature activation, makes sure the default configuration list exists, then writes the
 * feature's properties as configuration entries with KeepCurrent, so values already stored are
 * kept. The ConfigurationName property is required and names the entry group. An optional
 * ConfigurationListName sends the write to another list. Both are removed from the data before
 * writing. The other feature events do nothing.
 */
using System.Collections.Generic;
using Microsoft.MSIT.DownloadTracker.Configuration;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;

namespace Microsoft.MSIT.DownloadTracker.Configuration
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    [SharePointPermission(System.Security.Permissions.SecurityAction.LinkDemand, ObjectModel = true)]    
    public class ConfigurationReceiver : SPFeatureReceiver
    {        
        [SharePointPermission(System.Security.Permissions.SecurityAction.InheritanceDemand, ObjectModel = true)]
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            SPSite site = null;

            // A web-scoped feature uses its web's site collection. For any other scope the parent
            // is cast to SPSite, which gives null when the parent is not a site.
            if (properties.Feature.Parent is SPWeb)
            {
                site = ((SPWeb)properties.Feature.Parent).Site;
            }
            else
            {
                site = properties.Feature.Parent as SPSite;
            }

            CreateConfigurationList(properties, site);

            string configurationName = null;
            string configurationListName = Constants.ConfigurationList;
            Dictionary<string, string> configData = new Dictionary<string, string>();
            
            //Load each of the config items into our dictionary
            foreach (SPFeatureProperty property in properties.Feature.Properties)
            {
                configData.Add(property.Name, property.Value);
            }

            if (!configData.ContainsKey("ConfigurationName") || string.IsNullOrEmpty(configData["ConfigurationName"]))
            {
                throw new SPException("The ConfigurationName element must be set to use the ConfigurationReceiver.");
            }

            //Remove ConfigurationName from dictionary
            configurationName = configData["ConfigurationName"];
            // Example: properties ConfigurationName=Mail and Server=x give the name Mail and the
            // data {Server: x}.
            configData.Remove("ConfigurationName");

            // An empty ConfigurationListName is still removed from the data, and the default list
            // name is kept.
            if (configData.ContainsKey("ConfigurationListName"))
            {
                if (!string.IsNullOrEmpty(configData["ConfigurationListName"]))
                {
                    configurationListName = configData["ConfigurationListName"];
                }
                configData.Remove("ConfigurationListName");
            }

            ConfigurationManager manager = new ConfigurationManager();
            // KeepCurrent leaves values of keys already stored under this name. Only new keys are
            // added, and a target list that is missing is created by SetConfiguration.
            manager.SetConfiguration(site, configurationListName, configurationName, ConfigurationUpdateMode.KeepCurrent, configData);
        }

        /// <summary>
        /// Probes for the default list through a web opened from the site. Any exception from the
        /// probe leads to creating the list on the root web.
        /// </summary>
        private static void CreateConfigurationList(SPFeatureReceiverProperties properties, SPSite site)
        {            
            try
            {
                using (SPWeb web = site.OpenWeb())
                {
                    SPList list = web.Lists[Constants.ConfigurationList];
                }
            }
            catch
            {
                //Configuration List doesn't exist
                ConfigurationManager.CreateConfigurationList(site, Constants.ConfigurationList);                
            }
        }

        [SharePointPermission(System.Security.Permissions.SecurityAction.InheritanceDemand, ObjectModel = true)]
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            
        }
        
        [SharePointPermission(System.Security.Permissions.SecurityAction.InheritanceDemand, ObjectModel = true)]
        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
            
        }

        [SharePointPermission(System.Security.Permissions.SecurityAction.InheritanceDemand, ObjectModel = true)]
        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
            
        }
    }
}
