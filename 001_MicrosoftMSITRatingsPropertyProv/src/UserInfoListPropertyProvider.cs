namespace Microsoft.MSIT.Ratings.PropertyProviders
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Security;
    using Microsoft.MSIT.Ratings.Store;
    using Microsoft.SharePoint;

    /// <summary>
    /// Decorates account information based on user information in a SharePoint 
    /// site if available.
    /// </summary>
    public class UserInfoListPropertyProvider : IDecorateAccount
    {
        private List<IDecorateAccount> _decorators = new List<IDecorateAccount>();

        private Dictionary<string, string> _properties = new Dictionary<string, string>();

        private const string _query = "<Where><Eq><FieldRef Name='Name'/><Value Type='Text'>{0}</Value></Eq></Where>";

        /// <summary>
        /// Gets the list of decorators for the account
        /// </summary>
        public IList<IDecorateAccount> Decorators
        {
            get
            {
                return this._decorators;
            }
        }

        /// <summary>
        /// Gets the name-value set of properties for the decorator
        /// </summary>
        public IDictionary<string, string> Properties
        {
            get
            {
                return _properties;
            }
        }

        /// <summary>
        /// Adds attributes from the site's User Information List and adds them to the account base.
        /// </summary>
        /// <param name="attributeBag">The set of name-value pairs of the account attributes</param>
        /// <param name="lobUserId">A LOB user id that is resonsible for building this account</param>
        public void AddUserAttributes(IDictionary<string, string> attributeBag, string lobUserId)
        {
            // Because we have a system-elevated context that we just pulled grab from (per the 
            // 'SystemAccount' call below) in SharePoint, we don't need to explicitly
            // elevate privs in this code

            using (SPSite spSite = new SPSite(SPContext.Current.Site.ID, SPContext.Current.Site.SystemAccount.UserToken))
            {
                using (SPWeb spWeb = spSite.OpenWeb(spSite.RootWeb.ID))
                {
                    // Looked up by title; the indexer throws if the root web has no list with this
                    // title.
                    SPList spList = spWeb.Lists["User Information List"];

                    SPListItem item = GetListItem(lobUserId, spList);

                    if (item == null)
                    {
                        throw new RatingServiceException(Strings.PropertyProvider_InvalidLoginAccount,
                            (int)RatingMessages.InvalidLogon);
                    }

                    // Add throws if DisplayName or JobRole already exists in the bag.
                    attributeBag.Add("DisplayName", item.DisplayName);

                    // An empty JobTitle field is stored as an empty string, so JobRole is always
                    // present afterwards.
                    if (item["JobTitle"] != null)
                    {
                        attributeBag.Add("JobRole", item["JobTitle"].ToString());
                    }
                    else
                    {
                        attributeBag.Add("JobRole", string.Empty);
                    }
                }
            }
        }

        private SPListItem GetListItem(string name, SPList list)
        {
            // The name is escaped for XML before being inserted into the CAML query, so characters
            // such as '&' or '<' in an account name cannot break the query.
            string query = string.Format(CultureInfo.InvariantCulture, _query, SecurityElement.Escape(name));

            SPQuery spQuery = new SPQuery();
            spQuery.Query = query;
            // RecursiveAll searches items in every folder of the list, not only the root.
            spQuery.ViewAttributes = "Scope=\"RecursiveAll\"";

            SPListItemCollection items = list.GetItems(spQuery);

            // With no match the method returns null; when several items match, only the first one
            // is used.
            if (items.Count == 0)
            {
                return null;
            }
            else
            {
                return items[0];
            }
        }

    }
}
