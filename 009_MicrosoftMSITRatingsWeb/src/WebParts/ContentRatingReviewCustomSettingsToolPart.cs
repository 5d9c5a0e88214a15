/*
 * Provides the editor pane section for ContentRatingReviewBase web parts. It builds one table that
 * holds, in order: a configuration profile drop-down, a skin type drop-down, a rate-current-page
 * checkbox and two query string parameter name boxes, each filled from the selected web part's
 * stored properties. ApplyChanges copies the inputs back onto that part. OnInit must capture the
 * part before CreateChildControls and ApplyChanges use it. For combined parts, the skin type
 * drop-down is never created, and every use of it checks the same _combineControls flag. Both
 * drop-downs get onchange script that calls LoadContentRatingReview with the current selections,
 * so the part reloads on the client as soon as a selection changes.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Utilities;
using Microsoft.MSIT.Ratings.Configuration;
using System.Collections.Generic;
using Microsoft.SharePoint.Administration;


namespace Microsoft.MSIT.Ratings.Web.WebParts
{
    /// <summary>
    /// <para>The custom tool parts for ratings web part to select custom supported web part properties</para>
    /// </summary>   
    class ContentRatingReviewCustomSettingsToolPart : ToolPart
    {
        /// <summary>
        /// This fixed ID gives the skin type drop-down a stable ID inside the tool part.
        /// </summary>
        private string _suffixDrpSkinTypeId = "drpSkinType";
        private DropDownList _drpParentConfiguration;
        private DropDownList _drpSkinType;
        private CheckBox _rateCurrentPage;
        private TextBox _querystringParameterNameContentSourceId;
        private TextBox _querystringParameterNameItemId;

        /// <summary>
        /// This is the web part being edited, taken from the tool pane in OnInit and used by every
        /// builder method and by ApplyChanges.
        /// </summary>
        private ContentRatingReviewBase _contentRatingReviewWebPart;

        /// <summary>
        /// <para>Invokes when the tool part is initialized.</para>
        /// </summary
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            this.Title = "Custom Settings";
            // SelectedWebPart is the part the tool pane is editing. It is cast so the tool part
            // can reach the shared properties and internal helpers of ContentRatingReviewBase.
            _contentRatingReviewWebPart = ParentToolPane.SelectedWebPart as ContentRatingReviewBase;

        }

        /// <summary>
        /// <para>Event handler for the Apply button (or the OnDeactivate event).</para>
        /// </summary
        public override void ApplyChanges()
        {
            base.ApplyChanges();
            // The drop-down's text and value are the same profile name, so the part stores that
            // name.
            _contentRatingReviewWebPart.ParentConfiguration = _drpParentConfiguration.SelectedValue;

            // Combined parts have no skin type drop-down, so their SkinType is left unchanged.
            // InitializeUI sends 'Combined' for them in any case.
            if (!_contentRatingReviewWebPart._combineControls)
            {
                // Items use the enum name as both text and value, so Text equals SelectedValue
                // here: "Rating" or "Comment".
                _contentRatingReviewWebPart.SkinType = _drpSkinType.SelectedItem.Text;
            }            
            _contentRatingReviewWebPart.RateCurrentPage = _rateCurrentPage.Checked;
            _contentRatingReviewWebPart.QuerystringParameterNameContentSourceId = _querystringParameterNameContentSourceId.Text;
            _contentRatingReviewWebPart.QuerystringParameterNameItemId = _querystringParameterNameItemId.Text;
        }

        /// <summary>
        /// <para>Invokes when the tool part is initialized.</para>
        /// </summary
        protected override void CreateChildControls()
        {
            // Rows are appended in the order they appear to the user: profile, skin type, rate
            // current page, then the two parameter names.
            base.CreateChildControls();
            Table tool_table = new Table();
            tool_table.Width = System.Web.UI.WebControls.Unit.Percentage(100);
            AddParentConfigurationDropDownList(tool_table);
            
            if (!_contentRatingReviewWebPart._combineControls)
            {
                AddSkinTypeDropDownList(tool_table);
            }
            
            AddRateCurrentPage(tool_table);
            AddQueryStringParameters(tool_table);
            this.Controls.Add(tool_table);

            //add client side javascript onchange event for the drop down list
            // Parmeter values
            _drpParentConfiguration.Attributes.Add("onchange", GeLoadContentRatingReviewJavaScriptFunction());

            if (!_contentRatingReviewWebPart._combineControls)
            {
                _drpSkinType.Attributes.Add("onchange", GeLoadContentRatingReviewJavaScriptFunction());
            }

        }

        private void AddParentConfigurationDropDownList(Table table)
        {
            TableRow row = new TableRow();
            TableCell cell = new TableCell();

            Label label = new Label();

            label.Text = "Parent Configuration Profile<br/><br/>";
            label.CssClass = "UserSectionHead";
            cell.Controls.Add(label);
            
            //get distinct collection of ConfigNameKey

            ConfigurationManager cm = new ConfigurationManager();
            // The names come from the "Content Rating Configuration Settings" list of the current
            // site collection. Each name becomes one item whose text and value are the same.
            List<string> configKeyCollection = cm.GetDistinctConfigurationNames(SPContext.Current.Site, 
                "Content Rating Configuration Settings", "}@{");

            _drpParentConfiguration = new DropDownList();

            foreach (string parentConfigKey in configKeyCollection)
            {
                _drpParentConfiguration.Items.Add(parentConfigKey);
            }

            // This preselects the profile stored on the part, so an unchanged Apply writes back
            // the same name.
            _drpParentConfiguration.SelectedValue = _contentRatingReviewWebPart.ParentConfiguration;

            cell.Controls.Add(_drpParentConfiguration);

           
            LiteralControl divline = new LiteralControl("<br/><br/><Div class=\"UserDottedLine\"></Div>");
            cell.Controls.Add(divline);

            row.Cells.Add(cell);
            table.Rows.Add(row);

        }



        private void AddSkinTypeDropDownList(Table table)
        {
            TableRow row = new TableRow();
            TableCell cell = new TableCell();

            Label label = new Label();
            label.Text = "Control Type<br/><br/>";
            label.CssClass = "UserSectionHead";
            cell.Controls.Add(label);


            _drpSkinType = new DropDownList();
            _drpSkinType.ID = this._suffixDrpSkinTypeId;
            ListItem li;
            // Only the Rating and Comment skins are offered. Combined is chosen through the
            // ContentRatingReviewCombined part instead.
            li = new ListItem(EnumSkinType.Rating.ToString(), EnumSkinType.Rating.ToString());
            _drpSkinType.Items.Add(li);
            li = new ListItem(EnumSkinType.Comment.ToString(), EnumSkinType.Comment.ToString());
            _drpSkinType.Items.Add(li);

            // This preselects the stored skin type. It matches an item because ApplyChanges stores
            // the item text, which equals the value.
            _drpSkinType.SelectedValue = _contentRatingReviewWebPart.SkinType;

            cell.Controls.Add(_drpSkinType);

            LiteralControl divline = new LiteralControl("<br/><br/><Div class=\"UserDottedLine\"></Div>");
            cell.Controls.Add(divline);

            row.Cells.Add(cell);
            table.Rows.Add(row);


        }
        /// <summary>
        /// This builds the call in the same argument order as InitializeUI: profile, skin, web part
        /// client id, the two parameter names, then the content source/item/average/total values
        /// and an optional connected part id. The drop-down values are read from the page when the
        /// change happens. The parameter names are fixed to the text box contents at the time the
        /// page is built.
        /// </summary>
        private string GeLoadContentRatingReviewJavaScriptFunction()
        {

            string javaScript = "LoadContentRatingReview(document.getElementById('" + _drpParentConfiguration.ClientID + "').value";
            //pass the skintype
            if (_contentRatingReviewWebPart._combineControls)
            {
                // Combined parts always pass the literal 'Combined' instead of reading a skin
                // drop-down.
                javaScript = javaScript + ",'Combined'";
            }
            else
            {
                javaScript = javaScript + ",document.getElementById('" + _drpSkinType.ClientID + "').value";
            }
            javaScript = javaScript + ",'" + _contentRatingReviewWebPart.ClientID + "','" + _querystringParameterNameContentSourceId.Text + "','" + _querystringParameterNameItemId.Text + "'";
            // The web part's own helpers append the content source, item and rating values, then
            // the connected part id and the closing ");". This keeps the preview call the same as
            // the one emitted at render time.
            javaScript = _contentRatingReviewWebPart.AddContentSourceIdItemIdAverageTotal(javaScript);
            javaScript = _contentRatingReviewWebPart.AddWebPartId(javaScript);
            return javaScript;
        }

        private void AddQueryStringParameters(Table table)
        {
            TableRow row = new TableRow();
            TableCell cell = new TableCell();

            Label label = new Label();
            label.Text = "ContentSourceId Query Parameter Name<br/><br/>";
            label.CssClass = "UserSectionHead";
            cell.Controls.Add(label);


            _querystringParameterNameContentSourceId = new TextBox();
            // The text box starts with the stored parameter name; ApplyChanges saves whatever text
            // is there, including an empty string.
            _querystringParameterNameContentSourceId.Text = _contentRatingReviewWebPart.QuerystringParameterNameContentSourceId;

            cell.Controls.Add(_querystringParameterNameContentSourceId);

            LiteralControl divline = new LiteralControl("<br/><br/><Div class=\"UserDottedLine\"></Div>");
            cell.Controls.Add(divline);

            row.Cells.Add(cell);
            table.Rows.Add(row);

            row = new TableRow();
            cell = new TableCell();

            label = new Label();
            label.Text = "ItemId Query Parameter Name<br/><br/>";
            label.CssClass = "UserSectionHead";
            cell.Controls.Add(label);


            _querystringParameterNameItemId = new TextBox();
            _querystringParameterNameItemId.Text = _contentRatingReviewWebPart.QuerystringParameterNameItemId;

            cell.Controls.Add(_querystringParameterNameItemId);

            divline = new LiteralControl("<br/><br/><Div class=\"UserDottedLine\"></Div>");
            cell.Controls.Add(divline);

            row.Cells.Add(cell);
            table.Rows.Add(row);
        }


        private void AddRateCurrentPage(Table table)
        {
            TableRow row = new TableRow();
            TableCell cell = new TableCell();

            Label label = new Label();

            label.Text = "Rate Current Page<br/><br/>";
            label.CssClass = "UserSectionHead";
            cell.Controls.Add(label);


            _rateCurrentPage = new CheckBox();
            // The checkbox shows the stored flag. Checking it makes the part look up the current
            // list item and send its rating values.
            _rateCurrentPage.Checked = _contentRatingReviewWebPart.RateCurrentPage;
            
            cell.Controls.Add(_rateCurrentPage);

            LiteralControl divline = new LiteralControl("<br/><br/><Div class=\"UserDottedLine\"></Div>");
            cell.Controls.Add(divline);


            row.Cells.Add(cell);
            table.Rows.Add(row);
        }

    }
}
