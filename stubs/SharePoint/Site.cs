// Stand-in for SharePoint's site collections and webs (SPSite, SPWeb), kept in the farm file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public partial class SPSite : IDisposable
    {
        private XElement e;

        /// <summary>The site's element; after the farm file was reloaded, the same site in the new file.</summary>
        internal XElement E
        {
            get { return e = FarmStore.Current(e); }
            private set { e = value; }
        }
        private readonly string requestPath;

        internal SPSite(XElement e) { E = e; requestPath = ServerRelativeUrl; }

        public SPSite(string requestUrl)
        {
            Uri uri = new Uri(requestUrl);
            SPWebApplication app = SPWebApplication.Lookup(uri);
            requestPath = Uri.UnescapeDataString(uri.AbsolutePath);
            E = app.E.Elements("Site").Where(s => UrlUnder(requestPath, FarmStore.Attr(s, "ServerRelativeUrl")))
                .OrderByDescending(s => FarmStore.Attr(s, "ServerRelativeUrl").Length).FirstOrDefault();
            if (E == null) throw new FileNotFoundException("The site " + requestUrl + " could not be found in the Web application " + app.Name + ".");
        }

        public SPSite(Guid id)
        {
            E = FarmStore.WebApplications.SelectMany(a => a.Elements("Site")).FirstOrDefault(s => FarmStore.Id(s) == id);
            if (E == null) throw new FileNotFoundException("The site with the id " + id + " could not be found.");
            requestPath = ServerRelativeUrl;
        }

        /// <summary>
        /// The user token is ignored here, so the site opens as it would without one, while
        /// SharePoint opens it in that user's security context.
        /// </summary>
        public SPSite(Guid id, SPUserToken userToken) : this(id) { }
        public SPSite(string requestUrl, SPUserToken userToken) : this(requestUrl) { }

        /// <summary>True when path is url or lies below it.</summary>
        internal static bool UrlUnder(string path, string url)
        {
            path = path.TrimEnd('/') + "/";
            url = url.TrimEnd('/') + "/";
            return path.StartsWith(url, StringComparison.OrdinalIgnoreCase);
        }

        public Guid ID { get { return FarmStore.Id(E); } }
        public string ServerRelativeUrl { get { return FarmStore.Attr(E, "ServerRelativeUrl"); } }
        public SPWebApplication WebApplication { get { return new SPWebApplication(E.Parent); } }
        public string Url { get { return FarmStore.Attr(E.Parent, "Url").TrimEnd('/') + ServerRelativeUrl.TrimEnd('/'); } }
        public string HostName { get { return new Uri(Url).Host; } }
        public int Port { get { return new Uri(Url).Port; } }
        public SPWeb RootWeb { get { return new SPWeb(E.Element("Web"), this); } }
        public SPFeatureCollection Features { get { return new SPFeatureCollection(E, this); } }
        public SPWebCollection AllWebs { get { return new SPWebCollection(this, E.Descendants("Web")); } }
        public SPUser SystemAccount { get { return RootWeb.EnsureUser("SHAREPOINT\\system"); } }
        public SPUserToken UserToken { get { return new SPUserToken(); } }
        public bool AllowUnsafeUpdates { get; set; }

        public SPWeb OpenWeb()
        {
            return OpenWeb(requestPath);
        }

        public SPWeb OpenWeb(string strUrl)
        {
            if (!strUrl.StartsWith("/")) strUrl = ServerRelativeUrl.TrimEnd('/') + "/" + strUrl;
            XElement web = E.Descendants("Web").Where(w => UrlUnder(strUrl, FarmStore.Attr(w, "ServerRelativeUrl")))
                .OrderByDescending(w => FarmStore.Attr(w, "ServerRelativeUrl").Length).First();
            return new SPWeb(web, this);
        }

        public SPWeb OpenWeb(Guid gWebId)
        {
            XElement web = E.Descendants("Web").FirstOrDefault(w => FarmStore.Id(w) == gWebId);
            if (web == null) throw new FileNotFoundException("There is no Web with the id " + gWebId + ".");
            return new SPWeb(web, this);
        }

        /// <summary>
        /// Does nothing here, while SharePoint's Dispose releases the unmanaged resources held by
        /// the site object.
        /// </summary>
        public void Dispose() { }
    }

    public partial class SPUserToken { }

    public partial class SPWeb : IDisposable
    {
        private XElement e;

        /// <summary>The web's element; after the farm file was reloaded, the same web in the new file.</summary>
        internal XElement E
        {
            get { return e = FarmStore.Current(e); }
            private set { e = value; }
        }
        private readonly SPSite site;

        internal SPWeb(XElement e, SPSite site) { E = e; this.site = site; }

        public Guid ID { get { return FarmStore.Id(E); } }
        public SPSite Site { get { return site; } }
        public string Title { get { return FarmStore.Attr(E, "Title"); } set { E.SetAttributeValue("Title", value); } }
        public string Description { get { return FarmStore.Attr(E, "Description") ?? ""; } set { E.SetAttributeValue("Description", value); } }
        /// <summary>Setting it and calling Update moves the web and its sub-webs (WebMoved).</summary>
        public string ServerRelativeUrl { get { return FarmStore.Attr(E, "ServerRelativeUrl"); } set { movedFrom = movedFrom ?? ServerRelativeUrl; E.SetAttributeValue("ServerRelativeUrl", value); } }
        private string movedFrom;
        public string Name { get { return ServerRelativeUrl.TrimEnd('/').Split('/').Last(); } }
        public string Url { get { return FarmStore.Attr(site.E.Parent, "Url").TrimEnd('/') + ServerRelativeUrl.TrimEnd('/'); } }
        public bool IsRootWeb { get { return E.Parent == site.E; } }
        public SPWeb ParentWeb { get { return IsRootWeb ? null : new SPWeb(E.Parent, site); } }
        public SPWebCollection Webs { get { return new SPWebCollection(site, E.Elements("Web"), this); } }
        public SPListCollection Lists { get { return new SPListCollection(this); } }
        public SPFeatureCollection Features { get { return new SPFeatureCollection(E, this); } }
        public SPEventReceiverDefinitionCollection EventReceivers { get { return new SPEventReceiverDefinitionCollection(E); } }
        /// <summary>
        /// Kept but never read here, so updates always go through, while in SharePoint updates made
        /// during a GET request throw unless this is true.
        /// </summary>
        public bool AllowUnsafeUpdates { get; set; }
        public SPFolderCollection Folders { get { return new SPFolderCollection(this, ""); } }
        public SPFolder RootFolder { get { return new SPFolder(this, ""); } }

        private string WebRelative(string url)
        {
            if (url.StartsWith("http")) url = new Uri(url).AbsolutePath;
            return url.StartsWith("/") ? url.Substring(ServerRelativeUrl.TrimEnd('/').Length) : url;
        }

        public SPFieldCollection Fields { get { return new SPFieldCollection(FarmStore.Child(E, "Fields"), null); } }

        /// <summary>The item of a library file's URL or of a list's "{id}_.000" URL, else null.</summary>
        public SPListItem GetListItem(string strUrl)
        {
            string url = WebRelative(strUrl.Split('?')[0]).Trim('/');
            foreach (SPList list in Lists)
            {
                SPListItem item = list.Items.FirstOrDefault(i => string.Equals(i.Url, url, StringComparison.OrdinalIgnoreCase));
                if (item != null) return item;
            }
            return null;
        }
        public string GetFileAsString(string strUrl) { return File.ReadAllText(GetFile(strUrl).Path); }
        public SPFolder GetFolder(string strUrl) { return new SPFolder(this, WebRelative(strUrl)); }
        public SPFile GetFile(string strUrl) { return new SPFile(this, WebRelative(strUrl)); }

        /// <summary>The folder of the web application that holds this web's files.</summary>
        internal string Folder { get { return Path.Combine(site.WebApplication.Folder, ServerRelativeUrl.TrimStart('/')); } }

        /// <summary>A user of the site collection: an item of the root web's hidden User Information
        /// List (Title the display name, Name the login), added when first seen.</summary>
        public SPUser EnsureUser(string login)
        {
            SPWeb root = site.RootWeb;
            SPList users = root.Lists.TryGetList("User Information List");
            if (users == null)
            {
                users = root.Lists[root.Lists.Add("User Information List", "", SPListTemplateType.GenericList)];
                users.Hidden = true;
                users.Fields.Add("Name", SPFieldType.Text, true);
                users.Fields.Add("JobTitle", SPFieldType.Text, false);
                users.Fields.Add("EMail", SPFieldType.Text, false);
            }
            // Any login is accepted here and stored with its user part as the display name.
            // SharePoint's EnsureUser resolves the login against its user directory, takes the
            // display name and email from there, and throws when the login cannot be resolved.
            SPListItem user = users.Items.FirstOrDefault(u => string.Equals((string)u["Name"], login, StringComparison.OrdinalIgnoreCase));
            if (user == null)
            {
                user = users.Items.Add();
                user["Name"] = login;
                user["Title"] = login.Split('\\').Last();
                user.Update();
            }
            return new SPUser(user);
        }

        public SPUser CurrentUser
        {
            get
            {
                System.Web.HttpContext http = System.Web.HttpContext.Current;
                return http == null || http.User == null || string.IsNullOrEmpty(http.User.Identity.Name) ? null : EnsureUser(http.User.Identity.Name);
            }
        }

        /// <summary>True when the request posted this web's form digest; otherwise throws, as SharePoint does.</summary>
        public bool ValidateFormDigest()
        {
            System.Web.HttpContext http = System.Web.HttpContext.Current;
            if (http == null || http.Request.Form[WebControls.FormDigest.FieldName] != WebControls.FormDigest.For(this))
                throw new SPException("The security validation for this page is invalid. Click Back in your Web browser, refresh the page, and try your operation again.");
            return true;
        }

        public void Update()
        {
            string from = movedFrom;
            movedFrom = null;
            if (from != null && from != ServerRelativeUrl)
                foreach (XElement sub in E.Descendants("Web"))
                    sub.SetAttributeValue("ServerRelativeUrl", ServerRelativeUrl.TrimEnd('/') + FarmStore.Attr(sub, "ServerRelativeUrl").Substring(from.TrimEnd('/').Length));
            FarmStore.Save();
            if (from != null && from != ServerRelativeUrl) Events.Fire(this, SPEventReceiverType.WebMoved, from);
        }

        /// <summary>
        /// Removes the web together with any sub-webs, while SharePoint refuses to delete a web
        /// that still has sub-webs and throws instead.
        /// </summary>
        public void Delete()
        {
            E.Remove();
            FarmStore.Save();
        }

        public void Dispose() { }
    }

    public partial class SPUser
    {
        internal readonly SPListItem Item;
        internal SPUser(SPListItem item) { Item = item; }
        public int ID { get { return Item.ID; } }
        public string LoginName { get { return (string)Item["Name"]; } }
        public string Name { get { return Item.Title; } }
        public string Email { get { return (string)Item["EMail"] ?? ""; } }
        public SPUserToken UserToken { get { return new SPUserToken(); } }
        public override string ToString() { return LoginName; }
    }

    public partial class SPWebCollection : IEnumerable<SPWeb>
    {
        private readonly SPSite site;
        private readonly List<XElement> webs;
        private readonly SPWeb parent;

        internal SPWebCollection(SPSite site, IEnumerable<XElement> webs, SPWeb parent = null)
        {
            this.site = site;
            this.webs = webs.ToList();
            this.parent = parent;
        }

        public int Count { get { return webs.Count; } }
        public SPWeb this[int index] { get { return new SPWeb(webs[index], site); } }
        public SPWeb this[Guid id] { get { return site.OpenWeb(id); } }
        public SPWeb this[string name]
        {
            get { return new SPWeb(webs.First(w => string.Equals(new SPWeb(w, site).Name, name, StringComparison.OrdinalIgnoreCase)), site); }
        }

        /// <summary>Creates a sub-web of the parent web.</summary>
        public SPWeb Add(string strWebUrl, string strTitle, string strDescription, uint nLCID, string strWebTemplate, bool useUniquePermissions, bool bConvertIfThere)
        {
            // The LCID, unique-permissions and convert flags are ignored and the template name is
            // only stored, so no lists or features come with the new web as they do in SharePoint.
            // A URL already in use is not refused here, while SharePoint throws.
            XElement web = new XElement("Web", new XAttribute("ID", Guid.NewGuid()), new XAttribute("Title", strTitle),
                new XAttribute("Description", strDescription ?? ""), new XAttribute("WebTemplate", strWebTemplate ?? ""),
                new XAttribute("ServerRelativeUrl", parent.ServerRelativeUrl.TrimEnd('/') + "/" + strWebUrl));
            parent.E.Add(web);
            FarmStore.Save();
            return new SPWeb(web, site);
        }

        public IEnumerator<SPWeb> GetEnumerator() { return webs.Select(w => new SPWeb(w, site)).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public static partial class SPSecurity
    {
        public delegate void CodeToRunElevated();

        /// <summary>There are no permissions here: the code simply runs.</summary>
        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode) { secureCode(); }
    }
}

namespace Microsoft.SharePoint.Security
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public partial class SharePointPermissionAttribute : System.Security.Permissions.CodeAccessSecurityAttribute
    {
        public SharePointPermissionAttribute(System.Security.Permissions.SecurityAction action) : base(action) { }
        public bool ObjectModel { get; set; }
        public bool Impersonate { get; set; }
        /// <summary>
        /// Gives no permission here, so the attribute demands nothing, while SharePoint's builds a
        /// SharePointPermission from its settings.
        /// </summary>
        public override System.Security.IPermission CreatePermission() { return null; }
    }
}

namespace Microsoft.SharePoint.Utilities
{
    public static partial class SPUtility
    {
        /// <summary>Checks the posted form digest of the current request against the web's.</summary>
        public static bool ValidateFormDigest()
        {
            return SPContext.Current.Web.ValidateFormDigest();
        }

        /// <summary>"~site/x" is relative to the web, "~sitecollection/x" to the site collection, "/x" to the server.</summary>
        public static string GetServerRelativeUrlFromPrefixedUrl(string url)
        {
            if (url.StartsWith("~sitecollection", StringComparison.OrdinalIgnoreCase)) return SPContext.Current.Site.ServerRelativeUrl.TrimEnd('/') + url.Substring(15);
            if (url.StartsWith("~site", StringComparison.OrdinalIgnoreCase)) return SPContext.Current.Web.ServerRelativeUrl.TrimEnd('/') + url.Substring(5);
            return url;
        }
    }

    public static partial class SPHttpUtility
    {
        public static string HtmlDecode(string s) { return System.Web.HttpUtility.HtmlDecode(s); }
        /// <summary>
        /// Here allowHashParameter is ignored, so '#' is left as it is, while SharePoint's encodes
        /// it when that flag is false.
        /// </summary>
        public static string UrlPathEncode(string s, bool allowHashParameter) { return System.Web.HttpUtility.UrlPathEncode(s); }

        /// <summary>The text as the inside of a JavaScript string literal.</summary>
        public static string EcmaScriptStringLiteralEncode(string s)
        {
            if (s == null) return "";
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (char c in s)
            {
                if (char.IsLetterOrDigit(c) || c == ' ' || c == '.' || c == '/' || c == '_' || c == '-' || c == ':' || c == '?' || c == '=' || c == ',') sb.Append(c);
                else sb.AppendFormat("\\u{0:x4}", (int)c);
            }
            return sb.ToString();
        }
    }
}


namespace Microsoft.SharePoint.Workflow
{
    /// <summary>There are no workflows here.</summary>
    public partial class SPWorkflowAssociation { }
}

namespace Microsoft.SharePoint.Administration.Claims
{
    /// <summary>There are no claims here.</summary>
    public partial class SPClaimProviderManager { }
}

namespace Microsoft.SharePoint.WebPartPages.Communication
{
    /// <summary>There is no web part communication framework here.</summary>
    public partial interface ICellProvider { }
}
