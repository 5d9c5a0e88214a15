/*
 * Renders Content By Query results as a carousel by feeding a chosen CAML query, carousel XSL
 * sheets and display settings into the base web part. A connected provider may store its query in
 * _contentQuery, which is read only in CreateChildControls. There the query is picked: the
 * personalized CustomQueryOverride wins, otherwise the provider's CAML is used. OverWriteQuery
 * substitutes query-string values into it and writes it to the base QueryOverride. View fields and
 * XSL links are set, a fresh div id is made, and the base controls are built.
 * ModifyXsltArgumentList hands the carousel settings to the XSL, and PreRender adds the stylesheet
 * and script that every default resource path, prefixed with the site-relative path, points to.
 */
using Microsoft.ObviDor.ContentQueryProviders;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Publishing.WebControls;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System;
using System.Security.Permissions;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI;
using System.Xml.Serialization;

namespace Microsoft.ObviDor
{
    /// <summary>
    /// The permission attributes make code that links to this class, and any subclass, hold
    /// SharePoint object-model permission and minimal ASP.NET hosting permission.
    /// </summary>
    [XmlRoot(Namespace = "Microsoft.InformationServices.CarouselCBQQueryOverride")]
    [ToolboxData("<{0}:CarouselCBQQueryOverride runat=server></{0}:CarouselCBQQueryOverride>")]
    [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
    [AspNetHostingPermission(SecurityAction.LinkDemand, Level = AspNetHostingPermissionLevel.Minimal)]
    [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
    [AspNetHostingPermission(SecurityAction.InheritanceDemand, Level = AspNetHostingPermissionLevel.Minimal)]
    public class CarouselCBQQueryOverride : ContentByQueryWebPart
    {
        //Default Xslt style sheets for Carousel
        private const string ITEM_XSL_LINK = "/Style Library/XSL Style Sheets/CarouselItemStyle.xsl";
        /// <summary>
        /// These paths start with a slash and are always prefixed with _relativePath, so they
        /// resolve under the current site collection.
        /// </summary>
        private const string MAIN_XSL_LINK = "/Style Library/XSL Style Sheets/CarouselContentQueryMain.xsl";
        private const string IncludeScript = "/scripts/CarouselClass.js";
        /// <summary>
        /// The include is registered under this key, so several carousels on one page add the
        /// script only once.
        /// </summary>
        private const string IncludeScriptKey = "CarouselScript";
        private const string CSSPath = "/Style Library/en-us/Core Styles/carousel.css";

        // Web Part custom properties
        private int _numSize = 3;
        /// <summary>
        /// These defaults hold until personalization stores a value; they are passed to the XSL
        /// unchanged and no range is checked here.
        /// </summary>
        private int _scrollSize = 3;
        private int _scrollSpeed = 3;
        private int _easing = 4;
        private int _scrollType = 3;
        private int _autoScrollTimer = 3500;
        private int _carouselHeight = 400;
        private int _carouselWidth = 454;
        private int _carouselItemLeftPad = 5;
        private int _carouselItemRightPad = 5;

        /// <summary>
        /// Null until set; OverWriteQuery does nothing while it is null.
        /// </summary>
        private string _customQueryOverride;
        private string _customViewFieldsOverride;
        private bool _useQueryString;
        private string _itemXslLinkOverride;
        private string _mainXslLinkOverride;
        private string _divId;
        /// <summary>
        /// Server-relative URL of the site collection, or empty for the root site, set in the
        /// constructor.
        /// </summary>
        private string _relativePath;
        private bool _randomAutoStart = true;

        /// <summary>
        /// Filled by the consumer connection; stays null when no provider is connected.
        /// </summary>
        private IContentQueryConnection _contentQuery;

        #region WebPart Custom Properties

        [WebBrowsable(true), Personalizable]
        public string CustomQueryOverride
        {
            get
            {
                return _customQueryOverride;
            }
            set
            {
                // Trim makes a whitespace-only value empty, which CreateChildControls treats as no
                // override, so a connected provider's query can be used instead.
                _customQueryOverride = value.Trim();
            }
        }

        [WebBrowsable(true), Personalizable]
        public string CustomViewFieldsOverride
        {
            get
            {
                return _customViewFieldsOverride;
            }
            set
            {
                _customViewFieldsOverride = value.Trim();
            }
        }

        [WebBrowsable(true), Personalizable]
        public bool UseQueryString
        {
            get
            {
                return _useQueryString;
            }
            set
            {
                _useQueryString = value;
            }
        }

        [WebBrowsable(true), Personalizable]
        public string ItemXslLinkOverride
        {
            get
            {
                // An empty or unset override falls back to the default sheet under the site, e.g.
                // site "/sites/hr" gives "/sites/hr/Style Library/XSL Style
                // Sheets/CarouselItemStyle.xsl".
                if (!String.IsNullOrEmpty(_itemXslLinkOverride))
                {
                    return _itemXslLinkOverride;
                }
                else
                {
                    return _relativePath + ITEM_XSL_LINK;
                }
            }
            set
            {
                _itemXslLinkOverride = value.Trim();
            }
        }

        [WebBrowsable(true), Personalizable]
        public string MainXslLinkOverride
        {
            get
            {
                // Same fallback as ItemXslLinkOverride, using the main sheet path.
                if (!String.IsNullOrEmpty(_mainXslLinkOverride))
                {
                    return _mainXslLinkOverride;
                }
                else
                {
                    return _relativePath + MAIN_XSL_LINK;
                }
            }
            set
            {
                _mainXslLinkOverride = value.Trim();
            }
        }

        [WebBrowsable(true), Personalizable]
        public int NumSize
        {
            get
            {
                return _numSize;
            }
            set
            {
                _numSize = value;
            }
        }

        [WebBrowsable(true), Personalizable]
        public int Easing
        {
            get
            {
                return _easing;
            }
            set
            {
                _easing = value;
            }
        }

        [WebBrowsable(true), Personalizable]
        public int ScrollSpeed
        {
            get
            {
                return _scrollSpeed;
            }
            set
            {
                _scrollSpeed = value;
            }
        }

        [WebBrowsable(true), Personalizable]
        public int AutoScrollTimer
        {
            get
            {
                return _autoScrollTimer;
            }
            set
            {
                _autoScrollTimer = value;
            }
        }

        [WebBrowsable(true), Personalizable]
        public bool RandomAutoStart
        {
            get
            {
                return _randomAutoStart;
            }
            set
            {
                _randomAutoStart = value;
            }
        }

        [WebBrowsable(true), Personalizable]
        public int CarouselWidth
        {
            get
            {
                return _carouselWidth;
            }
            set
            {
                _carouselWidth = value;
            }
        }

        [WebBrowsable(true), Personalizable]
        public int CarouselHeight
        {
            get
            {
                return _carouselHeight;
            }
            set
            {
                _carouselHeight = value;
            }
        }

        [WebBrowsable(true), Personalizable]
        public int CarouselItemLeftPad
        {
            get
            {
                return _carouselItemLeftPad;
            }
            set
            {
                _carouselItemLeftPad = value;
            }
        }

        [WebBrowsable(true), Personalizable]
        public int CarouselItemRightPad
        {
            get
            {
                return _carouselItemRightPad;
            }
            set
            {
                _carouselItemRightPad = value;
            }
        }

        /// <summary>
        /// Unlike the other settings it has no WebBrowsable or Personalizable attribute, so it is
        /// not edited in the tool pane or stored through personalization; it keeps its field
        /// default unless set in code.
        /// </summary>
        public int ScrollType
        {
            get
            {
                return _scrollType;
            }
            set
            {
                _scrollType = value;
            }
        }

        /*
         * This is important 
         * the div id will be part of the functions selectors to ensure that selecting the correct id
         */
        public string DivId
        {
            get
            {
                return _divId;
            }
            set
            {
                _divId = value;
            }
        }

        /// <summary>
        /// Gives a 32-character hex string with the dashes removed; a new one is made on every
        /// CreateChildControls call, so each carousel on a page gets its own id.
        /// </summary>
        private static string GenerateDivID()
        {
            string guid = Guid.NewGuid().ToString();
            return guid.Replace("-", "");
        }

        #endregion WebPart Custom Properties

        public CarouselCBQQueryOverride()
        {
            PreRender += new EventHandler(CarouselCBQQueryOverride_PreRender);
            // Reads SPContext.Current, so the part can only be constructed inside a SharePoint
            // request.
            _relativePath = SPContext.Current.Site.ServerRelativeUrl;

            // The root site reports "/", which is cleared so that joining it with the resource
            // paths does not produce "//Style Library/...".
            if (_relativePath.Length == 1 && _relativePath.IndexOf("/") == 0)
            {
                _relativePath = "";
            }
        }

        protected override void CreateChildControls()
        {
            //this is the case if the using the connectable webpart
            //this is the case that the consumer did not provide the content query
            bool revert = false;

            // The provider's query is only used when the part has no personalized query of its
            // own.
            if (String.IsNullOrEmpty(CustomQueryOverride) && _contentQuery != null)
            {
                String q = _contentQuery.CAMLQuery;
                // The provider marks an unusable query with this exact text, in which case the
                // part keeps its own (empty) setting.
                if (!q.Equals("Invalid CAML"))
                {
                    CustomQueryOverride = q;
                    revert = true;
                }
            }

            OverWriteQuery();
            
            //keeping revert as false will cause for any other CCQWP to query the results
            if (revert) 
            {
                // Removing the borrowed CAML keeps it out of the personalizable
                // CustomQueryOverride, so later requests read the provider again.
                CustomQueryOverride = string.Empty;
            }
                
            // The base part reads these properties while building its controls, so they must be
            // set before the base call.
            CommonViewFields = CustomViewFieldsOverride;
            ItemXslLink = ItemXslLinkOverride;
            MainXslLink = MainXslLinkOverride;
            DivId = GenerateDivID();
            base.CreateChildControls();

            //resetting the text values
            QueryOverride = String.Empty;
            // Both base query fields are cleared once the base has built its controls; the next
            // call rebuilds them from CustomQueryOverride and CustomViewFieldsOverride.
            CommonViewFields = String.Empty;
            NumSize = NumSize;
            ScrollSpeed = ScrollSpeed;
            Easing = Easing;
            ScrollType = ScrollType;
            DivId = DivId;
        }

        /// <summary>
        /// Keeps only the first two base tool parts and adds the carousel tool part as the third;
        /// the base is expected to return at least two.
        /// </summary>
        public override ToolPart[] GetToolParts()
        {
            //Request the default content query web part first, now overriden
            ToolPart[] baseParts = base.GetToolParts();

            //array must be of size 3, the first two base parts plus the query override 
            Microsoft.SharePoint.WebPartPages.ToolPart[] toolParts = new ToolPart[3];

            //we must use the base's query parts
            toolParts[0] = baseParts[0];
            toolParts[1] = baseParts[1];

            //we create our custom one for the override
            toolParts[2] = new CarouselCBQOverrideToolPart();
            return toolParts;
        }


        /// <summary>
        /// Works on a local copy, so placeholders stay in CustomQueryOverride and can be
        /// substituted again with other query-string values on the next request.
        /// </summary>
        public void OverWriteQuery()
        {
            //We are overridding the value of the query.
            //We must be careful NOT to be overriding the original query every call
            string query = CustomQueryOverride;

            // A null override leaves QueryOverride as it was; an empty one is still written
            // through.
            if (CustomQueryOverride != null)
            {
                if (UseQueryString)
                {
                    foreach (string key in Context.Request.QueryString.Keys)
                    {
                        // Each "{key}" placeholder is replaced with the HTML-encoded query string
                        // value; for ?dept=A&B, "{dept}" becomes "A&amp;B". Placeholders with no
                        // matching key stay as written.
                        query = query.Replace("{" + key + "}", HttpUtility.HtmlEncode(Context.Request.QueryString[key]));
                    }
                }

                // The base part runs this text as its query in place of the query built from its
                // own settings.
                QueryOverride = query;
            }
        }

        /// <summary>
        /// Each value is added with an empty namespace under a fixed name that the carousel XSL
        /// parameters must match; the base call then adds its own arguments.
        /// </summary>
        protected override void ModifyXsltArgumentList(ArgumentClassWrapper argList)
        {
            argList.AddParameter("NumSize", String.Empty, NumSize);
            argList.AddParameter("ScrollSpeed", String.Empty, ScrollSpeed);
            argList.AddParameter("Easing", String.Empty, Easing);
            argList.AddParameter("ScrollType", String.Empty, ScrollType);
            argList.AddParameter("divId", String.Empty, DivId);
            argList.AddParameter("AutoScrollTimer", String.Empty, AutoScrollTimer);
            argList.AddParameter("CarouselHeight", String.Empty, CarouselHeight);
            argList.AddParameter("CarouselWidth", String.Empty, CarouselWidth);
            argList.AddParameter("CarouselItemLeftPad", String.Empty, CarouselItemLeftPad);
            argList.AddParameter("CarouselItemRightPad", String.Empty, CarouselItemRightPad);
            // The flag is passed as a number, 1 for true and 0 for false.
            argList.AddParameter("RandomAutoStart", String.Empty, Convert.ToInt16(RandomAutoStart));
            base.ModifyXsltArgumentList(argList);
        }

        private void CarouselCBQQueryOverride_PreRender(object sender, EventArgs e)
        {
            // Callbacks skip the stylesheet and script, which only a full page render sends.
            if (!this.Page.IsCallback)
            {
                //Adding style control
                HtmlLink hLink = new HtmlLink();
                hLink.Attributes.Add("rel", "stylesheet");
                hLink.Attributes.Add("type", "text/css");
                hLink.Href = _relativePath + CSSPath;
                // Each carousel instance adds its own link, so several on a page add the same
                // stylesheet more than once; the page needs a server-side head for Page.Header.
                this.Page.Header.Controls.Add(hLink);

                // The registration check keeps the include to a single script tag per page.
                if (!this.Page.ClientScript.IsClientScriptIncludeRegistered(IncludeScriptKey))
                {
                    this.Page.ClientScript.RegisterClientScriptInclude(
                        IncludeScriptKey,
                        _relativePath + IncludeScript);
                }
            }
        }

        /*
         *  adding connect for contentProviders
         */
        [ConnectionConsumer("Get Content Query From", "Get Content Query From a Content Query Provider")]
        public void GetContentQueryFromProvider(IContentQueryConnection contentQuery)
        {
            // Only stored here; CreateChildControls decides whether the provider's query is used.
            _contentQuery = contentQuery;
        }
    }
}
