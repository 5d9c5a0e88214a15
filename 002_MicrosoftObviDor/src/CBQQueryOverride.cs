/*
 * Extends the SharePoint content-by-query web part so that its query, view fields, lists, filter
 * and sort fields and XSL links can be set through personalizable custom properties, and so that
 * the CAML query is rewritten on each request from query-string parameters. OnInit copies custom
 * values into any empty base properties and reads the page size, the paging flag and the page
 * number. When paging applies, it also hooks _processData to cut the rows down to one page.
 * CreateChildControls may take the query from a connected provider. OverwriteQuery then adds an
 * OrderBy at the front and merges in a Where built from prefixed query-string keys, before the
 * base part builds its controls. ModifyXsltArgumentList passes the paging values to the XSL,
 * including the row count that _processData stores.
 */
using System;
using System.Security;
using System.Security.Permissions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.WebControls;
using System.Xml.Serialization;
using Microsoft.SharePoint.Publishing.WebControls;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.WebPartPages;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Data;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint.Publishing;
using Microsoft.ObviDor.ContentQueryProviders;

namespace Microsoft.ObviDor
{
    /// <summary>
    /// The link and inheritance demands require SharePoint object-model permission and minimal
    /// ASP.NET hosting permission from callers and subclasses. The XmlRoot namespace applies to the
    /// serialized web part properties.
    /// </summary>
    [ToolboxData("<{0}:CBQQueryOverride runat=server></{0}:CBQQueryOverride>"),
       XmlRoot(Namespace = "Microsoft.InformationServices.CBQQueryOverride"),
       SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true),
       AspNetHostingPermission(SecurityAction.LinkDemand, Level = AspNetHostingPermissionLevel.Minimal),
       SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true),
       AspNetHostingPermission(SecurityAction.InheritanceDemand, Level = AspNetHostingPermissionLevel.Minimal)]
    public class CBQQueryOverride : ContentByQueryWebPart, IWebEditable
    {
        #region Overrides
        
        /// <summary>
        /// Backing fields for the editable properties below. The custom*Override setters and the
        /// XSL link setters store a trimmed value, or an empty string for null or empty input. The
        /// qualifier, page size and paging setters keep a null as given.
        /// </summary>
        private string _customQueryOverride;
        private string _customViewFieldsOverride;
        private string _customDataColumnRenames;
        private string _customListsOverride;
        private string _customAdditionalFilterFields;
        private string _customAdditionalGroupAndSortFields;
        private string _cbqoQualifier;
        private string _customPageSize;
        private string _itemXslLinkOverride;
        private string _mainXslLinkOverride;
        private string _enablePaging;

        /// <summary>
        /// Default XSL paths. They are appended to the site's server-relative path when no override
        /// link is set.
        /// </summary>
        private const string ITEM_XSL_LINK = "/Style Library/XSL Style Sheets/CBQOverrideItemStyle.xsl";
        private const string MAIN_XSL_LINK = "/Style Library/XSL Style Sheets/CBQOverrideMain.xsl";

        [WebBrowsable(true), Personalizable(true)]
        public string customQueryOverride
        {
            get
            {
                return _customQueryOverride;
            }
            // Stores the trimmed value and copies it into the base QueryOverride only while that
            // property is empty, so a query already set on the base part is not replaced here. The
            // setters below follow the same pattern for their base properties.
            set
            {
                _customQueryOverride = string.Empty;
                if (!string.IsNullOrEmpty(value))
                {
                    _customQueryOverride = value.Trim();
                }
                if (string.IsNullOrEmpty(QueryOverride))
                {
                    QueryOverride = this._customQueryOverride;
                }
            }
        }

        [WebBrowsable(true), Personalizable(true)]
        public string customViewFieldsOverride
        {
            get
            {
                return _customViewFieldsOverride;
            }
            set
            {
                _customViewFieldsOverride = string.Empty;
                if (!string.IsNullOrEmpty(value))
                {
                    _customViewFieldsOverride = value.Trim();
                }
                if (string.IsNullOrEmpty(CommonViewFields))
                {
                    CommonViewFields = this._customViewFieldsOverride;
                }
            }
        }

        [WebBrowsable(true), Personalizable(true)]
        public string customDataColumnRenames
        {
            get
            {
                return _customDataColumnRenames;
            }
            set
            {
                _customDataColumnRenames = string.Empty;
                if (!string.IsNullOrEmpty(value))
                {
                    _customDataColumnRenames = value.Trim();
                }
                if (string.IsNullOrEmpty(DataColumnRenames))
                {
                    DataColumnRenames = this._customDataColumnRenames;
                }
            }
        }

        [WebBrowsable(true), Personalizable(true)]
        public string customListsOverride
        {
            get
            {
                return _customListsOverride;
            }
            set
            {
                _customListsOverride = string.Empty;
                if (!string.IsNullOrEmpty(value))
                {
                    _customListsOverride = value.Trim();
                }
                if (string.IsNullOrEmpty(ListsOverride))
                {
                    ListsOverride = this._customListsOverride;
                }
            }
        }

        [WebBrowsable(true), Personalizable(true)]
        public string customAdditionalFilterFields
        {
            get
            {
                return _customAdditionalFilterFields;
            }
            set
            {
                _customAdditionalFilterFields = string.Empty;
                if (!string.IsNullOrEmpty(value))
                {
                    _customAdditionalFilterFields = value.Trim();
                }
                if (string.IsNullOrEmpty(AdditionalFilterFields))
                {
                    AdditionalFilterFields = this._customAdditionalFilterFields;
                }
            }
        }

        [WebBrowsable(true), Personalizable(true)]
        public string customAdditionalGroupAndSortFields
        {
            get
            {
                return _customAdditionalGroupAndSortFields;
            }
            set
            {
                _customAdditionalGroupAndSortFields = string.Empty;
                if (!string.IsNullOrEmpty(value))
                {
                    _customAdditionalGroupAndSortFields = value.Trim();
                }
                if (string.IsNullOrEmpty(AdditionalGroupAndSortFields))
                {
                    AdditionalGroupAndSortFields = this._customAdditionalGroupAndSortFields;
                }
            }
        }

        /// <summary>
        /// When true, OverwriteQuery replaces each {key} token in the query with the HTML-encoded
        /// value of that query-string key.
        /// </summary>
        private bool _useQueryString;
        [WebBrowsable(true), Personalizable(true)]
        public bool useQueryString
        {
            get { return _useQueryString; }
            set { _useQueryString = value; }
        }

        [WebBrowsable(true), Personalizable(true)]
        public string ItemXslLinkOverride
        {
            get
            {
                // The getter never returns empty; it falls back to the site path plus
                // ITEM_XSL_LINK. For example, site path /sites/a gives /sites/a/Style Library/XSL
                // Style Sheets/CBQOverrideItemStyle.xsl. Before OnInit sets _relativePath, the
                // fallback is the constant alone.
                return !string.IsNullOrEmpty(this._itemXslLinkOverride) ? this._itemXslLinkOverride : _relativePath + ITEM_XSL_LINK;
            }
            set
            {
                _itemXslLinkOverride = string.Empty;
                if (!string.IsNullOrEmpty(value))
                {
                    _itemXslLinkOverride = value.Trim();
                }
                // Copies the raw field, not the getter's fallback, so empty input leaves
                // ItemXslLink empty here. _upgradeWebPartProperties later fills it from the
                // getter.
                if (string.IsNullOrEmpty(ItemXslLink))
                {
                    ItemXslLink = this._itemXslLinkOverride;
                }
            }
        }

        [WebBrowsable(true), Personalizable(true)]
        public string MainXslLinkOverride
        {
            get
            {
                return !string.IsNullOrEmpty(this._mainXslLinkOverride) ? this._mainXslLinkOverride : _relativePath + MAIN_XSL_LINK;
            }
            set
            {
                _mainXslLinkOverride = string.Empty;
                if (!string.IsNullOrEmpty(value))
                {
                    _mainXslLinkOverride = value.Trim();
                }
                if (string.IsNullOrEmpty(MainXslLink))
                {
                    MainXslLink = this._mainXslLinkOverride;
                }
            }
        }

        /// <summary>
        /// Paging state. _pageSize comes from customPageSize, _pageNumber is zero-based and read
        /// from the query string, _recordCount is the unsliced row count set by _processData, and
        /// _IsPaging comes from enablePaging.
        /// </summary>
        private int _pageSize;
        private int _pageNumber;
        private int _recordCount;
        private bool _IsPaging;

        #endregion

        #region Properties

        /// <summary>
        /// Prefix for every query-string key this part reads, which lets parts on one page read
        /// distinct keys. Null or empty means unprefixed keys such as pg or FO1. Row paging is only
        /// hooked up when this value is non-empty.
        /// </summary>
        [WebBrowsable(true), Personalizable(true)]
        public string CBQOQualifier
        {
            get
            {
                return this._cbqoQualifier;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    this._cbqoQualifier = value.Trim();
                }
                else
                {
                    this._cbqoQualifier = value;
                }
            }
        }

        /// <summary>
        /// Parsed by ParseInteger in OnInit. A missing or non-numeric value gives page size 0,
        /// which leaves _processData unhooked.
        /// </summary>
        [WebBrowsable(true), Personalizable(true)]
        public string customPageSize
        {
            get
            {
                return _customPageSize;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    this._customPageSize = value.Trim();
                }
                else
                {
                    this._customPageSize = value;
                }
            }
        }


        [WebBrowsable(true), Personalizable(true)]
        public string enablePaging
        {
            get
            {
                // Defaults to false.ToString() so that Convert.ToBoolean in OnInit and
                // ModifyXsltArgumentList gets parseable text. Any stored text other than a boolean
                // would make Convert.ToBoolean throw.
                if (string.IsNullOrEmpty(this._enablePaging))
                {
                    this._enablePaging = false.ToString();
                }
                return this._enablePaging;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    this._enablePaging = value.Trim();
                }
                else
                {
                    this._enablePaging = value;
                }
            }
        }

        private string _pagingContainerID;
        public string PagingContainerID
        {
            get { return _pagingContainerID; }
            set { _pagingContainerID = value; }
        }

        /// <summary>
        /// Returns a new Guid's text with its four hyphens turned into underscores, leaving only
        /// letters, digits and underscores. Every call gives a different value.
        /// </summary>
        public static string GenerateContainerID()
        {
            string guid = Guid.NewGuid().ToString();
            return ( guid.Replace("-", "_") );
        }

        #endregion

        /// <summary>
        /// Hooks PreRender so that the stylesheet link and the carousel script include are added
        /// late in the page lifecycle.
        /// </summary>
        public CBQQueryOverride()
        {
            this.PreRender += new EventHandler(CBQQueryOverride_PreRender);
        }

        private string _relativePath;
        
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            string sPageQueryString = string.Empty;
            string qsPage = string.Empty;
            // The root site's server-relative URL is "/". It is cleared so that prefixing it to
            // paths that start with '/' does not produce '//'.
            this._relativePath = SPContext.Current.Site.ServerRelativeUrl;
            if (this._relativePath.Length == 1 && this._relativePath.IndexOf("/") == 0)
                this._relativePath = "";

            // Update web part properties to use override properties
            this._upgradeWebPartProperties();

            // Runs after the upgrade step. ParseInteger turns a missing or bad page size into 0.
            this._pageSize = ParseInteger(this.customPageSize);
            this._IsPaging = Convert.ToBoolean(this.enablePaging);

            if (_IsPaging)
            {
                // The page key is the qualifier plus "pg". With qualifier "a", the URL ?apg=3
                // gives _pageNumber 2. A missing key leaves qsPage null.
                sPageQueryString = _getQueryString("pg");
                if (!string.IsNullOrEmpty(sPageQueryString))
                    qsPage = Page.Request.QueryString[sPageQueryString];
            }

            // When paging is off, qsPage stays empty, not null. ParseInteger("") gives 0, and the
            // clamp below still yields page 0. Non-numeric text and values below 1 also end at
            // page 0.
            if (qsPage == null)
            {
                this._pageNumber = 0;
            }
            else
            {
                this._pageNumber = ParseInteger(qsPage) - 1;
                if (this._pageNumber < 0)
                    this._pageNumber = 0;
            }


            // Row slicing is hooked only when the page size is positive, paging is on and a
            // qualifier is set. Otherwise all rows go to the XSL and _recordCount stays 0.
            if (_pageSize > 0 && _IsPaging && !string.IsNullOrEmpty(this._cbqoQualifier))
            {
                //Attach the delegate to the process data function.
                this.ProcessDataDelegate += new ProcessData(this._processData);
            }
        }

        /// <summary>
        /// Skipped on callbacks. On other requests, each instance adds a stylesheet link to the
        /// page header. The carousel script is registered only once per page under a fixed key, so
        /// several instances share one include.
        /// </summary>
        void CBQQueryOverride_PreRender(object sender, EventArgs e)
        {
            if (!this.Page.IsCallback)
            {
                HtmlLink link = new HtmlLink();

                link.Attributes.Add("rel", "stylesheet");
                link.Attributes.Add("type", "text/css");
                link.Href = this._relativePath + CSSPath;

                Page.Header.Controls.Add(link);

                if (!Page.ClientScript.IsClientScriptIncludeRegistered(IncludeScriptKey))
                {
                    Page.ClientScript.RegisterClientScriptInclude
                        (IncludeScriptKey, this._relativePath + IncludeScript);
                }
            }
        }

        private const string IncludeScript = "/scripts/CarouselClass.js";
        private const string IncludeScriptKey = "CarouselScript";

        private const string CSSPath = "/Style Library/en-us/Core Styles/CBQOverride.css";

        /// <summary>
        /// OverwriteQuery runs before base.CreateChildControls, so the rewritten QueryOverride is
        /// in place when the base part builds its controls.
        /// </summary>
        protected override void CreateChildControls()
        {
            bool queryChanged = false;
            // This code set the QueryOverride attribute with the output of the selected ContentQuery
            // from a ContentQueryProviderWebPart.
            if (this.QueryOverride == null || this.QueryOverride.Length == 0)
            {
                // Takes the provider's CAML only when no query is set and the provider's text is
                // not the "Invalid CAML" marker. queryChanged records this so the borrowed query
                // is cleared again after base.CreateChildControls.
                if (_contentQuery != null)
                {
                    string caml = _contentQuery.CAMLQuery;
                    if( !caml.Equals("Invalid CAML") )
                    {
                        this.QueryOverride = caml;
                        queryChanged = true;
                    }
                }
            }

            this.OverwriteQuery();
            // A fresh ID on every request, later passed to the XSL as PagingContainerID.
            this.PagingContainerID = GenerateContainerID();
            base.CreateChildControls();
            this.PagingContainerID = PagingContainerID;
            
            if (queryChanged)
                this.QueryOverride = string.Empty;
        }

        /// <summary>
        /// Builds a query-string key from the qualifier plus a suffix. With qualifier "q1", "SF2"
        /// becomes "q1SF2"; a null qualifier formats as empty.
        /// </summary>
        private string _getQueryString(string key)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}{1}", this.CBQOQualifier, key);
        }

        private string _getSortingData()
        {
            return _getQueryStringSortingData();
        }

        /// <summary>
        /// Reads SFn/SOn pairs from n=1 up to the first missing SFn. Each pair becomes an escaped
        /// FieldRef whose Ascending is the SOn value. Then it appends each base64 SAn value,
        /// decoded as UTF-8, up to the first missing SAn. For example, SF1=Title&amp;SO1=FALSE
        /// yields &lt;OrderBy&gt;&lt;FieldRef Name='Title' Ascending='FALSE'/&gt;&lt;/OrderBy&gt;.
        /// A gap ends reading, so with SF1 and SF3 only SF1 is used.
        /// </summary>
        private string _getQueryStringSortingData()
        {
            StringBuilder orderbyClause = new StringBuilder();
            string item;
            string fieldName = Page.Request.QueryString[_getQueryString("SF1")];
            string fieldOrder = Page.Request.QueryString[_getQueryString("SO1")];
            int counter = 1;
            while (fieldName != null)
            {
                orderbyClause.AppendFormat(CultureInfo.InvariantCulture, "<FieldRef Name='{0}' Ascending='{1}'/>", SecurityElement.Escape(fieldName), SecurityElement.Escape(fieldOrder));

                // ++counter advances before the SO lookup, which reuses the same counter, so SFn
                // and SOn stay paired.
                fieldName = Page.Request.QueryString[_getQueryString(string.Format(CultureInfo.InvariantCulture, "SF{0}", ++counter))];
                fieldOrder = Page.Request.QueryString[_getQueryString(string.Format(CultureInfo.InvariantCulture, "SO{0}", counter))];
            }

            fieldName = Page.Request.QueryString[_getQueryString("SA1")];
            counter = 1;
            while (fieldName != null)
            {
                try
                {
                    item = Encoding.UTF8.GetString(Convert.FromBase64String(fieldName));
                    // The decoded text is passed as a format string with no arguments. A
                    // FormatException from unmatched braces lands in the empty catch, and that
                    // entry is skipped.
                    orderbyClause.AppendFormat(CultureInfo.InvariantCulture, item);
                }
                catch { }

                fieldName = Page.Request.QueryString[_getQueryString(string.Format(CultureInfo.InvariantCulture, "SA{0}", ++counter))];
            }

            if (orderbyClause.Length > 0)
                return string.Format(CultureInfo.InvariantCulture, "<OrderBy>{0}</OrderBy>", orderbyClause.ToString());
            else
                return string.Empty;
        }

        /// <summary>
        /// Merges the query-string filter into the query. If a &lt;Where&gt; element matches
        /// (case-insensitive, spanning lines), the new terms and the existing content are wrapped
        /// in one &lt;And&gt;. For example, &lt;Where&gt;&lt;Eq&gt;..&lt;/Eq&gt;&lt;/Where&gt; with
        /// filter F becomes
        /// &lt;Where&gt;&lt;And&gt;F&lt;Eq&gt;..&lt;/Eq&gt;&lt;/And&gt;&lt;/Where&gt;. Without a
        /// Where, a new &lt;Where&gt; is appended after the query. With no filter terms, the query
        /// is returned unchanged.
        /// </summary>
        private string _getFilteringData(string queryString)
        {
            string strQuery = queryString;
            Match m = Regex.Match(queryString, @"(?<start>.*)<where>(?<content>.*)</where>(?<end>.*)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            string strFilter = string.Empty;

            if (m.Success)
            {
                strFilter = this._getQueryStringFilteringData();
                if (strFilter.Length > 0)
                    strQuery = string.Format(CultureInfo.InvariantCulture, "{0}<Where><And>{1}{2}</And></Where>{3}", 
                        m.Groups["start"], this._getQueryStringFilteringData(), m.Groups["content"], m.Groups["end"]);
            }
            else
            {
                strFilter = this._getQueryStringFilteringData();
                if (strFilter.Length > 0)
                    strQuery = string.Format(CultureInfo.InvariantCulture, "{0}<Where>{1}</Where>", queryString, strFilter);
            }

            return strQuery;
        }

        /// <summary>
        /// Each term after the first wraps the clause so far. With terms t1 and t2 the result is
        /// &lt;And&gt;t2 t1&lt;/And&gt;, so newer terms come first. Lookup fields compare by
        /// LookupValue against a Text value instead of the given type.
        /// </summary>
        private string _getQueryStringFilteringData()
        {
            string whereClause = string.Empty;
            string item;
            string fieldOperator = Page.Request.QueryString[_getQueryString("FO1")];
            string fieldName = Page.Request.QueryString[_getQueryString("FF1")];
            string fieldType = Page.Request.QueryString[_getQueryString("FT1")];
            string fieldValue = Page.Request.QueryString[_getQueryString("FV1")];

            int counter = 1;
            // Filter terms are read as FOn, FFn, FTn and FVn until the first missing FOn. An
            // operator or field type that does not parse as an enum name is kept as typed and then
            // escaped like the other parts; a missing one is written empty.
            while (fieldOperator != null)
            {
                try
                {
                    // A successful case-insensitive parse rewrites the text in the enum member's
                    // own casing. fieldType gets the same treatment against SPFieldType, so lookup
                    // becomes Lookup.
                    fieldOperator = Enum.Parse(typeof(Operations), fieldOperator, true).ToString();
                }
                catch { }

                try
                {
                    fieldType = Enum.Parse(typeof(SPFieldType), fieldType, true).ToString();
                }
                catch { }

                fieldOperator = SecurityElement.Escape(fieldOperator);
                fieldName = SecurityElement.Escape(fieldName);
                fieldType = SecurityElement.Escape(fieldType);
                fieldValue = SecurityElement.Escape(fieldValue);

                if (counter > 1)
                {
                    // Escaping leaves plain enum names unchanged, so the Lookup comparison still
                    // matches after the Escape calls above.
                    if (string.Equals(fieldType, SPFieldType.Lookup.ToString(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        whereClause = string.Format(CultureInfo.InvariantCulture, 
                            "<And><{0}><FieldRef Name='{1}' LookupValue='TRUE' /><Value Type='Text'>{2}</Value></{0}>{3}</And>",
                                fieldOperator, fieldName, fieldValue, whereClause);
                    }
                    else
                    {
                        whereClause = string.Format(CultureInfo.InvariantCulture,
                            "<And><{0}><FieldRef Name='{1}' /><Value Type='{2}'>{3}</Value></{0}>{4}</And>", fieldOperator, fieldName, fieldType, fieldValue, whereClause);
                    }
                }
                else
                {
                    if (string.Equals(fieldType, SPFieldType.Lookup.ToString(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        whereClause = string.Format(CultureInfo.InvariantCulture,
                            "<{0}><FieldRef Name='{1}' LookupValue='TRUE' /><Value Type='Text'>{2}</Value></{0}>", fieldOperator, fieldName, fieldValue);
                    }
                    else
                    {
                        whereClause = string.Format(CultureInfo.InvariantCulture,
                        "<{0}><FieldRef Name='{1}' /><Value Type='{2}'>{3}</Value></{0}>", fieldOperator, fieldName, fieldType, fieldValue);
                    }
                }

                fieldOperator = Page.Request.QueryString[_getQueryString(string.Format(CultureInfo.InvariantCulture, "FO{0}", ++counter))];
                fieldName = Page.Request.QueryString[_getQueryString(string.Format(CultureInfo.InvariantCulture, "FF{0}", counter))];
                fieldType = Page.Request.QueryString[_getQueryString(string.Format(CultureInfo.InvariantCulture, "FT{0}", counter))];
                fieldValue = Page.Request.QueryString[_getQueryString(string.Format(CultureInfo.InvariantCulture, "FV{0}", counter))];
            }

            // Each base64 FAn value, decoded as UTF-8, is inserted as raw CAML ahead of the clause
            // so far, inside an <And>. Values that fail to decode are skipped. Reading stops at
            // the first missing FAn.
            fieldName = Page.Request.QueryString[_getQueryString("FA1")];
            counter = 1;
            while (fieldName != null)
            {
                try
                {
                    item = Encoding.UTF8.GetString(Convert.FromBase64String(fieldName));
                    if (whereClause.Length > 0)
                        whereClause = string.Format(CultureInfo.InvariantCulture, "<And>{0}{1}</And>", item, whereClause);
                    else
                        whereClause = item;
                }
                catch { }

                fieldName = Page.Request.QueryString[_getQueryString(string.Format(CultureInfo.InvariantCulture, "FA{0}", ++counter))];
            }

            if (whereClause.Length > 0)
                return whereClause;
            else
                return string.Empty;
        }

        /// <summary>
        /// TryParse fails on null, empty, non-numeric or out-of-range text, and all of those give
        /// 0.
        /// </summary>
        private static int ParseInteger(string val)
        {
            int i = 0;
            if (Int32.TryParse(val, out i))
                return i;
            return 0;
        }

        /// <summary>
        /// Paging parameters reach the XSL only when enablePaging is true. PageIndex is one-based
        /// (page number plus 1), TotalRecords is the row count before slicing, and PageSize is the
        /// raw string. The base parameters are added afterwards.
        /// </summary>
        protected override void ModifyXsltArgumentList(ArgumentClassWrapper argList)
        {
            if (Convert.ToBoolean(enablePaging))
            {
                argList.AddParameter("EnablePaging", "", enablePaging);
                argList.AddParameter("TotalRecords", "", _recordCount);
                argList.AddParameter("PageSize", "", customPageSize);
                argList.AddParameter("PagingContainerID", "", PagingContainerID);
                argList.AddParameter("CBQQualifier", "", CBQOQualifier);
                argList.AddParameter("PageIndex", "", _pageNumber + 1);
            }

            base.ModifyXsltArgumentList(argList);
        }

        /// <summary>
        /// True only when the base property is empty and the custom one has a value, so values
        /// already on the base part are never overwritten.
        /// </summary>
        private bool isUpgradeNeeded(string customField, string baseField)
        {
            return ( string.IsNullOrEmpty(baseField) && !string.IsNullOrEmpty(customField) );
        }

        /// <summary>
        /// Copies each custom property into its empty base counterpart and sets SaveProperties so
        /// that the change is persisted. The two XSL link getters never return empty, so an empty
        /// base link always receives either the override or the default path.
        /// </summary>
        private void _upgradeWebPartProperties()
        {
            if ( isUpgradeNeeded(this.customAdditionalFilterFields, AdditionalFilterFields) )
            {
                AdditionalFilterFields = this.customAdditionalFilterFields;
                this.SaveProperties = true;
            }
            if ( isUpgradeNeeded(this.customAdditionalGroupAndSortFields, AdditionalGroupAndSortFields) )
            {
                AdditionalGroupAndSortFields = this.customAdditionalGroupAndSortFields;
                this.SaveProperties = true;
            }
            if ( isUpgradeNeeded(this.customDataColumnRenames, DataColumnRenames) )
            {
                DataColumnRenames = this.customDataColumnRenames;
                this.SaveProperties = true;
            }
            if ( isUpgradeNeeded(this.customListsOverride, ListsOverride) )
            {
                ListsOverride = this.customListsOverride;
                this.SaveProperties = true;
            }
            if ( isUpgradeNeeded(this.customQueryOverride, QueryOverride) )
            {
                QueryOverride = this.customQueryOverride;
                this.SaveProperties = true;
            }
            if ( isUpgradeNeeded(this.customViewFieldsOverride, CommonViewFields) )
            {
                CommonViewFields = this.customViewFieldsOverride;
                this.SaveProperties = true;
            }
            if ( isUpgradeNeeded(this.MainXslLinkOverride, MainXslLink) )
            {
                MainXslLink = this.MainXslLinkOverride;
                this.SaveProperties = true;
            }
            if ( isUpgradeNeeded(this.ItemXslLinkOverride, ItemXslLink) )
            {
                ItemXslLink = this.ItemXslLinkOverride;
                this.SaveProperties = true;
            }
        }

        /// <summary>
        /// Builds the query used for this request: an OrderBy from the query string, followed by
        /// QueryOverride or, if that is empty, customQueryOverride. It then merges in the filter
        /// and, when useQueryString is set, substitutes {key} tokens. The result replaces
        /// QueryOverride, so a second call in one request would add the OrderBy and filter again.
        /// </summary>
        public void OverwriteQuery()
        {
            string strCopyQueryOverride;
            if (!string.IsNullOrEmpty(QueryOverride))
                strCopyQueryOverride = string.Format(CultureInfo.InvariantCulture, "{0}{1}",
                    this._getSortingData(), this.QueryOverride);
            else
                strCopyQueryOverride = string.Format(CultureInfo.InvariantCulture, "{0}{1}",
                    this._getSortingData(), this.customQueryOverride);

            strCopyQueryOverride = this._getFilteringData(strCopyQueryOverride);
            // Token replacement needs a non-null QueryOverride. Each query-string value is
            // HTML-encoded before it is substituted; for example, {Dept} with ?Dept=A%26B gives
            // A&amp;B.
            if (QueryOverride != null && useQueryString)
            {
                 foreach (string key in this.Context.Request.QueryString.Keys)
                 {
                     strCopyQueryOverride = strCopyQueryOverride.Replace("{" + key + "}", System.Web.HttpUtility.HtmlEncode(this.Context.Request.QueryString[key]));
                 }
            }
            this.QueryOverride = strCopyQueryOverride;
        }

        /// <summary>
        /// Returns only the current page's rows, in a table with the same schema. With page size 10
        /// and _pageNumber 2, rows 20 to 29 are copied. With only 25 rows, endPos is clamped to 25
        /// and rows 20 to 24 are copied. A start at or beyond the row count returns an empty table.
        /// </summary>
        protected DataTable _processData(DataTable dt)
        {
            //Create a copy of the data table.
            DataTable dTable = dt.Clone();

            //Start & End position of the current Page.
            int startPos = _pageNumber * _pageSize;
            int endPos = startPos + _pageSize;

            _recordCount = dt.Rows.Count;

            if (endPos >= dt.Rows.Count)
                endPos = dt.Rows.Count;

            //Return the filtered table if the start position is not falling outside the table.
            if (startPos < dt.Rows.Count)
            {
                for (int i = startPos; i < endPos; i++)
                    dTable.ImportRow(dt.Rows[i]);
            }

            return dTable;
        }

        #region IWebEditable Members

        /// <summary>
        /// Supplies two editor parts whose IDs are built from this part's ID, so each instance's
        /// editors have distinct IDs.
        /// </summary>
        EditorPartCollection IWebEditable.CreateEditorParts()
        {
            EditorPart[] _editors = { new CBQOverrideToolPart(), new CBQOverridePropertiesToolPart() };

            _editors[0].ID = ID + "_CBQOverrideToolPart";
            _editors[1].ID = ID + "_CBQOverridePropertiesToolPart";

            return new EditorPartCollection(_editors);
        }

        /// <summary>
        /// The editor parts edit this web part object itself.
        /// </summary>
        object IWebEditable.WebBrowsableObject
        {
            get
            {
                return this;
            }
        }

        #endregion

        #region IContentQuery Members

        /// <summary>
        /// Set through the web part connection. It stays null when no provider is connected, and
        /// CreateChildControls then keeps the current query.
        /// </summary>
        private IContentQueryConnection _contentQuery = null;

        /// <summary>
        /// Consumer endpoint. It only stores the provider; the CAMLQuery is read later, in
        /// CreateChildControls.
        /// </summary>
        [ConnectionConsumer("Content Query",
            "Get Content Query From a Content Query Provider")]
        public void GetContentQueryFromProvider(IContentQueryConnection contentQuery)
        {
            this._contentQuery = contentQuery;
        }
        #endregion
    }
}
