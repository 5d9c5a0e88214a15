using System;
using Microsoft.SharePoint;

namespace ActivateHandler
{
    /// <summary>
    /// The "PKS Configuration Settings" list of a web, which holds the podcast handlers' settings.
    /// </summary>
    public class ManagedConfigList
    {
        private const string ListTitle = "PKS Configuration Settings";
        private readonly SPWeb web;

        public ManagedConfigList(SPWeb web)
        {
            this.web = web;
        }

        /// <summary>
        /// Creates the list when missing and takes out every setting, so that the handlers fall back
        /// to their defaults.
        /// </summary>
        public void ResetToDefaultSettings()
        {
            SPList list = web.Lists.TryGetList(ListTitle);
            if (list == null)
            {
                list = web.Lists[web.Lists.Add(ListTitle, "Settings of the PKS podcast handlers", SPListTemplateType.GenericList)];
                list.Fields.Add("Value", SPFieldType.Note, false);
            }
            for (int i = list.Items.Count - 1; i >= 0; i--)
            {
                list.Items[i].Delete();
            }
        }
    }
}
