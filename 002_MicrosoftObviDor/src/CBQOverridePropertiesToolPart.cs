/*
 * Edits three settings of a CBQQueryOverride web part: a qualifier string, a paging switch and a
 * page size. OnInit keeps the part being edited in contentQryWebpart. CreateChildControls builds a
 * one-column table of bold labels, two text boxes, a check box and client-side builder buttons.
 * The Web Parts framework calls SyncChanges to copy the part's stored strings into the controls
 * and ApplyChanges to copy them back, and both call EnsureChildControls first so the control
 * fields exist in either call order.
 */
using System;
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
    public class CBQOverridePropertiesToolPart : EditorPart
    {
        #region CBQO Properties
        /// <summary>
        /// Set once in OnInit and read by both copy methods, so those depend on OnInit having run.
        /// </summary>
        CBQQueryOverride contentQryWebpart = null;
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            this.Title = "CBQ Override Web Part Properties";
            // A direct cast, so a part of any other type throws InvalidCastException here rather
            // than leaving the field null.
            this.contentQryWebpart = (CBQQueryOverride)this.WebPartToEdit;
        }

        TextBox txtCBQOQualifier;
        CheckBox chkEnablePaging;
        TextBox txtPageSize;
        protected override void CreateChildControls()
        {
            // Clearing first stops a repeated call from adding a second table beside the first.
            this.Controls.Clear();
            Table table = new Table();
            table.Width = Unit.Percentage(100);
            TableRow r = new TableRow();
            TableCell c;
            c = new TableCell();
            Label qoLabel = new Label();
            qoLabel.ControlStyle.Font.Bold = true;
            qoLabel.Text = "CBQO Qualifier";
            c.Controls.Add(qoLabel);
            r.Cells.Add(c);
            table.Rows.Add(r);

            r = new TableRow();
            c = new TableCell();
            this.txtCBQOQualifier = new TextBox();
            this.txtCBQOQualifier.ID = "txt_queryString";
            c.Controls.Add(this.txtCBQOQualifier);
            string url = "/_layouts/zoombldr.aspx";
            // Builder target id: this part's ClientID, an underscore, then the text box ID. A
            // ClientID of ep1 gives ep1_txt_queryString, and the button's own id appends
            // _QueryOverride_Builder to that.
            string hiddenControlId = this.ClientID + '_' + this.txtCBQOQualifier.ID;
            string dialogOptions = "dialogHeight:340px;dialogWidth:430px;help:no;status:no;resizable:yes";

            // The button's onclick calls the page script function MSOPGrid_doBuilder with three
            // values: the builder URL with the current UI culture name added as culture= (for
            // example culture=en-US), the target id, and the dialog size string. Only the URL and
            // the id are run through EcmaScriptStringLiteralEncode.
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
            //Paging
            r = new TableRow();
            c = new TableCell();
            qoLabel = new Label();
            qoLabel.ControlStyle.Font.Bold = true;
            qoLabel.Text = "Pagination";
            c.Controls.Add(qoLabel);
            r.Cells.Add(c);
            table.Rows.Add(r);

            r = new TableRow();
            c = new TableCell();
            this.chkEnablePaging = new CheckBox();
            this.chkEnablePaging.ID = "chk_EnablePaging";
            this.chkEnablePaging.Text = "Enable Paging";
            c.Controls.Add(this.chkEnablePaging);
            // The click handler passes the check box's server ID and this part's ClientID to the
            // page script function EnablePaging, each as a quoted string.
            this.chkEnablePaging.Attributes.Add("onclick", "EnablePaging('" + this.chkEnablePaging.ID + "','" + this.ClientID + "')");
            r.Cells.Add(c);
            table.Rows.Add(r);

            r = new TableRow();
            c = new TableCell();
            qoLabel = new Label();
            qoLabel.ControlStyle.Font.Bold = true;
            qoLabel.Text = "Page Size";
            c.Controls.Add(qoLabel);
            r.Cells.Add(c);
            table.Rows.Add(r);

            r = new TableRow();
            c = new TableCell();
            this.txtPageSize = new TextBox();
            this.txtPageSize.ID = "txt_pageSize";
            c.Controls.Add(this.txtPageSize);
            // Same builder page and dialog options as the qualifier row. Only the target id
            // changes, so it now ends in txt_pageSize.
            url = "/_layouts/zoombldr.aspx";
            hiddenControlId = this.ClientID + '_' + this.txtPageSize.ID;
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

            this.Controls.Add(table);
        }

        /// <summary>
        /// Writes all three values back as strings with no validation, so a page size of abc is
        /// stored as typed, and the method returns true.
        /// </summary>
        public override bool ApplyChanges()
        {
            this.EnsureChildControls();
            this.contentQryWebpart.CBQOQualifier = this.txtCBQOQualifier.Text;
            this.contentQryWebpart.customPageSize = this.txtPageSize.Text;
            // Boolean.ToString gives True or False, which Convert.ToBoolean in SyncChanges reads
            // back.
            this.contentQryWebpart.enablePaging = this.chkEnablePaging.Checked.ToString();
            return true;
        }
        /// <summary>
        /// A null or empty stored value leaves that control unchanged, so it keeps whatever it
        /// already held.
        /// </summary>
        public override void SyncChanges()
        {
            this.EnsureChildControls();
            if (!string.IsNullOrEmpty(this.contentQryWebpart.CBQOQualifier))
            {
                this.txtCBQOQualifier.Text = this.contentQryWebpart.CBQOQualifier;
            }
            if (!string.IsNullOrEmpty(this.contentQryWebpart.customPageSize))
            {
                this.txtPageSize.Text = this.contentQryWebpart.customPageSize;
            }
            if (!string.IsNullOrEmpty(this.contentQryWebpart.enablePaging))
            {
                // Any non-empty value that is not a boolean string, such as yes, makes
                // Convert.ToBoolean throw FormatException.
                this.chkEnablePaging.Checked = Convert.ToBoolean(this.contentQryWebpart.enablePaging);
            }
        }
        #endregion
    }
}
