// Stand-in for SharePoint's navigation (Microsoft.SharePoint.Navigation) and publishing webs
// (Microsoft.SharePoint.Publishing): a web's quick launch is a list of nodes kept with the web in the
// farm file (<Navigation NextId><Node Id Title Url External><Property Key Value/></Node></Navigation>),
// and a publishing web's welcome page is the web's WelcomePage attribute.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint.Navigation;

namespace Microsoft.SharePoint
{
    public partial class SPWeb
    {
        public SPNavigation Navigation { get { return new SPNavigation(this); } }
    }
}

namespace Microsoft.SharePoint.Navigation
{
    public partial class SPNavigation
    {
        private readonly SPWeb web;
        internal SPNavigation(SPWeb web) { this.web = web; }
        internal XElement E { get { return FarmStore.Child(web.E, "Navigation"); } }
        public SPWeb Web { get { return web; } }

        /// <summary>The quick launch: the children of the navigation's root node (id 1025).</summary>
        public SPNavigationNodeCollection QuickLaunch { get { return new SPNavigationNodeCollection(this, E, new SPNavigationNode(this, E)); } }

        public SPNavigationNode GetNodeById(int id)
        {
            if (id == SPNavigationNode.QuickLaunchId) return QuickLaunch.Parent;
            XElement node = E.Descendants("Node").FirstOrDefault(n => FarmStore.Attr(n, "Id") == id.ToString());
            return node == null ? null : new SPNavigationNode(this, node);
        }
    }

    public partial class SPNavigationNode
    {
        internal const int QuickLaunchId = 1025;
        private readonly SPNavigation navigation;
        private XElement e;
        private readonly Hashtable properties = new Hashtable();

        internal SPNavigationNode(SPNavigation navigation, XElement e)
        {
            this.navigation = navigation;
            this.e = e;
            foreach (XElement p in e.Elements("Property")) properties[FarmStore.Attr(p, "Key")] = FarmStore.Attr(p, "Value");
        }

        /// <summary>A new node; it joins a navigation by SPNavigationNodeCollection.AddAsLast.</summary>
        public SPNavigationNode(string title, string url, bool isExternal)
        {
            e = new XElement("Node", new XAttribute("Title", title), new XAttribute("Url", url ?? ""), new XAttribute("External", isExternal));
        }

        internal XElement E { get { return e; } set { e = value; } }
        public int Id { get { return e.Name == "Navigation" ? QuickLaunchId : int.Parse(FarmStore.Attr(e, "Id") ?? "0"); } }
        public string Title { get { return FarmStore.Attr(e, "Title"); } set { e.SetAttributeValue("Title", value); } }
        /// <summary>
        /// Read-only here, while SharePoint's node also lets Url be set and then saved by Update.
        /// </summary>
        public string Url { get { return FarmStore.Attr(e, "Url"); } }
        public Hashtable Properties { get { return properties; } }
        public SPNavigationNodeCollection Children { get { return new SPNavigationNodeCollection(navigation, e, this); } }

        public void Update()
        {
            e.Elements("Property").Remove();
            foreach (DictionaryEntry p in properties) e.Add(new XElement("Property", new XAttribute("Key", p.Key), new XAttribute("Value", p.Value ?? "")));
            FarmStore.Save();
        }
    }

    public partial class SPNavigationNodeCollection : IEnumerable<SPNavigationNode>
    {
        private readonly SPNavigation navigation;
        private readonly XElement owner;
        internal SPNavigationNodeCollection(SPNavigation navigation, XElement owner, SPNavigationNode parent) { this.navigation = navigation; this.owner = owner; Parent = parent; }

        public SPNavigation Navigation { get { return navigation; } }
        public SPNavigationNode Parent { get; private set; }
        private IEnumerable<XElement> All { get { return owner.Elements("Node"); } }
        public int Count { get { return All.Count(); } }
        public SPNavigationNode this[int index] { get { return new SPNavigationNode(navigation, All.ElementAt(index)); } }

        public SPNavigationNode AddAsLast(SPNavigationNode node)
        {
            XElement root = navigation.E;
            int id = int.Parse(FarmStore.Attr(root, "NextId") ?? "2001");
            root.SetAttributeValue("NextId", id + 1);
            node.E.SetAttributeValue("Id", id);
            owner.Add(node.E);
            node.E = owner.Elements("Node").Last();
            FarmStore.Save();
            return new SPNavigationNode(navigation, node.E);
        }

        public IEnumerator<SPNavigationNode> GetEnumerator() { return All.Select(n => new SPNavigationNode(navigation, n)).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

namespace Microsoft.SharePoint.Publishing
{
    public enum NodeTypes { None, Area, Page, List, ListItem, PageLayout, Heading, AuthoredLinkToPage, AuthoredLinkToWeb, AuthoredLinkPlain, Custom, Error, AuthoredLink, Default }

    public partial class PublishingWeb
    {
        private PublishingWeb(SPWeb web) { Web = web; }
        public static PublishingWeb GetPublishingWeb(SPWeb web) { return new PublishingWeb(web); }
        public SPWeb Web { get; private set; }
        public SPNavigationNodeCollection CurrentNavigationNodes { get { return Web.Navigation.QuickLaunch; } }

        /// <summary>The web's welcome page.</summary>
        public SPFile DefaultPage
        {
            get { string url = FarmStore.Attr(Web.E, "WelcomePage"); return url == null ? null : Web.GetFile(url); }
            set { Web.E.SetAttributeValue("WelcomePage", value.Url); }
        }

        public void Update() { Web.Update(); }
    }
}

namespace Microsoft.SharePoint
{
    public partial class SPWeb
    {
        /// <summary>The web's content types; a web starts with SharePoint's Item, Document and Folder.</summary>
        public SPContentTypeCollection ContentTypes
        {
            get
            {
                // A web here has only these three content types, added on first read and not saved
                // by this getter, while a SharePoint web also sees the many other built-in content
                // types of its site collection.
                if (E.Element("ContentTypes") == null)
                    E.Add(new XElement("ContentTypes",
                        new XElement("ContentType", new XAttribute("ID", "0x01"), new XAttribute("Name", "Item"), new XElement("FieldRef", new XAttribute("ID", "fa564e0f-0c70-4ab9-b863-0177e6ddd247"))),
                        new XElement("ContentType", new XAttribute("ID", "0x0101"), new XAttribute("Name", "Document"), new XElement("FieldRef", new XAttribute("ID", "fa564e0f-0c70-4ab9-b863-0177e6ddd247")), new XElement("FieldRef", new XAttribute("ID", "8553196d-ec8d-4564-9861-3dbe931050c8"))),
                        new XElement("ContentType", new XAttribute("ID", "0x0120"), new XAttribute("Name", "Folder"))));
                return new SPContentTypeCollection(E, null);
            }
        }

        /// <summary>The list templates by their display names.</summary>
        public SPListTemplateCollection ListTemplates { get { return new SPListTemplateCollection(); } }

        /// <summary>The document templates of new libraries ("None" for lists).</summary>
        public SPDocTemplateCollection DocTemplates { get { return new SPDocTemplateCollection { new SPDocTemplate("None", 100), new SPDocTemplate("Microsoft Office Word document", 101) }; } }
    }

    public partial class SPListTemplate
    {
        internal SPListTemplate(string name, SPListTemplateType type) { Name = name; Type = type; }
        public string Name { get; private set; }
        public SPListTemplateType Type { get; private set; }
    }

    public partial class SPListTemplateCollection
    {
        /// <summary>
        /// Only these eight templates exist here, while SharePoint's collection holds every list
        /// template available on the web, including those that features add. A name outside them
        /// throws, as it does in SharePoint.
        /// </summary>
        private static readonly SPListTemplate[] All =
        {
            new SPListTemplate("Custom List", SPListTemplateType.GenericList), new SPListTemplate("Document Library", SPListTemplateType.DocumentLibrary),
            new SPListTemplate("Picture Library", SPListTemplateType.PictureLibrary), new SPListTemplate("Links", SPListTemplateType.Links),
            new SPListTemplate("Announcements", SPListTemplateType.Announcements), new SPListTemplate("Contacts", SPListTemplateType.Contacts),
            new SPListTemplate("Calendar", SPListTemplateType.Events), new SPListTemplate("Tasks", SPListTemplateType.Tasks)
        };

        public SPListTemplate this[string name]
        {
            get
            {
                SPListTemplate template = All.FirstOrDefault(t => t.Name == name);
                if (template == null) throw new ArgumentException("Value does not fall within the expected range.");
                return template;
            }
        }
    }

    public partial class SPDocTemplate
    {
        internal SPDocTemplate(string name, int type) { Name = name; Type = type; }
        public string Name { get; private set; }
        public int Type { get; private set; }
    }

    public partial class SPDocTemplateCollection : List<SPDocTemplate> { }
}
