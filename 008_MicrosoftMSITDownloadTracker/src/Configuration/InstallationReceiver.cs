/*
 * When a site-collection-scoped feature is activated, creates the default configuration list if
 * probing for it throws. Activations with any other parent return at once. The other feature
 * events do nothing.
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
    public class InstallationReceiver : SPFeatureReceiver
    {        
        [SharePointPermission(System.Security.Permissions.SecurityAction.InheritanceDemand, ObjectModel = true)]
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            // The parent is checked after the cast, so a web-scoped activation returns without
            // touching any list.
            SPSite site = properties.Feature.Parent as SPSite; 
            if (site == null)
                return;
            
            try
            {
                // The list lookup only tests whether the list exists and its result is not used.
                // The opened web is disposed by the using block.
                using (SPWeb web = site.OpenWeb())
                {
                    SPList list = web.Lists[Constants.ConfigurationList];
                }
            }
            catch
            {   
                //Configuration List doesn't exist
                ConfigurationManager.CreateConfigurationList(properties.Feature.Parent as SPSite, Constants.ConfigurationList);                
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
