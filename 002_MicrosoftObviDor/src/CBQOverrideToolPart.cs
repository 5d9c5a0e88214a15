/*
 * Edits nine settings of a CBQQueryOverride web part: a hidden field for QueryOverride, a check
 * box for useQueryString, and seven text boxes for view fields, column renames, list overrides,
 * extra filter fields, extra group and sort fields, and the main and item XSL links. OnInit stores
 * the edited part. CreateChildControls lays out a one-column table in which the query override and
 * each text box get a bold label row followed by an input row with a builder button. SyncChanges
 * copies the part into the controls and ApplyChanges copies the controls back, and both call
 * EnsureChildControls so the fields are built before use.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint.Publishing.WebControls;
using System.Threading;
using System.Globalization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.ObviDor
{
    public class CBQOverrideToolPart : EditorPart
    {
        #region CBQO Properties
        /// <summary>
        /// Set in OnInit from WebPartToEdit. Every read and write in ApplyChanges and SyncChanges
        /// goes through it, so both depend on OnInit having run first.
        /// </summary>
        CBQQueryOverride contentQryWebpart = null;
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            this.Title = "CBQ Override Properties";
            // A direct cast, so opening this editor for a part of any other type throws
            // InvalidCastException.
            this.contentQryWebpart = (CBQQueryOverride)this.WebPartToEdit;
        }
        /// <summary>
        /// These control fields are assigned only in CreateChildControls and stay null until it
        /// runs.
        /// </summary>
        CheckBox chkBox;
        /// <summary>
        /// Holds the query override text. A HiddenField renders no visible input, so the panel
        /// never shows this value directly, and the Editor button beside it is the only control
        /// tied to it.
        /// </summary>
        HiddenField retQry;
        TextBox txtViewFields, txtColumnRenames, txtListsOverride, txtAddFilterFields;
        TextBox txtAddGroupSortFields, txtMainXslLink, txtItemXslLink;
        protected override void CreateChildControls()
        {
            // Clearing first stops a repeated call from adding a duplicate table beside the first.
            this.Controls.Clear();
            Table table = new Table();
            table.Width = Unit.Percentage(100);
            TableRow r = new TableRow();
            TableCell c;
            HtmlGenericControl htmlControl;

            c = new TableCell();
            Label qoLabel = new Label();
            qoLabel.ControlStyle.Font.Bold = true;
            qoLabel.Text = "Query Override";
            c.Controls.Add(qoLabel);
            r.Cells.Add(c);
            table.Rows.Add(r);

            r = new TableRow();
            c = new TableCell();
            qoLabel = new Label();
            // A plain, non-bold instruction row between the heading and the hidden field row.
            qoLabel.Text = "To Add or Edit,Click Editor";
            c.Controls.Add(qoLabel);
            r.Cells.Add(c);
            table.Rows.Add(r);

            r = new TableRow();
            c = new TableCell();
            this.retQry = new HiddenField();
            this.retQry.ID = "Query_HIDDEN";
            c.Controls.Add(this.retQry);

            string url = "/_layouts/zoombldr.aspx";
            // Builder target id: this part's ClientID, an underscore, then Query_HIDDEN. A
            // ClientID of ep1 gives ep1_Query_HIDDEN, and the button id appends
            // _QueryOverride_Builder to that.
            string hiddenControlId = this.ClientID + '_' + this.retQry.ID;
            string dialogOptions = "dialogHeight:340px;dialogWidth:430px;help:no;status:no;resizable:yes";

            // The Editor button's onclick calls the page script function MSOPGrid_doBuilder with
            // three values: the builder URL with culture= and the current UI culture name (for
            // example en-US), the encoded target id, and the dialog size string, which is inserted
            // as is. Each text box row below repeats this markup, and only the target id and the
            // caption (... instead of Editor...) differ.
            c.Controls.Add(new LiteralControl(
                "&nbsp;<input type=\"button\" value=\"Editor...\" id=\"" + hiddenControlId
                + "_QueryOverride_Builder\" title=\" Click to Use Builder \""
                + " onclick=\"javascript:" +
                string.Format(CultureInfo.InvariantCulture, "MSOPGrid_doBuilder('{0}?culture={1}', {2}, '{3}')",
                    SPHttpUtility.EcmaScriptStringLiteralEncode(url),
                    Thread.CurrentThread.CurrentUICulture,
                    SPHttpUtility.EcmaScriptStringLiteralEncode(hiddenControlId),
                    dialogOptions) + ";\"" + " />"));

            r.Cells.Add(c);
            table.Rows.Add(r);

            //Check Box
            r = new TableRow();
            c = new TableCell();
            c.ColumnSpan = 2;
            // No ID is set, so ASP.NET generates one. The code reads and writes the box only
            // through the chkBox field, never by ID.
            chkBox = new CheckBox();
            chkBox.Text = "Pick Values from QueryString";
            c.Controls.Add(chkBox);
            r.Cells.Add(c);
            table.Rows.Add(r);

            //line
            r = new TableRow();
            c = new TableCell();
            // A horizontal rule row separates the query override block from the text box rows that
            // follow.
            htmlControl = new HtmlGenericControl("hr");
            c.Controls.Add(htmlControl);
            r.Cells.Add(c);
            table.Rows.Add(r);

            r = new TableRow();
            c = new TableCell();
            qoLabel = new Label();
            qoLabel.ControlStyle.Font.Bold = true;
            qoLabel.Text = "CommonViewFields";
            c.Controls.Add(qoLabel);
            r.Cells.Add(c);
            table.Rows.Add(r);

            r = new TableRow();
            c = new TableCell();
            // Each text box gets a fixed ID, and its builder target id and button id are built
            // from that ID. Renaming an ID therefore changes the client-side ids as well.
            this.txtViewFields = new TextBox();
            this.txtViewFields.ID = "txt_viewFields";
            c.Controls.Add(this.txtViewFields);
            // url and dialogOptions are reassigned to the same values in every row. Only
            // hiddenControlId changes from row to row.
            url = "/_layouts/zoombldr.aspx";
            hiddenControlId = this.ClientID + '_' + this.txtViewFields.ID;
            dialogOptions = "dialogHeight:340px;dialogWidth:430px;help:no;status:no;resizable:yes";
            c.Controls.Add(new LiteralControl(
                "&nbsp;<input type=\"button\" value=\"...\" id=\"" + hiddenControlId
            + "_QueryOverride_Builder\" title=\" Click to Use Builder \""
            + " onclick=\"javascript:" +
            string.Format(CultureInfo.InvariantCulture, "MSOPGrid_doBuilder('{0}?culture={1}', {2}, '{3}')",
                SPHttpUtility.EcmaScriptStringLiteralEncode(url),
                Thread.CurrentThread.CurrentUICulture,
                SPHttpUtility.EcmaScriptStringLiteralEncode(hiddenControlId),
                dialogOptions) + ";\"" + " />"));
            r.Cells.Add(c);
            table.Rows.Add(r);

            r = new TableRow();
            c = new TableCell();
            qoLabel = new Label();
            qoLabel.ControlStyle.Font.Bold = true;
            qoLabel.Text = "DataColumnRenames";
            c.Controls.Add(qoLabel);
            r.Cells.Add(c);
            table.Rows.Add(r);

            r = new TableRow();
            c = new TableCell();
            this.txtColumnRenames = new TextBox();
            this.txtColumnRenames.ID = "txt_columnRenames";
            c.Controls.Add(this.txtColumnRenames);
            url = "/_layouts/zoombldr.aspx";
            // Target id becomes ClientID plus _txt_columnRenames, for example
            // ep1_txt_columnRenames.
            hiddenControlId = this.ClientID + '_' + this.txtColumnRenames.ID;
            dialogOptions = "dialogHeight:340px;dialogWidth:430px;help:no;status:no;resizable:yes";
            c.Controls.Add(new LiteralControl(
                "&nbsp;<input type=\"button\" value=\"...\" id=\"" + hiddenControlId
            + "_QueryOverride_Builder\" title=\" Click to Use Builder \""
            + " onclick=\"javascript:" +
            string.Format(CultureInfo.InvariantCulture, "MSOPGrid_doBuilder('{0}?culture={1}', {2}, '{3}')",
                SPHttpUtility.EcmaScriptStringLiteralEncode(url),
                Thread.CurrentThread.CurrentUICulture,
                SPHttpUtility.EcmaScriptStringLiteralEncode(hiddenControlId),
                dialogOptions) + ";\"" + " />"));
            r.Cells.Add(c);
            table.Rows.Add(r);

            r = new TableRow();
            c = new TableCell();
            qoLabel = new Label();
            qoLabel.ControlStyle.Font.Bold = true;
            qoLabel.Text = "ListsOverride";
            c.Controls.Add(qoLabel);
            r.Cells.Add(c);
            table.Rows.Add(r);

            r = new TableRow();
            c = new TableCell();
            this.txtListsOverride = new TextBox();
            this.txtListsOverride.ID = "txt_listsOverride";
            c.Controls.Add(this.txtListsOverride);
            url = "/_layouts/zoombldr.aspx";
            // Same pattern: with a ClientID of ep1 the target id is ep1_txt_listsOverride.
            hiddenControlId = this.ClientID + '_' + this.txtListsOverride.ID;
            dialogOptions = "dialogHeight:340px;dialogWidth:430px;help:no;status:no;resizable:yes";
            c.Controls.Add(new LiteralControl(
                "&nbsp;<input type=\"button\" value=\"...\" id=\"" + hiddenControlId
            + "_QueryOverride_Builder\" title=\" Click to Use Builder \""
            + " onclick=\"javascript:" +
            string.Format(CultureInfo.InvariantCulture, "MSOPGrid_doBuilder('{0}?culture={1}', {2}, '{3}')",
                SPHttpUtility.EcmaScriptStringLiteralEncode(url),
                Thread.CurrentThread.CurrentUICulture,
                SPHttpUtility.EcmaScriptStringLiteralEncode(hiddenControlId),
                dialogOptions) + ";\"" + " />"));
            r.Cells.Add(c);
            table.Rows.Add(r);

            r = new TableRow();
            c = new TableCell();
            qoLabel = new Label();
            qoLabel.ControlStyle.Font.Bold = true;
            qoLabel.Text = "AdditionalFilterFields";
            c.Controls.Add(qoLabel);
            r.Cells.Add(c);
            table.Rows.Add(r);

            r = new TableRow();
            c = new TableCell();
            this.txtAddFilterFields = new TextBox();
            this.txtAddFilterFields.ID = "txt_addFilterFields";
            c.Controls.Add(this.txtAddFilterFields);
            url = "/_layouts/zoombldr.aspx";
            // Target id ends in _txt_addFilterFields; builder page and dialog options are
            // unchanged.
            hiddenControlId = this.ClientID + '_' + this.txtAddFilterFields.ID;
            dialogOptions = "dialogHeight:340px;dialogWidth:430px;help:no;status:no;resizable:yes";
            c.Controls.Add(new LiteralControl(
                "&nbsp;<input type=\"button\" value=\"...\" id=\"" + hiddenControlId
            + "_QueryOverride_Builder\" title=\" Click to Use Builder \""
            + " onclick=\"javascript:" +
            string.Format(CultureInfo.InvariantCulture, "MSOPGrid_doBuilder('{0}?culture={1}', {2}, '{3}')",
                SPHttpUtility.EcmaScriptStringLiteralEncode(url),
                Thread.CurrentThread.CurrentUICulture,
                SPHttpUtility.EcmaScriptStringLiteralEncode(hiddenControlId),
                dialogOptions) + ";\"" + " />"));
            r.Cells.Add(c);
            table.Rows.Add(r);

            r = new TableRow();
            c = new TableCell();
            qoLabel = new Label();
            qoLabel.ControlStyle.Font.Bold = true;
            qoLabel.Text = "AdditionalGroupAndSortFields";
            c.Controls.Add(qoLabel);
            r.Cells.Add(c);
            table.Rows.Add(r);

            r = new TableRow();
            c = new TableCell();
            this.txtAddGroupSortFields = new TextBox();
            this.txtAddGroupSortFields.ID = "txt_addGroupSortFields";
            c.Controls.Add(this.txtAddGroupSortFields);
            url = "/_layouts/zoombldr.aspx";
            // Target id ends in _txt_addGroupSortFields, following the same rule as the rows
            // above.
            hiddenControlId = this.ClientID + '_' + this.txtAddGroupSortFields.ID;
            dialogOptions = "dialogHeight:340px;dialogWidth:430px;help:no;status:no;resizable:yes";
            c.Controls.Add(new LiteralControl(
                "&nbsp;<input type=\"button\" value=\"...\" id=\"" + hiddenControlId
            + "_QueryOverride_Builder\" title=\" Click to Use Builder \""
            + " onclick=\"javascript:" +
            string.Format(CultureInfo.InvariantCulture, "MSOPGrid_doBuilder('{0}?culture={1}', {2}, '{3}')",
                SPHttpUtility.EcmaScriptStringLiteralEncode(url),
                Thread.CurrentThread.CurrentUICulture,
                SPHttpUtility.EcmaScriptStringLiteralEncode(hiddenControlId),
                dialogOptions) + ";\"" + " />"));
            r.Cells.Add(c);
            table.Rows.Add(r);

            r = new TableRow();
            c = new TableCell();
            qoLabel = new Label();
            qoLabel.ControlStyle.Font.Bold = true;
            qoLabel.Text = "Content Query Main Xsl";
            c.Controls.Add(qoLabel);
            r.Cells.Add(c);
            table.Rows.Add(r);

            r = new TableRow();
            c = new TableCell();
            this.txtMainXslLink = new TextBox();
            this.txtMainXslLink.ID = "txt_mainXslLink";
            c.Controls.Add(this.txtMainXslLink);
            url = "/_layouts/zoombldr.aspx";
            // The main XSL link is entered as plain text with its own builder button, like the
            // field lists above.
            hiddenControlId = this.ClientID + '_' + this.txtMainXslLink.ID;
            dialogOptions = "dialogHeight:340px;dialogWidth:430px;help:no;status:no;resizable:yes";
            c.Controls.Add(new LiteralControl(
                "&nbsp;<input type=\"button\" value=\"...\" id=\"" + hiddenControlId
            + "_QueryOverride_Builder\" title=\" Click to Use Builder \""
            + " onclick=\"javascript:" +
            string.Format(CultureInfo.InvariantCulture, "MSOPGrid_doBuilder('{0}?culture={1}', {2}, '{3}')",
                SPHttpUtility.EcmaScriptStringLiteralEncode(url),
                Thread.CurrentThread.CurrentUICulture,
                SPHttpUtility.EcmaScriptStringLiteralEncode(hiddenControlId),
                dialogOptions) + ";\"" + " />"));
            r.Cells.Add(c);
            table.Rows.Add(r);

            r = new TableRow();
            c = new TableCell();
            qoLabel = new Label();
            qoLabel.ControlStyle.Font.Bold = true;
            qoLabel.Text = "Item Style Xsl";
            c.Controls.Add(qoLabel);
            r.Cells.Add(c);
            table.Rows.Add(r);

            r = new TableRow();
            c = new TableCell();
            this.txtItemXslLink = new TextBox();
            this.txtItemXslLink.ID = "txt_itemXslLink";
            c.Controls.Add(this.txtItemXslLink);
            url = "/_layouts/zoombldr.aspx";
            // The last builder row; its target id ends in _txt_itemXslLink.
            hiddenControlId = this.ClientID + '_' + this.txtItemXslLink.ID;
            dialogOptions = "dialogHeight:340px;dialogWidth:430px;help:no;status:no;resizable:yes";
            c.Controls.Add(new LiteralControl(
                "&nbsp;<input type=\"button\" value=\"...\" id=\"" + hiddenControlId
            + "_QueryOverride_Builder\" title=\" Click to Use Builder \""
            + " onclick=\"javascript:" +
            string.Format(CultureInfo.InvariantCulture, "MSOPGrid_doBuilder('{0}?culture={1}', {2}, '{3}')",
                SPHttpUtility.EcmaScriptStringLiteralEncode(url),
                Thread.CurrentThread.CurrentUICulture,
                SPHttpUtility.EcmaScriptStringLiteralEncode(hiddenControlId),
                dialogOptions) + ";\"" + " />"));
            r.Cells.Add(c);
            table.Rows.Add(r);

            // The table is the only child added, so every control reached through the fields lives
            // inside it.
            this.Controls.Add(table);
        }

        /// <summary>
        /// Copies every control into the part unconditionally, empty strings included, so an
        /// emptied box stores an empty value. No text is validated, and the method returns true.
        /// </summary>
        public override bool ApplyChanges()
        {
            // Without this call, running before CreateChildControls would leave retQry and the
            // text boxes null and throw NullReferenceException.
            this.EnsureChildControls();
            // The hidden field's Value is the value posted back for the hidden input, so it
            // includes any client-side change made before the postback.
            this.contentQryWebpart.QueryOverride = this.retQry.Value;
            // Stored as a bool, unlike the paging switch in the other editor, which is kept as the
            // string True or False.
            this.contentQryWebpart.useQueryString = chkBox.Checked;
            this.contentQryWebpart.CommonViewFields = this.txtViewFields.Text;
            this.contentQryWebpart.DataColumnRenames = this.txtColumnRenames.Text;
            this.contentQryWebpart.ListsOverride = this.txtListsOverride.Text;
            this.contentQryWebpart.AdditionalFilterFields = this.txtAddFilterFields.Text;
            this.contentQryWebpart.AdditionalGroupAndSortFields = this.txtAddGroupSortFields.Text;
            this.contentQryWebpart.MainXslLink = this.txtMainXslLink.Text;
            this.contentQryWebpart.ItemXslLink = this.txtItemXslLink.Text;
            return true;
        }
        /// <summary>
        /// Each string is copied only when it is non-empty. For an empty or null stored value the
        /// control keeps whatever it already holds, for example text from the posted form.
        /// </summary>
        public override void SyncChanges()
        {
            // Needed for the same reason as in ApplyChanges: the control fields are null until
            // CreateChildControls has run.
            this.EnsureChildControls();
            if (!string.IsNullOrEmpty(this.contentQryWebpart.QueryOverride))
            {
                // A stored query override of any non-empty text replaces the hidden field's value.
                // An empty one leaves it unchanged.
                this.retQry.Value = this.contentQryWebpart.QueryOverride;
            }
            if (!string.IsNullOrEmpty(this.contentQryWebpart.CommonViewFields))
            {
                this.txtViewFields.Text = this.contentQryWebpart.CommonViewFields;
            }
            if (!string.IsNullOrEmpty(this.contentQryWebpart.DataColumnRenames))
            {
                this.txtColumnRenames.Text = this.contentQryWebpart.DataColumnRenames;
            }
            if (!string.IsNullOrEmpty(this.contentQryWebpart.ListsOverride))
            {
                this.txtListsOverride.Text = this.contentQryWebpart.ListsOverride;
            }
            if (!string.IsNullOrEmpty(this.contentQryWebpart.AdditionalFilterFields))
            {
                this.txtAddFilterFields.Text = this.contentQryWebpart.AdditionalFilterFields;
            }
            if (!string.IsNullOrEmpty(this.contentQryWebpart.AdditionalGroupAndSortFields))
            {
                this.txtAddGroupSortFields.Text = this.contentQryWebpart.AdditionalGroupAndSortFields;
            }
            if (!string.IsNullOrEmpty(this.contentQryWebpart.MainXslLink))
            {
                this.txtMainXslLink.Text = this.contentQryWebpart.MainXslLink;
            }
            if (!string.IsNullOrEmpty(this.contentQryWebpart.ItemXslLink))
            {
                this.txtItemXslLink.Text = this.contentQryWebpart.ItemXslLink;
            }
            // The bool is copied without any check, so the check box always matches
            // useQueryString, while the text fields may keep their old contents.
            this.chkBox.Checked = this.contentQryWebpart.useQueryString;

        }
        #endregion        
    }
}
