/*
 * On farm feature activation, makes sure the download tracker configuration list exists on the
 * Central Administration root site. If it is missing, it is created and seeded with a connection
 * string and an empty list of opted-out file extensions. Existence is tested by indexing the list
 * by title, where ArgumentException means it is absent. SetConfiguration then creates the list and
 * writes both keys. The other feature events do nothing.
 */
using System;
using System.Security.Permissions;
using System.Web;
using Microsoft.MSIT.DownloadTracker.Configuration;
using Microsoft.MSIT.DownloadTracker.ErrorHandling;
using Microsoft.MSIT.DownloadTracker.EventReceivers;
using Microsoft.MSIT.DownloadTracker.Global;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Administration.Claims;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebPartPages.Communication;
using System.Collections.Generic;

namespace Microsoft.MSIT.DownloadTracker.FeatureReceivers
{
    class FeatureReceiverFarm : SPFeatureReceiver
    {
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {            
            CreateConfigurationStoreList(SPFarm.Local);
        }

        private static void CreateConfigurationStoreList(SPFarm farm)
        {
            SPSite site = GlobalFunctions.GetCentralAdminRootSite(farm);
            using (SPWeb web = site.RootWeb)
            {
                try
                {
                    SPList list = web.Lists[GlobalConstants.DT_CONFIG_LIST_NAME];
                }
                catch (ArgumentException)
                {                    
                    ConfigurationManager manager = new ConfigurationManager();

                    Dictionary<string, string> data = new Dictionary<string, string>();
                    // These are starting values. The branch runs only when the list is missing, so
                    // settings already stored are never overwritten here.
                    data.Add("connectionString", GlobalConstants.CONNECTION_STRING);
                    data.Add("OptOutFileExtensions", string.Empty);

                    // With no SPContext, which means no current web request, AllowUnsafeUpdates is
                    // turned on for the write. Within a request the overload that leaves it off is
                    // used.
                    if (SPContext.Current != null)
                    {
                        manager.SetConfiguration(site, GlobalConstants.DT_CONFIG_LIST_NAME, GlobalConstants.DT_CONFIGURATION_NAME, data);
                    }
                    else
                    {
                        manager.SetConfiguration(site, GlobalConstants.DT_CONFIG_LIST_NAME, GlobalConstants.DT_CONFIGURATION_NAME, data, true);
                    }
                }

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
