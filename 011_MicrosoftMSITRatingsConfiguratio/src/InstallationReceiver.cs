using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;

namespace Microsoft.MSIT.Ratings.Configuration
{
    /// <summary>
    /// Feature receiver that ensures the configuration list exists when the
    /// Feature is activated on a site collection.
    /// </summary>
    [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
    public class InstallationReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// Creates the configuration list in a given SPSite collection if it is missing.
        /// </summary>
        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            // Only site-collection scope is handled; activation at any other scope does nothing.
            SPSite site = properties.Feature.Parent as SPSite;
            if (site == null)
            {
                return;
            }

            try
            {
                // OpenWeb on an SPSite opens its root web, and the using block disposes that web.
                using (SPWeb rootWeb = site.OpenWeb())
                {
                    SPList list = rootWeb.Lists[Configuration.Constants.ConfigurationList];
                }
            }
            catch
            {
                // A failed lookup is treated as a missing list, and only the default list name is
                // ever created here.
                ConfigurationManager.CreateConfigurationList(properties.Feature.Parent as SPSite, Configuration.Constants.ConfigurationList);
            }
        }

        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            // do nothing.
        }

        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
            // do nothing
        }

        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
            // do nothing
        }

    }
}
