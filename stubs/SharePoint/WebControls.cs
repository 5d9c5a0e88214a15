// Stand-in for SharePoint's web controls and web part pages: the field controls of list forms, the
// layouts page base, the form digest, and the web part / tool part classes. SharePoint's tool pane
// and editor zone set ToolPart.ParentToolPane and the EditorPart's web part, as the host would.
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebPartPages;

namespace Microsoft.SharePoint.WebControls
{
    public enum SPControlMode { Invalid, Display, Edit, New }

    /// <summary>A field's control on a list form: the posted value in New/Edit, the item's in Display.</summary>
    public partial class BaseFieldControl : CompositeControl
    {
        private object value;
        private bool valueSet;

        public SPControlMode ControlMode { get; set; }
        public string FieldName { get; set; }
        private Guid? listId;
        private int? itemId;
        public Guid ListId { get { return listId ?? (List == null ? Guid.Empty : List.ID); } set { listId = value; } }
        public int ItemId { get { return itemId ?? (ListItem == null ? 0 : ListItem.ID); } set { itemId = value; } }
        public SPListItem ListItem { get; set; }
        public SPList List { get { return ListItem != null ? ListItem.ParentList : SPContext.Current.List; } }
        public SPWeb Web { get { return List != null ? List.ParentWeb : SPContext.Current.Web; } }
        public SPFieldCollection Fields { get { return List.Fields; } }
        public SPField Field { get { return List.Fields.GetFieldByInternalName(FieldName); } }
        public object ItemFieldValue { get { return ListItem == null ? null : ListItem[FieldName]; } set { if (ListItem != null) ListItem[FieldName] = value; } }
        public object ListItemFieldValue { get { return ItemFieldValue; } set { ItemFieldValue = value; } }
        public bool IsValid { get { return true; } }

        protected TextBox TextBox { get { EnsureChildControls(); return (TextBox)FindControl("TextField"); } }

        /// <summary>The posted text in New/Edit (the control's input; null when empty), else the item's value.</summary>
        public virtual object Value
        {
            get
            {
                if (valueSet) return value;
                if (ControlMode != SPControlMode.Display && TextBox != null) return TextBox.Text == "" ? null : TextBox.Text;
                return ItemFieldValue;
            }
            set { this.value = value; valueSet = true; if (TextBox != null) TextBox.Text = Convert.ToString(value); }
        }

        /// <summary>The input of the control's template in New/Edit (TextField, NumberField, NoteField have
        /// one); a control deriving from BaseFieldControl itself has only what it adds.</summary>
        protected override void CreateChildControls()
        {
            TextBox box = ControlMode == SPControlMode.Display ? null : Input();
            if (box == null) return;
            box.ID = "TextField";
            if (ControlMode == SPControlMode.Edit) box.Text = Convert.ToString(ItemFieldValue);
            Controls.Add(box);
        }

        internal virtual TextBox Input() { return null; }

        /// <summary>The control's children (its display template), else the field's value.</summary>
        protected virtual void RenderFieldForDisplay(HtmlTextWriter output)
        {
            EnsureChildControls();
            if (Controls.Count > 0) RenderChildren(output);
            else output.Write(HttpUtility.HtmlEncode(Convert.ToString(ItemFieldValue)));
        }

        protected override void Render(HtmlTextWriter output)
        {
            if (ControlMode == SPControlMode.Display) RenderFieldForDisplay(output); else base.Render(output);
        }

        public virtual void UpdateFieldValueInItem() { ItemFieldValue = Value; }
    }

    public partial class TextField : BaseFieldControl { internal override TextBox Input() { return new TextBox(); } }

    public partial class NumberField : BaseFieldControl { internal override TextBox Input() { return new TextBox(); } }

    /// <summary>A multi-line text field's control: a text area, so line breaks are posted.</summary>
    public partial class NoteField : TextField { internal override TextBox Input() { return new TextBox { TextMode = TextBoxMode.MultiLine, Rows = 6 }; } }

    /// <summary>The hidden form digest a page posts back; SPUtility.ValidateFormDigest checks it.</summary>
    public partial class FormDigest : Control
    {
        internal const string FieldName = "__REQUESTDIGEST";

        /// <summary>A digest for the web: a keyed hash of its id, issued per process, in hexadecimal (so
        /// that it passes unencoded in a form body, as SharePoint's does).</summary>
        internal static string For(SPWeb web)
        {
            using (var hmac = new System.Security.Cryptography.HMACSHA256(Key))
                return "0x" + BitConverter.ToString(hmac.ComputeHash(web.ID.ToByteArray())).Replace("-", "");
        }

        private static readonly byte[] Key = Guid.NewGuid().ToByteArray();

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<input type=\"hidden\" name=\"" + FieldName + "\" id=\"" + FieldName + "\" value=\"" + HttpUtility.HtmlAttributeEncode(For(SPContext.Current.Web)) + "\" />");
        }
    }

    /// <summary>A page under _layouts, with the context's web and site.</summary>
    public partial class LayoutsPageBase : Page
    {
        public SPWeb Web { get { return SPContext.Current.Web; } }
        public SPSite Site { get { return SPContext.Current.Site; } }
    }

    public partial class UnsecuredLayoutsPageBase : LayoutsPageBase { }
}

namespace Microsoft.SharePoint.WebPartPages
{
    [AttributeUsage(AttributeTargets.Property)]
    public partial class SPWebCategoryNameAttribute : CategoryAttribute
    {
        public SPWebCategoryNameAttribute(string category) : base(category) { }
    }

    public enum Storage { None, Personal, Shared }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed partial class WebPartStorageAttribute : Attribute
    {
        public WebPartStorageAttribute(Storage storage) { Storage = storage; }
        public Storage Storage { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed partial class FriendlyNameAttribute : Attribute
    {
        public FriendlyNameAttribute(string name) { FriendlyName = name; }
        public string FriendlyName { get; private set; }
    }

    /// <summary>SharePoint's web part: an ASP.NET web part with tool parts. Its WebPartManager is
    /// SharePoint's (Mono's System.Web has none) and its tag is the zone's chrome (Mono's WebPart
    /// cannot render its own).</summary>
    public partial class WebPart : System.Web.UI.WebControls.WebParts.WebPart
    {
        public virtual ToolPart[] GetToolParts()
        {
            return new ToolPart[] { new WebPartToolPart(), new CustomPropertyToolPart() };
        }

        public new SPWebPartManager WebPartManager { get { return Page == null ? null : new SPWebPartManager(Page); } }

        public override void RenderBeginTag(HtmlTextWriter writer) { WebPartZone.RenderChromeBegin(writer, this); }

        public override void RenderEndTag(HtmlTextWriter writer) { WebPartZone.RenderChromeEnd(writer); }
    }

    /// <summary>SharePoint's web part manager of a page: FindControl finds the page's web parts by ID.</summary>
    public partial class SPWebPartManager : Control
    {
        private readonly Page page;

        internal SPWebPartManager(Page page) { this.page = page; }

        public override Control FindControl(string id) { return Find(page, id); }

        private static Control Find(Control parent, string id)
        {
            foreach (Control child in parent.Controls)
            {
                if (child is System.Web.UI.WebControls.WebParts.WebPart && child.ID == id) return child;
                Control found = Find(child, id);
                if (found != null) return found;
            }
            return null;
        }
    }

    /// <summary>Holds a page's web parts and renders each in its chrome (a div with the part's id and
    /// its contents; a SharePoint web part's RenderBeginTag/RenderEndTag), as SharePoint's zones do;
    /// Mono's WebPart cannot render its own tag.</summary>
    [ParseChildren(false), PersistChildren(true)]
    public partial class WebPartZone : Control
    {
        protected override void Render(HtmlTextWriter writer)
        {
            foreach (Control part in Controls)
            {
                if (!(part is System.Web.UI.WebControls.WebParts.WebPart))
                {
                    part.RenderControl(writer);
                    continue;
                }
                if (!part.Visible) continue;
                WebPart sharePointPart = part as WebPart;
                if (sharePointPart != null) sharePointPart.RenderBeginTag(writer); else RenderChromeBegin(writer, part);
                foreach (Control child in part.Controls) child.RenderControl(writer);
                if (sharePointPart != null) sharePointPart.RenderEndTag(writer); else RenderChromeEnd(writer);
            }
        }

        /// <summary>A part's chrome: a div with the part's id and its contents.</summary>
        internal static void RenderChromeBegin(HtmlTextWriter writer, Control part) { writer.Write("<div id=\"" + part.ClientID + "\" class=\"ms-WPBody\">"); }

        internal static void RenderChromeEnd(HtmlTextWriter writer) { writer.Write("</div>"); }
    }

    public partial class ToolPane : Control
    {
        public WebPart SelectedWebPart { get; set; }
    }

    public partial class ToolPart : Panel
    {
        public ToolPane ParentToolPane { get; set; }
        public string Title { get; set; }
        public virtual void ApplyChanges() { }
        public virtual void SyncChanges() { }
        public virtual void CancelChanges() { }
    }

    public partial class WebPartToolPart : ToolPart { }

    public partial class CustomPropertyToolPart : ToolPart { }
}
