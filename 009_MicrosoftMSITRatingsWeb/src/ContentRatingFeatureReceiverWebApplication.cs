/*
 * Adds two HTTP handler entries to the web.config of the web application that the feature is
 * activated on, and takes them out again on deactivation. Each entry is tagged with this
 * receiver's full type name as its owner. Removal selects entries by that same string, so adding
 * and removing stay paired only while the class keeps its name and namespace. Each change is saved
 * with Update and then written out with ApplyWebConfigModifications. A failure in either direction
 * is logged and swallowed, so activation or deactivation still completes.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Administration;
using System.Security.Permissions;
using System.Reflection;
using Microsoft.MSIT.AjaxCommentBoard;

namespace Microsoft.MSIT.Ratings.Web
{
    class ContentRatingFeatureReceiverWebApplication : SPFeatureReceiver
    {

        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {            
            try
            {
                // For a feature scoped to a web application, the feature's parent is that web
                // application, which the cast recovers.
                AddModifications(properties.Feature.Parent as SPWebApplication);                
            }
            catch (Exception ex)
            {
                Utility.Log(System.Diagnostics.EventLogEntryType.Information,  string.Format(System.Globalization.CultureInfo.InvariantCulture, "EVENT FAILURE IN WEB APP. Message: {0}  Stack trace: {1}", ex.Message, ex.StackTrace));
            }
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            try
            {
                RemoveModifications(properties.Feature.Parent as SPWebApplication);
            }
            catch (Exception ex)
            {
                Utility.Log(System.Diagnostics.EventLogEntryType.Information,   string.Format(System.Globalization.CultureInfo.InvariantCulture, "EVENT FAILURE IN WEB APP. Message: {0}  Stack trace: {1}", ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Install and uninstall do nothing. The handler entries go away only when the feature is
        /// deactivated.
        /// </summary>
        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {

            
           
        }
        

        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {       
            
        }

        private void RemoveModifications(SPWebApplication webApp)
        {            
            // Matches are gathered into a separate list first because removing items from
            // WebConfigModifications while enumerating it would invalidate the foreach enumerator.
            List<SPWebConfigModification> modificationCollection = new List<SPWebConfigModification>();


            foreach (SPWebConfigModification mod in webApp.WebConfigModifications)
            {
                // Entries added by other owners are never touched. If the class is renamed,
                // entries saved under the old name are no longer found here.
                if (mod.Owner == this.GetType().FullName)
                {
                    modificationCollection.Add(mod);
                }
            }

            foreach (SPWebConfigModification mod in modificationCollection)
            {                
                webApp.WebConfigModifications.Remove(mod);
            }

            // Apply
            webApp.Update();
            // Update persists the shortened collection. ApplyWebConfigModifications rewrites the
            // web.config files so the handlers are actually removed.
            webApp.WebService.ApplyWebConfigModifications();
        }

        /// <summary>
        /// The modifications are added to the parent web application only, so other web
        /// applications keep or lack the handlers as their own activation says.
        /// </summary>
        private void AddModifications(SPWebApplication webApp)
        {

            SPWebConfigModification modification = new SPWebConfigModification();

            // EnsureChildNode uses Name as an XPath to look for an existing node, so activating
            // twice does not add a second entry. The Name has to select exactly the element that
            // Value creates.
            modification.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode;
            modification.Path = "/configuration/system.web/httpHandlers";
            modification.Name = @"add[@path=""*.Ratings/*,*.Ratings/*/*,*.Ratings/*/*/*,*.Ratings/*/*/*/*,*.Ratings/*/*/*/*/*,*.Ratings/*/*/*/*/*/*""]";
            modification.Value = @"<add path=""*.Ratings/*,*.Ratings/*/*,*.Ratings/*/*/*,*.Ratings/*/*/*/*,*.Ratings/*/*/*/*/*,*.Ratings/*/*/*/*/*/*"" type=""Microsoft.MSIT.Ratings.Web.WebService.HttpHandler,Microsoft.MSIT.Ratings.Web, Version=1.0.0.0, Culture=neutral,PublicKeyToken=039e36666027bfc6"" verb=""*"" />";
            modification.Owner = this.GetType().FullName;

            webApp.WebConfigModifications.Add(modification);
            // Update after each Add saves the modification list before the next entry is built.
            webApp.Update();

            modification = new SPWebConfigModification();

            modification.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode;
            modification.Path = "/configuration/system.web/httpHandlers";
            modification.Name = @"add[@path=""*AjaxCommentBoard/PostAjaxComments.ashx""]";
            // The type and assembly names come from typeof, so the entry follows the referenced
            // comment board assembly rather than a fixed string.
            modification.Value = string.Format("<add path=\"*AjaxCommentBoard/PostAjaxComments.ashx\" type=\"{0},{1}\" verb=\"*\"/>", typeof(PostAjaxComments).FullName, typeof(PostAjaxComments).Assembly.FullName);
            modification.Owner = this.GetType().FullName;

            webApp.WebConfigModifications.Add(modification);
            webApp.Update();

          
            
            // One apply call writes both entries into web.config.
            webApp.WebService.ApplyWebConfigModifications();
        }



    }
}
