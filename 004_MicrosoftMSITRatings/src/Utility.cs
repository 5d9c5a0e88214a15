using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Web;
using System.Security.Principal;
using Microsoft.MSIT.Ratings.Business;
using Microsoft.SharePoint;
using Microsoft.Office.Server.Diagnostics;
using System.Reflection;
using System.Globalization;

namespace Microsoft.MSIT.Ratings
{
    /// <summary>
    /// Utility class used by the IR service.
    /// </summary>
    public static class Utility
    {        
        /// <summary>
        /// The static constructor runs once per AppDomain, so the environment and logger are fixed
        /// by whatever context exists on first touch of any Utility member.
        /// </summary>
        static Utility()
        {
            Init();
        }
       

        /// <summary>
        /// Gets the rating store environment.
        /// </summary>
        /// <value>The rating store environment.</value>
        public static IRatingStoreEnvironment RatingStoreEnvironment
        {
            get { return _ratingStoreEnvironment; }            

        }

        /// <summary>
        /// Logs the message with the specified EventLogEntryType through the configured logger.
        /// </summary>
        /// <param name="msg">The MSG.</param>
        public static void Log(EventLogEntryType eventLogType, string msg)
        {
            // Writing is elevated so the event log and ULS can be written under the application
            // pool account rather than the requesting user.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                _logger.Write(eventLogType, msg);
            });
        }

        /// <summary>
        /// Gets the user provider specified in the rating store configuration.
        /// </summary>
        /// <value>The user provider with which to resolve the logged in user into a unique user id.</value>       
        public static ILobUserIdProvider GetLobUserIdProvider()
        {
            ILobUserIdProvider userProvider = null;

            try
            {
                // The assembly and class names come from the rating store environment, so this
                // throws when the environment failed to initialize.
                AssemblyName an = new AssemblyName(RatingStoreEnvironment.LobUserProviderAssemblyName);
                Assembly assembly = Assembly.Load(an);               

                // The lookup ignores case; a class that exists but does not implement
                // ILobUserIdProvider yields null instead of an exception.
                userProvider = assembly.CreateInstance(
                                    RatingStoreEnvironment.LobUserProviderClass,
                                    true,
                                    BindingFlags.CreateInstance,
                                    null,
                                    null, null, null) as ILobUserIdProvider;
            }
            catch (Exception ex)
            {
                // Any load or creation failure is logged with the assembly name and then rethrown
                // unchanged to the caller.
                Log(EventLogEntryType.Error, String.Format(CultureInfo.InvariantCulture, Strings.Utility_AssemblyLoadFailure, RatingStoreEnvironment.LobUserProviderAssemblyName, ex.Message, ex.StackTrace));
               
                throw;
            }

            return userProvider;
        }      

        /// <summary>
        /// Helper method to initialize the rating store environment internal properties.
        /// </summary>
        private static void Init()
        {
            // Outside a web request the test environment and an event-log-only logger are used;
            // inside one, the store environment and both logs are set up.
            if (HttpContext.Current != null)
            {
                bool sourceCreated = true;
                try
                {
                   CreateSource();
                }
                catch (Exception ex)
                {
                    // The source could not be created, so the error goes straight to PortalLog;
                    // the logger then writes to the ULS log only, and the environment is still
                    // built below.
                    PortalLog.LogString("Source: {0}.  {1}.  {2}",
                        "SPP Ratings",
                       EventLogEntryType.Error,
                       Strings.Utility_EnvInitFailure + ": " + ex.Message + " Stack trace: " + ex.StackTrace);
                   sourceCreated = false;
                }

                try
                {  
                   // Logging must exist before the environment is built, because the success and
                   // failure messages below go through Log.
                   InitializeLogging(sourceCreated);

                   _ratingStoreEnvironment = new Microsoft.MSIT.Ratings.Store.RatingStoreEnvironment();
                   Log(EventLogEntryType.Information, Strings.Utility_EnvInitSuccess);
                }
                catch (Exception e)
                {
                   // A failure here leaves the environment null but still logs through the logger
                   // when InitializeLogging succeeded.
                   Log(EventLogEntryType.Information, String.Format(CultureInfo.InvariantCulture, Strings.Utility_EnvInitFailure, e.Message, e.StackTrace));
                }
            }
            else
            {
                _ratingStoreEnvironment = new Microsoft.MSIT.Ratings.Store.TestRSEnvironment();
                _logger = new Logger();
                _logger.AddLog(new AppEventLog());
            }          
        }

        private static void InitializeLogging(bool eventLog)
        {
            _logger = new Logger();            
            _logger.AddLog(new ULSLog());
            if (eventLog)
            {
                _logger.AddLog(new AppEventLog());
            }
        }

        private static void CreateSource()
        {
            // Checking and creating an event source needs rights the request user usually lacks,
            // so both run elevated.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {

                if (!EventLog.SourceExists(SOURCE))
                {
                    EventLog.CreateEventSource(SOURCE, "Application");
                }
            });
        }       

        private const string SOURCE = "SPP Ratings";
        private static IRatingStoreEnvironment _ratingStoreEnvironment;
        private static Logger _logger;
      
       
    }
}
