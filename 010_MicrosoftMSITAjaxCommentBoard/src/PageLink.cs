using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Microsoft.MSIT.AjaxCommentBoard
{
    /// <summary>
    /// Link used for result pagination
    /// </summary>
    public class PageLink : HyperLink
    {
        /// <summary>
        /// Page to go
        /// </summary>
        public int PageToGo = 1;
        /// <summary>
        /// Constructor of Page Link
        /// </summary>
        /// <param name="index">index</param>
        public PageLink(int index)
        {
            // The target page number, starting at 1.
            PageToGo = index;
            // A "Javascript:" URL makes following the link do nothing, so the page is not
            // reloaded.
            NavigateUrl = "Javascript:";
        }
    }
}
