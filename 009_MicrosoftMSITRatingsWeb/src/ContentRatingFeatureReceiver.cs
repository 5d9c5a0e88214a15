/*
 * Handles SharePoint feature events for content rating. Activation is passed on to the
 * ConfigurationReceiver base implementation. Deactivation, installation and uninstallation are
 * overridden with empty bodies, so these three events do nothing here.
 */
namespace Microsoft.MSIT.Ratings.Web
{
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Security;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Workflow;
    using Microsoft.MSIT.Ratings.Configuration;

    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation and uninstallation.
    /// </summary>

    class ContentRatingFeatureReceiver : ConfigurationReceiver
    {
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            base.FeatureActivated(properties);
        }


        /// <summary>
        /// The empty body replaces the base class handling, and nothing runs when the feature is
        /// deactivated.
        /// </summary>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
        }


        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
        }


        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
        }
    }
}
