namespace Microsoft.MSIT.Ratings.Store
{
    using System.Collections.Generic;

    /// <summary>
    /// A class that add user properties to user attribute dictionary
    /// </summary>
    public class PropertyProvider : IDecorateAccount
    {
        #region Members

        private List<IDecorateAccount> _decorators;

        /// <summary>
        /// Exposed through Properties but never used by AddUserAttributes.
        /// </summary>
        private Dictionary<string, string> _properties = new Dictionary<string, string>();

        #endregion

        #region Properties

        public PropertyProvider() 
        {
            _decorators = new List<IDecorateAccount>();
        }

        /// <summary>
        /// Gets an IDecorateAccount list
        /// </summary>
        public IList<IDecorateAccount> Decorators
        {
            get { return this._decorators; }
        }

        /// <summary>
        /// Gets a list of user properties
        /// </summary>
        public IDictionary<string, string> Properties
        {
            get { return this._properties; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Add extended user profile attributes
        /// </summary>
        /// <param name="attributeBag">A dictionary of attributes</param>
        /// <param name="lobUserId">The lob user id</param>
        public void AddUserAttributes(IDictionary<string, string> attributeBag, string lobUserId)
        {
            // If no decorators are registered, the attribute bag is left unchanged.
            foreach (IDecorateAccount decorator in this._decorators)
            {
                decorator.AddUserAttributes(attributeBag, lobUserId);
            }
        }

        #endregion
    }
}
