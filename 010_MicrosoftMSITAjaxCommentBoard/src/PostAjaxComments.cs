using System;
using System.Web;
using System.IO;
using System.Web.SessionState;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Administration;
using System.Xml;
using System.Data;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Text;
using Microsoft.Office.Server.UserProfiles;
using Microsoft.Office.Server;
using System.Diagnostics;
using System.Globalization;


namespace Microsoft.MSIT.AjaxCommentBoard
{
    /// <summary>
    /// This Class is responsible for the server operations.
    /// It posts comments or returns the discussion results back
    /// to the client.
    /// </summary>
    public class PostAjaxComments : IHttpHandler, IRequiresSessionState 
     {
        #region Members

        /// <summary>
        /// The handler is not reusable, so these fields hold state for a single request only.
        /// </summary>
        private string _listName;
        private string _webRelativeURL;
        private string _requestType;
        private string _xsl = string.Empty;
        private string _sortColumn;
        private string _sortType; 
        private int    _currentPage = 1;
        private int   _rowLimit =100;
        private string _articleURL;
        private string _recordIdentifier = string.Empty;
        private string _recordValue = string.Empty;
        private SPList _spList;
        private string _userAccount;
        private string _userSipAddress;
        private int totalRows;

        #endregion

        /// <summary>
        /// This function wraps the return value from server in JSError element, used
        /// when we return error messages from the server.
        /// </summary>
        /// <param name="errorNumber"> number to be returned </param>
        /// <param name="errorMsg"> message to return back </param>
        /// <returns></returns>
        private static string JSError(int errorNumber, string errorMsg)
        {
            // Writes the number and the message into fixed elements. The caller sets the HTTP
            // status separately.
            return string.Format(CultureInfo.InvariantCulture, "<AjaxCommentBoardError><number>{0}</number><message>{1}</message></AjaxCommentBoardError>", errorNumber, errorMsg);
        }

        /// <summary>
        /// This object calls the method to post the comments or sends the 
        /// discussion results, using the request type specified in the
        /// querstring.
        /// </summary>
        /// <param name="context"> context of the page </param>
        void IHttpHandler.ProcessRequest(HttpContext context)
        {
            try
            {
                // The form digest is checked before any input is read. On failure the response is
                // a 500 XML error and nothing else runs.
                SPContext.Current.Web.ValidateFormDigest();
            }
            catch (SPException ex)
            {
                Microsoft.MSIT.Ratings.Utility.Log(EventLogEntryType.Error, "Error code 4004. Form validation failed to validate." + ex.ToString());
                context.Response.Clear();
                context.Response.ContentType = "text/xml";
                context.Response.StatusCode = 500;
                context.Response.Write(JSError(500, ex.Message));
                return;
            }
            // RType is read from the query string only. Web, ListName, xsl and the identifier pair
            // come from the form. The Request indexer used below also searches cookies and server
            // variables.
            _requestType = context.Request.QueryString["RType"];
            _webRelativeURL = context.Request.Form["Web"];
            _listName = context.Request.Form["ListName"];
            _xsl = context.Request.Form["xsl"];
            _sortColumn = context.Request["SortColumn"];
            _recordIdentifier = context.Request.Form["IdentifierArgument"];
            _recordValue = context.Request.Form["IdentifierValue"];

            // The literal strings "null" and "undefined" count as missing, so sorting falls back
            // to Created.
            if (string.IsNullOrEmpty(_sortColumn) || _sortColumn.Equals("null", StringComparison.InvariantCultureIgnoreCase) || _sortColumn.Equals("undefined", StringComparison.InvariantCultureIgnoreCase))
            {
                _sortColumn = "Created";
            }
            // Any value other than "asc" or "desc" later produces an empty Ascending attribute in
            // the CAML.
            _sortType = context.Request["SortType"];
            if (string.IsNullOrEmpty(_sortType))
            {
                _sortType = "desc";
            }

            // The referrer's path is the article key: new comments are stored under it and queries
            // filter on it.
            _articleURL = context.Request.UrlReferrer.AbsolutePath.Trim();
            _userAccount = context.Request.ServerVariables["AUTH_USER"];

            // A non-numeric CurrentPage or RowLimit throws here, before either branch's try/catch.
            if (!String.IsNullOrEmpty(context.Request["CurrentPage"]))
            {
                _currentPage = Convert.ToInt32(context.Request["CurrentPage"]);
            }
            else
            {
                _currentPage = 1;
            }
            if (!String.IsNullOrEmpty(context.Request["RowLimit"]))
            {
                _rowLimit = Convert.ToInt32(context.Request["RowLimit"]);
            }
            else
            {
                _rowLimit = 100;
            }

            // Check the request type and post comments or generate discussions list
            // accordingly
            if (!string.IsNullOrEmpty(_requestType) && _requestType.Equals("postcomments", StringComparison.InvariantCultureIgnoreCase))
            {
                // These are created only on the anonymous path, so the finally block disposes them
                // instead of a using statement.
                SPSite newSite = null;
                SPWeb newWeb = null;
                try
                {
                    string anonymousVal = context.Request["Anonymous"];
                    using(SPSite systemSite = new SPSite(SPContext.Current.Site.Url))
                    {
                        using(SPWeb systemWeb = systemSite.OpenWeb(_webRelativeURL))
                        {
                            // The digest is checked again, this time against the web that was
                            // actually opened.
                            systemWeb.ValidateFormDigest();
                            // A missing value gives false. A value other than "true" or "false"
                            // throws FormatException, which the outer catch turns into a 500.
                            if (Convert.ToBoolean(anonymousVal))
                            {
                                // The system account's site and web stay open while the list is used below
                                newSite = new SPSite(systemWeb.Url, systemSite.SystemAccount.UserToken);
                                newWeb = newSite.OpenWeb();
                                _userAccount = string.Empty;
                                _userSipAddress = string.Empty;
                                _spList = this.getList(newWeb, _listName);
                            }
                            else
                            {
                                // When the current user is the system account, the author fields
                                // are left blank.
                                if (systemSite.SystemAccount.ID == systemWeb.CurrentUser.ID)
                                {
                                    _userAccount = string.Empty;
                                    _userSipAddress = string.Empty;
                                }
                                else
                                {
                                    // Any failure to read the profile is swallowed, and
                                    // _userSipAddress is then left unset.
                                    try
                                    {
                                            ServerContext serverContext = ServerContext.GetContext(systemSite);
                                            UserProfileManager profilemanager = new UserProfileManager(serverContext);
                                            UserProfile profile = profilemanager.GetUserProfile(_userAccount);
                                            _userSipAddress = profile["SPS-SipAddress"].Value.ToString();
                                    }
                                    catch { }
                                }

                                _spList = this.getList(systemWeb, _listName);
                            }

                            // The item is inserted before rendering, so the returned page already
                            // contains the new comment.
                            insertDiscussion(_spList, context);
                            string outputXml = string.Empty;
                            // With no XSL, resultHtml is empty and totalRows keeps its default of
                            // 0.
                            if (!string.IsNullOrEmpty(_xsl))
                                outputXml = renderXml(_spList);
                            context.Response.Clear();
                            context.Response.ContentType = "text/xml";

                            // totalNoRows is the count of all matching comments, not the rows on
                            // the current page.
                            context.Response.Write(string.Format(CultureInfo.InvariantCulture, "<AjaxCommentPostObject><resultHtml><![CDATA[{0}]]></resultHtml><totalNoRows>{1}</totalNoRows></AjaxCommentPostObject>", outputXml, totalRows));
                        }
                    }
                }
                catch (Exception ex)
                {
                    context.Response.Clear();
                    context.Response.ContentType = "text/xml";
                    context.Response.StatusCode = 500;
                    context.Response.Write(JSError(500, ex.Message));
                }
                finally
                {
                    if (newWeb != null) newWeb.Dispose();
                    if (newSite != null) newSite.Dispose();
                }
            }
            else if (!string.IsNullOrEmpty(_requestType) && _requestType.Equals("getcomments", StringComparison.InvariantCultureIgnoreCase))
            {
                try
                {
                    using (SPSite systemSite = new SPSite(SPContext.Current.Site.Url))
                    {
                        using (SPWeb systemWeb = systemSite.OpenWeb(_webRelativeURL))
                        {
                            _spList = this.getList(systemWeb, _listName);
                            string outputXml = renderXml(_spList);
                            context.Response.Clear();
                            context.Response.ContentType = "text/xml";

                            context.Response.Write(string.Format(CultureInfo.InvariantCulture, "<AjaxCommentDisplayObject><resultHtml><![CDATA[{0}]]></resultHtml><totalNoRows>{1}</totalNoRows></AjaxCommentDisplayObject>", outputXml, totalRows));
                        }
                    }
                }
                catch (Exception ex)
                {
                    context.Response.Clear();
                    context.Response.ContentType = "text/xml";
                    context.Response.StatusCode = 500;
                    context.Response.Write(JSError(500, ex.Message));
                }
            }
        }

        /// <summary>
        /// returns whether a request can be used again, not use in the case
        /// </summary>
        bool IHttpHandler.IsReusable
        {
            get
            {
                // False because the handler keeps per-request state in instance fields. Each
                // request needs its own instance.
                return false;
            }
        }

        /// <summary>
        /// return the list object for the list name.
        /// </summary>
        /// <param name="spWeb">the spweb object</param>
        /// <param name="listName">current listname</param>
        /// <returns></returns>
        private SPList getList(SPWeb spWeb, string listName)
        {
            SPList spList = null;
            // "_default_" always uses AjaxCommentBoardList on the root web, whichever web was
            // requested.
            if (listName.Equals("_default_"))
            {
                SPWeb rootWeb = spWeb.Site.RootWeb;
                spList = rootWeb.Lists["AjaxCommentBoardList"];
            }
            else
            {
                // A failed lookup is logged and null is returned. The caller's next use of the
                // list then throws, and its catch sends a 500.
                try
                {
                    spList = spWeb.Lists[listName];
                }
                catch (Exception exp)
                {
                    Microsoft.MSIT.Ratings.Utility.Log(EventLogEntryType.Error, "The list AjaxCommentBoardList needs to exist with permissions set as contributor for all users. " + exp.ToString());
                }
            }
            return spList;
        }

       
        /// <summary>
        /// inserts comments onto the discussion list.
        /// </summary>
        /// <param name="spList">spList object to be used</param>
        /// <param name="context">http context of the page</param>
        private void insertDiscussion(SPList spList, HttpContext context)
        {
            //Create a listItem Entry
            string comment = context.Request["CommentBody"];
            SPListItemCollection spListItems = spList.Items;
            SPListItem spListItem = spListItems.Add();
            spListItem["ArticleUrl"] = _articleURL;
            
            if (!string.IsNullOrEmpty(_recordIdentifier) && !string.IsNullOrEmpty(_recordValue))
            {
                // A non-numeric IdentifierValue throws here. The caller's catch turns that into a
                // 500.
                spListItem["RecordId"] =  int.Parse(_recordValue);
            }

            spListItem["DiscussionBody"] = comment;
            spListItem["DiscussionCreatedEmail"] = this._userSipAddress;
            spListItem["DiscussionCreatedAccount"] = this._userAccount;
            // Nothing is saved until Update runs.
            spListItem.Update();
        }


        /// <summary>
        /// This method returns the internal name for the sort column, used so
        /// that the user can see the display name in the skins and select 
        /// the sorting from the display name.
        /// </summary>
        /// <param name="list">current list object to be used</param>
        /// <param name="displayName"> display name</param>
        /// <returns></returns>
        private string getSortColumnInternalName(SPList list, string displayName)
        {
            string internalName = string.Empty;
            // Throws when no field has this display name. This surfaces as a 500 from the caller's
            // catch.
            internalName = list.Fields[displayName].InternalName;
            return internalName;
        }
        
        /// <summary>
        /// Creates the discussion board list. This method returns a chunk of XML which is to
        /// be sent over the client. The steps which are followed are:
        /// 1. Use SPQuery and add the default caml to query the list for all items for the listname
        /// and in the contest of the article.
        /// 2. Next we paginate the list to get only the selective number of comments.
        /// </summary>
        /// <param name="list">current list to be used</param>
        /// <returns></returns>
        private string renderXml(SPList list)
        {
            string ascValue = string.Empty;
            if (_sortType=="asc")
            {
                ascValue = "true";
            }
            else if  (_sortType=="desc")
            {
                ascValue = "false";
            }

            //Create a Strintg Reader object to read the bsae XSL to be used
            StringReader strRdr = null;

            //Create a Memory Strem to be used for transformation.
            MemoryStream memoryStream = null;
            DataTable dt = null;
            SPListItemCollection spListItemsCollection = null;

            // Form the CAML and SPQuery to be used for filtering the list.
            SPQuery qry;
            string CAML;
            CreateCamlQuery(list, ascValue, out qry, out CAML);
            // CreateCamlQuery only builds the string, so it must be assigned to the query here.
            qry.Query = CAML;

            //Get the list items
            spListItemsCollection = list.GetItems(qry);

            //Get the data table object with all the items filtered as required
            if (spListItemsCollection.Count > 0)
            {
                // GetDataTable returns null for an empty collection, so an empty table is built
                // instead.
                dt = spListItemsCollection.GetDataTable();
            }
            else
            {
                dt = new DataTable();
            }

            // Every matching item is fetched and paging is done in memory, so totalRows reflects
            // the whole result.
            totalRows = dt.Rows.Count;
            // Clone copies only the schema. "Comments" becomes the row element name that the XSL
            // sees.
            DataTable rsDT = dt.Clone();
            rsDT.TableName = "Comments";

            // Example: page 3 with a limit of 100 copies rows 200–299, stopping early at the row
            // count. A CurrentPage below 1 gives a negative start index, which throws.
            for (int index = ((_currentPage - 1) * _rowLimit); (index < (_currentPage * _rowLimit)) && (index < dt.Rows.Count); index++)
            {
                rsDT.ImportRow(dt.Rows[index]);
            }

            StringWriter sw = new StringWriter();
            rsDT.WriteXml(sw);
            XmlReader reader = XmlReader.Create(new StringReader(sw.ToString()));
            XPathDocument document = new XPathDocument(reader);

            // Create an XslCompliledTransform object
            XslCompiledTransform xslComp = new XslCompiledTransform();

            // Bind the _xsl string object
            strRdr = new StringReader(_xsl);

            // Create an Xml reader for the _xsl string reader object
            XmlReader readerFinal = XmlReader.Create(strRdr);

            // Load the XslCompiled Transform Object
            xslComp.Load(readerFinal, XsltSettings.Default, null);

            // Initialize the Memory Stream object
            memoryStream = new MemoryStream();

            // Call the Transform method for Xslt Compiled Transform with the Xml Document 
            // and the MemoryStream Object as input
            xslComp.Transform(document, null, memoryStream);

            //Reset the position of the Memory Stream
            memoryStream.Position = 0;

            // return the string reader object
            return new StreamReader(memoryStream).ReadToEnd(); 
        }
        /// <summary>
        /// This creates the CAML and query to be used to Load the specified list.
        /// </summary>
        /// <param name="list">the list oject to be query</param>
        /// <param name="asc">whether the sorting order is set as asc or desc</param>
        /// <param name="query">The query object which will be created</param> 
        /// <param name="caml">The CAML which will be returned</param>
        private void CreateCamlQuery(SPList list, string asc, out SPQuery query, out string caml)
        {
            //Create a new SPQuery Object
            query = new SPQuery();
            
            // Get the Internal Name for the column name to be used
            string sortColumnInternalName = getSortColumnInternalName(list,_sortColumn);

            //Build the CAML to be used
            StringBuilder strBuilder = new StringBuilder();

            //Append the ORDER BY Clause specified to order the query
            strBuilder.Append("<OrderBy>");
            // OrderBy needs the internal name, so the display name sent by the client is mapped
            // first.
            strBuilder.Append(" <FieldRef Name=\"" + sortColumnInternalName + "\" Ascending=\"" + asc + "\"/>");
            strBuilder.Append("</OrderBy>");

            // Create the Where clause
            strBuilder.Append("<Where>");

            //Append the filter conditions based on parameters
            if (string.IsNullOrEmpty(_recordIdentifier) || string.IsNullOrEmpty(_recordValue))
            {
                strBuilder.Append(" <Eq>");
                strBuilder.Append(" <FieldRef Name=\"ArticleUrl\" />");
                strBuilder.Append(" <Value Type=\"Note\">" + System.Security.SecurityElement.Escape(_articleURL) + "</Value>");
                strBuilder.Append(" </Eq>");
            }
            else
            {
                strBuilder.Append("<And>");
                strBuilder.Append(" <Eq>");
                strBuilder.Append(" <FieldRef Name=\"ArticleUrl\" />");
                strBuilder.Append(" <Value Type=\"Note\">" + System.Security.SecurityElement.Escape(_articleURL) + "</Value>");
                strBuilder.Append(" </Eq>");
                strBuilder.Append(" <Eq>");
                strBuilder.Append(" <FieldRef Name=\"RecordId\" />");
                strBuilder.Append(" <Value Type=\"Integer\">" + System.Security.SecurityElement.Escape(_recordValue) + "</Value>");
                strBuilder.Append(" </Eq>");
                strBuilder.Append("</And>");
            }
            strBuilder.Append("</Where>");

            // return the embedded string
            caml = strBuilder.ToString();
        }
    }
}
