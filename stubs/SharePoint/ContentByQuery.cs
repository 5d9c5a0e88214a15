// Stand-in for SharePoint Server's Content Query web part (Microsoft.SharePoint.Publishing.WebControls.
// ContentByQueryWebPart) with the XSLT argument wrapper of its data form base, and for the web part page's
// tool pane and web part property store: the tool pane (?ToolPaneView=2&MSOTlPn_SelectedWpId=<part id>)
// shows the selected web part's tool parts, editor parts and a grid of its WebBrowsable personalizable
// properties, applies and saves them on post back, and the zone gives each part its saved properties
// (<WebPart Page ID><Property Name Value/></WebPart> in the web; a list of strings as <Property Name><Value/>...</Property>).
// Mono's EditorPart has no setter for its web part and zone: the tool pane sets them as the zone would.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using Microsoft.SharePoint.WebPartPages;

namespace Microsoft.SharePoint
{
    /// <summary>A list item seen as SharePoint's base item class.</summary>
    public abstract partial class SPItem
    {
        public object this[string fieldName] { get { return ((SPListItem)this)[fieldName]; } set { ((SPListItem)this)[fieldName] = value; } }
    }

    public partial class SPListItem : SPItem { }
}

namespace Microsoft.SharePoint.Publishing.WebControls
{
    /// <summary>Runs its query over the site collection's lists into a table (one row per item, a column
    /// per field), hands it to ProcessDataDelegate and renders it through the main and item XSL.</summary>
    public partial class ContentByQueryWebPart : Microsoft.SharePoint.WebPartPages.WebPart
    {
        public delegate DataTable ProcessData(DataTable data);

        public ProcessData ProcessDataDelegate { get; set; }
        [WebBrowsable, Personalizable] public string QueryOverride { get; set; }
        [WebBrowsable, Personalizable] public string CommonViewFields { get; set; }
        [WebBrowsable, Personalizable] public string DataColumnRenames { get; set; }
        [WebBrowsable, Personalizable] public string ListsOverride { get; set; }
        [WebBrowsable, Personalizable] public string AdditionalFilterFields { get; set; }
        [WebBrowsable, Personalizable] public string AdditionalGroupAndSortFields { get; set; }
        [WebBrowsable, Personalizable] public string ItemXslLink { get; set; }
        [WebBrowsable, Personalizable] public string MainXslLink { get; set; }

        protected virtual void ModifyXsltArgumentList(ArgumentClassWrapper argList) { }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            DataTable table = Query();
            if (ProcessDataDelegate != null) table = ProcessDataDelegate(table);
            ArgumentClassWrapper args = new ArgumentClassWrapper();
            ModifyXsltArgumentList(args);
            XElement rows = new XElement("Rows", table.Rows.Cast<DataRow>().Select(r => new XElement("Row",
                table.Columns.Cast<DataColumn>().Where(c => !r.IsNull(c)).Select(c => new XAttribute(XmlConvert.EncodeLocalName(c.ColumnName), r[c])))));
            XslCompiledTransform xslt = new XslCompiledTransform();
            xslt.Load(XmlReader.Create(new StringReader("<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:import href='"
                + XslUri(ItemXslLink) + "'/><xsl:import href='" + XslUri(MainXslLink) + "'/></xsl:stylesheet>")), XsltSettings.Default, new XmlUrlResolver());
            StringWriter html = new StringWriter();
            xslt.Transform(new XDocument(new XElement("dsQueryResponse", rows)).CreateReader(), args.Arguments, html);
            Controls.Add(new LiteralControl(html.ToString()));
        }

        private static string XslUri(string link) { return new Uri(SPContext.Current.Site.RootWeb.GetFile(link).Path).AbsoluteUri.Replace("'", "%27"); }

        /// <summary>The items of the lists ListsOverride names (as SPSiteDataQuery's Lists element: List
        /// IDs, else ServerTemplate or BaseType, default generic lists; hidden lists only when Hidden is
        /// TRUE) that have every field of CommonViewFields ("Name,Type;..."), filtered and sorted by
        /// QueryOverride (its fields typed as in the first such list), with columns ID, Title, ListId, WebId
        /// and the view fields (their stored values), renamed by DataColumnRenames ("Name,NewName;...").</summary>
        private DataTable Query()
        {
            XElement spec = string.IsNullOrEmpty(ListsOverride) ? new XElement("Lists") : XElement.Parse(ListsOverride);
            string[] fields = new[] { "ID", "Title" }.Concat((CommonViewFields ?? "").Split(';').Select(f => f.Split(',')[0].Trim()).Where(f => f.Length > 0)).Distinct().ToArray();
            Dictionary<XElement, SPList> items = new Dictionary<XElement, SPList>();
            foreach (SPList list in SPContext.Current.Site.AllWebs.SelectMany(w => w.Lists))
            {
                bool named = spec.Elements("List").Any(l => new Guid(FarmStore.Attr(l, "ID")) == list.ID);
                bool typed = FarmStore.Attr(spec, "ServerTemplate") != null ? FarmStore.Attr(spec, "ServerTemplate") == ((int)list.BaseTemplate).ToString()
                    : (int)list.BaseType == int.Parse(FarmStore.Attr(spec, "BaseType") ?? "0");
                if ((spec.Elements("List").Any() ? named : typed) && (!list.Hidden || FarmStore.Flag(spec, "Hidden")) && fields.All(f => list.Fields.Any(lf => lf.InternalName == f)))
                    foreach (XElement item in FarmStore.Child(list.E, "Items").Elements("Item")) items[item] = list;
            }
            DataTable table = new DataTable();
            foreach (string field in fields.Concat(new[] { "ListId", "WebId" })) table.Columns.Add(field, typeof(string));
            if (items.Count > 0)
                foreach (XElement item in Caml.Run(items.Values.First(), items.Keys, new SPQuery { Query = QueryOverride }))
                {
                    SPList list = items[item];
                    table.Rows.Add(fields.Select(f => (object)SPListItem.Raw(item, f) ?? DBNull.Value)
                        .Concat(new object[] { list.ID.ToString("B"), list.ParentWeb.ID.ToString("B") }).ToArray());
                }
            foreach (string[] rename in (DataColumnRenames ?? "").Split(';').Select(r => r.Split(',')).Where(r => r.Length == 2 && table.Columns.Contains(r[0].Trim())))
                table.Columns[rename[0].Trim()].ColumnName = rename[1].Trim();
            return table;
        }
    }
}

namespace Microsoft.SharePoint.WebPartPages
{
    /// <summary>The parameters a data form web part passes to its XSLT.</summary>
    public partial class ArgumentClassWrapper
    {
        internal readonly XsltArgumentList Arguments = new XsltArgumentList();

        public void AddParameter(string name, string namespaceUri, object parameter)
        {
            Arguments.RemoveParam(name, namespaceUri);
            Arguments.AddParam(name, namespaceUri, parameter is string || parameter is bool || parameter == null ? (object)(parameter ?? "") : Convert.ToDouble(parameter, CultureInfo.InvariantCulture));
        }
    }

    public partial class WebPart
    {
        public bool SaveProperties { get; set; }
    }

    public partial class WebPartZone
    {
        /// <summary>A part gets its saved properties as the page builds it, after those of the markup.</summary>
        protected override void AddParsedSubObject(object obj)
        {
            System.Web.UI.WebControls.WebParts.WebPart part = obj as System.Web.UI.WebControls.WebParts.WebPart;
            XElement saved = part == null ? null : ToolPane.Saved(part.ID, false);
            if (saved != null)
                foreach (XElement p in saved.Elements("Property"))
                {
                    PropertyInfo property = part.GetType().GetProperty(FarmStore.Attr(p, "Name"));
                    property.SetValue(part, property.PropertyType == typeof(List<string>) ? p.Elements("Value").Select(v => v.Value).ToList()
                        : TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(FarmStore.Attr(p, "Value")));
                }
            base.AddParsedSubObject(obj);
        }

        /// <summary>A saved property: its value as invariant text, a list of strings as Value elements.</summary>
        internal static XElement SavedProperty(PropertyInfo property, object value)
        {
            List<string> list = value as List<string>;
            if (list != null) return new XElement("Property", new XAttribute("Name", property.Name), list.Select(v => new XElement("Value", v)));
            return new XElement("Property", new XAttribute("Name", property.Name), new XAttribute("Value", TypeDescriptor.GetConverter(property.PropertyType).ConvertToInvariantString(value)));
        }
    }

    public partial class ToolPane
    {
        private readonly List<Control> parts = new List<Control>();
        private System.Web.UI.WebControls.WebParts.WebPart selected;

        /// <summary>The saved properties of a part of the requested page, in the request's web.</summary>
        internal static XElement Saved(string id, bool create)
        {
            XElement web = SPContext.Current.Web.E;
            string page = HttpContext.Current.Request.Path;
            XElement saved = web.Elements("WebPart").FirstOrDefault(w => string.Equals(FarmStore.Attr(w, "Page"), page, StringComparison.OrdinalIgnoreCase) && FarmStore.Attr(w, "ID") == id);
            if (saved == null && create) web.Add(saved = new XElement("WebPart", new XAttribute("Page", page), new XAttribute("ID", id)));
            return saved;
        }

        /// <summary>Any web part's tool pane: a SharePoint part's tool parts, the editor parts of any part.</summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            string id = Page.Request.Params["MSOTlPn_SelectedWpId"];
            if (Page.Request.QueryString["ToolPaneView"] == null || id == null) return;
            selected = SelectedWebPart ?? (System.Web.UI.WebControls.WebParts.WebPart)Page.FindControl(id);
            SelectedWebPart = selected as WebPart;
            if (SelectedWebPart != null)
                foreach (ToolPart part in SelectedWebPart.GetToolParts())
                {
                    part.ParentToolPane = this;
                    parts.Add(part);
                }
            // Mono's ASP.NET web part is not IWebEditable and has no CreateEditorParts (.NET's has both): a
            // part that says it is IWebEditable, else one that has its own CreateEditorParts, has editor parts.
            MethodInfo create = selected.GetType().GetMethod("CreateEditorParts", Type.EmptyTypes);
            EditorPartCollection editors = selected.GetType().GetInterfaces().Contains(typeof(IWebEditable)) ? ((IWebEditable)selected).CreateEditorParts()
                : create == null ? null : (EditorPartCollection)create.Invoke(selected, null);
            if (editors != null)
                foreach (EditorPart part in editors)
                {
                    typeof(EditorPart).GetField("webPartToEdit", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(part, selected);
                    typeof(EditorPart).GetField("zone", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(part, this);
                    parts.Add(part);
                }
            foreach (Control part in parts)
            {
                Controls.Add(part);
                part.FindControl("-"); // builds the part's controls, for the posted values to reach them
            }
            Page.LoadComplete += Apply;
        }

        /// <summary>The properties of the selected part that the pane's grid edits, as SharePoint's property
        /// grid does: WebBrowsable and personalizable text, numbers, yes/no and choices (enums).</summary>
        private IEnumerable<PropertyInfo> Grid
        {
            get
            {
                return selected.GetType().GetProperties().Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0
                    && p.GetCustomAttributes(typeof(WebBrowsableAttribute), true).Cast<WebBrowsableAttribute>().Any(a => a.Browsable)
                    && p.GetCustomAttributes(typeof(PersonalizableAttribute), true).Cast<PersonalizableAttribute>().Any(a => a.IsPersonalizable)
                    && (p.PropertyType == typeof(string) || p.PropertyType == typeof(bool) || p.PropertyType.IsEnum
                        || (Type.GetTypeCode(p.PropertyType) >= TypeCode.SByte && Type.GetTypeCode(p.PropertyType) <= TypeCode.Decimal)));
            }
        }

        private string GridField(PropertyInfo property) { return UniqueID + "$" + property.Name; }

        private string GridText(PropertyInfo property) { return TypeDescriptor.GetConverter(property.PropertyType).ConvertToInvariantString(property.GetValue(selected)) ?? ""; }

        /// <summary>On post back each part applies its changes, then the grid's fields posted with other text
        /// than the part has (a text box drops line breaks), and the part's personalizable properties are
        /// saved; then the parts show the part's settings.</summary>
        private void Apply(object sender, EventArgs e)
        {
            if (Page.IsPostBack)
            {
                Func<string, string> flat = text => text.Replace("\r", "").Replace("\n", "");
                List<PropertyInfo> changed = Grid.Where(p => Page.Request.Form[GridField(p)] != null && flat(Page.Request.Form[GridField(p)]) != flat(GridText(p))).ToList();
                foreach (Control part in parts)
                    if (part is ToolPart) ((ToolPart)part).ApplyChanges(); else ((EditorPart)part).ApplyChanges();
                foreach (PropertyInfo property in changed)
                    property.SetValue(selected, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(Page.Request.Form[GridField(property)]));
                XElement saved = Saved(selected.ID, true);
                saved.RemoveNodes();
                foreach (PropertyInfo property in selected.GetType().GetProperties().Where(p => p.CanRead && p.CanWrite && (p.IsDefined(typeof(PersonalizableAttribute), true) || p.IsDefined(typeof(WebPartStorageAttribute), true))))
                {
                    object value = property.GetValue(selected);
                    if (value != null) saved.Add(WebPartZone.SavedProperty(property, value));
                }
                FarmStore.Save();
            }
            foreach (Control part in parts)
                if (part is ToolPart) ((ToolPart)part).SyncChanges(); else ((EditorPart)part).SyncChanges();
        }

        /// <summary>The parts, each under its title, the grid, and OK; the builder dialogs' script (CTP.js).</summary>
        protected override void Render(HtmlTextWriter writer)
        {
            if (selected == null) return;
            writer.Write("<script type=\"text/javascript\" src=\"/_layouts/1033/CTP.js\"></script><div class=\"ms-ToolPaneBody\">");
            foreach (Control part in parts)
            {
                string title = part is ToolPart ? ((ToolPart)part).Title : ((EditorPart)part).Title;
                if (!string.IsNullOrEmpty(title)) writer.Write("<div class=\"ms-TPHeader\">" + HttpUtility.HtmlEncode(title) + "</div>");
                part.RenderControl(writer);
            }
            writer.Write("<div class=\"ms-TPHeader\">Properties</div><table class=\"ms-TPBody\">");
            foreach (PropertyInfo property in Grid)
            {
                WebDisplayNameAttribute name = (WebDisplayNameAttribute)Attribute.GetCustomAttribute(property, typeof(WebDisplayNameAttribute), true);
                string field = HttpUtility.HtmlAttributeEncode(GridField(property)), text = GridText(property);
                writer.Write("<tr><td><label for=\"" + field + "\">" + HttpUtility.HtmlEncode(name == null ? property.Name : name.DisplayName) + "</label></td><td>");
                if (property.PropertyType == typeof(bool) || property.PropertyType.IsEnum)
                {
                    writer.Write("<select name=\"" + field + "\" id=\"" + field + "\">");
                    foreach (string option in property.PropertyType.IsEnum ? Enum.GetNames(property.PropertyType) : new[] { "True", "False" })
                        writer.Write("<option " + (option == text ? "selected=\"selected\" " : "") + "value=\"" + option + "\">" + option + "</option>");
                    writer.Write("</select>");
                }
                else writer.Write("<input type=\"text\" name=\"" + field + "\" id=\"" + field + "\" value=\"" + HttpUtility.HtmlAttributeEncode(text) + "\" />");
                writer.Write("</td></tr>");
            }
            writer.Write("</table><input type=\"submit\" value=\"OK\" /></div>");
        }
    }
}
