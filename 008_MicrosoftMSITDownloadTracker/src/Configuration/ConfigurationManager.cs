/*
 * Reads and writes configuration entries, each a name, key and value, stored as items of a
 * SharePoint list on the site collection's root web. Every read and write first resolves the list
 * through GetConfigurationList, which creates the list with Title, Key and Value columns when
 * looking it up throws. Reads build a CAML query on the name column, as an exact or prefix match
 * and optionally also matching Value, and return the matched items as a key-to-value dictionary
 * that ignores case. Writes run an exact-name query, then update or delete existing items
 * according to the ConfigurationUpdateMode flags. Finally they add items for keys not yet stored
 * and turn AllowUnsafeUpdates off again on the parent web.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Security;
using Microsoft.SharePoint;

namespace Microsoft.MSIT.DownloadTracker.Configuration
{
    public class ConfigurationManager
    {
        /// <summary>
        /// Compares with the invariant culture and ignores case, so "Url" and "URL" land on the
        /// same dictionary entry. GetHashCode lowercases with the same culture, so keys that differ
        /// only in letter case hash alike.
        /// </summary>
        private sealed class CaseInsensitiveComparer : IEqualityComparer<string>
        {
            public bool Equals(string x, string y)
            {
                if (string.Compare(x, y, true, CultureInfo.InvariantCulture) == 0)
                    return true;

                return false;
            }

            public int GetHashCode(string obj)
            {
                return obj.ToLower(CultureInfo.InvariantCulture).GetHashCode();
            }
        }

        /// <summary>
        /// Uses the default list named by Constants.ConfigurationList, with an exact-name match and
        /// no value condition.
        /// </summary>
        public Dictionary<string, string> GetConfiguration(SPSite site, string configurationName)
        {
            return GetConfiguration(site, Constants.ConfigurationList, configurationName);
        }

        public virtual Dictionary<string, string> GetConfiguration(SPSite site, string listName, string configurationName)
        {
            return GetConfigurationBeginWith(site, listName, configurationName, null, false);
        }

        /// <summary>
        /// With beginWith true, every item whose name starts with configurationName is returned,
        /// and all of them are merged into one dictionary keyed only by Key.
        /// </summary>
        public virtual Dictionary<string, string> GetConfiguration(SPSite site, string listName, string configurationName, bool beginWith)
        {
            return GetConfigurationBeginWith(site, listName, configurationName, null, beginWith);
        }

        /// <summary>
        /// A non-null value also requires the item's Value column to equal it exactly. Null drops
        /// that condition.
        /// </summary>
        public virtual Dictionary<string, string> GetConfiguration(SPSite site, string listName, string configurationName, string value, bool beginWith)
        {
            return GetConfigurationBeginWith(site, listName, configurationName, value, beginWith);
        }

        /// <summary>
        /// Passes a null filter, so every distinct name is returned.
        /// </summary>
        public virtual List<string> GetDistinctConfigurationNames(SPSite site, string listName)
        {
            return GetDistinctConfigurationNames(site, listName, null);
        }

        /// <summary>
        /// Maps each configuration name found in the list to a Key value, reading every item.
        /// </summary>
        public virtual Dictionary<string, string> GetDistinctConfigurationNamesKeys(SPSite site, string listName)
        {
            SPList configurationList = GetConfigurationList(site, listName);
            Dictionary<string, string> keys = new Dictionary<string, string>();
            // An SPQuery with no Query text has no Where clause, so the items are not filtered by
            // name.
            SPQuery query = new SPQuery();
            SPListItemCollection items = configurationList.GetItems(query);

            foreach (SPListItem item in items)
            {
                // Keyed by configuration name, so only one key per name is kept: the last one read.
                keys[item[Constants.ConfigurationNameField].ToString()] = item[Constants.ConfigurationKeyField].ToString();
            }

            return keys;
        }


        /// <summary>
        /// Gets the distinct values of the name column from the list, drops those that contain
        /// filterOff and returns the rest sorted.
        /// </summary>
        public virtual List<string> GetDistinctConfigurationNames(SPSite site, string listName, string filterOff)
        {
            SPList configurationList = GetConfigurationList(site, listName);
            // The field is found by its display name, which CreateConfigurationList gives to the
            // built-in Title field.
            SPField field = configurationList.Fields[Constants.ConfigurationNameFieldDisplayName];
            object[,] values;
            // returnedData is the count of distinct values. The values sit along the second
            // dimension of the array, read as values[0, index].
            UInt32 returnedData = configurationList.GetDistinctFieldValues(field, out values);

            List<string> configurationNames = new List<string>();
            string configurationName = null;
            for (int index = 0; index < returnedData; index++)
            {
                // IndexOf here is case-sensitive. For example, filterOff "Test" removes "MailTest"
                // but keeps "mailtest".
                configurationName = values[0, index].ToString();

                //A null filterOff keeps every name; otherwise names containing filterOff are left out.
                if (filterOff == null || configurationName.IndexOf(filterOff) == -1)
                {
                    configurationNames.Add(configurationName);
                }
            }

            // Sorts with the default string comparer, which is culture-aware.
            configurationNames.Sort();

            return configurationNames;
        }

        /// <summary>
        /// Checks the arguments, then picks one of four CAML Where clauses from beginWith and
        /// whether value is null. It runs the query and copies each matched item's Key and Value
        /// into the case-insensitive dictionary.
        /// </summary>
        private static Dictionary<string, string> GetConfigurationBeginWith(SPSite site, string listName, string configurationName, string value, bool beginWith)
        {
            if (site == null)
                throw new ArgumentNullException("site");

            if (string.IsNullOrEmpty(listName))
                throw new ArgumentException("List name must be specified.", "listName");

            if (string.IsNullOrEmpty(configurationName))
                throw new ArgumentException("Configuration name must be specified.", "configurationName");

            SPList configurationList = GetConfigurationList(site, listName);
            Dictionary<string, string> configurationData = new Dictionary<string, string>(new CaseInsensitiveComparer());
            SPQuery query = new SPQuery();            
            string queryString = string.Empty;
            // Both strings are XML-escaped before they go into the CAML text, so characters such
            // as & or < in a name or value can't break the query markup.
            string escapedName = SecurityElement.Escape(configurationName);
            string escapedValue = SecurityElement.Escape(value);

            if (!beginWith)                
            {
                if (value == null)
                {
                    queryString = "<Where><Eq><FieldRef Name=\"{0}\" /><Value Type=\"Text\">{1}</Value></Eq></Where>";                                        
                    query.Query = string.Format(CultureInfo.InvariantCulture, queryString, Constants.ConfigurationNameField, escapedName);                
                }
                else
                {
                    queryString = "<Where><And><Eq><FieldRef Name=\"{0}\" /><Value Type=\"Text\">{1}</Value></Eq><Eq><FieldRef Name=\"{2}\" /><Value Type=\"Text\">{3}</Value></Eq></And></Where>";            
                    query.Query = string.Format(CultureInfo.InvariantCulture, queryString, Constants.ConfigurationNameField, escapedName, Constants.ConfigurationValueField, escapedValue);                
                }
            }
            else
            {
                if (value == null)
                {
                    // BeginsWith matches any Title that starts with the name. For example, "Mail"
                    // matches both "Mail" and "MailArchive".
                    queryString = "<Where><BeginsWith><FieldRef Name=\"{0}\" /><Value Type=\"Text\">{1}</Value></BeginsWith></Where>";
                    query.Query = string.Format(CultureInfo.InvariantCulture, queryString, Constants.ConfigurationNameField, escapedName);                
                }
                else
                {
                    queryString = "<Where><And><BeginsWith><FieldRef Name=\"{0}\" /><Value Type=\"Text\">{1}</Value></BeginsWith><Eq><FieldRef Name=\"{2}\" /><Value Type=\"Text\">{3}</Value></Eq></And></Where>";                    
                    query.Query = string.Format(CultureInfo.InvariantCulture, queryString, Constants.ConfigurationNameField, escapedName, Constants.ConfigurationValueField, escapedValue);
                }
            }

            // Key is read with ToString, so an item with no Key throws NullReferenceException.
            // Value is read with "as string", so an empty Value becomes null in the result.
            var query2 =
                from SPListItem item in configurationList.GetItems(query)
                select new { key = item[Constants.ConfigurationKeyField].ToString(), value = item[Constants.ConfigurationValueField] as string };

            foreach (var entry in query2)
            {
                // Add throws ArgumentException when two matched items have the same Key under the
                // case-insensitive comparer. For example, a prefix match on "Mail" that finds Key
                // "Server" under both "Mail" and "MailArchive" would throw.
                configurationData.Add(entry.key, entry.value);
            }

            return configurationData;
        }

        /// <summary>
        /// Writes to the default list with mode None. Stored keys that appear in the data are
        /// overwritten, other stored keys stay, and new keys are added.
        /// </summary>
        public void SetConfiguration(SPSite site, string configurationName, Dictionary<string, string> configurationData)
        {
            SetConfiguration(site, Constants.ConfigurationList, configurationName, ConfigurationUpdateMode.None, configurationData);
        }

        public void SetConfiguration(SPSite site, string listName, string configurationName, Dictionary<string, string> configurationData)
        {
            SetConfiguration(site, listName, configurationName, configurationData, false);
        }

        /// <summary>
        /// allowUnsafeUpdates is set on the list's parent web for the duration of the write.
        /// </summary>
        public void SetConfiguration(SPSite site, string listName, string configurationName, Dictionary<string, string> configurationData, bool allowUnsafeUpdates)
        {
            SetConfiguration(site, listName, configurationName, ConfigurationUpdateMode.None, configurationData, allowUnsafeUpdates);
        }
        
        public void SetConfiguration(SPSite site, string configurationName, ConfigurationUpdateMode updateMode, Dictionary<string, string> configurationData)
        {
            SetConfiguration(site, Constants.ConfigurationList, configurationName, updateMode, configurationData);
        }

        public virtual void SetConfiguration(SPSite site, string listName, string configurationName, ConfigurationUpdateMode updateMode, Dictionary<string, string> configurationData)
        {
            SetConfiguration(site, listName, configurationName, updateMode, configurationData, false);
        }

        /// <summary>
        /// Validates the arguments, then changes only items whose name equals configurationName.
        /// The finally block turns AllowUnsafeUpdates off on the parent web whether the write
        /// succeeds or throws.
        /// </summary>
        public virtual void SetConfiguration(SPSite site, string listName, string configurationName, ConfigurationUpdateMode updateMode, Dictionary<string, string> configurationData, bool allowUnsafeUpdates)
        {
            if (site == null)
                throw new ArgumentNullException("site");

            if (configurationData == null)
                throw new ArgumentNullException("configurationData");

            if (string.IsNullOrEmpty(listName))
                throw new ArgumentException("List name must be specified.", "listName");

            if (string.IsNullOrEmpty(configurationName))
                throw new ArgumentException("Configuration name must be specified.", "configurationName");

            SPList configurationList = null;

            try
            {
                configurationList = GetConfigurationList(site, listName);
                List<string> keysUpdated = new List<string>();
                // Each flag is tested against its own mask, so KeepCurrent and
                // DeleteItemsNotInUpdate are read independently of each other.
                bool keepCurrentData = ((updateMode & ConfigurationUpdateMode.KeepCurrent) == ConfigurationUpdateMode.KeepCurrent);
                bool purgeOriginalItems = ((updateMode & ConfigurationUpdateMode.DeleteItemsNotInUpdate) == ConfigurationUpdateMode.DeleteItemsNotInUpdate);

                //Query configurationList for entries matching confName
                SPQuery query = new SPQuery();
                string queryString = @"<Where><Eq><FieldRef Name=""{0}"" /><Value Type=""Text"">{1}</Value></Eq></Where>";
                query.Query = string.Format(CultureInfo.InvariantCulture, queryString, Constants.ConfigurationNameField, SecurityElement.Escape(configurationName));

                // Set unsafe updates.
                configurationList.ParentWeb.AllowUnsafeUpdates = allowUnsafeUpdates;

                //Update values - If we find an entry in config file that already exists in the configuration list, update the entry value.
                //Any other entries found in configurationList are deleted when DeleteItemsNotInUpdate is set
                List<Guid> deleteList = new List<Guid>();
                // Example: stored keys A and B, data A=1 and C=3. Mode None updates A, leaves B
                // and adds C. DeleteItemsNotInUpdate also deletes B. KeepCurrent leaves A's stored
                // value, and A is still not added a second time.
                foreach (SPListItem item in configurationList.GetItems(query))
                {
                    if (configurationData.ContainsKey(item[Constants.ConfigurationKeyField].ToString()))
                    {
                        //Remember the key so it won't get added
                        keysUpdated.Add(item[Constants.ConfigurationKeyField].ToString());
                        if (!keepCurrentData)
                        {
                            item[Constants.ConfigurationValueField] = configurationData[item[Constants.ConfigurationKeyField].ToString()];
                            item.Update();
                        }
                    }
                    else if (purgeOriginalItems)
                    {
                        // Deletions are collected by UniqueId and done in a second loop, so the
                        // item collection is not changed while it is being enumerated.
                        deleteList.Add(item.UniqueId);
                    }
                }

                foreach (Guid id in deleteList)
                {
                    configurationList.Items[id].Delete();
                }

                // Set unsafe updates.
                configurationList.ParentWeb.AllowUnsafeUpdates = allowUnsafeUpdates;

                //Add remaining entries from configData
                foreach (string key in configurationData.Keys)
                {
                    // Keys matched in the first loop are skipped even under KeepCurrent, so a key
                    // already stored under this name gets no second item.
                    if (!keysUpdated.Contains(key))
                    {
                        SPListItem item = configurationList.Items.Add();

                        item[Constants.ConfigurationNameField] = configurationName;
                        item[Constants.ConfigurationKeyField] = key;
                        item[Constants.ConfigurationValueField] = configurationData[key];

                        item.Update();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs whether or not the write threw. It is guarded because the list lookup may
                // have failed before configurationList was set.
                if (configurationList != null && configurationList.ParentWeb != null)
                {
                    configurationList.ParentWeb.AllowUnsafeUpdates = false;
                }
            }

        }

        /// <summary>
        /// Looks the list up by title on the root web. Any exception from that lookup is taken to
        /// mean the list is absent, and the list is created instead.
        /// </summary>
        private static SPList GetConfigurationList(SPSite site, string listName)
        {
            SPList configurationList = null;
            SPWeb parentWeb = null;

            try
            {
                parentWeb = site.RootWeb;
                configurationList = parentWeb.Lists[listName];

                return configurationList;
            }
            catch //Configuration list doesn't exist
            {
                configurationList = CreateConfigurationList(site, listName);
            }
            // The root web belongs to the site and is the returned list's ParentWeb, so it is not disposed here.


            return configurationList;
        }

        /// <summary>
        /// Creates a generic list and shows its Title field as ConfigurationName. It adds required
        /// multi-line Key and Value columns and adds a view of those three fields.
        /// </summary>
        internal static SPList CreateConfigurationList(SPSite site, string listName)
        {
            // The root web belongs to the site and is the returned list's ParentWeb, so it is not disposed here.
            SPWeb parentWeb = null;

            parentWeb = site.RootWeb;

            Guid configurationListGuid = parentWeb.Lists.Add(listName,
                string.Format(CultureInfo.InvariantCulture, "{0} Configuration Data List", listName),
                SPListTemplateType.GenericList);

            // Reads the new list back by the Guid that Lists.Add returns, to get its SPList
            // object.
            SPList configurationList = parentWeb.Lists[configurationListGuid];

            //Title field will be ConfigurationName
            configurationList.Fields[SPBuiltInFieldName.Title].Title = Constants.ConfigurationNameFieldDisplayName;
            configurationList.Fields[SPBuiltInFieldName.Title].Update();

            //Key and Value (required, multiline) fields
            configurationList.Fields.Add(Constants.ConfigurationKeyField, SPFieldType.Note, true);
            configurationList.Fields.Add(Constants.ConfigurationValueField, SPFieldType.Note, true);

            // Makes Value plain text that can be overwritten, not append-only or rich text.
            SPFieldMultiLineText valueField = configurationList.Fields[Constants.ConfigurationValueField] as SPFieldMultiLineText;
            valueField.AppendOnly = false;
            valueField.RichText = false;
            valueField.Required = true;
            valueField.Update();

            StringCollection fields = new StringCollection();
            fields.Add(SPBuiltInFieldName.Title); 
            fields.Add(Constants.ConfigurationKeyField);
            fields.Add(Constants.ConfigurationValueField);

            // The view always takes the default list title, whatever listName is. It shows 25 rows
            // per page, is paged, and becomes the list's default view.
            configurationList.Views.Add(Constants.ConfigurationList, fields, "", 25, true, true, SPViewCollection.SPViewType.Html, false);

            configurationList.Update();

            return configurationList;
        }

    }
}
