/*
 * Base web part for the filter, sort and cleaner parts. During CreateChildControls it registers
 * one client script include and adds one stylesheet link to the page head, both rooted at the site
 * collection's root web URL. Subclasses supply FilterSortParam and GetCurrentParamStr. The two
 * helpers check and search parameter strings made of ';'-separated items, each split by '|' into a
 * fixed number of parts.
 */
using System;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace Microsoft.ObviDor.ContentQueryFilterSort
{
    public abstract class ISCBQFilterSortBase : WebPart
    {
        protected const string DefaultColumnName = "What?";
        protected const string DefaultFieldName = "ID";
        protected const string DefaultFilterByMessage = "Filter By";
        protected const string DefaultListName = "What?";
        protected const string DefaultSortByMessage = "Sort By:";
        protected const string DefaultSortByDivider = "|";
        protected const string DefaultCleanerMessage = "Reset Filter Options";
        protected const string EventLogName = "ISCBQOverrideWebparts";

        /// <summary>
        /// Appended to SiteCollectionUrl and lowercased, so the script is always looked up under
        /// the root web of the current site collection.
        /// </summary>
        private const string _jsPath = "/scripts/CBQFilterSort.js";
        private const string _cssPath = "/style library/en-us/core styles/CBQFilterSort.css";
        private string _cssOverride;

        protected override void CreateChildControls()
        {
            // The script and stylesheet are added after the base controls. AddFilterSortCSS writes
            // into Page.Header, which ASP.NET sets only when the page has a server-side head
            // element.
            base.CreateChildControls();

            RegFilterSortJS();
            AddFilterSortCSS();
        }

        public abstract string FilterSortParam { get; set; }
        protected abstract string GetCurrentParamStr();

        #region ISBasicFilter Properties

        [WebBrowsable(true), WebDisplayName("CSS Style"), WebDescription("Override the path of CSS style sheet."), Personalizable(PersonalizationScope.Shared, true)]
        public string CSSOverride
        {
            // With no override, the URL is the root web path plus the default path, e.g.
            // "/sites/a" + "/style library/en-us/core styles/cbqfiltersort.css".
            get
            {
                if (string.IsNullOrEmpty(_cssOverride))
                    return SiteCollectionUrl + _cssPath.ToLower();
                else
                    return _cssOverride.ToLower();
            }
            set
            {
                // A null value throws on Trim; a blank value stores the default URL; anything else
                // is stored trimmed and lowercased.
                if (string.IsNullOrEmpty(value.Trim()))
                    _cssOverride = SiteCollectionUrl + _cssPath.ToLower();
                else
                    _cssOverride = value.Trim().ToLower();
            }
        }

        #endregion

        /// <summary>
        /// Example: "A|B|true;C|D|false" with paramCnt 3 passes. A trailing ';' gives an empty item
        /// that splits into one part, so the whole string fails.
        /// </summary>
        protected bool IsValidInput(string paramStr, int paramCnt)
        {
            if (string.IsNullOrEmpty(paramStr.Trim()))
                return false;

            foreach (string item in paramStr.Trim().Split(';'))
            {
                if (item.Trim().Split('|').Length != paramCnt)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Compares whole items without trimming and ignores case, so "a|b|true" matches "A|B|TRUE"
        /// but not " A|B|TRUE" with a leading space.
        /// </summary>
        protected bool IsExisting(string input, string paramStr)
        {
            foreach (string item in paramStr.Split(';'))
            {
                if (item.ToLower() == input.ToLower())
                    return true;
            }

            return false;
        }

        protected string SiteCollectionUrl
        {
            // A root web at "/" becomes "", so appended paths begin with a single '/'.
            get { return SPContext.Current.Site.RootWeb.ServerRelativeUrl.TrimEnd('/').ToLower(); }
        }

        private void RegFilterSortJS()
        {
            string jsUrl = SiteCollectionUrl + _jsPath.Trim().ToLower();

            // The URL serves as the registration key, so several of these parts on one page
            // include the script only once.
            if (!Page.ClientScript.IsClientScriptIncludeRegistered(jsUrl))
                Page.ClientScript.RegisterClientScriptInclude(jsUrl, jsUrl);

        }

        private void AddFilterSortCSS()
        {
            // Unlike the script, the link is not de-duplicated: each part instance adds its own.
            HtmlLink filterSortLink = new HtmlLink();
            filterSortLink.Attributes.Add("rel", "stylesheet");
            filterSortLink.Attributes.Add("type", "text/css");
            filterSortLink.Href = CSSOverride;
            this.Page.Header.Controls.Add(filterSortLink);
        }

    }
}
