using System.Web;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.WebPartPages;

namespace Microsoft.ObviDor.Configuration {
    /// <summary>
    /// Used to initialize a SharePoint configuration from a feature
    /// </summary>
    public class ConfigurationReceiver : SPFeatureReceiver {
        #region Inherited Methods

        /// <summary>
        /// This method is called after the feature is activated
        /// </summary>
        /// <param name="properties">The properties of the feature scope</param>
        public override void FeatureActivated(SPFeatureReceiverProperties properties) {
            string configurationName = null;
            string configurationList = Constants.ConfigurationList;
            Dictionary<string, string> configurationData = new Dictionary<string,string>();

            foreach (SPFeatureProperty spfp in properties.Feature.Properties) {
                // Feature property names become setting keys. Add throws if two properties share a
                // name.
                configurationData.Add(spfp.Name, spfp.Value);
            }

            // ConfigurationName and ConfigurationListName are control properties and are removed,
            // so they are never stored as settings.
            if (!configurationData.ContainsKey("ConfigurationName") || string.IsNullOrEmpty(configurationData["ConfigurationName"])) {
                throw new SPException("The ConfigurationName element must be set to use the ConfigurationReceiver.");
            }

            configurationName = configurationData["ConfigurationName"];
            configurationData.Remove("ConfigurationName");


            if (configurationData.ContainsKey("ConfigurationListName")) {
                // An empty list name keeps the default list, but the property is still removed.
                if (!string.IsNullOrEmpty(configurationData["ConfigurationListName"])) {
                    configurationList = configurationData["ConfigurationListName"];
                }
                configurationData.Remove("ConfigurationListName");
            }

            SPSite site = null;
            // A web-scoped feature stores settings in its site collection. Any other parent that
            // is not an SPSite yields null, and SetConfiguration then throws.
            if (properties.Feature.Parent is SPWeb) {
                site = ((SPWeb)properties.Feature.Parent).Site;
            }
            else {
                site = properties.Feature.Parent as SPSite;
            }
            
            ConfigurationManager cm = new ConfigurationManager();
            // KeepCurrent means reactivation adds only new keys and never overwrites values
            // already edited in the list.
            cm.SetConfiguration(site, configurationList, configurationName, ConfigurationUpdateMode.KeepCurrent, configurationData);
        }
        

        /// <summary>
        /// This method is called before the feature is deactivated
        /// </summary>
        /// <param name="properties">The properties of the feature scope</param>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties) {
            //Nothing Happens
        }

        /// <summary>
        /// This method is called after the feature is installed
        /// </summary>
        /// <param name="properties">The properties of the feature scope</param>
        public override void FeatureInstalled(SPFeatureReceiverProperties properties) {
           //Nothing Happens
        }

        /// <summary>
        /// This method is called before the feature is uninstalled
        /// </summary>
        /// <param name="properties">The properties of the feature scope</param>
        public override void FeatureUninstalling(SPFeatureReceiverProperties properties) {
            //Nothing Happens
        }

        #endregion      
    }   
}
