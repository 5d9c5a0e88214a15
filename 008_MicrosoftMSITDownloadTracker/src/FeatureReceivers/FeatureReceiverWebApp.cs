/*
 * Adds the httpModules entry that loads DownloadTrackerHttpModule into the web application's
 * web.config, and removes it again. The Owner value set when adding is what the removal matches
 * on. Both paths persist the change with Update and then push it to the servers with
 * ApplyWebConfigModifications.
 */
using System;
using System.IO;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.MSIT.DownloadTracker.Global;
using System.Collections.Generic;

namespace Microsoft.MSIT.DownloadTracker.FeatureReceivers
{
    class FeatureReceiverWebApp : SPFeatureReceiver
    {
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            AddModifications(properties.Feature.Parent as SPWebApplication);
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            RemoveModifications(properties.Feature.Parent as SPWebApplication);
        }

        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
        }

        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
        }

        private void RemoveModifications(SPWebApplication webApp)
        {
            // Matches are collected first because removing from WebConfigModifications while
            // enumerating it would break the enumerator.
            List<SPWebConfigModification> modifications = new List<SPWebConfigModification>();

            foreach (SPWebConfigModification modification in webApp.WebConfigModifications)
            {
                if (modification.Owner == this.GetType().FullName) {
                    modifications.Add(modification);
                }
            }

            foreach (SPWebConfigModification mod in modifications)
            {
                webApp.WebConfigModifications.Remove(mod);
            }

            // Update saves the changed collection, and ApplyWebConfigModifications then rewrites
            // web.config from it.
            webApp.Update();
            webApp.WebService.ApplyWebConfigModifications();
        }

        private void AddModifications(SPWebApplication webApp)
        {

            SPWebConfigModification modification = new SPWebConfigModification();

            // EnsureChildNode adds the node under Path only when the Name XPath matches nothing,
            // so activating again does not add a duplicate entry.
            modification.Type = Microsoft.SharePoint.Administration.SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode;
            modification.Path = "/configuration/system.web/httpModules";
            modification.Name = "add[@name=\"DownloadTrackerHttpModule\"]";
            modification.Value = "<add name=\"DownloadTrackerHttpModule\" type=\"Microsoft.MSIT.DownloadTracker.DownloadTrackerHttpModule, Microsoft.MSIT.DownloadTracker, Version=1.0.0.0, Culture=neutral, PublicKeyToken=039e36666027bfc6\"  />";
            // This owner string must match the filter in RemoveModifications, or deactivation will
            // not find the entry.
            modification.Owner = this.GetType().FullName;

            webApp.WebConfigModifications.Add(modification);
            webApp.Update();
            webApp.WebService.ApplyWebConfigModifications();
        }
    }
}
