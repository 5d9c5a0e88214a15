using System;
using System.Linq;
using Microsoft.SharePoint;
using System.Security.Permissions;

namespace Microsoft.MSIT.AjaxCommentBoard
{
    /// <summary>
    /// Installation receiver
    /// </summary>
    public class InstallationReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// feature activated
        /// </summary>
        /// <param name="properties">sharepoint object</param>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            // No Code Needed
        }

        /// <summary>
        /// featuring deactivating
        /// </summary>
        /// <param name="properties">sharepoint object</param>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            // No Code Needed
        }

        /// <summary>
        /// feature installed
        /// </summary>
        /// <param name="properties">sharepoint object</param>
        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
            //No Code Needed
        }

        /// <summary>
        /// on feature unloading
        /// </summary>
        /// <param name="properties">sharepoint object</param>
        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
            //No Code Needed
        }

        #region private members

        /// <summary>
        /// Add permissions to the list to be able to write to the list
        /// </summary>
        /// <param name="properties">sharepoint collection object</param>
        private void AddListPermissions(SPFeatureReceiverProperties properties)
        {
            // For a feature whose parent is not an SPWeb, webFolder is null. ListExists then
            // catches the resulting exception and returns false, so nothing is changed.
            SPWeb webFolder = properties.Feature.Parent as SPWeb;
            if (this.ListExists(webFolder, "AjaxCommentBoardList"))
            {
                SPList list = webFolder.Lists["AjaxCommentBoardList"];
                // The same account string is used as both login and display name, with empty email
                // and notes.
                SPRoleAssignment roleAssignment = new SPRoleAssignment("NT AUTHORITY\\authenticated users", string.Empty, "NT AUTHORITY\\authenticated users", string.Empty);
                SPRoleDefinition roleDefinition = webFolder.RoleDefinitions.GetByType(SPRoleType.Contributor);
                
                // Guards against adding the Contributor binding twice.
                if (!roleAssignment.RoleDefinitionBindings.Contains(roleDefinition))
                {
                    roleAssignment.RoleDefinitionBindings.Add(roleDefinition);
                }

                if (list.HasUniqueRoleAssignments == false)
                {
                    // Passing false does not copy the parent web's role assignments onto the list.
                    list.BreakRoleInheritance(false);
                }

                list.RoleAssignments.Add(roleAssignment);
                // The new permissions take effect only after Update.
                list.Update();
            }
        }

        /// <summary>
        /// check if the list exists
        /// </summary>
        /// <param name="web">sharepoint object</param>
        /// <param name="listName">list name</param>
        /// <returns>True or false</returns>
        private bool ListExists(SPWeb web, string listName)
        {
            // check if the list exists on the web
            try
            {
                // if the list exists then web.Lists[] will 
                // return SPList object that represents list
                SPList list = web.Lists[listName];
                // The string indexer throws for a missing list, so reaching this line means the
                // lookup succeeded.
                return list != null;
            }
            catch
            {
                // Any lookup failure, including a null web, is reported as a missing list.
                return false;

            }

        }

        #endregion
    }
}
