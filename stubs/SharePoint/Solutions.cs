// Stand-in for SharePoint's solution store and feature framework. A solution is a folder laid out as
// a solution package (manifest.xml, assemblies, feature folders, template files). Deploying copies its
// assemblies into each web application's bin and its template files under _layouts; activating a
// feature creates its receiver by name and copies its Module files into the web application's folder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint.Administration
{
    public partial class SPSolutionCollection : IEnumerable<SPSolution>
    {
        private static IEnumerable<XElement> All { get { return FarmStore.Root.Elements("Solution"); } }

        public SPSolution this[string name]
        {
            get
            {
                XElement e = All.FirstOrDefault(s => string.Equals(FarmStore.Attr(s, "Name"), name, StringComparison.OrdinalIgnoreCase));
                return e == null ? null : new SPSolution(e);
            }
        }

        public SPSolution Add(string path)
        {
            string folder = Path.GetFullPath(path.Replace('\\', '/')).TrimEnd('/');
            XElement manifest = XElement.Load(Path.Combine(folder, "manifest.xml"));
            string name = Path.GetFileName(folder).ToLowerInvariant();
            if (this[name] != null) throw new SPException("A solution with the name " + name + " already exists in the farm.");
            XElement e = new XElement("Solution", new XAttribute("Name", name), new XAttribute("Folder", folder),
                new XAttribute("ID", FarmStore.Attr(manifest, "SolutionId") ?? Guid.NewGuid().ToString()));
            FarmStore.Root.Add(e);
            FarmStore.Save();
            return new SPSolution(e);
        }

        public void Remove(string name)
        {
            SPSolution solution = this[name];
            if (solution == null) throw new ArgumentException("No solution named " + name);
            if (solution.Deployed) throw new SPException("The solution " + name + " is deployed; retract it first.");
            solution.E.Remove();
            FarmStore.Save();
        }

        public IEnumerator<SPSolution> GetEnumerator() { return All.Select(e => new SPSolution(e)).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public partial class SPSolution : SPPersistedObject
    {
        private static readonly XNamespace ns = "http://schemas.microsoft.com/sharepoint/";
        internal SPSolution(XElement e) : base(e) { }

        internal string Folder { get { return FarmStore.Attr(E, "Folder"); } }
        private XElement Manifest { get { return XElement.Load(Path.Combine(Folder, "manifest.xml")); } }
        public Guid SolutionId { get { return Id; } }
        public bool Deployed { get { return E.Elements("Deployment").Any(); } }
        /// <summary>How the last deploy or retract job ended: Failed when it could not write or remove one of
        /// the solution's files (as SharePoint's timer job then ends), else Succeeded.</summary>
        public SPRunningJobStatus JobStatus { get { return FarmStore.Flag(E, "JobFailed") ? SPRunningJobStatus.Failed : SPRunningJobStatus.Succeeded; } }
        public IEnumerable<SPWebApplication> DeployedWebApplications
        {
            get { return E.Elements("Deployment").Select(d => FarmStore.WebApplications.First(a => FarmStore.Attr(a, "ID") == FarmStore.Attr(d, "WebApplication"))).Select(a => new SPWebApplication(a)); }
        }

        public void Deploy(DateTime when, bool globalInstallWPPackDlls, bool force)
        {
            Deploy(when, globalInstallWPPackDlls, new Collection<SPWebApplication>(SPWebService.ContentService.WebApplications.ToList()), force);
        }

        /// <summary>
        /// Here the copying is done at once and `when`, `globalInstallWPPackDlls` and `force` are
        /// ignored, unlike SharePoint, which schedules a timer job to run at `when`.
        /// </summary>
        public void Deploy(DateTime when, bool globalInstallWPPackDlls, Collection<SPWebApplication> webApplications, bool force)
        {
            E.SetAttributeValue("JobFailed", null);
            foreach (SPWebApplication app in webApplications)
            {
                try { foreach (string file in Files(app)) Copy(file.Split('|')[0], file.Split('|')[1]); }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { JobFailed(); return; }
                string id = app.Id.ToString();
                if (!E.Elements("Deployment").Any(d => FarmStore.Attr(d, "WebApplication") == id))
                    E.Add(new XElement("Deployment", new XAttribute("WebApplication", id)));
            }
            foreach (XElement t in Manifest.Descendants(ns + "TemplateFile").Where(t => Regex.IsMatch(FarmStore.Attr(t, "Location"), @"^XML[\\/]fldtypes", RegexOptions.IgnoreCase)))
                foreach (XElement type in XElement.Load(Path.Combine(Folder, FarmStore.Attr(t, "Location").Replace('\\', '/'))).Elements("FieldType"))
                {
                    string name = type.Elements("Field").First(f => FarmStore.Attr(f, "Name") == "TypeName").Value;
                    FarmStore.Root.Elements("FieldType").Where(f => FarmStore.Attr(f, "TypeName") == name).Remove();
                    FarmStore.Root.Add(new XElement("FieldType", new XAttribute("TypeName", name), new XAttribute("Solution", Name),
                        type.Elements("Field").Where(f => FarmStore.Attr(f, "Name") != "TypeName").Select(f => new XAttribute(FarmStore.Attr(f, "Name"), f.Value))));
                }
            // Installing the definitions here calls no receiver's FeatureInstalled, unlike
            // SharePoint, which calls it as it installs each feature.
            List<SPFeatureDefinition> features = FeatureDefinitions;
            foreach (SPFeatureDefinition feature in features)
            {
                FarmStore.Root.Elements("FeatureDefinition").Where(d => FarmStore.Id(d) == feature.Id).Remove();
                FarmStore.Root.Add(new XElement("FeatureDefinition", new XAttribute("ID", feature.Id), new XAttribute("File", feature.FeatureFile), new XAttribute("Solution", Name)));
            }
            FarmStore.Save();
            // SharePoint activates the solution's Farm-scoped features as it deploys it, unless they say
            // ActivateOnDefault="FALSE".
            SPFeatureCollection farmFeatures = SPFarm.Local.Features;
            foreach (SPFeatureDefinition feature in features)
                if (feature.Scope == SPFeatureScope.Farm && !"FALSE".Equals(FarmStore.Attr(feature.Xml, "ActivateOnDefault"), StringComparison.OrdinalIgnoreCase)
                    && farmFeatures[feature.Id] == null)
                    farmFeatures.Add(feature.Id);
        }

        private List<SPFeatureDefinition> FeatureDefinitions
        {
            get { return Manifest.Descendants(ns + "FeatureManifest").Select(m => new SPFeatureDefinition(Path.Combine(Folder, FarmStore.Attr(m, "Location").Replace('\\', '/')))).ToList(); }
        }

        public void Retract(DateTime when)
        {
            Retract(when, new Collection<SPWebApplication>(DeployedWebApplications.ToList()));
        }

        /// <summary>
        /// Here the files are removed at once and `when` is ignored, unlike SharePoint, which
        /// schedules a retraction timer job for that time.
        /// </summary>
        public void Retract(DateTime when, Collection<SPWebApplication> webApplications)
        {
            E.SetAttributeValue("JobFailed", null);
            foreach (SPWebApplication app in webApplications)
            {
                try { foreach (string file in Files(app)) File.Delete(file.Split('|')[1]); }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { JobFailed(); return; }
                E.Elements("Deployment").Where(d => FarmStore.Attr(d, "WebApplication") == app.Id.ToString()).Remove();
            }
            // Retracted from the last web application, its Farm-scoped features are deactivated with it.
            if (!Deployed)
                foreach (SPFeatureDefinition feature in FeatureDefinitions.Where(f => f.Scope == SPFeatureScope.Farm && SPFarm.Local.Features[f.Id] != null))
                    SPFarm.Local.Features.Remove(feature.Id);
            // Uninstalling the definitions here calls no receiver's FeatureUninstalling, unlike
            // SharePoint, which calls it before it uninstalls a feature.
            if (!Deployed) FarmStore.Root.Elements().Where(d => (d.Name == "FeatureDefinition" || d.Name == "FieldType") && FarmStore.Attr(d, "Solution") == Name).Remove();
            FarmStore.Save();
        }

        /// <summary>The job stops at a file it can't write or remove; Deploy and Retract return, as they only
        /// schedule the job in SharePoint, and JobStatus tells.</summary>
        private void JobFailed()
        {
            E.SetAttributeValue("JobFailed", "TRUE");
            FarmStore.Save();
        }

        /// <summary>"source|target" of each assembly and template file for one web application.</summary>
        private IEnumerable<string> Files(SPWebApplication app)
        {
            foreach (XElement a in Manifest.Descendants(ns + "Assembly"))
            {
                string location = FarmStore.Attr(a, "Location").Replace('\\', '/');
                yield return Path.Combine(Folder, location) + "|" + Path.Combine(app.Folder, "bin", Path.GetFileName(location));
            }
            foreach (XElement t in Manifest.Descendants(ns + "TemplateFile"))
            {
                string location = FarmStore.Attr(t, "Location").Replace('\\', '/');
                string target = TemplateUrl(location);
                if (target != null) yield return Path.Combine(Folder, location) + "|" + Path.Combine(app.Folder, target);
            }
        }

        /// <summary>Where a file of SharePoint's TEMPLATE folder is served in a web application.</summary>
        private static string TemplateUrl(string location)
        {
            int slash = location.IndexOf('/');
            string rest = location.Substring(slash + 1);
            switch (location.Substring(0, slash).ToUpperInvariant())
            {
                case "LAYOUTS": return "_layouts/" + rest;
                case "IMAGES": return "_layouts/images/" + rest;
                case "CONTROLTEMPLATES": return "_controltemplates/" + rest;
                default: return null;
            }
        }

        internal static void Copy(string source, string target)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(source, target, true);
        }
    }
}

namespace Microsoft.SharePoint
{
    public partial class SPException : Exception
    {
        public SPException() { }
        public SPException(string message) : base(message) { }
        public SPException(string message, Exception inner) : base(message, inner) { }
    }

    public enum SPFeatureScope { ScopeInvalid, Farm, WebApplication, Site, Web }

    public partial class SPFeatureDefinition
    {
        private static readonly XNamespace ns = "http://schemas.microsoft.com/sharepoint/";
        internal readonly XElement Xml;
        internal readonly string Folder, FeatureFile;

        internal SPFeatureDefinition(string file)
        {
            Xml = XElement.Load(file);
            Folder = Path.GetDirectoryName(file);
            FeatureFile = file;
        }

        /// <summary>The feature installed in the farm with this id, else null.</summary>
        internal static SPFeatureDefinition Installed(Guid id)
        {
            XElement d = FarmStore.Root.Elements("FeatureDefinition").FirstOrDefault(e => FarmStore.Id(e) == id);
            return d == null ? null : new SPFeatureDefinition(FarmStore.Attr(d, "File"));
        }

        internal static SPFeatureDefinition Find(Guid id)
        {
            SPFeatureDefinition definition = Installed(id);
            if (definition == null) throw new SPException("Feature '" + id + "' is not installed in this farm, and cannot be added to this scope.");
            return definition;
        }

        public Guid Id { get { return new Guid(FarmStore.Attr(Xml, "Id")); } }
        public string DisplayName { get { return FarmStore.Attr(Xml, "Title"); } }
        public string Name { get { return Path.GetFileName(Folder); } }
        public string RootDirectory { get { return Folder; } }
        public SPFeatureScope Scope { get { return (SPFeatureScope)Enum.Parse(typeof(SPFeatureScope), FarmStore.Attr(Xml, "Scope"), true); } }
        public string ReceiverAssembly { get { return FarmStore.Attr(Xml, "ReceiverAssembly"); } }
        public string ReceiverClass { get { return FarmStore.Attr(Xml, "ReceiverClass"); } }

        public SPFeaturePropertyCollection Properties
        {
            get
            {
                SPFeaturePropertyCollection properties = new SPFeaturePropertyCollection();
                foreach (XElement p in Xml.Descendants(ns + "Property"))
                    properties.Add(new SPFeatureProperty(FarmStore.Attr(p, "Key"), FarmStore.Attr(p, "Value")));
                return properties;
            }
        }

        internal SPFeatureReceiver CreateReceiver()
        {
            if (string.IsNullOrEmpty(ReceiverClass)) return null;
            return (SPFeatureReceiver)FarmStore.Create(ReceiverAssembly, ReceiverClass);
        }

        /// <summary>The elements of the feature's element manifests: Module files copied under the web's
        /// folder, Field elements added to the web's site columns.</summary>
        internal void ProvisionModules(SPWeb web)
        {
            string webFolder = web.Folder;
            foreach (XElement elements in ElementManifests)
            {
                foreach (XElement field in elements.Elements(ns + "Field").Where(f => !web.Fields.Any(c => c.Id == new Guid(FarmStore.Attr(f, "ID")))))
                {
                    XElement column = new XElement("Field", field.Attributes());
                    FarmStore.Child(web.E, "Fields").Add(column);
                }
                foreach (XElement module in elements.Elements(ns + "Module"))
                    foreach (XElement f in module.Elements(ns + "File"))
                    {
                        string source = Path.Combine(Folder, (FarmStore.Attr(module, "Path") ?? "").Replace('\\', '/'), (FarmStore.Attr(f, "Path") ?? FarmStore.Attr(f, "Url")).Replace('\\', '/'));
                        SPSolution.Copy(source, Path.Combine(webFolder, FarmStore.Attr(module, "Url") ?? "", FarmStore.Attr(f, "Url")));
                    }
            }
        }

        /// <summary>The feature's element manifests (elements.xml), loaded.</summary>
        internal IEnumerable<XElement> ElementManifests
        {
            get { return Xml.Descendants(ns + "ElementManifest").Select(m => XElement.Load(Path.Combine(Folder, FarmStore.Attr(m, "Location").Replace('\\', '/')))); }
        }
    }

    public partial class SPFeatureProperty
    {
        public SPFeatureProperty(string name, string value) { Name = name; Value = value; }
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public partial class SPFeaturePropertyCollection : List<SPFeatureProperty>
    {
        public SPFeatureProperty this[string name] { get { return this.FirstOrDefault(p => p.Name == name); } }
    }

    public partial class SPFeature
    {
        private readonly XElement e;
        internal SPFeature(XElement e, object parent) { this.e = e; Parent = parent; }
        public object Parent { get; private set; }
        public Guid DefinitionId { get { return FarmStore.Id(e); } }
        public SPFeatureDefinition Definition { get { return SPFeatureDefinition.Find(DefinitionId); } }
        public SPFeaturePropertyCollection Properties { get { return Definition.Properties; } }
    }

    public partial class SPFeatureReceiverProperties
    {
        public SPFeature Feature { get; internal set; }
        public SPFeatureDefinition Definition { get; internal set; }
        public SPSite UserCodeSite { get { return Feature.Parent as SPSite; } }
    }

    public abstract partial class SPFeatureReceiver
    {
        public virtual void FeatureActivated(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureDeactivating(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureInstalled(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureUninstalling(SPFeatureReceiverProperties properties) { }
    }

    /// <summary>The features activated at one scope; Parent is the scope object the receivers get.</summary>
    public partial class SPFeatureCollection : IEnumerable<SPFeature>
    {
        private readonly XElement owner;
        private readonly object parent;

        internal SPFeatureCollection(XElement owner, object parent) { this.owner = owner; this.parent = parent; }

        private IEnumerable<XElement> All { get { return FarmStore.Child(owner, "Features").Elements("Feature"); } }
        public int Count { get { return All.Count(); } }

        public SPFeature this[Guid id]
        {
            get { XElement e = All.FirstOrDefault(f => FarmStore.Id(f) == id); return e == null ? null : new SPFeature(e, parent); }
        }

        public SPFeature Add(Guid id) { return Add(id, false); }

        public SPFeature Add(Guid id, bool force)
        {
            SPFeatureDefinition definition = SPFeatureDefinition.Find(id);
            if (this[id] != null && !force) throw new SPException("Feature '" + definition.DisplayName + "' (ID: " + id + ") is already activated at scope.");
            if (this[id] == null) FarmStore.Child(owner, "Features").Add(new XElement("Feature", new XAttribute("ID", id)));
            FarmStore.Save();
            SPFeature feature = this[id];
            SPWeb web = parent as SPWeb ?? (parent as SPSite)?.RootWeb;
            if (web != null) definition.ProvisionModules(web);
            SPFeatureReceiver receiver = definition.CreateReceiver();
            if (receiver != null) receiver.FeatureActivated(new SPFeatureReceiverProperties { Feature = feature, Definition = definition });
            return feature;
        }

        public void Remove(Guid id) { Remove(id, false); }

        /// <summary>
        /// The `force` argument is ignored in this stub, unlike SharePoint, where it changes how
        /// deactivation is carried out; here a feature whose definition is not installed always
        /// makes Find throw.
        /// </summary>
        public void Remove(Guid id, bool force)
        {
            SPFeature feature = this[id];
            if (feature == null) throw new SPException("Feature with Id '" + id + "' is not activated at this scope.");
            SPFeatureDefinition definition = SPFeatureDefinition.Find(id);
            SPFeatureReceiver receiver = definition.CreateReceiver();
            if (receiver != null) receiver.FeatureDeactivating(new SPFeatureReceiverProperties { Feature = feature, Definition = definition });
            All.Where(f => FarmStore.Id(f) == id).Remove();
            FarmStore.Save();
        }

        public IEnumerator<SPFeature> GetEnumerator() { return All.Select(e => new SPFeature(e, parent)).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
