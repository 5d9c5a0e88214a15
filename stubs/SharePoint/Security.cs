// Stand-in for SharePoint's role assignments: there are no permissions here, so role assignments are
// only stored with their list (login and role names) and never checked.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    public enum SPRoleType { None, Guest, Reader, Contributor, WebDesigner, Administrator, Editor }

    public partial class SPRoleDefinition
    {
        internal SPRoleDefinition(SPRoleType type) { Type = type; }
        public SPRoleType Type { get; private set; }
        /// <summary>
        /// The name here is the enum member's name (Reader, Contributor, Administrator), not one of
        /// SharePoint's role names such as Read, Contribute or Full Control.
        /// </summary>
        public string Name { get { return Type.ToString(); } }
        public override bool Equals(object obj) { return obj is SPRoleDefinition && ((SPRoleDefinition)obj).Type == Type; }
        public override int GetHashCode() { return Type.GetHashCode(); }
    }

    public partial class SPRoleDefinitionCollection
    {
        public SPRoleDefinition GetByType(SPRoleType roleType) { return new SPRoleDefinition(roleType); }
    }

    public partial class SPRoleDefinitionBindingCollection : List<SPRoleDefinition> { }

    public partial class SPRoleAssignment
    {
        /// <summary>
        /// Email, display name and notes are dropped here, while SharePoint keeps them with the
        /// assignment's member.
        /// </summary>
        public SPRoleAssignment(string login, string email, string name, string notes) { LoginName = login; }
        public string LoginName { get; private set; }
        public SPRoleDefinitionBindingCollection RoleDefinitionBindings { get; } = new SPRoleDefinitionBindingCollection();
    }

    public partial class SPRoleAssignmentCollection
    {
        private readonly XElement owner;
        internal SPRoleAssignmentCollection(XElement owner) { this.owner = owner; }
        public int Count { get { return owner.Elements("RoleAssignment").Count(); } }

        public void Add(SPRoleAssignment roleAssignment)
        {
            owner.Add(new XElement("RoleAssignment", new XAttribute("LoginName", roleAssignment.LoginName),
                new XAttribute("Roles", string.Join(";", roleAssignment.RoleDefinitionBindings.Select(r => r.Name)))));
        }
    }

    public partial class SPList
    {
        public bool HasUniqueRoleAssignments { get { return FarmStore.Flag(E, "UniqueRoleAssignments"); } }
        /// <summary>
        /// Here copyRoleAssignments is ignored and nothing is saved, while SharePoint copies the
        /// parent's assignments when it is true and commits the change at once.
        /// </summary>
        public void BreakRoleInheritance(bool copyRoleAssignments) { E.SetAttributeValue("UniqueRoleAssignments", "TRUE"); }
        public SPRoleAssignmentCollection RoleAssignments { get { return new SPRoleAssignmentCollection(E); } }
    }

    public partial class SPWeb
    {
        public SPRoleDefinitionCollection RoleDefinitions { get { return new SPRoleDefinitionCollection(); } }
        public SPGroupCollection SiteGroups { get { return new SPGroupCollection(this); } }
    }

    /// <summary>A site collection's group: &lt;Group Name&gt;&lt;Member LoginName/&gt;&lt;/Group&gt; in its Groups.</summary>
    public partial class SPGroup
    {
        private readonly XElement e;
        private readonly SPWeb web;
        internal SPGroup(XElement e, SPWeb web) { this.e = e; this.web = web; }
        public string Name { get { return FarmStore.Attr(e, "Name"); } }

        public bool ContainsCurrentUser
        {
            get
            {
                SPUser user = web.CurrentUser;
                return user != null && e.Elements("Member").Any(m => string.Equals(FarmStore.Attr(m, "LoginName"), user.LoginName, System.StringComparison.OrdinalIgnoreCase));
            }
        }

        public void AddUser(SPUser user)
        {
            e.Add(new XElement("Member", new XAttribute("LoginName", user.LoginName)));
            FarmStore.Save();
        }
    }

    public partial class SPGroupCollection
    {
        private readonly SPWeb web;
        internal SPGroupCollection(SPWeb web) { this.web = web; }
        private XElement Groups { get { return FarmStore.Child(web.Site.E, "Groups"); } }

        public SPGroup this[string name]
        {
            get
            {
                XElement group = Groups.Elements("Group").FirstOrDefault(g => FarmStore.Attr(g, "Name") == name);
                if (group == null) throw new SPException("Group cannot be found.");
                return new SPGroup(group, web);
            }
        }

        public void Add(string name, SPUser owner, SPUser defaultUser, string description)
        {
            Groups.Add(new XElement("Group", new XAttribute("Name", name)));
            FarmStore.Save();
        }
    }
}
