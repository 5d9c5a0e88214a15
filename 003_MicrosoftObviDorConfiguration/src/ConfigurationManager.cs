using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using System.Collections.Specialized;
using System.Security;

namespace Microsoft.ObviDor.Configuration {

    /// <summary>
    /// Manages settings retrieved from a SharePoint list
    /// </summary>
    public class ConfigurationManager {

        /// <summary>
        /// Class constructor.
        /// </summary>
        public ConfigurationManager() { }

        /// <summary>
        /// Compares two strings with case-sensitivity turned off
        /// </summary>
        private class CaseInsensitiveComparer : IEqualityComparer<string> {
            bool IEqualityComparer<string>.Equals(string x, string y) {
                return String.Compare(x, y, true) == 0;
            }

            int IEqualityComparer<string>.GetHashCode(string obj) {
                // Hashing the lower-cased string keeps equal hashes for strings that Equals treats
                // as equal. A null key throws here.
                return obj.ToLower().GetHashCode();
            }
        }

        /// <summary>
        /// Retrieves configuration settings from a SharePoint list.
        /// </summary>
        /// <param name="site">The SharePoint site in which the configuration list is located.</param>
        /// <param name="configurationName">The name of the configuration setting to retrieve.</param>
        /// <returns>A dictionary containing the settings stored in the list where the key value is the setting name and dictionary
        /// value is the setting value.</returns>
        public Dictionary<string, string> GetConfiguration(SPSite site, string configurationName) {
            return GetConfiguration(site, Constants.ConfigurationList, configurationName);
        }

        /// <summary>
        /// Retrieves configuration settings from a SharePoint list.
        /// </summary>
        /// <param name="site">The SharePoint site in which the configuration list is located.</param>
        /// <param name="listName">The name of the configuration list to use.</param>
        /// <param name="configurationName">The name of the configuration setting to retrieve.</param>
        /// <returns>A dictionary containing the settings stored in the list where the key value is the setting name and dictionary
        /// value is the setting value.</returns>
        public virtual Dictionary<string, string> GetConfiguration(SPSite site, string listName, string configurationName) {
            if (site == null) {
                throw new ArgumentNullException("site");
            }

            if (string.IsNullOrEmpty(listName)) {
                throw new ArgumentException("List name must be specified.", "listName");
            }

            if (string.IsNullOrEmpty(configurationName)) {
                throw new ArgumentException("Configuration name must be specified.", "configurationName");
            }

            SPList configurationList = GetConfigurationList(site, listName);

            // Lookups on the returned dictionary ignore case, e.g. "Timeout" and "TIMEOUT" find
            // the same setting.
            Dictionary<string, string> configurationData = new Dictionary<string,string>(new CaseInsensitiveComparer());
            SPQuery query = new SPQuery();
            // The name is XML-escaped before going into the CAML text so quotes or angle brackets
            // in it cannot change the query.
            query.Query = string.Format("<Where><Eq><FieldRef Name=\"{0}\" /><Value Type=\"Text\">{1}</Value></Eq></Where>", Constants.ConfigurationNameField, SecurityElement.Escape(configurationName));

            // A key stored twice under one configuration name makes Add throw, so duplicate Key
            // rows fail the whole read. Keys match case-insensitively, so "Timeout" and "timeout"
            // also collide.
            foreach (SPListItem i in configurationList.GetItems(query)) {
                configurationData.Add(i[Constants.ConfigurationKeyField].ToString(), i[Constants.ConfigurationValueField] as string);
            }

            return configurationData;
        }

        
        /// <summary>
        /// Updates configuration settings in a SharePoint list.  Any existing settings will be overwritten
        /// but settings not specified in the configurationData parameter will be unchanged.
        /// </summary>
        /// <param name="site">The SharePoint site in which the configuration list is located.</param>
        /// <param name="configurationName">The name of the configuration setting to update.</param>
        /// <param name="configurationData">The list of settings to update.</param>
        public void SetConfiguration(SPSite site, string configurationName, Dictionary<string, string> configurationData) {
            SetConfiguration(site, Constants.ConfigurationList, configurationName, ConfigurationUpdateMode.None, configurationData);
        }

        /// <summary>
        /// Updates configuration settings in a SharePoint list.  Any existing settings will be overwritten
        /// but settings not specified in the configurationData parameter will be unchanged.
        /// </summary>
        /// <param name="site">The SharePoint site in which the configuration list is located.</param>
        /// <param name="listName">The name of the configuration list to update.</param>
        /// <param name="configurationName">The name of the configuration setting to update.</param>
        /// <param name="configurationData">The list of settings to update.</param>
        public void SetConfiguration(SPSite site, string listName, string configurationName, Dictionary<string, string> configurationData) {
            SetConfiguration(site, listName, configurationName, ConfigurationUpdateMode.None, configurationData);
        }

        /// <summary>
        /// Updates configuration settings in a SharePoint list.
        /// </summary>
        /// <param name="site">The SharePoint site in which the configuration list is located.</param>
        /// <param name="configurationName">The name of the configuration setting to update.</param>
        /// <param name="updateMode">A <see cref="ConfigurationUpdateMode"/> enumeration specifying how the list should be updated.</param>
        /// <param name="configurationData">The list of settings to update.</param>
        public void SetConfiguration(SPSite site, string configurationName, ConfigurationUpdateMode updateMode, Dictionary<string, string> configurationData) {
            SetConfiguration(site, Constants.ConfigurationList, configurationName, updateMode, configurationData);
        }

        /// <summary>
        /// Updates configuration settings in a SharePoint list.
        /// </summary>
        /// <param name="site">The SharePoint site in which the configuration list is located.</param>
        /// <param name="listName">The name of the configuration list to update.</param>
        /// <param name="configurationName">The name of the configuration setting to update.</param>
        /// <param name="updateMode">A <see cref="ConfigurationUpdateMode"/> enumeration specifying how the list should be updated.</param>
        /// <param name="configurationData">The list of settings to update.</param>
        public virtual void SetConfiguration(SPSite site, string listName, string configurationName, ConfigurationUpdateMode updateMode, Dictionary<string, string> configurationData) {
            if (site == null) {
                throw new ArgumentNullException("site");
            }

            if (configurationData == null) {
                throw new ArgumentNullException("configurationData");
            }

            if (string.IsNullOrEmpty(listName)) {
                throw new ArgumentException("List name must be specified.", "listName");
            }

            if (string.IsNullOrEmpty(configurationName)) {
                throw new ArgumentException("Configuration name must be specified.", "configurationName");
            }

            SPList configurationList = GetConfigurationList(site, listName);

            List<string> updatedKeys = new List<string>();
            
            // The mode is a flag set, so both bits may be combined: 3 keeps current values and
            // still removes keys not in the update.
            bool keepCurrent = (updateMode & ConfigurationUpdateMode.KeepCurrent) == ConfigurationUpdateMode.KeepCurrent;
            bool deleteAll = (updateMode & ConfigurationUpdateMode.DeleteItemsNotInUpdate) == ConfigurationUpdateMode.DeleteItemsNotInUpdate;

            SPQuery query = new SPQuery();
            query.Query = string.Format("<Where><Eq><FieldRef Name=\"{0}\" /><Value Type=\"Text\">{1}</Value></Eq></Where>", Constants.ConfigurationNameField, SecurityElement.Escape(configurationName));

            List<Guid> removeIds = new List<Guid>();

            // Items are collected first and deleted only after the query loop, so the item
            // collection being enumerated is never changed mid-loop.
            foreach (SPListItem i in configurationList.GetItems(query)) {
                // This lookup uses the comparer of the caller's dictionary, so whether "Key"
                // matches "key" depends on how that dictionary was built.
                if (configurationData.ContainsKey(i[Constants.ConfigurationKeyField].ToString())) {
                    // Keys matched here are recorded so the insert pass below adds only keys that
                    // have no item yet. Under KeepCurrent a matched key is still recorded, which
                    // leaves its stored value untouched instead of adding a second item.
                    updatedKeys.Add(i[Constants.ConfigurationKeyField].ToString());
                    if (!keepCurrent) {
                        i[Constants.ConfigurationValueField] = configurationData[i[Constants.ConfigurationKeyField].ToString()];
                        i.Update();
                    }
                }
                else if (deleteAll) {
                    removeIds.Add(i.UniqueId);
                }
            }
            

            foreach (Guid id in removeIds) {
                configurationList.Items[id].Delete();
            }

            foreach (string key in configurationData.Keys) {
                // With flags 0 every key is written, existing items overwritten and new ones
                // added. With KeepCurrent only missing keys are added. With
                // DeleteItemsNotInUpdate, items whose key is absent from the data are removed
                // first.
                if (!updatedKeys.Contains(key)) {
                    SPListItem i = configurationList.Items.Add();
                    i[Constants.ConfigurationNameField] = configurationName;
                    i[Constants.ConfigurationKeyField] = key;
                    i[Constants.ConfigurationValueField] = configurationData[key];
                    i.Update();
                }
            }
    }

        /// <summary>
        /// Retrieves or creates a configuration list.
        /// </summary>
        /// <returns>A reference to the configuration list</returns>
        private SPList GetConfigurationList(SPSite site, string listName) {
            SPList configurationList = null;

            try {
                // The indexer throws when no list has this title, and that exception is the signal
                // to create the list.
                configurationList = site.RootWeb.Lists[listName];
                return configurationList;
            }
            catch {
                // Any failure in the lookup, not only a missing list, leads to an attempt to
                // create the list.
                configurationList = CreateConfigurationList(site, listName);
            }
            // The root web belongs to the site object, which disposes it; the returned list keeps
            // using it as its parent web.

            return configurationList;
        }

        internal static SPList CreateConfigurationList(SPSite site, string listName) {
            // The list is created in the root web, where lookups read it. The root web belongs to
            // the site object, so it is not disposed here.
            SPWeb web = site.RootWeb;
            Guid listId = web.Lists.Add(listName, string.Format("{0} Configuration Data List", listName), SPListTemplateType.GenericList);
            SPList configurationList = web.Lists[listId];

            //Rename the Title field to be ConfigurationName
            configurationList.Fields["Title"].Title = Constants.ConfigurationNameFieldDisplayName;
            configurationList.Fields["Title"].Update();


            //Add other fields for keys and values
            configurationList.Fields.Add(Constants.ConfigurationKeyField, SPFieldType.Note, true);
            configurationList.Fields.Add(Constants.ConfigurationValueField, SPFieldType.Note, true);

            //Update the new Value field to be a required multiline text
            SPFieldMultiLineText valueField = configurationList.Fields[Constants.ConfigurationValueField] as SPFieldMultiLineText;
            // Values are stored as plain, editable multiline text, so reads get raw strings
            // instead of markup or appended history.
            valueField.AppendOnly = false;
            valueField.RichText = false;
            valueField.Required = true;
            valueField.Update();

            //Remove unwanted fields from the default view
            StringCollection viewFields = new StringCollection();
            viewFields.Add(Constants.ConfigurationNameField);
            viewFields.Add(Constants.ConfigurationKeyField);
            viewFields.Add(Constants.ConfigurationValueField);

            //Create the default view of configuration values
            configurationList.Views.Add(Constants.ConfigurationList, viewFields, "", 25, true, true, SPViewCollection.SPViewType.Html, false);
            configurationList.Update();

            return configurationList;
        }

    }
}
