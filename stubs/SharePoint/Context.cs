// Stand-in for SharePoint's request context: SPContext.Current is found from HttpContext.Current
// (site and web from the request URL, list and item from its List and ID parameters, else the
// requested page's own item when a library holds the page).
using System;
using System.Web;

namespace Microsoft.SharePoint
{
    public partial class SPFormContext
    {
        public WebControls.SPControlMode FormMode { get; set; }
    }

    public partial class SPContext
    {
        private readonly HttpContext http;
        private SPSite site;
        private SPWeb web;

        private SPContext(HttpContext http) { this.http = http; }

        /// <summary>One context per request; null outside a request.</summary>
        public static SPContext Current
        {
            get
            {
                HttpContext http = HttpContext.Current;
                if (http == null) return null;
                SPContext context = http.Items["SPContext"] as SPContext;
                if (context == null)
                {
                    http.Items["SPContext"] = context = new SPContext(http);
                    if (http.User != null && http.User.Identity.IsAuthenticated) context.Web.EnsureUser(http.User.Identity.Name);
                }
                return context;
            }
        }

        public SPSite Site { get { return site ?? (site = new SPSite(http.Request.Url.GetLeftPart(UriPartial.Path))); } }
        public SPWeb Web { get { return web ?? (web = Site.OpenWeb()); } }

        public SPList List
        {
            get
            {
                string id = http.Request.QueryString["List"];
                if (string.IsNullOrEmpty(id)) { SPListItem page = PageItem; return page == null ? null : page.ParentList; }
                return Web.Lists[new Guid(id)];
            }
        }

        public SPListItem ListItem
        {
            get
            {
                string id = http.Request.QueryString["ID"];
                int number;
                if (id == null && http.Request.QueryString["List"] == null) return PageItem;
                return List == null || !int.TryParse(id, out number) ? null : List.GetItemById(number);
            }
        }

        /// <summary>The item of the requested page when a library holds it (a web part page).</summary>
        private SPListItem PageItem { get { return Web.GetListItem(http.Request.Url.AbsolutePath); } }

        /// <summary>Edit while SharePoint's tool pane is open on the page (ToolPaneView), else Display.</summary>
        public SPFormContext FormContext
        {
            get { return new SPFormContext { FormMode = http.Request.QueryString["ToolPaneView"] != null ? WebControls.SPControlMode.Edit : WebControls.SPControlMode.Display }; }
        }

        public bool IsDesignTime { get { return false; } }

        public Guid ListId { get { return List == null ? Guid.Empty : List.ID; } }
        public int ItemId { get { return ListItem == null ? 0 : ListItem.ID; } }
    }
}
