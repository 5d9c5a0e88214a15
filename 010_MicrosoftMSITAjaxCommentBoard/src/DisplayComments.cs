using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Configuration;
using System.Web;
using System.Xml;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Xsl;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using System.Xml.XPath;
using System.IO;
using Microsoft.MSIT.Ratings;
using System.IO.Compression;
using System.Reflection;
using Microsoft.MSIT.AjaxCommentBoard.Properties;
using System.Diagnostics;
using System.Security.Principal;
using System.Security.Policy;
namespace Microsoft.MSIT.AjaxCommentBoard
{
    /// <summary>
    /// Webpart which defines a section to show posted comments and also CSS styles and XSL property.
    /// </summary>
    public class DisplayComments : WebPart, IAjaxCommentConnection, IResultsProvider
    {
        #region Private Fields

        /// <summary>
        /// Xsl Property
        /// </summary>
        private string _xsl = string.Empty;

        /// <summary>
        /// AnonymousJS Property
        /// </summary>
        private string _anonymousJS = string.Empty;

        /// <summary>
        /// ListName Property
        /// </summary>
        private string _listName = string.Empty;

        /// <summary>
        /// Total number of result rows
        /// </summary>
        protected int _total = -1;

        /// <summary>
        /// Maximum number of rows per page result.
        /// </summary>
        protected const int ROW_LIMIT = 100;

        /// <summary>
        /// Maximum number of rows per page result. 
        /// Default = ROW_LIMIT = 100
        /// </summary>
        protected int _rowLimit = ROW_LIMIT;

        /// <summary>
        /// Number of page links
        /// </summary>
        protected int _resultPaging = RESULTS_PAGING;

        /// <summary>
        /// Total number of pages.
        /// Default = 3.
        /// </summary>
        protected const int RESULTS_PAGING = 3;

        /// <summary>
        /// Hidden Pagination Style
        /// </summary>
        protected bool _displayPagination = true;

        /// <summary>
        /// Hidden Sorting Style
        /// </summary>
        protected bool _displaySorting = true;

        /// <summary>
        /// Hidden Pagination Css
        /// </summary>
        protected string _paginationCss = Resources.ResultsWebPart_PaginationCss;

        /// <summary>
        /// Hidden Sort Column
        /// </summary>
        private string _sortColumns = "Created";

        /// <summary>
        /// sharepoint list name that is used by default.
        /// </summary>
        private const string DEFAULT_LIST = "AjaxCommentBoardList";

        /// <summary>
        /// Control to display the literal
        /// </summary>
        protected System.Web.UI.WebControls.Literal _lit;

        /// <summary>
        /// Hidden Field to store XSLT
        /// </summary>
        protected System.Web.UI.WebControls.HiddenField _hiddenXsl;

        /// <summary>
        /// DataTable for display
        /// </summary>
        private DataTable _resultsData;

        /// <summary>
        /// Current Page
        /// Useful in determine which paging is the current selected
        /// </summary>
        protected System.Web.UI.WebControls.HiddenField _currentPage;

        /// <summary>
        /// Hidden Discussion Sort Control
        /// </summary>
        protected AjaxCommentSortControl _discussionSortctrl;

        /// <summary>
        /// Hidden Discussion Result Control
        /// </summary>
        protected AjaxCommentResults _discussionResultsctrl;

        /// <summary>
        /// Hidden Discussion Page Control
        /// </summary>
        protected PageControl _discussionPagectrl;

        /// <summary>
        /// Hidden Discussion Page Control For Lower Sort Control
        /// </summary>
        protected PageControl _bottomdiscussionPagectrl;

        /// <summary>
        /// Hidden field to store total rows
        /// </summary>
        protected System.Web.UI.WebControls.HiddenField _hiddenTotalRows;

        /// <summary>
        /// Hidden field to store page results
        /// </summary>
        protected System.Web.UI.WebControls.HiddenField _hiddenResultPaging;

        /// <summary>
        /// Hidden field to store page results
        /// </summary>
        protected System.Web.UI.WebControls.HiddenField _hiddenRowLimit;

        /// <summary>
        /// Hidden container to store record identifier name
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlGenericControl _span;
        
        /// <summary>
        /// Query string argument name which holds the record identifier
        /// </summary>
        private string _identifierArgName;

        /// <summary>
        /// Javascript field to record record identifier name
        /// </summary>
        protected System.Web.UI.WebControls.Literal _recordIdentifierName;

        #endregion

        #region Public Webpart Properties

        /// <summary>
        /// result webpart client id
        /// </summary>
        public string ResultsWebpartId
        {
            get
            {
                // Used as the suffix of the client object name Comment{ClientID}, so it must stay
                // a valid script identifier fragment.
                return this.ClientID;
            }
        }

        /// <summary>
        /// Current page, If current page is null, throw exception
        /// </summary>
        public int CurrentPage
        {
            get
            {
                // Throws if read before CreateChildControls has created the hidden field.
                if (_currentPage == null) { throw new ArgumentNullException("_currentPage"); }
                // An empty value means page 1; a non-numeric value makes Int32.Parse throw
                // FormatException.
                if (!String.IsNullOrEmpty(_currentPage.Value))
                {
                    return Int32.Parse(_currentPage.Value);
                }
                return 1;
            }
            set
            {
                // Ignored until the hidden field exists, which is why CreateChildControls sets it
                // only after creating the field.
                if (_currentPage != null)
                {
                    _currentPage.Value = value.ToString();
                }
            }
        }

        /// <summary>
        /// Total Rows
        /// </summary>
        public int TotalRows
        {
            // -1 until getData runs in OnLoad; after that it is the count of all matched rows, not
            // only the current page.
            get { return _total; }
        }

        /// <summary>
        /// Target Sharepoint list
        /// </summary>
        [WebBrowsable(true)]
        [Personalizable(PersonalizationScope.Shared)]
        [WebDisplayName("Enter to override default list")]
        public string ListName
        {
            get
            {
                return _listName;
            }

            set
            {
                _listName = value;
            }
        }

        /// <summary>
        /// Sort Columns
        /// Errors happen for following:
        /// - sort columns is null/empty
        /// - sort columns not part of the sharepoint fields
        /// </summary>
        [WebBrowsable(true)]
        [WebDisplayName("Sort Columns")]
        [Personalizable(PersonalizationScope.Shared)]
        public string SortColumns
        {
            get { return _sortColumns; }
            set
            {
                // Validation runs only in edit form mode. In any other mode the value, including
                // null, is stored unchecked.
                if (!String.IsNullOrEmpty(value) && SPContext.Current.FormContext.FormMode == Microsoft.SharePoint.WebControls.SPControlMode.Edit)
                {
                    // A value that passes validation is stored trimmed.
                    value = value.Trim();
                    char[] delim = {';'};
                    string[] sortColumns = value.Split(delim, StringSplitOptions.RemoveEmptyEntries);
                    SPSite curSite = SPContext.Current.Site;
                    SPWeb curWeb = null;
                    SPList ajaxCommentBoardList = getList(curSite,out curWeb);
                    foreach (string column in sortColumns)
                    {
                        // Every name must be an existing, sortable field of the list; otherwise
                        // the throw leaves the previous value in place.
                        if (!ajaxCommentBoardList.Fields.ContainsField(column) || !ajaxCommentBoardList.Fields.GetField(column).Sortable)
                        {
                            throw new Exception("Error with sort columns.");
                        }
                    }
                }
                _sortColumns = value;
            }
        }

        /// <summary>
        /// Display Paginatation Style
        /// </summary>
        [WebBrowsable(true)]
        [Personalizable(PersonalizationScope.Shared, true)]
        [WebDisplayName("Display Pagination")]
        [WebDescription("Specifies either pagination control is being displayed or not.")]
        public bool DisplayPagination
        {
            get { return _displayPagination; }
            set { _displayPagination = value; }
        }

        /// <summary>
        /// Display Sorting Style
        /// </summary>
        [WebBrowsable(true)]
        [Personalizable(PersonalizationScope.Shared, true)]
        [WebDisplayName("Display Sorting")]
        [WebDescription("Specifies either sorting control is being displayed or not.")]
        public bool DisplaySorting
        {
            get { return _displaySorting; }
            set { _displaySorting = value; }
        }

        /// <summary>
        /// Css for pagination control
        /// </summary>
        [WebBrowsable(true)]
        [Personalizable(PersonalizationScope.Shared, true)]
        [WebDisplayName("Pagination Css Class")]
        [WebDescription("The class name for the pagination control")]
        public string PaginationCss
        {
            get
            {
                return _paginationCss;
            }
            set
            {
                _paginationCss = value;
            }
        }

        /// <summary>
        /// How many paging to go through for Result Paging
        /// </summary>
        [WebBrowsable(true)]
        [Personalizable(PersonalizationScope.Shared, true)]
        [WebDisplayName("Results Paging")]
        [WebDescription("Maximum number of page links")]
        public int ResultsPaging
        {
            get
            {
                return _resultPaging;
            }
            set
            {
                _resultPaging = value;
            }
        }

        /// <summary>
        /// Specifies number of rows per result page.
        /// </summary>
        [WebBrowsable(true)]
        [Personalizable(PersonalizationScope.Shared, true)]
        [WebDisplayName("Row Limit")]
        [WebDescription("Specifies number of rows per result page.")]
        public int RowLimit
        {
            get { return _rowLimit; }
            set
            {
                // Zero resets to ROW_LIMIT (100); any other value, including negative ones, is
                // stored as given.
                if (value == 0)
                {
                    _rowLimit = ROW_LIMIT;
                }
                else
                {
                    _rowLimit = value;
                }
            }
        }

        /// <summary>
        /// Identifier Argument for parsing GUID from search result actions to other pages that requires opening a record by GUID.
        /// </summary>
        [WebBrowsable(true)]
        [Personalizable(PersonalizationScope.Shared)]
        [WebDisplayName("Record Id Query string Argument Name")]
        public string IdentifierArgumentName
        {
            get { return _identifierArgName; }
            set { _identifierArgName = value; }
        }

        /// <summary>
        /// Xsl
        /// </summary>
        [Personalizable(PersonalizationScope.Shared, true)]
        public string Xsl
        {
            get
            {
                return _xsl;
            }

            set
            {
                _xsl = value;
            }
        }

        /// <summary>
        /// Anonymous Disable JS (Anonymous Disable for this case)
        /// </summary>
        [Personalizable(PersonalizationScope.Shared, true)]
        public string AnonymousJS
        {
            get
            {
                return _anonymousJS;
            }

            set
            {
                _anonymousJS = value;
            }
        }
        #endregion

        #region Connect and get available connetion
        /// <summary>
        /// Get available connetion
        /// </summary>
        /// <returns>Available connection interface</returns>
        [ConnectionProvider("Send Configuration to get Discussion Comments", AllowsMultipleConnections = false)]
        public IAjaxCommentConnection ProvideDiscussionResultsControls()
        {
            // This part is its own connection provider and allows a single connection.
            return this;
        }
        #endregion
        #region Private Method
        /// <summary>
        /// get sharepoint list user sets to store records
        /// if ListName is empty, we use the default list "AjaxCommentBoardList" of the root web
        /// </summary>
        /// <param name="site">Current sharepoint site</param>
        /// <param name="web">Root web</param>
        /// <returns>List user sets</returns>
        private SPList getList(SPSite site, out SPWeb web)
        {
            SPList list = null;
            // An empty ListName uses the default list on the root web; otherwise the named list is
            // looked up on the current web.
            if (String.IsNullOrEmpty(_listName))
            {
                //use rootweb for default value
                web = site.RootWeb;
                // Unlike the named-list branch, a lookup failure for the default list is not
                // caught here.
                list = web.Lists[DEFAULT_LIST];
            }
            else
            {
                web = SPContext.Current.Web;
                try
                {
                    list = web.Lists[_listName];
                }
                catch (Exception ex)
                {
                    // After logging, null is returned for the list.
                    Microsoft.MSIT.Ratings.Utility.Log(EventLogEntryType.Error, "The list AjaxCommentBoardList needs to exist with permissions set as contributor for all users. " + ex.ToString());
                }
            }
            return list;
        }

        /// <summary>
        /// get internal name of first sort column
        /// </summary>
        /// <param name="list">List holding the comments</param>
        /// <returns>Internal name of the first sort column</returns>
        private string getSortColumnInternalName(SPList list)
        {
            string sortColumnInternalName = string.Empty;

            try
            {
                // Only the first column is used for the query, and getData orders by it
                // descending.
                if (!String.IsNullOrEmpty(SortColumns))
                {
                    char[] delim = { ';' };
                    string[] disColumns = _sortColumns.Split(delim, StringSplitOptions.RemoveEmptyEntries);
                    // The Fields indexer matches by display name, while the CAML FieldRef needs
                    // the internal name.
                    sortColumnInternalName = list.Fields[disColumns[0]].InternalName;
                }
                else
                {
                    // With no sort columns the sort drop-down is hidden.
                    _discussionSortctrl.Visible = false;
                }
            }
            catch
            {
            }
            // Any failure yields an empty name, so the OrderBy element ends up empty.
            return sortColumnInternalName;
        }


        /// <summary>
        /// Get data from sharepoint list to show
        /// </summary>
        /// <returns>Data results to populate</returns>
        private DataTable getData()
        {
            DataTable results = new DataTable();
            // AbsolutePath excludes the query string, so comments are keyed by page path alone.
            string url = HttpContext.Current.Request.Url.AbsolutePath;
            string discussionId = HttpContext.Current.Request.QueryString[_identifierArgName];
            int id = 0;
            //get real id
            try
            {
                if (!String.IsNullOrEmpty(discussionId))
                {
                    // A non-integer value is logged and id stays 0 while discussionId is still
                    // non-empty, so "?id=abc" filters on RecordId 0.
                    id = Int32.Parse(discussionId);
                }
            }
            catch (Exception ex)
            {
                Microsoft.MSIT.Ratings.Utility.Log(EventLogEntryType.Error, "Error: Query String Parameter value expected type integer. " + ex.ToString());
            }
            SPSite curSite = SPContext.Current.Site;
            SPWeb curWeb = null;
            SPListItemCollection items = null;
            SPList ajaxCommentBoardList = getList(curSite, out curWeb);
            string sortColumeInternalName = getSortColumnInternalName(ajaxCommentBoardList);
            StringBuilder builder = new StringBuilder();
            builder.Append("<OrderBy>");
            // An empty name produces "<OrderBy></OrderBy>".
            if (!string.IsNullOrEmpty(sortColumeInternalName))
            {
                builder.Append(" <FieldRef Name=\"" + sortColumeInternalName + "\" Ascending=\"false\"/>");
            }
            builder.Append("</OrderBy>");
            builder.Append("<Where>");
            if (String.IsNullOrEmpty(discussionId))
            {
                builder.Append(" <Eq>");
                builder.Append(" <FieldRef Name=\"ArticleUrl\" />");
                // Escaping XML special characters in the path keeps the CAML well-formed.
                builder.Append(" <Value Type=\"Note\">" + System.Security.SecurityElement.Escape(url) + "</Value>");
                builder.Append(" </Eq>");
            }
            else
            {
                builder.Append(" <And>");
                builder.Append(" <Eq>");
                builder.Append(" <FieldRef Name=\"ArticleUrl\" />");
                builder.Append(" <Value Type=\"Note\">" + System.Security.SecurityElement.Escape(url) + "</Value>");
                builder.Append(" </Eq>");
                builder.Append(" <Eq>");
                builder.Append(" <FieldRef Name=\"RecordId\" />");
                // id is an int, so it needs no escaping.
                builder.Append(" <Value Type=\"Note\">" + id + "</Value>");
                builder.Append(" </Eq>");
                builder.Append(" </And>");
            }
            builder.Append("</Where>");

            string camlQuery = builder.ToString();
            SPQuery query = new SPQuery();
            query.Query = camlQuery;
            items = ajaxCommentBoardList.GetItems(query);
            // GetDataTable is only called when there are items; otherwise results stays an empty
            // table with no columns.
            if (items.Count > 0)
            {
                results = items.GetDataTable();
            }
            _total = results.Rows.Count;

            //return correct portion of results
            DataTable resultsPerPage = results.Clone();
            // For example, CurrentPage 2 with RowLimit 100 copies rows 100 to 199, capped at
            // _total. A page past the end gives an empty table with the same schema, since Clone
            // copies the schema.
            for (int i = (CurrentPage - 1) * RowLimit; (i < (CurrentPage) * RowLimit && i < _total); i++)
            {
                resultsPerPage.ImportRow(results.Rows[i]);
            }
            return resultsPerPage;
        }

        #region Result Xsl Transformer

        /// <summary>
        /// RenderXml method
        /// </summary>
        private void renderXml()
        {
            // Any exception while writing or transforming is swallowed, leaving DisplaySpan
            // unchanged.
            try
            {
                if (!String.IsNullOrEmpty(_xsl))
                {
                    StringReader srdr = null;
                    MemoryStream memStream = null;
                    StringWriter writer = new StringWriter();
                    // Element names in the XML come from the table name "Comments" set in OnLoad,
                    // so the XSL must match that name.
                    _resultsData.WriteXml(writer);
                    XmlReader xmlReader = XmlReader.Create(new StringReader(writer.ToString()));
                    XPathDocument xPathDoc1 = new XPathDocument(xmlReader);

                    XslCompiledTransform xslt = new XslCompiledTransform();
                    srdr = new StringReader(_xsl);
                    XmlReader xtr = XmlReader
                        .Create(srdr);
                    xslt.Load(xtr);
                    memStream = new MemoryStream();
                    xslt.Transform(xPathDoc1, null, memStream);
                    // Rewinding to the start is needed before reading; otherwise ReadToEnd would
                    // return nothing.
                    memStream.Position = 0;
                    StreamReader reader = new StreamReader(memStream);

                    // The transform output is inserted as raw HTML.
                    _discussionResultsctrl.DisplaySpan.InnerHtml = reader.ReadToEnd();

                }
                else
                {
                    // InnerText is HTML-encoded, unlike the transformed output above.
                    _discussionResultsctrl.DisplaySpan.InnerText = "Configure XSL to view the results";
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
        #endregion

        #region WebPart Handling Events

        /// <summary>
        /// OnInit handler, let it create child controls before OnLoad
        /// </summary>
        /// <param name="e">Event Args</param>
        protected override void OnInit(EventArgs e)
        {
            //Let the control tree create before OnLod
            EnsureChildControls();
        }

        /// <summary>
        /// OnLoad handler, get the rows of the current page into a data table
        /// </summary>
        /// <param name="e">Event Args</param>
        protected override void OnLoad(EventArgs e)
        {
            // CreateChildControls must already have run, which OnInit ensures, because getData
            // reads _currentPage and may hide _discussionSortctrl.
            _resultsData = getData();
            // Set after getData because the returned table carries whatever name its source had.
            _resultsData.TableName = "Comments";
        }

        #region CreateChildControls
        /// <summary>
        /// CreateChildControl handler, put discuss controls, buttons in, and register a user control as custom control
        /// </summary>
        protected override void CreateChildControls()
        {
            //HiddenField contains current page
            _currentPage = new HiddenField();
            _currentPage.ID = "__CURRENTPAGE__";
            // The default page is 1; the CurrentPage setter only takes effect once the field
            // exists.
            CurrentPage = 1;
            Controls.Add(_currentPage);
           
            //Hidden PageControl
            _discussionPagectrl = new PageControl();
            _discussionPagectrl.Visible = DisplayPagination;
            Controls.Add(_discussionPagectrl);

            //Load Comment Sort Control
            _discussionSortctrl = (AjaxCommentSortControl)Page.LoadControl(Utility.GetCTRLPath(SPContext.Current) + "Skins/AjaxCommentBoard/AjaxCommentSortControl.ascx");
            if (null != _discussionSortctrl)
            {
                _discussionSortctrl.ID = "DiscussionSort";
                _discussionSortctrl.Visible = DisplaySorting;
                Controls.Add(_discussionSortctrl);
            }

            //Load Comment Result Control
            _discussionResultsctrl = (AjaxCommentResults)Page.LoadControl(Utility.GetCTRLPath(SPContext.Current) + "Skins/AjaxCommentBoard/AjaxCommentResults.ascx");
            if (null != _discussionResultsctrl)
            {
                _discussionResultsctrl.ID = "DiscussionResult";
                Controls.Add(_discussionResultsctrl);
            }

            //Hidden field to store number of total rows
            _hiddenTotalRows = new HiddenField();
            _hiddenTotalRows.ID = "__TOTAL__";
            Controls.Add(_hiddenTotalRows);

            //Hidden field to store number of pages
            _hiddenResultPaging = new HiddenField();
            _hiddenResultPaging.ID = "__RESULTSPAGING__";
            // Also set in OnPreRender, so a change made after creation is still rendered.
            _hiddenResultPaging.Value = this.ResultsPaging.ToString();
            Controls.Add(_hiddenResultPaging);

            //Hidden field to store number of rows per result page
            _hiddenRowLimit = new HiddenField();
            _hiddenRowLimit.ID = "__ROWLIMIT__";
            _hiddenRowLimit.Value = this.RowLimit.ToString();
            Controls.Add(_hiddenRowLimit);

            //Load Bottom Pagination Control
            _bottomdiscussionPagectrl = new PageControl();
            _bottomdiscussionPagectrl.ID = "BottomPaging";
            _bottomdiscussionPagectrl.Visible = DisplayPagination;
            Controls.Add(_bottomdiscussionPagectrl);
        }
        #endregion
        /// <summary>
        /// OnPreRender handler, Set the number of total rows, page info, binding control parameters, and register little JS
        /// </summary>
        /// <param name="e">Event Args</param>
        protected override void OnPreRender(EventArgs e)
        {
            //Set total rows
            _hiddenTotalRows.Value = this.TotalRows.ToString();

            //Set result paging
            _hiddenResultPaging.Value = this.ResultsPaging.ToString();

            //Set row limit
            _hiddenRowLimit.Value = this.RowLimit.ToString();

            // Needs _resultsData from OnLoad and _discussionResultsctrl from CreateChildControls.
            renderXml();

            //Laying out some ECMAScrip piece we need at client side:
            //if user is anonymous, we can't post yet, set the JS function pointer
            StringBuilder strBuilder = new StringBuilder();
            // AnonymousJS is inserted verbatim as a function body; an empty value gives
            // "function() {}".
            strBuilder.Append("function() {");
            strBuilder.Append(AnonymousJS);
            strBuilder.Append("}");

            //When user want to post, we will bind "Comment+result webpart ClientID"Display.AddComment to the button
            string strScript = "<script>\r\n" +
                "                            var Comment{0}=new AjaxCommentDisplayObject();\r\n" +
                "                            Comment{0}.InitDisplayWebpart('{1}','{2}','{0}');\r\n" +
                "                            Comment{0}.ReplaceAnonymous ={3}\r\n" +
                "                            Comment{0}.ReplaceAnonymous();\r\n" +
                "                    </script>";

            // A new literal is added on every PreRender.
            _recordIdentifierName = new Literal();
            // Encoding keeps quotes in the argument name from ending the script string.
            _recordIdentifierName.Text = String.Format("<Script> var _recordIdentifierName = '{0}'; </Script>", SPHttpUtility.EcmaScriptStringLiteralEncode(_identifierArgName));
            Controls.Add(_recordIdentifierName);
            
            Literal lt = new Literal();
            // {0} is the unencoded ClientID used inside script identifiers, {1} and {2} are
            // encoded string literals, and {3} is the function assigned to ReplaceAnonymous.
            lt.Text = String.Format(strScript, ResultsWebpartId, SPHttpUtility.EcmaScriptStringLiteralEncode(ListName), SPHttpUtility.EcmaScriptStringLiteralEncode(SPContext.Current.Web.ServerRelativeUrl), strBuilder.ToString());
            Controls.Add(lt);
        }
        #endregion

        #region EditorPartCollection
        /// <summary>
        /// Create edit part of web part which is composed of 2 edit part, 2 Tool part (We need a Tool part to load the skin which implement IToolpartSkin, and under IToolpartSkin, implements 2 way binding to legacy string). 2 legacy string are Xsl and AnonymousJS.
        /// </summary>
        /// <returns>EditorPartCollection</returns>
        public override EditorPartCollection CreateEditorParts()
        {
            List<EditorPart> editorParts = new List<EditorPart>();
            // "Xsl" must match the property name exactly, because BasicEditToolPart finds it by
            // reflection.
            BasicEditToolPart basicPart1 = new BasicEditToolPart("Xsl", Resources.CommentBoard_XslSkinTitle, Resources.CommentBoard_XslButtonTitle);
            basicPart1.Title = "XSL Configuration";
            // An ID derived from this part's ID keeps the two editor parts' script function names
            // distinct.
            basicPart1.ID = this.ID + "_editorCommentBoardPart1";

            editorParts.Add(basicPart1);

            // "AnonymousJS" must match the property name exactly, for the same reflection lookup.
            BasicEditToolPart basicPart2 = new BasicEditToolPart("AnonymousJS", Resources.CommentBoard_AnonymousJsSkinTitle, Resources.CommentBoard_AnonymousJsButtonTitle);
            basicPart2.Title = "Replace Anonymous JS";
            basicPart2.ID = this.ID + "_editorCommentBoardPart2";

            editorParts.Add(basicPart2);

            return new EditorPartCollection(editorParts);
        }
        #endregion
    }
}
