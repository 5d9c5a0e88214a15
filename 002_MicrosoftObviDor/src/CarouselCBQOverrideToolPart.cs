/*
 * Edits the settings of a SharePoint carousel web part from the tool pane. OnInit picks up the web
 * part being edited; CreateChildControls builds a one-column table of labelled inputs and then
 * loads the web part's current values into them; ApplyChanges reads the inputs back and writes
 * them to the web part. The query override and three text settings get a button that opens the
 * zoom builder dialog, which writes its result into the matching input on the client. Numbers
 * travel as invariant-culture text, and the two drop-downs store enum names that map to the
 * integer codes the web part keeps.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;

namespace Microsoft.ObviDor
{
    /// <summary>
    /// Tool part shown in the web part's edit pane; every field below is created in
    /// CreateChildControls and read again in ApplyChanges.
    /// </summary>
    public class CarouselCBQOverrideToolPart : ToolPart
    {
        /// <summary>
        /// Web part being edited, taken from the tool pane with an 'as' cast in OnInit;
        /// CreateChildControls and ApplyChanges use it without a null check, so the selected web
        /// part must be a CarouselCBQQueryOverride.
        /// </summary>
        CarouselCBQQueryOverride contentQryWebpart;
        private CheckBox chkBox;
        /// <summary>
        /// Holds the query override text; it has no visible box, so its value is set only by the
        /// builder dialog on the client or by CreateChildControls on the server.
        /// </summary>
        private HiddenField retQry;
        private TextBox txtViewFields;
        private TextBox txtMainXslLink;
        private TextBox txtItemXslLink;
        private TextBox txtNumSize;
        private TextBox txtScrollSize;
        private TextBox txtScrollSpeed;
        private DropDownList listEasing;
        private DropDownList listScrollType;
        private TextBox txtAutoScrollTimer;
        private TextBox txtCarouselWidth;
        private TextBox txtCarouselHeight;
        private TextBox txtCarouselItemLeftPad;
        private TextBox txtCarouselItemRightPad;
        private CheckBox chkBoxRandomAutoStart;

        /// <summary>
        /// Drop-down choices for the easing setting; numbering starts at 1, so the web part's
        /// stored integer runs from 1 (RegularEaseIn) to 7 (CustomEaseIn), e.g. StrongEaseIn is 4.
        /// </summary>
        public enum EasingFunctions
        {
            RegularEaseIn = 1,
            RegularEaseOut,
            RegularEaseInOut,
            StrongEaseIn,
            StrongEaseOut,
            StrongEaseInOut,
            CustomEaseIn,
        }

        /// <summary>
        /// Drop-down choices for the scrolling mode, stored by the web part as 1 (Auto), 2 (Linear)
        /// or 3 (Circular).
        /// </summary>
        public enum ScrollType
        {
            Auto = 1,
            Linear,
            Circular,
        }

        /// <summary>
        /// Runs before CreateChildControls, so the web part reference is already set when the
        /// controls are filled.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            this.Title = "Custom Properties";

            contentQryWebpart = this.ParentToolPane.SelectedWebPart as CarouselCBQQueryOverride;
        }

        /// <summary>
        /// Each section adds a bold label row and then an input row to one table; the table goes
        /// into Controls before any values are loaded, and the web part's current settings are
        /// copied in at the end.
        /// </summary>
        protected override void CreateChildControls()
        {

            Table tblWrapper = new Table();
            tblWrapper.Width = Unit.Percentage(100);

            TableRow tr;
            TableCell cell;


            // QUERY OVERRIDE EDITOR
            tr = new TableRow();
            cell = new TableCell();
            Label lbl = new Label();
            lbl.ControlStyle.Font.Bold = true;
            lbl.Text = "Query Override";
            cell.Controls.Add(lbl);
            tr.Cells.Add(cell);
            tblWrapper.Rows.Add(tr);

            tr = new TableRow();
            cell = new TableCell();
            lbl = new Label();
            lbl.Text = "To Add or Edit,Click Editor";
            cell.Controls.Add(lbl);
            tr.Cells.Add(cell);
            tblWrapper.Rows.Add(tr);

            tr = new TableRow();
            cell = new TableCell();
            retQry = new HiddenField();
            retQry.ID = "Query_HIDDEN";
            cell.Controls.Add(retQry);

            // Builder target: dest is the tool part's ClientID joined by '_' to the hidden field's
            // ID, the form in which ASP.NET renders a child's client id inside a naming container,
            // so the dialog can locate the field to write its result into.
            string bldrUrl = "/_layouts/zoombldr.aspx";
            string dest = this.ClientID + '_' + retQry.ID;
            string dim = "dialogHeight:340px;dialogWidth:430px;help:no;status:no;resizable:yes";
            // Raw HTML button whose onclick calls the page's MSOPGrid_doBuilder with the builder
            // URL plus the current UI culture name (for example
            // "/_layouts/zoombldr.aspx?culture=en-US"), the target id and the dialog size; the URL
            // and id go through EcmaScriptStringLiteralEncode because they are embedded in script.
            cell.Controls.Add(new LiteralControl(
                "&nbsp;<input type=\"button\" value=\"Editor...\" id=\""
                + dest
                + "_QueryOverride_Builder\" title=\" Click to Use Builder \" onclick=\"javascript:"
                + string.Format(CultureInfo.InvariantCulture,
                    "MSOPGrid_doBuilder('{0}?culture={1}', {2}, '{3}')",
                    SPHttpUtility.EcmaScriptStringLiteralEncode(bldrUrl),
                    Thread.CurrentThread.CurrentUICulture,
                    SPHttpUtility.EcmaScriptStringLiteralEncode(dest),
                    dim)
                + ";\" />"));
            tr.Cells.Add(cell);
            tblWrapper.Rows.Add(tr);


            tr = new TableRow();
            cell = new TableCell();
            cell.ColumnSpan = 2;
            // Read in ApplyChanges as the web part's UseQueryString flag.
            chkBox = new CheckBox();
            chkBox.Text = "Pick Values from QueryString";
            cell.Controls.Add(chkBox);
            tr.Cells.Add(cell);
            tblWrapper.Rows.Add(tr);


            tr = new TableRow();
            cell = new TableCell();
            cell.Controls.Add(new HtmlGenericControl("hr"));
            tr.Cells.Add(cell);
            tblWrapper.Rows.Add(tr);


            // VIEW FIELDS EDITOR
            tr = new TableRow();
            cell = new TableCell();
            lbl = new Label();
            lbl.ControlStyle.Font.Bold = true;
            lbl.Text = "CommonViewFields";
            cell.Controls.Add(lbl);
            tr.Cells.Add(cell);
            tblWrapper.Rows.Add(tr);

            tr = new TableRow();
            cell = new TableCell();
            txtViewFields = new TextBox();
            txtViewFields.ID = "txt_viewFields";
            cell.Controls.Add(txtViewFields);

            // Same builder pattern aimed at the view-fields text box; the button id is derived
            // from the target id, so each builder button gets a distinct id.
            bldrUrl = "/_layouts/zoombldr.aspx";
            dest = this.ClientID + '_' + txtViewFields.ID;
            dim = "dialogHeight:340px;dialogWidth:430px;help:no;status:no;resizable:yes";
            cell.Controls.Add(new LiteralControl(
                "&nbsp;<input type=\"button\" value=\"...\" id=\""
                + dest
                + "_QueryOverride_Builder\" title=\" Click to Use Builder \" onclick=\"javascript:"
                + string.Format(CultureInfo.InvariantCulture,
                    "MSOPGrid_doBuilder('{0}?culture={1}', {2}, '{3}')",
                    SPHttpUtility.EcmaScriptStringLiteralEncode(bldrUrl),
                    Thread.CurrentThread.CurrentUICulture,
                    SPHttpUtility.EcmaScriptStringLiteralEncode(dest),
                    dim)
                + ";\" />"));
            tr.Cells.Add(cell);
            tblWrapper.Rows.Add(tr);


            // MAIN XSL EDITOR
            tr = new TableRow();
            cell = new TableCell();
            lbl = new Label();
            lbl.ControlStyle.Font.Bold = true;
            lbl.Text = "Content Query Main Xsl";
            cell.Controls.Add(lbl);
            tr.Cells.Add(cell);
            tblWrapper.Rows.Add(tr);

            tr = new TableRow();
            cell = new TableCell();
            txtMainXslLink = new TextBox();
            txtMainXslLink.ID = "txt_mainXslLink";
            cell.Controls.Add(txtMainXslLink);

            bldrUrl = "/_layouts/zoombldr.aspx";
            dest = this.ClientID + '_' + txtMainXslLink.ID;
            dim = "dialogHeight:340px;dialogWidth:430px;help:no;status:no;resizable:yes";
            cell.Controls.Add(new LiteralControl(
                "&nbsp;<input type=\"button\" value=\"...\" id=\""
                + dest
                + "_QueryOverride_Builder\" title=\" Click to Use Builder \" onclick=\"javascript:"
                + string.Format(CultureInfo.InvariantCulture,
                    "MSOPGrid_doBuilder('{0}?culture={1}', {2}, '{3}')",
                    SPHttpUtility.EcmaScriptStringLiteralEncode(bldrUrl),
                    Thread.CurrentThread.CurrentUICulture,
                    SPHttpUtility.EcmaScriptStringLiteralEncode(dest),
                    dim)
                + ";\" />"));
            tr.Cells.Add(cell);
            tblWrapper.Rows.Add(tr);


            // ITEM STYLE XSL EDITOR
            tr = new TableRow();
            cell = new TableCell();
            lbl = new Label();
            lbl.ControlStyle.Font.Bold = true;
            lbl.Text = "Item Style Xsl";
            cell.Controls.Add(lbl);
            tr.Cells.Add(cell);
            tblWrapper.Rows.Add(tr);

            tr = new TableRow();
            cell = new TableCell();
            txtItemXslLink = new TextBox();
            txtItemXslLink.ID = "txt_itemXslLink";
            cell.Controls.Add(txtItemXslLink);

            bldrUrl = "/_layouts/zoombldr.aspx";
            dest = this.ClientID + '_' + txtItemXslLink.ID;
            dim = "dialogHeight:340px;dialogWidth:430px;help:no;status:no;resizable:yes";
            cell.Controls.Add(new LiteralControl(
                "&nbsp;<input type=\"button\" value=\"...\" id=\""
                + dest
                + "_QueryOverride_Builder\" title=\" Click to Use Builder \" onclick=\"javascript:"
                + string.Format(CultureInfo.InvariantCulture,
                    "MSOPGrid_doBuilder('{0}?culture={1}', {2}, '{3}')",
                    SPHttpUtility.EcmaScriptStringLiteralEncode(bldrUrl),
                    Thread.CurrentThread.CurrentUICulture,
                    SPHttpUtility.EcmaScriptStringLiteralEncode(dest),
                    dim)
                + ";\" />"));
            tr.Cells.Add(cell);
            tblWrapper.Rows.Add(tr);

            tr = new TableRow();
            cell = new TableCell();
            cell.Controls.Add(new HtmlGenericControl("hr"));
            tr.Cells.Add(cell);
            tblWrapper.Rows.Add(tr);


            // NUMBER OF ITEMS FIELD
            tr = new TableRow();
            cell = new TableCell();
            lbl = new Label();
            lbl.ControlStyle.Font.Bold = true;
            lbl.Text = "Number of items to display";
            cell.Controls.Add(lbl);
            tr.Cells.Add(cell);
            tblWrapper.Rows.Add(tr);

            tr = new TableRow();
            cell = new TableCell();
            txtNumSize = new TextBox();
            txtNumSize.ID = "txt_numSize";
            cell.Controls.Add(txtNumSize);
            tr.Cells.Add(cell);
            tblWrapper.Rows.Add(tr);


            // SCROLL SPEED FIELD
            tr = new TableRow();
            cell = new TableCell();
            lbl = new Label();
            lbl.ControlStyle.Font.Bold = true;
            lbl.Text = "Scroll Speed";
            cell.Controls.Add(lbl);
            tr.Cells.Add(cell);
            tblWrapper.Rows.Add(tr);

            tr = new TableRow();
            cell = new TableCell();
            txtScrollSpeed = new TextBox();
            txtScrollSpeed.ID = "txt_scrollSpeed";
            cell.Controls.Add(txtScrollSpeed);
            tr.Cells.Add(cell);
            tblWrapper.Rows.Add(tr);


            // EASING FUNCTION FIELD
            tr = new TableRow();
            cell = new TableCell();
            lbl = new Label();
            lbl.ControlStyle.Font.Bold = true;
            lbl.Text = "Select Easing Function";
            cell.Controls.Add(lbl);
            tr.Cells.Add(cell);
            tblWrapper.Rows.Add(tr);

            tr = new TableRow();
            cell = new TableCell();
            listEasing = new DropDownList();
            listEasing.ID = "list_Easing";
            // Binding a string array makes each item's text and value the enum name, e.g.
            // "RegularEaseOut", which is what the load and save steps compare and parse.
            listEasing.DataSource = Enum.GetNames(typeof(EasingFunctions));
            listEasing.DataBind();
            cell.Controls.Add(listEasing);
            tr.Cells.Add(cell);
            tblWrapper.Rows.Add(tr);

            // SCROLLING TYPE FIELD
            tr = new TableRow();
            cell = new TableCell();
            lbl = new Label();
            lbl.ControlStyle.Font.Bold = true;
            lbl.Text = "Select Scrolling Type";
            cell.Controls.Add(lbl);
            tr.Cells.Add(cell);
            tblWrapper.Rows.Add(tr);

            tr = new TableRow();
            cell = new TableCell();
            listScrollType = new DropDownList();
            listScrollType.ID = "list_ScrollType";
            // Same name-based binding as the easing list, giving the items "Auto", "Linear" and
            // "Circular".
            listScrollType.DataSource = Enum.GetNames(typeof(ScrollType));
            listScrollType.DataBind();
            cell.Controls.Add(listScrollType);
            tr.Cells.Add(cell);
            tblWrapper.Rows.Add(tr);


            // AUTO SCROLL TIMER FIELD
            tr = new TableRow();
            cell = new TableCell();
            lbl = new Label();
            lbl.ControlStyle.Font.Bold = true;
            lbl.Text = "Auto Scroll Timer(in milliseconds)";
            cell.Controls.Add(lbl);
            tr.Cells.Add(cell);
            tblWrapper.Rows.Add(tr);

            tr = new TableRow();
            cell = new TableCell();
            txtAutoScrollTimer = new TextBox();
            txtAutoScrollTimer.ID = "txt_autoScrollTimer";
            cell.Controls.Add(txtAutoScrollTimer);
            tr.Cells.Add(cell);
            tblWrapper.Rows.Add(tr);


            // AUTO START FROM RANDOM FRAME CHECKBOX
            tr = new TableRow();
            cell = new TableCell();
            cell.ColumnSpan = 2;
            chkBoxRandomAutoStart = new CheckBox();
            chkBoxRandomAutoStart.Text = "Auto Start at Random Frame";
            // The web part's RandomAutoStart value replaces this default at the end of the method.
            chkBoxRandomAutoStart.Checked = true;
            cell.Controls.Add(chkBoxRandomAutoStart);
            tr.Cells.Add(cell);
            tblWrapper.Rows.Add(tr);

            tr = new TableRow();
            cell = new TableCell();
            cell.Controls.Add(new HtmlGenericControl("hr"));
            tr.Cells.Add(cell);
            tblWrapper.Rows.Add(tr);


            // CAROUSEL HEIGHT FIELD
            tr = new TableRow();
            cell = new TableCell();
            lbl = new Label();
            lbl.ControlStyle.Font.Bold = true;
            lbl.Text = "Carousel Height";
            cell.Controls.Add(lbl);
            tr.Cells.Add(cell);
            tblWrapper.Rows.Add(tr);

            tr = new TableRow();
            cell = new TableCell();
            txtCarouselHeight = new TextBox();
            txtCarouselHeight.ID = "txt_carouselHeight";
            // MaxLength is rendered as a browser-side limit of three characters, so typed heights
            // run up to 999; the server does not check the length again.
            txtCarouselHeight.MaxLength = 3;
            cell.Controls.Add(txtCarouselHeight);
            tr.Cells.Add(cell);
            tblWrapper.Rows.Add(tr);


            // CAROUSEL WIDTH FIELD
            tr = new TableRow();
            cell = new TableCell();
            lbl = new Label();
            lbl.ControlStyle.Font.Bold = true;
            lbl.Text = "Carousel Width";
            cell.Controls.Add(lbl);
            tr.Cells.Add(cell);
            tblWrapper.Rows.Add(tr);

            tr = new TableRow();
            cell = new TableCell();
            txtCarouselWidth = new TextBox();
            txtCarouselWidth.ID = "txt_carouselWidth";
            txtCarouselWidth.MaxLength = 3;
            cell.Controls.Add(txtCarouselWidth);
            tr.Cells.Add(cell);
            tblWrapper.Rows.Add(tr);


            // CAROUSEL ITEM LEFT PADDING FIELD
            tr = new TableRow();
            cell = new TableCell();
            lbl = new Label();
            lbl.ControlStyle.Font.Bold = true;
            lbl.Text = "Carousel Item Left Padding";
            cell.Controls.Add(lbl);
            tr.Cells.Add(cell);
            tblWrapper.Rows.Add(tr);

            tr = new TableRow();
            cell = new TableCell();
            txtCarouselItemLeftPad = new TextBox();
            txtCarouselItemLeftPad.ID = "txt_carouselItemLeftPad";
            // The padding boxes allow two characters, so typed values run up to 99 or down to -9.
            txtCarouselItemLeftPad.MaxLength = 2;
            cell.Controls.Add(txtCarouselItemLeftPad);
            tr.Cells.Add(cell);
            tblWrapper.Rows.Add(tr);


            // CAROUSEL ITEM RIGHT PADDING FIELD
            tr = new TableRow();
            cell = new TableCell();
            lbl = new Label();
            lbl.ControlStyle.Font.Bold = true;
            lbl.Text = "Carousel Item Right Padding";
            cell.Controls.Add(lbl);
            tr.Cells.Add(cell);
            tblWrapper.Rows.Add(tr);

            tr = new TableRow();
            cell = new TableCell();
            txtCarouselItemRightPad = new TextBox();
            txtCarouselItemRightPad.ID = "txt_carouselItemRightPad";
            txtCarouselItemRightPad.MaxLength = 2;
            cell.Controls.Add(txtCarouselItemRightPad);
            tr.Cells.Add(cell);
            tblWrapper.Rows.Add(tr);

            Controls.Add(tblWrapper);

            // The four text overrides are copied only when non-empty, so an empty setting leaves
            // the control at whatever value it already has; the numeric settings below are always
            // copied.
            if (!String.IsNullOrEmpty(contentQryWebpart.CustomQueryOverride))
            {
                retQry.Value = contentQryWebpart.CustomQueryOverride;
            }

            if (!String.IsNullOrEmpty(contentQryWebpart.CustomViewFieldsOverride))
            {
                txtViewFields.Text = contentQryWebpart.CustomViewFieldsOverride;
            }

            if(!String.IsNullOrEmpty(contentQryWebpart.MainXslLinkOverride))
            {
                txtMainXslLink.Text = contentQryWebpart.MainXslLinkOverride;
            }

            if (!String.IsNullOrEmpty(contentQryWebpart.ItemXslLinkOverride))
            {
                txtItemXslLink.Text = contentQryWebpart.ItemXslLinkOverride;
            }

            // Written with the invariant culture so the text parses back the same way in
            // ApplyChanges regardless of the user's culture.
            txtNumSize.Text = contentQryWebpart.NumSize.ToString(CultureInfo.InvariantCulture);
            txtScrollSpeed.Text = contentQryWebpart.ScrollSpeed.ToString(CultureInfo.InvariantCulture);
            // Casting the stored integer to the enum and calling ToString yields the item name,
            // e.g. 4 gives "StrongEaseIn"; a stored value outside 1 to 7 gives just its digits,
            // which match no item, and DropDownList rejects a SelectedValue it cannot find.
            listEasing.SelectedValue = ((EasingFunctions)contentQryWebpart.Easing).ToString();
            // Same conversion for the scrolling mode, e.g. 3 gives "Circular".
            listScrollType.SelectedValue = ((ScrollType)contentQryWebpart.ScrollType).ToString();
            txtAutoScrollTimer.Text = contentQryWebpart.AutoScrollTimer.ToString(CultureInfo.InvariantCulture);
            txtCarouselHeight.Text = contentQryWebpart.CarouselHeight.ToString(CultureInfo.InvariantCulture);
            txtCarouselWidth.Text = contentQryWebpart.CarouselWidth.ToString(CultureInfo.InvariantCulture);
            txtCarouselItemLeftPad.Text = contentQryWebpart.CarouselItemLeftPad.ToString(CultureInfo.InvariantCulture);
            txtCarouselItemRightPad.Text = contentQryWebpart.CarouselItemRightPad.ToString(CultureInfo.InvariantCulture);
            chkBox.Checked = contentQryWebpart.UseQueryString;
            chkBoxRandomAutoStart.Checked = contentQryWebpart.RandomAutoStart;
        }

        /// <summary>
        /// Copies every control back to the web part in one pass. The string settings are assigned
        /// as typed, even when empty. Each numeric box is trimmed and parsed with Convert.ToInt32,
        /// so an empty or non-numeric entry throws FormatException and a value beyond the Int32
        /// range throws OverflowException; the properties assigned before the failing line keep
        /// their new values.
        /// </summary>
        public override void ApplyChanges()
        {
            base.ApplyChanges();
           
            // The hidden field's value, either the one loaded in CreateChildControls or the one
            // the builder dialog wrote on the client; an empty value is stored as an empty
            // override.
            contentQryWebpart.CustomQueryOverride = retQry.Value;
            contentQryWebpart.UseQueryString = chkBox.Checked;
            contentQryWebpart.CustomViewFieldsOverride = txtViewFields.Text;
            contentQryWebpart.MainXslLinkOverride = txtMainXslLink.Text;
            contentQryWebpart.ItemXslLinkOverride = txtItemXslLink.Text;
            // Trim lets entries with surrounding spaces such as " 5 " parse as 5.
            contentQryWebpart.NumSize = Convert.ToInt32(txtNumSize.Text.Trim(), CultureInfo.InvariantCulture);
            contentQryWebpart.ScrollSpeed = Convert.ToInt32(txtScrollSpeed.Text.Trim(), CultureInfo.InvariantCulture);
            // Enum.Parse turns the selected name back into the enum, and Convert.ToInt32 yields
            // its number, e.g. "CustomEaseIn" becomes 7, matching the integer that
            // CreateChildControls cast from.
            contentQryWebpart.Easing = Convert.ToInt32(Enum.Parse(typeof(EasingFunctions), listEasing.SelectedValue), CultureInfo.InvariantCulture);
            // Same name-to-number step for the scrolling mode, e.g. "Linear" becomes 2.
            contentQryWebpart.ScrollType = Convert.ToInt32(Enum.Parse(typeof(ScrollType), listScrollType.SelectedValue), CultureInfo.InvariantCulture);
            contentQryWebpart.AutoScrollTimer = Convert.ToInt32(txtAutoScrollTimer.Text.Trim(), CultureInfo.InvariantCulture);
            // Width and height are parsed the same way as the other numbers; the MaxLength limits
            // set in CreateChildControls are the only bound on their size, and they are enforced
            // only in the browser.
            contentQryWebpart.CarouselWidth = Convert.ToInt32(txtCarouselWidth.Text.Trim(), CultureInfo.InvariantCulture);
            contentQryWebpart.CarouselHeight = Convert.ToInt32(txtCarouselHeight.Text.Trim(), CultureInfo.InvariantCulture);
            contentQryWebpart.CarouselItemLeftPad = Convert.ToInt32(txtCarouselItemLeftPad.Text.Trim(), CultureInfo.InvariantCulture);
            contentQryWebpart.CarouselItemRightPad = Convert.ToInt32(txtCarouselItemRightPad.Text.Trim(), CultureInfo.InvariantCulture);
            // The checkbox state is copied directly, with no parsing needed.
            contentQryWebpart.RandomAutoStart = chkBoxRandomAutoStart.Checked;
        }
    }
}
