namespace Microsoft.MSIT.Ratings.PropertyProviders
{
    using System.Collections.Generic;
    using System.Web;
    using Microsoft.MSIT.Ratings.Store;

    /// <summary>
    /// A generic property provider used when a site has no user context
    /// </summary>
    public class GenericPropertyProvider : IDecorateAccount
    {
        private List<IDecorateAccount> _decorators = new List<IDecorateAccount>();

        private Dictionary<string, string> _properties = new Dictionary<string, string>();

        private string jobRole = "JobRole";

        private string displayName = "PreferredName";

        private IDictionary<string, string> _attributeBag; 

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
        /// Adds user information based on the HttpCOntext.
        /// </summary>
        /// <param name="attributeBag">The set of name-value pairs of the account attributes</param>
        /// <param name="lobUserId">A LOB user id that is resonsible for building this account</param>
        public void AddUserAttributes(IDictionary<string, string> attributeBag, string lobUserId)
        {
            // The bag is stored in a field, so concurrent calls on one instance overwrite each
            // other's reference.
            _attributeBag = attributeBag;

            // Add throws if DisplayName or JobRole is already in the bag, so this provider must
            // run before anything that sets those keys. It requires an HTTP request with an
            // authenticated user.
            _attributeBag.Add("DisplayName", HttpContext.Current.User.Identity.Name);
            _attributeBag.Add("JobRole", string.Empty);
        }
    }
}
