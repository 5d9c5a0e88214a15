namespace Microsoft.MSIT.Ratings.PropertyProviders
{
    using System.Collections.Generic;
    using System.Web;
    using Microsoft.MSIT.Ratings.Store;
    using Microsoft.Office.Server;
    using Microsoft.Office.Server.UserProfiles;
    using Microsoft.SharePoint;
    using System.Diagnostics;

    /// <summary>
    /// Decorates account information with properties coming from the Shared Services
    /// profile property provider in MOSS.
    /// </summary>
    public class SPProfilePropertyProvider : IDecorateAccount
    {
        private List<IDecorateAccount> _decorators = new List<IDecorateAccount>();

        private Dictionary<string, string> _properties = new Dictionary<string, string>();

        /// <summary>
        /// Has a default for the profile attribute key
        /// </summary>
        private string jobRole = "JobRole";

        /// <summary>
        /// Has a default for the profile attributre key
        /// </summary>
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
        /// Adds attributes from the SharePoint Personal profile store and adds them to the account base.
        /// </summary>
        /// <param name="attributeBag">The set of name-value pairs of the account attributes</param>
        /// <param name="lobUserId">A LOB user id that is resonsible for building this account</param>
        public void AddUserAttributes(IDictionary<string, string> attributeBag, string lobUserId)
        {
            // The bag is kept in a field because the elevated delegate writes into it. Concurrent
            // calls on one instance would share it.
            _attributeBag = attributeBag;

            // Must run before the delegate so that configured profile keys replace the defaults.
            SetPropertyNames();

            // We are going out-of-process in the code below, but we don't need to do anything
            // to insure that our security context is thrown across.  The top-level SP thread
            // will do this

            SPSecurity.RunWithElevatedPrivileges(
                delegate
                {
                    // A null context means Shared Services is not set up for this site, and that
                    // is reported as a general error.
                    ServerContext sc = ServerContext.GetContext(SPContext.Current.Site);

                    if (sc == null)
                    {
                        Utility.Log(EventLogEntryType.Error, Strings.PropertyProvider_ProfileStoreNotConfigured);

                        throw new RatingServiceException(Strings.PropertyProvider_ProfileStoreNotConfigured,
                            (int)RatingMessages.GeneralError);
                    }

                    UserProfileManager manager = new UserProfileManager(sc);

                    if (!manager.UserExists(lobUserId))
                    {
                        throw new RatingServiceException(Strings.PropertyProvider_InvalidLoginAccount,
                            (int)RatingMessages.InvalidLogon);
                    }

                    UserProfile profile = manager.GetUserProfile(lobUserId);

                    
                    // Check to see if the userprofile exists in this profile store as well, there is a weird case where we find a LogonName in 
                    // ProfileDB (after reseting it) and then on FindProfile(LogonName) the data we retrieve is outdated.

                    try
                    {
                        if (profile["PersonnelNumber"].Value == null)
                        {
                            throw new RatingServiceException(Strings.PropertyProvider_InvalidLoginAccount,
                                (int)RatingMessages.InvalidLogon);
                        }
                    }
                    catch (System.NullReferenceException)
                    {
                        throw new RatingServiceException(Strings.PropertyProvider_ProfileStoreNotConfigured,
                            (int)RatingMessages.ConfigError);
                    }
                   
                    if (profile["PersonnelNumber"].Value == null)
                    {
                        throw new RatingServiceException(Strings.PropertyProvider_InvalidLoginAccount,
                            (int)RatingMessages.InvalidLogon);
                    }

                    // Add throws if DisplayName is already present. A missing or empty
                    // display-name property throws NullReferenceException here, and nothing
                    // catches it.
                    _attributeBag.Add("DisplayName", profile[displayName].Value.ToString());

                    // JobRole is optional: a missing property or a null value falls back to an
                    // empty string.
                    try
                    {
                        _attributeBag.Add("JobRole", profile[jobRole].Value.ToString());
                    }
                    catch (System.NullReferenceException)
                    {
                        _attributeBag.Add("JobRole", string.Empty);
                    }
                });
        }

        /// <summary>
        /// Set the custom attribute property names coming from the SPProfileProvider
        /// if they exist. Defaults are:
        /// 
        /// JobRole (attribute: JobRole)
        /// DisplayName (attribute: PreferredName)
        /// </summary>
        private void SetPropertyNames()
        {
            // Only the keys "JobRole" and "DisplayName" are read. Each one names the profile
            // property used for that attribute, and any other keys are ignored.
            if (_properties.Count > 0)
            {
                if (_properties.ContainsKey("JobRole"))
                {
                    this.jobRole = _properties["JobRole"];
                }

                if (_properties.ContainsKey("DisplayName"))
                {
                    this.displayName = _properties["DisplayName"];
                }
            }
        }
    }
}
