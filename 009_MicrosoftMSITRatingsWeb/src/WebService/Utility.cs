/*
 * Static helpers for the rating web service cover a lazily created LOB user id provider, a cached
 * lookup of the Central Administration root site, and the configuration cache timeout. The admin
 * site is found by walking the farm's servers, their service instances and web service
 * applications. It is then held in a static field shared by later calls, including the SPSite
 * overload. ConfigCacheTimeout reads the "Store" entry of "Content Rating Store Configuration
 * Settings" from that site on every access. WindowsAuthLobUserIdProvider returns the account part
 * of the Windows logon name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Principal;
using Microsoft.MSIT.Ratings.Business;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.MSIT.Ratings.Configuration;
using System.Web;

namespace Microsoft.MSIT.Ratings.Web.WebService
{
    public sealed class Utility
    {
        /// <summary>
        /// Set only once a match is found, so the farm walk runs again on each call until it
        /// succeeds.
        /// </summary>
        private static SPSite _centralAdminRootSite = null;

        /// <summary>
        /// The private constructor prevents instances, leaving only the static members.
        /// </summary>
        private Utility()
        {
        }

        private static ILobUserIdProvider _lobUserIdProvider;
        /// <summary>
        /// Created on first read and reused afterwards. If the factory returns null, it is asked
        /// again on the next read.
        /// </summary>
        public static ILobUserIdProvider LobUserIdProvider
        {
            get
            {
                if (_lobUserIdProvider == null)
                {
                    _lobUserIdProvider = Microsoft.MSIT.Ratings.Utility.GetLobUserIdProvider();
                }
                return _lobUserIdProvider;
            }
        }

        /// <summary>
        /// Returns the first site collection of the first administration web application found. The
        /// result is cached, so later calls return it without walking the farm again.
        /// </summary>
        public static SPSite GetCentralAdminRootSite(SPFarm sPFarm)
        {
            if (_centralAdminRootSite == null)
            {
                foreach (SPServer server in sPFarm.Servers)
                {
                    foreach (SPServiceInstance ins in server.ServiceInstances)
                    {
                        if (ins.Service is SPWebService)
                        {
                            foreach (SPWebApplication app in ((SPWebService)ins.Service).WebApplications)
                            {
                                if (app.IsAdministrationWebApplication)
                                {
                                    _centralAdminRootSite = app.Sites[0];
                                    return _centralAdminRootSite;
                                }
                            }
                        }
                    }
                }
            }

            return _centralAdminRootSite;
        }

        /// <summary>
        /// Reaches the farm through the site's web application and fills the cache through the farm
        /// overload. That overload's return value is ignored, and the static field is returned
        /// instead.
        /// </summary>
        public static SPSite GetCentralAdminRootSite(SPSite site)
        {
            if (_centralAdminRootSite == null)
            {
                SPWebApplication sPWebApplication = site.WebApplication;
                SPFarm sPFarm = sPWebApplication.Farm;
                GetCentralAdminRootSite(sPFarm);
            }

            return _centralAdminRootSite;
        }
        /// <summary>
        /// The current site only leads to the farm, while the value itself is read from the Central
        /// Administration site. A missing key or a non-integer value throws out of the elevated
        /// block.
        /// </summary>
        public static int ConfigCacheTimeout
        {
            get
            {
                int configCacheTimeout = 0;

                SPSite thisSite = SPContext.Current.Site;
                SPSecurity.RunWithElevatedPrivileges(delegate
                {
                    ConfigurationManager configurationManager = new ConfigurationManager();
                    SPSite sPSite = GetCentralAdminRootSite(thisSite);
                    Dictionary<string, string> dict = configurationManager.GetConfiguration(sPSite, "Content Rating Store Configuration Settings", "Store");

                    configCacheTimeout = Int32.Parse(dict["ConfigCacheTimeout"], CultureInfo.InvariantCulture);
                });
                return configCacheTimeout;
            }
        }
    }
    public class WindowsAuthLobUserIdProvider : ILobUserIdProvider
    {
        public string LobUserId
        {
            get
            {
                return HttpContext.Current.Request.LogonUserIdentity.Name.Split(new char[] { '\\' })[1];
            }
        }
    }
}
