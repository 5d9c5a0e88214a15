/*
 * Builds out sites from an XML definition file. Run loads the file, and for each web element under
 * /Root/site/webs, CreateWeb opens or adds a publishing subweb, then fills it with lists and with
 * heading labels in its current navigation. Each list entry creates or reuses an SPList, adjusts
 * its content types, adds its own and site-level columns through a shared delegate, then adds
 * views and seed records. The host web given to the constructor supplies the base URL, the site
 * columns and, through its site's root web, the content types.
 */
using System;
using Microsoft.SharePoint;
using System.Xml;
using System.Collections.Specialized;
using Microsoft.SharePoint.Publishing;
using System.Threading;
using Microsoft.SharePoint.Navigation;

namespace Microsoft.ObviDor.Sharepoint.Solutions
{
    public partial class EnvSetup : Object
    {
        /// <summary>
        /// Signature shared by CreateColumn and CreateColumnReference, so that AddOrCreateColumns
        /// can apply either one to each column node.
        /// </summary>
        protected delegate void CreateColumnDelegate(XmlNode node, SPList list);

        private SPWeb _hostWeb;
        public SPWeb Web
        {
            get { return _hostWeb; }
            set { _hostWeb = value; }
        }
        private string _configFile = string.Empty;

        public string ConfigPath
        {
            get { return _configFile; }
            set { _configFile = value; }
        }

        public EnvSetup(SPWeb web, string path)
        {
            _hostWeb = web;
            _configFile = path;
        }

        /// <summary>
        /// Without a /Root/site/webs element nothing is created, since CreateWebs ignores a null
        /// node.
        /// </summary>
        public void Run()
        {
            XmlDocument document = GetDefinition();
            
            CreateWebs (document.SelectSingleNode("/Root/site/webs"));
        }

        private XmlDocument GetDefinition()
        {
            XmlDocument document = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities that the file
            // references.
            document.XmlResolver = null;
            document.Load(_configFile);
            return document;
        }

        private void CreateWebs(XmlNode node)
        {
            if (node != null)
            {
                XmlNodeList  webNodes = node.SelectNodes("web");

                foreach (XmlNode webNode in webNodes)
                {
                    CreateWeb(webNode);
                }
                // The host web is updated once, after every web element has been handled.
                _hostWeb.Update();
            }
        }

        private void CreateWeb(XmlNode node)
        {
            // Each web element adds at least 30 seconds, so three webs wait 90 seconds in all.
            Thread.Sleep(30000);//Sleep 30 seconds to allow the sharePoint cache to get recycled
            SPWeb web = null;
            PublishingWeb pWeb = null;
            SPSite site = null;

            // All four attributes must be present; a missing one gives a null attribute and throws
            // here.
            string url = node.Attributes["URL"].Value;
            string title = node.Attributes["title"].Value;
            string description = node.Attributes["description"].Value;
            string template = node.Attributes["template"].Value;
            
            site = new SPSite(_hostWeb.Url + "/" + url);
            web = site.OpenWeb();

            // A title that differs from the configured one is taken to mean the web is not there
            // yet. A child with the configured URL is then added under the opened web, with locale
            // 1033, inherited permissions and no conversion of an existing folder.
            if (web.Title != title)
            {
                web = web.Webs.Add(url, title, description, 1033, template, false, false);
                pWeb = PublishingWeb.GetPublishingWeb(web);
                pWeb.Update();
            }
            else
            {
                pWeb = PublishingWeb.GetPublishingWeb(web);
            }
            CreateLists(node.SelectSingleNode("lists"), web);
            CreateHeadingLabels(node.SelectSingleNode("headingLabels"), pWeb);
        }

        private void CreateHeadingLabels(XmlNode node, PublishingWeb web)
        {
            if (node != null)
            {
                XmlNodeList headingLabels = node.SelectNodes("headingLabel");

                foreach (XmlNode headingLabel in headingLabels)
                {
                    CreateHeadingLabel(headingLabel, web);
                }
                web.Web.Update();
            }
        }

        private void CreateHeadingLabel(XmlNode label, PublishingWeb web)
        {
            SPNavigationNodeCollection nodes;

            nodes = web.CurrentNavigationNodes;
            // The heading node has an empty URL, is not external, and goes at the end of current
            // navigation.
            SPNavigationNode node = new SPNavigationNode(label.InnerText, string.Empty, false);
            nodes.AddAsLast(node);

            // The collection is fetched again through the web's navigation by the parent node's
            // id. Its last child, the node AddAsLast just added, is then marked as a heading.
            nodes = nodes.Navigation.Web.Navigation.GetNodeById(nodes.Parent.Id).Children;

            node = nodes[nodes.Count - 1];
            node.Properties["NodeType"] = NodeTypes.Heading.ToString();
            node.Update();
        }
                

        private void CreateLists(XmlNode node, SPWeb web) 
        {
            if (node != null)
            {
                XmlNodeList lists = node.SelectNodes("list");

                foreach (XmlNode list in lists)
                {                        
                    CreateList(list, web);       
                }
            }
        }

        private SPList CreateList(XmlNode node, SPWeb web)
        {
            XmlElement list = node as XmlElement;
            string name = list.GetAttribute("value");
            string template = list.GetAttribute("template");
            string listTemplate = list.GetAttribute("listTemplate");

            SPList spList = null;
            
            // A missing list makes the name lookup throw; the catch leaves spList null, so the
            // create branch runs.
            try { spList = web.Lists[name]; }  catch { }

            if (spList == null)
            {
                // The document template is matched by Name, and the list template is taken by name
                // from ListTemplates. Only the first matching document template is used.
                foreach (SPDocTemplate o in web.DocTemplates)
                {
                    if (o.Name == template)
                    {
                        web.Lists.Add(name, name, web.ListTemplates[listTemplate], o);
                        spList = web.Lists[name];
                        spList.ContentTypesEnabled = true;

                        if (AddContentTypes(node.SelectSingleNode("contentTypes"), spList) > 0)
                        {
                            // Keeps the last n+1 content types, where n is the number of
                            // contentType nodes listed, and deletes each earlier one except
                            // Folder. With 5 types and 2 listed, indices 2, 1 and 0 are checked
                            // and 3 and 4 stay. Going from the top index down keeps the lower
                            // indices valid after each delete.
                            for (int iContentType = (spList.ContentTypes.Count - (node.SelectSingleNode("contentTypes").SelectNodes("contentType").Count + 1)); iContentType >= 0; iContentType--)
                            {
                                if (spList.ContentTypes[iContentType].Name != "Folder")
                                    spList.ContentTypes.Delete(spList.ContentTypes[iContentType].Id);

                            }

                        }
                        break;
                    }
                }

                // Still null here only when no document template name matched.
                if (spList == null)
                {
                    throw new Exception(string.Format("Template '{0}' was not found", template));
                }
            }
            else
            {
                // An existing list only gains missing content types; none are removed.
                AddContentTypes(node.SelectSingleNode("contentTypes"), spList);
            }

            // Own columns come first, then site columns, so the views and records below can name
            // either kind.
            AddOrCreateColumns(node.SelectSingleNode("columns"), spList, new CreateColumnDelegate(CreateColumn));
            AddOrCreateColumns(node.SelectSingleNode("globalColumns"), spList, new CreateColumnDelegate(CreateColumnReference));
            CreateViews(node.SelectSingleNode("views"), spList);

            InsertListRecords(node.SelectSingleNode("records"), spList);

            return spList;
        }

        private void InsertListRecords(XmlNode xmlNode, SPList list)
        {
            if (xmlNode != null)
            {
                XmlNodeList records = xmlNode.SelectNodes("record");

                foreach (XmlNode record in records)
                {
                    InsertListRecord (record, list);
                }
            }
        }

        private void InsertListRecord(XmlNode record, SPList list)
        {
            if (record != null)
            {
                XmlNodeList columns = record.SelectNodes("column");
                SPListItem newItem = list.Items.Add();

                foreach (XmlNode columnNode in columns)
                {
                    string name = columnNode.Attributes["name"].Value;
                    string val = columnNode.Attributes["value"].Value;

                    newItem[name] = val;
                }

                newItem.Update();
            }
        }

        private void AddOrCreateColumns(XmlNode node, SPList list, CreateColumnDelegate function)
        {
            if(node != null)
            {
                XmlNodeList columnNodes = node.SelectNodes("column");

                foreach (XmlNode columnNode in columnNodes)
                {
                    function(columnNode, list);
                }
            
                list.Update();
            }
        }

        private void CreateColumnReference(XmlNode node, SPList list)
        {
            string displayName = node.Attributes["DisplayName"].Value;
            // Site columns are looked up by display name in the host web's fields; only a non-null
            // field is added to the list.
            SPField field = _hostWeb.Fields[displayName];

            if (field != null)
                list.Fields.Add(field);
        }

        /// <summary>
        /// Adds a column of the list's own from its DisplayName, Type (an SPFieldType name) and
        /// optional Required attributes, unless the list has that column already.
        /// </summary>
        private void CreateColumn(XmlNode node, SPList list)
        {
            string displayName = node.Attributes["DisplayName"].Value;
            if (!list.Fields.ContainsField(displayName))
            {
                XmlAttribute required = node.Attributes["Required"];
                // Type is parsed ignoring case, so "text" and "Text" give the same SPFieldType,
                // and an unknown name throws. Without a Required attribute the column is optional.
                list.Fields.Add(displayName, (SPFieldType)Enum.Parse(typeof(SPFieldType), node.Attributes["Type"].Value, true), required != null && Convert.ToBoolean(required.Value));
            }
        }

        //return the number of types added
        private int AddContentTypes(XmlNode node, SPList list)
        {
            int count = 0;
            // A list without a contentTypes element keeps its template's types.
            if (node == null) return count;
            XmlNodeList contentTypeNodes = node.SelectNodes("contentType");

            foreach (XmlNode contentTypeNode in contentTypeNodes)
            {               
                string contentType = contentTypeNode.Attributes["value"].Value;

                // Types already on the list are skipped and not counted, so the result counts only
                // new additions. New types come from the root web of the site collection.
                if (list.ContentTypes[contentType] == null)
                {
                    list.ContentTypes.Add(_hostWeb.Site.RootWeb.ContentTypes[contentType]);
                     count++;             
                }
            }
            // The list is saved even when no contentType is listed.
            list.Update();
            return count;
        }

        private void CreateViews(XmlNode node, SPList list)
        {
            if (node != null)
            {
                XmlNodeList views = node.SelectNodes("view");

                foreach (XmlNode view in views)
                {
                    CreateView(view, list);
                }
            }
        }

        private void CreateView(XmlNode view, SPList list)
        {          
            string name = view.Attributes["value"].Value;
            string type = view.Attributes["type"].Value;
            // The default attribute must be present and must parse as a Boolean, such as "true" or
            // "false".
            bool isDefaultView = Convert.ToBoolean(view.Attributes["default"].Value);

            SPView spView = null;

            try { spView = list.Views[name]; }  catch { }

            if (spView == null)
            {
                StringCollection fieldCollection = GetFieldCollection(view.SelectSingleNode("fieldRefs"));
                // A new view gets the listed fields, an empty query, 25 rows per page with paging,
                // and is not personal. Its query is set afterwards on the view fetched back by
                // name.
                list.Views.Add(name, fieldCollection, String.Empty, 25, true, isDefaultView, GetViewType(type), false);
                list.Update();
                SetViewQuery(list.Views[name], view);
            }
            else
            {
                // For an existing view, only fields it lacks are appended; its query, type and
                // default setting stay as they are.
                SPViewFieldCollection fieldCollection = spView.ViewFields;
                StringCollection newColumns = GetFieldCollection (view.SelectSingleNode("fieldRefs"));

                  foreach (string col in newColumns)
                  {
                      if (!fieldCollection.Exists(col))
                          fieldCollection.Add(col);
                  }
                  spView.Update();
            }
        }

        private StringCollection GetFieldCollection(XmlNode node)
        {    
            // node must not be null, so every view needs a fieldRefs element.
            XmlNodeList fieldRefs = node.SelectNodes("fieldRef");
            StringCollection collection = new StringCollection();

            foreach (XmlNode fieldRef in fieldRefs)
            {
                collection.Add(fieldRef.Attributes["value"].Value);
            }
            return collection;
        }

        private void SetViewQuery(SPView spView, XmlNode view)
        {
            XmlNode node = view.SelectSingleNode("query");

            if (node != null)
            {
                // The inner XML of the query element becomes the view's CAML query text.
                spView.Query = node.InnerXml;
                spView.Update();
            }
        }

        private SPViewCollection.SPViewType GetViewType(string type)
        {
            switch (type)
            { 
                case "HTML":
                    return SPViewCollection.SPViewType.Html;
                case "GRID":
                    return SPViewCollection.SPViewType.Grid;
            }

            // Only "HTML" and "GRID", matched case-sensitively, are accepted; any other type
            // throws.
            throw new System.Exception();
        }
    }
}
