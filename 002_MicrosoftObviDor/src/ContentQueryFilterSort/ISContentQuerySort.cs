/*
 * Renders a one-row table: the start message, then for each sort item a link cell and an arrow
 * cell, with divider cells between items. FilterSortParam is a ';'-separated list of
 * "name|field|ascDefault" items. The current sort comes from query parameters sf1 (field) and so1
 * (order). The matching item gets the selected class and an ascending or descending arrow; the
 * other items get hidden arrows.
 */
using System;
using System.Text;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Microsoft.ObviDor.ContentQueryFilterSort
{
    public class ISContentQuerySort : ISCBQFilterSortBase
    {
        #region Helping Class
        /// <summary>
        /// Builds the two cells for one sort item once, in its constructor; InnerHTML only returns
        /// them.
        /// </summary>
        protected class SortNode
        {
            /// <summary>
            /// {1} is unquoted, so it receives a bare "true" or "false" as a JS boolean.
            /// </summary>
            private static string _js = "javascript:addSortQS('{0}', {1});";

            private static string _nodeHtml = "<td class=\"{2}\"><a href=\"{0}\">{1}</a></td>";
            /// <summary>
            /// An empty cell whose class alone decides which arrow, if any, is shown.
            /// </summary>
            private static string _imgHtml = "<td class=\"{0}\"><div></div></td>";
            private static string _itemClass = "iscbq-sort-item";
            private static string _selectedClass = "iscbq-sort-selected";
            private static string _ascClass = "iscbq-sort-img-asc";
            private static string _descClass = "iscbq-sort-img-desc";
            private static string _hiddenClass = "iscbq-sort-img-hidden";

            private string _html;
            /// <summary>
            /// Example: selected with ascCurrent false gives a link with the selected class plus
            /// the descending image cell. Unselected gives the item class and the hidden image
            /// cell, whatever the order.
            /// </summary>
            public SortNode(string sortName, string sortField, bool ascDefault, bool ascCurrent, bool selected)
            {
                // The field is written into a JS string literal and the name into the HTML, each
                // encoded for its place; the default order goes as a bare JS boolean ("true"/"false").
                string js = string.Format(_js, HttpUtility.JavaScriptStringEncode(sortField), ascDefault.ToString().ToLower());
                sortName = HttpUtility.HtmlEncode(sortName);

                string htmlTemp = string.Empty;
                string imgHtml = string.Empty;
                if (selected)
                {
                    htmlTemp = string.Format(_nodeHtml, js, sortName, _selectedClass);

                    if (ascCurrent)
                        imgHtml = string.Format(_imgHtml, _ascClass); 
                    else
                        imgHtml = string.Format(_imgHtml, _descClass);                    
                }
                else
                {
                    htmlTemp = string.Format(_nodeHtml, js, sortName, _itemClass);
                    imgHtml = string.Format(_imgHtml, _hiddenClass);
                }

                _html = htmlTemp + imgHtml;
            }

            public string InnerHTML
            {
                get
                {
                    return _html;
                }
            }
        }
        #endregion

        #region Overrides methods
        /// <summary>
        /// Starting and Divider are written into their cells as markup, exactly as they stand.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            StringBuilder childHtml = new StringBuilder();

            childHtml.Append("<table class=\"iscbq-sort-container\"><tr>");

            childHtml.Append("<td class=\"iscbq-sort-start\">");
            childHtml.Append(Starting);
            childHtml.Append("</td>");

            // A malformed item, with fewer than three parts or a third part that is not a boolean,
            // throws and ends the loop. Cells already appended stay, and the table is still
            // closed.
            try
            {
                string[] param = FilterSortParam.Trim().Split(';');
                for (int i = 0; i < param.Length; i++)
                {
                    string[] k = param[i].Split('|');
                    SortNode node = new SortNode(k[0].Trim(), k[1].Trim(), Convert.ToBoolean(k[2].Trim()), CurrentOrder(k[1].Trim()), IsSelected(k[1].Trim()));

                    childHtml.Append(node.InnerHTML);

                    // Dividers go only between items, never after the last one.
                    if (i != (param.Length - 1))
                    {
                        childHtml.Append("<td class=\"iscbq-sort-divider\">");
                        childHtml.Append(Divider);
                        childHtml.Append("</td>");
                    }
                }
            }
            catch { }

            childHtml.Append("</tr></table>");

            Literal container = new Literal();
            container.Text = childHtml.ToString();
            this.Controls.Add(container);
        }

        /// <summary>
        /// Builds one item from the tool-pane fields, e.g. "Newest|Created|false". Name and field
        /// must both be non-empty, or the result is "".
        /// </summary>
        protected override string GetCurrentParamStr()
        {
            string temp;
            StringBuilder sb = new StringBuilder();

            if (!string.IsNullOrEmpty(SortName) &&
               !string.IsNullOrEmpty(FieldName))
            {
                sb.Append(SortName);
                sb.Append("|");
                sb.Append(FieldName);
                sb.Append("|");
                sb.Append(AscDefault.ToString().ToLower());

                temp = sb.ToString();
            }
            else
                temp = string.Empty;

            return temp;
        }

        #endregion

        /// <summary>
        /// Returned when nothing is configured. When the stored string equals it, the tool-pane
        /// item replaces it.
        /// </summary>
        private const string DefaultSortParamsStr = "What?|What?|false";
        private string _params, _name, _field;
        private bool _ascDefault;
        private string _divider;
        private string _start;

        #region Sorting Properties

        [WebBrowsable(true), WebDisplayName("Parameters String"), Microsoft.SharePoint.WebPartPages.SPWebCategoryName("Sorting Properties"), WebDescription("Specify multiple sorting item"), Personalizable(PersonalizationScope.Shared, true)]
        public override string FilterSortParam
        {
            // Same merge as the filter part: the tool-pane item is appended unless it already
            // appears among the stored items (ignoring case). If both are empty, the default is
            // returned.
            get
            {
                string temp = GetCurrentParamStr();

                if (!string.IsNullOrEmpty(_params))
                {
                    if (!string.IsNullOrEmpty(temp))
                    {
                        if (!IsExisting(temp, _params))
                        {
                            #region Depaulting process
                            if (!_params.Equals(DefaultSortParamsStr, StringComparison.CurrentCultureIgnoreCase))
                                return _params + ";" + temp;
                            else
                                return temp;
                            #endregion
                        }
                        else
                            return _params;
                    }
                    else
                        return _params;
                }
                else
                {
                    if (!string.IsNullOrEmpty(temp))
                        return temp;

                    else
                        return DefaultSortParamsStr;
                }
            }
            set
            {
                // A null value throws. If any item lacks exactly three parts, the stored string is
                // cleared.
                string temp = value.Trim();
                if (!string.IsNullOrEmpty(temp) && IsValidInput(temp, 3))
                    _params = temp;
                else
                    _params = string.Empty;
            }
        }

        [WebBrowsable(true), WebDisplayName("Sort Name"), Microsoft.SharePoint.WebPartPages.SPWebCategoryName("Sorting Properties"), WebDescription("Specify the dispaly name of the sort item"), Personalizable(PersonalizationScope.Shared, true)]
        public string SortName
        {
            get { return _name; }
            set { _name = value.Trim(); }
        }

        [WebBrowsable(true), WebDisplayName("Field Name"), Microsoft.SharePoint.WebPartPages.SPWebCategoryName("Sorting Properties"), WebDescription("Specify the field name for sorting"), Personalizable(PersonalizationScope.Shared, true)]
        public string FieldName
        {
            get { return _field; }
            set { _field = value.Trim(); }
        }

        [WebBrowsable(true), WebDisplayName("Ascending By Default"), Microsoft.SharePoint.WebPartPages.SPWebCategoryName("Sorting Properties"), WebDescription("Is the default order ascending"), Personalizable(PersonalizationScope.Shared, true)]
        public bool AscDefault
        {
            get { return _ascDefault; }
            set { _ascDefault = value; }
        }

        [WebBrowsable(true), WebDisplayName("Start Message"), Microsoft.SharePoint.WebPartPages.SPWebCategoryName("Sorting Properties"), WebDescription("Specify the starting message"), Personalizable(PersonalizationScope.Shared, true)]
        public string Starting
        {
            // Falls back to "Sort By:" while unset.
            get
            {
                if(string.IsNullOrEmpty(_start))
                    return DefaultSortByMessage ;

                else
                    return _start; 
            }
            set
            {
                if (string.IsNullOrEmpty(value.Trim()))
                    _start = DefaultSortByMessage;
                else
                    _start = value.Trim();
            }
        }

        [WebBrowsable(true), WebDisplayName("Item Divider"), Microsoft.SharePoint.WebPartPages.SPWebCategoryName("Sorting Properties"), WebDescription("Define the item divider"), Personalizable(PersonalizationScope.Shared, true)]
        public string Divider
        {
            // The divider is only displayed, never parsed, so the default "|" does not clash with
            // the item separator.
            get
            {
                if(string.IsNullOrEmpty(_divider))
                    return DefaultSortByDivider;
                else
                    return _divider;
            }
            set
            {
                if (string.IsNullOrEmpty(value.Trim()))
                    _divider = DefaultSortByDivider;
                else
                    _divider = value.Trim();
            }
        }

        #endregion

        /// <summary>
        /// Only sf1 counts, so at most the items sharing that one field name are selected; the
        /// comparison trims and ignores case.
        /// </summary>
        private bool IsSelected(string fieldValue)
        {
            if (Page.Request.QueryString["sf1"] != null)
            {
                string temp = Page.Request.QueryString["sf1"].Trim();
                if (fieldValue.Equals(temp, StringComparison.CurrentCultureIgnoreCase))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// so1 applies only to the selected field. Example: ?sf1=Created&amp;so1=false gives
        /// Created a descending arrow. A value that is not a boolean throws, which the try in
        /// CreateChildControls catches.
        /// </summary>
        private bool CurrentOrder(string fieldValue)
        {
            if (Page.Request.QueryString["so1"] != null)
            {
                if (IsSelected(fieldValue))
                    return Convert.ToBoolean(Page.Request.QueryString["so1"].Trim());
            }
            return AscDefault;
        }
    }
}
