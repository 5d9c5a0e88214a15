// Stand-in for SharePoint's fields and content types. A field is its schema element (<Field ID Name
// StaticName DisplayName Type .../>) in the list's Fields; a content type lists its fields by FieldRef.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    public enum SPFieldType { Invalid, Integer, Text, Note, DateTime, Counter, Choice, Lookup, Boolean, Number, Currency, URL, Computed, Threading, Guid, MultiChoice, GridChoice, Calculated, File, Attachments, User, Recurrence, CrossProjectLink, ModStat, Error, ContentTypeId, PageSeparator, ThreadIndex, WorkflowStatus, AllDayEvent, WorkflowEventType }

    public partial class SPField
    {
        /// <summary>This object's copy of the schema: the properties set on it are stored by Update(), as
        /// SharePoint stores a field's properties.</summary>
        internal XElement E;
        /// <summary>The schema in the farm (not yet in a collection for a new field).</summary>
        private XElement stored;
        private readonly SPFieldCollection fields;

        internal SPField(XElement e, SPFieldCollection fields) { Bind(e); this.fields = fields; }

        internal void Bind(XElement e) { stored = e; E = new XElement(e); }

        public SPField(SPFieldCollection fields, string fieldName) : this(fields, "Text", fieldName) { }

        public SPField(SPFieldCollection fields, string typeName, string displayName)
            : this(Schema(Guid.NewGuid().ToString(), FarmStore.InternalName(displayName), displayName, typeName, ""), fields) { }

        internal static XElement Schema(string id, string name, string displayName, string type, string flags)
        {
            XElement e = new XElement("Field", new XAttribute("ID", id), new XAttribute("Name", name), new XAttribute("StaticName", name),
                new XAttribute("DisplayName", displayName), new XAttribute("Type", type));
            foreach (string flag in flags.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                e.SetAttributeValue(flag.Split('=')[0], flag.Split('=')[1]);
            return e;
        }

        /// <summary>A field type a deployed solution registered (fldtypes XML), or null.</summary>
        internal static XElement CustomType(string type)
        {
            return FarmStore.Root.Elements("FieldType").FirstOrDefault(t => FarmStore.Attr(t, "TypeName") == type);
        }

        /// <summary>The field object of a schema element: the class of its type.</summary>
        internal static SPField Wrap(XElement e, SPFieldCollection fields)
        {
            XElement custom = CustomType(FarmStore.Attr(e, "Type"));
            if (custom != null)
            {
                string[] name = FarmStore.Attr(custom, "FieldTypeClass").Split(new[] { ',' }, 2);
                SPField field = (SPField)Activator.CreateInstance(FarmStore.LoadType(name[1].Trim(), name[0].Trim()), fields, FarmStore.Attr(e, "Type"), FarmStore.Attr(e, "DisplayName"));
                field.Bind(e);
                return field;
            }
            switch (FarmStore.Attr(e, "Type"))
            {
                // Only Note, Number, Text, Boolean and URL get a subclass; Choice, Lookup,
                // DateTime, User and the other types come back as a plain SPField, unlike
                // SharePoint, which gives their typed classes such as SPFieldChoice or
                // SPFieldLookup.
                case "Note": return new SPFieldMultiLineText(e, fields);
                case "Number": return new SPFieldNumber(e, fields);
                case "Text": return new SPFieldText(e, fields);
                case "Boolean": return new SPFieldBoolean(e, fields);
                case "URL": return new SPFieldUrl(e, fields);
                default: return new SPField(e, fields);
            }
        }

        /// <summary>A stored value as the field type gives it to callers.</summary>
        internal static object Typed(string type, string raw)
        {
            if (raw == null) return null;
            XElement custom = CustomType(type);
            switch (custom == null ? type : FarmStore.Attr(custom, "ParentType"))
            {
                case "Number":
                case "Currency":
                    return raw == "" ? null : (object)double.Parse(raw, CultureInfo.InvariantCulture);
                case "Integer":
                case "Counter":
                    return raw == "" ? null : (object)int.Parse(raw, CultureInfo.InvariantCulture);
                case "Boolean":
                    return raw == "1" || string.Equals(raw, "true", StringComparison.OrdinalIgnoreCase);
                case "DateTime":
                    return raw == "" ? null : (object)DateTime.Parse(raw, CultureInfo.InvariantCulture);
                default:
                    return raw;
            }
        }

        internal void SetAttr(string name, object value) { E.SetAttributeValue(name, value is bool ? value.ToString().ToUpperInvariant() : value); }

        public Guid Id { get { return FarmStore.Id(E); } }
        public string InternalName { get { return FarmStore.Attr(E, "Name"); } }
        public string StaticName { get { return FarmStore.Attr(E, "StaticName") ?? InternalName; } set { SetAttr("StaticName", value); } }
        public string Title { get { return FarmStore.Attr(E, "DisplayName"); } set { SetAttr("DisplayName", value); } }
        public string TypeAsString { get { return FarmStore.Attr(E, "Type"); } }
        public SPFieldType Type
        {
            get { SPFieldType t; return Enum.TryParse(TypeAsString, true, out t) ? t : SPFieldType.Invalid; }
            set { SetAttr("Type", value.ToString()); }
        }
        public string Description { get { return FarmStore.Attr(E, "Description") ?? ""; } set { SetAttr("Description", value); } }
        public string Group { get { return FarmStore.Attr(E, "Group") ?? ""; } set { SetAttr("Group", value); } }
        public string DefaultValue { get { return FarmStore.Attr(E, "Default"); } set { SetAttr("Default", value); } }
        public bool Hidden { get { return FarmStore.Flag(E, "Hidden"); } set { SetAttr("Hidden", value); } }
        public bool ReadOnlyField { get { return FarmStore.Flag(E, "ReadOnly"); } set { SetAttr("ReadOnly", value); } }
        public bool Required { get { return FarmStore.Flag(E, "Required"); } set { SetAttr("Required", value); } }
        /// <summary>Null when the schema does not say.</summary>
        public bool? ShowInNewForm { get { return Shown("ShowInNewForm"); } set { SetAttr("ShowInNewForm", value); } }
        public bool? ShowInEditForm { get { return Shown("ShowInEditForm"); } set { SetAttr("ShowInEditForm", value); } }
        public bool? ShowInDisplayForm { get { return Shown("ShowInDisplayForm"); } set { SetAttr("ShowInDisplayForm", value); } }
        public bool? ShowInViewForms { get { return Shown("ShowInViewForms"); } set { SetAttr("ShowInViewForms", value); } }
        public bool? ShowInListSettings { get { return Shown("ShowInListSettings"); } set { SetAttr("ShowInListSettings", value); } }
        public bool? ShowInVersionHistory { get { return Shown("ShowInVersionHistory"); } set { SetAttr("ShowInVersionHistory", value); } }
        private bool? Shown(string name) { return FarmStore.Attr(E, name) == null ? (bool?)null : FarmStore.Flag(E, name); }
        public bool Sortable { get { return FarmStore.Attr(E, "Sortable") == null ? Type != SPFieldType.Note : FarmStore.Flag(E, "Sortable"); } }
        public string SchemaXml { get { return E.ToString(SaveOptions.DisableFormatting); } }
        public SPList ParentList { get { return fields == null ? null : fields.List; } }

        /// <summary>The control that shows and edits the field on list forms.</summary>
        public virtual WebControls.BaseFieldControl FieldRenderingControl
        {
            // Every type gets a TextField unless its class overrides this, so Number, Boolean and
            // URL fields also render as text boxes here, unlike SharePoint, which gives
            // NumberField, BooleanField and UrlField.
            get { return new WebControls.TextField { FieldName = InternalName }; }
        }

        public virtual void Update()
        {
            stored.ReplaceAttributes(E.Attributes());
            FarmStore.Save();
        }

        public void Delete()
        {
            stored.Remove();
            FarmStore.Save();
        }

        public virtual void OnAdded(SPAddFieldOptions op) { }
        public virtual void OnDeleting() { }
    }

    public partial class SPFieldText : SPField
    {
        internal SPFieldText(XElement e, SPFieldCollection fields) : base(e, fields) { }
        public SPFieldText(SPFieldCollection fields, string fieldName) : base(fields, "Text", fieldName) { }
        public SPFieldText(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) { }
    }

    public partial class SPFieldMultiLineText : SPField
    {
        internal SPFieldMultiLineText(XElement e, SPFieldCollection fields) : base(e, fields) { }
        public SPFieldMultiLineText(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) { }
        public bool AppendOnly { get { return FarmStore.Flag(E, "AppendOnly"); } set { SetAttr("AppendOnly", value); } }
        public bool RichText { get { return FarmStore.Flag(E, "RichText"); } set { SetAttr("RichText", value); } }
        public int NumberOfLines { get { return int.Parse(FarmStore.Attr(E, "NumLines") ?? "6"); } set { SetAttr("NumLines", value); } }

        public override WebControls.BaseFieldControl FieldRenderingControl
        {
            get { return new WebControls.NoteField { FieldName = InternalName }; }
        }
    }

    public partial class SPFieldNumber : SPField
    {
        internal SPFieldNumber(XElement e, SPFieldCollection fields) : base(e, fields) { }
        public SPFieldNumber(SPFieldCollection fields, string fieldName) : base(fields, "Number", fieldName) { }
        public SPFieldNumber(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) { }
    }

    public partial class SPFieldBoolean : SPField
    {
        internal SPFieldBoolean(XElement e, SPFieldCollection fields) : base(e, fields) { }
        public SPFieldBoolean(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) { }
    }

    public enum SPUrlFieldFormatType { Hyperlink, Image }

    public partial class SPFieldUrl : SPField
    {
        internal SPFieldUrl(XElement e, SPFieldCollection fields) : base(e, fields) { }
        public SPUrlFieldFormatType DisplayFormat
        {
            get { return FarmStore.Attr(E, "Format") == "Image" ? SPUrlFieldFormatType.Image : SPUrlFieldFormatType.Hyperlink; }
            set { SetAttr("Format", value.ToString()); }
        }
        public SPFieldUrl(SPFieldCollection fields, string fieldName) : base(fields, "URL", fieldName) { }
        public SPFieldUrl(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) { }
    }

    [Flags]
    public enum SPAddFieldOptions { Default = 0, AddToDefaultContentType = 1, AddToNoContentType = 2, AddToAllContentTypes = 4, AddFieldInternalNameHint = 8, AddFieldToDefaultView = 16, AddFieldCheckDisplayName = 32 }

    public partial class SPFieldCollection : IEnumerable<SPField>
    {
        private readonly XElement owner;
        internal readonly SPList List;
        private readonly Func<XElement, bool> filter;

        internal SPFieldCollection(XElement owner, SPList list, Func<XElement, bool> filter = null)
        {
            this.owner = owner;
            List = list;
            this.filter = filter ?? (e => true);
        }

        private IEnumerable<XElement> All { get { return owner.Elements("Field").Where(filter); } }

        /// <summary>The field objects a list object has handed out: as in SharePoint, list.Fields[name] gives
        /// the same object each time, so list.Fields[name].Title = ...; list.Fields[name].Update() stores it.</summary>
        private static readonly ConditionalWeakTable<SPList, Dictionary<XElement, SPField>> handedOut = new ConditionalWeakTable<SPList, Dictionary<XElement, SPField>>();

        private SPField Wrap(XElement e)
        {
            if (e == null) return null;
            if (List == null) return SPField.Wrap(e, this);
            Dictionary<XElement, SPField> known = handedOut.GetOrCreateValue(List);
            SPField field;
            if (!known.TryGetValue(e, out field)) known[e] = field = SPField.Wrap(e, this);
            return field;
        }

        public int Count { get { return All.Count(); } }
        public SPField this[int index] { get { return Wrap(All.ElementAt(index)); } }

        public SPField this[Guid id]
        {
            get
            {
                SPField field = Wrap(All.FirstOrDefault(f => FarmStore.Id(f) == id));
                if (field == null) throw new ArgumentException("Value does not fall within the expected range.");
                return field;
            }
        }

        /// <summary>By display name, else by internal name, as SharePoint's indexer.</summary>
        public SPField this[string displayName]
        {
            get
            {
                SPField field = TryGetField(displayName);
                if (field == null) throw new ArgumentException("Value does not fall within the expected range.");
                return field;
            }
        }

        public SPField TryGetField(string name)
        {
            return Wrap(All.FirstOrDefault(f => FarmStore.Attr(f, "DisplayName") == name)
                ?? All.FirstOrDefault(f => FarmStore.Attr(f, "Name") == name || FarmStore.Attr(f, "StaticName") == name));
        }

        public SPField GetFieldByInternalName(string name)
        {
            SPField field = Wrap(All.FirstOrDefault(f => FarmStore.Attr(f, "Name") == name));
            if (field == null) throw new ArgumentException("Field " + name + " does not exist.");
            return field;
        }

        public SPField GetField(string name) { return this[name]; }

        public bool ContainsField(string name) { return TryGetField(name) != null; }

        public SPField CreateNewField(string typeName, string displayName) { return SPField.Wrap(new SPField(this, typeName, displayName).E, this); }

        public string Add(SPField field)
        {
            if (ContainsField(field.Title)) throw new SPException("A duplicate field name \"" + field.Title + "\" was found.");
            owner.Add(field.E);
            XElement added = owner.Elements("Field").Last();
            field.Bind(added);
            FarmStore.Save();
            SPField.Wrap(added, this).OnAdded(SPAddFieldOptions.Default);
            return field.InternalName;
        }

        public string Add(string strDisplayName, SPFieldType type, bool bRequired)
        {
            SPField field = CreateNewField(type.ToString(), strDisplayName);
            field.Required = bRequired;
            return Add(field);
        }

        public void Delete(string strName)
        {
            // Finds the field as the string indexer does, by display name first, whereas
            // SharePoint's Delete takes the internal name.
            SPField field = this[strName];
            field.OnDeleting();
            field.Delete();
        }

        public IEnumerator<SPField> GetEnumerator() { return All.Select(Wrap).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public struct SPContentTypeId
    {
        private readonly string id;
        public SPContentTypeId(string id) { this.id = id; }
        public bool IsChildOf(SPContentTypeId parent) { return id.StartsWith(parent.id, StringComparison.OrdinalIgnoreCase); }
        public override string ToString() { return id; }
        public override bool Equals(object obj) { return obj is SPContentTypeId && string.Equals(((SPContentTypeId)obj).id, id, StringComparison.OrdinalIgnoreCase); }
        public override int GetHashCode() { return (id ?? "").ToUpperInvariant().GetHashCode(); }
        public static bool operator ==(SPContentTypeId a, SPContentTypeId b) { return a.Equals(b); }
        public static bool operator !=(SPContentTypeId a, SPContentTypeId b) { return !a.Equals(b); }
    }

    public partial class SPContentType
    {
        internal XElement E;
        private readonly SPList list;
        private readonly XElement fieldsOwner;

        /// <summary>A content type of a list, or of a web (list null) whose site columns it refers to.</summary>
        internal SPContentType(XElement e, SPList list, XElement fieldsOwner) { E = e; this.list = list; this.fieldsOwner = fieldsOwner; }

        /// <summary>A new content type under parent; it joins a list by SPContentTypeCollection.Add.</summary>
        public SPContentType(SPContentType parent, SPContentTypeCollection collection, string name)
        {
            list = collection.List;
            fieldsOwner = collection.Owner;
            E = new XElement("ContentType", new XAttribute("ID", parent.Id + "00" + Guid.NewGuid().ToString("N").ToUpperInvariant()),
                new XAttribute("Name", name), parent.E.Elements("FieldRef").Select(f => new XElement(f)));
        }

        public SPContentTypeId Id { get { return new SPContentTypeId(FarmStore.Attr(E, "ID")); } }
        public string Name { get { return FarmStore.Attr(E, "Name"); } set { E.SetAttributeValue("Name", value); } }
        public string Description { get { return FarmStore.Attr(E, "Description") ?? ""; } set { E.SetAttributeValue("Description", value); } }
        public string Group { get { return FarmStore.Attr(E, "Group") ?? ""; } set { E.SetAttributeValue("Group", value); } }
        public SPList ParentList { get { return list; } }

        /// <summary>The list fields this content type refers to.</summary>
        public SPFieldCollection Fields
        {
            get
            {
                HashSet<string> ids = new HashSet<string>(E.Elements("FieldRef").Select(f => new Guid(FarmStore.Attr(f, "ID")).ToString()));
                return new SPFieldCollection(FarmStore.Child(fieldsOwner, "Fields"), list, f => ids.Contains(FarmStore.Id(f).ToString()));
            }
        }

        public void AddField(SPField field)
        {
            if (!E.Elements("FieldRef").Any(f => new Guid(FarmStore.Attr(f, "ID")) == field.Id))
                E.Add(new XElement("FieldRef", new XAttribute("ID", field.Id), new XAttribute("Name", field.InternalName)));
        }

        public void Update() { FarmStore.Save(); }
    }

    public partial class SPContentTypeCollection : IEnumerable<SPContentType>
    {
        internal readonly SPList List;
        internal readonly XElement Owner;

        /// <summary>The content types of a list, or of a web (list null).</summary>
        internal SPContentTypeCollection(XElement owner, SPList list) { Owner = owner; List = list; }

        private IEnumerable<XElement> All { get { return FarmStore.Child(Owner, "ContentTypes").Elements("ContentType"); } }
        private SPContentType Wrap(XElement e) { return e == null ? null : new SPContentType(e, List, Owner); }

        public int Count { get { return All.Count(); } }
        public SPContentType this[int index] { get { return Wrap(All.ElementAt(index)); } }
        public SPContentType this[string name] { get { return Wrap(All.FirstOrDefault(c => FarmStore.Attr(c, "Name") == name)); } }
        public SPContentType this[SPContentTypeId id] { get { return Wrap(All.FirstOrDefault(c => new SPContentTypeId(FarmStore.Attr(c, "ID")) == id)); } }

        /// <summary>Adds a copy of the content type; a list also gets the site columns it refers to.</summary>
        public SPContentType Add(SPContentType contentType)
        {
            // There is no check for a content type of the same name, unlike SharePoint, which
            // throws an SPException when the collection already has one.
            FarmStore.Child(Owner, "ContentTypes").Add(contentType.E);
            contentType.E = All.Last();
            if (List != null)
                foreach (SPField column in List.ParentWeb.Site.RootWeb.Fields.Where(c => !List.Fields.Any(f => f.Id == c.Id) && contentType.E.Elements("FieldRef").Any(r => new Guid(FarmStore.Attr(r, "ID")) == c.Id)))
                    List.Fields.Add(column);
            FarmStore.Save();
            return Wrap(contentType.E);
        }

        public void Delete(SPContentTypeId id)
        {
            // Removes the content type even while list items or child content types use it, unlike
            // SharePoint, which refuses to delete a content type in use and throws an SPException.
            All.Where(c => new SPContentTypeId(FarmStore.Attr(c, "ID")) == id).Remove();
            FarmStore.Save();
        }

        public IEnumerator<SPContentType> GetEnumerator() { return All.Select(Wrap).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

namespace Microsoft.SharePoint
{
    /// <summary>Internal names of SharePoint's built-in fields.</summary>
    public static partial class SPBuiltInFieldName
    {
        public static readonly string Title = "Title";
    }
}
