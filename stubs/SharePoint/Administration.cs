// Stand-in for SharePoint's administration object model (Microsoft.SharePoint.Administration):
// farm, web applications, solutions, web.config modifications, servers and the (empty) timer.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>
    /// Keeps the farm as an XML tree read and written through FarmStore: each persisted object
    /// wraps one element, Update calls FarmStore.Save, and web.config modifications are child
    /// elements that ApplyWebConfigModifications writes straight into each web application's
    /// folder.
    /// </summary>
    public enum SPRunningJobStatus { Initialized, Failed, Succeeded, Aborted, Scheduled }

    public partial class SPPersistedObject
    {
        internal readonly XElement E;
        internal SPPersistedObject(XElement e) { E = e; }
        public virtual Guid Id { get { return FarmStore.Id(E); } }
        public string Name { get { return FarmStore.Attr(E, "Name"); } set { E.SetAttributeValue("Name", value); } }
        public virtual void Update() { FarmStore.Save(); }
        public override bool Equals(object obj) { SPPersistedObject o = obj as SPPersistedObject; return o != null && o.E == E; }
        public override int GetHashCode() { return E.GetHashCode(); }
    }

    public partial class SPFarm : SPPersistedObject
    {
        private SPFarm() : base(FarmStore.Root) { }
        /// <summary>
        /// Each call wraps the stored root in a new object; Equals compares the wrapped element, so
        /// any two of these objects are equal.
        /// </summary>
        public static SPFarm Local { get { return new SPFarm(); } }
        public SPSolutionCollection Solutions { get { return new SPSolutionCollection(); } }
        public SPTimerService TimerService { get { return new SPTimerService(); } }
        public SPServiceCollection Services { get { return new SPServiceCollection(); } }
        public IEnumerable<SPServer> Servers { get { return new[] { SPServer.Local }; } }
        public SPFeatureCollection Features { get { return new SPFeatureCollection(E, this); } }
    }

    public partial class SPServiceCollection
    {
        public T GetValue<T>() where T : class
        {
            // Only the content web service is found; any other type gives null, where SharePoint
            // returns the farm's service of that type.
            if (typeof(T) == typeof(SPWebService)) return SPWebService.ContentService as T;
            return null;
        }
    }

    public partial class SPServer
    {
        public static SPServer Local { get { return new SPServer(); } }
        public Guid Id { get { return FarmStore.Id(FarmStore.Child(FarmStore.Root, "Server")); } }
        public string Name { get { return Environment.MachineName; } }
        public IEnumerable<SPServiceInstance> ServiceInstances { get { return new[] { new SPServiceInstance() }; } }
    }

    public partial class SPServiceInstance
    {
        public SPWebService Service { get { return SPWebService.ContentService; } }
    }

    public partial class SPTimerService
    {
        public SPJobDefinitionCollection JobDefinitions { get { return new SPJobDefinitionCollection(); } }
    }

    /// <summary>There is no timer service: deploys finish at once, so no job is ever pending.</summary>
    public partial class SPJobDefinitionCollection : List<SPJobDefinition> { }

    public abstract partial class SPJobDefinition
    {
        public virtual void Execute(Guid targetInstanceId) { }
    }

    public partial class SPWebService : SPPersistedObject
    {
        private SPWebService() : base(FarmStore.Child(FarmStore.Root, "ContentService")) { }
        public static SPWebService ContentService { get { return new SPWebService(); } }
        /// <summary>
        /// Gives the content service itself, whereas SharePoint's administration service is the
        /// separate Central Administration web service.
        /// </summary>
        public static SPWebService AdministrationService { get { return ContentService; } }

        public Collection<SPWebConfigModification> WebConfigModifications
        {
            get { return new SPWebConfigModificationCollection(E); }
        }

        public IEnumerable<SPWebApplication> WebApplications
        {
            get { return FarmStore.WebApplications.Select(e => new SPWebApplication(e)); }
        }

        public SPFarm Farm { get { return SPFarm.Local; } }

        /// <summary>Writes the modifications of the content service and of each web application into
        /// that web application's web.config, taking out first those applied before and since removed.</summary>
        public void ApplyWebConfigModifications()
        {
            // The files are written at once on this machine, with no timer job, unlike SharePoint,
            // which schedules one to change web.config on every server.
            foreach (SPWebApplication app in WebApplications)
            {
                string path = Path.Combine(app.Folder, "web.config");
                XmlDocument config = new XmlDocument();
                if (File.Exists(path)) config.Load(path); else config.LoadXml("<configuration/>");
                List<SPWebConfigModification> wanted = WebConfigModifications.Concat(app.WebConfigModifications).ToList();
                XElement applied = FarmStore.Child(app.E, "Applied");
                foreach (SPWebConfigModification old in new SPWebConfigModificationCollection(applied).Where(m => !wanted.Contains(m)))
                    old.Revert(config);
                foreach (SPWebConfigModification mod in wanted.OrderBy(m => m.Sequence))
                    mod.Apply(config);
                applied.RemoveAll();
                foreach (SPWebConfigModification mod in wanted) applied.Add(mod.ToElement());
                Directory.CreateDirectory(app.Folder);
                config.Save(path);
            }
            FarmStore.Save();
        }
    }

    /// <summary>Writes each change through to the farm file's element; Update saves it.</summary>
    internal partial class SPWebConfigModificationCollection : Collection<SPWebConfigModification>
    {
        private readonly XElement owner;

        public SPWebConfigModificationCollection(XElement owner)
        {
            this.owner = owner;
            foreach (XElement e in owner.Elements("WebConfigModification")) Items.Add(SPWebConfigModification.FromElement(e));
        }

        private void Store()
        {
            owner.Elements("WebConfigModification").Remove();
            foreach (SPWebConfigModification mod in Items) owner.Add(mod.ToElement());
        }

        protected override void InsertItem(int index, SPWebConfigModification item) { base.InsertItem(index, item); Store(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); Store(); }
        protected override void SetItem(int index, SPWebConfigModification item) { base.SetItem(index, item); Store(); }
        protected override void ClearItems() { base.ClearItems(); Store(); }
    }

    public partial class SPWebConfigModification
    {
        public enum SPWebConfigModificationType { EnsureChildNode, EnsureAttribute, EnsureSection }

        public string Name { get; set; }
        public string Path { get; set; }
        public string Owner { get; set; }
        public string Value { get; set; }
        public uint Sequence { get; set; }
        public SPWebConfigModificationType Type { get; set; }

        public SPWebConfigModification() { }
        public SPWebConfigModification(string name, string xpath) { Name = name; Path = xpath; }

        /// <summary>Two modifications are the same entry when every stored member is equal.</summary>
        public override bool Equals(object obj)
        {
            SPWebConfigModification o = obj as SPWebConfigModification;
            return o != null && o.Name == Name && o.Path == Path && o.Owner == Owner && o.Value == Value && o.Type == Type;
        }

        public override int GetHashCode() { return (Name + "|" + Path).GetHashCode(); }

        internal XElement ToElement()
        {
            return new XElement("WebConfigModification", new XAttribute("Name", Name ?? ""), new XAttribute("Path", Path ?? ""),
                new XAttribute("Owner", Owner ?? ""), new XAttribute("Value", Value ?? ""), new XAttribute("Type", Type),
                new XAttribute("Sequence", Sequence));
        }

        internal static SPWebConfigModification FromElement(XElement e)
        {
            return new SPWebConfigModification(FarmStore.Attr(e, "Name"), FarmStore.Attr(e, "Path"))
            {
                Owner = FarmStore.Attr(e, "Owner"),
                Value = FarmStore.Attr(e, "Value"),
                Type = (SPWebConfigModificationType)Enum.Parse(typeof(SPWebConfigModificationType), FarmStore.Attr(e, "Type")),
                Sequence = uint.Parse(FarmStore.Attr(e, "Sequence") ?? "0")
            };
        }

        /// <summary>The node at Path; its missing plain element steps are created.</summary>
        private XmlNode Parent(XmlDocument config, bool create)
        {
            XmlNode node = config.SelectSingleNode(Path);
            if (node != null || !create) return node;
            node = config;
            foreach (string step in Path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                XmlNode next = node.SelectSingleNode(step);
                if (next == null) next = node.AppendChild(config.CreateElement(step));
                node = next;
            }
            return node;
        }

        internal void Apply(XmlDocument config)
        {
            XmlNode parent = Parent(config, true);
            switch (Type)
            {
                case SPWebConfigModificationType.EnsureAttribute:
                    ((XmlElement)parent).SetAttribute(Name, Value);
                    break;
                case SPWebConfigModificationType.EnsureSection:
                    if (parent.SelectSingleNode(Name) == null) parent.AppendChild(config.CreateElement(Name));
                    break;
                default:
                    if (parent.SelectSingleNode(Name) == null)
                    {
                        XmlDocumentFragment fragment = config.CreateDocumentFragment();
                        fragment.InnerXml = Value;
                        parent.AppendChild(fragment);
                    }
                    break;
            }
        }

        internal void Revert(XmlDocument config)
        {
            XmlNode parent = Parent(config, false);
            if (parent == null) return;
            if (Type == SPWebConfigModificationType.EnsureAttribute)
            {
                ((XmlElement)parent).RemoveAttribute(Name);
                return;
            }
            foreach (XmlNode node in parent.SelectNodes(Name).Cast<XmlNode>().ToList()) parent.RemoveChild(node);
        }
    }

    public partial class SPWebApplication : SPPersistedObject
    {
        internal SPWebApplication(XElement e) : base(e) { }

        public static SPWebApplication Lookup(Uri requestUri)
        {
            XElement app = FarmStore.WebApplications.FirstOrDefault(a => SameAuthority(new Uri(FarmStore.Attr(a, "Url")), requestUri));
            if (app == null) throw new FileNotFoundException("No web application at " + requestUri);
            return new SPWebApplication(app);
        }

        internal static bool SameAuthority(Uri a, Uri b)
        {
            return a.Port == b.Port && (a.Host == b.Host || (a.IsLoopback && b.IsLoopback));
        }

        /// <summary>The folder that holds this web application's web.config, bin and files.</summary>
        internal string Folder { get { return FarmStore.MapFolder(FarmStore.Attr(E, "Folder")); } }

        public SPFarm Farm { get { return SPFarm.Local; } }
        public SPWebService WebService { get { return SPWebService.ContentService; } }
        public bool IsAdministrationWebApplication { get { return FarmStore.Flag(E, "IsAdministrationWebApplication"); } }
        /// <summary>
        /// The zone argument is ignored and the one stored Url comes back for every zone, where
        /// SharePoint gives the URL mapped to that zone.
        /// </summary>
        public Uri GetResponseUri(SPUrlZone zone) { return new Uri(FarmStore.Attr(E, "Url")); }
        public SPSiteCollection Sites { get { return new SPSiteCollection(this); } }
        public SPFeatureCollection Features { get { return new SPFeatureCollection(E, this); } }

        public Collection<SPWebConfigModification> WebConfigModifications
        {
            get { return new SPWebConfigModificationCollection(E); }
        }
    }

    public enum SPUrlZone { Default, Intranet, Internet, Custom, Extranet }

    public partial class SPSiteCollection : IEnumerable<SPSite>
    {
        private readonly SPWebApplication app;
        internal SPSiteCollection(SPWebApplication app) { this.app = app; }
        private List<XElement> All { get { return app.E.Elements("Site").ToList(); } }
        public int Count { get { return All.Count; } }
        public SPSite this[int index] { get { return new SPSite(All[index]); } }
        public IEnumerator<SPSite> GetEnumerator() { return All.Select(e => new SPSite(e)).GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
