namespace Microsoft.MSIT.Ratings.Business
{
    using System.Data;
    using System.Globalization;
    using System.Text;
    using Microsoft.Security.Application;
    using Microsoft.MSIT.Ratings.Store;

    /// <summary>
    /// Represents user account for service
    /// </summary>
    public class UserAccount
    {        
        private int _accountId;        
        private string _lobUserId;        
        private string _displayName;        
        private string _jobRole;
        private RatingStore _store;

        /// <summary>
        /// Initializes a new instance of the UserAccount class.
        /// </summary>
        /// <param name="ratingStore">RatingStore Instance</param>
        /// <param name="accountId">Id of account</param>
        /// <param name="lobUserId">User Id</param>
        /// <param name="displayName">User's Display Name</param>
        /// <param name="jobRole">User's Job Role</param>
        internal UserAccount(RatingStore ratingStore, int accountId, string lobUserId, string displayName, string jobRole)
        {
            _accountId = accountId;
            _lobUserId = lobUserId;
            _displayName = displayName;
            _jobRole = jobRole;
            _store = ratingStore;
        }

        /// <summary>
        /// Initializes a new instance of the UserAccount class.
        /// </summary>
        /// <param name="ratingStore">RatingStore Instance</param>
        /// <param name="lobUserId">User Id</param>
        internal UserAccount(RatingStore ratingStore, string lobUserId)
        {
            _store = ratingStore;
            UserAccountDataService uads = _store.UserAccountDataService;
            // The account is looked up with the environment's user property provider. The lookup
            // must return at least one row, because Rows[0] throws IndexOutOfRangeException on an
            // empty table.
            DataTable table = uads.GetUserAccount(lobUserId, Utility.RatingStoreEnvironment.UserPropertyProvider);
 
            // The cast requires AccountId to be a non-null int column. The text fields use
            // ToString, so a DBNull value becomes an empty string.
            _accountId = (int)table.Rows[0]["AccountId"];
            _lobUserId = table.Rows[0]["LobUserId"].ToString();
            _displayName = table.Rows[0]["DisplayName"].ToString();
            _jobRole = table.Rows[0]["JobRole"].ToString();
        }

        /// <summary>
        /// Initializes a new instance of the UserAccount class.
        /// </summary>
        /// <param name="contentSourceId">Content Source Id</param>
        /// <param name="lobUserId">User Id</param>
        public UserAccount(string contentSourceId, string lobUserId)
        {
            // This public overload does the same lookup as the internal one, but it finds the
            // store from the content source id itself.
            _store = Utility.RatingStoreEnvironment.GetRatingStore(contentSourceId);
            UserAccountDataService uads = _store.UserAccountDataService;
            DataTable table = uads.GetUserAccount(lobUserId, Utility.RatingStoreEnvironment.UserPropertyProvider);

            _accountId = (int)table.Rows[0]["AccountId"];
            _lobUserId = table.Rows[0]["LobUserId"].ToString();
            _displayName = table.Rows[0]["DisplayName"].ToString();
            _jobRole = table.Rows[0]["JobRole"].ToString();
        }

        /// <summary>
        /// Account Id.  
        /// </summary>
        public int AccountId
        {
            get
            {
                return _accountId;
            }
        }

        /// <summary>
        /// User Id.
        /// </summary>
        public string LobUserId
        {
            get
            {
                return _lobUserId;
            }
        }

        /// <summary>
        /// Display name of user to be shown in RatingRollUp SharePoint webpart.  
        /// </summary>
        public string DisplayName
        {
            get
            {
                return _displayName;
            }
        }

        /// <summary>
        /// A short description which is shown below the user's display name.  
        /// </summary>
        public string JobRole
        {
            get
            {
                return _jobRole;
            }
        }

        /// <summary>
        /// Gets the user account as xml
        /// </summary>
        public string Xml
        {
            get
            {
                StringBuilder xml = new StringBuilder();
                xml.Append("<UserAccount>");
                // Only the string fields are XML-encoded. The numeric account id needs no
                // escaping, and the invariant culture keeps its digits free of locale formatting.
                xml.AppendFormat(CultureInfo.InvariantCulture, "<accountId>{0}</accountId>", _accountId);
                xml.AppendFormat(CultureInfo.InvariantCulture, "<lobUserId>{0}</lobUserId>", AntiXss.XmlEncode(_lobUserId));
                xml.AppendFormat(CultureInfo.InvariantCulture, "<displayName>{0}</displayName>", AntiXss.XmlEncode(_displayName));
                xml.AppendFormat(CultureInfo.InvariantCulture, "<jobRole>{0}</jobRole>", AntiXss.XmlEncode(_jobRole));
                xml.Append("</UserAccount>");
                return xml.ToString();
            }
        }
    }
}
