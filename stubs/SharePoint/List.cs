// Stand-in for SharePoint's lists: lists, fields, content types and items, kept in the farm file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    public enum SPListTemplateType { InvalidType = -1, GenericList = 100, DocumentLibrary = 101, Survey = 102, Links = 103, Announcements = 104, Contacts = 105, Events = 106, Tasks = 107, PictureLibrary = 109 }

    public enum SPBaseType { UnspecifiedBaseType = -1, GenericList = 0, DocumentLibrary = 1, Survey = 4, Issue = 5 }

    public partial class SPListCollection : IEnumerable<SPList>
    {
        private readonly SPWeb web;
        internal SPListCollection(SPWeb web) { this.web = web; }

        private IEnumerable<XElement> All { get { return web.E.Elements("List"); } }
        private SPList Wrap(XElement e) { return e == null ? null : SPList.Create(e, web); }

        public int Count { get { return All.Count(); } }
        public SPList this[int index] { get { return Wrap(All.ElementAt(index)); } }

        public SPList this[string strListName]
        {
            get
            {
                SPList list = TryGetList(strListName);
                if (list == null) throw new ArgumentException("Value does not fall within the expected range.");
                return list;
            }
        }

        public SPList this[Guid uniqueID]
        {
            get
            {
                SPList list = Wrap(All.FirstOrDefault(l => FarmStore.Id(l) == uniqueID));
                if (list == null) throw new SPException("List does not exist.");
                return list;
            }
        }

        public SPList TryGetList(string listTitle)
        {
            return Wrap(All.FirstOrDefault(l => string.Equals(FarmStore.Attr(l, "Title"), listTitle, StringComparison.OrdinalIgnoreCase)));
        }

        public Guid Add(string title, string description, SPListTemplateType templateType)
        {
            if (TryGetList(title) != null) throw new SPException("A list, survey, discussion board, or document library with the specified title already exists in this Web site.");
            bool library = templateType == SPListTemplateType.DocumentLibrary || templateType == SPListTemplateType.PictureLibrary;
            Guid id = Guid.NewGuid();
            string url = (library ? "" : "Lists/") + new string(title.Where(char.IsLetterOrDigit).ToArray());
            XElement list = new XElement("List", new XAttribute("ID", id), new XAttribute("Title", title), new XAttribute("Description", description ?? ""),
                new XAttribute("BaseTemplate", (int)templateType), new XAttribute("RootFolder", url), new XAttribute("NextID", 1),
                new XElement("Fields",
                    SPField.Schema("1d22ea11-1e32-424e-89ab-9fedbadb6ce1", "ID", "ID", "Counter", "ReadOnly=TRUE"),
                    SPField.Schema("fa564e0f-0c70-4ab9-b863-0177e6ddd247", "Title", "Title", "Text", library ? "" : "Required=TRUE"),
                    SPField.Schema("c042a256-787d-4a6f-8a8a-cf6ab767f12d", "ContentType", "Content Type", "Computed", "Hidden=TRUE"),
                    SPField.Schema("03e45e84-1992-4d42-9116-26f756012634", "ContentTypeId", "Content Type ID", "ContentTypeId", "Hidden=TRUE"),
                    SPField.Schema("8c06beca-0777-48f7-91c7-6da68bc07b69", "Created", "Created", "DateTime", "ReadOnly=TRUE"),
                    SPField.Schema("28cf69c5-fa48-462a-b5cd-27b6f9d2bd5f", "Modified", "Modified", "DateTime", "ReadOnly=TRUE"),
                    SPField.Schema("1df5e554-ec7e-46a6-901d-d85a3881cb18", "Author", "Created By", "User", "ReadOnly=TRUE"),
                    SPField.Schema("d31655d1-1d5b-4511-95a1-7a09e9b75bf2", "Editor", "Modified By", "User", "ReadOnly=TRUE"),
                    library ? SPField.Schema("8553196d-ec8d-4564-9861-3dbe931050c8", "FileLeafRef", "Name", "File", "Required=TRUE") : null),
                new XElement("ContentTypes", new XElement("ContentType", new XAttribute("ID", library ? "0x0101" : "0x01"), new XAttribute("Name", library ? "Document" : "Item"),
                    new XElement("FieldRef", new XAttribute("ID", "fa564e0f-0c70-4ab9-b863-0177e6ddd247")),
                    library ? new XElement("FieldRef", new XAttribute("ID", "8553196d-ec8d-4564-9861-3dbe931050c8")) : null)),
                new XElement("Items"));
            web.E.Add(list);
            FarmStore.Save();
            return id;
        }

        public void Delete(Guid uniqueID) { this[uniqueID].Delete(); }

        /// <summary>
        /// This stub passes only the template's Type on and ignores documentTemplate. In SharePoint
        /// that argument sets the template document of a new document library.
        /// </summary>
        public Guid Add(string title, string description, SPListTemplate template, SPDocTemplate documentTemplate)
        {
            return Add(title, description, template.Type);
        }

        public IEnumerator<SPList> GetEnumerator() { return All.Select(Wrap).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public partial class SPList
    {
        private XElement e;

        /// <summary>The list's element; after the farm file was reloaded, the same list in the new file.</summary>
        internal XElement E
        {
            get { return e = FarmStore.Current(e); }
            private set { e = value; }
        }
        private readonly SPWeb web;

        internal SPList(XElement e, SPWeb web) { E = e; this.web = web; }

        internal static SPList Create(XElement e, SPWeb web)
        {
            SPListTemplateType type = (SPListTemplateType)int.Parse(FarmStore.Attr(e, "BaseTemplate") ?? "100");
            return type == SPListTemplateType.DocumentLibrary || type == SPListTemplateType.PictureLibrary ? new SPDocumentLibrary(e, web) : new SPList(e, web);
        }

        public Guid ID { get { return FarmStore.Id(E); } }
        public string Title { get { return FarmStore.Attr(E, "Title"); } set { E.SetAttributeValue("Title", value); } }
        public string Description { get { return FarmStore.Attr(E, "Description") ?? ""; } set { E.SetAttributeValue("Description", value); } }
        public SPListTemplateType BaseTemplate { get { return (SPListTemplateType)int.Parse(FarmStore.Attr(E, "BaseTemplate")); } }
        /// <summary>
        /// In this stub only DocumentLibrary or GenericList is returned. SharePoint also reports
        /// other base types for lists made from other templates, such as Survey for a survey.
        /// </summary>
        public SPBaseType BaseType { get { return this is SPDocumentLibrary ? SPBaseType.DocumentLibrary : SPBaseType.GenericList; } }
        public bool Hidden { get { return FarmStore.Flag(E, "Hidden"); } set { E.SetAttributeValue("Hidden", value.ToString().ToUpperInvariant()); } }
        public bool ContentTypesEnabled { get { return FarmStore.Flag(E, "AllowContentTypes"); } set { E.SetAttributeValue("AllowContentTypes", value.ToString().ToUpperInvariant()); } }
        public bool AllowContentTypes { get { return ContentTypesEnabled; } }
        public bool EnableAttachments { get { return FarmStore.Attr(E, "EnableAttachments") == null ? !(this is SPDocumentLibrary) : FarmStore.Flag(E, "EnableAttachments"); } set { E.SetAttributeValue("EnableAttachments", value.ToString().ToUpperInvariant()); } }
        public SPWeb ParentWeb { get { return web; } }
        public string ParentWebUrl { get { return web.ServerRelativeUrl; } }
        public SPFieldCollection Fields { get { return new SPFieldCollection(FarmStore.Child(E, "Fields"), this); } }
        public SPContentTypeCollection ContentTypes { get { return new SPContentTypeCollection(E, this); } }
        public SPListItemCollection Items { get { return new SPListItemCollection(this, FarmStore.Child(E, "Items").Elements("Item")); } }
        public int ItemCount { get { return FarmStore.Child(E, "Items").Elements("Item").Count(); } }

        /// <summary>The list's folder URL relative to its web.</summary>
        internal string FolderUrl { get { return FarmStore.Attr(E, "RootFolder"); } }

        /// <summary>
        /// Only the query's Query and RowLimit take effect here. ViewFields, ViewFieldsOnly,
        /// ViewAttributes and ExpandRecurrence are stored but ignored, whereas SharePoint applies
        /// them, for example to limit the returned fields or the folder scope.
        /// </summary>
        public SPListItemCollection GetItems(SPQuery query)
        {
            return new SPListItemCollection(this, Caml.Run(this, FarmStore.Child(E, "Items").Elements("Item"), query));
        }

        public SPViewCollection Views { get { return new SPViewCollection(this); } }
        public SPFolder RootFolder { get { return new SPFolder(web, FolderUrl); } }

        /// <summary>The default view; a list that has none gets "All Items" with the Title column.</summary>
        public SPView DefaultView
        {
            get
            {
                XElement view = FarmStore.Child(E, "Views").Elements("View").FirstOrDefault(v => FarmStore.Flag(v, "DefaultView"));
                if (view != null) return new SPView(view);
                System.Collections.Specialized.StringCollection fields = new System.Collections.Specialized.StringCollection { "Title" };
                return Views.Add("All Items", fields, "", 30, true, true);
            }
        }

        public string DefaultViewUrl
        {
            // The URL here always ends in AllItems.aspx, whichever view is the default. SharePoint
            // gives the URL of the list's actual default view.
            get { return web.ServerRelativeUrl.TrimEnd('/') + "/" + FolderUrl + (this is SPDocumentLibrary ? "/Forms" : "") + "/AllItems.aspx"; }
        }
        public SPEventReceiverDefinitionCollection EventReceivers { get { return new SPEventReceiverDefinitionCollection(E); } }

        /// <summary>The distinct values of a field with their counts: row 0 the values, row 1 the counts.</summary>
        public uint GetDistinctFieldValues(SPField field, out object[,] distinctValues)
        {
            var groups = FarmStore.Child(E, "Items").Elements("Item").Select(i => SPListItem.Raw(i, field.InternalName))
                .Where(v => v != null).GroupBy(v => v).OrderBy(g => g.Key, StringComparer.OrdinalIgnoreCase).ToList();
            distinctValues = new object[2, groups.Count];
            for (int i = 0; i < groups.Count; i++)
            {
                distinctValues[0, i] = SPField.Typed(field.TypeAsString, groups[i].Key);
                distinctValues[1, i] = groups[i].Count();
            }
            return (uint)groups.Count;
        }

        public SPListItem GetItemById(int id)
        {
            XElement item = FarmStore.Child(E, "Items").Elements("Item").FirstOrDefault(i => FarmStore.Attr(i, "ID") == id.ToString());
            if (item == null) throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
            return new SPListItem(this, item);
        }

        public void Update() { FarmStore.Save(); }

        public void Delete()
        {
            E.Remove();
            FarmStore.Save();
        }
    }

    public partial class SPDocumentLibrary : SPList
    {
        internal SPDocumentLibrary(XElement e, SPWeb web) : base(e, web) { }
    }

    public partial class SPQuery
    {
        public SPQuery() { }
        public SPQuery(SPView view) { Query = view.Query; RowLimit = view.RowLimit; }
        public string Query { get; set; }
        public string ViewFields { get; set; }
        public string ViewAttributes { get; set; }
        public uint RowLimit { get; set; }
        public bool ViewFieldsOnly { get; set; }
        public bool ExpandRecurrence { get; set; }
    }

    public partial class SPView
    {
        internal readonly XElement E;
        internal SPView(XElement e) { E = e; }
        public string Title { get { return FarmStore.Attr(E, "Title"); } }
        public string Query { get { return FarmStore.Attr(E, "Query"); } set { E.SetAttributeValue("Query", value); } }
        public uint RowLimit { get { return uint.Parse(FarmStore.Attr(E, "RowLimit") ?? "0"); } set { E.SetAttributeValue("RowLimit", value); } }
        public SPViewFieldCollection ViewFields { get { return new SPViewFieldCollection(E); } }
        public void Update() { FarmStore.Save(); }
    }

    public partial class SPViewFieldCollection : IEnumerable<string>
    {
        private readonly XElement view;
        internal SPViewFieldCollection(XElement view) { this.view = view; }
        private IEnumerable<string> All { get { return view.Elements("FieldRef").Select(f => FarmStore.Attr(f, "Name")); } }
        public int Count { get { return All.Count(); } }
        public bool Exists(string strField) { return All.Contains(strField); }
        public void Add(string strField) { if (!Exists(strField)) view.Add(new XElement("FieldRef", new XAttribute("Name", strField))); }
        public void Add(SPField field) { Add(field.InternalName); }
        public void Delete(string strField) { view.Elements("FieldRef").Where(f => FarmStore.Attr(f, "Name") == strField).Remove(); }
        public IEnumerator<string> GetEnumerator() { return All.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public partial class SPViewCollection : IEnumerable<SPView>
    {
        public enum SPViewType { Html, Grid, Calendar, Recurrence, Chart, Gantt }

        private readonly SPList list;
        internal SPViewCollection(SPList list) { this.list = list; }
        private IEnumerable<XElement> All { get { return FarmStore.Child(list.E, "Views").Elements("View"); } }
        public int Count { get { return All.Count(); } }
        public SPView this[string title] { get { XElement v = All.FirstOrDefault(e => FarmStore.Attr(e, "Title") == title); if (v == null) throw new ArgumentException("View " + title + " does not exist."); return new SPView(v); } }

        /// <summary>
        /// bPaged, type and bPersonalView are ignored in this stub, so every view is a plain shared
        /// view. In SharePoint they set paging, the view type and whether the view is personal.
        /// </summary>
        public SPView Add(string strViewName, System.Collections.Specialized.StringCollection strCollViewFields, string strQuery, uint iRowLimit, bool bPaged, bool bMakeViewDefault, SPViewType type, bool bPersonalView)
        {
            XElement view = new XElement("View", new XAttribute("Title", strViewName), new XAttribute("Query", strQuery ?? ""), new XAttribute("RowLimit", iRowLimit),
                new XAttribute("DefaultView", bMakeViewDefault.ToString().ToUpperInvariant()), strCollViewFields.Cast<string>().Select(f => new XElement("FieldRef", new XAttribute("Name", f))));
            FarmStore.Child(list.E, "Views").Add(view);
            FarmStore.Save();
            return new SPView(view);
        }

        public SPView Add(string strViewName, System.Collections.Specialized.StringCollection strCollViewFields, string strQuery, uint iRowLimit, bool bPaged, bool bMakeViewDefault)
        {
            return Add(strViewName, strCollViewFields, strQuery, iRowLimit, bPaged, bMakeViewDefault, SPViewType.Html, false);
        }

        public IEnumerator<SPView> GetEnumerator() { return All.Select(v => new SPView(v)).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>Evaluates a CAML query's Where, OrderBy and the query's RowLimit over list items.</summary>
    internal static partial class Caml
    {
        public static IEnumerable<XElement> Run(SPList list, IEnumerable<XElement> items, SPQuery query)
        {
            XElement q = XElement.Parse("<Query>" + (query.Query ?? "") + "</Query>");
            XElement where = q.Element("Where");
            IEnumerable<XElement> result = items.Where(i => where == null || !where.Elements().Any() || Test(list, i, where.Elements().First()));
            XElement orderBy = q.Element("OrderBy");
            if (orderBy != null)
            {
                IOrderedEnumerable<XElement> ordered = null;
                foreach (XElement f in orderBy.Elements("FieldRef"))
                {
                    SPField field = Field(list, f);
                    bool descending = string.Equals(FarmStore.Attr(f, "Ascending"), "FALSE", StringComparison.OrdinalIgnoreCase);
                    Func<XElement, object> key = i => Comparable(field, SPListItem.Raw(i, field.InternalName));
                    ordered = ordered == null
                        ? (descending ? result.OrderByDescending(key, Comparer.Instance) : result.OrderBy(key, Comparer.Instance))
                        : (descending ? ordered.ThenByDescending(key, Comparer.Instance) : ordered.ThenBy(key, Comparer.Instance));
                }
                if (ordered != null) result = ordered;
            }
            if (query.RowLimit > 0) result = result.Take((int)query.RowLimit);
            return result.ToList();
        }

        private static SPField Field(SPList list, XElement fieldRef)
        {
            string id = FarmStore.Attr(fieldRef, "ID");
            return id != null ? list.Fields[new Guid(id)] : list.Fields.GetFieldByInternalName(FarmStore.Attr(fieldRef, "Name"));
        }

        private static bool Test(SPList list, XElement item, XElement op)
        {
            switch (op.Name.LocalName)
            {
                case "And": return op.Elements().All(c => Test(list, item, c));
                case "Or": return op.Elements().Any(c => Test(list, item, c));
            }
            SPField field = Field(list, op.Element("FieldRef"));
            string raw = SPListItem.Raw(item, field.InternalName);
            string text = op.Element("Value") == null ? null : op.Element("Value").Value;
            switch (op.Name.LocalName)
            {
                case "IsNull": return string.IsNullOrEmpty(raw);
                case "IsNotNull": return !string.IsNullOrEmpty(raw);
                case "BeginsWith": return raw != null && raw.StartsWith(text, StringComparison.OrdinalIgnoreCase);
                case "Contains": return raw != null && raw.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
                case "In": return op.Element("Values").Elements("Value").Any(v => Comparer.Instance.Compare(Comparable(field, raw), Comparable(field, v.Value)) == 0);
            }
            if (raw == null) return op.Name.LocalName == "Neq";
            int c2 = Comparer.Instance.Compare(Comparable(field, raw), Comparable(field, text));
            switch (op.Name.LocalName)
            {
                case "Eq": return c2 == 0;
                case "Neq": return c2 != 0;
                case "Gt": return c2 > 0;
                case "Geq": return c2 >= 0;
                case "Lt": return c2 < 0;
                case "Leq": return c2 <= 0;
            }
            throw new SPException("Unsupported CAML element " + op.Name.LocalName);
        }

        private static object Comparable(SPField field, string raw)
        {
            if (raw == null) return null;
            object value = SPField.Typed(field.TypeAsString, raw);
            return value is string ? ((string)value).ToUpperInvariant() : value;
        }

        private class Comparer : IComparer<object>
        {
            public static readonly Comparer Instance = new Comparer();
            public int Compare(object a, object b)
            {
                if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
                if (a.GetType() != b.GetType()) return string.CompareOrdinal(a.ToString(), b.ToString());
                return ((IComparable)a).CompareTo(b);
            }
        }
    }

    public partial class SPListItemCollection : IEnumerable<SPListItem>
    {
        private readonly SPList list;
        private readonly List<XElement> items;

        internal SPListItemCollection(SPList list, IEnumerable<XElement> items) { this.list = list; this.items = items.ToList(); }

        public int Count { get { return items.Count; } }
        public SPList List { get { return list; } }
        public SPListItem this[int index] { get { return new SPListItem(list, items[index]); } }
        public SPListItem this[Guid uniqueId] { get { return new SPListItem(list, items.First(i => FarmStore.Attr(i, "UniqueId") == uniqueId.ToString())); } }

        /// <summary>A new item; it joins the list at its first Update.</summary>
        public SPListItem Add() { return new SPListItem(list, null); }

        public SPListItem GetItemById(int id) { return list.GetItemById(id); }

        /// <summary>The items as a table with a column per field (internal names); null when there are none.</summary>
        public System.Data.DataTable GetDataTable()
        {
            if (items.Count == 0) return null;
            System.Data.DataTable table = new System.Data.DataTable();
            List<SPField> fields = list.Fields.ToList();
            foreach (SPField field in fields) table.Columns.Add(field.InternalName, typeof(object));
            foreach (XElement item in items)
                table.Rows.Add(fields.Select(f => SPField.Typed(f.TypeAsString, SPListItem.Raw(item, f.InternalName)) ?? DBNull.Value).ToArray());
            return table;
        }
        public void Delete(int index) { this[index].Delete(); }

        public IEnumerator<SPListItem> GetEnumerator() { return items.Select(i => new SPListItem(list, i)).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>An item's values are a copy until Update stores them in the list.</summary>
    public partial class SPListItem
    {
        private readonly SPList list;
        private XElement stored;
        private readonly XElement values;

        internal SPListItem(SPList list, XElement stored)
        {
            this.list = list;
            this.stored = stored;
            values = stored == null ? new XElement("Item", new XAttribute("ID", 0)) : new XElement(stored);
        }

        internal static string Raw(XElement item, string internalName)
        {
            if (internalName == "ID") return FarmStore.Attr(item, "ID");
            XElement v = item.Elements("V").FirstOrDefault(e => FarmStore.Attr(e, "n") == internalName);
            return v == null ? null : v.Value;
        }

        public int ID { get { return int.Parse(FarmStore.Attr(values, "ID")); } }
        public Guid UniqueId { get { return new Guid(FarmStore.Attr(values, "UniqueId") ?? SetUniqueId()); } }
        private string SetUniqueId() { string id = Guid.NewGuid().ToString(); values.SetAttributeValue("UniqueId", id); stored?.SetAttributeValue("UniqueId", id); return id; }
        public SPList ParentList { get { return list; } }
        public SPFieldCollection Fields { get { return list.Fields; } }
        public string Title { get { return (string)this["Title"]; } }
        public string DisplayName { get { return Title ?? Name; } }
        public string Name { get { return Convert.ToString(Field("FileLeafRef", false) != null ? this["FileLeafRef"] : this["Title"]); } }

        private SPField Field(string name, bool required)
        {
            SPField field = list.Fields.TryGetField(name);
            if (field == null && required) throw new ArgumentException("Value does not fall within the expected range. Field: " + name);
            return field;
        }

        public object this[string fieldName]
        {
            get { SPField field = Field(fieldName, true); return SPField.Typed(field.TypeAsString, Raw(values, field.InternalName)); }
            set { Set(Field(fieldName, true), value); }
        }

        public object this[Guid fieldId]
        {
            get { SPField field = list.Fields[fieldId]; return SPField.Typed(field.TypeAsString, Raw(values, field.InternalName)); }
            set { Set(list.Fields[fieldId], value); }
        }

        private void Set(SPField field, object value) { Set(field.InternalName, value); }

        /// <summary>Stores a value under an internal name, also one no field shows (FileRef).</summary>
        internal void Set(string internalName, object value)
        {
            values.Elements("V").Where(e => FarmStore.Attr(e, "n") == internalName).Remove();
            if (value == null) return;
            string text = value is DateTime ? ((DateTime)value).ToString("s", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
            values.Add(new XElement("V", new XAttribute("n", internalName), text));
        }

        internal string Raw(string internalName) { return Raw(values, internalName); }

        /// <summary>The file of a document library item, else null.</summary>
        public SPFile File
        {
            get { string url = Raw("FileRef"); return url == null ? null : new SPFile(list.ParentWeb, url.Substring(list.ParentWeb.ServerRelativeUrl.TrimEnd('/').Length)); }
        }

        public string Url { get { string url = Raw("FileRef"); return url == null ? list.FolderUrl + "/" + ID + "_.000" : url.Substring(list.ParentWeb.ServerRelativeUrl.TrimEnd('/').Length + 1); } }

        public void Update() { Store(true); }
        public void SystemUpdate() { Store(false); }
        /// <summary>
        /// incrementListItemVersion is ignored, and this stub keeps no item versions. In SharePoint
        /// the argument decides whether the update creates a new version.
        /// </summary>
        public void SystemUpdate(bool incrementListItemVersion) { Store(false); }

        private void Store(bool stamp)
        {
            XElement items = FarmStore.Child(list.E, "Items");
            if (stored == null)
            {
                int id = int.Parse(FarmStore.Attr(list.E, "NextID") ?? "1");
                list.E.SetAttributeValue("NextID", id + 1);
                values.SetAttributeValue("ID", id);
                values.SetAttributeValue("UniqueId", Guid.NewGuid());
                Set(list.Fields.GetFieldByInternalName("Created"), DateTime.Now);
                if (Raw("Author") == null) Set("Author", CurrentUserId());
            }
            if (stamp) Set(list.Fields.GetFieldByInternalName("Modified"), DateTime.Now);
            if (stamp) Set("Editor", CurrentUserId() ?? Raw("Editor"));
            XElement copy = new XElement(values);
            bool added = stored == null;
            if (added) items.Add(copy); else stored.ReplaceWith(copy);
            stored = copy;
            FarmStore.Save();
            // Only the after-event (ItemAdded or ItemUpdated) is raised, once the item is saved.
            // SharePoint also raises ItemAdding or ItemUpdating before saving, and a receiver can
            // cancel the change there.
            Events.Fire(this, added ? SPEventReceiverType.ItemAdded : SPEventReceiverType.ItemUpdated);
        }

        /// <summary>The id of the request's user in the User Information List (the request's context adds
        /// it first, SPWeb.EnsureUser), else null: Created By and Modified By.</summary>
        private string CurrentUserId()
        {
            System.Web.HttpContext http = System.Web.HttpContext.Current;
            SPList users = http == null || http.User == null ? null : list.ParentWeb.Site.RootWeb.Lists.TryGetList("User Information List");
            XElement user = users == null ? null : FarmStore.Child(users.E, "Items").Elements("Item").FirstOrDefault(u => string.Equals(Raw(u, "Name"), http.User.Identity.Name, StringComparison.OrdinalIgnoreCase));
            return user == null ? null : FarmStore.Attr(user, "ID");
        }

        public void Delete()
        {
            // Only ItemDeleting is raised here, before removal. SharePoint also raises ItemDeleted
            // after the item is gone.
            Events.Fire(this, SPEventReceiverType.ItemDeleting);
            stored.Remove();
            FarmStore.Save();
        }
    }
}
