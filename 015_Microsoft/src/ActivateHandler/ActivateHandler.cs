using System;
using System.Collections;
using System.Diagnostics;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using System.Resources;
using Microsoft.ALTAVEX;


namespace ActivateHandler
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>

    public class ActivateHandler : SPFeatureReceiver
    {

        #region Members
        private static readonly string loggerSource = "PKS PodcastListActivationHandler";
        private Logger logger = Logger.CreateDefaultLogger(loggerSource);
        private readonly string assemblyName = "PKS.UpdateDurationThumbnailHandler,Version=1.0.0.0, Culture=neutral, PublicKeyToken=3a737f14c332a521";
        private readonly string listReceiverName = "UpdateDurationThumbnailHandler.UpdateDurationThumbnailHandler";
        private readonly string podcastContentType = "PKS Podcast";
        #endregion

        #region Constructors
        #endregion

        #region Overriden SPFeatureReceiver members


        /// <summary>
        /// Occurs after a Feature is activated.  
        /// </summary>
        /// <remarks>
        /// This method adds event receivers to all lists that use the podcast content type
        /// </remarks>
        /// <param name="properties">Represents the properties of a feature event.</param>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            // Only the last failure message survives: errorMessage is overwritten per list and
            // written to the log once, after all lists have been processed.
            Trace.WriteLine("Entering FeatureActivated.");

            string errorMessage = String.Empty;

            // A null properties, Feature or Parent skips all work and the else branch reports
            // which one was missing.
            if (properties != null && properties.Feature != null && properties.Feature.Parent != null)
            {
                // The cast assumes a web-scoped feature; a feature of any other scope fails here
                // with an invalid cast rather than reaching the error branches. The web belongs to
                // SharePoint, which still uses it after this call, so it is not disposed here.
                SPWeb web = (SPWeb)properties.Feature.Parent;
                {
                    // The cast cannot yield null once Parent passed the check above, so the else
                    // branches below are not reached.
                    if (web != null)
                    {
                        if (web != null)
                        {
                            ////create config list if not already present
                            CreateConfigList(web);

                            ////Create arraylist of podcast list IDs

                            ArrayList podcastListIDs = new ArrayList();

                            // First pass records the ID of each list that carries the podcast
                            // content type, at most once per list thanks to the break.
                            foreach (SPList list in web.Lists)
                            {
                                foreach (SPContentType ct in list.ContentTypes)
                                {
                                    if (ct.Name == podcastContentType)
                                    {
                                        podcastListIDs.Add(list.ID);
                                        break;
                                    }
                                }
                            }
                            ////Loop through the lists
                            for (int i = 0; i < podcastListIDs.Count; i++)
                            {
                                // For each recorded ID the lists are scanned again; the match on
                                // both name and ID means each list gets its receivers once per
                                // activation.
                                foreach (SPList list in web.Lists)
                                {
                                    if (list.AllowContentTypes && list.ContentTypes != null && list.ContentTypes.Count > 0)
                                    {
                                        bool isContentType = false;
                                        foreach (SPContentType ct in list.ContentTypes)
                                        {
                                            // IDs are compared as strings because the ArrayList
                                            // holds boxed Guids, where == would compare
                                            // references.
                                            if (ct.Name == podcastContentType && podcastListIDs[i].ToString() == list.ID.ToString())
                                            {
                                                isContentType = true;
                                                break;
                                            }
                                        }
                                        if (isContentType)
                                        {
                                            bool wasItemAddedSet = false;
                                            bool wasItemUpdatedSet = false;
                                            bool wasItemDeletingSet = false;

                                            // Receivers are added one at a time, so a failure can
                                            // leave a list with only ItemAdded, or ItemAdded and
                                            // ItemUpdated; the flags record how far it got.
                                            try
                                            {
                                                ////install event receivers for item added, item updated, and item deleting

                                                list.EventReceivers.Add(SPEventReceiverType.ItemAdded, assemblyName, listReceiverName);
                                                // The receivers are added on every activation
                                                // without checking for existing ones;
                                                // deactivation removes them again.
                                                wasItemAddedSet = true;

                                                list.EventReceivers.Add(SPEventReceiverType.ItemUpdated, assemblyName, listReceiverName);
                                                wasItemUpdatedSet = true;


                                                list.EventReceivers.Add(SPEventReceiverType.ItemDeleting, assemblyName, listReceiverName);
                                                wasItemDeletingSet = true;
                                            }
                                            catch (Exception e)
                                            {
                                                // The first unset flag names the receiver whose Add
                                                // threw.
                                                if (!wasItemAddedSet)
                                                {
                                                    errorMessage = String.Format("Exception occured trying to add the ItemAdded event receiver - {0}", e.Message);
                                                }
                                                else if (!wasItemUpdatedSet)
                                                {
                                                    errorMessage = String.Format("Exception occured trying to add the ItemUpdated event receiver - {0}", e.Message);
                                                }
                                                else if (!wasItemDeletingSet)
                                                {
                                                    errorMessage = String.Format("Exception occured trying to add the ItemDeleting  event receiver - {0}", e.Message);
                                                }
                                            }

                                            // Stops the inner scan once the list for this ID has
                                            // been handled; remaining lists cannot match the same
                                            // ID.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            errorMessage = "There is no root web in the site collection. Please contact your system administrator";
                        }
                    }
                    else
                    {
                        errorMessage = "The site collection is null";
                    }
                }
            }
            else
            {
                if (properties == null)
                {
                    errorMessage = "properties parameter was passed in as null";
                }
                else if (properties.Feature == null)
                {
                    errorMessage = "properties.Feature was passed in as null";
                }
                else
                {
                    errorMessage = "properties.Feature.Parent was passed in as null";
                }
            }

            // Empty means nothing failed, so only errors are logged here; successes in this method
            // are traced only.
            if (errorMessage.Length > 0)
            {
                logger.Write(EventLogEntryType.Error, errorMessage);
            }

            Trace.WriteLine("Leaving FeatureActivated.");
        }

        /// <summary>
        /// create the PKS config list and reset it to its default settings
        /// </summary>
        /// <param name="web"></param>
        private void CreateConfigList(SPWeb web)
        {
            Trace.WriteLine("Entering CreateConfigList.");
            try
            {
                // Any failure is caught and logged, so activation continues and attaches receivers
                // even if the settings could not be reset.
                ManagedConfigList config = new ManagedConfigList(web);
                config.ResetToDefaultSettings();

                string success = "Created PKS Configuration Settings.";
                logger.Write(EventLogEntryType.Information, success);
                Trace.WriteLine(success);
            }
            catch (Exception sysex)
            {
                // ToString keeps the stack trace and inner exceptions, unlike the Message-only
                // text used for receiver failures.
                string errorOccurred = "Unable to create PKS Configuration Settings. Exception thrown: " + sysex.ToString();
                logger.Write(EventLogEntryType.Error, errorOccurred);
                Trace.WriteLine(errorOccurred);
            }
            Trace.WriteLine("Leaving CreateConfigList.");
        }


        /// <summary>
        /// Occurs after a Feature is installed.
        /// This method does not receive content database information. The FeatureUpgrading and FeatureInstalled methods do not receive content database information. 
        /// </summary>
        /// <param name="properties">Represents the properties of a feature event.</param>
        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {

        }

        /// <summary>
        /// Occurs when a Feature is deactivating.
        /// </summary>
        /// <param name="properties">Represents the properties of a feature event.</param>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            // Removes the receivers that activation added to the web's lists.
            string deactivatedSuccess = "Deactivating PSMS Item Update handlers";
            string successMessage = "PSMS Item Update handlers deactivated";
            Logger logger = Logger.CreateDefaultLogger(loggerSource);
            logger.Write(EventLogEntryType.Information, deactivatedSuccess);
            SPWeb web = (SPWeb)properties.Feature.Parent;
            foreach (SPList list in web.Lists)
            {
                SPEventReceiverDefinitionCollection receivers = list.EventReceivers;
                for (int i = receivers.Count - 1; i >= 0; i--)
                {
                    if (receivers[i].Class == listReceiverName)
                    {
                        receivers[i].Delete();
                    }
                }
            }
            logger.Write(EventLogEntryType.Information, successMessage);
        }


        /// <summary>
        /// Occurs when a Feature is uninstalling.       
        /// This method does not receive content database information. The FeatureUpgrading and FeatureInstalled methods do not receive content database information. 
        /// </summary>
        /// <param name="properties">Represents the properties of a feature event.</param>
        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {

        }

        #endregion

    }
}
