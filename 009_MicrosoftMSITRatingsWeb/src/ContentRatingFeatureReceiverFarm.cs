/*
 * On farm-level activation, makes sure the central administration root site has the ratings store
 * configuration list, and fills it with default settings only when it is missing. The list is
 * treated as missing when the title lookup raises an ArgumentException; only that path writes the
 * defaults. Any other failure goes up to FeatureActivated, which logs it and lets activation
 * finish. Deactivation and uninstall leave the list and its settings in place.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Administration;
using System.Security.Permissions;
using Microsoft.MSIT.Ratings.Configuration;
using Microsoft.MSIT.Ratings.Web.WebService;


namespace Microsoft.MSIT.Ratings.Web
{
    class ContentRatingFeatureReceiverFarm : SPFeatureReceiver
    {
       
        
        /// <summary>
        /// The handler catches every exception, so a failed list creation does not stop the feature
        /// from activating; the failure appears only in the log entry.
        /// </summary>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            try
            {
                CreateConfigurationStoreList(SPFarm.Local);
            }
            catch (Exception ex)
            {
                Utility.Log(System.Diagnostics.EventLogEntryType.Information,  string.Format(System.Globalization.CultureInfo.InvariantCulture, "EVENT FAILURE IN FARM. Message: {0}  Stack trace: {1}", ex.Message, ex.StackTrace));
            }
        }
        
        private static void CreateConfigurationStoreList(SPFarm farm)
        {

            SPSite centralAdminRootSite = WebService.Utility.GetCentralAdminRootSite(farm);

            // The using block disposes the root web when the lookup or creation ends.
            using (SPWeb rootWeb = centralAdminRootSite.RootWeb)
            {

                try
                {
                    // The returned list is not used. The lookup only tests whether a list with
                    // this title exists.
                    SPList confList = rootWeb.Lists["Content Rating Store Configuration Settings"];
                }
                catch (System.ArgumentException)
                {

                    //create a config list
                    ConfigurationManager cm = new ConfigurationManager();

                    // The "Store" group holds three settings: the database connection string, the
                    // LOB user id provider as "type; assembly", and the config cache timeout.
                    Dictionary<string, string> oSettings = new Dictionary<string, string>();

                    oSettings.Add("connectionString", "Data Source=<SERVER>;Initial Catalog=RatingStore;Integrated Security=SSPI;");
                    oSettings.Add("LobUserProvider", "Microsoft.MSIT.Ratings.Web.WebService.DefaultLobUserIdProvider; Microsoft.MSIT.Ratings.Web, Version=1.0.0.0, Culture=neutral, PublicKeyToken=039e36666027bfc6");
                    oSettings.Add("ConfigCacheTimeout", "0");

                    cm.SetConfiguration(centralAdminRootSite, "Content Rating Store Configuration Settings", "Store", oSettings, true);

                    // A fresh dictionary keeps the store keys out of the "UserPropertyProvider"
                    // group, which is written to the same list.
                    oSettings = new Dictionary<string, string>();
                    oSettings.Add("User Property Provider", "Microsoft.MSIT.Ratings.PropertyProviders.UserInfoListPropertyProvider; Microsoft.MSIT.Ratings.PropertyProviders, Version=1.0.0.0, Culture=neutral, PublicKeyToken=039e36666027bfc6");
                    cm.SetConfiguration(centralAdminRootSite, "Content Rating Store Configuration Settings", "UserPropertyProvider", oSettings, true);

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
