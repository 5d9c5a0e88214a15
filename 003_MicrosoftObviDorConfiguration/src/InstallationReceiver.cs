using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.WebPartPages;

namespace Microsoft.ObviDor.Configuration {
    /// <summary>
    /// Initializes a configuration list on feature activation if one doesn't already exist.
    /// </summary>
    public class InstallationReceiver : SPFeatureReceiver {
        /// <summary>
        /// This method is called after the feature is activated
        /// </summary>
        /// <param name="properties">The properties of the feature scope</param>
        public override void FeatureActivated(SPFeatureReceiverProperties properties) {

            // Only site-collection-scoped activation creates the list. Web-scoped activation
            // returns without doing anything.
            SPSite site = properties.Feature.Parent as SPSite;

            // Do not initialize if not in a site.
            if (site == null) {
                return;
            }

            try {
                // Check for existing configuration list in the root web, where it is created.
                // The lookup is only a probe for existence. The indexer throws when the list
                // is missing, which sends control to the catch that creates it.
                SPList list = site.RootWeb.Lists[Constants.ConfigurationList];

            }
            catch {
                // If no configuration list, create one.
                ConfigurationManager.CreateConfigurationList(properties.Feature.Parent as SPSite, Constants.ConfigurationList);
            }
        }

        /// <summary>
        /// This method is called before the feature is deactivated
        /// </summary>
        /// <param name="properties">The properties of the feature scope</param>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties) {
            // Nothing happens.
        }

        /// <summary>
        /// This method is called after the feature is installed
        /// </summary>
        /// <param name="properties">The properties of the feature scope</param>
        public override void FeatureInstalled(SPFeatureReceiverProperties properties) {
            // Nothing happens.
        }

        /// <summary>
        /// This method is called before the feature is uninstalled
        /// </summary>
        /// <param name="properties">The properties of the feature scope</param>
        public override void FeatureUninstalling(SPFeatureReceiverProperties properties) {
            // Nothing happens.
        }
    }
}
