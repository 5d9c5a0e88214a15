/*
 * Adds and removes a web.config entry as a SharePoint feature is turned on and off. On activation,
 * one entry is recorded that ensures an httpHandlers child for ScriptResource.axd, with this
 * class's full name as its owner. On deactivation, every entry with that owner is found and
 * removed. In both cases the content service is saved with Update before
 * ApplyWebConfigModifications writes the change to the web.config files.
 */
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Security;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;

namespace Microsoft.MSIT.Foundation.SilverLight
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation and uninstallation.
    /// </summary>
    class SilverLightFoundationFeatureReceiverWebApp : SPFeatureReceiver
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
            // Matching entries are copied into a separate list first, because removing items from
            // the collection while looping over it would break the loop.
            List<SPWebConfigModification> lstMods = new List<SPWebConfigModification>();
            foreach (SPWebConfigModification mod in SPWebService.ContentService.WebConfigModifications)
            {
                // The owner string is the only link to the entries AddModifications created, so
                // renaming or moving this class would leave earlier entries in place.
                if (mod.Owner == this.GetType().FullName)
                {
                    lstMods.Add(mod);
                }
            }

            foreach (SPWebConfigModification mod in lstMods)
            {
                SPWebService.ContentService.WebConfigModifications.Remove(mod);
            }

            SPWebService.ContentService.Update();
            SPWebService.ContentService.ApplyWebConfigModifications();
        }
        private void AddModifications(SPWebApplication webApp)
        {
            SPWebConfigModification newMod = new SPWebConfigModification();
            newMod.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode;
            newMod.Path = "/configuration/system.web/httpHandlers";
            // Name is an XPath under Path that identifies the node, and EnsureChildNode adds Value
            // only when no node matches it, so activating again does not add a second handler.
            newMod.Name = "add[@path=\"ScriptResource.axd\"]";
            newMod.Value = "<add verb=\"GET,HEAD\" path=\"ScriptResource.axd\" type=\"System.Web.Handlers.ScriptResourceHandler, System.Web.Extensions, Version=3.5.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35\" validate=\"false\"/>";
            newMod.Owner = this.GetType().FullName;

            SPWebService.ContentService.WebConfigModifications.Add(newMod);
            SPWebService.ContentService.Update();
            SPWebService.ContentService.ApplyWebConfigModifications();
        }

    }
}
