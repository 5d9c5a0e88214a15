using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using System.Collections.Specialized;
using Microsoft.SharePoint.Utilities;
using System.Globalization;

namespace Microsoft.MSIT.Ratings.Configuration
{
    /// <summary>
    /// Provide the configuration setting in SharePoint list.
    /// </summary>
    public class ConfigurationManager
    {
        /// <summary>
        /// Key comparison ignores case in the invariant culture, so "Foo" and "foo" count as the
        /// same key. The hash lower-cases the string so that keys that are equal also hash the
        /// same.
        /// </summary>
        private class CaseInsensitiveComparer : IEqualityComparer<string>
        {
            #region IEqualityComparer<string> Members

            bool IEqualityComparer<string>.Equals(string x, string y)
            {
                return String.Compare(x, y, true, System.Globalization.CultureInfo.InvariantCulture) == 0;
            }

            int IEqualityComparer<string>.GetHashCode(string obj)
            {
                // A null key would throw here, but the keys come from list items.
                return (obj.ToLower(System.Globalization.CultureInfo.InvariantCulture).GetHashCode());
            }

            #endregion
        }

        /// <summary>
        /// Get the configurations from SharePoint list by configuration name. If the list doesn't exist, it creates a default list.
        /// </summary>
        /// <param name="site">The SPSite instance.</param>
        /// <param name="configurationName">The configuration name that is as the same as the title of configuration.</param>
        /// <returns>Configuration Dictionary.</returns>
        /// <exception cref="System.ArgumentNullException">Thrown when site is a null reference (Nothing in Visual Basic).</exception>
        /// <exception cref="System.ArgumentException">Thrown when the configurationName is a null reference or empty.</exception>

        public Dictionary<string, string> GetConfiguration(SPSite site, string configurationName)
        {
            return GetConfiguration(site, Constants.ConfigurationList, configurationName);
        }

        /// <summary>
        /// Get the configurations from SharePoint list by configuration name. If the list doesn't exist, it creates a default list.
        /// </summary>
        /// <param name="site">The SPSite instance.</param>
        /// <param name="configurationName">The configuration name that is as the same as the title of configuration.</param>
        /// <returns>Configuration Dictionary.</returns>
        /// <exception cref="System.ArgumentNullException">Thrown when site is a null reference (Nothing in Visual Basic).</exception>
        /// <exception cref="System.ArgumentException">Thrown when the configurationName is a null reference or empty.</exception>
        public virtual Dictionary<string, string> GetConfiguration(SPSite site, string listName, string configurationName)
        {
            // A null value means no filter on the Value column, and false means the name must
            // match exactly.
            return GetConfigurationBeginWith(site, listName, configurationName, null, false);
        }

        /// <summary>
        /// Get the configurations from SharePoint list by configuration name. If the list doesn't exist, it creates a default list.
        /// </summary>
        /// <param name="site">The SPSite instance.</param>
        /// <param name="configurationName">The configuration name that is corresponding to the title of configuration entry.</param>
        /// <param name="beginWith">Flag to determine if the configurationName should match the entire Title or the beginning of the Title.</param>
        /// <returns>Configuration Dictionary.</returns>
        /// <exception cref="System.ArgumentNullException">Thrown when site is a null reference (Nothing in Visual Basic).</exception>
        /// <exception cref="System.ArgumentException">Thrown when the configurationName is a null reference or empty.</exception>
        public virtual Dictionary<string, string> GetConfiguration(SPSite site, string listName, string configurationName, bool beginWith)
        {
            return GetConfigurationBeginWith(site, listName, configurationName, null, beginWith);
        }

        /// <summary>
        /// Get the configurations from SharePoint list using the Title and Value columns. If the list doesn't exist, it creates a default list.
        /// </summary>
        /// <param name="site">The SPSite instance.</param>
        /// <param name="configurationName">The configuration name that is corresponding to the title of configuration entry.</param>
        /// <param name="value">The configuration value.</param>
        /// <param name="beginWith">Flag to determine if the configurationName should match the entire Title or the beginning of the Title.</param>
        /// <returns>Configuration Dictionary.</returns>
        /// <exception cref="System.ArgumentNullException">Thrown when site is a null reference (Nothing in Visual Basic).</exception>
        /// <exception cref="System.ArgumentException">Thrown when the configurationName name is a null reference or empty.</exception>
        public virtual Dictionary<string, string> GetConfiguration(SPSite site, string listName, string configurationName, string value, bool beginWith)
        {
            return GetConfigurationBeginWith(site, listName, configurationName, value, beginWith);
        }

        /// <summary>
        /// Reads all of the distinct configuration names from the ConfigurationData list.
        /// </summary>
        /// <param name="site">The SPSite site to read the list from.</param>
        /// <returns>A list of string configuration names.</returns>
        public virtual List<string> GetDistinctConfigurationNames(SPSite site, string listName)
        {
            return GetDistinctConfigurationNames(site, listName, null);
        }

        /// <summary>
        /// Reads all of the distinct configuration names from the ConfigurationData list.
        /// </summary>
        /// <param name="site">The SPSite to read the list from.</param>
        /// <returns>A list of string configuration names.</returns>
        public virtual List<string> GetDistinctConfigurationNames(SPSite site, string listName, string filterOff)
        {
            // The configuration name is stored in the Title field, and the lookup uses the display
            // name it was renamed to.
            SPList list = GetConfigurationList(site, listName);
            SPField field = list.Fields[Constants.ConfigurationNameFieldDisplayName];

            object[,] valuesAndCounts;
            // The first row of valuesAndCounts holds the distinct values; the returned count
            // limits how far the loop reads.
            uint totalValuesCount = list.GetDistinctFieldValues(field, out valuesAndCounts);

            List<string> distinctNames = new List<string>();
            string value = null;
            for (int i = 0; i < totalValuesCount; i++)
            {
                value = valuesAndCounts[0, i].ToString();
                // Names that contain filterOff are left out. The match is ordinal and
                // case-sensitive, so with filterOff "Test", "MyTest" is dropped and "mytest" is
                // kept.
                if (filterOff == null || value.IndexOf(filterOff) == -1)
                {
                    distinctNames.Add(value);
                }
            }

            // The names are sorted with the current culture's string comparison.
            distinctNames.Sort();
            return distinctNames;
        }

        private static Dictionary<string, string> GetConfigurationBeginWith(SPSite site, string listName, string configurationName, string value, bool beginWith)
        {
            if (site == null)
            {
                throw new System.ArgumentNullException("site");
            }

            if (string.IsNullOrEmpty(listName))
            {
                throw new System.ArgumentException("List name must be specified.", "listName");
            }

            if (string.IsNullOrEmpty(configurationName))
            {
                throw new System.ArgumentException("Configuration name must be specified.", "configurationName");
            }

            SPList configurationList = GetConfigurationList(site, listName);

            // Results are keyed case-insensitively, so callers can look up "Foo" or "foo" and get
            // the same value.
            Dictionary<string, string> configurations = new Dictionary<string, string>(new CaseInsensitiveComparer());

            SPQuery getConfigQuery = new SPQuery();

            // There are four CAML shapes: an exact or prefix match on Title, each with an optional
            // exact match on Value. Every input is XML-escaped so that characters such as < or &
            // do not break the query.
            if (!beginWith)
            {
                if (value == null)
                {
                    getConfigQuery.Query = String.Format(
                        CultureInfo.InvariantCulture,
                        "<Where><Eq><FieldRef Name=\"{0}\" /><Value Type=\"Text\">{1}</Value></Eq></Where>",
                        Constants.ConfigurationNameField, System.Security.SecurityElement.Escape(configurationName));
                }
                else
                {
                    getConfigQuery.Query = String.Format(
                        CultureInfo.InvariantCulture,
                        "<Where><And><Eq><FieldRef Name=\"{0}\" /><Value Type=\"Text\">{1}</Value></Eq><Eq><FieldRef Name=\"{2}\" /><Value Type=\"Text\">{3}</Value></Eq></And></Where>",
                        Constants.ConfigurationNameField, System.Security.SecurityElement.Escape(configurationName), Constants.ConfigurationValueField, System.Security.SecurityElement.Escape(value));
                }
            }
            else
            {
                if (value == null)
                {
                    getConfigQuery.Query = String.Format(
                        CultureInfo.InvariantCulture,
                        "<Where><BeginsWith><FieldRef Name=\"{0}\" /><Value Type=\"Text\">{1}</Value></BeginsWith></Where>",
                        Constants.ConfigurationNameField, System.Security.SecurityElement.Escape(configurationName));
                }
                else
                {
                    getConfigQuery.Query = String.Format(
                        CultureInfo.InvariantCulture,
                        "<Where><And><BeginsWith><FieldRef Name=\"{0}\" /><Value Type=\"Text\">{1}</Value></BeginsWith><Eq><FieldRef Name=\"{2}\" /><Value Type=\"Text\">{3}</Value></Eq></And></Where>",
                        Constants.ConfigurationNameField, System.Security.SecurityElement.Escape(configurationName), Constants.ConfigurationValueField, System.Security.SecurityElement.Escape(value));
                }
            }

            // Two items in the group whose keys differ only in case, or are equal, make Add throw
            // ArgumentException. An empty or null Value comes back as null.
            foreach (SPListItem listItem in configurationList.GetItems(getConfigQuery))
            {
                configurations.Add(listItem[Constants.ConfigurationKeyField].ToString(), listItem[Constants.ConfigurationValueField] as string);
            }

            return configurations;
        }

        /// <summary>
        /// Create/update configurations in SharePoint list. If the list doesn't exists it creates a default list.
        /// </summary>
        /// <param name="site">The SPSite instance.</param>
        /// <param name="configurationName">The configuration name that is corresponding to the title of configuration entry.</param>
        /// <param name="configurationData">The configured items.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown when, <paramref name="configurationData"/> is a null reference (Nothing in Visual Basic),
        /// or <paramref name="site"/> is a null reference (Nothing in Visual Basic).
        /// </exception>
        /// <exception cref="System.ArgumentException">
        /// Thrown when, the <paramref name="configurationName"/> is a null reference or empty.
        /// </exception>
        public void SetConfiguration(SPSite site, string configurationName, Dictionary<string, string> configurationData)
        {
            // With the None mode, existing keys are overwritten, new keys are added, and nothing
            // is deleted.
            SetConfiguration(site, Constants.ConfigurationList, configurationName, ConfigurationUpdateMode.None, configurationData);
        }

        /// <summary>
        /// Create/update configurations in SharePoint list. If the list doesn't exists it creates a default list.
        /// </summary>
        /// <param name="site">The SPSite instance.</param>
        /// <param name="listName">The name of the configuration list.</param>
        /// <param name="configurationName">The configuration name that is corresponding to the title of configuration entry.</param>
        /// <param name="configurationData">The configured items.</param>
        public void SetConfiguration(SPSite site, string listName, string configurationName, Dictionary<string, string> configurationData)
        {
            SetConfiguration(site, listName, configurationName, configurationData, false);
        }

        /// <summary>
        /// Create/update configurations in SharePoint list. If the list doesn't exists it creates a default list.
        /// </summary>
        /// <param name="site">The SPSite instance.</param>
        /// <param name="configurationName">The configuration name that is corresponding to the title of configuration entry.</param>
        /// <param name="configurationData">The configured items.</param>
        /// <param name="allowUnsafeUpdates">Value indicating if updates should be allowed to the configuration list.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown when, <paramref name="configurationData"/> is a null reference (Nothing in Visual Basic),
        /// or <paramref name="site"/> is a null reference (Nothing in Visual Basic).
        /// </exception>
        /// <exception cref="System.ArgumentException">
        /// Thrown when, the <paramref name="configurationName"/> is a null reference or empty.
        /// </exception>
        public void SetConfiguration(SPSite site, string listName, string configurationName, Dictionary<string, string> configurationData, bool allowUnsafeUpdates)
        {
            SetConfiguration(site, listName, configurationName, ConfigurationUpdateMode.None, configurationData, allowUnsafeUpdates);
        }

        /// <summary>
        /// Create/update configurations in SharePoint list. If the list doesn't exists it creates a default list.
        /// </summary>
        /// <param name="site">The SPSite instance.</param>
        /// <param name="configurationName">The configuration name that is corresponding to the title of configuration entry.</param>
        /// <param name="updateMode">Specifies how the List should be updated.</param>
        /// <param name="configurationData">The configured items.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown when, <paramref name="configurationData"/> is a null reference (Nothing in Visual Basic),
        /// or <paramref name="site"/> is a null reference (Nothing in Visual Basic).
        /// </exception>
        /// <exception cref="System.ArgumentException">
        /// Thrown when, the <paramref name="configurationName"/> is a null reference or empty.
        /// </exception>
        public void SetConfiguration(SPSite site, string configurationName, ConfigurationUpdateMode updateMode, Dictionary<string, string> configurationData)
        {
            SetConfiguration(site, Constants.ConfigurationList, configurationName, updateMode, configurationData);
        }

        /// <summary>
        /// Create/update configurations in SharePoint list. If the list doesn't exists it creates a default list.
        /// </summary>
        /// <param name="site">The SPSite instance.</param>
        /// <param name="configurationName">The configuration name that is corresponding to the title of configuration entry.</param>
        /// <param name="updateMode">Specifies how the List should be updated.</param>
        /// <param name="configurationData">The configured items.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown when, <paramref name="configurationData"/> is a null reference (Nothing in Visual Basic),
        /// or <paramref name="site"/> is a null reference (Nothing in Visual Basic).
        /// </exception>
        /// <exception cref="System.ArgumentException">
        /// Thrown when, the <paramref name="configurationName"/> is a null reference or empty.
        /// </exception>
        public virtual void SetConfiguration(SPSite site, string listName, string configurationName, ConfigurationUpdateMode updateMode, Dictionary<string, string> configurationData)
        {
            SetConfiguration(site, listName, configurationName, updateMode, configurationData, false);
        }

        /// <summary>
        /// Create/update configurations in SharePoint list. If the list doesn't exists it creates a default list.
        /// </summary>
        /// <param name="site">The SPSite instance.</param>
        /// <param name="configurationName">The configuration name that is corresponding to the title of configuration entry.</param>
        /// <param name="updateMode">Specifies how the List should be updated.</param>
        /// <param name="configurationData">The configured items.</param>
        /// <param name="allowUnsafeUpdates">Value indicating if updates should be allowed to the configuration list.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown when, <paramref name="configurationData"/> is a null reference (Nothing in Visual Basic),
        /// or <paramref name="site"/> is a null reference (Nothing in Visual Basic).
        /// </exception>
        /// <exception cref="System.ArgumentException">
        /// Thrown when, the <paramref name="configurationName"/> is a null reference or empty.
        /// </exception>
        public virtual void SetConfiguration(SPSite site, string listName, string configurationName, ConfigurationUpdateMode updateMode, Dictionary<string, string> configurationData, bool allowUnsafeUpdates)
        {
            if (site == null)
            {
                throw new System.ArgumentNullException("site");
            }

            if (configurationData == null)
            {
                throw new System.ArgumentNullException("configurationData");
            }

            if (string.IsNullOrEmpty(listName))
            {
                throw new System.ArgumentException("List name must be specified.", "listName");
            }

            if (string.IsNullOrEmpty(configurationName))
            {
                throw new System.ArgumentException("Configuration name must be specified.", "configurationName");
            }

            SPList configurationList = null;

            try
            {
                configurationList = GetConfigurationList(site, listName);

                // The flag is set on the list's own parent web and is always reset to false in
                // finally, so it never stays on after the call returns or throws.
                configurationList.ParentWeb.AllowUnsafeUpdates = allowUnsafeUpdates;

                List<string> updatedItemKeys = new List<string>();
                // The mode is a flags enum, so KeepCurrent and DeleteItemsNotInUpdate can be
                // combined and are tested separately.
                bool keepCurrentMode = (updateMode & ConfigurationUpdateMode.KeepCurrent) == ConfigurationUpdateMode.KeepCurrent;
                bool deleteItemsNotInUpdateMode = (updateMode & ConfigurationUpdateMode.DeleteItemsNotInUpdate) == ConfigurationUpdateMode.DeleteItemsNotInUpdate;

                SPQuery getConfigQuery = new SPQuery();
                // Updates always match the group name exactly, never by prefix, so "App" never
                // touches the "App.Sub" group.
                getConfigQuery.Query = String.Format(
                    CultureInfo.InvariantCulture,
                    "<Where><Eq><FieldRef Name=\"{0}\" /><Value Type=\"Text\">{1}</Value></Eq></Where>",
                    Constants.ConfigurationNameField, System.Security.SecurityElement.Escape(configurationName));

                List<Guid> itemsToDelete = new List<Guid>();

                // Update items that exist, collect items that are not in the updated configuration
                foreach (SPListItem existingItem in configurationList.GetItems(getConfigQuery))
                {
                    // This lookup uses the caller's dictionary and its comparer, so whether case
                    // matters here depends on how configurationData was built.
                    if (configurationData.ContainsKey(existingItem[Constants.ConfigurationKeyField].ToString()))
                    {
                        // Keys that already exist are recorded even in KeepCurrent mode, so the
                        // add loop below does not create a duplicate item for them.
                        updatedItemKeys.Add(existingItem[Constants.ConfigurationKeyField].ToString());
                        if (!keepCurrentMode)
                        {
                            existingItem[Constants.ConfigurationValueField] = configurationData[existingItem[Constants.ConfigurationKeyField].ToString()];
                            existingItem.Update();
                        }
                    }
                    else if (deleteItemsNotInUpdateMode)
                    {
                        // Only the ids are collected, because deleting while the query results are
                        // being enumerated would disturb that enumeration.
                        itemsToDelete.Add(existingItem.UniqueId);
                    }
                }

                // Delete the deleted items outside of the enumerator loop
                foreach (Guid deletedItem in itemsToDelete)
                {
                    configurationList.Items[deletedItem].Delete();
                }

                // Add new items
                foreach (string itemKey in configurationData.Keys)
                {
                    // Example: the list holds A and B, and the data holds B and C. B is updated
                    // unless KeepCurrent is set, C is added, and A is deleted only when
                    // DeleteItemsNotInUpdate is set.
                    if (!updatedItemKeys.Contains(itemKey))
                    {
                        // New item
                        SPListItem newItem = configurationList.Items.Add();
                        newItem[Constants.ConfigurationNameField] = configurationName;
                        newItem[Constants.ConfigurationKeyField] = itemKey;
                        newItem[Constants.ConfigurationValueField] = configurationData[itemKey];
                        newItem.Update();
                    }
                }
            }

            finally
            {
                // ParentWeb is checked in case list lookup failed before the flag was ever set.
                if ((configurationList != null) && (configurationList.ParentWeb != null))
                {
                    configurationList.ParentWeb.AllowUnsafeUpdates = false;
                }
            }
        }

        // Get the configuration list from the configured root web
        private static SPList GetConfigurationList(SPSite site, string listName)
        {
            SPList list = null;
            SPWeb rootWeb = null;

            try
            {
                // RootWeb belongs to the SPSite, which disposes it; the returned list keeps using it
                // as its parent web.
                rootWeb = site.RootWeb;

                list = rootWeb.Lists[listName];
                return list;
            }
            catch
            {
                // Any failure in the lookup, not only a missing list, leads to a create attempt;
                // if a list with that name exists, creation throws.
                list = CreateConfigurationList(site, listName);
            }

            return list;
        }

        ///<summary>
        /// Creates a SharePoint list to store the Configuration if one is not available.
        ///</summary>
        ///<param name="site">The Site instance in which to create the list.</param>
        ///<param name="listName">The name of the list to be created.</param>
        ///<returns>A reference to the list</returns>
        internal static SPList CreateConfigurationList(SPSite site, string listName)
        {
            SPWeb rootWeb = null;
            SPList list = null;

            // RootWeb belongs to the SPSite, which disposes it; the returned list keeps using it.
            rootWeb = site.RootWeb;
            // The title and description come from listName, so each named list is a separate
            // generic list in the root web.
            Guid listId = rootWeb.Lists.Add(listName, string.Format(CultureInfo.InvariantCulture, "{0} Configuration Data List", listName), SPListTemplateType.GenericList);
            list = rootWeb.Lists[listId];
            // Only the display title of the built-in Title column changes; its internal name
            // stays "Title", which the queries use.
            list.Fields["Title"].Title = Constants.ConfigurationNameFieldDisplayName;
            list.Fields["Title"].Update();

            // Key and Value are multi-line Note fields, so values longer than a single line of
            // text fit.
            list.Fields.Add(Constants.ConfigurationKeyField, SPFieldType.Note, true);
            list.Fields.Add(Constants.ConfigurationValueField, SPFieldType.Note, true);

            SPFieldMultiLineText field = list.Fields[Constants.ConfigurationValueField] as SPFieldMultiLineText;
            // Plain text that is not append-only makes the value replaceable in a single write
            // and lets it be read back as a plain string.
            field.AppendOnly = false;
            field.RichText = false;
            field.Required = true;
            field.Update();

            StringCollection viewFields = new StringCollection();
            viewFields.Add("Title");
            viewFields.Add(Constants.ConfigurationKeyField);
            viewFields.Add(Constants.ConfigurationValueField);

            // The arguments are an empty query, a row limit of 25, paging on, and making this
            // the default view.
            list.Views.Add("ConfigurationData", viewFields, "", 25, true, true, SPViewCollection.SPViewType.Html, false);
            list.Update();

            return list;
        }
    }
}
