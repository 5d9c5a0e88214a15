/*
 * Holds the shared string constants of the ratings web layer: server-relative resource and skin
 * paths, the service path prefix, names, keys and default values for the configuration lists,
 * provider type strings, and user-facing and log message texts. The web service classes read the
 * path and message constants while handling a request. The format strings carry numbered
 * placeholders that callers fill through string.Format, so the number of placeholders must stay
 * matched with those calls.
 */
using System;

namespace Microsoft.MSIT.Ratings.Web
{
    /// <summary>
    /// Constants used for the Ratings configuration.
    /// </summary>
    public class GlobalConstants
    {
        // ------------------------------------------------------------------
        //   Common Constants Across the Rating
        // ------------------------------------------------------------------
        public const string RatingsGlobalJavaScriptPath = "/ContentRatingResourceFiles/Scripts/Ratings.js";
        /// <summary>
        /// HttpHandler reads the entity name from the fourth URI segment, so with this two-segment
        /// prefix a path such as /_layouts/Service.Ratings/rateditems/... yields "rateditems";
        /// adding or removing a segment here shifts that index.
        /// </summary>
        public const string RatingsGlobalServiceUri = "/_layouts/Service.Ratings";
        public const string RatingsDocumentLibrary = "ContentRatingResourceFiles";
        public const string RatingsConfigurationList = "Content Rating Configuration Settings";
        public const string RatingsDefaultConfigurationName = "@DefaultSettings$";

        public const string RatingsStoreConfigurationList = "Content Rating Store Configuration Settings";
        public const string RatingsStoreConfigurationName = "Store";
        public const string RatingsStoreConnectionStringKey = "connectionString";
        public const string RatingsStoreConnectionStringValue = "Data Source=<SERVER>;Initial Catalog=RatingStore;Integrated Security=SSPI;";
        public const string RatingsStoreLobUserProviderKey = "LobUserProvider";
        public const string RatingsStoreLobUserProviderValue = "Microsoft.MSIT.Ratings.Web.WebService.DefaultLobUserIdProvider; Microsoft.MSIT.Ratings.Web, Version=1.0.0.0, Culture=neutral, PublicKeyToken=039e36666027bfc6";
        public const string RatingsStoreEDSConnectionStringValue = "Data Source=dbserver.example;Initial Catalog=EDS;Integrated Security=SSPI;";
        public const string RatingsStoreConfigCacheTimeoutKey = "ConfigCacheTimeout"; 
        public const string RatingsStoreConfigCacheTimeoutValue = "0"; // default
        public const string RatingsStoreNamespaceConfigurationName = "Namespace";


        // ------------------------------------------------------------------
        //  RatingsStore Constants
        // ------------------------------------------------------------------        
        public const string SkinsPath = "/ContentRatingResourceFiles/Skins";
        /// <summary>
        /// Composed at compile time from SkinsPath, giving
        /// /ContentRatingResourceFiles/Skins/Raters; EntitySkins puts SkinsPath in front of each
        /// requested skin path.
        /// </summary>
        public const string RaterSkinsPath = SkinsPath + "/Raters";
        public const string CommentSkinsPath = SkinsPath + "/Comments";
		
        public const string MethodNotAllowedExceptionMsg = "This method is not allowed.";

        public const string UserPropertyProviderKey = "User Property Provider";
        public const string UserPropertyProviderValue= "Microsoft.MSIT.Ratings.PropertyProviders.UserInfoListPropertyProvider; Microsoft.MSIT.Ratings.PropertyProviders, Version=1.0.0.0, Culture=neutral, PublicKeyToken=039e36666027bfc6";
        public const string UserProperyConfigName = "UserPropertyProvider";

        // ------------------------------------------------------------------
        //  Rating Constants
        // ------------------------------------------------------------------
        public const string GuidSeparator = "}@{";

        // ------------------------------------------------------------------
        //  Error Messages
        // ------------------------------------------------------------------
        //Web Service Error Messages
        public const string BadAddressError = "Malformed service call.";
        /// <summary>
        /// EntityRatedItems raises this with number 1030 when inserting a rating hits the
        /// database's duplicate-rating error, and HttpHandler answers it with status 405.
        /// </summary>
        public const string IndexViolationError = "Index violation in the database, probably a result of a user inserting a duplicate rating.";
        public const string EntityRatedItem_UpdateNotAllowed = "Update is not allowed.  Add only.";
        public const string EntityRatedItem_RatingAccessError = "Only the creator of the rating can update it.";

        /// <summary>
        /// {0} takes the exception message and {1} its stack trace; HttpHandler writes the result
        /// only to the event log and not to the response.
        /// </summary>
        public const string GenericError = "Error in HttpHandler. Error msg: {0}  Stack trace: {1}";
        public const string GenericCodeBehindError = "Error in {0}.";
        /// <summary>
        /// Shown in place of the real message when an error is not a RatingServiceException or
        /// carries the general-exception number, so internal details stay out of the response body.
        /// </summary>
        public const string GenericServiceError = "An error in the ratings service has occured.  Please contact the site administrator.";
        public const string GenericWebPartError = "An error in the ratings WebPart has occured.  Please contact the site administrator.";

        // Config Error Message
        public const string ConfigName = "Store";
        public const string ConfigKey = "ConfigCacheTimeout";
        public const string ConfigRetrievalFaliure_LogMsg = "Unable to retrieve configuration settings. Error msg: {0}  Stack trace: {1}";
        public const string ConfigRetrievalFaliure_UserMsg = "Unable to retrieve configuration settings.";
    }
}
