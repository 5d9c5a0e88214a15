using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.Administration;

namespace Microsoft.MSIT.AjaxCommentBoard
{
    /// <summary>
    /// Control create post area
    /// </summary>
    public class AjaxCommentPostControl : UserControl
    {
        /// <summary>
        /// Rich text editor for the comment
        /// </summary>
        protected RichTextBox _rt;

        /// <summary>
        /// Post button
        /// </summary>
        protected HtmlButton postButton;

        /// <summary>
        /// Post anonymously check box
        /// </summary>
        protected CheckBox anonyCheck;

        /// <summary>
        /// Warning label
        /// </summary>
        protected Label lblWarning;

        /// <summary>
        /// Set in OnInit from the hosting PostComments web part; OnLoad and OnPreRender read the
        /// anonymous-posting settings through it.
        /// </summary>
        private PostComments _postCommentsWebPart;

        /// <summary>
        /// Row holding the post anonymously check box
        /// </summary>
        protected HtmlGenericControl rowPostAnonymously;

        protected override void OnInit(EventArgs e)
        {
            // The cast throws if this control sits under anything other than a PostComments part,
            // so it must be loaded directly into that web part.
            _postCommentsWebPart = (PostComments)this.Parent;
        }
        /// <summary>
        /// Set the Anonymous CheckBox default value on first load
        /// </summary>
        /// <param name="e">Event Args</param>
        protected override void OnLoad(EventArgs e)
        {
            // Only on first load, so a checkbox state the user posted back is not overwritten by
            // the configured default.
            if (!IsPostBack)
            {
                //Set Anonymous CheckBox based on Anonymous Check Box Default Value
                anonyCheck.Checked = _postCommentsWebPart.AnonymousCheckBoxDefaultValue;
            }
        }
        /// <summary>
        /// Set Controls to remain consistent in the new release including ID's
        /// </summary>
        /// <param name="e">Event Args</param>
        protected override void OnPreRender(EventArgs e)
        {
            //Set Rich text editor ID to remain consistent in the new release
            _rt.ID = "__richText";

            //Set Post button ID to remain consistent in the new release
            postButton.ID = "__postButton";

            //Set Anonymous CheckBox ID to remain consistent in the new release
            anonyCheck.ID = "__anonyCheck";

            // When the checkbox row is hidden, the warning label is shown instead; if neither
            // warning text applies, the label keeps its existing text.
            if (!_postCommentsWebPart.ShowAnonymousCheckBox)
            {
                rowPostAnonymously.Visible = false;
                lblWarning.Visible = true;
                //Set lblWarning.Text to WarningTextAnonymousPosting, when the configuration file specifies that the Posting Anonymous checkbox is NOT visible AND WarningTextAnonymousPosting is populated AND AnonymousCheckBoxDefaultValue = true
                if (_postCommentsWebPart.AnonymousCheckBoxDefaultValue && !String.IsNullOrEmpty(_postCommentsWebPart.WarningTextAnonymousPosting))
                {
                    // The anonymous-posting warning takes precedence when both texts are set and
                    // the default is anonymous.
                    lblWarning.Text = _postCommentsWebPart.WarningTextAnonymousPosting;
                }
                else if (!String.IsNullOrEmpty(_postCommentsWebPart.WarningTextNoAnonymousPosting))

                //Set lblWarning.Text to WarningTextNoAnonymousPosting, when the configuration file specifies that the Posting Anonymous checkbox is NOT visible AND WarningTextNoAnonymousPosting is populated
                {
                    lblWarning.Text = _postCommentsWebPart.WarningTextNoAnonymousPosting;
                }
            }
        }
    }
}
