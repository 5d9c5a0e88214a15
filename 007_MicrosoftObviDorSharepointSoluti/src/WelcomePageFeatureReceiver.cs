/*
 * On activation, sets the publishing welcome page of the feature's parent web from an XML file
 * named by the feature's ConfigFile property. The name attribute of the first Page element is
 * matched against file names in the Pages list, and the first match becomes the default page.
 */
using Microsoft.SharePoint;
using System.IO;
using System.Xml;
using Microsoft.SharePoint.Publishing;


namespace Microsoft.ObviDor.Sharepoint.Solutions
{
    public class WelcomePageFeatureReceiver : SPFeatureReceiver
    {
        private SPWeb _hostWeb;
        private PublishingWeb _web;

        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            XmlReader reader = null;

            try
            {

                string configPath = properties.Definition.RootDirectory + "\\" + properties.Feature.Properties["ConfigFile"].Value;

                XmlReaderSettings settings = new XmlReaderSettings();
                // With CloseInput set, closing the reader in the finally block also releases the
                // file stream opened below.
                settings.CloseInput = true;
                reader = XmlReader.Create(File.Open(configPath, FileMode.Open, FileAccess.Read, FileShare.Read), settings);

                // If the file has no Page element, the web is left unchanged.
                if (reader.ReadToFollowing("Page"))
                {
                    _hostWeb = (properties.Feature.Parent as SPWeb);
                    _web = PublishingWeb.GetPublishingWeb(_hostWeb);
            
                    foreach (SPListItem page in _hostWeb.Lists["Pages"].Items)
                    {
                        if (page.File.Name == reader.GetAttribute("name"))
                        {
                            // Update saves the new default page, and the break means only the
                            // first matching file is used.
                            _web.DefaultPage = page.File;
                            _web.Update();
                            break;
                        }
                    }
                }
            }
            finally
            {
                if (reader != null) reader.Close();
            }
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
