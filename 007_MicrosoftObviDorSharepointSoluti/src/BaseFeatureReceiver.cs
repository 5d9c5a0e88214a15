/*
 * Feature receiver for a web-scoped feature: on activation it joins the feature folder path with
 * the feature's ConfigFile property and passes that file and the parent web to EnvSetup.
 * Deactivation, install and uninstall do nothing.
 */
using Microsoft.SharePoint;

namespace Microsoft.ObviDor.Sharepoint.Solutions
{
    public class BaseFeatureReceiver : SPFeatureReceiver
    {
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            SPWeb hostWeb = properties.Feature.Parent as SPWeb;

            string definitionPath = properties.Definition.RootDirectory;
            string configPath = properties.Feature.Properties["ConfigFile"].Value;

            EnvSetup setup = new EnvSetup(hostWeb, definitionPath + "\\" + configPath);
            setup.Run();
        }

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
