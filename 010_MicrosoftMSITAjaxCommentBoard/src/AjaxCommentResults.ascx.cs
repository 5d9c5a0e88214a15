using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using System.Xml.Xsl;
using System.Web.Services;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using System.Xml.XPath;
using Microsoft.MSIT.Ratings;

namespace Microsoft.MSIT.AjaxCommentBoard
{
    /// <summary>
    /// Control to display comments
    /// </summary>
    public class AjaxCommentResults : System.Web.UI.UserControl
    {
        /// <summary>
        /// XSLT Result Holder
        /// </summary>
        protected System.Web.UI.WebControls.HiddenField HiddenXSL;

        /// <summary>
        /// Display Control to display results
        /// </summary>
        public System.Web.UI.HtmlControls.HtmlGenericControl DisplaySpan;
        /// <summary>
        /// Set in Page_Init; the parent must be a DisplayComments or the cast throws.
        /// </summary>
        DisplayComments _displayCommentWebPart;
        string _xsl = string.Empty;

        /// <summary>
        /// Initialize webpart object
        /// </summary>
        /// <param name="sender">object that hold this method</param>
        /// <param name="e">event args</param>
        protected void Page_Init(object sender, EventArgs e)
        {
            _displayCommentWebPart = (DisplayComments)this.Parent;
        }

        /// <summary>
        /// Set hidden field to keep XSL
        /// </summary>
        /// <param name="sender">object that hold this method</param>
        /// <param name="e">event args</param>
        protected void Page_PreRender(object sender, EventArgs e)
        {
            // Copied at PreRender so the hidden field carries the XSL value current at render
            // time; an empty Xsl gives an empty field.
            _xsl = _displayCommentWebPart.Xsl;
            HiddenXSL.Value = _xsl;
        }
    }
}
