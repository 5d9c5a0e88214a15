/*
 * Fills the sort drop-down of the comment display with the column names configured on the parent
 * DisplayComments web part. The parent is cast in Page_Init and read in Page_PreRender, so this
 * control must sit directly inside a DisplayComments, or the cast throws.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Microsoft.MSIT.AjaxCommentBoard
{
    /// <summary>
    /// Control to sort comments
    /// </summary>
    public class AjaxCommentSortControl : System.Web.UI.UserControl
    {
        /// <summary>
        /// Drop down of sortable columns
        /// </summary>
        protected DropDownList discussionSelect;

        /// <summary>
        /// Ascending sort link
        /// </summary>
        protected HyperLink discussionSortAsc;

        /// <summary>
        /// Descending sort link
        /// </summary>
        protected HyperLink discussionSortDesc;

        DisplayComments _displayCommentWebPart;
        protected void Page_Init(object sender, EventArgs ev)
        {
            _displayCommentWebPart = (DisplayComments)this.Parent;
        }

        /// <summary>
        /// The list is rebound on every request, postbacks included, so a changed SortColumns value
        /// shows up on the next render.
        /// </summary>
        protected void Page_PreRender(object sender, EventArgs e)
        {
            string sortColumns = _displayCommentWebPart.SortColumns;
            if (!String.IsNullOrEmpty(sortColumns))
            {
                char[] delim = { ';' };
                // For example, "Created;Title;" yields Created and Title; RemoveEmptyEntries drops
                // the empty piece after the trailing semicolon. Names are not trimmed.
                string[] disColumns = sortColumns.Split(delim, StringSplitOptions.RemoveEmptyEntries);
                discussionSelect.DataSource = disColumns;
                discussionSelect.DataBind();
            }
            else
            {
                discussionSelect.DataSource = null;
                discussionSelect.DataBind();
            }
        }

    }
}
