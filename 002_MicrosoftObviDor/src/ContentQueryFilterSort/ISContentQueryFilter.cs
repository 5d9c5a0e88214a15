/*
 * Renders groups of filter links. FilterSortParam is a ';'-separated list of groups, each
 * "title|list|field|operation|type". For each group, FilterGroup reads the distinct Title values
 * of the named list in the root web, caches them per site, list, field and user, and emits one
 * FilterNode per value. Each node's link calls addFilterQS with the field, value, operation and
 * type. A node is marked selected when its value matches one of the query parameters fv1, fv2 and
 * so on. The tool-pane properties build one extra group, which FilterSortParam merges with the
 * stored string.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Collections.Specialized;

namespace Microsoft.ObviDor.ContentQueryFilterSort
{
    public class ISContentQueryFilter : ISCBQFilterSortBase
    {
        #region Helping Classes
        /// <summary>
        /// One filter link for one value; its CSS class marks whether that value is active.
        /// </summary>
        protected class FilterNode
        {
            /// <summary>
            /// Each of the four arguments goes into a single-quoted JS string after EncodeJsString.
            /// The finished href is then attribute-encoded as a whole.
            /// </summary>
            private static string _js = "javascript:addFilterQS('{0}', '{1}', '{2}', '{3}');";

            private static string _html = "<div class=\"{2}\"><a href=\"{0}\">{1}</a></div>";

            private static string _itemClass = "iscbq-filter-item";

            private static string _selectedClass = "iscbq-filter-selected";


            public FilterNode(string fieldName, string fieldValue, string queryOps, string fieldType, bool IsSelected)
            {
                _field = fieldName;
                _value = fieldValue;
                _operation= queryOps;
                _type = fieldType;
                _selected = IsSelected;
            }
            public string Current
            {
                get 
                {
                    string jsStr = HttpUtility.HtmlAttributeEncode(string.Format(_js, EncodeJsString(_field), EncodeJsString(_value), EncodeJsString(_operation), EncodeJsString(_type)));
                    string text = HttpUtility.HtmlEncode(_value);
                    if (_selected)
                        return string.Format(_html, jsStr, text, _selectedClass);
                    else
                        return string.Format(_html, jsStr, text, _itemClass);
                }
            }

            private static string EncodeJsString(string value)
            {
                StringBuilder sb = new StringBuilder();
                foreach (char c in value ?? string.Empty)
                {
                    if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == ' ' || c == '.' || c == '_' || c == '-')
                        sb.Append(c);
                    else
                        sb.Append("\\u").Append(((int)c).ToString("x4"));
                }
                return sb.ToString();
            }

            private string _field, _value, _operation, _type;
            private bool _selected;
        }

        protected class FilterGroup
        {
            /// <summary>
            /// Only an item with exactly five '|' parts is used; otherwise every field keeps its
            /// empty default. Operation and type names are parsed ignoring case and stored in the
            /// enum's own spelling. An unknown name throws and is swallowed, leaving the fields
            /// assigned before it set and the rest empty.
            /// </summary>
            public FilterGroup(NameValueCollection queryString, string paramsString)
            {
                if (!string.IsNullOrEmpty(paramsString))
                {
                    if (paramsString.Trim().Split('|').Length == 5)
                    {
                        string[] param = paramsString.Trim().Split('|');

                        try
                        {
                            _queryString = queryString;
                            _filterTitle = param[0].Trim();
                            _listName = param[1].Trim();
                            _fieldName = param[2].Trim();
                            _filterOps = Enum.Parse(typeof(Operations), param[3].Trim(), true).ToString();
                            _fieldType = Enum.Parse(typeof(SPFieldType), param[4].Trim(), true).ToString();
                        }
                        catch { }
                    }
                }
            }
            /// <summary>
            /// Builds the group's title block and its item links. It reads SharePoint on a cache
            /// miss, so each call can hit the list.
            /// </summary>
            public string Current
            {
                get 
                {
                    StringBuilder sb = new StringBuilder();

                    sb.Append("<div class=\"iscbq-filter-group\">");

                    sb.Append("<div class=\"iscbq-filter-title\">");
                    // The title is HTML-encoded, so it shows as text.
                    sb.Append(HttpUtility.HtmlEncode(_filterTitle));
                    sb.Append("</div>");

                    // Any failure, such as a missing list, is swallowed. The closing tag appended
                    // after the catch still ends the items block.
                    try
                    {
                        sb.Append("<div class=\"iscbq-filter-items\">");

                        // The cache is application-wide, so the key names the site collection,
                        // the list and field ('|' cannot occur in them) and the user, whose
                        // permissions decide which items are read.
                        string cacheKey = string.Join("|", SPContext.Current.Site.ID, _listName, _fieldName, HttpContext.Current.User.Identity.Name);
                        List<string> valueItems = new List<string>();

                        // On a miss, every item's Title value is read, whatever the configured
                        // field. _fieldName is only passed on to the script.
                        if (HttpContext.Current.Cache[cacheKey] == null)
                        {
                            SPList sourceList = SPContext.Current.Site.RootWeb.Lists[_listName];
                            foreach (SPItem item in sourceList.Items)
                            {
                                string itemValue = Convert.ToString(item["Title"]).Trim();
                                // The list keeps the first occurrence of each value, in item
                                // order; duplicates are matched case-sensitively.
                                if (!valueItems.Contains(itemValue))
                                    valueItems.Add(itemValue);
                            }
                            // Inserted without expiry or dependency, so list changes are not seen
                            // until the cache drops the entry or the application restarts.
                            HttpContext.Current.Cache.Insert(cacheKey, valueItems);
                        }
                        else
                            valueItems = HttpContext.Current.Cache[cacheKey] as List<string>;

                        foreach (string item in valueItems)
                        {
                            string fieldValue = item.Trim();
                            FilterNode node = new FilterNode(_fieldName, fieldValue, _filterOps, _fieldType, IsSelected(fieldValue));
                            sb.Append(node.Current);
                        }
                    }
                    catch{}
                    sb.Append("</div>");

                    sb.Append("</div>");

                    return sb.ToString();
                }
            }

            private NameValueCollection _queryString = new NameValueCollection();
            private string _filterTitle = string.Empty;
            private string _listName = string.Empty;
            private string _fieldName = string.Empty;
            private string _filterOps = string.Empty;
            private string _fieldType = string.Empty;

            /// <summary>
            /// Scans fv1, fv2, … and stops at the first missing index, so with fv1 and fv3 present
            /// but no fv2, fv3 is never checked. Values are trimmed and compared ignoring case.
            /// </summary>
            private bool IsSelected(string fieldValue)
            {
                int paramIndex = 1;

                while (_queryString["fv"+paramIndex] != null)
                {
                    string temp = _queryString["fv" + paramIndex].Trim();
                    if (fieldValue.Equals(temp, StringComparison.CurrentCultureIgnoreCase))
                        return true;

                    paramIndex++;
                }

                return false;
            }
        }
        #endregion

        /// <summary>
        /// Returned when neither a stored string nor tool-pane fields exist. When the stored string
        /// equals it, the tool-pane group replaces it instead of being appended.
        /// </summary>
        private const string DefaultFilterParamStr = "Filter By What?|What?|ID|Eq|Invalid";
       
        /// <summary>
        /// Every ';' item becomes one group in a single container. An exception here means no
        /// container is added at all.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            try
            {
                string[] filterGroups = FilterSortParam.Split(';');
                StringBuilder groupsHtml = new StringBuilder();

                groupsHtml.Append("<div class=\"iscbq-filter-container\">");

                foreach (string item in filterGroups)
                {
                    FilterGroup group = new FilterGroup(Page.Request.QueryString, item.Trim());
                    groupsHtml.Append(group.Current);
                }

                groupsHtml.Append("</div>");

                Literal container = new Literal();
                container.Text = groupsHtml.ToString();
                this.Controls.Add(container);
            }
            catch { }           

        }

        /// <summary>
        /// Builds one group from the tool-pane fields, e.g. "Region|Offices|Region|Eq|Text". Title,
        /// list and field must all be non-empty, or the result is "".
        /// </summary>
        protected override string GetCurrentParamStr()
        {
            string temp;           
            StringBuilder sb = new StringBuilder();

            if (!string.IsNullOrEmpty(FilterDisplayName) &&
                 !string.IsNullOrEmpty(SourceListName) &&
                 !string.IsNullOrEmpty(FilterFieldName))
            {
                sb.Append(FilterDisplayName);
                sb.Append("|");
                sb.Append(SourceListName);
                sb.Append("|");
                sb.Append(FilterFieldName);
                sb.Append("|");
                sb.Append(this.FilterOperation.ToString());
                sb.Append("|");
                sb.Append(FilterFieldType.ToString());

                temp = sb.ToString();
            }
            else
                temp = string.Empty;

            return temp;
        }

        private string _paramString, _displayName, _sourceList, _fieldName;
        private Operations _filterOperation;
        private SPFieldType _fieldType;

        #region ISContentQueryFilter Properties

        [WebBrowsable(true), WebDisplayName("Parameters String"), Microsoft.SharePoint.WebPartPages.SPWebCategoryName("Filter Properties"), WebDescription("Specify mulitple filter groups"), Personalizable(PersonalizationScope.Shared, true)]
        public override string FilterSortParam
        {
            // Merge example: stored "A|L|F|Eq|Text" with tool-pane "B|L|G|Eq|Text" gives
            // "A|L|F|Eq|Text;B|L|G|Eq|Text". If the tool-pane group already appears among the
            // stored items (ignoring case), the stored string is returned as is. If both are
            // empty, the default is returned.
            get
            {
                string temp = GetCurrentParamStr();

                if (!string.IsNullOrEmpty(_paramString))
                {
                    if (!string.IsNullOrEmpty(temp))
                    {
                        if (!IsExisting(temp, _paramString))
                        {
                            #region Depaulting process
                            if (!_paramString.Equals(DefaultFilterParamStr, StringComparison.CurrentCultureIgnoreCase))
                                return _paramString + ";" + temp;
                            else
                                return temp;
                            #endregion
                        }
                        else
                            return _paramString;
                    }
                    else
                        return _paramString;
                }
                else
                {
                    if (!string.IsNullOrEmpty(temp))
                        return temp;

                    else
                        return DefaultFilterParamStr;
                }
            }
            set
            {
                // A null value throws on Trim. If any item lacks exactly five parts, the stored
                // string is cleared, and the getter falls back to the tool-pane group or the
                // default.
                string temp = value.Trim();
                if (!string.IsNullOrEmpty(temp) && IsValidInput(temp, 5))
                    _paramString = temp;
                else
                    _paramString = string.Empty;
            }
        }

        [WebBrowsable(true), WebDisplayName("Filter Title"), Microsoft.SharePoint.WebPartPages.SPWebCategoryName("Filter Properties"), WebDescription("Display Name of Fitler By Group"), Personalizable(PersonalizationScope.Shared, true)]
        public string FilterDisplayName
        {
            get { return _displayName; }
            // Each string setter trims its value, so assigning null throws.
            set { _displayName = value.Trim(); }
        }

        [WebBrowsable(true), WebDisplayName("List Name"), Microsoft.SharePoint.WebPartPages.SPWebCategoryName("Filter Properties"), WebDescription("The name of the source list of filter items"), Personalizable(PersonalizationScope.Shared, true)]
        public string SourceListName
        {
            get { return _sourceList; }
            set { _sourceList = value.Trim(); }
        }

        [WebBrowsable(true), WebDisplayName("Field Name"), Microsoft.SharePoint.WebPartPages.SPWebCategoryName("Filter Properties"), WebDescription("The internal name of filter by field"), Personalizable(PersonalizationScope.Shared, true)]
        public string FilterFieldName
        {
            get { return _fieldName; }
            set { _fieldName = value.Trim(); }
        }

        [WebBrowsable(true), WebDisplayName("Filter Operation"), Microsoft.SharePoint.WebPartPages.SPWebCategoryName("Filter Properties"), WebDescription("Define how to filter list items"), Personalizable(PersonalizationScope.Shared, true)]
        public Operations FilterOperation
        {
            get { return _filterOperation; }
            set { _filterOperation = value; }
        }

        [WebBrowsable(true), WebDisplayName("Field Type"), Microsoft.SharePoint.WebPartPages.SPWebCategoryName("Filter Properties"), WebDescription("The type of the filter by field"), Personalizable(PersonalizationScope.Shared, true)]
        public SPFieldType FilterFieldType
        {
            get { return _fieldType; }
            set { _fieldType = value; }
        }

        #endregion  

    }
}
