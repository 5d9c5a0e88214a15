// Stand-in for SharePoint Server's diagnostics (Microsoft.Office.Server.Diagnostics): the ULS log is
// a text file, logs/uls.log beside the farm file.
using System;
using System.Globalization;
using System.IO;
using Microsoft.SharePoint;

namespace Microsoft.Office.Server.Diagnostics
{
    public static partial class PortalLog
    {
        public static void LogString(string format, params object[] args)
        {
            string folder = FarmStore.MapFolder("logs");
            Directory.CreateDirectory(folder);
            File.AppendAllText(Path.Combine(folder, "uls.log"), DateTime.Now.ToString("s", CultureInfo.InvariantCulture) + " " + string.Format(format, args) + Environment.NewLine);
        }
    }
}

namespace Microsoft.Office.Server
{
    /// <summary>The shared services of a site: here always the farm's own user profiles.</summary>
    public partial class ServerContext
    {
        private ServerContext() { }
        public static ServerContext GetContext(SPSite site) { return new ServerContext(); }
    }
}

namespace Microsoft.Office.Server.UserProfiles
{
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>User profiles kept in the farm file: &lt;UserProfile AccountName="DOMAIN\user"&gt;
    /// &lt;Property Name="..." Value="..."/&gt;; an account matches by its whole name or its user part.</summary>
    public partial class UserProfileManager
    {
        public UserProfileManager(ServerContext context) { }

        private static XElement Find(string accountName)
        {
            return FarmStore.Root.Elements("UserProfile").FirstOrDefault(p =>
            {
                string account = FarmStore.Attr(p, "AccountName");
                return string.Equals(account, accountName, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(account.Split('\\').Last(), accountName, StringComparison.OrdinalIgnoreCase);
            });
        }

        public bool UserExists(string accountName) { return Find(accountName) != null; }

        public UserProfile GetUserProfile(string accountName)
        {
            XElement profile = Find(accountName);
            if (profile == null) throw new ArgumentException("No user profile for " + accountName);
            return new UserProfile(profile);
        }
    }

    public partial class UserProfile
    {
        private readonly XElement e;
        internal UserProfile(XElement e) { this.e = e; }

        /// <summary>A property's value, or null when the profile has no such property.</summary>
        public UserProfileValueCollection this[string propertyName]
        {
            get
            {
                XElement p = e.Elements("Property").FirstOrDefault(x => FarmStore.Attr(x, "Name") == propertyName);
                return p == null ? null : new UserProfileValueCollection(FarmStore.Attr(p, "Value"));
            }
        }
    }

    public partial class UserProfileValueCollection
    {
        internal UserProfileValueCollection(object value) { Value = value; }
        public object Value { get; set; }
    }
}

namespace Microsoft.Office.Server.ServerRedirector
{
    /// <summary>There is no server redirector here.</summary>
    public partial class ServerRedirectorConfiguration { }
}
